/*
 * Shows a Steam leaderboard for the current game mode in a fixed pool of row objects. Refresh
 * picks score or time from what the mode supports and hides the panel if it supports neither.
 * SwitchScore and SwitchType cycle the view and then reload. UpdateScore builds the leaderboard
 * name from the mode and difficulty settings, fetches entries asynchronously, and fills, colours
 * and avatars the rows.
 */
using Steamworks.Data;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Color = UnityEngine.Color;

//Lord forgive me for the uneeded complexity I have added to this script...
public class Leaderboard_Panel : MonoBehaviour
{
    public bool refreshOnEnable = true;
    public int scoresToPull = 10;

    public Transform scoreRoot;
    public Leaderboard_Score scorePrefab;
    public TMP_Text title;
    public TMP_Text scoreTypeText;

    public LeaderboardType defaultType;
    public ScoreType scoreType;

    public Color isMeColor = Color.red;

    List<Leaderboard_Score> scoreObjects;

    void Awake()
    {
        // Rows are created once in Awake; Refresh and UpdateScore only show and hide them, so
        // scoresToPull should be set before Awake.
        CreateScoreObjects();
    }

    void OnEnable()
    {
        if(refreshOnEnable) Refresh();
    }

    public void Refresh()
    {
        for (int i = 0; i < scoreObjects.Count; i++)
        {
            scoreObjects[i].gameObject.SetActive(false);
        }

        // Score takes priority when the mode offers both kinds of leaderboard.
        if(CL_GameManager.gamemode.scoreLeaderboardScore)
        {
            scoreType = ScoreType.score;
        }
        else if(CL_GameManager.gamemode.scoreLeaderboardTime)
        {
            scoreType = ScoreType.time;
        }
        else
        {
            gameObject.SetActive(false);
            return;
        }

        switch (scoreType)
        {
            case ScoreType.score:
                scoreTypeText.text = "Score";
                break;
            case ScoreType.time:
                scoreTypeText.text = "Time";
                break;
        }

        UpdateScore();
    }

    public void SwitchScore()
    {
        // Toggles between the two score types, then forces back to the only type the mode supports
        // if it lacks one.
        scoreType = (ScoreType)((int)(scoreType + 1) % 2);

        if(CL_GameManager.gamemode.scoreLeaderboardTime == false)
        {
            scoreType = ScoreType.score;
        }
        else if(CL_GameManager.gamemode.scoreLeaderboardScore == false)
        {
            scoreType = ScoreType.time;
        }

        switch (scoreType)
        {
            case ScoreType.score:
                scoreTypeText.text = "Score";
                break;
            case ScoreType.time:
                scoreTypeText.text = "Time";
                break;
        }

        UpdateScore();
    }

    public void SwitchType()
    {
        // Cycles through the three types in enum order; the surrounding view is titled "Global".
        defaultType = (LeaderboardType)(LeaderboardType)((int)(defaultType + 1) % 3);
        Debug.Log(defaultType);
        switch (defaultType)
        {
            case LeaderboardType.top:
                title.text = "Leaderboard - Top";
                break;
            case LeaderboardType.friendsOnly:
                title.text = "Leaderboard - Friends";
                break;
            case LeaderboardType.surrounding:
                title.text = "Leaderboard - Global";
                break;
        }

        UpdateScore();
    }

    void CreateScoreObjects()
    {
        scoreObjects = new List<Leaderboard_Score>();
        for (int i = 0; i < scoresToPull; i++)
        {
            Leaderboard_Score s = Instantiate(scorePrefab, scoreRoot);
            scoreObjects.Add(s);
        }
    }

    /// <summary>
    /// Called without being awaited by Refresh and the switch methods, so the rows fill in as the
    /// Steam requests complete.
    /// </summary>
    public async Task UpdateScore()
    {
        for(int i = 0; i < scoreObjects.Count; i++)
        {
            scoreObjects[i].gameObject.SetActive(false);
        }

        M_Gamemode gamemode = CL_GameManager.gamemode;
        string sType = "-score";
        if (scoreType == ScoreType.time)
        {
            sType = "-time";
        }

        string extras = "";
        if (SettingsManager.settings.g_hard && gamemode.scoreLeaderboardHard) extras += "-hard";
        if (SettingsManager.settings.g_competitive && gamemode.scoreLeaderboardIronKnuckle) extras += "-ik";

        // The name is the base name followed by optional "-hard" and "-ik" and then "-score" or
        // "-time", for example base-hard-ik-time.
        var leaderboard = await Steamworks.SteamUserStats.FindLeaderboardAsync(CL_GameManager.gamemode.steamLeaderboardName + extras + sType);
        if (leaderboard == null) return;
        LeaderboardEntry[] scores = null;

        switch (defaultType)
        {
            case LeaderboardType.top:
                scores = await leaderboard.Value.GetScoresAsync(scoresToPull);
                break;
            case LeaderboardType.friendsOnly:
                scores = await leaderboard.Value.GetScoresFromFriendsAsync();
                break;
            case LeaderboardType.surrounding:
                // Asks for up to half of scoresToPull on each side of the player, for example -5
                // to 5 with 10; if that returns null, the top scores are shown instead.
                scores = await leaderboard.Value.GetScoresAroundUserAsync(-scoresToPull / 2, scoresToPull / 2);
                if(scores == null)
                {
                    scores = await leaderboard.Value.GetScoresAsync(scoresToPull);
                }
                break;
        }

        if (scores == null) return;

        for(int i = 0; i < scoreObjects.Count; i++)
        {
            // Rows beyond the number of returned entries stay hidden.
            if(i >= scores.Length)
            {
                scoreObjects[i].gameObject.SetActive(false);
                continue;
            }

            scoreObjects[i].gameObject.SetActive(true);

            scoreObjects[i].positionText.text = $"<mspace=''>{scores[i].GlobalRank}</mspace>";
            scoreObjects[i].nameText.text = scores[i].User.Name ?? "";

            if(scoreType == ScoreType.time)
            {
                TimeSpan t = TimeSpan.FromSeconds(scores[i].Score);
                if(gamemode.timeMeasure == M_Gamemode.TimeScoreMeasure.milliseconds)
                {
                    // Millisecond-mode scores are stored in hundredths of a second; for example,
                    // 12345 becomes 123.45 seconds and is shown as 02:03:45.
                    t = TimeSpan.FromSeconds(scores[i].Score / 100f);
                    scoreObjects[i].scoreText.text = string.Format(@"{0:mm\:ss\:ff}", t);
                }
                else
                {
                    scoreObjects[i].scoreText.text = string.Format(@"{0:hh\:mm\:ss}", t);
                }
            }

            else
            {
                scoreObjects[i].scoreText.text = $"{scores[i].Score}";
            }

            Steamworks.Friend friend = new Steamworks.Friend(scores[i].User.Id);
            // Each row's avatar is awaited in turn, so the rows after it wait for this fetch.
            Steamworks.Data.Image? image = await friend.GetMediumAvatarAsync();
            Texture2D tex = image.HasValue ? SteamManager.ConvertSteamIcon(image.Value) : null;
            scoreObjects[i].profile.texture = tex;

            // Colours are set in both branches because rows are reused, and a previous highlight
            // would otherwise remain.
            if(scores[i].User.IsMe)
            {
                scoreObjects[i].positionText.color = isMeColor;
                scoreObjects[i].nameText.color = isMeColor;
                scoreObjects[i].scoreText.color = isMeColor;
            }
            else
            {
                scoreObjects[i].positionText.color = Color.white;
                scoreObjects[i].nameText.color = Color.white;
                scoreObjects[i].scoreText.color = Color.white;
            }
        }
    }

    /// <summary>
    /// The order matters, because SwitchType steps through these values with modulo 3.
    /// </summary>
    public enum LeaderboardType
    {
        top, friendsOnly, surrounding
    }

    /// <summary>
    /// The order matters, because SwitchScore toggles these values with modulo 2.
    /// </summary>
    public enum ScoreType
    {
        score, time
    }
}

/// <summary>
/// Holds the UI references for one leaderboard row; the panel writes into the texts and the image
/// but not into username.
/// </summary>
public class Leaderboard_Score : MonoBehaviour
{
    public string username;
    public RawImage profile;
    public TMP_Text nameText;
    public TMP_Text positionText;
    public TMP_Text scoreText;
}
