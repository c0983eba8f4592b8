/*
 * Counts down from time to zero, firing endEvent at zero and intermediate events as their
 * thresholds are passed, and can restart itself. Awake starts it when runOnAwake is set. Start
 * loads curTime and links each intermediate event to this timer, which GetTime needs; OnValidate
 * relinks them after inspector edits. Reset restores the full time and rearms the events, and Stop
 * also halts the timer. A game pause freezes it even in unscaled mode.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class UT_Timer : MonoBehaviour
{
    public string description;
    public float time = 60;
    float curTime;
    bool running;
    public bool runOnAwake, repeat, unscaledTime;
    public List<IntermediateEvent> otherEvents = new List<IntermediateEvent>();

    public UnityEvent endEvent;

    [System.Serializable]
    public class IntermediateEvent
    {
        public float time;
        public UnityEvent timeEvent;
        public bool hasRun;
        public bool timeFromStart;
        UT_Timer parentTimer;

        public void SetParentTimer(UT_Timer t)
        {
            parentTimer = t;
        }

        /// <summary>
        /// Returns the curTime value at which the event fires. By default time means seconds
        /// remaining. With timeFromStart it is measured from the start, e.g. a 60 s timer and time
        /// 10 give a threshold of 50, which fires 10 s after the start.
        /// </summary>
        public float GetTime()
        {
            if (!timeFromStart)
            {
                return time;
            }
            else
            {
                return parentTimer.time - time;
            }
        }
    }

    void Start()
    {
        curTime = time;
        SetupEvents();
    }

    private void Awake()
    {
        if (runOnAwake)
        {
            running = true;
        }
    }

    private void OnValidate()
    {
        SetupEvents();
    }

    void SetupEvents()
    {
        foreach (IntermediateEvent e in otherEvents)
        {
            e.SetParentTimer(this);
        }
    }


    void Update()
    {
        if (CL_GameManager.gMan.isPaused)
        {
            return;
        }
        if (running)
        {
            if (unscaledTime)
            {
                curTime -= Time.unscaledDeltaTime;
            }
            else
            {
                curTime -= Time.deltaTime;
            }
            
            foreach (IntermediateEvent e in otherEvents)
            {
                // Each event fires once per run. Several can fire in the same frame if one long
                // frame passes several thresholds.
                if (curTime <= e.GetTime() && !e.hasRun)
                {
                    e.hasRun = true;
                    e.timeEvent.Invoke();
                }
            }

            if (curTime <= 0)
            {
                running = false;
                endEvent.Invoke();
                // endEvent runs first; repeat then restarts the timer with full time and rearmed
                // events.
                if (repeat)
                {
                    Play(true);
                }
            }
        }
    }

    public void Play(bool reset = false)
    {
        running = true;
        if (reset)
        {
            Reset();
        }
    }

    public void Pause()
    {
        running = false;
    }

    public void Reset()
    {
        curTime = time;
        foreach (IntermediateEvent e in otherEvents)
        {
            e.hasRun = false;
        }
    }

    public void Stop()
    {
        running = false;
        Reset();
    }

    public void AddTime(float t)
    {
        // This can push curTime above time, and events that have already run stay marked as run.
        curTime += t;
    }
}
