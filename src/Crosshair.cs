/*
 * Moves this object to the mouse screen position every frame.
 */
using UnityEngine;

public class Crosshair : MonoBehaviour
{
    void Update()
    {
        transform.position = Input.mousePosition;
    }
}
