/*
 * Builds a climbable world by instantiating level prefabs end to end, turning and moving each new
 * level so its entrance sits on the previous level's exit, and keeps them in per-branch LevelInfo
 * lists linked both ways through connectedLevels. Initialize picks the seed and starts the
 * GenerateLevels coroutine for the root branch; Update then calls LoadUnload every frame once the
 * static isLoaded flag is set. LoadUnload finds the level holding the player with a breadth-first
 * search over those links, activates it and its neighbours, deactivates the rest, and starts
 * another generation pass when the player reaches the last tracked level. Side branches hang off a
 * level of the current branch, and the loader switches to one when the level found for the player
 * belongs to it. A static preset seed set from the console outlives a scene restart and is used up
 * by the next Initialize.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// GetComponent in Initialize relies on the HandholdManager this attribute guarantees; every
/// generated level is passed to it.
/// </summary>
[RequireComponent(typeof(HandholdManager))]
public class WorldLoader : MonoBehaviour
{
    #region LEVEL_DATA
    /// <summary>
    /// Runtime record for one instantiated level: its place in the connectedLevels graph, the
    /// branch that owns it, and flags that LoadUnload carries from frame to frame.
    /// </summary>
    [System.Serializable]
    public class LevelInfo
    {
        public M_Level level;

        [Unity.VisualScripting.DoNotSerialize]
        public BranchInfo branch;

        /// <summary>
        /// Set once at generation to entrance height minus 1 and exit height plus 1; an entrance at
        /// y 20 and an exit at y 45 give 19 and 46. SetOffset does not change them.
        /// </summary>
        public float lowBounds;
        public float highBounds;

        [HideInInspector]
        [Unity.VisualScripting.DoNotSerialize]
        public List<LevelInfo> connectedLevels;

        /// <summary>
        /// True when the latest LoadUnload pass treated the level as active; a change from false to
        /// true calls OnLevelActivate.
        /// </summary>
        public bool loaded;
        /// <summary>
        /// Set on levels linked to the current level, and read when deciding whether a level one
        /// step further out should load as well.
        /// </summary>
        public bool adjacent;

        /// <summary>
        /// While set on the level that is both current and last tracked, LoadUnload starts no new
        /// generation pass; ResumeGeneration clears it.
        /// </summary>
        public bool stopLevel;

        /// <summary>
        /// Destroys only the scene object; callers remove the LevelInfo from its tracker
        /// themselves.
        /// </summary>
        public void DestroyLevelObject()
        {
            Destroy(level.gameObject);
        }
    }

    /// <summary>
    /// One chain of levels in the branch tree; the root has no parent, and a child starts at
    /// originTransform on a level of its parent branch.
    /// </summary>
    [System.Serializable]
    public class BranchInfo
    {
        public string id;
        [Unity.VisualScripting.DoNotSerialize]
        public M_GenerationBranch generationBranch;

        [HideInInspector]
        [Unity.VisualScripting.DoNotSerialize]
        public BranchInfo parent;

        [HideInInspector]
        [Unity.VisualScripting.DoNotSerialize]
        public LevelInfo parentLevel;
        [HideInInspector]
        public List<BranchInfo> children;

        public Transform originTransform;

        /// <summary>
        /// The level holding the player within this branch; it is kept while another branch is
        /// active, and ChangeBranch falls back to the first level when it is null.
        /// </summary>
        [HideInInspector]
        public LevelInfo currentLevel;
        private int currentLevelId;

        /// <summary>
        /// Ordered in generation order, each entry aligned to the one before it; unloading removes
        /// from the front.
        /// </summary>
        [HideInInspector] 
        public List<LevelInfo> levelTracker = new List<LevelInfo>();
    }
    [System.Serializable]
    public class GenerationParameters
    {
        /// <summary>
        /// GenerateLevels acts on generateUntilFound and replace, each only together with
        /// preloadLevels; every other case takes the generator's own list.
        /// </summary>
        public enum GenerationType { standard, continued, replace, generateUntilFound }
        /// <summary>
        /// With stop, the last level of the pass is flagged stopLevel so no further pass starts by
        /// itself; restart adds no flag.
        /// </summary>
        public enum ReachEndType { restart, stop }

        public GenerationType generationType;
        public ReachEndType endType;

        /// <summary>
        /// Overrides any generator set here or remembered from an earlier pass.
        /// </summary>
        public bool forceResetGeneratorToGamemode;

        public WorldGenerator generator;
        /// <summary>
        /// Used only for the first level of a branch that has no earlier levels and no parent
        /// level.
        /// </summary>
        public float generationHeightOffset;
        public M_Region lastRegion;
        public M_Region startRegion;
        public List<M_Level> preloadLevels;

        public M_Level targetLevel;
        /// <summary>
        /// Passed through to M_Level.SaveData.LoadDataIntoLevel with each saved level.
        /// </summary>
        public bool setPlayerPositionToTargetLevel = true;
        public bool removeLevelsBeforeTarget;
        public bool setPlayerPositionToStartLevel;

        /// <summary>
        /// Saved levels applied in order to the tracker from the preload start index, each only
        /// when its levelName matches the level found there.
        /// </summary>
        public List<M_Level.SaveData> levelData;
        public bool loadSavedEntities;
        /// <summary>
        /// Added to the loader's seed for good before reseeding, so offsets build up across passes:
        /// seed 500 with two continuation passes of offset 1 becomes 501, then 502.
        /// </summary>
        public int seedOffset;

    }
    #endregion

    /// <summary>
    /// When false, Initialize builds the empty root branch and returns without generating or
    /// registering console commands.
    /// </summary>
    public bool active = true;
    public List<M_Level> introSegments;
    public List<M_Level> levels;
    private List<M_Level> previousLevels = new List<M_Level>();

    private List<M_Level> levelOrdering = new List<M_Level>();

    [HideInInspector]
    public List<BranchInfo> branchTracker;

    [HideInInspector]
    public BranchInfo currentBranch;

    /// <summary>
    /// Every branch in creation order, root first; ChangeBranch by id and SetOffset walk this list.
    /// </summary>
    [HideInInspector]
    List<BranchInfo> branches;

    private Vector3 levelExitPosition;
    private HandholdManager handholdManager;
    private float curLevelMinBounds;
    private float curLevelMaxBounds;
    public List<M_Region> regions;

    /// <summary>
    /// Region and subregion last entered, compared in LoadUnload so the intro header appears only
    /// on a change.
    /// </summary>
    private M_Region currentRegion;
    private M_Subregion currentSubregion;

    /// <summary>
    /// Next corrected player height, in steps of 50, at which the ascent header is shown.
    /// </summary>
    float heightTarget = 50;

    ENT_Player.SaveData playerSave = new ENT_Player.SaveData();

    /// <summary>
    /// Registers the static instance and flags a seed carried over from ReloadWithSeed or
    /// SetPresetSeed; the seed itself is applied in Initialize.
    /// </summary>
    private void Awake()
    {
        instance = this;
        if(presetSeed != 0)
        {
            Debug.Log("Using custom seed: " + presetSeed);
            customSeed = true;
        }
    }

    /// <summary>
    /// The root branch is built before the active check, so currentBranch and branches exist even
    /// when nothing is generated.
    /// </summary>
    public void Initialize()
    {
        handholdManager = GetComponent<HandholdManager>();

        branches = new List<BranchInfo>();
        currentBranch = new BranchInfo();
        currentBranch.id = "branch-root";
        currentBranch.levelTracker = new List<LevelInfo>();
        currentBranch.children = new List<BranchInfo>();

        branches.Add(currentBranch);

        if (!active || !gameObject.activeSelf)
        {
            return;
        }

        StopAllCoroutines();

        // A preset seed is used once and reset to 0, so the next scene load rolls a new seed
        // unless one is set again.
        if (presetSeed != 0)
        {
            Debug.Log("Using custom seed: " + presetSeed);
            seed = presetSeed;
            customSeed = true;
            presetSeed = 0;
        }
        else
        {
            customSeed = false;
            // 0 and -1 both mean no seed; the replacement lies in 0 to 9,999,999 because the int
            // overload of Random.Range excludes its maximum.
            if(seed == 0 || seed == -1)
            {
                seed = UnityEngine.Random.Range(0, 10000000);
            }
        }

        // StartCoroutine runs GenerateLevels up to its first yield, which comes after the first
        // level is tracked, so the check below normally sees one level and can place the player at
        // its spawn point; otherwise isLoaded is set here instead.
        if (!CL_SaveManager.loadSessionSaveOnLoad)
        {
            StartCoroutine(GenerateLevels(GetCurrentBranch()));

            if (currentBranch.levelTracker != null && currentBranch.levelTracker.Count > 0)
            {
                currentBranch.currentLevel = currentBranch.levelTracker[0];
                // SET PLAYER POS
                if (currentBranch.currentLevel.level.spawnPosition != null)
                {
                    ENT_Player.playerObject.Teleport(currentBranch.currentLevel.level.spawnPosition.position, currentBranch.currentLevel.level.spawnPosition.rotation, false);
                }
            }
            else
            {
                isLoaded = true;
            }
        }

        initialized = true;

        // Commands are registered again on every Initialize call.
        CommandConsole.AddCommand("teleportplayertolevel", TeleportPlayerToTargetLevel);
        CommandConsole.AddCommand("listloadedlevels", ListLoadedLevels);
        CommandConsole.AddCommand("getgenerationseed", GetSeed);
        CommandConsole.AddCommand("setgenerationseed", ReloadWithSeed);


        // Recorded after the first pass has already added its seedOffset, which is 0 for default
        // parameters.
        startingSeed = seed;
    }

    /// <summary>
    /// Registers the branch in branches so ChangeBranch and SetOffset can reach it; parent links
    /// are left unset.
    /// </summary>
    public BranchInfo GetNewBranch(string id)
    {
        var branch = new BranchInfo();
        branch.id = id;
        branch.levelTracker = new List<LevelInfo>();
        branch.children = new List<BranchInfo>();

        branches.Add(branch);

        return branch;
    }

    /// <summary>
    /// LoadUnload runs only while the static isLoaded is true, so it pauses during every generation
    /// pass, which clears the flag at its start.
    /// </summary>
    private void Update()
    {
        if (currentBranch.levelTracker == null || currentBranch.levelTracker.Count < 1)
        {
            return;
        }

        if (isLoaded)
        {
            LoadUnload(CL_GameManager.gMan.localPlayer.transform.position.y);
        }
        else
        {
            return;
        }


        if(FXManager.fxMan != null && currentBranch != null && currentBranch.currentLevel.level != null && currentBranch.currentLevel.level.region != null)
        {
            // Lerp with a per-frame factor of fixedDeltaTime times 0.1 moves a fixed share of the
            // remaining gap each rendered frame; with a fixedDeltaTime of 0.02 that share is 0.2
            // percent.
            float speed = 0.1f;
            FXManager.defaultData.ditherLevels = Mathf.Lerp(FXManager.defaultData.ditherLevels, currentBranch.currentLevel.level.region.ditherLevels, Time.fixedDeltaTime * speed);
            FXManager.defaultData.fog = Color.Lerp(FXManager.defaultData.fog, currentBranch.currentLevel.level.region.fogColor, Time.fixedDeltaTime * speed);

            if(currentBranch.currentLevel != null && currentBranch.currentLevel.level.subRegion != null)
            {
                // The subregion update runs only inside this FX block, so it stops when
                // FXManager.fxMan is null or the level has no region.
                currentBranch.currentLevel.level.subRegion.Update();
            }
        }
    }


    public static WorldLoader instance;

    /// <summary>
    /// Clears the statics only when this object is still the registered instance, so a loader that
    /// has already replaced it keeps them.
    /// </summary>
    void OnDestroy()
    {
        if (instance == this)
        {
            initialized = false;
            instance = null;
        }
    }

    /// <summary>
    /// True from just before instantiation until the levels are initialized; LoadUnload returns
    /// early while it is set.
    /// </summary>
    bool loading;

    public M_Level loadTestlevel;
    public M_Region loadTestRegion;
    public M_Subregion loadTestSubregion;

    /// <summary>
    /// Appends one pass of levels to branch: chooses a generator and level list, instantiates and
    /// aligns each level to its predecessor's exit over several frames, initializes every tracked
    /// level with a seed derived from its index, applies saved level data, trims levels far below
    /// the player, and finally sets isLoaded. Passes share the loader's seed, the loading flag and
    /// the static isLoaded.
    /// </summary>
    IEnumerator GenerateLevels(BranchInfo branch, GenerationParameters genParams=null)
    {
        isLoaded = false;

        // New levels land at index startingLevel + i, and the level before each is at
        // startingLevel + i - 1, which for i of 0 is the last level of the previous pass.
        int startingLevel = branch.levelTracker.Count;
        // Tracker index where genParams.levelData starts applying; with generateUntilFound it
        // moves to where the first preload level is found.
        int worldPreloadStartID = branch.levelTracker.Count;

        if (genParams == null)
        {
            genParams = new GenerationParameters();
        }

        if(genParams.forceResetGeneratorToGamemode)
        {
            genParams.generator = CL_GameManager.gamemode;
        }

        // A pass without a generator reuses the one remembered from the last pass, so continuation
        // passes keep the same generator; after ClearCurrentGenerator the next pass falls back to
        // the gamemode.
        if (genParams.generator == null)
        {
            if (currentGenerator == null)
            {
                genParams.generator = CL_GameManager.gamemode;
            }
            else
            {
                genParams.generator = currentGenerator;
            }
        }

        currentGenerator = genParams.generator;

        Debug.Log("Generation Seed: " + seed);

        // The offset stays in seed, and Random.InitState reseeds UnityEngine.Random so the flip
        // choices below follow from it.
        if (seed != -1)
        {
            seed += genParams.seedOffset;
            Random.InitState(seed);
        }

        loading = true;
        CL_GameManager.SetLoading(true);

        List<M_Level> levelGenerationList = new List<M_Level>();

        List<M_Level> genList = null;

        // Asks for whole new lists until one contains the first preload level by name, giving up
        // after the 1001st attempt, once i exceeds 1000, and returning to the main menu. A match
        // at j of 4 with 10 levels already tracked gives worldPreloadStartID 14.
        if(genParams.preloadLevels != null && genParams.generationType == GenerationParameters.GenerationType.generateUntilFound)
        {
            Debug.Log("Preload levels!!");

            bool found = false;

            Debug.Log(CL_GameManager.gamemode);

            int i = 0;

            while (!found)
            {
                i++;

                genList = genParams.generator.GetGenerationList(null, null, null);

                for (int j = 0; j < genList.Count; j++)
                {
                    if (genList[j].name == genParams.preloadLevels[0].name)
                    {
                        found = true;
                        if (genParams.preloadLevels.Count > 1)
                        {
                            // The remaining preload levels are inserted at index j + 1, so they
                            // follow the matched entry.
                            genList.InsertRange(j + 1, genParams.preloadLevels.GetRange(1, genParams.preloadLevels.Count - 1));
                        }

                        worldPreloadStartID += j;
                        Debug.Log(string.Format("Preload ID : {0} I: {1} Start ID: {2}", worldPreloadStartID, j, startingLevel));
                        break;
                    }
                }

                if (found)
                {
                    break;
                }

                if(i > 1000)
                {
                    Debug.LogError("ERROR: COULD NOT FIND LEVEL " + genParams.preloadLevels[0].name + " IN GENERATION STEP. EXITING GAME.");
                    CL_GameManager.gMan.LoadScene("Main-Menu", false);
                    yield break;
                }

            }
        }
        else if (genParams.preloadLevels != null && genParams.generationType == GenerationParameters.GenerationType.replace)
        {
            // The preload list itself becomes the level list, with no generator call.
            genList = genParams.preloadLevels;
        }
        else
        {
            // Also reached with generateUntilFound or replace when preloadLevels is null.
            genList = genParams.generator.GetGenerationList(genParams.lastRegion, genParams.startRegion);
        }

        levelGenerationList.AddRange(genList);

        Vector3 positionOffset = Vector3.up * genParams.generationHeightOffset;

        for (int i = 0; i < levelGenerationList.Count; i++)
        {
            // Each level is spawned at the origin under the loader and moved into place below.
            M_Level newLevelObj = Instantiate(levelGenerationList[i], Vector3.zero, Quaternion.identity, transform);
            newLevelObj.OnSpawn();

            // The first level of every pass is never mirrored; later ones flip with even odds when
            // canFlip allows, through a negative x scale.
            if (i > 0)
            {
                if (Random.value > 0.5f && newLevelObj.canFlip)
                {
                    newLevelObj.transform.localScale = new Vector3(-1, 1, 1);
                    newLevelObj.SetFlipped(true);
                }
                else
                {
                    newLevelObj.SetFlipped(false);
                }
            }

            // Rotation comes first because turning the level moves its entrance; the shift is then
            // measured from the rotated entrance. An origin at (0, 30, 0) and a rotated entrance
            // at (2, 1, 0) move the level by (-2, 29, 0).
            if (branch.levelTracker.Count > 0 || branch.parentLevel != null)
            {
                Transform originTransform = null;

                if(branch.levelTracker.Count > 0)
                {
                    originTransform = branch.levelTracker[(i - 1) + startingLevel].level.GetLevelExit();
                }
                else if(branch.parentLevel != null)
                {
                    originTransform = branch.originTransform;
                }

                levelExitPosition = originTransform.position;

                // targetRot carries the entrance's rotation onto the origin's; applying it to the
                // whole level turns the entrance to face like the origin.
                Quaternion targetRot = originTransform.rotation * Quaternion.Inverse(newLevelObj.GetLevelEntrance().rotation);
                
                newLevelObj.transform.rotation = targetRot * newLevelObj.transform.rotation;
                newLevelObj.transform.position += originTransform.position - newLevelObj.GetLevelEntrance().position;
            }
            else
            {
                // Only the first level of a branch with nothing before it and no parent level
                // starts from positionOffset.
                levelExitPosition = positionOffset;
                newLevelObj.transform.position = positionOffset;
            }

            handholdManager.LoadHandholds(newLevelObj.gameObject);

            LevelInfo newLevelInfo = new LevelInfo
            {
                level = newLevelObj,
                connectedLevels = new List<LevelInfo>(),
                branch = branch
            };

            // Links are made in both directions so the search in GetClosestLevelToPosition and the
            // checks in LoadUnload can walk either way.
            if (branch.levelTracker.Count > 0 || branch.parentLevel != null)
            {
                if (branch.levelTracker.Count > 0)
                {
                    newLevelInfo.connectedLevels.Add(branch.levelTracker[(i - 1) + startingLevel]);
                    branch.levelTracker[(i - 1) + startingLevel].connectedLevels.Add(newLevelInfo);
                }
                else
                {
                    newLevelInfo.connectedLevels.Add(branch.parentLevel);
                    branch.parentLevel.connectedLevels.Add(newLevelInfo);
                }
            }

            newLevelInfo.lowBounds = newLevelInfo.level.GetLevelEntrance().transform.position.y - 1;
            newLevelInfo.highBounds = newLevelInfo.level.GetLevelExit().transform.position.y + 1;

            branch.levelTracker.Add(newLevelInfo);

            // New levels start inactive unless one is already the branch's current level;
            // LoadUnload activates them as the player comes near.
            if (branch.levelTracker[startingLevel + i] != branch.currentLevel)
            {
                branch.levelTracker[startingLevel + i].level.gameObject.SetActive(false);
            }
            
            // A level that pauses generation ends the pass here, so later entries of the list are
            // not instantiated.
            if(branch.levelTracker[startingLevel + i].stopLevel || newLevelObj.DoesPauseGeneration())
            {
                break;
            }

            // Yields after levels 0, 2, 4 and so on, spreading instantiation over frames; the
            // first yield also ends the synchronous part of StartCoroutine.
            if (i % 2 == 0)
            {
                yield return null;
            }
        }
        yield return null;

        if(genParams.endType== GenerationParameters.ReachEndType.stop)
        {
            branch.levelTracker[branch.levelTracker.Count - 1].stopLevel = true;
        }

        if (genParams.setPlayerPositionToStartLevel)
        {
            if (branch.levelTracker[0].level.spawnPosition != null)
            {
                ENT_Player.playerObject.Teleport(branch.levelTracker[0].level.spawnPosition.position, branch.levelTracker[0].level.spawnPosition.rotation, false);
            }
            else
            {
                ENT_Player.playerObject.Teleport(branch.levelTracker[0].level.transform.position, Quaternion.identity, false);
            }
        }

        CL_GameManager.SetLoading(true);

        // Every level in the branch, including those from earlier passes, is briefly activated
        // around Initialize, then deactivated again unless it is the current level. Seed 1234
        // gives index 2 the value 1234 + 1998 = 3232.
        for (int i = 0; i < branch.levelTracker.Count; i++)
        {
            if (branch.levelTracker[i] != branch.currentLevel)
            {
                branch.levelTracker[i].level.gameObject.SetActive(true);
            }

            branch.levelTracker[i].level.Initialize(seed + (i*999));

            if (branch.levelTracker[i] != branch.currentLevel)
            {
                branch.levelTracker[i].level.gameObject.SetActive(false);
            }
            
            // The pause moves from the level onto its LevelInfo as stopLevel, which
            // ResumeGeneration clears.
            if(branch.levelTracker[i].level.DoesPauseGeneration())
            {
                branch.levelTracker[i].level.pauseGeneration = false;
                branch.levelTracker[i].stopLevel = true;
            }
        }

        // Reset to the first level; LoadUnload moves it to the level holding the player when it
        // next runs.
        branch.currentLevel = branch.levelTracker[0];

        loading = false;

        // Searched in whichever branch is current, which is not always the branch being generated.
        LevelInfo closestLevelToPlayer = GetClosestLevelToPosition(ENT_Player.playerObject.transform.position);
        int closestLevelToPlayerIndex = branch.levelTracker.IndexOf(closestLevelToPlayer);

        yield return new WaitForSecondsRealtime(0.1f);

        // Saved data at index i goes to tracker entry worldPreloadStartID + i; with a start ID of
        // 3, levelData[1] goes to entry 4. Entries whose names differ are skipped.
        if(genParams.levelData != null)
        {
            for (int i = 0; i < genParams.levelData.Count; i++)
            {
                Debug.Log("Attempting to load " + genParams.levelData[i].levelName + " is it equal to " + branch.levelTracker[worldPreloadStartID + i].level.levelName);
                if (genParams.levelData[i].levelName == branch.levelTracker[worldPreloadStartID + i].level.levelName)
                {
                    M_Level.SaveData.LoadDataIntoLevel(genParams.levelData[i],
                        branch.levelTracker[worldPreloadStartID + i].level, genParams.setPlayerPositionToTargetLevel, genParams.loadSavedEntities);
                }
            }
        }

        // UNLOAD
        if (!CL_GameManager.gMan.IsReviving() && isLoaded && closestLevelToPlayerIndex > 10)
        {
            // Keeps ten levels below the player: a closest index of 14 removes entries 0 to 3,
            // leaving the player's level at index 10.
            UnloadLevelRange(0, closestLevelToPlayerIndex - 10);
        }

        // The level near the player is reactivated in case the initialization loop above left it
        // inactive.
        closestLevelToPlayer.level.gameObject.SetActive(true);
        yield return new WaitForSecondsRealtime(0.1f);

        CL_GameManager.SetLoading(false);

        isLoaded = true;
    }


    /// <summary>
    /// Destroys entries start to end - 1 of the current branch. List.RemoveRange takes a start and
    /// a count, so the count end matches the destroyed entries when start is 0, as in the calls in
    /// this class.
    /// </summary>
    private void UnloadLevelRange(int start, int end)
    {
        for (int i = start; i < end; i++)
        {
            currentBranch.levelTracker[i].DestroyLevelObject();
        }

        currentBranch.levelTracker.RemoveRange(start, end);
    }

    /// <summary>
    /// Keeps offset levels below the current one: current index 8 with offset 5 removes entries 0
    /// to 2; a negative start, including one from a current level not in the tracker, removes
    /// nothing.
    /// </summary>
    public void UnloadPreviousLevels(int offset=1)
    {
        int currentIndex = currentBranch.levelTracker.IndexOf(currentBranch.currentLevel);
        int levelStart = currentIndex - offset;

        if (levelStart < 0)
        {
            return;
        }
        UnloadLevelRange(0, levelStart);
    }

    /// <summary>
    /// Removes every level above the given one in the current branch, walking backward so RemoveAt
    /// never shifts an entry still to be visited; a level not in the current branch leaves the
    /// tracker untouched.
    /// </summary>
    private void UnloadLevelsAfterTargetLevel(M_Level level)
    {
        LevelInfo info = GetLevelInfoFromLevel(level);

        if (info == null)
        {
            return;
        }

        int startPoint = currentBranch.levelTracker.IndexOf(info);

        for (int i = currentBranch.levelTracker.Count - 1; i > startPoint; i--)
        {
            currentBranch.levelTracker[i].DestroyLevelObject();
            currentBranch.levelTracker.RemoveAt(i);
        }
        return;
    }

    /// <summary>
    /// Destroys the levels of every branch, then drops the whole tree and starts a fresh root; the
    /// separate pass over currentBranch covers a current branch that is not in branches.
    /// </summary>
    private void UnloadAllLevels()
    {
        for (int i = branches.Count - 1; i >= 0; i--)
        {
            var branch = branches[i];
            for (int j = branch.levelTracker.Count - 1; j >= 0; j--)
            {
                branch.levelTracker[j].DestroyLevelObject();
                branch.levelTracker.RemoveAt(j);
            }

            branch.levelTracker.Clear();
        }

        if (currentBranch != null)
        {
            for (int i = currentBranch.levelTracker.Count - 1; i >= 0; i--)
            {
                currentBranch.levelTracker[i].DestroyLevelObject();
            }
            currentBranch.levelTracker.Clear();
        }

        branches.Clear();

        currentBranch = GetNewBranch("branch-root");
    }

    /// <summary>
    /// Starts a child of the current branch whose first level is aligned to startTransform and
    /// linked to level's LevelInfo. When level is not tracked in the current branch, parentLevel is
    /// null and the first level is placed at the world origin instead. The branch is generated but
    /// not switched to; LoadUnload switches once the level found for the player belongs to it.
    /// </summary>
    public void GenerateBranchFromLevel(M_Level level, Transform startTransform, WorldGenerator generator, M_GenerationBranch branch)
    {
        BranchInfo newBranch = new BranchInfo();

        newBranch.id = branch.id;

        newBranch.generationBranch = branch;

        newBranch.parent = currentBranch;
        newBranch.parentLevel = GetLevelInfoFromLevel(level);
        newBranch.originTransform = startTransform;

        branches.Add(newBranch);

        // Branches made with new BranchInfo() start without a children list.
        if (currentBranch.children == null)
        {
            currentBranch.children = new List<BranchInfo>();
        }

        currentBranch.children.Add(newBranch);

        GenerationParameters param = new GenerationParameters()
        {
            lastRegion = level.region,
            startRegion = null,
            generator = generator
        };

        StartCoroutine(GenerateLevels(newBranch, param));
    }

    /// <summary>
    /// Hides the old branch's levels except its current one, and its parent level, before
    /// switching; the new branch's levels are activated by LoadUnload, not here.
    /// </summary>
    public void ChangeBranch(BranchInfo branch)
    {
        foreach (LevelInfo info in currentBranch.levelTracker)
        {
            if (info != currentBranch.currentLevel)
            {
                info.level.gameObject.SetActive(false);
            }
        }

        if (currentBranch.parentLevel != null)
        {
            currentBranch.parentLevel.level.gameObject.SetActive(false);
        }

        currentBranch = branch;

        // A branch entered for the first time takes its first level as current.
        if (branch.currentLevel == null)
        {
            branch.currentLevel = branch.levelTracker[0];
        }
    }

    /// <summary>
    /// Switches to the first branch in creation order with a matching id; with no match nothing
    /// changes.
    /// </summary>
    public void ChangeBranch(string id)
    {
        foreach (var branch in branches)
        {
            if (branch.id == id)
            {
                ChangeBranch(branch);
                return;
            }
        }
    }

    /// <summary>
    /// Tears down every branch and generates into the new, empty root, so its first level starts at
    /// the height offset.
    /// </summary>
    public void RestartGenerationFromLevelList(GenerationParameters generationParameters = null)
    {
        UnloadAllLevels();
        StartCoroutine(GenerateLevels(GetCurrentBranch(), generationParameters));
    }

    /// <summary>
    /// Puts level in preloadLevels and region in both lastRegion and startRegion; levelData is
    /// applied to the rebuilt levels by name.
    /// </summary>
    public void RestartGenerationFromLevel(M_Level level, M_Region region, M_Subregion subregion, List<M_Level.SaveData> levelData = null)
    {
        GenerationParameters param = new GenerationParameters()
        {
            levelData = levelData
        };

        param.preloadLevels = new List<M_Level>();
        param.preloadLevels.Add(level);

        param.lastRegion = region;
        param.startRegion = region;

        RestartGenerationFromLevelList(param);
    }

    /// <summary>
    /// Moves the current level to the one holding the player, switching branch when that level
    /// belongs to another, then checks the parent level and every tracked level to set which are
    /// active. Also refreshes debug text and the ascent header.
    /// </summary>
    private void LoadUnload(float playerHeight, bool force=false)
    {
        // currentLevel is a ref to the branch's field, so assigning it updates the branch. The ref
        // stays bound to the branch current on entry, so after ChangeBranch below the assignment
        // lands on that earlier branch's field.
        ref LevelInfo currentLevel = ref GetCurrentBranch().currentLevel;

        if (loading || currentBranch.levelTracker.Count == 0)
        {
            return;
        }

        if(force)
        {
            currentLevel = currentBranch.levelTracker[0];
        }
        
        if(currentBranch != null)
        {
            DebugMenu.UpdateDebugText.Invoke("current-branch", "<color=red>Current Branch: " + currentBranch.id);
        }
        else
        {
            DebugMenu.UpdateDebugText.Invoke("current-branch", "<color=red>Current Branch: N/A");
        }

        if (currentLevel != null && currentLevel.level != null)
        {
            if (currentLevel.level.region != null && currentLevel.level.subRegion != null)
            {
                DebugMenu.UpdateDebugText.Invoke("current-level", "<color=red>Current Level: " + currentLevel.level.name + " : " + currentLevel.level.region.name + "/" + currentLevel.level.subRegion.name);
            }
            else
            {
                DebugMenu.UpdateDebugText.Invoke("current-level", "<color=red>Current Level: " + currentLevel.level.name + " : inter_region");
            }
        }


        //Set height target
        if (CL_GameManager.gMan.GetPlayerCorrectedHeight() > heightTarget)
        {
            // Rises one step of 50 per frame: with the target at 50, a jump to 160 raises it to
            // 100, 150 and 200 over three frames, showing the header each time.
            heightTarget += 50;
            CL_GameManager.gMan.uiMan.ascentHeader.ShowText("ASCENDED " + Mathf.RoundToInt(CL_GameManager.gMan.GetPlayerCorrectedHeight()) + " METERS");
        }

        if (ENT_Player.GetPlayer() == null)
        {
            return;
        }
        LevelInfo closestLevel = GetClosestLevelToPosition(ENT_Player.GetPlayer().transform.position);

        bool firstTimeEnteringCurrentLevel = false;

        // Decides one level's state against the current level and returns false only after
        // starting a new pass, which stops the caller's loop because UnloadPreviousLevels and the
        // pass have just changed the tracker it indexes. Its parameters shadow the outer
        // currentLevel and currentBranch, and it captures firstTimeEnteringCurrentLevel.
        bool CheckLevelLoad(
            LevelInfo info,
            LevelInfo currentLevel,
            LevelInfo nextLevel,
            BranchInfo currentBranch,
            bool lastLevelCheck)
        {
            bool wasLoaded = info.loaded;

            if (info == currentLevel)
            {
                if (CL_UIManager.debug)
                {
                    CL_DebugView.draw.WireBox(info.level.GetBounds(), Color.green);
                }

                info.level.gameObject.SetActive(true);

                if (info.level.subRegion != null && info.level.region != null)
                {
                    // The header shows only when the region or subregion differs from the last one
                    // entered and on the frame the player first enters the level; the level's own
                    // introText wins over the region and subregion text.
                    if (info.level.region != currentRegion || info.level.subRegion != currentSubregion)
                    {
                        if (firstTimeEnteringCurrentLevel && info.level.showIntroText)
                        {
                            if (info.level.introText != "")
                            {
                                CL_GameManager.gMan.uiMan.header.ShowText(info.level.introText);
                            }
                            else if (info.level.subRegion.showIntroText)
                            {
                                if(CL_GameManager.IsHardmode())
                                {
                                    CL_GameManager.gMan.uiMan.header.ShowText("<size=40><color=red>" + info.level.region.introText + "</size></color>\n<color=grey>" + info.level.subRegion.introText);
                                }
                                else
                                {
                                    CL_GameManager.gMan.uiMan.header.ShowText("<size=40>" + info.level.region.introText + "</size>\n<color=grey>" + info.level.subRegion.introText);
                                }
                            }
                        }
                    }

                    // Updated only for levels with both a region and a subregion, so a level
                    // without them does not count as a region change.
                    currentRegion = info.level.region;
                    currentSubregion = info.level.subRegion;
                }

                if (!info.level.HasEntered())
                {
                    info.level.OnEnter();
                }

                // Loads connected levels
                if (info.connectedLevels != null)
                {
                    foreach (var connectedLevel in info.connectedLevels)
                    {
                        if (connectedLevel != null && connectedLevel.level != null && !connectedLevel.level.gameObject.activeSelf)
                        {
                            connectedLevel.level.gameObject.SetActive(true);
                        }
                    }
                }

                info.loaded = true;
                info.adjacent = false;

                // We have to check this at the end. 
                if(lastLevelCheck && !info.level.DoesPauseGeneration() && !info.stopLevel)
                {
                    // The next pass continues from the top level's region with seedOffset 1, after
                    // trimming to five levels below the current one.
                    GenerationParameters param = new GenerationParameters();
                    param.lastRegion = currentBranch.levelTracker[currentBranch.levelTracker.Count - 1].level.region;
                    param.seedOffset = 1;

                    // Move world away from camera lower bounds if camera goes to high
                    if(info.level.transform.position.y > 10000)
                    {
                        // A level at y 10200 gives an offset of -9700, bringing it to about y 500.
                        CL_GameManager.gMan.SetWorldOffset(-info.level.transform.position.y + 500);
                    }

                    UnloadPreviousLevels(5);

                    // StartCoroutine runs the pass to its first yield, so the first new level is
                    // already tracked and linked to this one when the loop below activates
                    // connected levels.
                    StartCoroutine(GenerateLevels(GetCurrentBranch(), param));
                    info.connectedLevels.Add(nextLevel);
                    foreach (var connectedLevel in info.connectedLevels)
                    {
                        if (connectedLevel != null && !connectedLevel.level.gameObject.activeSelf)
                        {
                            connectedLevel.level.gameObject.SetActive(true);
                        }
                    }
                    
                    if(!wasLoaded && info.loaded)
                    {
                        info.level.OnLevelActivate();
                    }

                    return false;
                }
            }
            else
            {
                // Determine if we should load or unload
                if (currentLevel.connectedLevels != null &&
                    currentLevel.connectedLevels.Count > 0 && !currentLevel.connectedLevels.Contains(info))
                {
                    // info is not linked to the current level, so it stays active only through a
                    // neighbour that has loadAdjacent set and is marked loaded and adjacent.
                    // Levels later in the tracker still carry those flags from the previous frame.
                    info.adjacent = false;

                    // If a level in the loaded levels list connects to this one... Load it
                    bool hasAdjacentConnectedLoaded = false;
                    foreach (LevelInfo connectedLevel in info.connectedLevels)
                    {
                        if (connectedLevel != null &&
                            connectedLevel.level.loadAdjacent &&
                            connectedLevel.loaded &&
                            connectedLevel.adjacent
                            )
                        {
                            info.loaded = true;
                            hasAdjacentConnectedLoaded = true;

                            info.level.gameObject.SetActive(true);

                            if (CL_UIManager.debug)
                            {
                                CL_DebugView.draw.WireBox(info.level.GetBounds(), Color.magenta);
                            }
                            break;
                        }
                    }

                    if (!hasAdjacentConnectedLoaded)
                    {
                        info.level.gameObject.SetActive(false);

                        if (CL_UIManager.debug)
                        {
                            CL_DebugView.draw.WireBox(info.level.GetBounds(), Color.red);
                        }

                        info.loaded = false;
                    }
                }
                else
                {
                    // Neighbours of the current level, and every level when the current one has no
                    // links, are marked loaded and adjacent without their active state being
                    // changed here.
                    info.loaded = true;
                    info.adjacent = true;

                    if (CL_UIManager.debug)
                    {
                        CL_DebugView.draw.WireBox(info.level.GetBounds(), Color.yellow);
                    }
                }
            }

            // Fires once per change from unloaded to loaded, in either case above.
            if(!wasLoaded && info.loaded)
            {
                info.level.OnLevelActivate();
            }

            return true;
        }

        if (currentLevel != closestLevel)
        {
            if (currentLevel != null && currentLevel.level != null)
            {
                currentLevel.level.OnExit();
            }
            if (closestLevel != null && closestLevel.level != null)
            {
                Debug.Log(currentLevel.level.name + " :: " + this.currentBranch.currentLevel.level.name);
                Debug.Log(currentLevel.level.name + " :: " + this.currentBranch.id);
                Debug.Log(currentLevel.branch.id + " :: " + closestLevel.level.name);
                // Branch Change
                if (currentLevel.branch != null && currentLevel.branch != closestLevel.branch)
                {
                    ChangeBranch(closestLevel.branch);
                }
                
                currentLevel = closestLevel;

                currentLevel.level.CycleColliders();

                // Read before OnEnter so CheckLevelLoad can recognise a first visit for the intro
                // header.
                if (!currentLevel.level.HasEntered())
                {
                    firstTimeEnteringCurrentLevel = true;
                }

                currentLevel.level.OnEnter();
            }
            CL_GameManager.SetSafe(false);
        }

        // The parent level is checked with lastLevelCheck false, so it never starts generation.
        if (currentBranch.parentLevel != null)
        {
            CheckLevelLoad(currentBranch.parentLevel, currentLevel, currentBranch.levelTracker[0], currentBranch, false);
        }

        // Only the last tracked level can trigger a new pass, and only while it is the current
        // level.
        for(int i = 0; i < currentBranch.levelTracker.Count; i++)
        {
            LevelInfo info = currentBranch.levelTracker[i];
            LevelInfo nextLevel = null;
            if (currentBranch.levelTracker.Count > i+1)
            {
                nextLevel = currentBranch.levelTracker[i+1];
            }

            if (!CheckLevelLoad(info, currentLevel, nextLevel, currentBranch, i == currentBranch.levelTracker.Count - 1))
            {
                return;
            }
        }
    }

    /// <summary>
    /// Draws a level from levelOrdering and removes it so it is not drawn again until
    /// RefillLevelList. For i of 0 an intro segment replaces the draw, but the draw still uses up a
    /// random value, and the Remove only has effect if that segment is also in levelOrdering.
    /// </summary>
    M_Level GetRandomLevel(int i=0)
    {
        var level = levelOrdering[Random.Range(0, levelOrdering.Count)];
        if (i == 0)
        {
            level = introSegments[Random.Range(0, introSegments.Count)];
        }

        levelOrdering.Remove(level);

        return level;
    }

    /// <summary>
    /// Replaces levelOrdering with a new copy of levels, so removals in GetRandomLevel never touch
    /// levels itself.
    /// </summary>
    void RefillLevelList()
    {
        levelOrdering = new List<M_Level>();
        foreach (var l in levels)
        {
            levelOrdering.Add(l);
        }
    }
    
    /// <summary>
    /// Breadth-first search outward from the current level, or the first tracked level, returning
    /// the first level whose bounds contain position, so levels fewer links away win where bounds
    /// overlap. Neighbours are only expanded from levels of the current branch, so a parent level
    /// in another branch is tested but not searched past. With no hit, the tracked level with the
    /// smallest squared distance to its bounds wins, the earlier on ties. Returns null with no
    /// instance or no tracked level.
    /// </summary>
    public static LevelInfo GetClosestLevelToPosition(Vector3 position)
    {
        if(instance == null || instance.GetCurrentBranch().levelTracker == null || instance.GetCurrentBranch().levelTracker.Count == 0)
        {
            return null;
        }

        LevelInfo current = instance.GetCurrentBranch().levelTracker[0];

        if (instance.GetCurrentBranch().currentLevel != null && instance.GetCurrentBranch().levelTracker.Contains(instance.GetCurrentBranch().currentLevel))
        {
            current = instance.GetCurrentBranch().currentLevel;
        }

        Queue<LevelInfo> queue = new Queue<LevelInfo>();
        HashSet<LevelInfo> visited = new HashSet<LevelInfo>();

        queue.Enqueue(current);
        visited.Add(current);

        while (queue.Count > 0)
        {
            var level = queue.Dequeue();

            var bounds = level.level.GetBounds();

            if (bounds.Contains(position))
            {
                return level;
            }

            foreach (var connectedLevel in level.connectedLevels)
            {
                if (connectedLevel != null && !visited.Contains(connectedLevel) && level.branch == instance.GetCurrentBranch())
                {
                    visited.Add(connectedLevel);
                    queue.Enqueue(connectedLevel);
                }
            }
        }
         
        // Fallback.
        float closestDistance = float.PositiveInfinity;
        LevelInfo closestLevel = null;

        foreach (var level in instance.GetCurrentBranch().levelTracker)
        {
            var bounds = level.level.GetBounds();

            float currentDistance = bounds.SqrDistance(position);

            if (currentDistance < closestDistance)
            {
                closestDistance = currentDistance;
                closestLevel = level;
            }
        }

        return closestLevel;
    }

    /// <summary>
    /// Returns the stored current level without testing any bounds; null only when no loader
    /// exists.
    /// </summary>
    public static LevelInfo GetCurrentLevelFromBounds()
    {
        if(instance != null)
        {
            return instance.GetCurrentBranch().currentLevel;
        }

        return null;
    }

    /// <summary>
    /// Console command: teleports to the first tracked level in the current branch whose lowercased
    /// name, with (clone) removed, contains args[0] lowercased, using its spawn point or 5 units
    /// above its entrance; a death floor above the player is moved to 20 units below.
    /// </summary>
    public void TeleportPlayerToTargetLevel(string[] args)
    {
        foreach(LevelInfo level in GetCurrentBranch().levelTracker)
        {
            if (level.level.name.ToLower().Replace("(clone)", "").Contains(args[0].ToLower()))
            {
                if(level.level.spawnPosition != null)
                {
                    ENT_Player.playerObject.Teleport(level.level.spawnPosition.position);
                }
                else
                {
                    ENT_Player.playerObject.Teleport(level.level.GetLevelEntrance().position + (Vector3.up * 5));
                }

                // Update death floor
                if(DEN_DeathFloor.instance != null && DEN_DeathFloor.instance.transform.position.y > ENT_Player.playerObject.transform.position.y)
                {
                    DEN_DeathFloor.instance.Teleport(ENT_Player.playerObject.transform.position + (Vector3.down * 20));
                }

                return;
            }
        }
    }

    /// <summary>
    /// Lists every tracked level in the current branch, active or not.
    /// </summary>
    public void ListLoadedLevels(string[] args)
    {
        foreach (LevelInfo level in GetCurrentBranch().levelTracker)
        {
            CommandConsole.Log(level.level.name.ToLower().Replace("(clone)", "") + " : " + level.level.transform.position.ToString());
        }
    }

    public void GetSeed(string[] args)
    {
        CommandConsole.Log(seed.ToString());
    }

    /// <summary>
    /// presetSeed is static, so it survives RestartScene and is applied by the next Initialize;
    /// int.Parse throws on text that is not a whole number, and 0 means no preset, so it leads to a
    /// random seed.
    /// </summary>
    public static void ReloadWithSeed(string[] args)
    {
        presetSeed = int.Parse(args[0]);
        CL_GameManager.gMan.RestartScene();
    }

    /// <summary>
    /// Same as ReloadWithSeed without a restart; the seed takes effect on the next Initialize.
    /// </summary>
    public static void SetPresetSeed(string s)
    {
        presetSeed = int.Parse(s);
    }

    /// <summary>
    /// Null until Initialize has run and a current level exists.
    /// </summary>
    public static Transform GetCurrentLevelParentRoot()
    {
        if (initialized && instance != null && instance.GetCurrentBranch().currentLevel != null)
        {
            return instance.GetCurrentBranch().currentLevel.level.GetParentRoot();
        }

        return null;
    }

    /// <summary>
    /// Seed for the next pass; each pass adds its seedOffset, and IncrementSeed adds to it
    /// directly.
    /// </summary>
    public int seed;
    public int startingSeed;
    /// <summary>
    /// 0 means no preset.
    /// </summary>
    static int presetSeed;
    /// <summary>
    /// True when the running seed came from presetSeed.
    /// </summary>
    public static bool customSeed;

    /// <summary>
    /// Goes through the static instance, so it needs a live loader; only passes started afterwards
    /// see the change.
    /// </summary>
    internal static void IncrementSeed(int v)
    {
        instance.seed += v;
    }

    /// <summary>
    /// Looks only in the current branch; an untracked level leaves the current level unchanged.
    /// </summary>
    internal void SetCurrentLevel(M_Level level)
    {
        foreach(var linfo in GetCurrentBranch().levelTracker)
        {
            if(linfo.level == level)
            {
                GetCurrentBranch().currentLevel = linfo;
                break;
            }
        }
    }

    /// <summary>
    /// Current branch only; null when not found.
    /// </summary>
    LevelInfo GetLevelInfoFromLevel(M_Level level)
    {
        foreach(var linfo in GetCurrentBranch().levelTracker)
        {
            if(linfo.level == level)
            {
                return linfo;
            }
        }
        return null;
    }

    public void ClearCurrentGenerator()
    {
        currentGenerator = null;
    }

    public BranchInfo GetCurrentBranch()
    {
        return currentBranch;
    }

    public LevelInfo GetCurrentLevel()
    {
        return currentBranch.currentLevel;
    }

    /// <summary>
    /// Clears stopLevel on the current level only, so LoadUnload can start the next pass when that
    /// level is the last tracked one.
    /// </summary>
    public void ResumeGeneration()
    {
        currentBranch.currentLevel.stopLevel = false;
    }

    /// <summary>
    /// Shifts every level of every branch vertically by amount and has each recompute its bounds,
    /// keeping the tree aligned; lowBounds and highBounds on LevelInfo stay as they were.
    /// </summary>
    internal void SetOffset(float amount)
    {
        foreach(var branch in branches)
        {
            foreach(var linfo in branch.levelTracker)
            {
                linfo.level.transform.position += Vector3.up * amount;
                linfo.level.ResetBounds();
            }
        }
    }

    /// <summary>
    /// Generator of the latest pass, reused by passes that name none.
    /// </summary>
    WorldGenerator currentGenerator;

    /// <summary>
    /// Set at the end of Initialize and cleared in OnDestroy of the registered instance.
    /// </summary>
    public static bool initialized;
    /// <summary>
    /// Cleared at the start of each generation pass and set when a pass finishes.
    /// </summary>
    public static bool isLoaded;
}
