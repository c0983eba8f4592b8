/*
 * Shows a medal sprite for a gamemode: either the best medal earned, or a chosen goal medal with
 * its required score or time. The gamemode comes from gamemodeHolder's GamemodeHolder component
 * when that field is set, otherwise from the game manager's current gamemode. Enabling the object
 * or calling Refresh waits one frame, then picks UpdateMedalIcon or UpdateGoalInfo by
 * showMedalGoal.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

public class UI_MedalViewer : MonoBehaviour
{
    [Header("Medal Info:")]
    public List<Sprite> medalSprites = new List<Sprite>();
    public Image medalImage;
    public TMPro.TMP_Text counterText;

    [Header("Settings:")]
    public bool showMedalGoal;
    public int medalGoalLevel = 0;
    public bool onlyShowIfSuccessful = false;
    /// <summary>
    /// When assigned, this object must carry a GamemodeHolder component; leave it empty to use the
    /// current gamemode.
    /// </summary>
    public GameObject gamemodeHolder;
    public enum ViewerType
    {
        currentGamemode,
        allGamemodes,
    }
    private void OnEnable()
    {
        Refresh();
    }

    /// <summary>
    /// The update runs one frame later through RefreshNextFrame, not during OnEnable itself.
    /// </summary>
    public void Refresh()
    {
        StartCoroutine(RefreshNextFrame());
    }

    private void UpdateMedalIcon()
    {
        M_Gamemode gamemode = null;
        if (gamemodeHolder != null)
        {
            gamemode = gamemodeHolder.GetComponent<GamemodeHolder>().GetGamemode();
            Debug.Log(gamemodeHolder.GetComponent<GamemodeHolder>());
            Debug.Log("Attempting to Get Gamemode from Holder");
        }
        else
        {
            gamemode = CL_GameManager.GetCurrentGamemode();
        }


        Debug.Log(gamemode);
        // current gamemode viewer
        if (gamemode != null)
        {
            int medalRank = ChallengeMode.GetMedalRankFromGamemode(gamemode);
            bool hasWon = gamemode.HasWonGamemode();
            Debug.Log($"Gamemode: {gamemode} :: {medalRank} :: {hasWon}");

            // With onlyShowIfSuccessful the rank drops by one, so rank 2 shows sprite 1 and rank 0
            // becomes -1 and is hidden.
            if (onlyShowIfSuccessful)
            {
                medalRank--;
            }

            // A negative rank, or an unwon gamemode in successful-only mode, hides the medal by
            // making the image transparent.
            if (medalRank <= -1 || (onlyShowIfSuccessful && !hasWon))
            {
                medalImage.color = Color.clear;
                return;
            }

            Debug.Log("Best Medal Found: " + medalRank);
            medalImage.sprite = medalSprites[medalRank];
            medalImage.color = Color.white;
            return;
        }
        else
        {
            // With no gamemode the image is transparent; assigning sprite 0 still requires
            // medalSprites to be non-empty.
            medalImage.sprite = medalSprites[0];
            medalImage.color = Color.clear;
            return;
        }
    }

    public void UpdateGoalInfo()
    {
        M_Gamemode gamemode = null;
        if (gamemodeHolder != null)
        {
            gamemode = gamemodeHolder.GetComponent<GamemodeHolder>().GetGamemode();
        }
        else
        {
            gamemode = CL_GameManager.GetCurrentGamemode();
        }


        // current gamemode viewer
        if (gamemode != null && gamemode.gamemodeModule.GetType() == typeof(GamemodeModule_Challenge))
        {
            var module = (GamemodeModule_Challenge)gamemode.gamemodeModule;

            var medal = module.medals[medalGoalLevel];

            medalImage.sprite = medalSprites[medalGoalLevel];

            if (module.useTime)
            {
                // For timed challenges the requirement divides startingScore to give seconds:
                // startingScore 600 with requirement 2 gives 300 s, shown as 05:00; the mm format
                // drops any hour part.
                TimeSpan t = TimeSpan.FromSeconds(Mathf.Round(module.startingScore / medal.scoreRequirement));
                string answer = t.ToString(@"mm\:ss");
                counterText.text = answer;
            }
            else
            {
                counterText.text = medal.scoreRequirement.ToString();
            }
        }
    }

    IEnumerator RefreshNextFrame()
    {
        yield return null;
        if (!showMedalGoal)
        {
            UpdateMedalIcon();
        }
        else
        {
            UpdateGoalInfo();
        }

    }
}
