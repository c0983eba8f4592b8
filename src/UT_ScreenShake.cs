/*
 * Sends camera shakes. ShakeScreen shakes from this object's position using intensity and radius,
 * or by intensity alone when globalShake is set. ShakeAmount always uses the global form.
 */
using UnityEngine;
using UnityEngine.Events;

public class UT_ScreenShake : MonoBehaviour
{
    public float radius = 10;
    public float intensity = 0.2f;
    public bool globalShake, constantShake;
    
    
    public void ShakeScreen()
    {
        if (!globalShake)
        {
            CL_CameraControl.CalculateShake(transform.position, intensity, radius);
        }
        else
        {
            CL_CameraControl.Shake.Invoke(intensity);
        }
    }

    public void ShakeAmount(float f)
    {
        CL_CameraControl.Shake.Invoke(f);
    }

    private void FixedUpdate()
    {
        if (constantShake)
        {
            // Scaled by the fixed step, e.g. intensity 0.2 with a 0.02 s step sends 0.004 on each
            // physics tick.
            CL_CameraControl.CalculateShake(transform.position, intensity * Time.fixedDeltaTime, radius);
        }
    }
}
