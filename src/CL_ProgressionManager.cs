/*
 * Keeps one manager that turns a serialized list of ProgressionUnlock entries into a name-keyed
 * dictionary, so static lookups work once Initialize has run. Experience is read from saved
 * statistics during initialization and raised through AddExperience, which writes the total into
 * the session statistics. UpdateUnlocks walks the unlock list and, when asked, shows popups for
 * newly met unlocks or for progress. Shown unlock popups are also kept in sessionPopups. A second
 * manager destroys itself in Initialize, leaving the first in place.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CL_ProgressionManager: MonoBehaviour
{
    /// <summary>
    /// Serializable unlock gated either by an experience amount or by an achievement name, with the
    /// icon and texts shown when it unlocks.
    /// </summary>
    [Serializable]
    public class ProgressionUnlockOld
    {
        public string name;

        public enum RequirementType
        {
            experience,
            achievement
        }


        public RequirementType requirement;
        public int unlockExperience;
        public string unlockAchievement;

        public bool state;  // Save-deletable fields to track progression

        [Header("Unlock Details")]
        public Sprite unlockIcon;
        public string unlockTitle;
        [TextArea]
        public string unlockDescription;
    }

    public static int playerExperience = 0;

    public List<ProgressionUnlock> unlockList;
    private static List<ProgressionUnlock> sessionUnlocks = new List<ProgressionUnlock>();

    public static CL_ProgressionManager instance;
    private static Dictionary<string, ProgressionUnlock> progressionDict;

    public UI_ProgressionPopup popupAsset;

    public static List<PopupInfo> sessionPopups = new List<PopupInfo>();

    public UI_ProgressionUnlockList deathList;
    private bool initialized;

    public class PopupInfo
    {
        public Sprite icon;
        public string title;
        public string desc;
    }

    private void Awake()
    {
        Initialize(); 
    }

    internal void Initialize()
    {
        // Both session lists are cleared on every call, before the early returns, so even a repeat
        // call or a duplicate manager starts a fresh session record.
        sessionUnlocks = new List<ProgressionUnlock>();
        sessionPopups = new List<PopupInfo>();

        if (initialized) { return; }

        if (instance != null)
        {
            Destroy (gameObject);
            return;
        }

        instance = this;

        // Convert list to a dictionary for faster referencing
        progressionDict = new Dictionary<string, ProgressionUnlock>();
        foreach (ProgressionUnlock p in unlockList)
        {
            // Each entry is upgraded, then its state is reset so only unlockAll marks it unlocked
            // here. RefreshExperience below then runs the unlock checks.
            p.TryUpgrade();

            // Secret dev settings
            if (SettingsManager.settings.unlockAll)
            {
                p.state = true;
            }
            else
            {
                p.state = false;
            }

            // Dictionary.Add throws on a repeated key, so unlock names must be unique.
            progressionDict.Add(p.name, p);
        }

        RefreshExperience();
        initialized = true;
    }

    private void OnDestroy()
    {
        if(instance == this)
        {
            instance = null;
        }
    }

    public static bool HasProgressionUnlock(string unlockName)
    {
        if (progressionDict == null) { return false; }
        // False when the dictionary is not built yet or the name is unknown.
        return progressionDict.ContainsKey(unlockName) && progressionDict[unlockName].state;
    }

    public static void UpdateUnlocks(bool showPopups = false)
    {
        foreach (ProgressionUnlock p in instance.unlockList)
        {
            // CheckUnlock runs for every still-locked entry whether or not popups are shown. The
            // progress branch is reached only for locked entries whose CheckUnlock returned false.
            if(!p.state && p.CheckUnlock())
            {
                // First time setting
                if (showPopups)
                {
                    ShowUnlockPopup(p);
                }
            }
            else if(!p.state && p.showProgression && p.GetLastProgress() < p.GetProgress())
            {
                // Need more updates
                if (showPopups)
                {
                    // Progress popups need showProgression and progress above its last recorded
                    // value, and they are not added to sessionPopups.
                    ShowUnlockProgress(p.unlockIcon, p.unlockTitle, "Progress: " + p.GetProgressString() +" "+p.progressionString);
                }
            }
        }
    }
    
    public static void AddExperience(int i)
    {
        playerExperience += i;
        // Stores the running total, not the increment: 100 followed by AddExperience(20) stores
        // 120.
        StatManager.sessionStats.SetStatistic("progression-experience", playerExperience, StatManager.Statistic.DataType.Int);

        if (DebugMenu.initialized)
        {
            DebugMenu.UpdateDebugText.Invoke("player-experience", "<color=yellow>Player Experience: " + playerExperience.ToString());
        }
    }

    public static void RefreshExperience()
    {
        // Replaces playerExperience with the value held in the saved game statistics.
        playerExperience = StatManager.GetStatisticInt(StatManager.saveData.gameStats, "progression-experience");


        // Checks unlocks with popups off, the default argument.
        UpdateUnlocks();

        if (DebugMenu.initialized)
        {
            DebugMenu.UpdateDebugText.Invoke("player-experience", "<color=yellow>Player Experience: " + playerExperience.ToString());
        }
    }

    public static void ShowUnlockPopup(ProgressionUnlock unlock)
    {
        ShowUnlockPopup(unlock.unlockIcon, unlock.unlockTitle, unlock.unlockDescription);
    }

    public static void ShowUnlockPopup(Sprite icon, string title, string desc)
    {
        // Without a manager or a popup asset, nothing is recorded or shown.
        if (instance == null || instance.popupAsset == null) { return; }

        var p = new PopupInfo();
        p.icon = icon;
        p.title = title;
        p.desc = desc;

        // Kept for the rest of the session; Initialize clears the list.
        sessionPopups.Add(p);

        instance.popupAsset.Popup(icon, title, desc);
    }

    public static void ShowUnlockProgress(Sprite icon, string title, string desc)
    {
        if (instance == null || instance.popupAsset == null) { return; }
        PopupInfo p = new PopupInfo();
        p.icon = icon;
        p.title = title;
        p.desc = desc;
        instance.popupAsset.Popup(icon, title, desc);
    }

    public static List<ProgressionUnlock> GetUnlockList()
    {
        return instance.unlockList;
    }

    internal static ProgressionUnlock GetProgressionUnlock(string n)
    {
        // Null when the dictionary is not built or the name is unknown.
        if(progressionDict == null) { return null; }
        if (progressionDict.ContainsKey(n))
        {
            return progressionDict[n];
        }

        return null;
    }
}
