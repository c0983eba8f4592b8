/*
 * Fills and animates an end-of-run score screen: optional tip and death texts, a medal image with
 * a title, and a time-reduction label. For challenge screens ShowScreen plays the medal animation,
 * so SetMedalInfo should run first to set the text color that gets faded in. All tweens use
 * SetUpdate(true) and all waits use real time, so the animations also run while Time.timeScale is
 * zero.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UI_ScoreScreen : MonoBehaviour
{
    public TMP_Text tipText;
    public bool useTipText = true;
    public TMP_Text deathText;
    public bool useDeathText = true;
    public bool isChallengeScreen;

    public TMP_Text scoreRankText;
    public Image scoreRankImage;
    public TMP_Text timeDifferenceText;

    public void ShowScreen()
    {
        if (isChallengeScreen)
        {
            PlayMedalAnimation();
        }
    }

    public void SetTip(string tip)
    {
        if(!useTipText)
        {
            return;
        }

        if(tipText != null)
        {
            tipText.text = tip;
        }
    }

    public void SetDeathText(string text)
    {
        if(!useDeathText)
        {
            return;
        }

        if(deathText != null)
        {
            deathText.text = text;
        }
    }

    public void SetMedalInfo(string medalTitle, Sprite medalImage, Color textColor)
    {
        scoreRankImage.sprite = medalImage;
        scoreRankText.text = medalTitle;
        scoreRankText.color = textColor;
    }

    public void PlayMedalAnimation()
    {
        StartCoroutine(MedalAnimation());
    }
    IEnumerator MedalAnimation()
    {
        // The target text color is captured before the text is cleared and faded back in at the
        // end, so a SetMedalInfo color set mid-animation is overwritten.
        Color textColor = scoreRankText.color;
        // The image starts enlarged and invisible, then fades in, punches, shrinks to normal size
        // with an overshoot, and punches again with a slight rotation.
        scoreRankImage.transform.localScale = Vector3.one * 1.8f;

        scoreRankImage.color = Color.clear;
        scoreRankText.color = Color.clear;

        yield return new WaitForSecondsRealtime(0.5f);

        scoreRankImage.DOColor(Color.white, 0.5f).SetUpdate(true);
        // Yielding WaitForCompletion makes each step wait for its tween, while the color fades and
        // the rotation run alongside.
        yield return scoreRankImage.transform.DOPunchScale(Vector3.one * 0.3f,
            0.3f, 5, 0.5f).SetUpdate(true).WaitForCompletion();
        yield return scoreRankImage.transform.DOScale(1,
            0.35f).SetUpdate(true).SetEase(Ease.OutBack).WaitForCompletion();
        scoreRankImage.transform.DOPunchRotation(Vector3.one * 3f, 0.5f, 10, 1).SetUpdate(true);
        yield return scoreRankImage.transform.DOPunchScale(Vector3.one * 0.2f,
           0.5f, 5, 0.5f).SetUpdate(true).WaitForCompletion();

        scoreRankText.DOColor(textColor, 0.5f).SetUpdate(true);


        yield break;
    }

    public void PlayTimeReductionAnimation(float timeReduction)
    {
        // Without a time label the call does nothing.
        if(timeDifferenceText == null)
        {
            return;
        }
        StartCoroutine(TimeReductionAnimation());
        IEnumerator TimeReductionAnimation()
        {
            // The label fades to white during the punches and then ends green.
            Color textColor = Color.green;
            timeDifferenceText.gameObject.SetActive(true);
            timeDifferenceText.transform.localScale = Vector3.one * 1.8f;

            timeDifferenceText.text = "-" + DarkMachineFunctions.SecondsToTimeString(timeReduction, "mm\\:ss\\:ff");

            yield return new WaitForSecondsRealtime(0.5f);

            timeDifferenceText.DOColor(Color.white, 0.5f).SetUpdate(true);
            yield return timeDifferenceText.transform.DOPunchScale(Vector3.one * 0.3f,
                0.3f, 5, 0.5f).SetUpdate(true).WaitForCompletion();
            yield return timeDifferenceText.transform.DOScale(1,
                0.35f).SetUpdate(true).SetEase(Ease.OutBack).WaitForCompletion();
            timeDifferenceText.transform.DOPunchRotation(Vector3.one * 3f, 0.5f, 10, 1).SetUpdate(true);
            yield return timeDifferenceText.transform.DOPunchScale(Vector3.one * 0.2f,
               0.5f, 5, 0.5f).SetUpdate(true).WaitForCompletion();

            yield return timeDifferenceText.DOColor(textColor, 0.5f).SetUpdate(true);
        }
    }


 

}
