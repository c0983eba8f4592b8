using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// Region asset that turns its subregion groups into the ordered level list for a run. GetLevels
/// also writes region and subRegion onto shared M_Level assets, so those fields reflect the latest
/// call.
/// </summary>
[CreateAssetMenu(fileName = "New Region", menuName = "White Knuckle/Region")]
public class M_Region : ScriptableObject
{
    public string regionName;
    public string introText;
    public RegionOrder regionOrder;

    [Space][Tooltip("Force the start level to always spawn.")]
    public bool forceStartLevel;
    [Tooltip("Start Level for the region, used if there are no prior regions. Chosen at random.")]
    public List<M_Level> startLevels;
    public List<SubregionGroup> subregionGroups;

    [Space]
    public M_Region nextRegion;
    public List<SessionEventList> sessionEventLists;
    
    //Visuals
    public Color fogColor;

    public bool useRegionHeight = true;
    public float regionHeight = 500;
    /// <summary>
    /// Pool of levels still drawable for the current subregion. GetRandomLevel removes from it, so
    /// no level repeats until the next refill.
    /// </summary>
    private List<M_Level> levelOrdering = new List<M_Level>();
    /// <summary>
    /// Levels from the ten picked subregions that passed their spawn roll. Rebuilt on every
    /// GetLevels call.
    /// </summary>
    private List<M_Level> allLevels = new List<M_Level>();
    public bool useCustomFXSettings = true;
    public FXManager.FXData fxData = new FXManager.FXData();

    public List<TransitionLevels> transitionLevels;
    private Dictionary<string, TransitionLevels> transitionLevelDictionary;
    public int ditherLevels = 36;
    public enum RegionOrder
    {
        shuffle,
        playlist,
        shuffleAfterGameStart,
        shuffleAfterFirst,
    }

    [Serializable]
    public class SubregionGroup
    {
        public string name;
        public List<M_Subregion> subregions;

        /// <summary>
        /// Picks uniformly among subregions whose flags allow spawning. Returns null when none
        /// qualify, and GetLevels then skips this group.
        /// </summary>
        public M_Subregion GetSubregion()
        {
            List<M_Subregion> subRegions = new List<M_Subregion>();
            foreach(M_Subregion sr in subregions)
            {
                if (sr.CanSpawn())
                {
                    subRegions.Add(sr);
                }
            }

            if(subRegions.Count == 0)
            {
                return null;
            }
            else
            {
                return subRegions[UnityEngine.Random.Range(0, subRegions.Count)];
            }
        }
    }

    
    //This is all performed once on first generation.
    public List<M_Level> GetLevels(M_Region lastRegion, M_Subregion lastSubregion = null)
    {
        List<M_Subregion> subregionList = new List<M_Subregion>();
        List<M_Subregion> finalSubregionList = new List<M_Subregion>();
        //Gather list of usable sub-regions.
        foreach (SubregionGroup sg in subregionGroups)
        {
            M_Subregion sr = sg.GetSubregion();
            if(sr != null)
            {
                finalSubregionList.Add(sr);
            }
        }

        Queue<M_Subregion> finalSubregionQueue = GetSubregionQueue(finalSubregionList, lastSubregion, lastRegion);

        //// sets up first 10 subregions
        for (int i = 0; i < 10; i++)
        {
            if (finalSubregionQueue.Count == 0)
            {
                // The refilled queue is given the previous pick, so shuffleAfterGameStart leaves
                // it out of the next batch.
                finalSubregionQueue = GetSubregionQueue(finalSubregionList, subregionList[i - 1], lastRegion);
            }
            subregionList.Add(finalSubregionQueue.Dequeue());
        }

        allLevels = new List<M_Level>();
        foreach (M_Subregion subRegion in subregionList)
        {
            foreach (M_Level level in subRegion.levels)
            {
                // Levels are rolled only in subregions with more than one level; a lone level is
                // always kept. A subregion picked several times rolls again each time, and
                // RefillLevelList drops the duplicates.
                if (subRegion.levels.Count > 1)
                {
                    if (level.spawnSettings.GetEffectiveSpawnChance() > UnityEngine.Random.value)
                    {
                        allLevels.Add(level);
                        if (!level.setCustomRegionInfo)
                        {
                            level.region = this;
                            level.subRegion = subRegion;
                        }
                    }
                }
                else
                {
                    allLevels.Add(level);
                    if(level.setCustomRegionInfo == false)
                    {
                        level.region = this;
                        level.subRegion = subRegion;
                    }
                }

            }
        }

        List<M_Level> levelList = new List<M_Level>();
        // A cycle spans as many picks as there are usable subregions, at most the ten picked above.
        int cycleLength = Math.Min(finalSubregionList.Count, subregionList.Count);
        bool complete = false;
        float distance = 0;
        // Unity's integer Random.Range excludes the maximum, so min 2 and max 5 give 2, 3 or 4.
        int subregionLength = UnityEngine.Random.Range(subregionList[0].subregionMinLength, subregionList[0].subregionMaxLength);
        float curSubFreqHeight = 0;
        //Counters to keep track of where we in the regions. We dont wanna say, loop back to the first subregion in the Regions Playlist.
        int levelCount = 0;
        int subregionListCount = 0;

        //handle level ordering
        RefillLevelList(subregionList[0]);

        // A start level opens the run only when there is no previous region or it is forced.
        // Otherwise a transition level keyed by the previous region's name may open it. Neither
        // counts toward distance.
        if (lastRegion == null || forceStartLevel)
        {
            //Add Start Level if there are no last regions
            if (startLevels.Count > 0)
            {
                levelList.Add(startLevels[UnityEngine.Random.Range(0, startLevels.Count)]);
                if(levelList[0].setCustomRegionInfo == false)
                {
                    levelList[0].region = this;
                    levelList[0].subRegion = subregionList[subregionListCount];
                }
            }
        }
        else
        {
            if(transitionLevels.Count > 0)
            {
                M_Level transitionLevel = GetTransitionLevel(lastRegion);
                if(transitionLevel != null)
                {
                    levelList.Add(transitionLevel);
                }
            }
        }

        bool subRegionFullCycled = false;
        //Get Regions loop. Adds the all the levels in the region to a list an that list is spawned after map generator has generated this list.
        while (complete == false)
        {
            //CurSubregion
            M_Subregion curSubregion = subregionList[subregionListCount];

            if(levelOrdering.Count == 0)
            {
                // The level just placed is excluded, so an exhausted pool cannot repeat it back to
                // back.
                RefillLevelList(subregionList[subregionListCount], levelList.Count > 0 ? levelList[levelList.Count-1] : null);
            }

            //Grab random level from the level order.
            M_Level randomLevel = GetRandomLevel();

            levelList.Add(randomLevel);

            distance += randomLevel.GetLength();
            randomLevel.region = this;
            
            // Stops on the first level that pushes the summed length past regionHeight. With
            // 120-long levels and a height of 500, the fifth level (600) ends the run.
            if (distance > regionHeight && useRegionHeight == true)
            {

                complete = true;
                return levelList;
            }

            //Check to stop spawning levels and switch to next spawning the next sub-region.
            bool triggerStop = false;

            //First we make sure the level can start spawning from the sub region.   
            if (curSubregion.subregionOrder == M_Subregion.SubregionOrder.single)
            {
                triggerStop = true;
            }
            else
            {
                if(curSubregion.useLevelCount == false)
                {
                    //Then we check if we should start spawning the next sub-region
                    if (curSubFreqHeight >= subregionList[subregionListCount].subregionHeight)
                    {
                        triggerStop = true;
                    }
                }
                else
                {
                    //Then we check if we should start spawning the next sub-region
                    if (levelCount + 1 >= subregionLength)
                    {
                        triggerStop = true;
                    }
                }
               
            }

            //Next sub-region is spawned.
            if (triggerStop == true)
            {
                // The increments below still run after this reset, so the next subregion starts
                // with the switching level already counted (levelCount 1, its length as height).
                levelCount = 0;
                curSubFreqHeight = 0;

                //Removing the last level called from the level ordering prevents that level from being spawned again. (prevent copies of the same seg).
                //We want the to refresh the level ordering so we can spawn more levels from another sub-reigon.

                //If there are only two sub-regions we will keep switching between the two and we dont want all the levels in the list to have been spawned 
                //before we refresh which is what happens if we call refresh after removing it from the list.
                if(finalSubregionList.Count > 1)
                {
                    int nextSubregionIndex = (subregionListCount + 1) % cycleLength;
                    if(subregionList[subregionListCount] != subregionList[nextSubregionIndex]){ 
                        RefillLevelList(subregionList[nextSubregionIndex], levelList[levelList.Count-1]);
                    }
                }
                else
                {
                    RefillLevelList(subregionList[subregionListCount], levelList[levelList.Count - 1]);
                }

            
                subregionListCount++;


                //This check counts the times we go through the full list of subregions. 
                if (subregionListCount > cycleLength-1)
                {
                    subRegionFullCycled = true;
                    subregionListCount = 0;
                }
                subregionLength = UnityEngine.Random.Range(subregionList[subregionListCount].subregionMinLength, subregionList[subregionListCount].subregionMaxLength);

            }

            // Without a height limit, the run ends once the last subregion of the cycle has
            // finished.
            if(useRegionHeight == false)
            {
                if (subRegionFullCycled)
                {
                    return levelList;
                }
            }
            //increment readings for where we at in a subregions.
            levelCount++;
            curSubFreqHeight += randomLevel.GetLength();

            // Rerolled after every level, so the level-count check compares against a fresh roll
            // on each pass.
            subregionLength = UnityEngine.Random.Range(subregionList[subregionListCount].subregionMinLength, subregionList[subregionListCount].subregionMaxLength);
        }
        return levelList;
    }

    private M_Level GetRandomLevel()
    {
        // Requires a non-empty pool. The drawn level is removed, so it is not drawn again before
        // the next refill.
        M_Level level = levelOrdering[UnityEngine.Random.Range(0, levelOrdering.Count)];
        levelOrdering.Remove(level);
        return level;
    }

    private void RefillLevelList(M_Subregion currentSubRegion, M_Level lastLevel = null)
    {
        // Built from allLevels rather than the subregion's own list, so only levels that passed
        // their spawn roll appear, each once, unless none of the subregion's levels passed.
        levelOrdering = new List<M_Level>();
        //Create level list
        foreach (M_Level level in allLevels)
        {
            //Updates and makes sure the level should be added the the level Ordering
            if (levelOrdering.Contains(level) == false && currentSubRegion.levels.Contains(level) == true)
            {
                level.region = this;
                levelOrdering.Add(level);
            }
        }

        if (levelOrdering.Count == 0)
        {
            // Falls back to the subregion's own levels that may spawn, or all of them, when none
            // passed their spawn roll.
            List<M_Level> fallback = currentSubRegion.levels.FindAll(l => l.CanSpawn());
            foreach (M_Level level in fallback.Count > 0 ? fallback : currentSubRegion.levels)
            {
                if (!level.setCustomRegionInfo)
                {
                    level.region = this;
                    level.subRegion = currentSubRegion;
                }
                levelOrdering.Add(level);
            }
        }

        // lastLevel is dropped only when another level remains, so this removal never empties the
        // pool.
        if (levelOrdering.Count > 1 && lastLevel != null)
        {
            if (levelOrdering.Contains(lastLevel))
            {
                levelOrdering.Remove(lastLevel);
            }
        }
    }

    /// <summary>
    /// Builds one pass of subregions. shuffle draws all at random. playlist queues the list in
    /// order and then, through the loop below, in reverse. shuffleAfterFirst always puts
    /// subregions[0] first; shuffleAfterGameStart does so only when there is no previous region.
    /// </summary>
    private Queue<M_Subregion> GetSubregionQueue(List<M_Subregion> subregions, M_Subregion lastSubregion = null, M_Region lastRegion = null)
    {
        List<M_Subregion> tempList = new List<M_Subregion>();
        tempList.AddRange(subregions);
        Queue<M_Subregion> finalList = new Queue<M_Subregion>();
        ////one time subregion list generation
        bool randomListGen = (regionOrder == RegionOrder.shuffleAfterGameStart || regionOrder == RegionOrder.shuffleAfterFirst || regionOrder == RegionOrder.shuffle);

        if (regionOrder == RegionOrder.shuffleAfterGameStart || regionOrder == RegionOrder.shuffleAfterFirst)
        {
            if (regionOrder == RegionOrder.shuffleAfterFirst)
            {
                //grabbing 1st subregion
                if (tempList.Count > 1 &&  tempList.Contains(subregions[0]))
                {
                    // A single subregion is not removed here, so the loop queues it a second time.
                    tempList.Remove(subregions[0]);
                }
                finalList.Enqueue(subregions[0]);

            }
            else
            {
                // Leaves the previous pick out of this whole pass, not just out of first place, as
                // long as others remain.
                if(lastSubregion != null && tempList.Count > 1 && tempList.Contains(lastSubregion))
                {
                    tempList.Remove(lastSubregion);
                }

                if (lastRegion == null)
                {
                    finalList.Enqueue(subregions[0]);
                }
            }
        }
        else if (regionOrder == RegionOrder.playlist)
        {
            for (int i = 0; i < subregions.Count; i++)
            {
                finalList.Enqueue(subregions[i]);
            }
        }
        
        //generation loop
        while (tempList.Count > 0)
        {

            M_Subregion subRegion;
            if (randomListGen == true)
            {
                // On a first region in the shuffleAfter modes, index 0 is never drawn while others
                // remain, so tempList[0] is always queued last.
                if(lastRegion == null && tempList.Count > 1 && regionOrder != RegionOrder.shuffle)
                {
                    subRegion = tempList[UnityEngine.Random.Range(1, tempList.Count)];
                }
                else
                {
                    subRegion = tempList[UnityEngine.Random.Range(0, tempList.Count)];
                }
            }
            else
            {
                // Non-random orders take from the end, so the leftovers queue in reverse.
                subRegion = tempList[tempList.Count - 1];
            }

            finalList.Enqueue(subRegion);
            tempList.Remove(subRegion);
        }

        return finalList;
    }

    //Used in region generation. Returns a transition level
    public M_Level GetTransitionLevel(M_Region regionFrom)
    {
        // Built once per asset instance on the first call, from transitionLevels as they are at
        // that moment. Dictionary.Add throws if two entries share a fromRegion.
        if(transitionLevelDictionary == null)
        {
            transitionLevelDictionary = new Dictionary<string, TransitionLevels>();

            foreach (TransitionLevels t in transitionLevels)
            {
                transitionLevelDictionary.Add(t.fromRegion, t);
            }
        }

        // Keyed by the previous region's regionName. No entry means no transition level.
        if(transitionLevelDictionary.ContainsKey(regionFrom.regionName) == false)
        {
            return null;
        }

        return transitionLevelDictionary[regionFrom.regionName].levels[UnityEngine.Random.Range(0, transitionLevelDictionary[regionFrom.regionName].levels.Count)];
    }

    [Serializable]
    public class TransitionLevels
    {
        public string name;
        public string fromRegion;
        public List<M_Level> levels;
    }
}
