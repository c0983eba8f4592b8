/*
 * A two-state switch that fires activateEvent or deactivateEvent on each state set. Activate,
 * Deactivate and ToggleActivated all route to it. While locked, every state change and the enable
 * reset are ignored. Awake records the inspector value of active as the start state, and OnEnable
 * restores it when resetOnEnable is set.
 */
using UnityEngine;
using UnityEngine.Events;

public class UT_Toggle : MonoBehaviour, Activatable
{
    public bool active;
    bool startState;
    public bool locked;
    public UnityEvent activateEvent, deactivateEvent;
    public bool resetOnEnable;

    private void Awake()
    {
        startState = active;
    }

    private void OnEnable()
    {
        if (locked)
        {
            return;
        }
        if (resetOnEnable)
        {
            // This fires the matching event on every enable, including the first one after Awake.
            SetState(startState);
        }
    }

    public void Toggle()
    {
        if (locked)
        {
            return;
        }
        active = !active;
        if (active)
        {
            activateEvent.Invoke();
        }
        else
        {
            deactivateEvent.Invoke();
        }
    }

    public void SetState(bool b)
    {
        if (locked)
        {
            return;
        }
        // The event fires even when b equals the current state.
        active = b;
        if (active)
        {
            activateEvent.Invoke();
        }
        else
        {
            deactivateEvent.Invoke();
        }
    }

    public void SetLocked(bool b)
    {
        locked = b;
    }

    public void Deactivate()
    {
        SetState(false);
    }

    public void Activate()
    {
        SetState(true);
    }

    public void ToggleActivated()
    {
        Toggle();
    }

    public GameObject GetGameObject()
    {
        return gameObject;
    }
}
