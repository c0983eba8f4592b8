/*
 * Tracks achievement unlock state at runtime and mirrors unlocks to Steam. Awake merges cloned
 * achievement collections into one list, loads saved flags into a lookup keyed by id, and starts a
 * coroutine that waits for Steam before reading Steam-side unlock state. About once per second of
 * unscaled time, Update checks stat and roach-count thresholds and calls SetAchievementValue. That
 * call filters by gamemode tags before SetState awards XP, announces and triggers Steam.
 * SaveAchievements writes every flag back into save data, and runs again on destroy.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Events;
using Steamworks;

public class CL_AchievementManager : MonoBehaviour
{
	
	/// <summary>
	/// Serializable so lists of it can be edited inside AchievementCollection assets.
	/// </summary>
	[Serializable]
	public class GameAchievement
    {
		public string id;

		
		public string name;
		
		public bool flagged = false;

		public string announceText;

		public bool announce = true;
		
		/// <summary>
		/// Reward that GetCalculatedXP adds for each flagged achievement.
		/// </summary>
		public int xp = 10;
		[Header("Steam Achievements")]
		// The ID for the achievement, set in Steam
		public string steamAchievementID;

		// Whether we've already achieved on steam
		public bool steamHasAchieved = false;

		/// <summary>
		/// Tag lists read by CheckTags; a null or empty list imposes no restriction.
		/// </summary>
		public List<string> modeTagWhitelist;
		public List<string> modeTagBlacklist;


		/// <summary>
		/// Nothing changes while unlockAll is set. Only a false-to-true change triggers Steam
		/// (unless skipSteam), the announcement, the XP award and the unlock refresh. Every other
		/// call just logs and stores b, so passing false clears the flag without side effects.
		/// </summary>
		public void SetState(bool b, bool skipSteam = false)
		{
			if (SettingsManager.settings.unlockAll)
			{
				return;
			}
            if (!flagged && b == true)// If we're going from false to true , announce it 
			{
				if (!skipSteam)
				{
					GetSteamAchievement();
				}

				if (announce)
				{
                    CL_AchievementManager.ShowAchievement("<size=30>" + name + "</size>\n<color=grey>" + announceText);
				}
				// Stored before AddExperience and UpdateUnlocks run, so anything they read from
				// this achievement already sees it flagged.
				flagged = b;

                CL_ProgressionManager.AddExperience(xp);

				CL_ProgressionManager.UpdateUnlocks( true );
                
                
			}
			Debug.Log("Getting Achievement " + name);
			flagged = b;
		}

		public void GetSteamAchievement()
		{
			// Returns without doing anything when the Steam client is not valid or not logged on;
			// nothing is kept to retry later.
			if (!Steamworks.SteamClient.IsValid || !Steamworks.SteamClient.IsLoggedOn) { return; }
			// Trigger the Steam api if we have the needed variables and we're not overriding it with the debug tools
			if (steamAchievementID != "" && !CommandConsole.hasCheated )
			{
				Steamworks.Data.Achievement a = new Steamworks.Data.Achievement(steamAchievementID);
				a.Trigger();
			}
		}

		/// <summary>
		/// Whitelist: a null mode fails, and a mode must carry at least one listed tag. Blacklist:
		/// any listed tag fails, but a null mode returns true at once. Example: with whitelist [a]
		/// and blacklist [b], a mode tagged a and b passes the whitelist and then fails the
		/// blacklist.
		/// </summary>
		internal bool CheckTags(M_Gamemode mode)
		{
			if(modeTagWhitelist != null && modeTagWhitelist.Count > 0)
			{
				if(mode == null)
				{
					return false;
				}
				if (!mode.HasAnyTag(modeTagWhitelist))
				{
					return false;
				}
			}
			if(modeTagBlacklist != null && modeTagBlacklist.Count > 0)
			{
				if (mode == null)
				{
					return true;
				}
				if (mode.HasAnyTag(modeTagBlacklist))
				{
					return false;
				}
			}
			return true;
		}
	}


	/// <summary>
	/// Runtime list filled in Awake from cloned collections; flags are changed on these entries.
	/// </summary>
	internal List<GameAchievement> achievements;
	public List<AchievementCollection> achievementCollections;
	/// <summary>
	/// Built once by LoadAchievements; when two achievements share an id, the first one added is
	/// kept.
	/// </summary>
	private Dictionary<string, GameAchievement> achievementDictionary;


	// Singleton
	public static CL_AchievementManager instance;

	public static UI_AchievementText textInstance;

	/// <summary>
	/// Starts at zero, so the first check happens on the second frame, when the countdown first
	/// drops below zero.
	/// </summary>
	float slowUpdateTime = 0f;

	private static Dictionary<string, Steamworks.Data.Achievement> steamAchievements;

	private void Awake()
    {
		instance = this;

		// Load achievements (store them in a seperate list that we dupe the prefab list onto
		achievements = new List<GameAchievement>();
		foreach(AchievementCollection ac in achievementCollections)
		{
			AchievementCollection ac2 = Instantiate(ac);
			achievements.AddRange(ac2.achievements);
		}

		// We must call LoadAchievements manually because the game already loaded before these existed
		LoadAchievements(StatManager.saveData.flags);

		// Steam stuff
		StartCoroutine(WaitForSteamManagerToLoad());
	}
	private void OnDestroy()
	{
		SaveAchievements();
	}

    /// <summary>
    /// Uses unscaled time, so checks keep running about once per second while the game is paused or
    /// slowed.
    /// </summary>
    private void Update()
    {
        if (slowUpdateTime < 0f)
        {
			CheckAchievement();
			slowUpdateTime = 1f;
		}
        slowUpdateTime -= Time.unscaledDeltaTime;
    }

    void CheckAchievement()
	{
		// achievements
		if (SettingsManager.settings.unlockAll)
		{ 
			foreach (GameAchievement gA in achievements)
			{
				gA.SetState(true, true); 
			}
			return; 
		}

		// Thresholds are only checked while a game manager exists and the player is alive.
		if (CL_GameManager.gMan && !CL_GameManager.isDead())
        {
			// Counts add this session's stat to the saved total, e.g. 60 pitons this session plus
			// 40 saved reaches 100.
			if(StatManager.GetStatisticInt(StatManager.sessionStats, "pitons-used") + StatManager.GetStatisticInt(StatManager.saveData.gameStats, "pitons-used") >= 100)
            {
				// A passing check calls SetAchievementValue again every second; once the
				// achievement is flagged, that call only re-triggers the Steam achievement.
				SetAchievementValue("ACH_PITONIST", true);
            }
			if (StatManager.GetStatisticInt(StatManager.sessionStats, "navitems-used") + StatManager.GetStatisticInt(StatManager.saveData.gameStats, "navitems-used") >= 100)
            {
				SetAchievementValue("ACH_PATHFINDER", true);
			} 
			if(StatManager.GetStatisticInt(StatManager.sessionStats, "grubs-used") + StatManager.GetStatisticInt(StatManager.saveData.gameStats, "grubs-used") >= 50)
            {
				SetAchievementValue("ACH_50GRUBSKILLED", true);
            }
			if (StatManager.GetStatisticInt(StatManager.sessionStats, "roach-killed") + StatManager.GetStatisticInt(StatManager.saveData.gameStats, "roach-killed") >= 100)
			{
				SetAchievementValue("ACH_ROACHSMASH", true);
			}

			if (StatManager.GetTotalStatisticInt("grubs-used") > 0)
            {
				SetAchievementValue("ACH_CRIMINAL", true);
			}

			// Roach-count achievements are skipped when there is no current gamemode or it carries
			// the blockroachachievements tag; one count can pass several thresholds, e.g. 120
			// roaches sets both the 50 and 100 ones.
			if(CL_GameManager.GetCurrentGamemode() != null && !CL_GameManager.GetCurrentGamemode().HasTag("blockroachachievements"))
            {
				if (CL_GameManager.roaches >= 50)
				{
					SetAchievementValue("ACH_50ROACHES", true);
				}
				if (CL_GameManager.roaches >= 100)
				{
					SetAchievementValue("ACH_100ROACHES", true);
				}
				if (CL_GameManager.roaches >= 500)
				{
					SetAchievementValue("ACH_500ROACHES", true);
				}
            }

			if (StatManager.GetStatisticInt(StatManager.sessionStats, "rebar-used") + StatManager.GetStatisticInt(StatManager.saveData.gameStats, "rebar-used") >= 100)
			{
				SetAchievementValue("ACH_RODGOD", true);
			}

			if(StatManager.GetTotalStatisticInt("flaregun-jump") >= 1)
            {
				SetAchievementValue("ACH_FLAREJUMP", true);
			}
        }

	}

	public static void SaveAchievements()
    {
		if (instance == null) { return; }
		foreach(GameAchievement ga in instance.achievements)
        {
			StatManager.saveData.SaveFlag(ga.id, ga.flagged);
		}
    }

	/// <summary>
	/// The lookup and Steam state are built only on the first call; later calls only apply flags.
	/// Saved flags whose names match no achievement id are ignored.
	/// </summary>
	public static void LoadAchievements(List<StatManager.SaveData.SaveFlags> flags)
	{
		if (instance == null) { return; }
		// Dictionary
		if (instance.achievementDictionary == null)
		{
			instance.achievementDictionary = new Dictionary<string, CL_AchievementManager.GameAchievement>();

			// Populate our dictionary
			foreach (GameAchievement ga in instance.achievements)
			{
				if (!instance.achievementDictionary.ContainsKey(ga.id))
				{
					instance.achievementDictionary.Add(ga.id, ga);
				}

				// Recreated for each achievement in this loop and refilled from Steam's list only
				// once user stats have been received, then used to copy Steam's unlock state into
				// steamHasAchieved.
				steamAchievements = new Dictionary<string, Steamworks.Data.Achievement>();
				if (Steamworks.SteamUserStats.StatsRecieved)
				{
					foreach (Steamworks.Data.Achievement a in Steamworks.SteamUserStats.Achievements)
					{
						steamAchievements.Add(a.Name, a);
					}
				}

				if (ga.steamAchievementID != "" && steamAchievements.ContainsKey(ga.steamAchievementID))
				{
					ga.steamHasAchieved = steamAchievements[ga.steamAchievementID].State;
				}
			}
		}

		if (flags != null)
		{
			// Player Achievements
			foreach (StatManager.SaveData.SaveFlags s in flags)
			{
				if (instance.achievementDictionary.ContainsKey(s.name))
				{
					instance.achievementDictionary[s.name].flagged = s.value;
				}
			}
		}
	}

	/// <summary>
	/// Returns true for any name while unlockAll is set; an unknown name is reported to the command
	/// console and counts as false.
	/// </summary>
	public static bool GetAchievementValue(string name)
	{
		if (instance == null) { return false; }

		if (SettingsManager.settings.unlockAll)
		{ return true; }

		if (!instance.achievementDictionary.ContainsKey(name))
			{ CommandConsole.LogError("Tried finding achievement: " + name + ". Achievement not found.");}
		else
			{ return instance.achievementDictionary[name].flagged; }
		return false;
	}

	public static void SetAchievementValue( string name, bool b)
	{
		if (instance == null) { return; }
        // Throw out achievements if the gamemode doesnt allow it
        if (CL_GameManager.gamemode != null && !CL_GameManager.AreAchievementsAllowed()) { return; }

        // Check achievements
        if (instance.achievementDictionary.ContainsKey(name))
		{
			// The achievement passes if either the base gamemode or the current gamemode satisfies
			// its tag lists; only when both fail is the call dropped.
			if (!instance.achievementDictionary[name].CheckTags(CL_GameManager.GetBaseGamemode()))
			{
				if (!instance.achievementDictionary[name].CheckTags(CL_GameManager.GetCurrentGamemode()))
				{
					return;
				}
			}
			// A value equal to the stored one skips SetState, so there is no second announcement
			// or XP award.
			if (instance.achievementDictionary[name].flagged == b)
			{
				// It's done anyway, make sure we pop the steam one though
				if (b) { instance.achievementDictionary[name].GetSteamAchievement(); }

				return;
			}
			instance.achievementDictionary[name].SetState(b);
		}

	}


    // Steam
    public System.Collections.IEnumerator WaitForSteamManagerToLoad()
    {
        // Polls every 5.2 seconds of real time until the Steam manager reports ready, so pausing
        // does not hold it up.
        while (!SteamManager.initialized)
        {
			yield return new WaitForSecondsRealtime(5.2f);
		}

		steamAchievements = new Dictionary<string, Steamworks.Data.Achievement>();
		if (Steamworks.SteamUserStats.StatsRecieved)
		{
			
			foreach (Steamworks.Data.Achievement a in Steamworks.SteamUserStats.Achievements)
			{
				steamAchievements.Add(a.Name, a);
			}
		}
		// Populate the steam io stuff
		foreach (GameAchievement ga in instance.achievements)
		{
			if (ga.steamAchievementID != "" && steamAchievements.ContainsKey(ga.steamAchievementID))
			{
				ga.steamHasAchieved = steamAchievements[ga.steamAchievementID].State;
			}
		}
	}

	public static void ShowAchievement(string announceText)
	{
		if (instance == null || textInstance == null)
			return;
		
		// Send text to the ui
		textInstance.ShowText(announceText);
	}

	/// <summary>
	/// Resets all achievements. Resets storage flags also.
	/// </summary>
	public static void ResetAchievements()
    {
		// Set achievements to false
		foreach (GameAchievement ga in instance.achievements)
		{
			ga.flagged = false;
		}
		// Reset any save flags
		SaveAchievements();
	}

	/// <summary>
	/// Passing true makes Steam clear achievements along with stats.
	/// </summary>
	public void ResetSteamAchievements()
    {
		SteamUserStats.ResetAll(true);
    }

	/// <summary>
	/// Sums xp over flagged achievements only, e.g. three flagged ones at the default 10 give 30,
	/// and logs each achievement as it is checked.
	/// </summary>
	public static int GetCalculatedXP()
    {
		int i = 0;
		foreach(GameAchievement g in instance.achievements)
        {
			// debug
			Debug.Log("Checking Achievement: " + g.name + " :: " + g.flagged.ToString() + " :: " + g.xp.ToString());

			if (g.flagged)

            {
				i += g.xp;

			}
            
        }
		return i;
    }
}
