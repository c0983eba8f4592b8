using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New Radio Station", menuName = "White Knuckle/Radio/Radio Station", order = 0)]
public class ENV_RadioStation : ScriptableObject
{
    public string stationName = "jackFM";
    public float stationFrequency = 93.7f;

    public List<RadioTrack> tracks;

    [System.Serializable]
    public class RadioTrack
    {
        public string trackName;
        public AudioClip trackClip;
        public SpawnTable.SpawnSettings spawnSettings;
    }

    /// <summary>
    /// Weighted pick where each track's chance is its share of the total. Chances 1 and 3 give 25%
    /// and 75%. An empty or missing list returns null.
    /// </summary>
    public RadioTrack GetRandomTrack()
    {
        if (tracks == null || tracks.Count == 0)
        {
            Debug.LogWarning("Radio List is empty!");
            return null;
        }

        // Calculate the total spawn chance
        float totalSpawnChance = 0f;
        foreach (var radiotrack in tracks)
        {
            totalSpawnChance += radiotrack.spawnSettings.GetEffectiveSpawnChance();
        }

        // Generate a random number between 0 and totalSpawnChance
        float randomValue = Random.Range(0f, totalSpawnChance);

        // Determine which item to spawn based on the random value
        float chanceCheck = 0f;
        foreach (var t in tracks)
        {
            chanceCheck += t.spawnSettings.GetEffectiveSpawnChance();
            // Uses <= because the float Range can return its maximum, which must still land on the
            // last track.
            if (randomValue <= chanceCheck)
            {
                return t;
            }
        }

        // If no item is selected (should not happen in normal cases), return null or another fallback option
        return null;
    }
}
