/*
 * Fills a UI_ProgressionPopup on the same object once, at Start, with either an unlocked entry or
 * a hidden entry that shows progress or a hint.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_ProgressionLog : MonoBehaviour
{
    public ProgressionUnlock unlock; 
    private UI_ProgressionPopup popup;
    public ProgressionUnlock prerequisite;
    public Sprite unknownIcon;

    void Start()
    {
        popup = GetComponent<UI_ProgressionPopup>();

        bool unlocked = unlock.CheckUnlock();

        // The prerequisite is checked only when the unlock itself passes, so the entry shows as
        // unlocked only when both are unlocked.
        if(prerequisite != null && unlocked)
        {
            unlocked = prerequisite.CheckUnlock();
        }

        if (unlocked)
        {
            popup.UpdateInformation(unlock.unlockIcon, unlock.unlockLogDescription, "Unlocked");
        }
        else
        {
            // Progress text appears only when showProgression is set and some progress exists.
            // Zero progress falls back to the hint.
            if (unlock.showProgression && unlock.GetProgress() > 0)
            {
                popup.UpdateInformation(unknownIcon, "REDACTED", "Progress: " + unlock.GetProgressString() + " " + unlock.progressionString);
            } else
            {
                popup.UpdateInformation(unknownIcon, "REDACTED", unlock.unlockHint);

            }
        }

    }

}
