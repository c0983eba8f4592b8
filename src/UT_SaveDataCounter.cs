/*
 * Counts calls to LogData in a statistic keyed by the flag name and, when enabled, fires a success
 * or failure event by comparing the total with a target.
 */
using UnityEngine;

public class UT_SaveDataCounter : MonoBehaviour
{
    public string saveFlagName;

    public bool unityEventOnReachAmount;
    public int targetCounterAmount = 1;
    public UnityEngine.Events.UnityEvent succeedCounterEvent;
    public UnityEngine.Events.UnityEvent failedCounterEvent;

    public void LogData()
    {
        // Adds 1 to the session value under counter-, the flag name, then -amount, so each flag
        // name keeps its own count.
        StatManager.sessionStats.UpdateStatistic("counter-" + saveFlagName + "-amount", 1, StatManager.Statistic.DataType.Int, StatManager.Statistic.ModType.Add);

        int val = StatManager.GetTotalStatisticInt("counter-" + saveFlagName + "-amount");

        Debug.Log("Counting: " + val);

        if (unityEventOnReachAmount)
        {
            // With a target of 3 and a total starting at zero, the first two calls fire
            // failedCounterEvent and the third fires succeedCounterEvent.
            if (val >= targetCounterAmount)
            {
                succeedCounterEvent.Invoke();
            }
            else
            {
                failedCounterEvent.Invoke();
            }
        }
    }

    public void ResetCounterData()
    {
        StatManager.sessionStats.UpdateStatistic("counter-" + saveFlagName + "-amount", 0, StatManager.Statistic.DataType.Int, StatManager.Statistic.ModType.Set);
    }
}
