/*
 * Asset holding a list of achievement definitions; the achievement manager clones each collection
 * in Awake and merges their lists.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Events;

[CreateAssetMenu(fileName = "AchievementCollection_New", menuName = "White Knuckle/Achievements/Achievement Collection")]
public class AchievementCollection : ScriptableObject
{
    public List<CL_AchievementManager.GameAchievement> achievements;
}
