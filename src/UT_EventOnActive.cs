using UnityEngine;

/// <summary>
/// General script for starting an event, when an object is activated.
/// This is for triggering custom events when the player spawns, where the spawn is directly in the scene.
/// </summary>
public class UT_EventOnActive : MonoBehaviour
{
    public bool runOnce;
    public bool onEnable = true;

    public UnityEngine.Events.UnityEvent startEvent;
    bool hasRun;

    void Start()
    {
        // Only one of Start or OnEnable fires the event. With onEnable set, it fires on every
        // enable unless runOnce stops it.
        if (onEnable) { return; }


        if (runOnce && hasRun) { return; }
        startEvent.Invoke();
        if (runOnce) { hasRun = true; }
    }

    void OnEnable()
    {
        if (!onEnable) { return; }

        if (runOnce && hasRun) { return; }
        startEvent.Invoke();
        if (runOnce) { hasRun = true; }
    }
}
