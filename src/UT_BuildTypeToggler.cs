/*
 * Deactivates its object on Awake unless the current build type equals enableType.
 */
using UnityEngine;

public class UT_BuildTypeToggler : MonoBehaviour
{
    public SettingsManager.BuildType enableType;
    private void Awake()
    {
        if (SettingsManager.buildType != enableType)
        {
            gameObject.SetActive(false);
        }
    }
}
