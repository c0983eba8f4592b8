/*
 * Turns the object toward a fixed world direction, easing each frame once facing is switched on at
 * Start or through FaceDirection.
 */
using UnityEngine;

public class UT_RotateToFaceDirection : MonoBehaviour
{
    public Vector3 direction = Vector3.forward;
    public Vector3 upDirection = Vector3.forward;
    public bool faceAtStart;
    private bool facing;

    private void Start()
    {
        if(faceAtStart)
        {
            facing = true;
        }
    }

    // Update is called once per frame
    private void Update()
    {
        if(facing)
        {
            Vector3 adjustedUpDirection = transform.TransformDirection(upDirection);
            // Lerping by deltaTime times 5 covers a share of the remaining angle each frame, so
            // the turn slows near the target; upDirection is converted from local to world space
            // as the up hint.
            transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.LookRotation(direction, adjustedUpDirection), Time.deltaTime * 5f);
        }
    }

    public void FaceDirection()
    {
        facing = true;
    }
}
