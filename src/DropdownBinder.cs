/*
 * Keeps a dropdown's selected index in step with a named integer setting: Start loads the index,
 * and OnUpdateDropDown writes it back and reapplies all settings.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class DropdownBinder : MonoBehaviour
{
    public string settingName;

    public TMP_Dropdown dropdown;

    private Dictionary<int, string> dropdownDictionary;

    void Start()
    {
        PullSetting();
    }

    private void PullSetting()
    {
        string d = SettingsManager.GetSetting(settingName);

        // int.Parse throws if the stored value is null or not a whole number.
        dropdown.value = int.Parse(d);
    }

    public void OnUpdateDropDown()
    {
        SettingsManager.SetSetting(new string[] { settingName, dropdown.value.ToString() });
        SettingsManager.RefreshSettings();
    }
}
