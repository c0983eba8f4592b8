/*
 * Watches the global roach count and runs every configured check whenever it changes, firing a
 * check's event when the count is greater than, less than or equal to its amount.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class UT_RoachBankReader : MonoBehaviour
{
    [System.Serializable]
    public class CheckEvent
    {
        public enum CheckType
        {
            greater, lesser, equal
        }
        public string name;
        public CheckType type;
        public int checkAmount;
        public UnityEvent succeedEvent;

        bool hasRun;
        public void Check()
        {
            // Each check fires at most once until Reset, so a greater-than-10 check fires at 11
            // and stays quiet through later rises.
            if (hasRun)
                return;
            bool shouldRun = false;
            if (type == CheckType.greater)
            {
                if (CL_GameManager.roaches > checkAmount)
                    shouldRun = true;
            }
            else if (type == CheckType.equal)
            {
                if (CL_GameManager.roaches == checkAmount)
                    shouldRun = true;
            }
            else if (type == CheckType.lesser)
            {
                if (CL_GameManager.roaches < checkAmount)
                    shouldRun = true;
            }
            if (shouldRun)
            {
                succeedEvent.Invoke();
                hasRun = true;
            }
        }

        public void Reset()
        {
            hasRun = false;
        }
    }
    public List<CheckEvent> checkEvents;
    /// <summary>
    /// Starts at 0, so a count of 0 at load triggers no check until the count moves.
    /// </summary>
    int lastRoachAmount;
    public bool resetOnChange;

    void Update()
    {
        if (lastRoachAmount != CL_GameManager.roaches)
        {
            lastRoachAmount = CL_GameManager.roaches;
            // Resetting before checking lets each event fire again on every change where its
            // condition holds.
            if (resetOnChange)
                Reset();
            Check();
        }
    }

    public void Check()
    {
        foreach (var e in checkEvents)
        {
            e.Check();
        }
    }
    public void Reset()
    {
        foreach (var e in checkEvents)
        {
            e.Reset();
        }
    }
}
