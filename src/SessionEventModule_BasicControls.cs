/*
 * Shakes the camera once by screenShake on initialization. Zero or negative values skip the shake.
 */
using UnityEngine;

[System.Serializable]
public class SessionEventModule_BasicControls : SessionEventModule
{
    public float screenShake;

    public override void Initialize(SessionEvent s)
    {
        base.Initialize(s);
        if(screenShake > 0)
            CL_CameraControl.Shake(screenShake);
    }
}
