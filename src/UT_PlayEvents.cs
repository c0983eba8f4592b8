/*
 * Fires a configured UnityEvent on demand or, with playOnStart set, each time the component
 * becomes enabled.
 */
using UnityEngine;

public class UT_PlayEvents : MonoBehaviour
{
    public UnityEngine.Events.UnityEvent playEvent;
    public bool playOnStart;

    private void Awake()
    {
        // Awake still runs when the component starts disabled, so this covers the case where
        // OnEnable would not fire.
        if(playOnStart && !enabled)
        {
            PlayEvent();
        }
    }

    private void OnEnable()
    {
        if (playOnStart)
        {
            PlayEvent();
        }
    }

    public void PlayEvent()
    {
        playEvent.Invoke();
    }
}
