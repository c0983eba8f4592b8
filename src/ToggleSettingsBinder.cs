using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Binds a Toggle to a named setting stored as a string, which must parse with bool.Parse, such as
/// "True" or "False".
/// </summary>
public class ToggleSettingsBinder : MonoBehaviour
{
    public string settingName;
    private Toggle toggle;

    // Disable the setting box if another is false
    // Ex: Disable controller vibrate if game is in background
    public bool tiedToSetting;
    public bool invertTiedActive;
    public string tiedSetting;

    void Start()
    {
        toggle = GetComponent<Toggle>();
        
        // Initialize UI based on current settings
        PullSetting();
        
        // The listener is added after PullSetting, so setting isOn from saved settings at startup
        // does not write the setting back.
        toggle.onValueChanged.AddListener((value) => UpdateSetting());
        RefreshInteractable();
    }

    private void OnEnable() {
        SettingsManager.SettingsRefreshUpdate += OnSettingsChange;
    }

    private void OnDisable() {
        SettingsManager.SettingsRefreshUpdate -= OnSettingsChange;
    }


    private void PullSetting()
    {
        string valueStr = SettingsManager.GetSetting(settingName);
        toggle.isOn = bool.Parse(valueStr);
    }

    public void UpdateSetting()
    {
        SettingsManager.SetSetting(new string[] { settingName, toggle.isOn.ToString() });
        SettingsManager.RefreshSettings(settingName);
    }

    public void OnSettingsChange() {
        RefreshInteractable();
    }


    // Refreshes the setting button to interactable or non-interactable depending on the value of the asigned setting
    public void RefreshInteractable() {
        if(!tiedToSetting) return;
        // OnEnable subscribes before Start assigns the toggle, so a refresh event can arrive while
        // it is still null.
        if(toggle == null) return;
        bool state = bool.Parse(SettingsManager.GetSetting(tiedSetting));

        // With invertTiedActive off, the toggle is usable only while the tied setting is false.
        toggle.interactable = invertTiedActive ? state : !state;
    }
}
