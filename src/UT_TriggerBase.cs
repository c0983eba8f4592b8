/*
 * Keeps triggerObjects pruned of objects that have left. Each check tests one tracked object,
 * round-robin, against the collider's bounds grown by 2 and removes it when it is outside.
 * FixedUpdate checks every physics step, while TriggerTick checks on every fifth call, starting at
 * a random phase.
 */
using System.Collections.Generic;
using UnityEngine;
using Drawing;

public class UT_TriggerBase : MonoBehaviourGizmos
{
    public string[] triggerTags = new string[] { "Player" };

    internal List<GameObject> triggerObjects = new List<GameObject>();
    int tickFrame = 5;
    private int stillInsideCheckCounter;
    private Collider triggerCollider;

    internal virtual void Start()
    {
        tickFrame = UnityEngine.Random.Range(0, 10);
        triggerCollider = GetComponent<Collider>();
    }

    internal virtual void TriggerTick()
    {
        tickFrame--;
        if (tickFrame <= 0)
        {
            tickFrame = 5;
            TickBoundsCheck();
        }

    }

    internal virtual void TickBoundsCheck()
    {
        if (triggerCollider == null)
            return;
        if (triggerObjects.Count > 0)
        {
            // Wraps the index when the list has shrunk or the end has been passed.
            if (stillInsideCheckCounter >= triggerObjects.Count)
            {
                stillInsideCheckCounter = 0;
            }

            var curBounds = triggerCollider.bounds;
            // Expand adds 2 to the size, which gives 1 unit of margin on each side.
            curBounds.Expand(2);
            if (!curBounds.Contains(triggerObjects[stillInsideCheckCounter].transform.position))
            {
                // The index is not advanced, so the next check reads the element that shifted into
                // this slot.
                RemoveIndexFromTrigger(stillInsideCheckCounter);
            }
            else
            {
                stillInsideCheckCounter++;
            }
        }
    }

    internal virtual void RemoveIndexFromTrigger(int i)
    {
        triggerObjects.RemoveAt(i);
    }

    internal virtual void FixedUpdate()
    {
        TickBoundsCheck();
    }
}
