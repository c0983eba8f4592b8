/*
 * Describes one game mode as an editor asset and runs it. Initialize spawns the mode's objects
 * under a fresh root, puts the start items into the player's bag, can replace the level playlist
 * with levels named in the arguments, and makes sure a scoring module exists. GetGenerationList
 * gives world generation a list of levels: either the playlist as it stands, or levels drawn
 * region by region until levelsToGenerate is reached. Finish asks the module for a score and posts
 * the score and the run time to Steam leaderboards whose names carry hard and competitive
 * suffixes. Finish and GetPlayerScore both call gamemodeModule, which Initialize fills in when
 * nothing was serialized.
 */
using System.Collections.Generic;
using UnityEngine;
using Steamworks.Data;
using Color = UnityEngine.Color;
using System.Threading.Tasks;
using Sirenix.Utilities;

[CreateAssetMenu(fileName = "New Gamemode", menuName = "White Knuckle/Gamemode")]
public class M_Gamemode : ScriptableObject, WorldGenerator
{
    /// <summary>
    /// Only single and playlist change how GetGenerationList behaves. Every other value falls
    /// through to region-based generation.
    /// </summary>
    public enum GameType {
        standard,
        playlist,
        shuffledPlaylist,
        endlessPlaylist,
        single
    }
    
    /// <summary>
    /// Finish converts the run time by this unit before submitting it. Seconds leaves the time
    /// unchanged, minutes divides it by 60 and hours divides it by 3600.
    /// </summary>
    public enum TimeScoreMeasure {
        milliseconds,
        seconds,
        minutes,
        hours
    }
    
    public string gamemodeName;
    public bool useCustomCapsuleName;
    public string capsuleName;
    [SerializeReference]
    public GamemodeModule gamemodeModule;
    public GameType modeType;
    public string introText;
    [TextArea(8,10)]
    public string modeDescription;
    
    [Header("Mode Customization")]
    public List<GameObject> gamemodeObjects;
    public List<SpawnItem> startItems;
    public bool timeGoal;
    [System.Serializable]
    public class SpawnItem {
        public string itemid;
        public Vector2 position;
    }
    
    List<GameObject> spawnedObjects;
    
    //Statistic Modifiers
    [Space(5)] public bool isEndless;
    public bool allowCheatedScores;
    
    //Level List Info
    public List<string> modeTags;
    public List<M_Level> playlistLevels;
    public List<M_Region> regions;
    
    //Screen Info
    public Sprite capsuleArt;
    public Sprite screenArt;
    public Color gamemodeColor;
    public UI_GamemodeScreen_Panel gamemodePanel;
    
    //Unlock Objects
    public string unlockAchievement;
    public string unlockHint;
    public bool hiddenUntilUnlocked;
    public bool devOnly;
    
    public UI_ScoreScreen winScreen;
    public UI_ScoreScreen loseScreen;

    public string steamLeaderboardName;
    
    public bool allowAchievements = true;
    public bool allowHeightAchievements = true;
    public string gamemodeScene = "Game-Main";
    public bool hasRevives = true;
    public bool hasPerks = true;
    public bool baseGamemode = true;
    [Space(5)] public bool allowCheats = true;
    public bool saveRoaches = true;
    [Header("Gamemode Flags")]
    public string roachBankID = "standard-bank";
    public bool showBankAmount = true;
    public int levelsToGenerate = 4;
    public bool allowHardmode = true;
    public bool allowIronKnuckle = true;
    public float gooSpeedMult = 1;
    public float gooSpeedIncreaseMult = 1;
    public bool allowLeaderboardScoring = true;
    public bool scoreLeaderboardTime = true;
    public TimeScoreMeasure timeMeasure = TimeScoreMeasure.seconds;
    public bool scoreLeaderboardScore = true;
    public bool scoreLeaderboardHard = true;
    public bool scoreLeaderboardIronKnuckle = true;
    /// <summary>
    /// Initialize resets this flag and SavePlayerAscent sets it, so HasSavedPlayerInfo only reports
    /// ascent saved during the current run.
    /// </summary>
    private bool hasSavedPlayerInfo;
    private float savedPlayerAscent;

    /// <summary>
    /// Each element of args is a level asset name. When any names are given, they replace the
    /// serialized playlist.
    /// </summary>
    public void Initialize(string[] args)
    {
        // Fields on the asset outlive a single run, so the saved ascent is cleared here before
        // anything else.
        hasSavedPlayerInfo = false;
        savedPlayerAscent = 0;
        GameObject gamemodeRoot = new GameObject(gamemodeName + "-root");
        
        // The root object exists even when there is no player. Returning here skips the objects,
        // start items, playlist and module setup.
        if (ENT_Player.GetPlayer() == null)
            return;
        
        foreach (GameObject gamemodeObject in gamemodeObjects)
        {
            Instantiate(gamemodeObject, gamemodeRoot.transform);
        }

        List<Item> spawnItemList = new List<Item>();
        
        foreach (SpawnItem startItem in startItems)
        {
            Item newItem = CL_AssetManager.GetAssetGameObject(startItem.itemid).GetComponent<Item_Object>().itemData.GetClone();
            newItem.bagPosition = new Vector3(startItem.position.x, startItem.position.y, 1).normalized;
            // The item faces back toward the player, tilted upward, and then turns by the item's
            // own up direction.
            newItem.bagRotation = Quaternion.LookRotation(-ENT_Player.GetPlayer().transform.forward + Vector3.up * 0.5f) * Quaternion.LookRotation(newItem.upDirection);    
            spawnItemList.Add(newItem);
        }

        if (spawnItemList.Count > 0) {
            ENT_Player.GetInventory().LoadItemsIntoBag(spawnItemList);
        }
        
        if (playlistLevels == null)
            playlistLevels = new List<M_Level>();
        
        // Any arguments at all discard the serialized playlist, even if none of them resolve,
        // which can leave the playlist empty.
        if (args.Length > 0)
            playlistLevels = new List<M_Level> ();
            
        for (var i = 0; i < args.Length; i++)
        {
            var level = args[i];
            M_Level newLevel = CL_AssetManager.GetLevelAsset(level);

            if (newLevel != null)
            {
                CommandConsole.Log("Loaded Level Into List: " + newLevel);
                playlistLevels.Add(newLevel);
                // The null level is appended only when the last argument resolves. For example,
                // args [A, B] give [A, B, MX_Level_Null], while [A, missing] gives just [A].
                if (i == args.Length - 1)
                {
                    playlistLevels.Add(CL_AssetManager.GetLevelAsset("MX_Level_Null"));
                }
            } else
            {
                CommandConsole.Log("Error: Level does not exist - " + level);
            }
        }

        // Without a serialized module, a standard one with winScoreMultiplier 5 is used so that
        // later GetScore and OnFinish calls have a target.
        if (gamemodeModule == null) {
            GamemodeModule_Standard standardModule = new GamemodeModule_Standard();
            standardModule.winScoreMultiplier = 5f;
            gamemodeModule = standardModule;
        }
        
        gamemodeModule.Initialize(this);
    }

    public void Remove()
    {
        
    }

    public void Reset()
    {
    }


    public virtual async Task Finish(float time, bool hasFinished = false)
    {
        // The module is told about the finish before the eligibility checks, so it runs even when
        // nothing is submitted.
        gamemodeModule.OnFinish(hasFinished);
        // Submission stops if cheats were used without allowCheatedScores, if achievements are
        // disallowed without it, or if a custom seed, the manager's allowScores or the mode's own
        // leaderboard flag forbids it.
        if ((CommandConsole.hasCheated && !allowCheatedScores) || (!CL_GameManager.AreAchievementsAllowed() && !allowCheatedScores) || WorldLoader.customSeed || !CL_GameManager.gMan.allowScores || !allowLeaderboardScoring)
            return;

        var score = GetPlayerScore(hasFinished);
        Debug.Log(GetPlayerScore(hasFinished));

        var leaderboardTime = time;

        switch (timeMeasure) {
            case TimeScoreMeasure.milliseconds:
                leaderboardTime = leaderboardTime * 100;
                break;
            case TimeScoreMeasure.minutes:
                leaderboardTime = leaderboardTime / 60;
                break;
            case TimeScoreMeasure.hours:
                leaderboardTime = leaderboardTime / 3600;
                break;
        }

        // An empty leaderboard name turns off both submissions.
        if (steamLeaderboardName != "")
        {
            string gametypeAffix = "";
            // The suffixes add up. A hard, competitive run goes to name + "-hard-ik-score" and
            // name + "-hard-ik-time".
            if (scoreLeaderboardHard && CL_GameManager.IsHardmode())
                gametypeAffix += "-hard";
            if (scoreLeaderboardIronKnuckle && SettingsManager.settings.g_competitive)
                gametypeAffix += "-ik";

            if (scoreLeaderboardScore) {
                Leaderboard? thisLeaderboard = await Steamworks.SteamUserStats.FindLeaderboardAsync(steamLeaderboardName + gametypeAffix + "-score");
                if (thisLeaderboard != null)
                {
                    Leaderboard theLeaderboard = (Leaderboard) thisLeaderboard;
                    // The score is truncated to an int (12.9 becomes 12). The submission is
                    // started but not awaited.
                    theLeaderboard.SubmitScoreAsync((int)score);
                }
            }

            // Time is posted only for finished runs, while the score board also takes unfinished
            // ones.
            if (scoreLeaderboardTime && hasFinished) {
                Leaderboard? thisLeaderboard = await Steamworks.SteamUserStats.FindLeaderboardAsync(steamLeaderboardName + gametypeAffix + "-time");
                if (thisLeaderboard != null)
                {
                    Leaderboard theLeaderboard = (Leaderboard) thisLeaderboard;
                    theLeaderboard.SubmitScoreAsync((int)leaderboardTime);
                }
            }
        }
        
    }

    internal void SavePlayerAscent(float playerAscent)
    {
        savedPlayerAscent = playerAscent;
        hasSavedPlayerInfo = true;
    }

    internal bool HasSavedPlayerInfo()
    {
        return hasSavedPlayerInfo;
    }

    internal float GetSavedPlayerAscent()
    {
        return savedPlayerAscent;
    }

    /// <summary>
    /// For example, a hard run with the default ID uses "standard-bank-hard". This checks hardmode
    /// whether or not allowHardmode is set.
    /// </summary>
    public string GetRoachBankID()
    {
        if (CL_GameManager.IsHardmode())
            return roachBankID + "-hard";
        else
            return roachBankID;
    }

    public float GetPlayerScore(bool hasFinished = false)
    {
        return gamemodeModule.GetScore(hasFinished);
    }
    
    /// <summary>
    /// Single and playlist modes return the playlist directly. Otherwise levels come first from
    /// regionToGenerate and then from the other regions in turn, avoiding the same region twice in
    /// a row. The last level's pause flag is always set on the way out.
    /// </summary>
    public List<M_Level> GetGenerationList(M_Region lastRegion = null, M_Region regionToGenerate = null, M_Subregion startAfterSubregion = null)
    {
        var levelGenerationList = new List<M_Level>();
        
        //If the level is only a single level gamemode, instantly return that level.
        if (modeType == GameType.single) {
            levelGenerationList = new List<M_Level>();
            // Only the first playlist entry is used, so the playlist must not be empty.
            levelGenerationList.Add(playlistLevels[0]);
            FinalizeLevelList(ref levelGenerationList);
            return levelGenerationList;
        }
        
        
        //If the world is generating a specific level playlist, generate that one.
        if (modeType == GameType.playlist ) {
            levelGenerationList.AddRange(playlistLevels);
            FinalizeLevelList(ref levelGenerationList);
            return levelGenerationList;
        }
        
        //Add the levels of a region to load, if there is one specified.
        List<M_Level> regionOutLevels;
        if (regionToGenerate != null)
        {
            regionOutLevels = GetRegionLevels(regionToGenerate, lastRegion, startAfterSubregion);
            
            //If the region we are trying to generate has exceeded the amount of levels needed for a world gen run, return to break out of loop.
            levelGenerationList.AddRange(regionOutLevels);
            lastRegion = regionToGenerate;
            if (levelGenerationList.Count > levelsToGenerate)
            {
                // Only this path trims the list back to exactly levelsToGenerate. The loop below
                // can return more than that.
                levelGenerationList.SetLength(levelsToGenerate);
                FinalizeLevelList(ref levelGenerationList);
                return levelGenerationList;
            }
        }


        //What the code does, is find regions that ARE NOT THE LAST REGION, and sort it out.
        //Fixes bugs when using the same region in a row
        List<M_Region> regionLooper = new List<M_Region>();
        // When lastRegion sits in the middle, the looper holds the regions after it and then the
        // full list. For regions [A,B,C] with lastRegion A this gives [B,C,A,B,C]. A lastRegion
        // that is missing or last gives [A,B,C].
        if (lastRegion == null || regions.Count == 1 || lastRegion == regions[regions.Count - 1]) {
            regionLooper.AddRange(this.regions);
        } else
        {
            bool hasLastLevel = false;
            for (int i = 0; i < regions.Count; i++) {
            
                if (hasLastLevel)
                {
                    regionLooper.Add(regions[i]);
                } else if (hasLastLevel == false && regions[i] == lastRegion) {
                    hasLastLevel = true;
                }

                if (i == regions.Count - 1)
                {
                    regionLooper.AddRange(regions);
                }
            
            }
        }

        // The while test is checked only after a whole pass. Reaching exactly levelsToGenerate
        // mid-pass lets the following regions keep adding until the count goes over.
        while (levelGenerationList.Count < levelsToGenerate) {

            for (var i = 0; i < regionLooper.Count; i++) {
                var region = regionLooper[i];
                // A region equal to the previous one is skipped unless the looper has a single
                // entry.
                if (regionLooper.Count <= 1 || region != lastRegion) {
                    List<M_Level> outLevels = GetRegionLevels(region, lastRegion, startAfterSubregion);
                    levelGenerationList.AddRange(outLevels);
                    lastRegion = region;
                    if (levelGenerationList.Count > levelsToGenerate) {
                        FinalizeLevelList(ref levelGenerationList);
                        return levelGenerationList;
                    }
                    else if ( i == regionLooper.Count - 1) {
                        //After the generation loop has gone through, we just loop generation over again.
                        regionLooper = regions;
                    }
                }
            }
        }

        FinalizeLevelList(ref levelGenerationList);
        return levelGenerationList;
    }
    
    /// <summary>
    /// Only the final level's pauseGeneration is written: true for single mode, false otherwise.
    /// The flag is set on the shared level asset.
    /// </summary>
    private void FinalizeLevelList(ref List<M_Level> levelGenerationList)
    {
        //Pause the new level once it's loaded if the gamemode is a single-level gamemode, allowing it to be worked on.
        if (modeType == GameType.single) {
            levelGenerationList[levelGenerationList.Count - 1].pauseGeneration = true;
        } else {
            levelGenerationList[levelGenerationList.Count - 1].pauseGeneration = false;
        }
    }
    
    /// <summary>
    /// Each returned level is stamped with its source region, and nulls from region.GetLevels are
    /// dropped.
    /// </summary>
    private List<M_Level> GetRegionLevels(M_Region region, M_Region lastRegion = null, M_Subregion lastSubregion = null)
    {
        List<M_Level> outLevels = region.GetLevels(lastRegion, lastSubregion);

        foreach (var loopedLevel in outLevels)
        {
            if (loopedLevel == null)
                continue;

            loopedLevel.region = region;
        }

        // Removing from the back keeps the remaining indices valid during deletion.
        for (int i = outLevels.Count - 1; i >= 0; i--)
        {
            if (outLevels[i] == null)
                outLevels.RemoveAt(i);
        }

        return outLevels;
    }


    /// <summary>
    /// For example, "Mode" with hardmode and competitive both active and allowed becomes
    /// "Mode-Hardmode-Iron". This string is also the save data key.
    /// </summary>
    public string GetGamemodeName(bool includeOptions = true)
    {
        var returnString = gamemodeName;

        if (includeOptions) {
            if (allowHardmode && CL_GameManager.IsHardmode()) {
                returnString = returnString + "-Hardmode";
            }

            if (allowIronKnuckle && SettingsManager.settings.g_competitive) {
                returnString = returnString + "-Iron";
            }
        }

        return returnString;
    }

    /// <summary>
    /// Save data is keyed by the mode name with its options, as StatManager.SaveStats writes it,
    /// so hard and competitive runs keep their own wins count. A missing save entry counts as not won.
    /// </summary>
    public bool HasWonGamemode()
    {
        if (GetGamemodeSaveData() == null)
            return false;
        
        return StatManager.GetStatisticInt(GetGamemodeSaveData().stats, "wins") > 0;
    }
    
    public StatManager.SaveData.GameModeData GetGamemodeSaveData()
    {
        return StatManager.saveData.GetGameMode(GetGamemodeName());
    }

    public bool HasTag(string s)
    {
        return modeTags.Contains(s);
    }

    /// <summary>
    /// An empty list returns false.
    /// </summary>
    public bool HasAnyTag(List<string> strings)
    {
        foreach (var s in strings)
        {
            if (HasTag(s))
                return true;
        }

        return false;
    }
}
