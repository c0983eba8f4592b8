/*
 * Scales this object uniformly to the UI scale setting on enable and on every settings refresh
 * while it stays enabled.
 */
using UnityEngine;

public class UI_UIScaleToSettings : MonoBehaviour
{
    private void OnEnable()
    {
        SettingsManager.SettingsRefreshUpdate += Refresh;
        Refresh();
    }
    private void OnDisable()
    {
        SettingsManager.SettingsRefreshUpdate -= Refresh;
    }

    void Refresh()
    {
        transform.localScale = Vector3.one * SettingsManager.settings.UIScale;
    }
}
