/*
 * Fires triggerEvent while this object is above, or below, a target height. The target is set half
 * a second after Start or whenever ResetTarget is called.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class UT_HeightCheck : MonoBehaviour
{
    public bool triggerWhenAbove = true;

    public bool relative;
    public float height;
    /// <summary>
    /// Absolute target height, or one computed once from the current position when relative is set.
    /// It is not updated as the object moves.
    /// </summary>
    float targetHeight;

    bool triggered;
    public UnityEvent triggerEvent;

    private void Start()
    {
        StartCoroutine(StartDelay());
    }

    private void Update()
    {
        // Only StartDelay sets triggered, so once armed the event fires on every frame the
        // condition holds. A height exactly equal to the target fires in neither mode.
        if(!triggered)
        {
            if(transform.position.y > targetHeight && triggerWhenAbove)
            {
                triggerEvent.Invoke();
            }
            else if(transform.position.y < targetHeight && !triggerWhenAbove)
            {
                triggerEvent.Invoke();
            }
        }
    }

    public void ResetTarget()
    {
        triggered = false;
        if(relative)
        {
            // For example, at y 3 with height 2 the target becomes 5.
            targetHeight = transform.position.y + height;
        }
        else
        {
            targetHeight = height;
        }
    }

    IEnumerator StartDelay()
    {
        // Holds off the height checks for the first 0.5 s, then arms them with ResetTarget.
        triggered = true;
        yield return new WaitForSeconds(.5f);
        ResetTarget();
    }
}
