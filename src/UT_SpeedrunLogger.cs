/*
 * Forwards its log string and save requests to the speedrun manager for use from events.
 */
using UnityEngine;

public class UT_SpeedrunLogger : MonoBehaviour
{
    public string logString;
    public void Log()
    {
        SpeedrunManager.AddEvent(logString);
    }
    public void SaveLog()
    {
        SpeedrunManager.SaveLog();
    }
}
