/*
 * Shows a saved roach-bank value in this text, refreshing on enable and on each settings refresh.
 */
using TMPro;
using UnityEngine;

public class UI_RoachBankAmount : MonoBehaviour
{
    public string roachBankID;
    TMP_Text text;
    void Awake()
    {
        text = GetComponent<TMP_Text>();
    }

    private void OnEnable()
    {
        SettingsManager.SettingsRefreshUpdate += Refresh;
        Refresh();
    }
    /// <summary>
    /// Unsubscribing pairs with OnEnable, so a disabled object is not refreshed.
    /// </summary>
    private void OnDisable()
    {
        SettingsManager.SettingsRefreshUpdate -= Refresh;
    }
    public void Refresh()
    {
        // Makes the Count Go to "--" if they are in competitive mode
        if (SettingsManager.settings.g_competitive)
        {
            text.text = "--";
        }
        else 
        {
            // In hard mode the lookup id gets a "-hard" suffix, so an id of bank1 reads
            // bank1-hard.
            text.text = StatManager.saveData.GetRoachBankByID(SettingsManager.settings.g_hard ?
                roachBankID + "-hard"
                : roachBankID).value.ToString();
        }
    }
}
