/*
 * Looks up a named session flag in CL_GameManager and fires flagTrueEvent or flagFalseEvent by its
 * state. Checks can run on enable, on start, periodically, or when CheckFlag is called. The
 * component also sets flags from "name:value" strings and tests the player inventory for an item
 * tag.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

public class UT_CheckFlag : MonoBehaviour
{
    public bool active = true;
    public string flagName;

    public bool checkOnEnable;
    public bool checkOnStart;
    public bool checkOnTick;
    public bool outputIfFlagIsNull;
    
    public UnityEvent flagFalseEvent;
    public UnityEvent flagTrueEvent;
    public bool runOnce;
    private bool hasRun;
    int checkFrame;

    private void Start()
    {
        // A random start of 0 to 19 frames spreads the first periodic checks of many instances
        // across frames; after that, each instance checks every 10 frames.
        checkFrame = UnityEngine.Random.Range(0, 20);
        if (checkOnStart)
        {
            CheckFlag();
        }
    }

    private void OnEnable()
    {
        if (!active)
            return;
        if (checkOnEnable)
        {
            CheckFlag();
        }
    }

    private void Update()
    {
        if (!active)
            return;
        if (checkOnTick)
        {
            checkFrame--;
            if (checkFrame <= 0)
            {
                CheckFlag();
                checkFrame = 10;
            }
        }
    }

    public void CheckFlag(bool forced = false)
    {
        // forced bypasses active but not runOnce.
        if(!active && !forced)
            return;
        if (runOnce)
        {
            if (hasRun)
                return;

        }

        // hasRun is set before the lookup, so with runOnce a check that finds no flag still counts
        // as the single run.
        hasRun = true;
        CL_GameManager.SessionFlag f = CL_GameManager.GetGameFlag(flagName);
        if (f == null)
        {
            if (outputIfFlagIsNull)
            {
                flagFalseEvent.Invoke();
            }

            return;
        }

        if (f.state)
        {
            flagTrueEvent.Invoke();
        }
        else
        {
            flagFalseEvent.Invoke();
        }

    }

    public void SetFlag(string dat)
    {
        // Expects "name:true" or "name:false". bool.Parse ignores case and throws on other text,
        // and a string with no colon throws when d[1] is read.
        string[] d = dat.Split(":");
        CL_GameManager.SetGameFlag(d[0], bool.Parse(d[1]));
    }
    
    public void SetSaveFlag(string dat)
    {
        string[] d = dat.Split(":");
        // Uses the same format as SetFlag, passing an empty string and true as the extra arguments
        // to SetGameFlag.
        CL_GameManager.SetGameFlag(d[0], bool.Parse(d[1]), "", true);
    }
    
    
    public void CheckPlayerInventoryForTag(string tag)
    {
        // With no player object, the false event fires without consulting the inventory.
        if (ENT_Player.playerObject == null)
        {
            flagFalseEvent.Invoke();
            return;
        }
        
        if (Inventory.instance.GetItemByTag(tag) != null)
        {
            flagTrueEvent.Invoke();
        }
        else
        {
            flagFalseEvent.Invoke();
        }
    }
}
