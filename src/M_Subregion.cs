/*
 * Holds one subregion's level pool, sizing settings and announcement data, which region generation
 * reads when it picks and orders levels. CanSpawn gates the subregion on world flags, and
 * GetRandomAnnouncementGroup makes a weighted pick among its announcement groups.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New Sub-Region", menuName = "White Knuckle/Sub-Region")]
public class M_Subregion : ScriptableObject
{
    public string subregionName;
    public string introText;
    public SubregionOrder subregionOrder;
    public List<M_Level> levels;
    public bool useLevelCount;
    public bool showIntroText = true;

    /// <summary>
    /// Region generation draws a length from these with the integer Random.Range, so the max is
    /// exclusive: 2 and 5 give 2 to 4 levels. The length is used only when useLevelCount is true.
    /// </summary>
    public int subregionMinLength = 2;
    public int subregionMaxLength = 5;
    /// <summary>
    /// When useLevelCount is false, the subregion ends once the summed length of its placed levels
    /// reaches this value.
    /// </summary>
    public float subregionHeight = 250;

    [Range(0, 2)]
    public float chance = 1;

    public List<SessionEventList> sessionEventLists;
    [Range(0, 1)]
    public float difficulty;

    public float massSpeedMult = 1;
    public float announcementTimerMult = 1;

    [Header("Generation Flags")]
    [Tooltip("World flags required before this will generate.")]
    public List<string> flagWhitelist;
    [Tooltip("World flags that will prevent this from generating.")]
    public List<string> flagBlacklist;

    public List<AnnouncementGroup> announcementGroups;
    public List<TipList> tips;

    public void EnterSubregion()
    {

    }

    public void ExitSubregion()
    {
       
    }

    public void Update()
    {
        
        
    }

    public AnnouncementGroup GetRandomAnnouncementGroup()
    {
        if (announcementGroups == null || announcementGroups.Count == 0)
        {
            return null;
        }

        // Each group is weighted by its announcement count. For example, counts of 2 and 6 give a
        // total of 8, and a roll of 2 or less picks the first group.
        float totalWeight = 0;
        foreach (AnnouncementGroup group in announcementGroups)
        {
            totalWeight += group.announcements.Count;
        }

        float randomWeight = UnityEngine.Random.Range(0, totalWeight); 
        float cumulativeDifficulty = 0;

        foreach (AnnouncementGroup group in announcementGroups)
        {
            cumulativeDifficulty += group.announcements.Count;

            if (randomWeight <= cumulativeDifficulty)
            {
                return group;
            }
        }
        return null;
    }

    public bool CanSpawn()
    {
        // Every whitelist flag must be active and no blacklist flag may be, so empty lists always
        // pass.
        if (flagWhitelist.Count > 0)
        {
            foreach (string flag in flagWhitelist)
            {
                if (CL_GameManager.HasActiveFlag(flag) == false)
                { 
                    return false;
                }
            }
        }
        if (flagBlacklist.Count > 0)
        {
            foreach (string flag in flagBlacklist)
            {
                if (CL_GameManager.HasActiveFlag(flag))
                {
                    return false;
                }
            }
        }
        return true;
    }

    public enum SubregionOrder
    {
        standard,
        single,
        playlist
    }

}
