/*
 * A spawn table asset that holds weighted entries and picks one at random, recomputing each
 * entry's weight from live game state on every pick. GetRandomSpawnObject sums the effective
 * chance of each entry, rolls a number in that range, then walks the list again until the running
 * sum reaches the roll. The chosen entry's GetRandomPrefab then picks one of its prefabs
 * uniformly. An effective chance starts from spawnChance, is set to zero by any failed gate such
 * as flags, unlocks, hard mode or stat checks, and is otherwise scaled by normalized state such as
 * player ascent. SpawnSettings carries a larger set of these gates and also offers a single
 * pass/fail roll.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New Spawn Table", menuName = "White Knuckle/Spawning/Spawn Table")]
public class SpawnTable : ScriptableObject
{
    [System.Serializable]
    public class SpawnSettings
    {   
        /// <summary>
        /// Chances above 1 make RandomCheck pass on every roll, since Random.value is at most 1.
        /// </summary>
        [Range(0f, 5f)]
        public float spawnChance = 1f;

        public bool useProgressionUnlock;
        public string unlockName;

        public bool useXP;
        public float xpMin;
        public float xpMax = 1f;
        public AnimationCurve xpSpawnModifier;

        public bool useDifficulty;
        public float difficultyMin;
        public float difficultyMax = 1f;
        public AnimationCurve difficultySpawnModifier;

        public bool useAscent;
        public float ascentMin;
        public float ascentMax = 1f;
        public AnimationCurve ascentSpawnModifier;

        public bool useFlags = false;
        public List<string> flagWhitelist;
        public List<string> flagBlacklist;

        public bool useStats;
        public string sessionStat;
        public float sessionStatMin;
        public float sessionStatMax = 1f;
        public AnimationCurve sessionStatModifier;

        public bool checkStatList;
        [System.Serializable]
        public class StatCheck {
            public string statName;
            public bool session = true;
            public enum Evaluation {equals, lesserThan, greaterThan }
            public Evaluation evaluation;
            public int evaluationInteger;
            public bool invertFlag;
        }
        public List<StatCheck> statCheckers;

        public bool useHardMode;
        public bool hardModeOnly;
        public float hardModeMult = 1f;

        
        /// <summary>
        /// Gates run first and return 0 outright, so a failed unlock or flag check wins over any
        /// multiplier; whatever chance survives is then scaled by each enabled factor.
        /// </summary>
        public float GetEffectiveSpawnChance() {
            float result = spawnChance;

            // Check progression unlock
            if (useProgressionUnlock && !CL_ProgressionManager.HasProgressionUnlock(unlockName)) return 0f;

            // Check flag whitelist/blacklist
            if (useFlags) {
                // When useFlags is set, both lists must be non-null, since foreach over a null
                // list throws. Any active blacklisted flag vetoes the spawn before the whitelist
                // is checked.
                foreach (string flag in flagBlacklist) {
                    if (CL_GameManager.HasActiveFlag(flag)) return 0f;
                }
                // An empty whitelist places no restriction; a non-empty one needs at least one of
                // its flags to be active.
                if (flagWhitelist.Count > 0) {
                    bool anyActive = false;
                    foreach (string flag in flagWhitelist) {
                        if (CL_GameManager.HasActiveFlag(flag)) anyActive = true;
                    }
                    if (!anyActive) return 0f;
                }
            }

            if(useDifficulty) {
                // Difficulty is mapped to 0..1 between difficultyMin and difficultyMax and
                // multiplied in directly. For example, min 0, max 2 and difficulty 1 give 0.5,
                // which halves the chance. Below min the factor is 0, and above max it is 1.
                float difficultyCurValue = Mathf.Clamp01((CL_GameManager.currentDifficulty - difficultyMin) / (difficultyMax - difficultyMin));
                result *= difficultyCurValue;
            }
            
            if(useStats) {
                // The session stat is normalized the same way, then shaped by sessionStatModifier
                // before it is multiplied in.
                float sessionStatValue = Mathf.Clamp01((StatManager.GetStatisticInt(StatManager.sessionStats, sessionStat) - sessionStatMin) / (sessionStatMax - sessionStatMin));
                result *= sessionStatModifier.Evaluate(sessionStatValue);
            }

            // In hard mode the chance is scaled by hardModeMult. Outside hard mode, hardModeOnly
            // sets the chance to zero; without it the chance is unchanged.
            if(useHardMode) {
                if(CL_GameManager.IsHardmode()) { result *= hardModeMult; }
                else if(hardModeOnly) { return 0; }
            }

            if(checkStatList) {
                // Every listed check must pass; a single failure returns 0.
                foreach(StatCheck stat in statCheckers) {
                    if(!CheckStat(stat)) { return 0; }
                }
            }

            // The ascent fraction is computed on every call, but the curve is applied only when
            // useAscent is set; otherwise the factor is 1.
            float ascentCurValue = Mathf.Clamp01((CL_GameManager.gMan.GetPlayerAscent() - ascentMin) / (ascentMax - ascentMin));
            result *= useAscent ? ascentSpawnModifier.Evaluate(ascentCurValue) : 1f;

            return result;
        }

        /// <summary>
        /// Passes when the effective chance is greater than a uniform roll in 0..1. A chance of
        /// 0.25 passes on about a quarter of calls, and a chance of 0 never passes.
        /// </summary>
        public bool RandomCheck() {
            float val = Random.value;
            if(GetEffectiveSpawnChance() > val) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reads the stat from session or total statistics, compares it with evaluationInteger
        /// using the chosen operator, then optionally inverts the result. For example, value 3 with
        /// lesserThan 5 gives true, and with invertFlag set it gives false.
        /// </summary>
        public bool CheckStat(StatCheck check) {
            int statValue = 0;
            bool result = false;

            if(check.session) {
                statValue = StatManager.GetStatisticInt(StatManager.sessionStats, check.statName);
            }
            else {
                statValue = StatManager.GetTotalStatisticInt(check.statName);
            }
            

            // Evaluate stat
            if(check.evaluation == StatCheck.Evaluation.equals) {
                if(statValue == check.evaluationInteger) {
                    result = true;
                }
            }
            if(check.evaluation == StatCheck.Evaluation.greaterThan) {
                if(statValue > check.evaluationInteger) {
                    result = true;
                }
            }
            if(check.evaluation == StatCheck.Evaluation.lesserThan) {
                if(statValue < check.evaluationInteger) {
                    result = true;
                }
            }

            // Invert result if needed
            if(check.invertFlag) { result = !result; }

            return result;
        }
    }

    [System.Serializable]
    public class SpawnTableAsset
    {
        public string name;
        public List<string> tags;
        public List<GameObject> prefabs;
        public SpawnSettings spawnSettings;
        
        [Range(0f, 5f)]
        public float spawnChance;

        public bool useXP;
        public float xpMin;
        public float xpMax = 1f;
        public AnimationCurve xpSpawnModifier;

        public bool useDifficulty;
        public float difficultyMin;
        public float difficultyMax = 1f;
        public AnimationCurve difficultySpawnModifier;

        public bool useAscent;
        public float ascentMin;
        public float ascentMax = 1f;
        public AnimationCurve ascentSpawnModifier;

        public bool useFlags = false;
        public List<string> flagWhitelist;
        public List<string> flagBlacklist;

        
        /// <summary>
        /// Uses the same flag and ascent logic as SpawnSettings, but without the unlock,
        /// difficulty, stat or hard-mode gates.
        /// </summary>
        public float GetEffectiveSpawnChance() {
            float result = spawnChance;

            // Check flag whitelist/blacklist
            if (useFlags) {
                foreach (string flag in flagBlacklist) {
                    if (CL_GameManager.HasActiveFlag(flag)) return 0f;
                }
                if (flagWhitelist.Count > 0) {
                    bool anyActive = false;
                    foreach (string flag in flagWhitelist) {
                        if (CL_GameManager.HasActiveFlag(flag)) anyActive = true;
                    }
                    if (!anyActive) return 0f;
                }
            }

            float ascentCurValue = Mathf.Clamp01((CL_GameManager.gMan.GetPlayerAscent() - ascentMin) / (ascentMax - ascentMin));
            result *= useAscent ? ascentSpawnModifier.Evaluate(ascentCurValue) : 1f;

            return result;
        }

        public GameObject GetRandomPrefab() {
            if(prefabs == null || prefabs.Count == 0) {
                return null;
            }
            // The int overload of Random.Range excludes its maximum, so every index from 0 to
            // Count-1 is equally likely.
            return prefabs[Random.Range(0, prefabs.Count)];
        }
    }

    public List<SpawnTableAsset> spawnList;

    public SpawnTableAsset GetRandomSpawnObject() {
        if (spawnList == null || spawnList.Count == 0) {
            Debug.LogWarning("Spawn table is empty!");
            return null;
        }

        // Calculate total weight from the effective spawn chances
        float totalWeight = 0f;
        foreach (var item in spawnList) {
            totalWeight += item.GetEffectiveSpawnChance();
        }

        // Worked example: chances 1, 0 and 3 give a total of 4. A roll of 0.5 stops at the first
        // entry (sum 1). A roll of 2 passes the first entry and the zero-weight second (sum still
        // 1), then stops at the third (sum 4).
        float randomChoice = Random.Range(0, totalWeight);
        float sum = 0f;

        // Perform weighted random selection
        foreach (var item in spawnList) {
            sum += item.GetEffectiveSpawnChance();
            if (randomChoice <= sum) {
                return item;
            }
        }

        return null; // Should not reach here unless lists are empty or setup is wrong
    }
}
