/*
 * Fills a dropdown with every display mode the screen reports, labelled with width, height and
 * refresh rate, and selects the one that matches the current resolution and the stored
 * refreshRate. When none matches, an extra entry for the current resolution is appended and
 * selected. Choosing an entry writes its width, height and rate to the settings and refreshes all
 * of them, which reapplies the display.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class Settings_Resolution : MonoBehaviour
{
    public TMP_Dropdown dropdown;

    private Resolution[] resolutions;

    void Start()
    {
        resolutions = Screen.resolutions;

        // Create a list to hold the options
        List<TMP_Dropdown.OptionData> options = new List<TMP_Dropdown.OptionData>();

        int currentResolutionIndex = -1;

        for (int i = 0; i < resolutions.Length; i++)
        {
            TMP_Dropdown.OptionData option = new TMP_Dropdown.OptionData();
            option.text =
                resolutions[i].width
                + "x"
                + resolutions[i].height
                + " "
                + resolutions[i].refreshRateRatio.value + "hz";

            if (resolutions[i].width == Screen.currentResolution.width)
            {
                if (resolutions[i].height == Screen.currentResolution.height)
                {
                    // The rate is compared as text, so it matches only if it is formatted exactly
                    // as SettingsManager stored it.
                    if (resolutions[i].refreshRateRatio.value.ToString() == SettingsManager.settings.refreshRate)
                    {
                        currentResolutionIndex = i;
                    }
                }
            }

            options.Add(option);
        }

        if (currentResolutionIndex == -1)
        {
            TMP_Dropdown.OptionData option = new TMP_Dropdown.OptionData();
            option.text = Screen.currentResolution.width.ToString()
            + "x"
            + Screen.currentResolution.height
            + " "
            + Screen.currentResolution.refreshRateRatio.value + "hz";

            options.Add(option);
            // The appended entry sits past the end of resolutions, e.g. with 8 modes it gets index
            // 8.
            currentResolutionIndex = options.Count - 1;
        }

        // Add the options to the dropdown
        dropdown.AddOptions(options);

        // Set the current resolution as the default selection
        dropdown.value = currentResolutionIndex;
    }

    public void OnUpdateDropDown()
    {
        // Picking the appended entry fails this check, so it changes nothing.
        if (dropdown.value < resolutions.Length)
        {
            Resolution newRes = resolutions[dropdown.value];
            SettingsManager.SetSetting(new string[] { "screenResX", newRes.width.ToString() });
            SettingsManager.SetSetting(
                new string[] { "screenResY", newRes.height.ToString() }
            );
            SettingsManager.SetSetting(
                new string[] { "refreshRate", newRes.refreshRateRatio.value.ToString() }
            );
            SettingsManager.RefreshSettings();
        }
    }
}
