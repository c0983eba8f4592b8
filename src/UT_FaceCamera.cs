using UnityEngine;

/// <summary>
/// A useful script for signs and billboards, objects that always face the player.
/// </summary>
public class UT_FaceCamera : MonoBehaviour
{
    public float verticalMult = 1;
    /// <summary>
    /// Runs before each camera renders, so the object faces whichever camera is currently drawing.
    /// </summary>
    void OnEnable() { Camera.onPreRender += OnPreRenderCallback; }
    void OnPreRenderCallback(Camera cam)
    {
        var cameraPos = cam.transform.position;
        var cameraFwd = cam.transform.forward;
        cameraPos.y *= verticalMult;
        var position = transform.position;
        position.y *= verticalMult;
        cameraFwd.y *= verticalMult;
        // Looks from a point one unit behind the camera. With verticalMult 0, the heights are
        // flattened and the object turns only about the vertical axis.
        transform.rotation = Quaternion.LookRotation(position - (cameraPos + cameraFwd * -1), Vector3.up);
    }
    /// <summary>
    /// Unsubscribing stops callbacks from reaching a disabled or destroyed object.
    /// </summary>
    void OnDisable() { Camera.onPreRender -= OnPreRenderCallback; }
}
