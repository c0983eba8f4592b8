/*
 * Reflects a boolean setting on this object, either by hiding the GameObject while it is true or
 * by swapping the renderer's material. The check runs once in Start and again on each
 * SettingsRefreshUpdate, and the handler is unsubscribed on destroy.
 */
using DarkTonic.MasterAudio;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using WFowler1.BSP;

public class FX_QualityMaterialSwapper : MonoBehaviour
{
    public string settingName;
    public bool disableOnActive = false;

    Renderer renderer;
    public Material activeMaterial;
    public Material inactiveMaterial;

    void Start()
    {

        SettingsManager.SettingsRefreshUpdate += QualityCheck;

        renderer = GetComponent<Renderer>();


        QualityCheck();

    }

    private void OnDestroy()
    {
        SettingsManager.SettingsRefreshUpdate -= QualityCheck;
    }

    public void QualityCheck()
    {

        // bool.Parse accepts only "true" or "false" in any case and throws on other text.
        bool activeSet = bool.Parse(SettingsManager.GetSetting(settingName));

        if(disableOnActive)
        {
            gameObject.SetActive(!activeSet);
        }
        else
        {
            renderer.material = activeSet ? activeMaterial : inactiveMaterial;
        }

    }

}
