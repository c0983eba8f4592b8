/*
 * Adds decaying random shake to the first child of this transform, driven by two static delegates
 * that every enabled instance subscribes to. Strength accumulates, eases toward zero each frame,
 * and is sampled into a new random offset and rotation at a throttled interval. The component also
 * stores a local root position and tests whether a target lies within an angle of the view
 * direction.
 */
using System;
using UnityEngine;

public class CL_CameraControl : MonoBehaviour
{
    float shakeAmount = 0;
    /// <summary>
    /// Countdown until the next random offset is applied.
    /// </summary>
    float shakeTime = 0.01f;
    private Vector3 localRoot;

    public Camera camera;

    public static Action<float> Shake;
    public static Action<Vector3,float,float> ShakeAtPosition;

    private void Start(){localRoot = transform.localPosition;}

    /// <summary>
    /// Each overload of ShakeCamera is bound to the delegate with the matching signature.
    /// </summary>
    private void OnEnable(){Shake += ShakeCamera;ShakeAtPosition += ShakeCamera;}
    private void OnDisable(){Shake -= ShakeCamera;ShakeAtPosition -= ShakeCamera;}

    private void LateUpdate()
    {
        // At 60 fps the factor is about 0.1, so roughly a tenth of the remaining shake is removed
        // each frame.
        shakeAmount = Mathf.Lerp(shakeAmount, 0, Time.deltaTime * 6);
        
        // Starting from 0.01 and dropping 0.4 per second, a new offset comes about every 0.025 s,
        // or every second frame at 60 fps.
        shakeTime -= Time.deltaTime * 0.4f;
        
        if (shakeTime <= 0 && shakeAmount > 0.001f)
        {
            shakeTime = 0.01f;
            
            // Offset length is capped at 0.5 units and the rotation's Euler vector at 20.5
            // degrees.
            transform.GetChild(0).localPosition = Vector3.ClampMagnitude(UnityEngine.Random.insideUnitSphere * shakeAmount,0.5f);
            transform.GetChild(0).localRotation = Quaternion.Euler(Vector3.ClampMagnitude(UnityEngine.Random.insideUnitSphere * shakeAmount * 30,20.5f));
        }
    }
    
    public void UpdateLocalPosition(Vector3 newPos){
        localRoot = newPos;
    }

    public Vector3 GetLocalPosition(){
        return localRoot;
    }
    //Shakes the camera by a certain a mount
    public void ShakeCamera(float amount)
    {
        shakeAmount = shakeAmount + amount;
    }
    public void ShakeCamera(Vector3 position, float amount, float distance)
    {
        // Linear falloff: with distance 10, a source 5 units away gives factor 0.5, and a source
        // 10 or more units away gives 0.
        float amountMod = 1f - Mathf.Clamp01(Vector3.Distance(position, transform.position) / distance);
        ShakeCamera(amount * amountMod);
    }
    
    /// <summary>
    /// Used to calculate the ammount of camera distance by distance
    /// </summary>
    /// <param name="position">Position of the shake</param>
    /// <param name="amount">base amount of the shake</param>
    /// <param name="distance">distance of the shake</param>
    public static void CalculateShake(Vector3 position, float amount, float distance)
    {
        ShakeAtPosition?.Invoke(position, amount, distance);
    }
    
    public bool CanSeeTarget(Transform target, float maxAngle = 90)
    {
        float angle;
        if (camera != null)
        {
            // Angle is in degrees from 0 to 180, so the default 90 accepts targets strictly in
            // front of the view plane.
            angle = Vector3.Angle(camera.transform.forward, (target.position - camera.transform.position).normalized);
        }
        else
        {
            angle = Vector3.Angle(transform.forward, (target.position - transform.position).normalized);
        }
        
        if (angle < maxAngle)
        {
            return true;
        }

        return false;
    }
}
