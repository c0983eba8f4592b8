/*
 * On each unpaused frame, places the object at fraction lerp along the line from o1 to o2.
 * Vector3.Lerp clamps that fraction to 0..1, and 0.5 gives the midpoint.
 */
using UnityEngine;

public class UT_LerpBetween : MonoBehaviour
{
    public Transform o1, o2;

    public float lerp = 0.5f;

    void Update()
    {
        if (CL_GameManager.gMan.isPaused)
        {
            return;
        }
        transform.position = Vector3.Lerp(o1.position, o2.position, lerp);
    }
}
