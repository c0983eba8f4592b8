/*
 * Enables or disables its object from the effect quality setting at start and on every settings
 * refresh.
 */
using UnityEngine;

public class FX_Quality : MonoBehaviour
{
    //hide on lower quality, turn off on lower quality
    public bool hideOnLowQuality = true;

    //the quality at which the effect is allowed
    public int quality;

    private float rand;

    private void Start()
    {
        SettingsManager.SettingsRefreshUpdate += QualityCheck;

        rand = Random.value;
        QualityCheck();
    }

    private void OnDestroy()
    {
        SettingsManager.SettingsRefreshUpdate -= QualityCheck;
    }

    public void QualityCheck()
    {
        if (SettingsManager.settings.effectQuality >= 2)
        {
            if (hideOnLowQuality)
                gameObject.SetActive(true);
        }
        else if (SettingsManager.settings.effectQuality == 1)
        {
            // At quality 1 the object stays on only when quality is below 1, such as 0; with
            // hideOnLowQuality false nothing is ever toggled.
            if (hideOnLowQuality)
                gameObject.SetActive(quality < SettingsManager.settings.effectQuality);
        }
        else if (SettingsManager.settings.effectQuality == 0)
        {
            if (hideOnLowQuality)
                gameObject.SetActive(false);
        }
    }
}
