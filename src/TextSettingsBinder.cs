/*
 * Shows a named setting as text once at Start, and offers DisplayFloat to show a float rounded to
 * roundedLevel decimals, e.g. 0.756 with 2 gives 0.76.
 */
using TMPro;
using UnityEngine;

public class TextSettingsBinder : MonoBehaviour
{
    public string settingName;
    public int roundedLevel = 2;

    private TMP_Text text;

    void Start()
    {
        text = GetComponent<TMP_Text>();
        PullSetting();
    }

    private void PullSetting()
    {
        string d = SettingsManager.GetSetting(settingName);

        if (d == null || text == null) return;

        text.text = d;
    }

    public void DisplayFloat(float value)
    {
        float roundedValue = (float)System.Math.Round(value, roundedLevel);
        if (text != null) text.text = roundedValue.ToString();
    }
}
