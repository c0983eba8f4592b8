/*
 * Rotates the object by rotateSpeed degrees per second on each axis, skipping paused frames.
 */
using UnityEngine;

public class UT_Gear : MonoBehaviour
{
    public Vector3 rotateSpeed = Vector3.zero;
    void Update()
    {
        if (CL_GameManager.gMan.isPaused)
        {
            return;
        }
        transform.Rotate(rotateSpeed * Time.deltaTime);
    }
}
