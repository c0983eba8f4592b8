/*
 * Shows this GameObject only in hard mode, or only outside it when disable is set, and re-applies
 * the choice whenever settings refresh.
 */
using UnityEngine;

public class UT_HardModeEnable : MonoBehaviour
{
    public bool disable;

    private void Awake()
    {
        // Subscribing in Awake and unsubscribing in OnDestroy keeps the handler attached while the
        // object is inactive. That is what lets a settings change turn it back on.
        SettingsManager.SettingsRefreshUpdate += CheckStatus;
    }
    private void OnDestroy()
    {
        SettingsManager.SettingsRefreshUpdate -= CheckStatus;
    }

    private void OnEnable()
    {
        CheckStatus();
    }

    public void CheckStatus()
    {
        // The object is active when g_hard differs from disable.
        gameObject.SetActive(SettingsManager.settings.g_hard ? !disable : disable);
    }
}
