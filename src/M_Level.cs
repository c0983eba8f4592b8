/*
 * Defines a level component that holds one level's layout settings, load states, flip variants and
 * race timer, and a nested snapshot type that saves and restores a level's runtime state.
 * Initialize stores the seed, caches bounds and mesh colliders, then seeds every Seedable child;
 * LoadDataIntoLevel later reapplies a saved seed the same way, so seeded content is rebuilt
 * identically. Loaded state names are queued and only played one frame after OnLevelActivate,
 * through a coroutine run on the WorldLoader instance. The timer is driven by TimeTrackerStart,
 * refreshed each frame by Update while running, and settled by TimeTrackerEnd, which records the
 * time in StatManager.
 */
using System.Collections;
using System.Collections.Generic;
using DarkMachine;
using Drawing;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// OnFlip has an empty default body, so implementers override it only when they react to flipping;
/// SetFlipped calls it on every active child component that implements this interface.
/// </summary>
public interface Flippable
{
    public void OnFlip(bool flipped)
    {

    }
}

public class M_Level : MonoBehaviourGizmos
{
    public string levelName;
    public Transform levelExit;
    public Transform levelEntrance;

    [Space]
    public Transform spawnPosition;

    [Space]
    public bool showIntroText = true;
    [TextArea]
    public string introText = "";
    public string saveName = "";
    public bool canFlip = true;

    /// <summary>
    /// Objects here are shown when the level is not flipped and hidden when it is; FindFlips
    /// rebuilds this list and the negative one.
    /// </summary>
    public List<Transform> positiveFlipList = new List<Transform>();
    public List<Transform> negativeFlipList = new List<Transform>();

    [Space]
    public bool lastLevel;
    /// <summary>
    /// Together with lastLevel this makes DoesPauseGeneration true; ContinueGeneration clears both.
    /// </summary>
    internal bool pauseGeneration;

    public float massSpeedMult = 1f;

    [Space]
    public UnityEvent enterEvent;
    /// <summary>
    /// Set by the first OnEnter call and never reset, so the enter event fires once per level
    /// instance.
    /// </summary>
    private bool hasEntered;

    /// <summary>
    /// When true, CalculateBounds uses boundsObject or levelBounds instead of the union of child
    /// colliders.
    /// </summary>
    public bool customBounds;
    public Collider boundsObject;
    /// <summary>
    /// The center is an offset from transform.position; rotation and scale are not applied to it.
    /// </summary>
    public Bounds levelBounds;
    /// <summary>
    /// Cache returned by GetBounds; refreshed only by Awake, Initialize and ResetBounds, so moving
    /// the level or its colliders needs ResetBounds.
    /// </summary>
    private Bounds currentBounds;
    /// <summary>
    /// Filled by Initialize; until then CycleColliders returns without doing anything.
    /// </summary>
    private MeshCollider[] meshColliders;

    public List<SessionEventList> sessionEventLists;
    public bool setCustomRegionInfo;
    public M_Region region;
    public M_Subregion subRegion;

    private void Awake()
    {
        // Gives GetBounds and the gizmo a value before Initialize runs.
        currentBounds = CalculateBounds();
    }

    public bool showInLevelList = true;
    public bool allowEvents = true;

    private bool flipped;
    /// <summary>
    /// A named state: stateEvent is what playing it does, state marks it for GetSave, and
    /// resetPlayerPosition only takes effect through PlayLoadState.
    /// </summary>
    [System.Serializable]
    public class LoadState
    {
        public string name;
        public bool state;
        public UnityEvent stateEvent;
        public bool resetPlayerPosition;
    }
    public List<LoadState> loadStates;
    public SpawnTable.SpawnSettings spawnSettings;
    public List<TipList> tips;

    public Transform parentRoot;

    public bool loadAdjacent;
    public float devTime;
    /// <summary>
    /// Base seed; UpdateSeedables hands each Seedable this value plus its index.
    /// </summary>
    private int levelSeed;

    /// <summary>
    /// Queue of state names filled by AddEnableLoadState and drained by ResetOnEnable; created
    /// lazily, so it can be null.
    /// </summary>
    private List<string> onEnableRunStates;
    private float levelStartTime;
    private bool timerRunning;

    [System.Serializable]
    public class SaveData
    {
        public string levelName;
        public List<string> activeStates;
        public string regionName;
        public string subregionName;
        public bool playerRespawnLevel;
        /// <summary>
        /// Level-local when playerRespawnLevel is true, otherwise a world position that
        /// LoadDataIntoLevel ignores.
        /// </summary>
        public Vector3 playerRespawnPositionRelativeToLevel;
        public int seed;
        public List<GameEntity.BaseEntitySaveData> baseEntitySaves;
        public List<SaveableInfo> saveInfos;

        /// <summary>
        /// Steps run in order: player position, seed and Seedables, queued states, entities, then
        /// SaveableObject data. activeStates must be non-null, and baseEntitySaves too when
        /// loadEntities is true, because foreach throws on null; moving the player also needs
        /// ENT_Player.playerObject.
        /// </summary>
        public static void LoadDataIntoLevel(SaveData data, M_Level targetLevel, bool setPlayerPosition = false, bool loadEntities = false)
        {
            Debug.Log("Loading Level: " + data.playerRespawnLevel);
            Debug.Log("Loading Level: " + data.playerRespawnPositionRelativeToLevel);
            if (data.playerRespawnLevel && setPlayerPosition)
            {
                
                // TransformPoint turns the saved level-local point back into world space, so the
                // player lands at the same spot relative to the level even if it was placed
                // elsewhere; with the level at (0,100,0), unrotated and unscaled, a saved (2,3,0)
                // becomes (2,103,0).
                ENT_Player.playerObject.transform.position = targetLevel.transform.TransformPoint(data.playerRespawnPositionRelativeToLevel);
                Debug.Log("Respawn Position: " + targetLevel.transform.TransformPoint(data.playerRespawnPositionRelativeToLevel));
                Debug.Log("Local Respawn Position: " + data.playerRespawnPositionRelativeToLevel);
                Debug.Log("Respawn Level: " + data.playerRespawnPositionRelativeToLevel);



            }

            // The seed must be set before UpdateSeedables so each Seedable gets the same value it
            // had when saved.
            targetLevel.levelSeed = data.seed;
            targetLevel.UpdateSeedables();

            // States are marked active for saving and queued at this point. They play a frame
            // after OnLevelActivate, through ResetOnEnable. "onLoad" and "onDiskReload" stay
            // unmarked, as every save adds them again.
            foreach(var state in data.activeStates)
            {
                // Every name is queued, including ones with no matching LoadState; PlayLoadState
                // simply finds nothing for those.
                targetLevel.AddEnableLoadState(state);
                foreach (var item in targetLevel.loadStates)
                {
                    // All entries with this name are marked, not just the first.
                    if (item.name == state && state != "onLoad" && state != "onDiskReload") item.state = true;
                }
            }

            if (loadEntities)
            {
                // Saveable entities from the level's own hierarchy are switched off first, so the
                // reinstantiated saved copies do not sit beside them; they are disabled, not
                // destroyed.
                ClearGameEntitiesFromLevel(targetLevel);



                foreach (var entitySaveData in data.baseEntitySaves)
                {
                    // An entityID with no asset gives a null prefab, and that entity is skipped
                    // without notice.
                    GameObject prefab = CL_AssetManager.GetAssetGameObject(entitySaveData.entityID);

                    if (prefab != null)
                    {
                        // The saved position is level-local, and the new object is parented to the
                        // level.
                        GameObject obj = GameObject.Instantiate(prefab, targetLevel.transform.TransformPoint(entitySaveData.position), entitySaveData.rotation, targetLevel.transform);
                        // The saved rotation is applied again as a local rotation, relative to the
                        // level.
                        obj.transform.localRotation = entitySaveData.rotation;

                        GameEntity entity = obj.GetComponent<GameEntity>();
                        if (entity != null)
                        {
                            entity.LoadEntitySaveData(entitySaveData);

                        }
                    }

                }
            }

            // Inactive ones are included: a level loads while inactive.
            var saveableObjects = targetLevel.GetComponentsInChildren<SaveableObject>(true);


            // Without this check a save with no saveInfos would throw in the inner loop.
            if(data.saveInfos != null)
            foreach (var saveable in saveableObjects)
            {
                // Called with null flags here, while GetSave forwards its caller's flags.
                if (saveable.CanSave(null))
                {
                    foreach (var saveInfo in data.saveInfos)
                    {
                        // An empty ID never matches; the first info with an equal ID is applied,
                        // and the break stops later duplicates from overriding it.
                        if (saveable.GetSaveID() != "" && saveable.GetSaveID() == saveInfo.id)
                        {
                            saveable.SetSaveInfo(saveInfo);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds a snapshot of the level; flags is passed through to each SaveableObject.CanSave
        /// to decide which ones are written.
        /// </summary>
        public static SaveData GetSave(M_Level targetLevel, string[] flags = null)
        {
            SaveData save = new SaveData();
            save.levelName = targetLevel.levelName;
            save.activeStates = new List<string>();
            save.seed = targetLevel.levelSeed;
            foreach (var item in targetLevel.loadStates)
            {
                // Only states marked true are saved; SetLoadState and LoadDataIntoLevel set that
                // mark, PlayLoadState does not.
                if (item.state)
                    save.activeStates.Add(item.name);
            }

            //Save and transfer info from region and subregion

            if (targetLevel.region != null)
            {
                // The subregion name is recorded only when a region is also set.
                if (targetLevel.region != null)
                    save.regionName = targetLevel.region.name;
                if (targetLevel.subRegion != null)
                    save.subregionName = targetLevel.subRegion.name;
            }

            if (ENT_Player.playerObject != null)
            {

                // The player counts as being in this level only when the world loader is
                // initialized and reports this level for the player's current bounds.
                if (WorldLoader.initialized && WorldLoader.GetCurrentLevelFromBounds().level == targetLevel)
                {
                    Debug.Log("Player is located in this level: " + targetLevel);

                    save.playerRespawnLevel = true;
                    // Stored level-local so LoadDataIntoLevel can restore it with TransformPoint
                    // even if the level is placed elsewhere.
                    save.playerRespawnPositionRelativeToLevel = targetLevel.transform.InverseTransformPoint(ENT_Player.playerObject.transform.position);

                }
                else
                {
                    // playerRespawnLevel stays false here, so loading never uses this world
                    // position.
                    save.playerRespawnPositionRelativeToLevel = ENT_Player.playerObject.transform.position;
                }
            }


            save.baseEntitySaves = new List<GameEntity.BaseEntitySaveData>();
            // Without the true argument only active entities are collected, unlike the
            // SaveableObject search below.
            foreach (GameEntity item in targetLevel.GetComponentsInChildren<GameEntity>())
            {
                if (item.canSave)
                    save.baseEntitySaves.Add(item.GetEntitySaveData());
            }

            save.saveInfos = new List<SaveableInfo>();

            // Inactive ones too: a spawner that has fired switches itself off and saves that.
            var saveableObjects = targetLevel.GetComponentsInChildren<SaveableObject>(true);

            foreach (SaveableObject saveable in saveableObjects)
            {
                if (saveable.CanSave(flags))
                {
                    save.saveInfos.Add(saveable.GetSaveInfo());
                }
            }

            return save;
        }

        /// <summary>
        /// Switches off every saveable GameEntity under the level, active or not, and leaves the
        /// others untouched.
        /// </summary>
        public static void ClearGameEntitiesFromLevel(M_Level targetLevel)
        {
            // Inactive ones are included: a level loads while inactive.
            var children = targetLevel.GetComponentsInChildren<GameEntity>(true);

            for (int i = children.Length - 1; i >= 0; i--)
            {
                if (children[i].canSave)
                {
                    children[i].gameObject.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Runs Initialize on each locator gathered by AddLocators; if AddLocators was never called,
    /// nothing happens.
    /// </summary>
    public void OnSpawn()
    {
        if (locators != null && locators.Count > 0)
        {
            foreach (UT_Locator locator in locators)
            {
                locator.Initialize();
            }
        }
    }

    /// <summary>
    /// The coroutine runs on the WorldLoader instance, so it does not depend on this level's
    /// GameObject being active when it starts.
    /// </summary>
    public void OnLevelActivate()
    {
        WorldLoader.instance.StartCoroutine(ResetOnEnable());
    }

    IEnumerator ResetOnEnable()
    {
        // Waits one frame before playing the queued states.
        yield return null;

        if (onEnableRunStates != null)
        {
            foreach (string item in onEnableRunStates)
            {
                PlayLoadState(item);
            }

            // Clearing stops the same states from replaying on the next activation.
            onEnableRunStates.Clear();
        }

    }

    /// <summary>
    /// The first call invokes enterEvent, notifies CL_EventManager and, when a subregion is set,
    /// saves a visited flag for it; later calls return at once.
    /// </summary>
    public void OnEnter()
    {
        if (hasEntered) return;


        hasEntered = true;

        enterEvent.Invoke();

        CL_EventManager.EnterLevel(this);

        if (subRegion != null)
        {
            StatManager.saveData.SaveFlag("hasvisited-" + subRegion.subregionName, true);
        }
    }

    /// <summary>
    /// Only stops the timer; no time is recorded, unlike TimeTrackerEnd.
    /// </summary>
    public void OnExit()
    {
        RemoveTimeTracker();
    }

    private void OnValidate()
    {

    }

    [SerializeField] List<UT_Locator> locators;

    /// <summary>
    /// Replaces the list with the active child locators only, since GetComponentsInChildren is
    /// called without including inactive objects.
    /// </summary>
    public void AddLocators()
    {
        locators = new List<UT_Locator>();
        locators.AddRange(GetComponentsInChildren<UT_Locator>());
    }

    /// <summary>
    /// Switches between the two flip variants, adjusts mirrored box colliders and notifies
    /// Flippable children.
    /// </summary>
    public void SetFlipped(bool b)
    {
        flipped = b;

        foreach (Transform item in positiveFlipList)
        {
            if (item == null) continue;

            item.gameObject.SetActive(!flipped);
        }

        foreach (Transform item in negativeFlipList)
        {
            if (item == null) continue;

            item.gameObject.SetActive(flipped);
        }

        foreach (var item in GetComponentsInChildren<BoxCollider>())
        {

            // Each call multiplies size.x by -1 for any box collider whose world scale has a
            // negative axis, whatever b is, so two calls return it to its first value.
            if (item.transform.lossyScale.x < 0 || item.transform.lossyScale.y < 0 || item.transform.lossyScale.z < 0)
                item.size = Vector3.Scale(item.size, new Vector3(-1, 1, 1));


        }

        // Only active components are found, including ones on this GameObject itself.
        var flippables = GetComponentsInChildren<Flippable>();

        foreach (Flippable item in flippables)
        {
            item.OnFlip(flipped);
        }


    }

    /// <summary>
    /// A child whose name contains "flip" and a ':' is sorted by what follows the ':', positive or
    /// negative, as in "flip:positive". Any other name or suffix is ignored.
    /// </summary>
    private void FindFlips()
    {
        // Matching is case-sensitive, and the suffix is the text between the first and second ':',
        // so "flip:positive:a" still counts as positive.
        positiveFlipList = new List<Transform>();
        negativeFlipList = new List<Transform>();

        // Includes inactive children, so disabled variants are still found.
        List<Transform> children = TraverseHierarchy(transform);

        foreach (var child in children)
        {
            if (child.name.Contains("flip") && child.name.Contains(":"))
            {
                string[] split = child.name.Split(":");

                if (split[1] == "positive")
                {
                    positiveFlipList.Add(child);
                }
                else if (split[1] == "negative")
                {
                    negativeFlipList.Add(child);
                }
            }
        }

        // Leaves the positive objects shown and the negative ones hidden.
        SetFlipped(false);

    }

    /// <summary>
    /// Depth-first, parent before its children; the root itself is left out.
    /// </summary>
    List<Transform> TraverseHierarchy(Transform root)
    {
        List<Transform> allTransforms = new List<Transform>();
        foreach (Transform child in root)
        {

            allTransforms.Add(child);
            allTransforms.AddRange(TraverseHierarchy(child));
        }

        return allTransforms;
    }



    public bool HasEntered()
    {
        return hasEntered;
    }




    /// <summary>
    /// Custom bounds come from boundsObject's collider when one is set, or else from levelBounds
    /// offset by the level position. Otherwise the result is the union of the active, enabled child
    /// colliders, and a level with no colliders gives a zero-size box at its position; with
    /// levelBounds center (0,5,0), size 10 and the level at (100,0,0), the custom box is centered
    /// at (100,5,0).
    /// </summary>
    public Bounds CalculateBounds()
    {
        if (customBounds)
        {
            if (boundsObject != null)
            {
                var parent = boundsObject.transform.parent;
                // The bounds object is switched on and unparented only while its bounds are read;
                // it is then reparented and switched off, even if it was active before.
                boundsObject.gameObject.SetActive(true);
                boundsObject.transform.parent = null;

                Bounds bounds = new Bounds(levelBounds.center + transform.position, levelBounds.size);

                bounds = boundsObject.bounds;
                bounds.Encapsulate(boundsObject.bounds);

                boundsObject.transform.parent = parent;
                boundsObject.gameObject.SetActive(false);
                return bounds;
            }

            return new Bounds(levelBounds.center + transform.position, levelBounds.size);
        }

        Collider[] colliders = GetComponentsInChildren<Collider>();

        if (colliders.Length == 0)
        {
            return new Bounds(transform.position, Vector3.zero);
        }
        
        // The union starts from the first collider's bounds, and the loop then grows it with each
        // active, enabled collider.
        Bounds totalBounds = colliders[0].bounds;


        for (int i = 0; i < colliders.Length; i++)
        {
            Collider col = colliders[i];

            if (col.gameObject.activeSelf && col.enabled)
                totalBounds.Encapsulate(col.bounds);
        }

        return totalBounds;
    }

    public override void DrawGizmos()
    {
        if (GizmoContext.InSelection(this))
        {
            // Draws the cached bounds, so the box does not follow later changes until ResetBounds.
            Draw.WireBox(GetBounds(), Color.green);
        }

        if (spawnPosition)
        {
            // A red capsule whose end centers sit 0.75 above and below the spawn point, with
            // radius 0.5.
            Draw.WireCapsule(spawnPosition.position - Vector3.up * 0.75f, spawnPosition.position + Vector3.up * 0.75f, 0.5f, Color.red);
        }
    }

    public Bounds GetBounds()
    {
        Bounds b = currentBounds;


        return b;
    }

    public void ResetBounds()
    {
        currentBounds = CalculateBounds();
    }

    /// <summary>
    /// While the timer runs, shows the elapsed game time each frame; a bestTime of -1 means no best
    /// time yet, otherwise the time is yellow while under the best and red once it reaches or
    /// passes it.
    /// </summary>
    void Update()
    {
        if (timerRunning)
        {
            LevelStat stat = StatManager.instance.GetLevelStat(levelName);

            

            float elapsed = CL_GameManager.gMan.GetGameTime() - levelStartTime;

            if (stat.bestTime == -1)
            {
                UI_ObjectiveViewer.CreateOrUpdateObjective("timer", "<color=yellow>" + "Level Timer:" + "</color>", "<color=yellow>" + DarkMachineFunctions.SecondsToTimeString(elapsed, "mm\\:ss\\:ff") + "</color>");
            }
            else
            {
                if(elapsed < stat.bestTime)
                {
                    UI_ObjectiveViewer.CreateOrUpdateObjective("timer", "<color=yellow>" + "Level Timer:" + "</color>", 
                    "<color=yellow>" + DarkMachineFunctions.SecondsToTimeString(elapsed, "mm\\:ss\\:ff") + "</color>" + 
                    " / " + 
                    DarkMachineFunctions.SecondsToTimeString(stat.bestTime, "mm\\:ss\\:ff"));
                }
                else
                {
                    UI_ObjectiveViewer.CreateOrUpdateObjective("timer", "<color=yellow>" + "Level Timer:" + "</color>", 
                    "<color=red>" + DarkMachineFunctions.SecondsToTimeString(elapsed, "mm\\:ss\\:ff") + "</color>" + 
                    " / " + 
                    DarkMachineFunctions.SecondsToTimeString(stat.bestTime, "mm\\:ss\\:ff"));
                }
            }
        }
    }

    /// <summary>
    /// Stores the seed before UpdateSeedables uses it, recomputes the cached bounds and caches mesh
    /// colliders for CycleColliders.
    /// </summary>
    public void Initialize(int seed)
    {
        levelSeed = seed;


        currentBounds = CalculateBounds();
        meshColliders = GetComponentsInChildren<MeshCollider>();

        UpdateSeedables();

        Debug.Log("Initialized " + name + " :: " + currentBounds.size);
    }

    void UpdateSeedables()
    {
        // Inactive Seedables are included, so disabled content is seeded the same way.
        Seedable[] seedable = transform.GetComponentsInChildren<Seedable>(true);

        int increment = 0;
        foreach (var seed in seedable)
        {
            // Seeds follow hierarchy order: with a level seed of 42 and three Seedables they get
            // 42, 43 and 44, so reordering children changes which one gets which value.
            seed.SetSeed(levelSeed + increment);
            increment++;
        }
    }



    /// <summary>
    /// Toggles each enabled mesh collider off and on now, then once more a frame later when the
    /// object is active.
    /// </summary>
    public void CycleColliders()
    {
        if(gameObject == null)
        {
            return;
        }

        if (meshColliders == null || meshColliders.Length == 0)
        {
            return;
        }


        foreach (MeshCollider item in meshColliders)
        {


            if (item != null && item.enabled)
            {
                item.enabled = false;
                item.enabled = true;
            }
        }
        // StartCoroutine needs an active GameObject, so the next-frame pass is skipped when the
        // level is inactive.
        if (gameObject != null && gameObject.activeSelf)
        {
            StartCoroutine(CycleColliderAfterFrame());
        }

    }

    IEnumerator CycleColliderAfterFrame()
    {
        yield return null;

        if (gameObject == null)
        {
            yield break;
        }

        foreach (MeshCollider item in meshColliders)
        {


            if (item != null && item.enabled)
            {
                item.enabled = false;
                item.enabled = true;
            }
        }
    }

    public float GetHeight()
    {
        // Falls back to the level's own transform for a missing entrance or exit, so with both
        // missing the height is 0.
        return GetLevelExit().position.y - GetLevelEntrance().position.y;
    }

    public float GetLength()
    {
        return Vector3.Distance(GetLevelExit().position, GetLevelEntrance().position);
    }

    /// <summary>
    /// Invokes every LoadState with this name and marks it for saving, without teleporting the
    /// player; PlayLoadState does the opposite on both counts.
    /// </summary>
    public void SetLoadState(string s)
    {
        foreach (var item in loadStates)
        {
            if (s == item.name)
            {
                Debug.Log("Loading State into " + name);
                item.stateEvent.Invoke();
                item.state = true;

            }
        }
    }

    /// <summary>
    /// Plays only the first LoadState with this name and does not mark it for saving.
    /// </summary>
    public void PlayLoadState(string s)
    {
        foreach (var item in loadStates)
        {
            if (s == item.name)
            {
                Debug.Log("Loading State into " + name);
                item.stateEvent.Invoke();

                if(item.resetPlayerPosition)
                {
                    // Needs both spawnPosition and the player object to be set.
                    ENT_Player.playerObject.Teleport(spawnPosition.position, spawnPosition.rotation);
                }
                return;
            }
        }
    }

    public void AddEnableLoadState(string s)
    {
        if (onEnableRunStates == null) onEnableRunStates = new List<string>();

        onEnableRunStates.Add(s);
    }

    public float GetSpawnChance() {
        return spawnSettings.GetEffectiveSpawnChance();
    }

    /// <summary>
    /// A spawn chance of exactly 0 is the only value that blocks spawning.
    /// </summary>
    public bool CanSpawn()
    {
        if(spawnSettings.GetEffectiveSpawnChance() == 0) return false;

        return true;
    }

    public Transform GetParentRoot()
    {
        if (parentRoot == null)
        {
            return transform;
        }

        return parentRoot;
    }

    /// <summary>
    /// Unlike GetParentRoot, this does nothing when no parentRoot is set, rather than acting on the
    /// level itself.
    /// </summary>
    public void ClearGameobjectsInParentRoot()
    {
        if (parentRoot == null)
        {
            return;
        }

        var children = parentRoot.childCount - 1;

        // Children are destroyed from the last index down to 0.
        for (int i = children; i >= 0; --i)
        {
            GameObject.Destroy(parentRoot.GetChild(i).gameObject);
        }
    }

    public Transform GetLevelEntrance()
    {
        if (levelEntrance)
        {
            return levelEntrance;
        }

        return transform;
    }
    public Transform GetLevelExit()
    {
        if (levelExit)
        {
            return levelExit;
        }

        return transform;
    }
    public void SetMassSpeedMult(float f)
    {
        massSpeedMult = f;
    }

    public void SetAsCurrentLevel()
    {
        if (!WorldLoader.initialized || WorldLoader.instance == null) return;

        WorldLoader.instance.SetCurrentLevel(this);
    }

    public int GetLevelSeed()
    {
        return levelSeed;
    }

    public bool DoesPauseGeneration()
    {
        return lastLevel || pauseGeneration;
    }

    /// <summary>
    /// Clears both pause reasons before the loader resumes, so DoesPauseGeneration is false when
    /// generation restarts.
    /// </summary>
    public void ContinueGeneration()
    {
        lastLevel = false;
        pauseGeneration = false;

        WorldLoader.instance.ResumeGeneration();
    }




    /// <summary>
    /// Starts timing from the current game time and sets up the objective display; medal rows
    /// appear only when devTime is nonzero.
    /// </summary>
    public void TimeTrackerStart()
    {
        levelStartTime = CL_GameManager.gMan.GetGameTime();
        timerRunning = true;

        UI_ObjectiveViewer.SetTitle("RACE: " + levelName);
        
        UI_ObjectiveViewer.CreateOrUpdateObjective("timer", "Level Timer", "00:00", true);

        if (devTime != 0) {
            UI_ObjectiveViewer.CreateOrUpdateObjective("devtime", "<sprite=\"challenge_icons\" name=\"challenge_icons_plat\"> " + "Dev Time", DarkMachineFunctions.SecondsToTimeString(devTime, "mm\\:ss\\:ff"), true);

            // Thresholds are floored to whole seconds: a devTime of 33.3 gives a gold time of
            // floor(44.955) = 44 and a silver time of floor(66.6) = 66.
            float goldTime = Mathf.Floor(devTime * 1.35f);

            UI_ObjectiveViewer.CreateOrUpdateObjective("goldtime", "<sprite=\"challenge_icons\" name=\"challenge_icons_gold\"> " + "Gold Time", DarkMachineFunctions.SecondsToTimeString(goldTime, "mm\\:ss\\:ff"), true);

            float silverTime = Mathf.Floor(devTime * 2f);
            UI_ObjectiveViewer.CreateOrUpdateObjective("silvertime", "<sprite=\"challenge_icons\" name=\"challenge_icons_silver\"> " + "Silver Time", DarkMachineFunctions.SecondsToTimeString(silverTime, "mm\\:ss\\:ff"), true);
        }

        
    }

    /// <summary>
    /// Returns early unless the timer is running, so a second call records nothing; otherwise it
    /// adds the time to the level stat, updates the best time and medal rows, and saves the stat.
    /// </summary>
    public void TimeTrackerEnd()
    {
        if (!timerRunning) return;

        timerRunning = false;

        float elapsed = CL_GameManager.gMan.GetGameTime() - levelStartTime;

        LevelStat stat = StatManager.instance.GetLevelStat(levelName);
        stat.AddTime(elapsed);

        string timeString = DarkMachineFunctions.SecondsToTimeString(elapsed, "mm\\:ss\\:ff");

        string devAdd = "";
        if (devTime != 0)
        {
            if(elapsed <= devTime)
            {
                devAdd = "<color=grey>" + "Dev Time Beaten (" + DarkMachineFunctions.SecondsToTimeString(devTime, "mm\\:ss\\:ff") + ")";
            }
        }

        // A bestTime of -1 means no earlier best time, so any finish becomes the new best.
        if (stat.bestTime == -1)
        {
            UI_ObjectiveViewer.CreateOrUpdateObjective("timer", "<color=yellow>" + "New Best Time!" + "</color>", "<color=yellow>" + timeString + "</color>", true);

            stat.bestTime = elapsed;

            CL_UIManager.instance.tipHeader.ShowText("<color=yellow>" + "New Best Time: " + timeString + "\n" + devAdd);
            AudioManager.PlayUISound("ui_challenge_major_objective_earned");
        }
        else if (elapsed < stat.bestTime)
        {
            UI_ObjectiveViewer.CreateOrUpdateObjective("timer", "<color=yellow>" + "New Best Time!" + "</color>", "<color=yellow>" + timeString + "</color>", true);

            stat.bestTime = elapsed;
            CL_UIManager.instance.tipHeader.ShowText("<color=yellow>" + "New Best Time: " + timeString + "\n" + devAdd);
            AudioManager.PlayUISound("ui_challenge_major_objective_earned");
        }
        else
        {
            string bestTimeString = DarkMachineFunctions.SecondsToTimeString(stat.bestTime, "mm\\:ss\\:ff");
            UI_ObjectiveViewer.CreateOrUpdateObjective("timer", "<color=yellow>" + "Level Timer:" + "</color>", "<color=red>" + timeString + " | " + "Best: " + bestTimeString + "</color>", true);
            CL_UIManager.instance.tipHeader.ShowText("<color=red>" + "New Time: " + timeString + " | " + "Best: " + bestTimeString);

            AudioManager.PlayUISound("ui_challenge_failed");
        }


        if (devTime != 0)
        {

            // Medal checks use <=, so a finish exactly on a threshold counts as beaten; the
            // thresholds are recomputed the same way as in TimeTrackerStart.
            if (elapsed <= devTime)
            {
                UI_ObjectiveViewer.CreateOrUpdateObjective("devtime", "<sprite=\"challenge_icons\" name=\"challenge_icons_plat\"> " + "<color=green>" + "Dev Time Beaten", DarkMachineFunctions.SecondsToTimeString(devTime, "mm\\:ss\\:ff"), true);
            }

            float goldTime = Mathf.Floor(devTime * 1.35f);

            if (elapsed <= goldTime)
            {
                UI_ObjectiveViewer.CreateOrUpdateObjective("goldtime", "<sprite=\"challenge_icons\" name=\"challenge_icons_gold\"> " + "<color=green>" + "Gold Time Beaten", DarkMachineFunctions.SecondsToTimeString(goldTime, "mm\\:ss\\:ff"), true);
            }

            float silverTime = Mathf.Floor(devTime * 2f);
            if (elapsed <= silverTime)
            {
                UI_ObjectiveViewer.CreateOrUpdateObjective("silvertime", "<sprite=\"challenge_icons\" name=\"challenge_icons_silver\"> " + "<color=green>" + "Silver Time Beaten", DarkMachineFunctions.SecondsToTimeString(silverTime, "mm\\:ss\\:ff"), true);
            }
        }


        StatManager.instance.SaveLevelStat(stat);
    }

    /// <summary>
    /// Stops the timer without recording a time; objectives already shown stay on screen.
    /// </summary>
    public void RemoveTimeTracker()
    {
        timerRunning = false;
    }

    /// <summary>
    /// Objects registered through AddPlacedObject; created lazily, so it stays null until the first
    /// object is added.
    /// </summary>
    List<GameObject> placedObjects;

    internal void AddPlacedObject(GameObject o)
    {
        if (placedObjects == null) placedObjects = new List<GameObject>();

        placedObjects.Add(o);
    }

    public void DestroyPlacedObjects()
    {
        if (placedObjects == null || placedObjects.Count == 0) return;

        for (int i = placedObjects.Count - 1; i >= 0; i--)
        {
            // Objects already destroyed compare equal to null in Unity and are skipped.
            if (placedObjects[i] == null) continue;

            GameObject.Destroy(placedObjects[i]);
        }

        placedObjects.Clear();
    }

    System.Action spawnAction;
    /// <summary>
    /// Remembers which delegates were added, so an equal delegate (same method and target) joins
    /// spawnAction only once.
    /// </summary>
    HashSet<System.Action> spawnActionHash;

    public void AddSpawnAction(System.Action a)
    {
        if(spawnActionHash == null) spawnActionHash = new HashSet<System.Action>();

        if (!spawnActionHash.Contains(a))
        {
            spawnAction += a;
            spawnActionHash.Add(a);
        }

    }
}
