/*
 * Keeps checkpoint save states during play and whole-session saves on disk. The static saveStates
 * list holds SaveState records made by CreateSaveState and CreateOrUpdateSaveState; each record
 * snapshots the player, the current level and the goo through SaveState.Save. LoadSave runs
 * SaveState.LoadSave as a coroutine on the singleton instance, which restores the player,
 * regenerates the world and spends disk lives. SaveSession bundles the list, stats, flags and game
 * time into a SessionSave, and JsonUtility writes it as gzip text under
 * persistentDataPath/Sessions in a file named from the gamemode and a hard-mode suffix. When
 * loadSessionSaveOnLoad is set, Start loads that file on the next frame and then deletes it.
 */
using Febucci.UI.Core;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using System.IO.Compression;
using System;
using Febucci.UI;

/// <summary>
/// Scene singleton: Start assigns instance, and the static LoadSave runs its coroutines on it, so
/// static loading calls need a CL_SaveManager that has already started.
/// </summary>
public class CL_SaveManager : MonoBehaviour
{
    /// <summary>
    /// Set before the scene loads to make Start restore the session file; Start clears it again, so
    /// the restore happens once.
    /// </summary>
    public static bool loadSessionSaveOnLoad = false;
    public static CL_SaveManager instance;
    public static bool isSessionSave = false;
    /// <summary>
    /// Checkpoint records in creation order, newest at the end, which is why the lookups scan
    /// backwards. Start replaces the list with an empty one, so states from an earlier scene are
    /// dropped.
    /// </summary>
    public static List<SaveState> saveStates = new List<SaveState>();

    /// <summary>
    /// The SessionSave most recently loaded or built here; SaveLastSessionToFile edits and rewrites
    /// it.
    /// </summary>
    SessionSave lastSessionSave;

    // Start is called before the first frame update
    void Start()
    {
        instance = this;

        saveStates = new List<SaveState>();
        if (loadSessionSaveOnLoad)
        {
            loadSessionSaveOnLoad = false;
            isSessionSave = true;
            // LoadSessionNextFrame yields one frame before LoadSession and then deletes the file
            // it read.
            StartCoroutine(LoadSessionNextFrame());
        }
    }

    void Update()
    {
    }

    /// <summary>
    /// Scans from newest to oldest. With contains false the flag must match exactly; with contains
    /// true the given text only has to appear inside the state's flag, so "session" matches
    /// "session-boss". Returns null when nothing matches.
    /// </summary>
    public static SaveState GetMostRecentSaveStateWithFlag(string flag, bool contains = false)
    {
        foreach (SaveState s in saveStates)
        {
            Debug.Log(s.flag);
        }
        for (int i = saveStates.Count - 1; i >= 0; i--)
        {
            SaveState s = saveStates[i];
            Debug.Log(s.flag);
            if (contains)
            {
                if (s.flag.Contains(flag))
                {

                    Debug.Log("Found save state with session: " + flag + " : " + s.type);
                    return s;
                }
            }
            else
            {
                if (s.flag == flag)
                {

                    Debug.Log("Found save state with session: " + flag + " : " + s.type);
                    return s;
                }
            }
        }
        return null;
    }
    /// <summary>
    /// Returns the newest state of the given type, or null.
    /// </summary>
    public static SaveState GetMostRecentSaveStateByType(SaveState.SaveType type)
    {
        for (int i = saveStates.Count - 1; i >= 0; i--)
        {
            SaveState s = saveStates[i];
            if (s.type == type)
            {
                return s;
            }
        }
        return null;
    }
    /// <summary>
    /// Searches newest first and returns the first state whose id equals the given id, or null.
    /// </summary>
    public static SaveState GetSaveStateByID(string id, SaveState.SaveType type)
    {
        for (int i = saveStates.Count - 1; i >= 0; i--)
        {
            SaveState s = saveStates[i];
            if (s.id == id)
            {
                return s;
            }
        }
        return null;
    }
    /// <summary>
    /// The result is ordered newest first, the reverse of saveStates.
    /// </summary>
    public static List<SaveState> GetAllSaveStatesByType(SaveState.SaveType type)
    {
        List<SaveState> states = new List<SaveState>();
        for (int i = saveStates.Count - 1; i >= 0; i--)
        {
            if (saveStates[i].type == type)
            {
                states.Add(saveStates[i]);
            }
        }
        return states;
    }
    /// <summary>
    /// Disk lives are the summed amount of every disk state: two disk states with amounts 2 and 1
    /// give 3.
    /// </summary>
    public static int GetNumberOfDiskLives()
    {
        int amount = 0;
        for (int i = saveStates.Count - 1; i >= 0; i--)
        {
            if (saveStates[i].type == SaveState.SaveType.disk)
            {
                amount += saveStates[i].amount;
            }
        }
        return amount;
    }

    /// <summary>
    /// Appends a new state with amount 1 even if one with the same id exists. Save snapshots the
    /// player and the current level and passes a flag built from the enum name, such as
    /// "savetype:disk".
    /// </summary>
    public static void CreateSaveState(string id, string flag, SaveState.SaveType type)
    {

        SaveState s = new SaveState();
        s.id = id;
        s.flag = flag;
        s.type = type;
        s.amount = 1;

        s.gamemode = CL_GameManager.gamemode.name;

        List<string> saveFlags = new List<string>();
        saveFlags.Add("savetype:" + type.ToString());

        s.Save(saveFlags.ToArray());
        saveStates.Add(s);
    }
    /// <summary>
    /// Looks up an existing state by id only when saveToSaveStates is true. It then refreshes that
    /// state's snapshot and adjusts its amount, or builds a new state. With saveToSaveStates false
    /// the lookup is skipped and the new state is never added, which gives a detached snapshot.
    /// Amount is clamped at zero: adjust -2 on amount 1 gives 0, and a new state made with adjust
    /// -1 starts at 0.
    /// </summary>
    public static SaveState CreateOrUpdateSaveState(string id, string flag, SaveState.SaveType type, int amountAdjust = 1, bool saveToSaveStates = true)
    {
        SaveState s;
        if (saveToSaveStates)
        {
            s = GetSaveStateByID(id, type);
        }
        else
        {
            s = null;
        }
        Debug.Log("CREATING SAVE STATE: " + flag + " ID: " + id);
        List<string> saveFlags = new List<string>();
        saveFlags.Add("savetype:" + type.ToString());
        if (s == null)
        {
            s = new SaveState() { id = id, flag = flag, type = type, amount = Mathf.Max(amountAdjust, 0) };
            // Save runs after the initializer has set type, because Save adds the onDiskReload
            // state for disk types.
            s.Save(saveFlags.ToArray());
            s.clearItems = false;
            s.gamemode = CL_GameManager.gamemode.name;
            // Reset states always rebuild the room instead of restoring saved entities.
            if (type == SaveState.SaveType.reset)
            {
                s.forceRoomReset = true;
            }
            if (saveToSaveStates)
            {
                saveStates.Add(s);
            }
        }
        else
        {
            // An existing state gets a fresh player and level snapshot; its id, flag and type stay
            // as first created.
            s.Save(saveFlags.ToArray());
            s.amount += amountAdjust;
            s.amount = Mathf.Max(s.amount, 0);
        }
        return s;

    }

    /// <summary>
    /// Null saves are ignored. The coroutine runs on the singleton, so instance must be set.
    /// </summary>
    public static void LoadSave(SaveState save, SessionSave sessionSave = null)
    {
        if (save != null)
        {

            instance.StartCoroutine(save.LoadSave(sessionSave));
        }
    }




    public void StartDiskDeathSequence()
    {
        StartCoroutine(DeathSequence());
    }

    /// <summary>
    /// Slows game time to 5% and drops the mixer pitch for one real-time second, then restores
    /// both. The wait is real-time because a scaled one-second wait at 0.05 scale would last twenty
    /// real seconds.
    /// </summary>
    public IEnumerator DeathSequence()
    {

        Time.timeScale = 0.05f;
        AudioManager.instance.gameMixer.audioMixer.SetFloat("pitch", 0.1f);

        yield return new WaitForSecondsRealtime(1f);

        Time.timeScale = 1f;
        AudioManager.instance.gameMixer.audioMixer.SetFloat("pitch", 1f);

    }
    /// <summary>
    /// One checkpoint: player data, a single current-level record, goo state, and an amount counter
    /// that, for disk states, counts the lives the state grants.
    /// </summary>
    [Serializable]
    public class SaveState
    {
        public enum SaveType
        {
            standard,
            disk,
            scissors,
            reset,
            resetwithitems,
            session
        }
        public string id;

        public string flag;

        public string gamemode;

        public ENT_Player.SaveData playerData;
        public List<M_Level.SaveData> levelData;
        public DEN_DeathFloor.SaveData gooData;
        public SaveType type;
        /// <summary>
        /// Remaining uses. LoadSave removes disk states when this reaches zero;
        /// RemoveOrLowerSaveAmount removes standard states.
        /// </summary>
        public int amount;

        public List<string> soldOutTerminals;

        /// <summary>
        /// When true, LoadSave replaces the inventory with the starting hammer, as it does for disk
        /// and reset states.
        /// </summary>
        public bool clearItems;
        /// <summary>
        /// Keeps LoadSave from reloading saved entities on loads that are not disk loads.
        /// </summary>
        public bool forceRoomReset;

        /// <summary>
        /// Coroutine that restores this state. It rebuilds the inventory when needed, applies
        /// player data and the gamemode, regenerates the world up to the saved level and waits for
        /// it. It then starts the delayed goo restore, spends a disk life, and after three seconds
        /// shows the lives message.
        /// </summary>
        public IEnumerator LoadSave(SessionSave sessionSave = null)
        {
            // Disk loads, reset loads and clearItems loads strip the inventory to one cloned
            // hammer placed in the bag and give two empty hand slots.
            if (type == SaveType.disk || type == SaveType.reset || clearItems)
            {
                playerData.inventory = new Item[1];
                playerData.inventory[0] = CL_AssetManager.GetAssetGameObject("Item_Hammer").GetComponent<Item_Object>().itemData.GetClone();
                playerData.inventory[0].bagPosition = new Vector3(0, 0, 1);
                playerData.inventory[0].bagRotation = Quaternion.LookRotation(-ENT_Player.GetPlayer().transform.forward + Vector3.up * .5f) * Quaternion.LookRotation(playerData.inventory[0].upDirection);
                playerData.handInventory = new Item[2];
            }

            // Perks and buffs come from the session's player snapshot, so a restored session keeps
            // them even when it loads an older checkpoint.
            if(sessionSave != null)
            {
                playerData.perks = sessionSave.playerSave.playerData.perks;
                playerData.buffs = sessionSave.playerSave.playerData.buffs;
            }
  
            // Only a disk load without a session passes false for the last two options; every
            // other load passes true.
            if(type == SaveType.disk)
            {
                if(sessionSave != null)
                {
                    playerData.LoadDataIntoPlayer(ENT_Player.playerObject, true, true, true, "disk");
                }
                else
                {
                    playerData.LoadDataIntoPlayer(ENT_Player.playerObject, true, false, false, "disk");
                }
            }
            else
            {
                playerData.LoadDataIntoPlayer(ENT_Player.playerObject, true, true, true, "other");
            }


            if (gamemode != null || gamemode != "")
            {
                M_Gamemode g = CL_AssetManager.GetGamemodeAsset(gamemode);
                if (g != null)
                {
                    CL_GameManager.gMan.SetGamemode(g);
                }
            }

            ENT_Player.playerObject.UnLock();



            // Resolves each saved level name to its prefab's M_Level; this list becomes the
            // preload list and the target.
            List<M_Level> l = new List<M_Level>();
            if (levelData != null)
            {
                foreach (M_Level.SaveData level in levelData)
                {
                    l.Add(CL_AssetManager.GetAssetGameObject(level.levelName).GetComponent<M_Level>());
                }
            }

            // Without an initialized WorldLoader, positionRelativeToLevel is applied directly as a
            // world position in the else branch.
            if (WorldLoader.initialized)
            {
                if (DEN_DeathFloor.instance != null)
                {
                    // The goo is moved far below before regeneration; LoadDelay moves it again and
                    // then loads gooData.
                    DEN_DeathFloor.instance.transform.position = Vector3.up * -50f;
                }
                // Uses the first level record for both target and regions, so levelData must hold
                // at least one entry here; Save stores exactly one.
                WorldLoader.GenerationParameters param = new WorldLoader.GenerationParameters()
                {
                    generationType = WorldLoader.GenerationParameters.GenerationType.generateUntilFound,
                    targetLevel = l[0],
                    levelData = levelData,
                    preloadLevels = l,
                    lastRegion = CL_AssetManager.GetRegionAsset(levelData[0].regionName),
                    startRegion = CL_AssetManager.GetRegionAsset(levelData[0].regionName),
                    setPlayerPositionToTargetLevel = true
                };
                // Reset loads skip the generator's player placement; the position is applied after
                // loading, relative to the current level.
                if(type == SaveType.reset)
                {
                    param.setPlayerPositionToTargetLevel = false;
                }
                // Disk loads advance the seed by one before generation and never reload saved
                // entities. Other types reload them unless forceRoomReset is set.
                if (type == SaveType.disk)
                {
                    
                    WorldLoader.IncrementSeed(1);
                 
                }
                else
                {
                    if(forceRoomReset == false)
                    {
                        param.loadSavedEntities = true;
                    }
                }
                WorldLoader.instance.RestartGenerationFromLevelList(param);

                // Disk loads skip the screen fade out and the fade in.
                if (type != SaveType.disk)
                {
                    CL_UIManager.instance.FadeOut();
                }

                // Polls once per frame until the world reports it has loaded.
                while (WorldLoader.isLoaded == false)
                {
                    yield return null;
                }



                if (type != SaveType.disk)
                {
                    CL_UIManager.instance.FadeIn();
                }

                if (type == SaveType.reset)
                {
                    // Converts the stored level-relative position back to world space through the
                    // current level's transform, and composes the rotation with the level's
                    // rotation.
                    ENT_Player.playerObject.transform.position = WorldLoader.instance.GetCurrentLevel().level.transform.TransformPoint(playerData.positionRelativeToLevel);
                    ENT_Player.playerObject.transform.rotation = playerData.playerRotation * WorldLoader.instance.GetCurrentLevel().level.transform.rotation;
                    ENT_Player.playerObject.camTransform.localRotation = playerData.playerCameraRotation;
                }
            }
            else
            {
                ENT_Player.playerObject.transform.position = playerData.positionRelativeToLevel;
                ENT_Player.playerObject.transform.rotation = playerData.playerRotation;
                ENT_Player.playerObject.camTransform.localRotation = playerData.playerCameraRotation;
            }

            // Runs as its own coroutine, so the goo restore lands half a second later without
            // holding up the rest of this method.
            instance.StartCoroutine(LoadDelay());

            if(DEN_Teeth.instance != null)
            {
                DEN_Teeth.instance.Despawn();
            }

            // Each disk load spends one use. At zero the state leaves saveStates, so amount 1
            // becomes 0, the state is removed, and GetNumberOfDiskLives drops by one.
            if (type == SaveState.SaveType.disk)
            {
                amount--;
                if(amount <= 0)
                {
                    saveStates.Remove(this);
                }
            }

            // The message appears three scaled seconds after loading, and reset types show none.
            // Session restores say "Resumed Save", other loads say "Life Lost", and the singular
            // wording is used when exactly one life remains.
            yield return new WaitForSeconds(3f);
            if(sessionSave != null)
            {
                if (type != SaveType.reset && type != SaveType.resetwithitems)
                {
                    int lives = CL_SaveManager.GetNumberOfDiskLives();

                    if (lives > 0)
                    {
                        if (lives == 1)
                        {
                            CL_UIManager.instance.highscoreHeader.ShowText(string.Format("<size=28>Resumed Save. {0} Life Remaining.", lives));
                        }
                        else
                        {
                            CL_UIManager.instance.highscoreHeader.ShowText(string.Format("<size=28>Resumed Save. {0} Lives Remaining.", lives));
                        }


                    }
                    else
                    {
                        CL_UIManager.instance.highscoreHeader.ShowText("<size=28>No Lives Remaining.\nGood Luck.");
                    }
                }
            
            }
            else
            {
                if (type != SaveType.reset && type != SaveType.resetwithitems)
                {
                    int lives = CL_SaveManager.GetNumberOfDiskLives();

                    if (lives > 0)
                    {
                        if(lives == 1)
                        {
                            CL_UIManager.instance.highscoreHeader.ShowText(string.Format("<size=28>Life Lost. {0} Life Remaining.", lives));
                        }
                        else
                        {
                            CL_UIManager.instance.highscoreHeader.ShowText(string.Format("<size=28>Life Lost. {0} Lives Remaining.", lives));
                        }

                    }
                    else
                    {
                        CL_UIManager.instance.highscoreHeader.ShowText("<size=28>No Lives Remaining.\nGood Luck.");
                    }
                }
            }
         

        }

        /// <summary>
        /// Moves the goo down, waits half a second, then repeats the move before applying gooData.
        /// </summary>
        IEnumerator LoadDelay()
        {
            if (DEN_DeathFloor.instance != null)
            {
                DEN_DeathFloor.instance.transform.position = Vector3.up * -50f;
            }
            yield return new WaitForSeconds(.5f);
            if (DEN_DeathFloor.instance != null)
            {
                DEN_DeathFloor.instance.transform.position = Vector3.up * -50f;
                DEN_DeathFloor.instance.LoadDataFromSave(gooData);
            }
        }

        /// <summary>
        /// Replaces playerData with a new record filled from the player instead of editing the
        /// previous one.
        /// </summary>
        public void UpdatePlayerData(ENT_Player player)
        {
            playerData = new ENT_Player.SaveData();
            playerData.SaveDataIntoClass(player);
        }

        /// <summary>
        /// Snapshots the level returned by GetCurrentLevelFromBounds, passing flags to GetSave. The
        /// record is marked as the respawn level and tagged onLoad, plus onDiskReload for disk
        /// states. Without an initialized WorldLoader, levelData keeps its earlier value.
        /// </summary>
        public void Save(string[] flags = null)
        {

            UpdatePlayerData(ENT_Player.playerObject);
            if (WorldLoader.initialized == true)
            {
                M_Level.SaveData data = M_Level.SaveData.GetSave(WorldLoader.GetCurrentLevelFromBounds().level, flags);
                data.playerRespawnLevel = true;
                if(type == SaveType.disk)
                {
                    data.activeStates.Add("onDiskReload");
                }
                data.activeStates.Add("onLoad");
                levelData = new List<M_Level.SaveData>() { data };
            }
            // gooData also keeps its earlier value when no goo instance exists.
            if (DEN_DeathFloor.instance != null)
            {
                gooData = DEN_DeathFloor.instance.GetSaveData();
            }

        }


    }
    /// <summary>
    /// Everything written to a session file: gamemode, seed, stats, flags, game time, cheat state,
    /// roaches, the checkpoint list and a detached player snapshot.
    /// </summary>
    public class SessionSave
    {
        public string gamemode;

        public int version = 1; //Version of save compatibility

        public int worldSeed;
        public StatManager.GameStats sessionStats;
        public SaveState checkpointState;
        public SaveState playerSave;


        public List<SaveState> saveStates = new List<SaveState>();

        public List<CL_GameManager.SessionFlag> sessionFlags;

        public float playerAscent;
        public float gameTime;
        public bool hasCheated;
        public int roaches;

        public bool clearItems;

        public string loadInText;
        public string saveName;
    }


    /// <summary>
    /// Loads one frame after Start, then deletes the same file LoadSession read, using the same
    /// gamemode name and hard-mode setting.
    /// </summary>
    IEnumerator LoadSessionNextFrame()
    {
        yield return null;

        LoadSession();
        DeleteSessionSave(CL_GameManager.GetGamemodeName(false, true), SettingsManager.settings.g_hard);

    }




    /// <summary>
    /// The file name is the lower-cased gamemode name plus "-hardmode" in hard mode, so a gamemode
    /// named "Mode" in hard mode reads Sessions/mode-hardmode-save.session. Restores flags,
    /// roaches, cheat state, gamemode, stats and game time, takes over the session's checkpoint
    /// list, then picks one state and loads it together with the session.
    /// </summary>
    public void LoadSession()
    {
        string hard = "";
        if (SettingsManager.settings.g_hard)
        {
            hard += "-hardmode";
        }
        string s = CL_GameManager.GetGamemodeName(false, true).ToLower() + hard;
        SessionSave session = LoadSessionFromFile(s);

        CL_GameManager.gMan.sessionFlags = session.sessionFlags;
        CL_GameManager.roaches = session.roaches;
        CommandConsole.hasCheated = session.hasCheated;

        Debug.Log(session.gamemode);
        if (s != null || s != "")
        {
            M_Gamemode g = CL_AssetManager.GetGamemodeAsset(session.gamemode);
            CL_GameManager.gMan.SetGamemode(g);
        }
        CL_GameManager.SetLoading(true);

        // The loaded list replaces saveStates outright, so the static lookups now see the
        // session's states.
        saveStates = session.saveStates;
        StatManager.sessionStats = session.sessionStats;
        StatManager.sessionStats.InitializeDictionary();

        CL_GameManager.gMan.SetGameTime(session.gameTime);

        for(int i = saveStates.Count -1; i >= 0; i--)
        {
            SaveState save = saveStates[i];
            Debug.Log("Save State Found: " + save.id + " " + save.flag + " " + save.type + " Amount: " + save.amount);
        }

        SaveState save1 = null;

        // Inspects only the newest state. A standard state whose flag contains "session" is logged
        // and chosen; any other newest state is chosen too. save1 therefore stays null only when
        // the list is empty.
        for(int i = saveStates.Count -1; i >= 0; i--)
        {
            SaveState save = saveStates[i];
            Debug.Log("Save State: " + save.id + " " + save.flag + " " + save.type);
            if(save.type == SaveState.SaveType.standard)
            {
                if (save.flag.Contains("session"))
                {
                    save1 = save;
                    Debug.Log("Found Save: " + save1.flag + " Clear: " + save1.clearItems);
                    break;
                }
            }
            save1 = save;
            break;
        }

        // With an empty list, the session's detached playerSave is loaded instead.
        if(save1 == null)
        {
            if(saveStates.Count > 0)
            {
                save1 = saveStates[saveStates.Count - 1];
            }
            else
            {
                save1 = session.playerSave;
                Debug.LogError("Uh oh! Found no normal save data, this should not happen! Resetting to the playersave.");
            }
        }
        else
        {
   
            // Spends one use of a chosen standard state: amount 2 becomes 1, and amount 1 or 0
            // removes it.
            if(save1.type == SaveState.SaveType.standard)
            {
                RemoveOrLowerSaveAmount(ref saveStates, save1);
            }
        }

        Debug.Log("Loading State: " + save1.id + " " + save1.flag + " " + save1.type);
        // lastSessionSave is set right after the coroutine starts, before the load finishes.
        LoadSave(save1, session);
        lastSessionSave = session;
    }

    /// <summary>
    /// Builds a SessionSave from the current game state and replaces the checkpoint flagged
    /// "session" or "session-&lt;nameAppend&gt;" in saveStates. It then takes a second, detached
    /// snapshot as playerSave. The file is written only when saveToFile is true. eraseStats swaps
    /// in new stats after the session has kept the old stats object.
    /// </summary>
    public SessionSave SaveSession(bool eraseStats = false, bool saveToFile = true, bool clearItems = false, string nameAppend = "", bool resetRoom = false)
    {
        SessionSave session = new SessionSave();
        session.gamemode = CL_GameManager.GetGamemodeName(false, true);
        session.sessionStats = StatManager.sessionStats;
        session.worldSeed = WorldLoader.instance.seed;
        session.sessionFlags = CL_GameManager.gMan.sessionFlags;
        session.gameTime = CL_GameManager.gMan.GetGameTime();
        session.playerAscent = CL_GameManager.gMan.GetPlayerAscent();
        session.hasCheated = CommandConsole.hasCheated;
        session.roaches = CL_GameManager.roaches;
        session.clearItems = clearItems;
        // saveName is the area text that GetSessionArea reads back; "Unknown" is stored when there
        // is no current level.
        if(WorldLoader.instance != null && WorldLoader.instance.GetCurrentLevel().level != null)
        {

            session.saveName = WorldLoader.instance.GetCurrentLevel().level.saveName;
            
        }
        else
        {
            session.saveName = "Unknown";
        }

        string flag = "session";

        if (nameAppend != "")
        {
            flag += "-" + nameAppend;
        }


        // Removing the old state first makes CreateOrUpdateSaveState append a new one, which
        // becomes the newest. Its id is gamemodeName + "-" + flag: mode "X" with nameAppend "boss"
        // gives flag "session-boss" and id "X-session-boss".
        SaveState state = GetMostRecentSaveStateWithFlag(flag);
   

        if (state != null)
        {
            saveStates.Remove(state);
        }

        // amountAdjust 0 gives the new state amount 0, so LoadSession removes it when it picks it.
        SaveState sessionSave = CreateOrUpdateSaveState(CL_GameManager.gamemode.gamemodeName + "-" + flag, flag, SaveState.SaveType.standard, 0, true);
        
        if (clearItems)
        {
            sessionSave.clearItems = true;
        }

        sessionSave.forceRoomReset = resetRoom;
       

        // This is the same list object as saveStates, not a copy, so later changes to either one
        // show in both.
        session.saveStates = saveStates;
        // A detached snapshot with the same id and flag, not added to saveStates; LoadSession
        // falls back to it and reads perks and buffs from it.
        session.playerSave = CreateOrUpdateSaveState(CL_GameManager.gamemode.gamemodeName + "-" + flag, flag, SaveState.SaveType.standard, 0, false);




        string hard = "";
        if (SettingsManager.settings.g_hard)
        {
            hard += "-hardmode";
        }
        string s = CL_GameManager.GetGamemodeName(false, true).ToLower() + hard;
        if (saveToFile)
        {
            SaveSessionToFile(session, s);
        }

        if (eraseStats)
        {
           
            StatManager.sessionStats = new StatManager.GameStats();
         
        }
        lastSessionSave = session;
     
        return session;
    }

    /// <summary>
    /// Writes indented JSON through gzip as UTF-8 to
    /// persistentDataPath/Sessions/&lt;fileName&gt;-save.session. It creates the folder if needed,
    /// and FileMode.Create overwrites any existing file.
    /// </summary>
    public static void SaveSessionToFile(SessionSave data, string fileName)
    {

        string json = JsonUtility.ToJson(data, true);

        Directory.CreateDirectory(Path.Combine(Application.persistentDataPath, "Sessions/"));
        using (FileStream fileStream = new FileStream(Path.Combine(Application.persistentDataPath, "Sessions/" + fileName + "-save.session"), FileMode.Create, FileAccess.Write))
        {
            using (GZipStream deflateStream = new GZipStream(fileStream, CompressionLevel.Optimal))
            {
                using (StreamWriter writer = new StreamWriter(deflateStream, System.Text.Encoding.UTF8))
                {
                    writer.Write(json);
                }
            }
        }
       
    }
    /// <summary>
    /// Reverses SaveSessionToFile: gunzip, read the UTF-8 text, parse the JSON. Returns null when
    /// the file does not exist.
    /// </summary>
    public static SessionSave LoadSessionFromFile(string fileName)
    {
        string p = Path.Combine(Application.persistentDataPath, "Sessions/" + fileName + "-save.session");

        Debug.Log("Attempting to decompress!");

        if (File.Exists(p))
        {
            using (FileStream fileStream = new FileStream(p, FileMode.Open, FileAccess.Read))
            {
                using (GZipStream deflateStream = new GZipStream(fileStream, CompressionMode.Decompress))
                {
                    using (StreamReader reader = new StreamReader(deflateStream, System.Text.Encoding.UTF8))
                    {
                        return JsonUtility.FromJson<SessionSave>(reader.ReadToEnd());
                    }
                }
            }
          
        }
        return null;
    }


    /// <summary>
    /// Builds the same path as LoadSessionFromFile; a missing file is ignored.
    /// </summary>
    internal static void DeleteSessionSave(string gamemodeName, bool hardmode)
    {

        string hard = "";
        if (hardmode)
        {
            hard += "-hardmode";
        }

        string s = gamemodeName.ToLower() + hard;
        string p = Path.Combine(Application.persistentDataPath, "Sessions/" + s + "-save.session");

        if (File.Exists(p))
        {
            File.Delete(p);
        }
    }
    /// <summary>
    /// Spends one use: amount 3 becomes 2, and amount 1 or less removes the state from saveList.
    /// </summary>
    public void RemoveOrLowerSaveAmount(ref List<SaveState> saveList, SaveState s)
    {
        if (s.amount > 1)
        {
            s.amount--;
        }
        else
        {
            saveList.Remove(s);
        }
    }

    /// <summary>
    /// Rewrites the last loaded or built session: removes every standard state from its list, takes
    /// a new detached playerSave flagged "playerSave", and writes the file under the current
    /// gamemode's name. That list can be the live saveStates object, so the removal can also affect
    /// the live list.
    /// </summary>
    public void SaveLastSessionToFile(bool removeLastDisk = true)
    {
        if(lastSessionSave != null)
        {
            string hard = "";
            if (SettingsManager.settings.g_hard)
            {
                hard += "-hardmode";
            }
            string s = CL_GameManager.GetGamemodeName(false, true).ToLower() + hard;
            for (int i = lastSessionSave.saveStates.Count - 1; i >= 0; i--)
            {
                SaveState save = lastSessionSave.saveStates[i];
                if (save.type == SaveState.SaveType.standard)
                {
                    lastSessionSave.saveStates.RemoveAt(i);
                }
            }

            lastSessionSave.playerSave = CreateOrUpdateSaveState(CL_GameManager.gamemode.gamemodeName + "-session", "playerSave", SaveState.SaveType.standard, 0, false);



            SaveSessionToFile(lastSessionSave, s);
        }
    }
    /// <summary>
    /// Uses the same path scheme as the save and load methods and only checks that the file exists.
    /// </summary>
    public static bool SessionFileExists(string gamemode, bool hardmode)
    {
        string hard = "";
        if (hardmode)
        {
            hard += "-hardmode";
        }

        string s = gamemode.ToLower() + hard;
        string p = Path.Combine(Application.persistentDataPath, "Sessions/" + s + "-save.session");

        if (File.Exists(p))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Decompresses and parses the whole file only to return its saveName; returns the text "Null"
    /// when no file exists.
    /// </summary>
    public static string GetSessionArea(string gamemode, bool hardmode)
    {
        string hard = "";
        if (hardmode)
        {
            hard += "-hardmode";
        }

        string s = gamemode.ToLower() + hard;
        Debug.Log("Getting Session Area");
        SessionSave save = LoadSessionFromFile(s);
        if(save != null)
        {
            return save.saveName;
        }
        return "Null";
    }



}




/// <summary>
/// Serializable pair of an id and a free-form data string.
/// </summary>
[Serializable]
public class SaveableInfo
{
    public string id;
    public string data;
}

/// <summary>
/// Interface with default members: CanSave returns false and GetSaveID returns an empty string
/// unless an implementer provides its own. Default bodies are reached only through a reference
/// typed as the interface.
/// </summary>
public interface SaveableObject
{
    public SaveableInfo GetSaveInfo();
    public void SetSaveInfo(SaveableInfo info);

    public bool CanSave(string[] flags = null)
    {
        return false;
    }
    public string GetSaveID()
    {
        return "";
    }


}
