using UnityEngine;

public class UT_ShimmerHold : MonoBehaviour
{
    Renderer holdRenderer;
    // Start is called before the first frame update
    void Start()
    {
        holdRenderer = GetComponent<Renderer>();
        // Replaces this hold's material with the one FXManager returns for it.
        holdRenderer.material = FXManager.GetSharedHandholdMaterial(holdRenderer.material);
    }

}
