using UnityEngine;

public class UT_ScaleToFull : MonoBehaviour
{
    public float scaleSpeed = 1;
    private float scaleTime;

    // Start is called before the first frame update
    private void Start()
    {
        // Make small
        transform.localScale = Vector3.one * 0.01f;
    }

    // Update is called once per frame
    private void Update()
    {
        // At scaleSpeed 1 growth takes about one second, and at 0 it never grows. The last step
        // can push scaleTime past 1, but Lerp clamps, so the final scale is exactly one.
        if(scaleTime < 1)
        {
            // Add time passed to scaleTime
            scaleTime += Time.deltaTime * scaleSpeed;

            // Apply scale
            transform.localScale = Vector3.Lerp(Vector3.one * 0.01f, Vector3.one, scaleTime);
        }
        
    }
}
