/*
 * Stops the owning event once the configured number of seconds has passed since initialization,
 * counting down by frame time.
 */
using UnityEngine;

[System.Serializable]
public class SessionEventModule_StopEventAfterTime : SessionEventModule
{
    public float timer;
    float timeRemaining;

    public override void Initialize(SessionEvent s)
    {
        timeRemaining = timer;
        base.Initialize(s);
    }

    public override void Update()
    {
        timeRemaining -= Time.deltaTime;
        
        base.Update();

        // A timer of zero or less stops the event on the first Update.
        if (timeRemaining <= 0 && sessionEvent != null)
        {
            sessionEvent.StopEvent();
        }
    }
}
