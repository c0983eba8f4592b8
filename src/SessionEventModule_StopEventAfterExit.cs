/*
 * Each frame, stops the owning event once the current region, subregion or level differs from the
 * one the event started in. Which of the three is checked depends on exitEvent.
 */
using UnityEngine;

[System.Serializable]
public class SessionEventModule_StopEventAfterExit : SessionEventModule
{
    public enum ExitEvent
    {
        afterRegion,
        afterSubregion,
        afterLevel
    }

    public ExitEvent exitEvent;

    public override void Update()
    {
        base.Update();

        switch (exitEvent)
        {
            default:
                break;
            case ExitEvent.afterRegion:
                // Regions are compared by name. If either region is null, the event keeps running.
                if (sessionEvent.startRegion != null && CL_EventManager.currentRegion != null && sessionEvent.startRegion.regionName != CL_EventManager.currentRegion.regionName)
                {
                    sessionEvent.StopEvent();
                }
                break;
            case ExitEvent.afterSubregion:
                // When the event started outside any subregion, it stops as soon as any subregion
                // becomes current.
                if(sessionEvent.startSubregion == null)
                {
                    if(sessionEvent.startSubregion != CL_EventManager.currentSubregion)
                    {
                        sessionEvent.StopEvent();
                    }
                }
                else if(CL_EventManager.currentSubregion == null || sessionEvent.startSubregion.subregionName != CL_EventManager.currentSubregion.subregionName)
                {
                    // Compared by name. Leaving for no current subregion also stops the event.
                    sessionEvent.StopEvent();
                    Debug.Log($"Ending Event {sessionEvent} - Moved from {sessionEvent.startSubregion.subregionName} to {(CL_EventManager.currentSubregion != null ? CL_EventManager.currentSubregion.subregionName : "none")}");
                }
                break;
            case ExitEvent.afterLevel:
                // Levels are compared directly rather than by name.
                if (sessionEvent.startLevel != CL_EventManager.currentLevel)
                {
                    sessionEvent.StopEvent();
                }
                break;
        }
    }
}
