/*
 * On Start, rolls once to decide whether this object stays, and deactivates it otherwise. The roll
 * uses chance times factors from ascent, difficulty and spawn settings.
 */
using UnityEngine;

public class UT_SpawnChance : MonoBehaviour
{
    [Range(0,1)]
    public float chance = 1;

    public bool useDifficulty;
    public float difficultyMin;
    public float difficultyMax = 1;
    public AnimationCurve difficultySpawnModifier;

    public bool useAscent;
    public float ascentMin;
    public float ascentMax = 1;
    public AnimationCurve ascentSpawnModifier;

    public SpawnTable.SpawnSettings spawnSettings;



    float chanceDebug;

    void Start()
    {
        float c = 1;

        if (useAscent)
        {
            float a = CL_GameManager.gMan.GetPlayerAscent() - ascentMin;
            // Ascent is normalized to 0..1 between ascentMin and ascentMax before the curve is
            // sampled.
            a = Mathf.Clamp01(a / (ascentMax - ascentMin));

            c *= ascentSpawnModifier.Evaluate(a);
        }
        

        if (useDifficulty)
        {
            float d = Mathf.Clamp01((CL_GameManager.currentDifficulty - difficultyMin) / (difficultyMax - difficultyMin));

            c *=  d;
        }

        c *= spawnSettings.GetEffectiveSpawnChance();

        chanceDebug = c;

        // For example, chance 0.5, a curve value of 0.8, a difficulty factor of 1 and spawn
        // settings of 1 give 0.4, so the object stays about 40% of the time.
        if(Random.value > chance*c)
        {
            gameObject.SetActive(false);
        }


    }

}
