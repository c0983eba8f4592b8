/*
 * Game-mode scoring and end-of-run behaviour are split into modules that share one base class:
 * Initialize stores the owning mode, GetScore computes a run's score, OnFinish reacts to the run
 * ending and RunEvent receives named events. The challenge module scores by ascent or by time,
 * maps the score to a medal and, after a short realtime delay, plays the medal sound and checks
 * medal achievements. ChallengeMode reads saved scores across all game-mode assets to count medals
 * by rank. The training module keeps static sector settings, mirrors them into game flags and can
 * spawn a flood hazard when the run starts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class GamemodeModule
{
    /// <summary>
    /// Set by Initialize; subclasses that override Initialize call the base first so this is filled
    /// before they use it.
    /// </summary>
    internal M_Gamemode curGamemode;

    public virtual void Initialize(M_Gamemode m_Gamemode)
    {
        curGamemode = m_Gamemode;
    }

    public virtual void OnFinish(bool hasFinished)
    {

    }

    /// <summary>
    /// The base score is always 0; each subclass supplies its own formula.
    /// </summary>
    public virtual float GetScore(bool hasFinished = false)
    {
        float score = 0f;
        return score;
    }

    public virtual void RunEvent(string e)
    {

    }
}

[Serializable]
public class GamemodeModule_Challenge : GamemodeModule
{
    /// <summary>
    /// Ordered by rising scoreRequirement, since the medal lookups keep the last requirement met
    /// while scanning in list order.
    /// </summary>
    public List<Medal> medals;
    public Medal failureMedal;
    public string medalAppend;

    public bool useTime = false;
    public bool scoreUsesAscent = false;
    public float winScoreMultiplier = 5f;
    public float startingScore = 100f;

    float addedScore = 0f;
    float bonusScore = 0f;

    /// <summary>
    /// The static entry point for AddScore and AddBonusScore: it holds the most recently
    /// initialized challenge module, so score added before any Initialize is dropped.
    /// </summary>
    static GamemodeModule_Challenge instance;

    [Serializable]
    public class Medal
    {
        public string medalTitle;
        public Sprite medalSprite;
        public float scoreRequirement;
        public Color textColor = Color.white;
        public AudioClip audioClip;
    }

    public override void Initialize(M_Gamemode gamemode)
    {
        base.Initialize(gamemode);
        // Both counters are reset so that a new run does not carry over points from the previous
        // one.
        addedScore = 0f;
        bonusScore = 0f;
        instance = this;
    }

    public override void OnFinish(bool hasFinished)
    {
        float score = GetScore(hasFinished);
        
        if(hasFinished)
        {
            // A score below every requirement still gets the first medal, so medalRank below is at
            // least 1, unlike GetMedalRankFromScore, which returns 0 in that case.
            Medal currentMedal = GetMedalFromScore(score);
            StatManager.instance.GetScoreScreen(hasFinished).SetMedalInfo(currentMedal.medalTitle + medalAppend, currentMedal.medalSprite, currentMedal.textColor);
            int medalRank = medals.IndexOf(currentMedal) + 1;
            
            Debug.Log("Got Medal: " + medalRank);
            StatManager.sessionStats.UpdateStatistic("best-medal", medalRank, StatManager.Statistic.DataType.Int, StatManager.Statistic.ModType.Max, StatManager.Statistic.DisplayType.Default, StatManager.Statistic.ModType.Max);
            // Local coroutines capture currentMedal and run on the game manager, because this
            // module is a plain serializable class and cannot start coroutines itself.
            IEnumerator MedalSound()
            {
                yield return new WaitForSecondsRealtime(0.5f);
                if(currentMedal.audioClip != null)
                {
                    AudioManager.PlayUISound(currentMedal.audioClip);
                }

                // Runs after the delay, so any score the run just saved can count toward the
                // achievement totals.
                ChallengeMode.CheckChallengeAchievements();
            }
            CL_GameManager.gMan.StartCoroutine(MedalSound());
        }
        else
        {
            IEnumerator FailureSound()
            {
                yield return new WaitForSecondsRealtime(0.5f);
                if(failureMedal != null)
                {
                    AudioManager.PlayUISound(failureMedal.audioClip);
                }
            }
            CL_GameManager.gMan.StartCoroutine(FailureSound());
        }
    }

    public override float GetScore(bool hasFinished = false)
    {
        float score = 0f;

        if(scoreUsesAscent)
        {
            // In ascent mode the finished flag is ignored and the score is always ascent times
            // ascent rate.
            score = CL_GameManager.gMan.GetPlayerAscent() * CL_GameManager.gMan.GetPlayerAscentRate();
        }
        else
        {
            // Time-based score: for example, 20 added points, a 100 starting score and 60 seconds
            // give 120 / 60 = 2, plus 0.5 bonus gives 2.5; faster runs score higher.
            score = (addedScore + startingScore) / CL_GameManager.gMan.GetGameTime() + bonusScore;
            Debug.Log(CL_GameManager.gMan.GetGameTime());
            Debug.Log("Score Check = " + score);

            // An unfinished time-based run scores 0, so a failure gets no medal value.
            if (hasFinished == false)
            {
                score = 0f;
            }
        }

        // The score is rounded to two decimals with midpoint values going away from zero.
        score = (float)Math.Round(score, 2, MidpointRounding.AwayFromZero);

        return score;
    }

    /// <summary>
    /// Needs at least one medal. For example, requirements 0, 10 and 20 with a score of 15 give the
    /// second medal.
    /// </summary>
    public Medal GetMedalFromScore(float score)
    {
        Medal medal = medals[0];

        foreach(Medal m in medals)
        {
            if(score >= m.scoreRequirement)
            {
                medal = m;
            }
        }

        return medal;
    }

    /// <summary>
    /// A 1-based rank of the highest medal met in list order, or 0 if none is met; with
    /// requirements 0, 10 and 20, a score of 25 gives 3.
    /// </summary>
    public int GetMedalRankFromScore(float score)
    {
        int medalRank = 0;

        for (int i = 0; i < medals.Count; i++)
        {
            if (score >= medals[i].scoreRequirement)
            {
                medalRank = i + 1;
            }
        }

        return medalRank;
    }

    public static void AddScore(float f)
    {
        if(instance != null)
        {
            instance.addedScore += f;
        }
    }

    public static void AddBonusScore(float f)
    {
        if (instance != null)
        {
            instance.bonusScore += f;
        }
    }
}

public class ChallengeMode
{
    public static int GetMedalRankFromGamemode(M_Gamemode mode)
    {
        // A mode with no save data has never been played, so it counts as no medal.
        if (mode.GetGamemodeSaveData() == null)
        {
            return 0;
        }

        // Exact type match: subclasses of the challenge module are not treated as challenges here.
        if (mode.gamemodeModule != null && mode.gamemodeModule.GetType() == typeof(GamemodeModule_Challenge))
        {
            GamemodeModule_Challenge challenge = (GamemodeModule_Challenge)mode.gamemodeModule;
            float score = StatManager.GetStatisticFloat(mode.GetGamemodeSaveData().stats, "score");

            return challenge.GetMedalRankFromScore(score);
        }

        return 0;
    }

    public static GamemodeModule_Challenge.Medal GetMedalFromGamemode(M_Gamemode mode, int rank)
    {
        if (mode.gamemodeModule.GetType() != typeof(GamemodeModule_Challenge))
        {
            return null;
        }

        GamemodeModule_Challenge challenge = (GamemodeModule_Challenge)mode.gamemodeModule;
        // rank is used directly as an index into medals, so it must be between 0 and medals.Count
        // - 1.
        return challenge.medals[rank];
    }

    /// <summary>
    /// Walks every game-mode asset in the combined database and counts those whose saved medal rank
    /// equals rank exactly.
    /// </summary>
    public static int GetTotalMedalsForRank(int rank)
    {
        int totalCounter = 0;

        foreach(M_Gamemode mode in CL_AssetManager.GetFullCombinedAssetDatabase().gamemodeAssets)
        {
            if(GetMedalRankFromGamemode(mode) == rank)
            {
                totalCounter += 1;
            }
        }

        return totalCounter;
    }

    public static int GetTotalMedalsAtOrAboveRank(int rank)
    {
        int totalCounter = 0;

        // Sums exact counts for rank up to 4; for example, rank 3 adds the counts for ranks 3 and
        // 4.
        for(int i = rank; i < 5; i++)
        {
            totalCounter += GetTotalMedalsForRank(i);
        }

        return totalCounter;
    }

    public static void CheckChallengeAchievements()
    {
        Debug.Log("Gold+ Medals: " + GetTotalMedalsAtOrAboveRank(3));
        Debug.Log("Plat+ Medals: " + GetTotalMedalsAtOrAboveRank(4));
        // Each achievement is set once five or more modes reach the rank; the rank counts are
        // recomputed for each check.
        if (GetTotalMedalsAtOrAboveRank(3) >= 5)
        {
            CL_AchievementManager.SetAchievementValue("ACH_CHA_GOLD_5", true);
        }
        if (GetTotalMedalsAtOrAboveRank(4) >= 5)
        {
            CL_AchievementManager.SetAchievementValue("ACH_CHA_PLAT_5", true);
        }
    }
}

[Serializable]
public class GamemodeModule_Standard : GamemodeModule
{
    public float winScoreMultiplier = 5f;

    public override void OnFinish(bool hasFinished)
    {
    }

    public override float GetScore(bool hasFinished = false)
    {
        // Ascent times ascent rate, multiplied by winScoreMultiplier only on a finished run, then
        // rounded to two decimals.
        var score = CL_GameManager.gMan.GetPlayerAscent() * CL_GameManager.gMan.GetPlayerAscentRate();

        // Full ascent bonus
        if (hasFinished) score *= winScoreMultiplier;

        score = (float)Math.Round(score, 2, MidpointRounding.AwayFromZero);

        return score;
    }
}

[Serializable]
public class GamemodeModule_Training : GamemodeModule
{
    #region Sector Settings

    public class SectorSettings
    {
        // Zones
        public bool zoneClimbing = true;
        public bool zoneItems = true;
        public bool zoneMastery = true;

        // Sector
        public bool race = false;

        // Hazards
        public bool hazardFlood = false;
        public float floodSpeed = 0.1f;
        public bool hazardBarnacles = false;
        public bool hazardDrones = false;
        public bool hazardTurrets = false;
    }

    /// <summary>
    /// Static, so the chosen sector options outlive the module and are shared by every training
    /// module instance.
    /// </summary>
    public static SectorSettings sectorSettings;
    public DEN_DeathFloor floodAsset;
    
    /// <summary>
    /// Lazily creates default settings, so callers can edit them before any training run has
    /// initialized.
    /// </summary>
    public static SectorSettings GetSectorSettings()
    {
        if(sectorSettings == null)
        {
            sectorSettings = new SectorSettings();
        }

        return sectorSettings;
    }

    /// <summary>
    /// Reads sectorSettings without a null check, so it expects the settings to exist already, as
    /// GetSectorSettings and Initialize ensure.
    /// </summary>
    public static void UpdateSectorFlags()
    {
        CL_GameManager.SetGameFlag("race", sectorSettings.race, "", false);
        CL_GameManager.SetGameFlag("zoneClimbing", sectorSettings.zoneClimbing, "", false);
        CL_GameManager.SetGameFlag("zoneItems", sectorSettings.zoneItems, "", false);
        CL_GameManager.SetGameFlag("zoneMastery", sectorSettings.zoneMastery, "", false);
        CL_GameManager.SetGameFlag("hazardFlood", sectorSettings.hazardFlood, "", false);
        CL_GameManager.SetGameFlag("hazardBarnacles", sectorSettings.hazardBarnacles, "", false);
        CL_GameManager.SetGameFlag("hazardDrones", sectorSettings.hazardDrones, "", false);
        CL_GameManager.SetGameFlag("hazardTurrets", sectorSettings.hazardTurrets, "", false);
    }

    #endregion

    public float floodSpeedMult = 2f;
    public float winScoreMultiplier = 5f;
    /// <summary>
    /// Created empty on each Initialize; nothing in this class adds entries.
    /// </summary>
    private List<RoomScore> roomScores;

    public class RoomScore
    {
        public string id;
        public float timeToBeat;
    }

    public override void Initialize(M_Gamemode gamemode)
    {
        base.Initialize(gamemode);

        if(sectorSettings == null)
        {
            sectorSettings = new SectorSettings();
        }

        // Load Room Score Data
        roomScores = new List<RoomScore>();
        StatManager.SaveData.GameModeData gameModeData = gamemode.GetGamemodeSaveData();
        if(gameModeData != null)
        {
            // The stored room score value is cast to string only for logging; it is not parsed
            // into roomScores.
            var data = StatManager.GetStatisticValue(gameModeData.stats, "roomScoreData");
            Debug.Log((string)data);
        }

        // Pushes the current settings into game flags on each initialize, so the level sees the
        // options chosen before the run.
        UpdateSectorFlags();
    }

    public override void RunEvent(string e)
    {
        base.RunEvent(e);

        // The flood is only spawned on the "start" event, and only when the flood hazard is on.
        if(e == "start" && sectorSettings.hazardFlood)
        {
            var spot = new Vector3(0, -50, 0);
            var rot = Quaternion.identity;

            var floodInstance = GameObject.Instantiate(floodAsset, spot, rot);

            // The multiplier is clamped to at least 0.05. With defaults of 0.1 × 2 = 0.2, the
            // flood's base speed and its increase rate both become a fifth of the asset's values.
            var sM = Mathf.Max(floodSpeedMult, 0.05f);

            floodInstance.speed *= (sectorSettings.floodSpeed * sM);
            floodInstance.speedIncreaseRate *= (sectorSettings.floodSpeed * sM);
        }
    }

    public override void OnFinish(bool hasFinished)
    {

    }

    public override float GetScore(bool hasFinished = false)
    {
        // Same formula as the standard module, but the score is not rounded.
        float score = CL_GameManager.gMan.GetPlayerAscent() * CL_GameManager.gMan.GetPlayerAscentRate();

        if (hasFinished)
        {
            score *= winScoreMultiplier;
        }

        return score;
    }
}
