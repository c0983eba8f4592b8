/*
 * Compares the death floor's height with this object's height and fires outputEvent when the
 * chosen condition holds. It polls every frame or runs only when Check is called. The triggered
 * flag latches a success, so outputEvent fires on the change to success, or on every success when
 * triggerEveryCheck is set. With runOnce, all checks stop after the first success.
 */
using UnityEngine;
using UnityEngine.Events;
using Drawing;
using Unity.Mathematics;

public class UT_GooTrigger : MonoBehaviourGizmos
{
    public enum Trigger
    {
        above,
        below
    }
    public Trigger trigger;

    public bool active = true;
    public UnityEvent outputEvent;
    public UnityEvent failEvent;

    public bool runOnce = true;
    bool triggered;
    public bool checkEveryFrame = true;
    public bool triggerEveryCheck;

    private void Update()
    {
        if(checkEveryFrame) { Check(); }
    }

    public void Check()
    {
        if(!active) { return; }
        // With runOnce, a success sets triggered and this return blocks every later check, so
        // triggered is never reset.
        if(runOnce && triggered) { return; }

        bool triggerSuccess = false;

        if (DEN_DeathFloor.instance != null)
        {
            switch (trigger)
            {
                case Trigger.above:
                    // Equal heights count as failure for both "above" and "below".
                    if (DEN_DeathFloor.instance.transform.position.y > transform.position.y)
                    {
                        triggerSuccess = true;
                    }
                    else
                    {
                        triggerSuccess = false;
                    }
                    break;

                case Trigger.below:
                    if (DEN_DeathFloor.instance.transform.position.y < transform.position.y)
                    {
                        triggerSuccess = true;
                    }
                    else
                    {
                        triggerSuccess = false;
                    }
                    break;
            }
        }
        else
        {
            // With no floor present, an on-call check succeeds, while per-frame polling treats it
            // as failure.
            if(!checkEveryFrame)
            {
                triggerSuccess = true;
            }
        }

        if(triggerSuccess)
        {
            if(!triggered || triggerEveryCheck)
            {
                triggered = true;
                outputEvent.Invoke();
            }
        }
        else
        {
            // A failure re-arms the latch so the next success fires again.
            if(triggered)
            {
                triggered = false;
            }

            // failEvent fires only in on-call mode, so per-frame polling does not spam it.
            if (!checkEveryFrame)
            {
                failEvent.Invoke();
            }
        }
    }
    public void SetActive(bool b)
    {
        active = b;
    }

    public override void DrawGizmos()
    {
        Draw.Label2D(transform.position + Vector3.up * .1f, name + ": " + active.ToString() + "\nTYPE: " + trigger.ToString() + " : " + (checkEveryFrame?"EVERY FRAME":"ON CALL"), Color.red);
    }
}
