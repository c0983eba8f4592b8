/*
 * Watches CL_GameManager.roaches each frame and counts every increase as roaches banked for this
 * challenge. With a bank target, it shows a "BANK n ROACHES" objective and updates it on each
 * gain. When the total reaches the target, it shows successText, plays the earn sound and invokes
 * finishEvent, once. Gains while the total is at or above the target can add bonus score to
 * GamemodeModule_Challenge, and decreases count only when allowScoreReduction is set.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Runs after scripts with the default order each frame, so Update sees roach changes those scripts
/// made in the same frame.
/// </summary>
[DefaultExecutionOrder(10)]
public class CH_RoachCollector : MonoBehaviour
{
    /// <summary>
    /// The last value read from CL_GameManager.roaches; each Update treats the difference from it
    /// as gained or lost.
    /// </summary>
    int currentRoaches = 0;
    int totalBanked = 0;

    public bool useBankTarget = true;
    public int bankTarget = 40;

    public bool bankAddsExtraScore = true;

    public string successText;
    bool hasFinished = false;

    public UnityEvent finishEvent;

    public float roachAddedScoreMultiplier = 100;

    public bool allowScoreReduction = false;

    private void Start()
    {
        if (useBankTarget)
        {
            // The header is delayed half a second and is cancelled if a roach is banked first,
            // because each gain calls StopAllCoroutines.
            StartCoroutine(WaitForText($"BANK {bankTarget} ROACHES", 0.5f));
            UI_ObjectiveViewer.CreateOrUpdateObjective("roachcollector", $"BANK {bankTarget} ROACHES", $"{totalBanked} / {bankTarget}");

        }
    }

    private void Update()
    {
        if (currentRoaches != CL_GameManager.roaches)
        {
            int diff = CL_GameManager.roaches - currentRoaches;

            if (diff > 0)
            {
                totalBanked += diff;
                if (useBankTarget)
                {
                    if (!hasFinished)
                    {
                        if (totalBanked >= bankTarget)
                        {
                            hasFinished = true;
                            // Stopping coroutines cancels a pending progress printout so it cannot
                            // replace the success text.
                            StopAllCoroutines();
                            CL_UIManager.instance.ascentHeader.ShowText(successText);
                            UI_ObjectiveViewer.CreateOrUpdateObjective("roachcollector", $"BANK {bankTarget} ROACHES", $"<color=green>{totalBanked} / {bankTarget}</color>", true);
                            UI_ObjectiveViewer.PlayEarnSound();
                            finishEvent.Invoke();
                        }
                        else
                        {
                            StopAllCoroutines();
                            // Restarting the coroutine means a burst of gains shows one printout,
                            // four seconds after the last gain.
                            StartCoroutine(WaitToShowPrintout());
                            UI_ObjectiveViewer.CreateOrUpdateObjective("roachcollector", $"BANK {bankTarget} ROACHES", $"{totalBanked} / {bankTarget}", true);

                        }
                    }
                    else
                    {
                        UI_ObjectiveViewer.CreateOrUpdateObjective("roachcollector", $"BANK {bankTarget} ROACHES", $"<color=green>{totalBanked} / {bankTarget}</color>", true);
                    }
                }

                // This block runs whether or not useBankTarget is set. With target 40, multiplier
                // 100 and a total of 42, the panel shows (42 - 40) * 100 = 200.
                if(bankAddsExtraScore && totalBanked >= bankTarget)
                {
                    GamemodeModule_Challenge.AddBonusScore(diff * roachAddedScoreMultiplier);

                    UI_ObjectiveViewer.CreateOrUpdateObjective("scorebonus", $"<color=red>SCORE BONUS", $"{Mathf.RoundToInt((totalBanked - bankTarget) * roachAddedScoreMultiplier)}", true);
                }
            }
            else
            {
                // Without allowScoreReduction a loss only lowers currentRoaches, so regaining
                // those roaches banks them again; for example, 10 to 7 to 10 banks 3 more.
                if(allowScoreReduction)
                {
                    totalBanked += diff; // Remove from banking
                }

                if (bankAddsExtraScore && allowScoreReduction)
                {
                    // diff is negative on this branch, so this call lowers the score.
                    GamemodeModule_Challenge.AddBonusScore(diff * roachAddedScoreMultiplier);

                    UI_ObjectiveViewer.CreateOrUpdateObjective("scorebonus", $"<color=red>SCORE BONUS", $"{Mathf.RoundToInt((totalBanked-bankTarget) * roachAddedScoreMultiplier)}", true);
                }
            }
     


            currentRoaches = CL_GameManager.roaches;
        }
    }

    public IEnumerator WaitForText(string text, float time)
    {
        yield return new WaitForSeconds(time);

        CL_UIManager.instance.ascentHeader.ShowText(text);
    }

    public IEnumerator WaitToShowPrintout()
    {
        yield return new WaitForSeconds(4f);
        int remain = bankTarget - totalBanked;
        // Clamped so that a total above the target reports 0 remaining.
        remain = Mathf.Max(remain, 0);

        CL_UIManager.instance.ascentHeader.ShowText($"{totalBanked} roaches banked. {remain} remain.");
    }
}
