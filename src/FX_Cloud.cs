/*
 * Shows or hides a cloud object from the cloud quality setting at start and again whenever
 * settings refresh.
 */
using UnityEngine;

public class FX_Cloud : MonoBehaviour
{
    public bool force;

    private float rand;

    private void Start()
    {
        SettingsManager.SettingsRefreshUpdate += QualityCheck;

        // Drawn once, so at quality 1 the same clouds, about half of them, stay visible across
        // refreshes; force keeps a cloud on. Values below 0 leave the object as it is.
        rand = Random.value;
        QualityCheck();
    }

    private void OnDestroy()
    {
        SettingsManager.SettingsRefreshUpdate -= QualityCheck;
    }

    public void QualityCheck()
    {
        if (SettingsManager.settings.cloudQuality >= 2)
        {
            gameObject.SetActive(true);
        }
        else if (SettingsManager.settings.cloudQuality == 1)
        {
            if (!force)
                gameObject.SetActive(rand > 0.5f);
            else
                gameObject.SetActive(true);
        }
        else if (SettingsManager.settings.cloudQuality == 0)
        {
            gameObject.SetActive(false);
        }
    }
}
