/*
 * Moves the object by velocity units per second on each unpaused frame.
 */
using UnityEngine;

public class UT_Move : MonoBehaviour
{
    public Vector3 velocity;

    private void Update()
    {
        if (CL_GameManager.gMan.isPaused)
        {
            return;
        }
        transform.position += velocity * Time.deltaTime;
    }
}
