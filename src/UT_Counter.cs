/*
 * Counts up to maxCount and fires each CounterEvent once, the first time the count reaches its
 * activateCount. Reset clears the count and re-arms every event; Unity also calls Reset in the
 * editor when the component is reset.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class UT_Counter : MonoBehaviour
{
    [Serializable]
    public class CounterEvent
    {
        public string name;
        public UnityEvent countEvent;
        public bool hasRun;
        public int activateCount = 1;
    }

    public int count;
    public int maxCount = 5;

    public List<CounterEvent> counterEvents;

    public virtual void AddCount(int i)
    {
        // The count is capped but not floored, so a negative i lowers it. With count 3, maxCount 5
        // and i 4, count becomes 5. An event whose activateCount exceeds maxCount never fires.
        count = Mathf.Min(count + i, maxCount);
        foreach (CounterEvent e in counterEvents)
        {
            if (!e.hasRun && e.activateCount <= count)
            {
                e.countEvent.Invoke();
                e.hasRun = true;
            }
        }
    }

    public virtual void Reset()
    {
        foreach (CounterEvent e in counterEvents)
        {
            e.hasRun = false;
        }
        count = 0;
    }
}
