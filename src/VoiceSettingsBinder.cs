/*
 * Binds a button to a two-way voice setting. It shows the stored choice as Voice 1 or Voice 2, and
 * each press flips between 0 and 1, plays that voice's example clip and saves the new value.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class VoiceSettingsBinder : MonoBehaviour
{
    public string settingName;
    public Button voiceToggle;
    public TMP_Text text;
    private int curValue = 0;
    public AudioClip[] voiceExamples;

    void Start()
    {
        // Initialize UI based on current settings
        PullSetting();
        voiceToggle.onClick.AddListener(() => UpdateSetting());
    }


    private void PullSetting()
    {
        string valueStr = SettingsManager.GetSetting(settingName );
        
        // The stored setting must be an integer string, or int.Parse throws.
        int value  = int.Parse(valueStr);
        curValue = value;

        ToggleDisplay(value);
    }

    private void ToggleDisplay(int value) {
        // Stored values are 0-based and shown 1-based, so 0 reads as Voice 1.
        text.text = "Voice " + (value + 1);
    }

    public void UpdateSetting()
    {
        // Any value other than 1 flips to 1, so the result is always 0 or 1. That value indexes
        // voiceExamples, which needs at least two clips.
        if(curValue == 1) { curValue = 0; }
        else { curValue = 1; }
        
        ToggleDisplay(curValue);
        AudioManager.PlayUISound(voiceExamples[curValue], 0.7f, 1f);

        SettingsManager.SetSetting(new string[] { settingName, curValue.ToString() });
        SettingsManager.RefreshSettings(settingName);
    }
}
