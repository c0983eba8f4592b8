using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class DataClass
{
    public string name;
    public float chance;
}

public class Sample_DataManager : MonoBehaviour
{
    [SerializeField]
    private List<DataClass> dataClasses;

    private void Start()
    {
        //test for gauging chances
        for (int i = 0; i < 100; i++)
        {
            GetRandomDataClass();
        }
    }

    /// <summary>
    /// Weighted pick where chances are relative weights and need not sum to 1. With chances 1 and 3
    /// the total is 4, and a roll of 2.5 passes the first bound of 1 and falls under 4, so the
    /// second entry is returned. An empty list returns null.
    /// </summary>
    public DataClass GetRandomDataClass()
    {
        // Calculate the total chance
        float totalChance = 0f;
        foreach (DataClass dataClass in dataClasses)
        {
            totalChance += dataClass.chance;
        }

        // Generate a random value between 0 and the total chance
        float randomValue = UnityEngine.Random.Range(0, totalChance);

        // Find the data class based on the random value
        float cumulativeChance = 0f;
        foreach (DataClass dataClass in dataClasses)
        {
            cumulativeChance += dataClass.chance;
            if (randomValue <= cumulativeChance)
            {
                // Return the selected data class
                Debug.Log(dataClass.name);
                return dataClass;
            }
        }

        // Return null if no data class was found (shouldn't happen if chances are properly set)
        return null;
    }
}
