/*
 * Reads a named setting once at Start and fires the active or inactive event by its boolean value.
 */
using UnityEngine;

public class UT_SettingEvent : MonoBehaviour
{
    public string settingName;
    public UnityEngine.Events.UnityEvent activeEvent;
    public UnityEngine.Events.UnityEvent inactiveEvent;

    /// <summary>
    /// bool.Parse throws unless the setting text is True or False, ignoring case and surrounding
    /// spaces.
    /// </summary>
    private void Start()
    {
        // If active
        if(bool.Parse(SettingsManager.GetSetting(settingName)) == true)
        {
            activeEvent.Invoke();
        }
        
        // If inactive
        else
        {
            inactiveEvent.Invoke();
        }
    }
}
