/*
 * Shows the object only while the competitive setting is on, or only while it is off when disable
 * is set. It rechecks on enable and on each SettingsRefreshUpdate.
 */
using UnityEngine;

public class UT_CompetitiveModeEnable : MonoBehaviour
{
    public bool disable;
    private void Awake()
    {
        // Subscribing in Awake keeps the handler attached while the object is inactive, so a
        // refresh can turn it back on.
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
        gameObject.SetActive(SettingsManager.settings.g_competitive ? !disable : disable);
    }
}
