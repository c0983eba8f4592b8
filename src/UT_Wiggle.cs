using UnityEngine;

public class UT_Wiggle : MonoBehaviour
{
    public float wiggleAmplitude =1;
    public float wiggleSpeed = 1;
    public float wiggleOffset = 1;

    public float wiggleRot = 0;

    public float randomOffset = 0;
    Vector3 startPos;

    // Start is called before the first frame update
    void Start()
    {
        startPos = transform.localPosition;
        // Turns the set value into a random phase between 0 and that value, so copies drift out of
        // step.
        randomOffset = Random.value * randomOffset;
    }

    void FixedUpdate()
    {
        // The right axis uses randomOffset as its phase and the up axis uses wiggleOffset.
        Vector3 wiggle = transform.right * Mathf.Sin(Time.time * wiggleSpeed + randomOffset) * wiggleAmplitude + transform.up * Mathf.Cos(Time.time * wiggleSpeed + wiggleOffset) * wiggleAmplitude;
        // The world-space wiggle is turned into the parent's space before it is added to localPosition.
        if (transform.parent != null) { wiggle = transform.parent.InverseTransformVector(wiggle); }
        transform.localPosition = startPos + wiggle;
        // Rotation is multiplied in every step, so it accumulates rather than resetting to a start
        // angle.
        transform.localRotation *= Quaternion.Euler(0, 0, Mathf.Sin(Time.time * wiggleSpeed + randomOffset) * wiggleRot * 0.01f);
    }
}
