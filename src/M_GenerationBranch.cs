using System.Collections.Generic;
using UnityEngine;
using Steamworks.Data;
using Sirenix.Utilities;

/// <summary>
/// Asset for one branch of world generation: the levels or regions it generates and, through
/// branchEnd, whether generation pauses after it.
/// </summary>
[CreateAssetMenu(fileName = "New Generation Branch", menuName = "White Knuckle/World/Generation Branch", order = 0)]
public class M_GenerationBranch : ScriptableObject, WorldGenerator
{
    public enum BranchEnd {
        skipRegion,
        continueRegion,
        repeatBranch,
        otherBranch,
        end
    }
    
    public enum GenerationType {
        standard,
        levelPlaylist,
        shuffledLevelPlaylist,
        endlessLevelPlaylist,
        singleLevel,
        singleRegion,
        shuffledRegionPlaylist
    }
    
    public string id;
    public string desc;
    public BranchEnd branchEnd;
    public List<M_Level> nextBranch;
    public GenerationType generationType;
    public List<M_Level> playlistLevels;
    public List<M_Region> regions;
    public int levelsToGenerate = 4;
    
    /// <summary>
    /// Unlike M_Gamemode, singleLevel and levelPlaylist results still go through FinalizeLevelList,
    /// so the pause on their last level follows branchEnd. singleLevel needs a non-empty playlist.
    /// Every other type uses regions.
    /// </summary>
    public List<M_Level> GetGenerationList(M_Region lastRegion = null, M_Region regionToGenerate = null, M_Subregion startAfterSubregion = null)
    {
        var levelGenerationList = new List<M_Level>();
        
        //If the branch only generates a single level, use just that level.
        if (generationType == GenerationType.singleLevel) {
            levelGenerationList = new List<M_Level>();
            levelGenerationList.Add(playlistLevels[0]);
        }
        
        
        //If the world is generating a specific level playlist, generate that one.
        else if (generationType == GenerationType.levelPlaylist ) {
            levelGenerationList.AddRange(playlistLevels);
        }
        
        else {
            //Add the levels of a region to load, if there is one specified.
            List<M_Level> regionOutLevels;
            if (regionToGenerate != null)
            {
                regionOutLevels = GetRegionLevels(regionToGenerate, lastRegion, startAfterSubregion);
            
                //If the region we are trying to generate has exceeded the amount of levels needed for a world gen run, return to break out of loop.
                levelGenerationList.AddRange(regionOutLevels);
                lastRegion = regionToGenerate;
                // A first region yielding more than levelsToGenerate levels is cut to exactly that
                // many. The region loop below returns untrimmed and can overshoot.
                if (levelGenerationList.Count > levelsToGenerate)
                {
                    levelGenerationList.SetLength(levelsToGenerate);
                    FinalizeLevelList(ref levelGenerationList);
                    return levelGenerationList;
                }
            }


            //What the code does, is find regions that ARE NOT THE LAST REGION, and sort it out.
            //Fixes bugs when using the same region in a row
            List<M_Region> regionLooper = new List<M_Region>();
            // With regions [A, B, C] and lastRegion B the looper is [C, A, B, C]. Entries equal to
            // lastRegion are skipped below unless the looper has one entry.
            if (lastRegion == null || regions.Count == 1 || lastRegion == regions[regions.Count - 1]) {
                regionLooper.AddRange(this.regions);
            } else
            {
                bool hasLastLevel = false;
                for (int i = 0; i < regions.Count; i++) {
            
                    if (hasLastLevel)
                    {
                        regionLooper.Add(regions[i]);
                    } else if (hasLastLevel == false && regions[i] == lastRegion) {
                        hasLastLevel = true;
                    }

                    if (i == regions.Count - 1)
                    {
                        regionLooper.AddRange(regions);
                    }
            
                }
            }

            while (levelGenerationList.Count < levelsToGenerate) {

                for (var i = 0; i < regionLooper.Count; i++) {
                    var region = regionLooper[i];
                    if (regionLooper.Count <= 1 || region != lastRegion) {
                        List<M_Level> outLevels = GetRegionLevels(region, lastRegion, startAfterSubregion);
                        levelGenerationList.AddRange(outLevels);
                        lastRegion = region;
                        if (levelGenerationList.Count > levelsToGenerate) {
                            FinalizeLevelList(ref levelGenerationList);
                            return levelGenerationList;
                        }
                        else if ( i == regionLooper.Count - 1) {
                            //After the generation loop has gone through, we just loop generation over again.
                            regionLooper = regions;
                        }
                    }
                }
            }
        }
        
        FinalizeLevelList(ref levelGenerationList);
        return levelGenerationList;
    }
    
    /// <summary>
    /// Needs a non-empty list. Only an end branch pauses after its last level. The flag lives on
    /// the level asset, so it is cleared otherwise.
    /// </summary>
    private void FinalizeLevelList(ref List<M_Level> levelGenerationList)
    {
        //Pause the new level once it's loaded if this branch ends generation.
        if (branchEnd == BranchEnd.end) {
            levelGenerationList[levelGenerationList.Count - 1].pauseGeneration = true;
        } else {
            levelGenerationList[levelGenerationList.Count - 1].pauseGeneration = false;
        }
    }
    
    /// <summary>
    /// Stamps each returned level asset with its region and removes null entries, iterating
    /// backwards so removals do not skip entries.
    /// </summary>
    private List<M_Level> GetRegionLevels(M_Region region, M_Region lastRegion = null, M_Subregion lastSubregion = null)
    {
        List<M_Level> outLevels = region.GetLevels(lastRegion, lastSubregion);

        foreach (var loopedLevel in outLevels)
        {
            if (loopedLevel == null)
                continue;

            loopedLevel.region = region;
        }

        for (int i = outLevels.Count - 1; i >= 0; i--)
        {
            if (outLevels[i] == null)
                outLevels.RemoveAt(i);
        }

        return outLevels;
    }
}
