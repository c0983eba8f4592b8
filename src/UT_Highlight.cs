/*
 * Drives a "_Shimmer" value on a mesh's material that jumps to 10 on Highlight and decays back
 * toward 0.
 */
using UnityEngine;
using Drawing;

public class UT_Highlight : MonoBehaviour
{
    public bool active = true;
    public MeshRenderer meshRenderer;
    float highlightAmount;
    private void Update()
    {
        if(meshRenderer != null)
        {
            // Accessing material gives this renderer its own instance, so other objects sharing
            // the material are unaffected. The value is written before the decay, so the frame of
            // a Highlight call sees the full 10.
            meshRenderer.material.SetFloat("_Shimmer", highlightAmount);
        }

        // At 0.02 s a frame, 10 drops to 9.4 after one frame.
        highlightAmount = Mathf.Lerp(highlightAmount, 0, Time.deltaTime * 3.0f);
    }

    public void Highlight()
    {
        if(!active) { return; }

        highlightAmount = 10;
    }
}
