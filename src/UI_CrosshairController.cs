/*
 * Applies the hand icon scale, crosshair scale and crosshair sprite from the current settings,
 * once on enable and again on each SettingsRefreshUpdate event while the object is enabled.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UI_CrosshairController : MonoBehaviour
{
    public Transform crosshair;
    public Transform handsRoot;
    public Image crosshairRenderer;
    public List<Sprite> crosshairSprites;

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
        handsRoot.localScale = Vector3.one * SettingsManager.settings.handIconScale;
        crosshair.localScale = Vector3.one * SettingsManager.settings.crosshairScale;
        // settings.crosshair is used directly as a list index, so it must lie between 0 and
        // crosshairSprites.Count - 1.
        crosshairRenderer.sprite = crosshairSprites[SettingsManager.settings.crosshair];
    }
}
