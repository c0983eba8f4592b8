/*
 * Binds a Slider, or a SubmitSlider when no Slider is present, to a named float setting. Start
 * loads the stored value into the control and records it as lastValue, then subscribes so that
 * each change goes through UpdateSetting. UpdateSetting rounds the value, skips small changes,
 * then writes and refreshes the setting.
 */
using DarkMachine.UI;
using UnityEngine;
using UnityEngine.UI;

public class SliderSettingBinder : MonoBehaviour
{
    public string settingName;

    private Slider slider;

    private SubmitSlider submitSlider;

    private float lastValue;

    public bool updateOnValueChanged = true;

    void Start()
    {
        slider = GetComponent<Slider>();

        submitSlider = GetComponent<SubmitSlider>();
        PullSetting();

        // Listeners are added after PullSetting, so loading the stored value does not trigger a
        // write.
        if (slider != null)
        {
            slider.onValueChanged.AddListener(value => UpdateOnValueChanged());
        }
        else
        {
            submitSlider.onValueChanged.AddListener(value => UpdateOnValueChanged());
        }
    }

    private void PullSetting()
    {
        string d = SettingsManager.GetSetting(settingName);

        if (slider != null)
        {
            double v = System.Math.Round(slider.value, 2);
            if (d == null || slider == null) return;

            slider.value = lastValue = float.Parse(d);
        }
        else
        {
            double v = System.Math.Round(submitSlider.value, 2);
            if (d == null || submitSlider == null) return;

            submitSlider.value = lastValue = float.Parse(d);
        }
    }

    public void UpdateOnValueChanged()
    {
        // When this is off, the setting is written only when UpdateSetting is called directly.
        if (!updateOnValueChanged) return;
        UpdateSetting();
    }

    public void UpdateSetting()
    {
        float newValue = 0;

        if (slider != null)
        {
            // Rounds to two decimals, e.g. 0.756 becomes 0.76, so a move from 0.75 to 0.751 rounds
            // back to 0.75 and is not written.
            newValue = (float)System.Math.Round(slider.value, 2);
        }
        else
        {
            newValue = (float)System.Math.Round(submitSlider.value, 2);
        }

        // Changes of 0.01 or less are not written. lastValue starts at the loaded setting.
        if (Mathf.Abs(newValue - lastValue) > 0.01f)
        {
            lastValue = newValue;
            SettingsManager.SetSetting(new string[] { settingName, newValue.ToString() });
            SettingsManager.RefreshSettings(settingName);
        }
    }
}
