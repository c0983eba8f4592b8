/*
 * Keeps two sets of gameplay statistics: the current session's values in memory, and a persistent
 * save in save.json that collects totals across runs. Awake loads the save before anything reads
 * the static saveData. Loading can restore from a backup, archive older versions and upgrade them.
 * Awake then rebuilds every id dictionary, because JsonUtility does not serialize those
 * dictionaries. SaveStats merges session statistics into the global and per-gamemode totals,
 * records the roach bank and rewrites the file. OnDestroy calls it if no save happened earlier.
 * Each Statistic stores its value as a string that is parsed according to its DataType.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Steamworks;
using Steamworks.Data;
using UnityEngine;
using TMPro;


public class StatManager : MonoBehaviour
{
    /// <summary>
    /// Replaced with a new, empty GameStats in both Awake and OnDestroy, so session values never
    /// carry over to the next instance of this component.
    /// </summary>
    public static StatManager.GameStats sessionStats;
    /// <summary>
    /// Set by SaveStats and checked in OnDestroy. A run already saved, for example through
    /// ShowScoreScreen, is not merged a second time, which would add the session totals twice.
    /// </summary>
    private bool hasSaved;
    /// <summary>
    /// LoadStats compares the file's version against this value. A mismatch archives a copy of the
    /// file and takes an upgrade path, and the adopted save is stamped with this number.
    /// </summary>
    int saveVersion = 3;
    public static StatManager.SaveData saveData;
    public static StatManager instance;
    public static bool initialized;
    public static Action refreshStatText;
    public static bool showUpgradeDialogue;
    private string filePath;
    /// <summary>
    /// Static, so the count survives new instances. AttemptLoadBackup restores from the backup at
    /// most twice before giving up.
    /// </summary>
    static int loadAttempts = 0;
    
    private void Awake()
    {
        instance = this;
        StatManager.sessionStats = new StatManager.GameStats();
        saveData = null;//initialize it as null to avoid null errors with steamid initialization.
        this.filePath = Path.Combine(Application.persistentDataPath, "save.json");
        // LoadStats always leaves saveData assigned, with a GameStats in place. That lets the
        // dictionary rebuilds below run without a null check on gameStats.
        this.LoadStats();
        saveData.gameStats.InitializeDictionary();
        StatManager.sessionStats.InitializeDictionary();
        // gameModes can be absent in a new save. Each mode's dictionary is rebuilt so
        // UpdateGamemodeStats and UpdateUI can look its statistics up by id.
        if (saveData.gameModes != null)
            foreach (StatManager.SaveData.GameModeData gameMode in saveData.gameModes)
                gameMode.stats.InitializeDictionary();
        
        // The string[] overload of EraseStats matches the console command signature.
        CommandConsole.AddCommand("erasesavedata", EraseStats, true);
        StatManager.initialized = true;
    }

    void Start()
    {
        if (CL_GameManager.gamemode != null)
        {
            // The score screens are instantiated under this object so that UpdateUI's
            // GetComponentsInChildren finds their text fields. They stay hidden until
            // ShowScoreScreen runs. Without a gamemode, both screens stay null.
            winScreen = Instantiate(CL_GameManager.gamemode.winScreen, transform);
            loseScreen = Instantiate(CL_GameManager.gamemode.loseScreen, transform);
            winScreen.gameObject.SetActive(false);
            loseScreen.gameObject.SetActive(false);
        }
    }

    private void OnDestroy()
    {
        if (!this.hasSaved)
            this.SaveStats();

        StatManager.sessionStats = new StatManager.GameStats();
        StatManager.initialized = false;
    }

    public void SaveStats()
    {
        // When cheats were used and the gamemode disallows cheated scores, this returns before
        // anything happens. Stats, achievements and the file all stay untouched, and hasSaved
        // stays false.
        if(CommandConsole.hasCheated && !CL_GameManager.gamemode.allowCheatedScores)
        {
            //If the game in the cheated version, don't save the scores.
            return;
        }

        // When allowScores is false, no statistics or roaches are merged. Achievements are still
        // saved and the existing saveData is still written to disk.
        if (CL_GameManager.gMan.allowScores)//If the gameover condition allows us to store this data (to prevent cheating).
        {
            //First we sort out the roach data
            SaveData.RoachBank roachBank = StatManager.saveData.GetRoachBankByID(CL_GameManager.GetBaseGamemode().GetRoachBankID());

            //Store the session's roaches in the bank
            if (!SettingsManager.settings.g_competitive)
                roachBank.value = CL_GameManager.roaches;

            //Next, we sort out the stat saving.
            //Store the stats in the public save data.

            foreach (Statistic statistic in StatManager.sessionStats.statistics)
            {
                // Each session statistic is merged using its own defaultModType, which is Add
                // unless it was created otherwise. For example, a session value of 3 on an Add
                // statistic whose global value is 10 becomes 13. The last argument makes any
                // statistic created here default to Add.
                saveData.gameStats.UpdateStatistic(statistic.id, statistic.GetValue(), statistic.type, statistic.defaultModType, statistic.displayType, StatManager.Statistic.ModType.Add);
            }

            //Only store gamemode stats if a gamemode is active
            if (CL_GameManager.gamemode != null)
                StatManager.saveData.UpdateGamemodeStats(CL_GameManager.GetGamemodeName(true, false), StatManager.sessionStats);

        }

        //Don't allow cheated Achievements, just save whatever they already unlocked this session.
        CL_AchievementManager.SaveAchievements();

        //Then, save saveData to file.
        string str = JsonUtility.ToJson((object)saveData, true);
        // The whole file is rewritten each time. JsonUtility writes only the serialized fields, so
        // statsDictionary is not stored and must be rebuilt after loading.
        File.WriteAllText(this.filePath, str);

        // Refreshes the child labels so global and gamemode values show the totals that were just
        // merged.
        this.UpdateUI();
        this.hasSaved = true;//To prevent us saving the same stats multiple times by accident
    }

    public void LoadStats()
    {
        // When the file is missing, or holds 15 characters or fewer, the code falls through to the
        // end of this method. There it creates a new SaveData with an empty GameStats.
        if (File.Exists(this.filePath))
        {
            string str = File.ReadAllText(this.filePath);

            if (str.Length > 15)//If the length of the save string is greater than a base new file.
            {
                SaveData newSaveData;

                //Attempt to load the save in a new save-data file.
                try { newSaveData = JsonUtility.FromJson<StatManager.SaveData>(str); }
                catch (Exception ex)
                {
                    // A parse failure copies the unreadable file to save-error-backup.json and
                    // deletes the original. It then tries the backup. If AttemptLoadBackup
                    // declines, the recursive LoadStats finds no file and builds a new save. The
                    // return is required because newSaveData was never assigned.
                    Debug.LogError("Warning! Unable to load. Checking Backup: " + ex);

                    //Error -> Corrupted saving.
                    //We copy the file to a different location, then remove the file from persistant path.
                    File.Copy(filePath, Path.Combine(Application.persistentDataPath, "save-error-backup.json"), true);
                    //Then remove it from storage.
                    File.Delete(filePath);

                    //If we fail to load the save, attempt to load the backup save instead.
                    // With no usable backup, the file is gone, so loading again starts a fresh save.
                    if (!AttemptLoadBackup()) LoadStats();
                    return;
                }

                //Save backup - but only if we loaded it correctly.
                File.Copy(filePath, Path.Combine(Application.persistentDataPath, "save-backup.json"), true);

                // Any version other than saveVersion, older or newer, is archived below as
                // Backups/save-backup-v{version}.json. A later file with the same version
                // overwrites that archive.
                int currentVersion = newSaveData.version;
                 //If the file version is different from the current save data, make a back up of the current save version player data.
                 //This is to safely upgrade versions once we are ready.
                if (currentVersion != saveVersion)
                {
                    Directory.CreateDirectory(Path.Combine(Application.persistentDataPath, "Backups"));
                    File.Copy(filePath, Path.Combine(Path.Combine(Application.persistentDataPath, "Backups"), "save-backup-v" + currentVersion + ".json"), true);
                }
                
                //Convert versions
                if(currentVersion < 3)
                    foreach(SaveData.GameModeData modeData in newSaveData.gameModes)
                    {
                        // Files below version 3 keep roaches as a per-gamemode statistic named
                        // bank-roaches. Each mode's count (0 when the statistic is absent) is
                        // moved into a roach bank. HasStatistic builds the mode's dictionary here
                        // if it has no entries.
                        int storedRoaches = GetStatisticInt(modeData.stats, "bank-roaches");
                        
                        // The first part of the name, split on '-', selects the gamemode asset. A
                        // second part equal to Hardmode adds "-hard" to the bank id. For example,
                        // "X-Hardmode", whose asset has roachBankID "b", adds its roaches to bank
                        // "b-hard".
                        string[] splitName = modeData.name.Split('-');
                        bool hardMode = false;
                        if(splitName.Length > 1)
                        {
                            Debug.Log("Converting Gamemode: " + splitName[0] + " as " + splitName[1]);
                            if(splitName[1] == "Hardmode")
                                hardMode = true;
                        }
                        else Debug.Log("Converting Gamemode: " + splitName[0]);

                        // Modes whose asset is not found are skipped, so their stored roaches are
                        // not moved to any bank.
                        M_Gamemode modeAsset = CL_AssetManager.GetGamemodeAsset(splitName[0]);

                        if(modeAsset != null)
                        {
                            string bankID = modeAsset.roachBankID;
                            if(hardMode)
                                bankID += "-hard";
                            
                            // GetRoachBankByID creates a missing bank with value 0, so the first
                            // conversion into a new bank simply sets it to storedRoaches.
                            newSaveData.GetRoachBankByID(bankID).value += storedRoaches;

                            Debug.Log(string.Format("Roaches added to Bank {0}. Total Value: {1}, from {2}", bankID, newSaveData.GetRoachBankByID(bankID).value, storedRoaches));
                        }
                    }

                // When the version matches, the save is adopted as it is and the method returns.
                // No experience recalculation runs on this path.
                if (currentVersion == saveVersion)
                {
                    //If the save data is the save version as expected, assign it to the save directly.
                    StatManager.saveData = newSaveData;
                    if (StatManager.saveData.gameStats != null)
                        StatManager.saveData.gameStats.InitializeDictionary();
                    else
                        StatManager.saveData.gameStats = new GameStats();//If there was no stat profile... give it a blank one.
                    return;
                }
                //Otherwise the save comes from another version and is upgraded.
                else
                {
                    // Only the flag's name is compared, not its value. When a flag named
                    // ACH_HABITATION is present, the save is upgraded silently: no dialogue and no
                    // extra copies. Settings are wiped and XP is recalculated.
                    if(newSaveData.flags != null)
                    {
                        foreach(SaveData.SaveFlags flag in newSaveData.flags)
                        {
                            if(flag.name == "ACH_HABITATION")//If a flag has been found for specified non-Demo content
                            {
                                //Keep the player's results and upgrade the save without a dialogue.
                                StatManager.saveData = newSaveData;
                                StatManager.saveData.version = saveVersion;//Set the version of this save internally.
                                if (StatManager.saveData.gameStats != null)
                                    StatManager.saveData.gameStats.InitializeDictionary();
                                else
                                    StatManager.saveData.gameStats = new GameStats();//If there was no stat profile... give it a blank one.

                                // SaveExperience runs as a coroutine on this MonoBehaviour. It
                                // writes experience after half a second, and only if this object
                                // still exists then.
                                StartCoroutine(SaveExperience());
                                SettingsManager.WipeSettings();
                                return;
                            }
                        }
                    }

                    // This flag is only raised here; other code reads it to show the upgrade
                    // notice. The save-backup.json and save-demo.json copies are made before the
                    // in-memory version changes.
                    showUpgradeDialogue = true;
                    //Otherwise... upgrade the save and show a dialogue to alert the player
                    //First we spawn the demo warning and save backup.
                    File.Copy(filePath, Path.Combine(Application.persistentDataPath, "save-backup.json"), true);//Another just to be safe
                    File.Copy(filePath, Path.Combine(Application.persistentDataPath, "save-demo.json"), true);//This copy is to prevent the demo version of the game nuking the disk.
                    
                    //Then we load the new file data as normal.
                    StatManager.saveData = newSaveData;
                    StatManager.saveData.version = saveVersion;//Set the version of this save internally.
                    if (StatManager.saveData.gameStats != null)
                        StatManager.saveData.gameStats.InitializeDictionary();
                    else
                        StatManager.saveData.gameStats = new GameStats();//If there was no stat profile... give it a blank one.

                    // Settings are wiped only for saves at version 1 or below. Other upgraded
                    // saves keep their settings on this path.
                    if(currentVersion <= 1)
                        SettingsManager.WipeSettings();
                }

                // Both upgrade paths end by recalculating experience into progression-experience.
                StartCoroutine(SaveExperience());
                //End of player data load.

                return;
            }
            else
                saveData = new SaveData();
        }
        else
            saveData = new SaveData();//If we have no save, just create a new one. It will automatically be convered by versioning

        //Save that doesn't exist? Create a new one.
        StatManager.saveData.gameStats = new GameStats();
    }

    /// <summary>
    /// Returns true only after a backup longer than 5 characters has been copied over the main file
    /// and LoadStats has run again. After the copy, that backup is the main save for later launches
    /// too. If the backup also fails to parse, the nested LoadStats comes back here. The
    /// loadAttempts limit of 2 ends that loop by returning false, and the caller then starts a
    /// fresh save.
    /// </summary>
    bool AttemptLoadBackup()
    {
        if (loadAttempts < 2)
            if (File.Exists(Path.Combine(Application.persistentDataPath, "save-backup.json")))
                if (File.ReadAllText(Path.Combine(Application.persistentDataPath, "save-backup.json")).Length > 5)//Make sure the backup does not have no data in it
                {
                    Debug.LogError("Error! Failed to load save file. Attempting to load backup.");
                    //Make backup the prime file - so the player doesn't get interrupted again in the future.
                    File.Copy(Path.Combine(Application.persistentDataPath, "save-backup.json"), filePath, true);
                    loadAttempts++;
                    LoadStats();
                    return true;
                }
        return false;
    }

    void UpgradeVersion(string json, SaveData newSaveData)
    {
    }

    /// <summary>
    /// Lets the console call this with arguments, which are ignored.
    /// </summary>
    public void EraseStats(string[] args = null)//Works parsed as a command, while also accessible locally.
    { EraseStats(); }

    /// <summary>
    /// Resets achievements and deletes the save file. LoadStats then finds no file and puts a new,
    /// empty SaveData in memory, without writing to disk. After that it logs, restarts the scene
    /// and sets g_hard back to false.
    /// </summary>
    public void EraseStats()
    {
        //First reset achievements
        CL_AchievementManager.ResetAchievements();
        
        //Then reset stats, roaches
        if (filePath != null)
            File.Delete(filePath);

        LoadStats();

        //Then reload
        CommandConsole.Log("Erased all saved statistics and scores.");
        CL_GameManager.gMan.RestartScene();
        
        SettingsManager.SetSetting("g_hard", "false");
    }

    /// <summary>
    /// Each child text object picks its source by its name prefix: session-stat:, global-stat: or
    /// gamemode-stat:, followed by a statistic id. For example, an object named
    /// "global-stat:deaths" whose text is "Deaths: 0" becomes "Deaths: 12" when the stored value is
    /// 12. Unknown ids leave the text unchanged. Gamemode labels are filled only while a gamemode
    /// is active and has a saved entry under the same name SaveStats uses.
    /// </summary>
    public void UpdateUI()
    {
        TMP_Text[] componentsInChildren = this.GetComponentsInChildren<TMP_Text>();
        foreach (TMP_Text component in componentsInChildren)
        {
            if (component.name.StartsWith("session-stat:"))
            {
                string key = component.name.Substring("session-stat:".Length);
                if (StatManager.sessionStats.statsDictionary.TryGetValue(key, out Statistic statistic))
                    component.text = ReplaceTextAfterColon(component.text, statistic.GetString());
            }
            else if (component.name.StartsWith("global-stat:"))
            {
                string key = component.name.Substring("global-stat:".Length);
                if (StatManager.saveData.gameStats.statsDictionary.TryGetValue(key, out Statistic statistic))
                    component.text = ReplaceTextAfterColon(component.text, statistic.GetString());
            }
            else if (component.name.StartsWith("gamemode-stat:") && CL_GameManager.gamemode != null)
            {
                string key = component.name.Substring("gamemode-stat:".Length);
                if (StatManager.saveData.GetGameMode(CL_GameManager.GetGamemodeName(true,false)) != null && StatManager.saveData.GetGameMode(CL_GameManager.GetGamemodeName(true, false)).stats.statsDictionary.TryGetValue(key, out Statistic statistic))
                    component.text = ReplaceTextAfterColon(component.text, statistic.GetString());
            }
        }
    }

    //Administrative statistics
    internal static IEnumerator SaveExperience()
    {
        // XP is computed only after a half-second delay, not at the moment the coroutine starts.
        yield return new WaitForSeconds(0.5f);
        // SetStatistic creates progression-experience if it is missing, with Set as its default
        // mod type, and otherwise overwrites the value.
        StatManager.saveData.gameStats.SetStatistic("progression-experience", CL_AchievementManager.GetCalculatedXP(), StatManager.Statistic.DataType.Int);
        yield break;
    }

    //Utilities
    private string ReplaceTextAfterColon(string originalText, string newValue)
    {
        // Only the first colon counts. "Best: 1:20" with the new value "2" becomes "Best: 2". Text
        // without a colon is returned unchanged.
        int colonIndex = originalText.IndexOf(':');

        if (colonIndex != -1)
            return originalText.Substring(0, colonIndex + 1) + " " + newValue;
        else
            return originalText;
    }

    /// <summary>
    /// Returns the boxed value, or null when the id is not present.
    /// </summary>
    public static object GetStatisticValue(StatManager.GameStats stats, string statName)
    {
        if (stats == null)
            Debug.LogWarning("Warning! No stats variable found for " + statName);

        return stats.HasStatistic(statName) ? stats.GetStatistic(statName).GetValue() : null;
    }

    /// <summary>
    /// Returns 0 when the id is absent. The cast only succeeds when GetValue boxes an int, which
    /// means the statistic's DataType is Int.
    /// </summary>
    public static int GetStatisticInt(StatManager.GameStats stats, string statName)
    {
        return stats.HasStatistic(statName) ? (int)stats.GetStatistic(statName).GetValue() : 0;
    }

    /// <summary>
    /// Returns 0 when the id is absent. The cast expects a boxed float, so the statistic should
    /// have the Float DataType.
    /// </summary>
    public static float GetStatisticFloat(StatManager.GameStats stats, string statName)
    {
        return stats.HasStatistic(statName) ? (float)stats.GetStatistic(statName).GetValue() : 0.0f;
    }

    /// <summary>
    /// GetStatistic returns a blank Statistic for an unknown id. Its type defaults to Int and its
    /// empty value parses to 0, so a statistic missing on either side counts as 0. For example,
    /// global 10 and session 2 give 12.
    /// </summary>
    public static int GetTotalStatisticInt(string statName)
    {
        return (int)StatManager.saveData.gameStats.GetStatistic(statName).GetValue() + (int)StatManager.sessionStats.GetStatistic(statName).GetValue();
    }

    public static bool HasGlobalStat(string statName)
    {
        return StatManager.saveData.gameStats.HasStatistic(statName);
    }

    /// <summary>
    /// Searches in order and returns the first entry with a matching levelId. When none matches, it
    /// returns a new LevelStat with bestTime -1 that is not stored; pass it to SaveLevelStat to
    /// keep it.
    /// </summary>
    public LevelStat GetLevelStat(string id)
    {
        if (StatManager.saveData.levelStats != null)
            foreach (LevelStat levelStat in StatManager.saveData.levelStats)
            {
                if (levelStat.levelId == id)
                    return levelStat;
            }
        
        return new LevelStat {levelId = id, bestTime = -1f};
    }

    /// <summary>
    /// Appends s even if an entry with the same levelId already exists. GetLevelStat still returns
    /// the earlier entry.
    /// </summary>
    public void SaveLevelStat(LevelStat s)
    {
        if (StatManager.saveData.levelStats == null)
            StatManager.saveData.levelStats = new List<LevelStat>();

        StatManager.saveData.levelStats.Add(s);
    }

    /// <summary>
    /// Assigned only in Start, and only when a gamemode was active at that point.
    /// </summary>
    UI_ScoreScreen winScreen;
    UI_ScoreScreen loseScreen;

    /// <summary>
    /// Returns null when Start found no gamemode.
    /// </summary>
    public UI_ScoreScreen GetScoreScreen(bool win = false)
    {
        if (win)
            return winScreen;
        else
            return loseScreen;
    }

    public void ShowScoreScreen(bool win = false)
    {
        // Saving first merges the totals and sets hasSaved, so the screen shows the final values
        // and OnDestroy will not merge them again.
        SaveStats();
        UI_ScoreScreen screen = null;
        if (win)
        {
            screen = winScreen;
            winScreen.gameObject.SetActive(true);
        }
        else
        {
            screen = loseScreen;
            loseScreen.gameObject.SetActive(true);
        }
        screen.ShowScreen();

        // Runs after the screen is activated, so the text fields on the newly shown screen receive
        // their values.
        UpdateUI();
    }

    [Serializable]
    public class Statistic
    {
        public string id;
        /// <summary>
        /// All types share this one string field so the JSON form is the same for every statistic.
        /// Floats are written in the invariant culture.
        /// </summary>
        public string value;
        public StatManager.Statistic.DataType type;
        public StatManager.Statistic.DisplayType displayType;
        public StatManager.Statistic.ModType defaultModType = Statistic.ModType.Add;

        /// <summary>
        /// Int values that fail to parse give 0. For Float and any unlisted type, commas are first
        /// replaced with periods and written back to the field, then parsed with the invariant
        /// culture. For example, "1,5" becomes "1.5", which gives 1.5f.
        /// </summary>
        public object GetValue()
        {
            switch (this.type)
            {
                case StatManager.Statistic.DataType.Int:
                    int result1 = 0;
                    return int.TryParse(this.value, out result1) ? (object)result1 : (object)0;
                case StatManager.Statistic.DataType.String:
                    return (object)this.value;
                case StatManager.Statistic.DataType.Float:
                    float result2 = 0.0f;
                    if (value.Contains(","))
                    {
                        value = value.Replace(',', '.');
                    }
                    return float.TryParse(this.value, NumberStyles.Float, CultureInfo.InvariantCulture, out result2) ? (object)result2 : (object)0;
                default:
                    float result3 = 0.0f;
                    if (value.Contains(","))
                    {
                        value = value.Replace(',', '.');
                    }
                    return float.TryParse(this.value, NumberStyles.Float, CultureInfo.InvariantCulture, out result3) ? (object)result3 : (object)0;
            }
        }

        /// <summary>
        /// newValue must be boxed as the type matching DataType, because the casts unbox it
        /// exactly. Types outside the three cases leave value unchanged.
        /// </summary>
        public void SetValue(object newValue)
        {
            switch (this.type)
            {
                case StatManager.Statistic.DataType.Int:
                    this.value = ((int)newValue).ToString();
                    break;
                case StatManager.Statistic.DataType.String:
                    this.value = (string)newValue;
                    break;
                case StatManager.Statistic.DataType.Float:
                    this.value = ((float)newValue).ToString("G", CultureInfo.InvariantCulture);//Regional friendly, ignoring . in commas.
                    break;
            }
        }

        /// <summary>
        /// Int adds numerically, so "4" plus 3 stores "7". String appends the text, and Float adds
        /// and writes in the invariant culture. newValue must match the DataType's boxed type.
        /// </summary>
        public void AddValue(object newValue)
        {
            switch (this.type)
            {
                case StatManager.Statistic.DataType.Int:
                    this.value = ((int)GetValue() + (int)newValue).ToString();
                    break;
                case StatManager.Statistic.DataType.String:
                    this.value += (string)newValue;
                    break;
                case StatManager.Statistic.DataType.Float:
                    this.value = ((float)GetValue() + (float)newValue).ToString(CultureInfo.InvariantCulture);
                    break;
            }
        }

        /// <summary>
        /// Meters, Rounded, Speed and Time cast GetValue to float, so they expect a Float
        /// statistic. Under one hour, Time uses mm:ss:ff, so 75.5 seconds shows as "01:15:50". From
        /// one hour it switches to H/M/S, so 3723.5 seconds shows as "H:1 M:2 S:3.500". From one
        /// day a D field is added. Default shows the raw stored string.
        /// </summary>
        public string GetString()
        {
            string str = "";
            switch (this.displayType)
            {
                case StatManager.Statistic.DisplayType.Meters:
                    str = Math.Round((float)this.GetValue(), 2).ToString(CultureInfo.InvariantCulture) + " Meters";
                    break;
                case StatManager.Statistic.DisplayType.Rounded:
                    str = Math.Round((float)this.GetValue()).ToString(CultureInfo.InvariantCulture);
                    break;
                case StatManager.Statistic.DisplayType.Speed:
                    str = Math.Round((float)this.GetValue(), 2).ToString(CultureInfo.InvariantCulture) + " m/s";
                    break;
                case StatManager.Statistic.DisplayType.Time:
                    TimeSpan timeSpan = TimeSpan.FromSeconds((float)this.GetValue());
                    if (timeSpan.TotalHours < 1.0)
                        str = timeSpan.ToString("mm\\:ss\\:ff");
                    else if (timeSpan.TotalDays < 1.0)
                        str = string.Format(string.Format("H:{0} M:{1} S:{2}.{3}", (object)timeSpan.Hours, (object)timeSpan.Minutes, (object)timeSpan.Seconds, (object)timeSpan.Milliseconds));
                    else
                        str = string.Format(string.Format("D:{0} H:{1} M:{2} S:{3}.{4}", (object)timeSpan.Days, (object)timeSpan.Hours, (object)timeSpan.Minutes, (object)timeSpan.Seconds, (object)timeSpan.Milliseconds));
                    break;
                default:
                    str = this.value;
                    break;
            }
            return str;
        }

        public enum DataType
        {
            Int,
            String,
            Float,
        }

        public enum DisplayType
        {
            Default,
            Meters,
            Speed,
            Rounded,
            Time,
        }

        /// <summary>
        /// UpdateStatistic handles Set and Add for every type, and Max and Min only for Int and
        /// Float. Any other combination, including None, reaches its error branch.
        /// </summary>
        public enum ModType
        {
            Set,
            Add,
            Max,
            Min,
            None,
        }
    }

    [Serializable]
    public class GameStats
    {
        /// <summary>
        /// The serialized storage. statsDictionary is a non-serialized index of it by id and must
        /// be rebuilt after loading or after adding to this list.
        /// </summary>
        public List<StatManager.Statistic> statistics = new List<StatManager.Statistic>();
        [NonSerialized]
        public Dictionary<string, StatManager.Statistic> statsDictionary = new Dictionary<string, StatManager.Statistic>();

        public int xp;

        /// <summary>
        /// Always builds a new dictionary. If two entries share an id, the later one replaces the
        /// earlier one.
        /// </summary>
        public void InitializeDictionary()
        {
            this.statsDictionary = new Dictionary<string, StatManager.Statistic>();
            foreach (StatManager.Statistic statistic in this.statistics)
                this.statsDictionary[statistic.id] = statistic;
        }

        /// <summary>
        /// For an unknown id, this returns a detached Statistic with an empty value. It is not
        /// added to the list, so changes made to it are not kept.
        /// </summary>
        public StatManager.Statistic GetStatistic(string id)
        {
            StatManager.Statistic statistic;
            return this.statsDictionary.TryGetValue(id, out statistic) ? statistic : new StatManager.Statistic()
            {
                value = ""
            };
        }

        /// <summary>
        /// For an existing id, modType decides the change; for example, Max with a stored 8 and a
        /// value of 5 keeps 8. For a new id, the statistic is created and set to value whatever
        /// modType is. globalMod becomes its defaultModType, which SaveStats later uses when
        /// merging. Every call ends by rebuilding the whole dictionary from the list.
        /// </summary>
        public void UpdateStatistic(string id, object value, StatManager.Statistic.DataType type, StatManager.Statistic.ModType modType = StatManager.Statistic.ModType.Set, StatManager.Statistic.DisplayType displayType = StatManager.Statistic.DisplayType.Default, StatManager.Statistic.ModType globalMod = StatManager.Statistic.ModType.Add)
        {
            StatManager.Statistic statistic;
            if (this.statsDictionary.TryGetValue(id, out statistic))
            {
                if (modType == StatManager.Statistic.ModType.Set)
                    statistic.SetValue(value);
                else if (modType == StatManager.Statistic.ModType.Add)
                    statistic.AddValue(value);
                else if (type == StatManager.Statistic.DataType.Float && modType == StatManager.Statistic.ModType.Max)
                    statistic.SetValue(Mathf.Max((float)value, (float)statistic.GetValue()));
                else if (type == StatManager.Statistic.DataType.Float && modType == StatManager.Statistic.ModType.Min)
                    statistic.SetValue(Mathf.Min((float)value, (float)statistic.GetValue()));
                else if (type == StatManager.Statistic.DataType.Int && modType == StatManager.Statistic.ModType.Max)
                    statistic.SetValue(Mathf.Max((int)value, (int)statistic.GetValue()));
                else if (type == StatManager.Statistic.DataType.Int && modType == StatManager.Statistic.ModType.Min)
                    statistic.SetValue(Mathf.Min((int)value, (int)statistic.GetValue()));
                else
                {
                    Debug.LogError((object)("Unable to apply statistic " + id + " Returning."));
                    return;
                }
            }
            else
            {
                statistic = new StatManager.Statistic()
                {
                    id = id,
                    type = type,
                    displayType = displayType,
                    defaultModType = globalMod
                };
                if (this.statsDictionary.ContainsKey(id))
                {
                    this.statsDictionary[id] = statistic;
                    this.statsDictionary[id].SetValue(value);
                }
                else
                {
                    statistic.SetValue(value);
                    this.statistics.Add(statistic);
                }
            }
            // The rebuild makes a just-added statistic findable by id for the next call.
            this.InitializeDictionary();
        }

        /// <summary>
        /// Defaults to Set, with Add as the default mod type for a statistic created here.
        /// </summary>
        public void UpdateStatistic(string id, object value, StatManager.Statistic.DataType type, StatManager.Statistic.DisplayType displayType = StatManager.Statistic.DisplayType.Default)
        {
            UpdateStatistic(id, value, type, StatManager.Statistic.ModType.Set, displayType);
        }

        public void UpdateStatistic(string id, object value, StatManager.Statistic.DataType type)
        {
            UpdateStatistic(id, value, type, StatManager.Statistic.ModType.Set);
        }

        /// <summary>
        /// Passing Set as globalMod gives a new statistic the default mod type Set. SaveStats then
        /// overwrites it during merges instead of adding to it.
        /// </summary>
        public void SetStatistic(string id, object value, StatManager.Statistic.DataType type)
        {
            UpdateStatistic(id, value, type, StatManager.Statistic.ModType.Set, StatManager.Statistic.DisplayType.Default, StatManager.Statistic.ModType.Set);//This includes adding the statistic if it isn't there.
        }

        public bool HasStatistic(string id)
        {
            // A deserialized GameStats can arrive with an empty dictionary, so it is built on
            // first lookup when it has no entries.
            if (this.statsDictionary.Count == 0)
                this.InitializeDictionary();
            return this.statsDictionary.ContainsKey(id);
        }
    }

    [Serializable]
    public class SaveData
    {
        public StatManager.GameStats gameStats;//created during instance
        /// <summary>
        /// Each mode's GameStats also needs InitializeDictionary after loading, which Awake does.
        /// </summary>
        public List<SaveData.GameModeData> gameModes;//these need reinitialization.
        /// <summary>
        /// Read by LoadStats, which treats a flag named ACH_HABITATION as a reason to upgrade the
        /// save silently.
        /// </summary>
        public List<SaveData.SaveFlags> flags;//important switches that don't necessarily go into the settings file.
        public List<SaveData.RoachBank> banks;
        public List<LevelStat> levelStats;
        /// <summary>
        /// Matches saveVersion, so a newly created SaveData needs no upgrade when it is loaded
        /// again.
        /// </summary>
        public int version = 3;

        public int xp;

        /// <summary>
        /// Exact, case-sensitive name match. Returns null when the list is missing or no name
        /// matches.
        /// </summary>
        public SaveData.GameModeData GetGameMode(string gameModeName)
        {
            if ((object)this.gameModes == null)
                return (SaveData.GameModeData)null;
            foreach (SaveData.GameModeData gameMode in this.gameModes)
            {
                if (gameMode.name == gameModeName)
                    return gameMode;
            }
            return (SaveData.GameModeData)null;
        }

        /// <summary>
        /// An existing mode is merged statistic by statistic, the same way as the global stats. A
        /// missing mode stores the passed GameStats object itself, not a copy. From SaveStats that
        /// object is sessionStats until OnDestroy replaces it.
        /// </summary>
        public void UpdateGamemodeStats(string gameModeName, StatManager.GameStats stats)
        {
            if (this.gameModes == null)
                this.gameModes = new List<SaveData.GameModeData>();
            foreach (SaveData.GameModeData gameMode in this.gameModes)
            {
                if (gameMode.name == gameModeName)
                {
                    foreach (StatManager.Statistic statistic in stats.statistics)
                        gameMode.stats.UpdateStatistic(statistic.id, statistic.GetValue(), statistic.type, statistic.defaultModType, statistic.displayType, StatManager.Statistic.ModType.Add);
                    CommandConsole.Log("Saving stats in " + gameMode.name);//Looks like garbage, but it's just for dev purposes.
                    return;
                }
            }
            CommandConsole.Log("Attempted to store data in gamemode :" + gameModeName + ", Gamemode not found, creating new one.");
            SaveData.GameModeData gameModeData = new SaveData.GameModeData();
            gameModeData.name = gameModeName;
            gameModeData.stats = stats;
            gameModeData.stats.InitializeDictionary();
            this.gameModes.Add(gameModeData);
        }

        /// <summary>
        /// Updates the first flag with this name if there is one; otherwise adds a new flag. The
        /// list is created on first use.
        /// </summary>
        public void SaveFlag(string name, bool flagged, string data = "")
        {
            if (this.flags == null)
                this.flags = new List<SaveData.SaveFlags>();
            foreach (SaveData.SaveFlags flag in this.flags)
            {
                if (flag.name == name)
                {
                    flag.value = flagged;
                    flag.data = data;
                    return;
                }
            }
            SaveData.SaveFlags saveFlags = new SaveData.SaveFlags();
            saveFlags.name = name;
            saveFlags.value = flagged;
            saveFlags.data = data;
            this.flags.Add(saveFlags);
        }

        public SaveData.SaveFlags GetFlag(string name)
        {
            if (this.flags == null)
                return (SaveData.SaveFlags)null;
            foreach (SaveData.SaveFlags flag in this.flags)
            {
                if (flag.name == name)
                    return flag;
            }
            return (SaveData.SaveFlags)null;
        }

        /// <summary>
        /// Returns false both when the flag is absent and when the list is missing.
        /// </summary>
        public bool GetFlagState(string name)
        {
            if (this.flags == null)
                return false;
            foreach (SaveData.SaveFlags flag in this.flags)
            {
                if (flag.name == name)
                    return flag.value;
            }
            return false;
        }

        /// <summary>
        /// Never returns null. A missing id adds a bank with value 0 to the list, so lookups alone
        /// can grow the saved banks.
        /// </summary>
        public SaveData.RoachBank GetRoachBankByID(string id)
        {
            if (this.banks == null)
                this.banks = new List<SaveData.RoachBank>();
            foreach (SaveData.RoachBank bank in this.banks)
            {
                if (bank.id == id)
                    return bank;
            }

            Debug.Log("No bank found, creating new one: " + id);
            SaveData.RoachBank bank2 = new SaveData.RoachBank();
            bank2.id = id;
            this.banks.Add(bank2);
            return bank2;
        }

        [Serializable]
        public class GameModeData
        {
            public string name;
            public StatManager.GameStats stats;
        }

        [Serializable]
        public class SaveFlags
        {
            public string name;
            public bool value;
            public string data;
        }

        [Serializable]
        public class RoachBank
        {
            public string id;
            public int value;
        }
    }
}
