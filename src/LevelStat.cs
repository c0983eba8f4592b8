/*
 * Serializable record of one level's id, best time, and a list of times created on the first
 * AddTime.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class LevelStat
{
    public string levelId;
    public float bestTime;
    public List<float> times;

    public void AddTime(float t)
    {
        if(times == null)
        {
            times = new List<float>();
        }
        times.Add(t);
    }
}
