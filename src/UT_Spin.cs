/*
 * Spins the object, easing its speed toward rotate times multiplier while spinning and toward zero
 * when stopped. The rotation is applied in local or world space as Euler degrees per second times
 * dir, which OnFlip sets to -1 or 1. An optional audio source starts and stops with SetSpinning,
 * and its pitch and volume follow the current speed.
 */
using UnityEngine;

public class UT_Spin : MonoBehaviour, Flippable
{
    public bool local;
    public bool spinning = true;
    Vector3 curRotate = Vector3.zero;
    public Vector3 rotate;
    int dir = 1;
    public float acceleration = 1;
    public float multiplier = 1;
    Quaternion initialRotation;

    [Header("Audio")]
    public AudioSource audioSource;

    private void Start()
    {
        if (local)
        {
            initialRotation = transform.localRotation;
        }
        else
        {
            initialRotation = transform.rotation;
        }
        // When spinning is set at start, the object begins at full speed without easing up.
        if (spinning)
        {
            curRotate = rotate * multiplier;
        }
    }

    public void SetSpin(Vector3 s)
    {
        rotate = s;
    }

    public void SetSpinning(bool b)
    {
        spinning = b;
        if (audioSource)
        {
            if (spinning)
            {
                audioSource.Play();
            }
            else
            {
                audioSource.Stop();
            }
        }
    }
    public void ToggleSpin()
    {
        SetSpinning(!spinning);
    }

    public void Revert()
    {
        // Restores the rotation captured in Start; the current spin speed is left as it is.
        if (local)
        {
            transform.localRotation = initialRotation;
        }
        else
        {
            transform.rotation = initialRotation;
        }
    }

    public void SetMultiplier(float f)
    {
        multiplier = f;
    }

    public void Reverse()
    {
        // Negating the multiplier eases the spin down through zero and into the opposite
        // direction, whereas OnFlip changes direction at once.
        multiplier = -multiplier;
    }

    void Update()
    {
        if (CL_GameManager.gMan.isPaused)
        {
            return;
        }
        if (!spinning)
        {
            // Each frame closes a fraction deltaTime*acceleration of the gap, e.g. about 1.7% at
            // 60 fps with acceleration 1.
            curRotate = Vector3.Lerp(curRotate, Vector3.zero, Time.deltaTime * acceleration);
        }
        else
        {
            curRotate = Vector3.Lerp(curRotate, rotate * multiplier, Time.deltaTime * acceleration);
        }
        if (local)
        {
            transform.localRotation *= Quaternion.Euler(curRotate * Time.deltaTime * dir);
        }
        else
        {
            transform.rotation *= Quaternion.Euler(curRotate * Time.deltaTime * dir);
        }

        if (audioSource != null)
        {
            // Scales with curRotate relative to rotate, not to rotate*multiplier. Half speed gives
            // half of audioPitch, and with multiplier 2 the value climbs toward twice audioPitch.
            audioSource.pitch = curRotate.magnitude / rotate.magnitude * audioPitch;
            audioSource.volume = curRotate.magnitude / rotate.magnitude * audioVolume;
        }
    }

    public float audioVolume = 1;
    public float audioPitch = 1;

    public void OnFlip(bool flipped)
    {
        // A true flip reverses dir; false restores it.
        if (flipped)
        {
            dir = -1;
        }
        else
        {
            dir = 1;
        }
    }
}
