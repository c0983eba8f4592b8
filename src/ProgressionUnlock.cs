/*
 * Describes one unlockable and decides whether the player has earned it. Depending on requirement,
 * the test is player experience, an achievement value or a total statistic reaching a threshold.
 * CheckUnlock stores the outcome in state and mirrors it into the game flag "unlock_" plus the
 * asset name. GetProgress reports the ratio toward a stat goal and caches it for GetLastProgress.
 * TryUpgrade moves an older statistic into statName before the new stat exists.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New Unlock", menuName = "White Knuckle/Progression/Unlock")]
public class ProgressionUnlock : ScriptableObject
{
	public bool CheckUnlock()
	{
		// With the unlockAll setting on, this returns true at once and leaves state and the game
		// flag untouched.
		if (SettingsManager.settings.unlockAll)
		{
			return true;
		}
		if (this.requirement == ProgressionUnlock.RequirementType.experience)
		{
			if (CL_ProgressionManager.playerExperience >= this.unlockExperience)
			{
				this.state = CL_ProgressionManager.playerExperience >= this.unlockExperience;
			}
		}
		else if (this.requirement == ProgressionUnlock.RequirementType.achievement)
		{
			this.state = CL_AchievementManager.GetAchievementValue(this.unlockAchievement);
		}
		else if (this.requirement == ProgressionUnlock.RequirementType.stat)
		{
			this.state = StatManager.GetTotalStatisticInt(this.statName) >= this.statRequirement;
		}
		// The flag is written only while a game manager exists; the computed state is returned
		// either way.
		if (CL_GameManager.gMan != null)
		{
			CL_GameManager.SetGameFlag("unlock_" + base.name, this.state, "", false);
		}
		return this.state;
	}

	public void TryUpgrade()
	{
		// Runs only when statName is not yet a global stat. It seeds the stat from the old stat's
		// total if that total is positive, and with 0 otherwise.
		if (this.upgradeOldStat && !StatManager.HasGlobalStat(this.statName))
		{
			if (StatManager.GetTotalStatisticInt(this.upgradeOldStatID) > 0)
			{
				Debug.Log("Upgrading an old stat!");
				StatManager.saveData.gameStats.UpdateStatistic(this.statName, StatManager.GetTotalStatisticInt(this.upgradeOldStatID), StatManager.Statistic.DataType.Int, StatManager.Statistic.ModType.Set, StatManager.Statistic.DisplayType.Default, StatManager.Statistic.ModType.Add);
				return;
			}
			StatManager.saveData.gameStats.UpdateStatistic(this.statName, 0, StatManager.Statistic.DataType.Int, StatManager.Statistic.ModType.Set, StatManager.Statistic.DisplayType.Default, StatManager.Statistic.ModType.Add);
		}
	}

	public float GetLastProgress()
	{
		return this.lastProgress;
	}

	public float GetProgress()
	{
		if (this.requirement == ProgressionUnlock.RequirementType.stat)
		{
			// For example, 30 against a requirement of 120 gives 0.25; the ratio is not clamped,
			// so 150 gives 1.25.
			this.lastProgress = (float)StatManager.GetTotalStatisticInt(this.statName) / (float)this.statRequirement;
			return this.lastProgress;
		}
		// Non-stat unlocks report full progress, and lastProgress keeps its previous value.
		return 1f;
	}

	public string GetProgressString()
	{
		return string.Format("{0}/{1}", StatManager.GetTotalStatisticInt(this.statName), this.statRequirement);
	}

	public string id;

	public ProgressionUnlock.RequirementType requirement;

	public int unlockExperience;

	public string unlockAchievement;

	public string statName;

	public bool upgradeOldStat;

	public string upgradeOldStatID;

	public int statRequirement;

	public bool state;

	[Header("Unlock Details")]
	public Sprite unlockIcon;

	public string unlockTitle;

	[TextArea]
	public string unlockDescription;

	[TextArea]
	public string unlockLogDescription;

	public string unlockHint;

	public bool showProgression;

	public string progressionString = "used";

	private float lastProgress;

	public enum RequirementType
	{
		experience,
		achievement,
		stat
	}
}
