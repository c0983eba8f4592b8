/*
 * Records reaching a named location in the session stats, and unlocks an achievement once the
 * reach count hits a threshold.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class UT_LocationDataCollector : MonoBehaviour
{
    public string locationName;
    public int unlockVisitAmount = 1;

    public bool unlockAchievement;
    public string unlockName;

    public void LogData()
    {
        //log data on best time for this object
        StatManager.sessionStats.UpdateStatistic("ldc-" + locationName + "-besttimetoreach", CL_GameManager.gMan.GetGameTime(), StatManager.Statistic.DataType.Float, StatManager.Statistic.ModType.Min, StatManager.Statistic.DisplayType.Time, StatManager.Statistic.ModType.Min);

        //Log total amount of times touched
        StatManager.sessionStats.UpdateStatistic("ldc-" + locationName + "-totaltimesreached", 1, StatManager.Statistic.DataType.Int, StatManager.Statistic.ModType.Add, StatManager.Statistic.DisplayType.Default, StatManager.Statistic.ModType.Add);
        // The count is read back after the increment. With unlockVisitAmount 3, the third call
        // reads 3 and unlocks.
        int reachedAmount = StatManager.GetTotalStatisticInt("ldc-" + locationName + "-totaltimesreached");
        Debug.Log("Reach Amount: " + reachedAmount.ToString());

        Debug.Log("Reached " + locationName + " At " + CL_GameManager.gMan.GetGameTime().ToString());

        // The check is >=, so every later reach sets the achievement again.
        if(unlockAchievement && reachedAmount >= unlockVisitAmount)
        {
            CL_AchievementManager.SetAchievementValue(unlockName, true);
        }
    }
}
