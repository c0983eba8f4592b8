/*
 * Runs one climbing session as the scene's central manager. Awake resolves the gamemode and
 * initializes progression, the gamemode and the world loader. The gamemode is a static field that
 * survives scene loads, with the inspector default as a fallback. Start runs the LoadIn coroutine,
 * registers console commands when a local player exists, and copies saved flags into the session.
 * Once the start delay ends and while not dead, Update turns the player's offset-corrected height
 * into ascent, ascent rate and score. Die either revives from a disk save through DelayDeath or
 * ends the run through EndGameSequence, which records statistics and fades audio out.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;

using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Sirenix.OdinInspector;
using Arachnid;
using Pathfinding;

using Steamworks;
using Steamworks.Data;
using TMPro;

using Febucci.UI;
using DarkMachine;
using UnityEngine.Rendering;

using Newtonsoft.Json;



using Newtonsoft.Json.Linq;
using QuaraTia.SongMachine;

using UnityEngine.Video;

/// <summary>
/// Lower execution orders run earlier, so this Awake and Update run before scripts left at the
/// default order of 0. As a result, the static gMan and gamemode are already assigned when those
/// scripts start.
/// </summary>
[DefaultExecutionOrder(-9)]
public class CL_GameManager : MonoBehaviour
{
    //Master GameObject manager
    #region VARIABLES

    #region MANAGERS
    [Header("Managers")]
    public static CL_GameManager gMan;
    public FXManager fxMan;
    public StatManager statManager;
    public CL_ProgressionManager progressionManager;
    /// <summary>
    /// Start does its loading, entity lookup and console command setup only when this is assigned.
    /// Death handling, teleporting and tips use it directly.
    /// </summary>
    public ENT_Player localPlayer;
    public Transform playerSpawn;
    private Transform playerTransform;
    public CL_UIManager uiMan;
    [Header("Map Info")]

    public CL_CameraControl levelCam;
    [Header("Pause Vars")]
    public bool isPaused;
    public bool canPause;
    [Header("GUI Win & Death")]
    public GameObject pauseMenu;
    public GameObject settingsMenu;
    public GameObject loadScreen;
    /// <summary>
    /// Die picks this from deathTypes by name, falling back to the first entry. GetReleventTip then
    /// reads it, and because it is static the value outlives the scene.
    /// </summary>
    public static DeathType curDeathType;
    /// <summary>
    /// Die reads index 0 as the default when no disk save exists. That path therefore needs at
    /// least one entry.
    /// </summary>
    public List<DeathType> deathTypes;
    public TipList generalTips;

    [Header("Audio")]
    public AudioManager audMan;

    /// <summary>
    /// TransitionCoroutine sets this for the length of a fade, and DelayDeath clears it once a
    /// revive finishes.
    /// </summary>
    public bool lockPlayer;
    public bool freecam;
    public bool lockPlayerInput;
    /// <summary>
    /// True while DelayDeath runs a revive. Update refuses pause input during that time, so the
    /// revive sequence can't be paused halfway.
    /// </summary>
    private bool reviving = false;
    /// <summary>
    /// Every assignment pushes the new value to InputManager, even when it is unchanged, so cursor
    /// visibility follows this property.
    /// </summary>
    public static bool showCursor
    {
        get
        {
            return m_showCursor;
        }
        set
        {
            m_showCursor = value;
            InputManager.UpdateCursorVisibility();
        }
    }
    static bool m_showCursor = true;
    #endregion

    /// <summary>
    /// Start keys these by lowercase prefab name for the spawnentity command. Names must therefore
    /// be unique ignoring case, because Dictionary.Add throws on a duplicate key.
    /// </summary>
    public List<GameEntity> gameEntityPrefabs;
    private Dictionary<string, GameEntity> entityPrefabDictionary;

    //MISC offsets
    private float playerAscent = 0f;
    /// <summary>
    /// Running sum of every SetWorldOffset amount, subtracted from raw player height. For example,
    /// after offsets of -100 and -50 it holds -150, so a player at y = 20 has a corrected height of
    /// 170.
    /// </summary>
    private float currentWorldOffset;
    /// <summary>
    /// Recomputed each running frame as playerAscent divided by gameTime. The score is ascent times
    /// this rate.
    /// </summary>
    private float ascentRate;
    private float gameTime = 0f;
    public List<SessionFlag> sessionFlags = new List<SessionFlag>();
    public float tickRate = 15f;
    public float gravity = -9f;
    /// <summary>
    /// Serves twice. LoadIn waits this long in real time, and Update also counts it down with
    /// scaled time before handling any input. Because LoadIn holds timeScale at 0, the Update
    /// countdown only advances once loading ends.
    /// </summary>
    private float loadTimer = 0.5f;
    private bool runTimer = true;
    public AudioClip highScoreClip;
    /// <summary>
    /// Best stored score for the current gamemode, read once in Start. It stays 0 when the lookup
    /// fails.
    /// </summary>
    private float previousHighScore = 0f;
    private bool achievedHighScore = false;
    /// <summary>
    /// Seconds left before another best-ascent banner may show. Update sets it to 5 when the banner
    /// appears.
    /// </summary>
    private float highScoreCooldown = 0f;
    /// <summary>
    /// When false, Update neither raises playerAscent nor pushes ascent-rate and game-time
    /// statistics, so the score stays at 0.
    /// </summary>
    public bool allowScores = false;
    private bool isSafe;

    public static string gameType = "campaign";

    /// <summary>
    /// Static, so a mode chosen before a scene load is still set when the next scene's Awake runs.
    /// Awake only fills it from defaultGamemode when it is null.
    /// </summary>
    public static M_Gamemode gamemode;
    public M_Gamemode defaultGamemode;
    /// <summary>
    /// The mode the run started under. RestartScene resets gamemode to it, and SetGamemode replaces
    /// it only for modes flagged as base modes.
    /// </summary>
    private M_Gamemode baseGamemode;
    /// <summary>
    /// Static so that arguments added by LoadLevels survive the scene load. The next Awake passes
    /// them to the base gamemode's Initialize and then clears them.
    /// </summary>
    private static List<string> gamemodeArgs = new List<string>();

    public static bool noTarget = false;

    /// <summary>
    /// AddRoaches clamps this to 0..999. The setroaches command assigns it without clamping.
    /// </summary>
    public static int roaches = 0;
    CL_SaveManager.SessionSave saveToLoadOnStart = null;
    /// <summary>
    /// Awake adds 1 whenever IsHardmode is true at that moment.
    /// </summary>
    public static float currentDifficulty = 0;

    /// <summary>
    /// Written only through SetLoading. Update uses it to block pausing and score tracking.
    /// </summary>
    private bool loading = false;

    [System.Serializable]
    public class DeathType
    {
        public string name;
        public string deathText = "Died";
        public TipList tipList;
    }

    /// <summary>
    /// Instances are handed out by reference through GetGameFlag, so changing a returned flag
    /// changes the session list directly.
    /// </summary>
    [System.Serializable]
    public class SessionFlag
    {
        public string name;
        public bool state;
        public string data;

        public void SetState(bool b)
        {
            this.state = b;
        }
    }
    #endregion

    #region MASTER MANAGER

    /// <summary>
    /// Static, so Awake must reset it. Otherwise a death in the previous scene would leave Update
    /// stuck in its slow-down branch. EndGameSequence sets it, and RestartScene and DelayDeath
    /// clear it.
    /// </summary>
    private static bool dead = false;

    //On wake, get other managers and set active
    private void Awake()
    {
        // Makes threads that don't set their own culture use invariant formatting. Float parsing
        // in console commands and the number formatting in the score text then don't vary with the
        // system locale.
        System.Globalization.CultureInfo.DefaultThreadCurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
        System.Globalization.CultureInfo.DefaultThreadCurrentUICulture = System.Globalization.CultureInfo.InvariantCulture;


        // Assigned before anything else here, because static helpers such as SetLoading,
        // SetGameFlag and GetBaseGamemode reach the manager only through gMan.
        gMan = this;

        dead = false;

        CL_AssetManager.InitializeAssetManager();



        // On the first launch no mode has been chosen, so the inspector default becomes both the
        // current and the base mode. After a scene load, the carried-over mode becomes the base
        // instead.
        if (gamemode == null)
        {
            baseGamemode = defaultGamemode;
            gamemode = defaultGamemode;
        }
        else
        {
            baseGamemode = gamemode;
        }
        // Must follow the gamemode resolution above, because the roach bank lookup reads
        // baseGamemode and gamemode.
        GrabSavedRoaches();

        CommandConsole.Log("CURRENT GAMEMODE: " + gamemode, false);

        if (localPlayer)
        {
            playerTransform = localPlayer.transform;
        }

        if(progressionManager != null)
        {
            progressionManager.Initialize();
        }

        // The base mode initializes with any level names queued by LoadLevels. This happens before
        // the world loader initializes, and the arguments are cleared afterwards.
        baseGamemode.Initialize(gamemodeArgs.ToArray());
        
        if(WorldLoader.instance != null && WorldLoader.instance.enabled)
        {
            WorldLoader.instance.Initialize();
        }

        // Cleared so that a later scene load doesn't initialize with the same level list again.
        gamemodeArgs.Clear();

        // Checks the current mode's hard-mode flag together with the player setting.
        if (IsHardmode())
        {
            currentDifficulty += 1;
        }
    }

    private void Start()
    {
        SpeedrunManager.Initialize();
        // Applies the saved frame cap once. Update then manages it again every frame based on
        // focus and vsync.
        Application.targetFrameRate = SettingsManager.settings.targetFramerate;

        if (localPlayer)
        {
            // Freezes time behind the loading screen until the world is ready. See LoadIn.
            StartCoroutine(LoadIn());
            StatManager.sessionStats.UpdateStatistic("player-ascent", 0f, StatManager.Statistic.DataType.Float, StatManager.Statistic.DisplayType.Meters);

            previousHighScore = 0f;


            // Any failure here, such as missing save data or a missing score statistic, leaves
            // previousHighScore at 0. Because Update requires a previous best above 50, no
            // best-ascent banner can show in that case.
            try
            {
                // Awake normally assigns gamemode, so the global-statistics branch only runs when
                // no default mode is set either.
                if (gamemode == null)
                {
                    previousHighScore = (float)StatManager.saveData.gameStats.GetStatistic("score").GetValue();
                }
                else
                {
                    previousHighScore = (float)StatManager.saveData.GetGameMode(GetGamemodeName(true)).stats.GetStatistic("score").GetValue();
                }
            }
            catch
            {

            }

            // Maps lowercase prefab names to prefabs so the spawnentity command can match
            // case-insensitively.
            entityPrefabDictionary = new Dictionary<string, GameEntity>();
            foreach (GameEntity entityPrefab in gameEntityPrefabs)
            {
                entityPrefabDictionary.Add(entityPrefab.name.ToLower(), entityPrefab);
            }

            // The console commands are registered only in scenes with a local player, because most
            // of them act on that player or the running session.
            CommandConsole.AddCommand("targetframerate", SetTargetFramerate, false);

            CommandConsole.AddCommand("load", LoadScene, true);
            CommandConsole.AddCommand("loadlevels", LoadLevels, true);
            CommandConsole.AddCommand("listentityprefabs", ListEntities, true);
            CommandConsole.AddCommand("listlevels", ListLevels, true);
            CommandConsole.AddCommand("spawnentity", SpawnEntity, true);
            CommandConsole.AddCommand("notarget", NoTarget, true);
            CommandConsole.AddCommand("teleportplayer", TeleportPlayer, true);
            CommandConsole.AddCommand("setroaches", SetRoaches, true);
            CommandConsole.AddCommand("listflags", ListFlags, true);
            CommandConsole.AddCommand("offsetworld", OffsetWorldCommand, true);
            CommandConsole.AddCommand("timescale", TimescaleCommand, true);
            AudioListener.pause = false;
        }




        

        // Copies each persisted flag into the session list so that HasActiveFlag finds it in its
        // first loop. GetGameFlag can also return it.
        if (StatManager.saveData != null)
        {
            // Replaces a null list so that HasActiveFlag's saved-flag loop can iterate without a
            // null check.
            if (StatManager.saveData.flags == null) StatManager.saveData.flags = new List<StatManager.SaveData.SaveFlags>();
            foreach (StatManager.SaveData.SaveFlags s in StatManager.saveData.flags)
            {
                SessionFlag f = new SessionFlag();
                f.name = s.name;
                f.state = s.value;
                f.data = s.data;

                sessionFlags.Add(f);
            }
        }

        // The punishme command exists only when the jackkill flag is active, whether in this
        // session or in saved flags.
        if(HasActiveFlag("jackkill"))
        {
            CommandConsole.AddCommand("punishme", SpawnJack, true);
        }
    }
    #endregion

    #region LOAD/ENABLE
    /// <summary>
    /// Scripts that use the static gMan reach this instance whenever the component is re-enabled.
    /// </summary>
    private void OnEnable()
    {
        gMan = this;
    }

    /// <summary>
    /// Leaves the cursor visible and clears the pause state, so whatever runs after this manager
    /// doesn't inherit a hidden cursor.
    /// </summary>
    private void OnDisable()
    {
        isPaused = false;
        CL_GameManager.showCursor = true;
    }

    /// <summary>
    /// Startup sequence: freeze time and show the fade, wait loadTimer in real time, wait for the
    /// world loader if it is active, then restore time and show the mode's intro text a second
    /// later.
    /// </summary>
    IEnumerator LoadIn()
    {
        isPaused = true;
        // Setting timeScale to 0 stops physics and scaled timers while the world builds. That is
        // why every wait in this coroutine uses real time.
        Time.timeScale = 0;
        SetLoading(true);
        uiMan.SetFadeAmount(1f);
        CL_GameManager.showCursor = false;
        // Scaled waits would never finish while timeScale is 0, so real time is used here.
        yield return new WaitForSecondsRealtime(loadTimer);
        // The loop only waits when a world loader exists and is active and enabled. Scenes without
        // one go straight on to the fade-in.
        if (WorldLoader.instance != null && WorldLoader.instance.gameObject.activeInHierarchy && WorldLoader.instance.enabled)
        {
            while (!WorldLoader.isLoaded)
            {
                yield return null;
            }
        }
        uiMan.FadeIn();
        
        // SetLoading(false) below also sets timeScale to 1 and clears isPaused. Pause input stays
        // blocked until loading is false.
        Time.timeScale = 1;
        SetLoading(false);

        // Delays the header so it appears after the fade-in has started.
        yield return new WaitForSecondsRealtime(1f);
        if (gamemode == null)
        {
            uiMan.header.ShowText("ASCEND");
        }
        else
        {
            if(IsHardmode())
            {
                // The red color rich-text tag marks the intro text when hard mode applies.
                uiMan.header.ShowText("<color=red>" + gamemode.introText);
            }
            else
            {
                uiMan.header.ShowText(gamemode.introText);
            }
        }
        
    }
    #endregion


    private void Update()
    {
        // If in the background, lower framerate
        if (Application.isFocused == false)
        {
            // When the window loses focus and vsync is off, the frame rate is capped at 25. When
            // focus returns, the frame rate goes back to the settings value.
            if (SettingsManager.settings.vsync == false)
                Application.targetFrameRate = 25;
        }
        // Restore if in foreground
        else
        {
            if (SettingsManager.settings.vsync == false)
                Application.targetFrameRate = SettingsManager.GetTargetFramerate();
        }

        // Decrease startup time.
        if (loadTimer > 0)
        {
            // Returns early, so pausing, shortcuts and score tracking all wait until the start
            // delay runs out.
            loadTimer -= Time.deltaTime;
            return;
        }

        // Check if P is down and CAN pause.
        if (canPause == true && OS_Manager.inUse == false && loading == false && reviving == false && InputManager.GetButton("Pause").Down == true)
        {
            if (isPaused == false)
            {
                Pause();
            }

            else
            {
                UnPause();
            }
        }

        // Refreshes the experience line of the debug menu only when debug mode is on and the menu
        // is initialized.
        if (CL_UIManager.debug == true)
        {
            if (DebugMenu.initialized == true)
            {
                DebugMenu.UpdateDebugText("player-experience", "<color=yellow>Player Experience: " + CL_ProgressionManager.playerExperience.ToString());
            }
        }
        // Shift+F12 takes a screenshot.
        if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
        {
            if (Input.GetKeyDown(KeyCode.F12))
            {
                Screenshot.TakeScreenshot(3, "");
            }
        }

        // Ctrl+Semicolon restarts the scene and resets the gamemode to the base mode.
        if (Input.GetKey(KeyCode.LeftControl))
        {
            if (Input.GetKeyDown(KeyCode.Semicolon))
            {
                RestartScene();
            }
        }

        // After death, scoring stops and time is eased toward 0. Each frame multiplies timeScale
        // by (1 - deltaTime), and deltaTime itself shrinks with the scale. At 60 fps from a
        // timeScale of 0.1, deltaTime is about 0.0017, so each frame removes about 0.17 percent.
        if (dead)
        {
            Time.timeScale = Mathf.Lerp(Time.timeScale, 0f, Time.deltaTime * (1f));
            return;
        }

        // Because ascentRate is ascent divided by time, the score is ascent squared over time. For
        // example, 200 m in 100 s gives a rate of 2 and a score of 400.
        float score = playerAscent * ascentRate;

        if (uiMan != null && uiMan.scoreTracker != null)
        {
            uiMan.scoreTracker.text = string.Format("Score: {0}", Mathf.RoundToInt(score));
            uiMan.ascentTracker.text = string.Format("Ascent: {0}", Math.Round(playerAscent, 2));
            uiMan.ascentRateTracker.text = string.Format("Ascent Rate: {0}", Math.Round(ascentRate, 2));

            // Displays whichever is larger, the stored best or the current score, so the
            // high-score line never drops below the live score.
            if (previousHighScore > score)
            {
                uiMan.highScoreTracker.text = string.Format("High Score: {0}", Mathf.RoundToInt(previousHighScore));
            }
            else
            {
                uiMan.highScoreTracker.text = string.Format("High Score: {0}", Mathf.RoundToInt(score));
            }
        }
        

        // Score tracking and the run clock both stop while paused or loading.
        if (isPaused == false && loading == false)
        {
            if (allowScores == true)
            {
                // Uses offset-corrected height so that shifting the world doesn't count as
                // climbing.
                float correctedAscent = GetPlayerCorrectedHeight();
                // Ascent only ever rises. Falling back down leaves playerAscent at its peak.
                if (correctedAscent > playerAscent)
                {
                    StatManager.sessionStats.UpdateStatistic("player-ascent", playerAscent, StatManager.Statistic.DataType.Float, StatManager.Statistic.DisplayType.Meters);

                    playerAscent = GetPlayerCorrectedHeight();
                }

                // Modes tagged hideascenttracker never show the best-ascent banner.
                if (GetBaseGamemode().HasTag("hideascenttracker") == false)
                {
                    // Do stuff when you get a new highscore!
                    if (highScoreCooldown <= 0 && score > previousHighScore && achievedHighScore == false && previousHighScore > 50 && correctedAscent > 50)
                    {
                        // Set once the banner fires, so the banner appears at most once per scene.
                        // The cooldown below is separate from this.
                        achievedHighScore = true;
                        AudioManager.PlaySound(highScoreClip, transform.position, 0.5f);

                        uiMan.highscoreHeader.ShowText("BEST ASCENT - " + Mathf.Round(correctedAscent).ToString() + " METERS AT " + Math.Round(ascentRate, 2).ToString() + "M/S");
                        // After the banner, the cooldown runs for 5 seconds of scaled time.
                        highScoreCooldown = 5;
                    }

                    if (highScoreCooldown > 0)
                    {
                        highScoreCooldown -= Time.deltaTime;
                    }
                }

                StatManager.sessionStats.UpdateStatistic("ascent-rate", ascentRate, StatManager.Statistic.DataType.Float, StatManager.Statistic.ModType.Set, StatManager.Statistic.DisplayType.Speed, StatManager.Statistic.ModType.Max);
                StatManager.sessionStats.UpdateStatistic("game-time", gameTime, StatManager.Statistic.DataType.Float, StatManager.Statistic.ModType.Set, StatManager.Statistic.DisplayType.Time, StatManager.Statistic.ModType.Add);
                DebugMenu.UpdateDebugText("ascentRate", "ascent Rate: " + ascentRate.ToString());
            }


            // SetTimerState can stop this clock. While stopped, ascentRate also stops updating.
            if (runTimer == true)
            {
                gameTime += Time.deltaTime;
                // gameTime is advanced before the division, so it is already positive on the first
                // running frame. This avoids dividing by zero.
                ascentRate = this.playerAscent / gameTime;
            }
        }
    }

    /// <summary>
    /// Used to stop things when its not time for yakka.
    /// </summary>
    public void UnPause()
    {
        // After death the cursor, time scale and pause flag stay as they are, but the menu and the
        // console are still hidden.
        if (!dead)
        {
            Cursor.lockState = CursorLockMode.Locked;
            CL_GameManager.showCursor = false;
            Time.timeScale = 1;
            isPaused = false;
        }
        pauseMenu.SetActive(false);
        AudioListener.pause = false;

        CommandConsole.HideConsole();
    }

    /// <summary>
    /// Setting timeScale to 0 freezes gameplay, and AudioListener.pause silences every audio source
    /// that isn't set to ignore listener pause.
    /// </summary>
    public void Pause()
    {
        Cursor.lockState = CursorLockMode.None;
        CL_GameManager.showCursor = true;
        pauseMenu.SetActive(true);
        isPaused = true;
        AudioListener.pause = true;

        Time.timeScale = 0;
    }

    //Similar to Win(), called to finish game loop.
    public void Die(string type = "")
    {
        // Only the first death call counts. Later ones are ignored until dead is cleared.
        if (dead == true) return;
        // Track Statistic
        StatManager.sessionStats.UpdateStatistic("deaths", 1, StatManager.Statistic.DataType.Int, StatManager.Statistic.ModType.Add, StatManager.Statistic.DisplayType.Default, StatManager.Statistic.ModType.Add);

        // Get most recent save
        CL_SaveManager.SaveState save = CL_SaveManager.GetMostRecentSaveStateByType(CL_SaveManager.SaveState.SaveType.disk);
        // A disk save turns death into a revive through DelayDeath, and the run continues. Without
        // one, the run ends. Either way, the deaths statistic has already been counted.
        if (save != null)
        {
            StartCoroutine(DelayDeath(save));
        }
        else
        {
            curDeathType = deathTypes[0];
            // Scans every entry, so if several death types share a name the last match wins. An
            // unmatched type keeps the first entry.
            foreach (DeathType d in deathTypes)
            {
                if (type == d.name) curDeathType = d;
            }
            // The death text and tip are set before EndGameSequence shows the score screen.
            statManager.GetScoreScreen().SetDeathText(curDeathType.deathText);
            statManager.GetScoreScreen().SetTip(GetReleventTip());
            // localPlayer.KillEffects runs right after this coroutine starts, so the player's
            // death effects play during the slowed-time fade.
            StartCoroutine(EndGameSequence());
            localPlayer.KillEffects(type);
        }

    }

    //Similar to Die(), called to finish game loop. DURPA
    public void Win()
    {
        // Winning skips death-type selection and the revive check, and goes straight to the ending
        // with win set.
        StartCoroutine(EndGameSequence(true));
    }

    /// <summary>
    /// Ending sequence: freeze scoring, slow time, round the clock, compare against the stored best
    /// time, fade the screen, finish the gamemode, update statistics, show the score screen, save
    /// the session, and fade all mixer groups out.
    /// </summary>
    IEnumerator EndGameSequence(bool win = false)
    {

        // Pause the game permanently.
        dead = true;

        // Slow the time.
        Time.timeScale = 0.1f;

        //Clipping rounding error?
        gameTime = (float)System.Math.Round(gameTime,2,MidpointRounding.AwayFromZero);


        // A negative difference means this run beat the stored best time. For example, a run of
        // 95.20 against a best of 100.00 gives -4.80. It stays 0 when there is no best-time
        // statistic.
        float timeDifference = 0;
        if(gamemode.GetGamemodeSaveData() != null && gamemode.GetGamemodeSaveData().stats.HasStatistic("best-time")){
            float prev = StatManager.GetStatisticFloat(gamemode.GetGamemodeSaveData().stats, "best-time");
            timeDifference = gameTime - prev;
        }

        Debug.Log("Gametime: " + gameTime);

        // The one-second wait is in real time because timeScale is 0.1 at this point.
        uiMan.SetFadeTarget(1f);
        yield return new WaitForSecondsRealtime(1.0f);

        isPaused = true;
        // gamemode.Finish runs before the statistics update, which then asks the same gamemode for
        // the final score.
        gamemode.Finish(gameTime, win);

        // Update stats
        EndGameStatUpdate(win);
        // Waits one frame between the statistics update and showing the score screen.
        yield return null;

        // The score screen is shown for both outcomes. Die has already filled in the death text
        // and tip when the run ended by dying.
        statManager.ShowScoreScreen(win);

        // Show time reduction if you still shaved time off.
        if(win && timeDifference < 0 && gamemode.timeGoal == true){
            // Plays only on a win in a timed mode that was faster than the previous best.
            statManager.GetScoreScreen(win).PlayTimeReductionAnimation(timeDifference);
        }

        // Saves the session after the statistics above are written.
        CL_GameTracker.SaveSession();

        Cursor.lockState = CursorLockMode.None;

        CL_GameManager.showCursor = true;

        yield return new WaitForSecondsRealtime(0.5f);

        // Checks the progression death list only after the score screen has shown.
        CL_ProgressionManager.instance.deathList.Check();

        float fadeOut = 1;

        // Music fades first. The loop below then lowers the master, ambience and effects groups
        // together.
        AudioManager.FadeOutMusic();

        // Reads the current master volume in decibels as the starting point.
        AudioManager.instance.gameMixer.audioMixer.GetFloat("MasterVolume", out fadeOut);
        // Lowers the volume by 10 dB per real second until it reaches -80 dB. Starting from 0 dB,
        // that takes 8 seconds.
        while (fadeOut > -80)
        {
            fadeOut -= Time.unscaledDeltaTime * 10;
            AudioManager.instance.gameMixer.audioMixer.SetFloat("MasterVolume", fadeOut);
            AudioManager.instance.gameMixer.audioMixer.SetFloat("AmbienceVolume", fadeOut);
            AudioManager.instance.gameMixer.audioMixer.SetFloat("EffectsVolume", fadeOut);
            yield return null;
        }
    }

    /// <summary>
    /// Writes the end-of-run values into the session statistics. Each call pairs a session modifier
    /// with a second modifier for combining.
    /// </summary>
    private void EndGameStatUpdate(bool win = false)
    {
        // Records the corrected height at the moment the run ends, which may be below the peak
        // ascent.
        StatManager.sessionStats.UpdateStatistic("death-height", GetPlayerCorrectedHeight(), StatManager.Statistic.DataType.Float, StatManager.Statistic.ModType.Max, StatManager.Statistic.DisplayType.Meters, StatManager.Statistic.ModType.Max) ;

        // Calculate proper score
        float score = gamemode.GetPlayerScore(win);

        // The score comes from the gamemode's GetPlayerScore, not from the ascent-times-rate
        // figure that Update displays.
        StatManager.sessionStats.UpdateStatistic("score", score, StatManager.Statistic.DataType.Float, StatManager.Statistic.ModType.Set, StatManager.Statistic.DisplayType.Default, StatManager.Statistic.ModType.Max);
        StatManager.sessionStats.UpdateStatistic("highest-ascent", playerAscent, StatManager.Statistic.DataType.Float, StatManager.Statistic.ModType.Max, StatManager.Statistic.DisplayType.Meters, StatManager.Statistic.ModType.Max);
        StatManager.sessionStats.UpdateStatistic("runs", 1, StatManager.Statistic.DataType.Int);
        StatManager.sessionStats.UpdateStatistic("combined-ascent-rate", ascentRate, StatManager.Statistic.DataType.Float, StatManager.Statistic.ModType.Set, StatManager.Statistic.DisplayType.Speed, StatManager.Statistic.ModType.Add);

        // The average includes this run as one more entry. For example, a stored combined rate of
        // 6.0 over 3 runs plus this rate of 2.0 gives 8.0 / 4 = 2.0.
        if (StatManager.saveData.gameStats.HasStatistic("combined-ascent-rate") && StatManager.saveData.gameStats.HasStatistic("runs"))
        {
            float avgAscent = ((float)StatManager.saveData.gameStats.GetStatistic("combined-ascent-rate").GetValue() + ascentRate) / ((int)StatManager.saveData.gameStats.GetStatistic("runs").GetValue() + 1);

            StatManager.sessionStats.UpdateStatistic("average-ascent-rate", avgAscent, StatManager.Statistic.DataType.Float, StatManager.Statistic.ModType.Set, StatManager.Statistic.DisplayType.Speed, StatManager.Statistic.ModType.Set) ;
        }
        else
        {
            // With no stored runs or combined rate, this run's rate becomes the average.
            StatManager.sessionStats.UpdateStatistic("average-ascent-rate", ascentRate, StatManager.Statistic.DataType.Float, StatManager.Statistic.ModType.Set, StatManager.Statistic.DisplayType.Speed, StatManager.Statistic.ModType.Set) ;
        }
        StatManager.sessionStats.UpdateStatistic("game-time", gameTime, StatManager.Statistic.DataType.Float, StatManager.Statistic.ModType.Set, StatManager.Statistic.DisplayType.Time, StatManager.Statistic.ModType.Add) ;



        // Wins and best time are recorded only on a win, and best time only in modes with a time
        // goal.
        if (win)
        {
            StatManager.sessionStats.UpdateStatistic("wins", 1, StatManager.Statistic.DataType.Int);

            if (gamemode.timeGoal)
            {
                StatManager.sessionStats.UpdateStatistic("best-time", gameTime, StatManager.Statistic.DataType.Float, StatManager.Statistic.ModType.Min, StatManager.Statistic.DisplayType.Time, StatManager.Statistic.ModType.Min);
            }
        }
    }

    /// <summary>
    /// Reports the static dead flag.
    /// </summary>
    public static bool isDead()
    {
        return dead;
    }

    #region GAMELOGIC

    /// <summary>
    /// Switching modes stores the current ascent in the outgoing mode and restores a saved ascent
    /// from the incoming one, if it has one. This lets returning to a mode resume its height.
    /// </summary>
    public void SetGamemode(M_Gamemode mode)
    {
        Debug.Log("Gamemode Set to " + mode);
        gamemode.SavePlayerAscent(playerAscent);
        gamemode = mode;
        
        if(mode.HasSavedPlayerInfo() == true)
        {
            playerAscent = mode.GetSavedPlayerAscent();
        }

        // The base mode changes only when none exists yet or when the new mode is flagged as a
        // base mode. Sub-modes leave RestartScene's target alone.
        if (baseGamemode == null || mode.baseGamemode)
        {
            baseGamemode = gamemode;
        }
    }

    //A scene can be requested to get loaded by many.
    public void LoadScene(string l, bool async = false)
    {
        // The async load is started and not awaited. The scene switches whenever Unity finishes
        // loading it.
        if (async)
        {
            SceneManager.LoadSceneAsync(l);
        }
        else
        {
            SceneManager.LoadScene(l);
        }
    }

    /// <summary>
    /// Console form of the load command. The first argument is the scene name.
    /// </summary>
    public void LoadScene(string[] args)
    {
        SceneManager.LoadScene(args[0]);
    }

    /// <summary>
    /// Loads the main game scene with a tester mode that receives the given level names.
    /// </summary>
    public void LoadLevels(string[] args)
    {
        if (args.Length < 1)
        {
            CommandConsole.Log("Error: Incorrect Formatting. Use level names as arguments, one for each level.", false);
        }
        else
        {
            // Added to the static list, which survives the scene load. The next Awake passes it to
            // the tester mode's Initialize.
            gamemodeArgs.AddRange(args);
            M_Gamemode g = CL_AssetManager.GetGamemodeAsset("GM_Level_Tester");
            SetGamemode(g);
            // Forced here because SetGamemode only replaces the base mode when the new mode is
            // flagged as one. Restarts then stay in the tester mode.
            baseGamemode = g;
            SceneManager.LoadScene("Game-Main");
        }
    }

    /// <summary>
    /// Clears the static death flag and resets the mode to the base before reloading, so the
    /// reloaded scene's Awake starts alive in the base mode.
    /// </summary>
    public void RestartScene()
    {
        dead = false;
        gamemode = baseGamemode;
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }

    /// <summary>
    /// Loading and pausing are tied together: loading sets timeScale to 0 and pauses, and finishing
    /// sets timeScale to 1 and unpauses. Ending a load therefore also ends any pause.
    /// </summary>
    public static void SetLoading(bool b)
    {
        CL_UIManager.SetLoading(b);
        gMan.loading = b;

        if (b)
        {
            Time.timeScale = 0;
            gMan.isPaused = true;
        }
        else
        {
            Time.timeScale = 1;
            gMan.isPaused = false;
        }
    }

    /// <summary>
    /// Updates the first flag with the same name, or appends a new one. With save set, it also
    /// persists the flag through the save data in both cases.
    /// </summary>
    public static void SetGameFlag(string name, bool state, string data = "", bool save = false)
    {
        foreach (SessionFlag f in gMan.sessionFlags)
        {
            if (f.name == name)
            {
                f.state = state;
                f.data = data;
                if (save) StatManager.saveData.SaveFlag(name, state, data);
                return;
            }
        }
        SessionFlag _f = new CL_GameManager.SessionFlag();
        _f.name = name;
        _f.state = state;
        _f.data = data;
        gMan.sessionFlags.Add(_f);

        if (save) StatManager.saveData.SaveFlag(name, state, data);
    }

    /// <summary>
    /// Returns the live flag object, or null when no session flag has that name. Saved flags are
    /// not searched.
    /// </summary>
    public static CL_GameManager.SessionFlag GetGameFlag(string name)
    {
        foreach (SessionFlag f in gMan.sessionFlags)
        {
            if (f.name == name)
            {
                return f;
            }
        }
        return null;
    }

    /// <summary>
    /// The session list takes priority. A session flag that is false returns false even if a saved
    /// flag of the same name is true. Only names missing from the session fall back to saved flags.
    /// </summary>
    public static bool HasActiveFlag(string name)
    {
        foreach (SessionFlag f in gMan.sessionFlags)
        {
            if (f.name == name)
            {
                return f.state;
            }
        }

        // Without save data there is nothing else to check.
        if (StatManager.saveData == null) return false;

        foreach (StatManager.SaveData.SaveFlags s in StatManager.saveData.flags)
        {
            if (s.name == name)
            {
                return s.value;
            }
        }
        return false;
    }

    /// <summary>
    /// Maps state strings to die, win or restart. Unknown strings are logged and otherwise ignored.
    /// </summary>
    public static void ChangeState(string s)
    {
        CommandConsole.Log("State Change: " + s, false);

        switch (s)
        {
            case "die":
                gMan.Die();
                break;

            case "win":
                gMan.Win();
                CommandConsole.Log("Game Ended",false);
                break;

            case "restart":
                gMan.RestartScene();
                break;

            default:
                break;
        }
    }

    /// <summary>
    /// Clamps the count to 0..999. For example, 998 + 5 gives 999 and 3 - 10 gives 0. The bank is
    /// saved only outside competitive mode. Positive additions also add the raw amount to the
    /// running total, so 998 + 5 still adds 5.
    /// </summary>
    public static void AddRoaches(int i)
    {
        roaches = Mathf.Clamp(roaches + i, 0, 999);
        Debug.Log(roaches);

        int totalAddLives = StatManager.GetStatisticInt(StatManager.sessionStats,"total-banked-roaches");
        // if not a competitive mode, save the banked roaches.
        if (SettingsManager.settings.g_competitive == false)
        {
            StatManager.sessionStats.UpdateStatistic("bank-roaches",roaches, StatManager.Statistic.DataType.Int, StatManager.Statistic.ModType.Set, StatManager.Statistic.DisplayType.Default, StatManager.Statistic.ModType.Set);
        }

        // Track total lives.
        if (i > 0)
        {
            StatManager.sessionStats.UpdateStatistic("total-banked-roaches", i, StatManager.Statistic.DataType.Int, StatManager.Statistic.ModType.Add, StatManager.Statistic.DisplayType.Default, StatManager.Statistic.ModType.Add);
        }
    }

    /// <summary>
    /// Loads the banked roach count into the static field. It stays 0 in competitive mode, when the
    /// base mode doesn't save roaches, or when there is no base mode.
    /// </summary>
    private void GrabSavedRoaches()
    {
        if(baseGamemode != null)
        {
            // This local shadows the static field. The last line of the branch copies it across.
            int roaches = 0;
            if (SettingsManager.settings != null && SettingsManager.settings.g_competitive == false && baseGamemode.saveRoaches == true)
            {
                // Hard mode uses a separate bank whose ID has "-hard" appended. For example, an ID
                // of "main" becomes "main-hard".
                roaches = StatManager.saveData.GetRoachBankByID((IsHardmode() ? gamemode.roachBankID + "-hard" : gamemode.roachBankID)).value;
            }
            Debug.Log("Pulling roaches: " + roaches.ToString());
            CL_GameManager.roaches = roaches;
        }
        else
        {
            Debug.Log("No base gamemode found. Resetting roaches.");
            CL_GameManager.roaches = 0;
        }

    }

    /// <summary>
    /// Stores the cap in settings as well as applying it. Update reads the settings value when
    /// restoring focus.
    /// </summary>
    public void SetTargetFramerate(int fps)
    {
        SettingsManager.settings.targetFramerate = fps;
        Application.targetFrameRate = fps;
    }

    /// <summary>
    /// Console form. With no argument it prints the current cap. Otherwise it applies the parsed
    /// value to Application only, without touching settings.
    /// </summary>
    public void SetTargetFramerate(string[] args)
    {
        if (args.Length < 1)
        {
            CommandConsole.Log("Current Framerate is " + Application.targetFrameRate.ToString(), false);
        }
        else
        {
            int t = Application.targetFrameRate;
            // TryParse writes 0 to t on failure, but t is only applied on success.
            if (int.TryParse(args[0], out t))
            {
                Application.targetFrameRate = t;
            }
            else
            {
                CommandConsole.Log("Error: Framerate needs to be an integer", false);
            }
        }
    }

    public FXManager GetFXManager()
    {
        return fxMan;
    }
    #endregion

    #region MUSIC/TRANSITIONS

    //Transition the map. Requires UI Animation
    public void TransitionFade(float waitTime)
    {
        // Starting the coroutine by name means it can be stopped by the same name.
        StartCoroutine("TransitionCoroutine", waitTime);
    }

    IEnumerator TransitionCoroutine(float waitTime)
    {
        lockPlayer = true;
        uiMan.FadeOut();
        // Uses scaled time, so pausing during the transition also delays the fade-in and the
        // unlock.
        yield return new WaitForSeconds(waitTime);
        uiMan.FadeIn();
        lockPlayer = false;
    }

    #endregion

    #region DATA

    
    
    /// <summary>
    /// Returns infinity when there is no player, so any distance check treats the location as out
    /// of range.
    /// </summary>
    public float PlayerDistance(Vector3 location)
    {
        if (localPlayer == null) return Mathf.Infinity;
        return Vector3.Distance(localPlayer.transform.position, location);
    }

    /// <summary>
    /// Returns 0 when there is no player.
    /// </summary>
    public float PlayerHeightDistance(Vector3 location)
    {
        if (!localPlayer) return 0;
        return Mathf.Abs(localPlayer.transform.position.y - location.y);
    }

    public float GetPlayerHeight()
    {
        if (!localPlayer) return 0;
        return localPlayer.transform.position.y;
    }

    /// <summary>
    /// Offset-corrected height, which Update compares against playerAscent. See currentWorldOffset
    /// for a worked example.
    /// </summary>
    public float GetPlayerCorrectedHeight()
    {
        if (!localPlayer) return 0;
        return localPlayer.transform.position.y - currentWorldOffset;
    }

    /// <summary>
    /// With no argument, timescale is reset to 1. Otherwise the first argument becomes the time
    /// scale.
    /// </summary>
    public void TimescaleCommand(string[] args)
    {
        if(args.Length < 1)
        {
            Time.timeScale = 1;
            return;
        }
        Time.timeScale = float.Parse(args[0]);
    }
    

    /// <summary>
    /// Console form of SetWorldOffset. The first argument is the shift amount.
    /// </summary>
    private void OffsetWorldCommand(string[] args)
    {
        if (args.Length < 1)
        {
            CommandConsole.Log("Error: Incorrect Formatting. Height Required.", false);
        }
        else
        {
            float h = float.Parse(args[0]);
            SetWorldOffset(h);
        }
    }
    
    /// <summary>
    /// Shifts the world loader, rescans the A* navigation graph, moves entities and notifies any
    /// offset listener, then adds the amount to currentWorldOffset. Corrected heights stay the same
    /// across the shift. For example, a shift of -100 on a player moving from y = 120 to y = 20
    /// leaves the corrected height at 120.
    /// </summary>
    public void SetWorldOffset(float amount)
    {
        if (WorldLoader.initialized == true)
        {
            WorldLoader.instance.SetOffset(amount);
        }

        // SCUFFED!
        if (AstarPath.active != null)
        {
            AstarPath.active.Scan();
        }

        GameEntity.OffsetEntities(amount);
        
        if(DarkMachineFunctions.offsetAction != null)
        {
            DarkMachineFunctions.offsetAction.Invoke(amount);
        }

        currentWorldOffset += amount;
    }

    /// <summary>
    /// Passes the shake amount to the player's camera root.
    /// </summary>
    public void ShakeCam(float amount)
    {
        localPlayer.camRoot.ShakeCamera(amount);
    }

    /// <summary>
    /// Teleports to the position only, without a rotation.
    /// </summary>
    public void TeleportPlayer(Vector3 pos)
    {
        localPlayer.Teleport(pos);
    }

    public void TeleportPlayer(Vector3 pos, Quaternion rot)
    {
        localPlayer.Teleport(pos, rot);
    }

    /// <summary>
    /// Expects three coordinates, such as teleportplayer 0 50 0. Extra arguments are ignored.
    /// </summary>
    public void TeleportPlayer(string[] args)
    {
        if (args.Length < 3)
        {
            CommandConsole.Log("Error: Incorrect Formatting. Use teleportplayer x y z.",false);
        }
        else
        {
            float x = float.Parse(args[0]);
            float y = float.Parse(args[1]);
            float z = float.Parse(args[2]);
            localPlayer.Teleport(new Vector3(x, y, z));
        }
    }

    public void SetRoaches(string[] args)
    {
        if (args.Length < 1)
        {
            CommandConsole.Log("Error: Incorrect Formatting. Use setroaches X", false);
        }
        else
        {
            // Assigns directly, skipping AddRoaches' clamp and statistics.
            roaches = int.Parse(args[0]);
        }
    }

    public float GetGameTime()
    {
        return gameTime;
    }

    /// <summary>
    /// Returns the current mode's name by default. With mainMode set, it returns the base mode's
    /// name instead.
    /// </summary>
    public static string GetGamemodeName(bool includeOptions = true, bool mainMode = false)
    {
        string name = gamemode.GetGamemodeName(includeOptions);
        if (mainMode == true)
        {
            name = gMan.baseGamemode.GetGamemodeName(includeOptions);
            Debug.Log("Getting the main mode: " + name);
        }
        return name;
    }

    public static M_Gamemode GetCurrentGamemode()
    {
        return gamemode;
    }

    public static M_Gamemode GetBaseGamemode()
    {
        return gMan.baseGamemode;
    }

    /// <summary>
    /// Stops or resumes the clock in Update, which also stops or resumes ascent-rate updates.
    /// </summary>
    public void SetTimerState(bool b)
    {
        runTimer = b;
    }

    public float GetPlayerAscent()
    {
        return playerAscent;
    }

    /// <summary>
    /// Reads the loading flag through the static instance.
    /// </summary>
    public static bool IsLoading()
    {
        return gMan.loading;
    }
    #endregion

    #region DEBUG
    /// <summary>
    /// Lists every non-item entity, but item entities only when their item data is unlocked.
    /// </summary>
    public void ListEntities(string[] args)
    {
        foreach (GameEntity e in gameEntityPrefabs)
        {
            Item_Object item = e.GetComponent<Item_Object>();

            if(item == null || (item != null && item.itemData.IsUnlocked() == true))
            {
                CommandConsole.Log("Game Entity : " + e.name.ToLower(), false);
            }
        }
    }

    /// <summary>
    /// Levels without an M_Level component are always listed. Those with one are listed only when
    /// showInLevelList is set.
    /// </summary>
    public void ListLevels(string[] args)
    {
        foreach (GameObject e in CL_AssetManager.GetFullCombinedAssetDatabase().levelPrefabs)
        {
            // Missing component is a level without the M_Level component... We still want to list these. 
            M_Level lvl = e.GetComponent<M_Level>();
            if (lvl == null)
            {
                CommandConsole.Log("Level : " + e.name.ToLower(), false);
            }
            else
            {
                if (lvl.showInLevelList == true)
                {
                    CommandConsole.Log("Level : " + e.name.ToLower(), false);
                }
            }
        }
    }

    /// <summary>
    /// With no argument the flag toggles. Otherwise the argument is parsed, and on failure the flag
    /// is left unchanged.
    /// </summary>
    public void NoTarget(string[] args)
    {
        if (args.Length < 1)
        {
            noTarget = !noTarget;
        }
        else
        {
            bool b;
            if(bool.TryParse(args[0], out b) == true)
            {
                noTarget = Convert.ToBoolean(args[0]);
            }
            else
            {
                CommandConsole.Log("Unable to parse " + args[0] + " arg needs to be a boolean (true/false/0/1).",false);
                return;
            }
        }
        CommandConsole.Log("Notarget set to " + noTarget.ToString(), false);
    }

    /// <summary>
    /// Lists session flags only. Saved flags not copied into the session don't appear.
    /// </summary>
    private void ListFlags(string[] obj)
    {
        foreach (SessionFlag f in sessionFlags)
        {
            CommandConsole.Log(string.Format("Flag: {0} -- {1}", f.name, f.state), false);
        }
    }

    /// <summary>
    /// Spawns a named prefab where the main camera's forward ray hits, rotated to face along the
    /// hit surface's normal.
    /// </summary>
    public void SpawnEntity(string[] args)
    {
        if (args.Length < 1)
        {
            CommandConsole.Log("Entity Must Have Name.", false);
        }
        else
        {
            // Matches case-insensitively through the lowercase keys built in Start.
            if (entityPrefabDictionary.ContainsKey(args[0].ToLower()) == false)
            {
                CommandConsole.Log("No entity with the name '" + args[0] + "' exists.", false);
            }
            else
            {
                RaycastHit hit;

                // Without a hit, the prefab appears one unit in front of the camera with no
                // rotation.
                Vector3 hitPoint = Camera.main.transform.position + Camera.main.transform.forward;
                Quaternion normalRot = Quaternion.identity;

                if (Physics.Raycast(Camera.main.transform.position, Camera.main.transform.forward, out hit, Mathf.Infinity))
                {
                    hitPoint = hit.point;
                    normalRot = Quaternion.LookRotation(hit.normal);

                    GameEntity entity = Instantiate(entityPrefabDictionary[args[0].ToLower()], hitPoint, normalRot);

                    // Pushes the entity out along the surface normal by its collider's
                    // half-diagonal. For example, a 2×2×2 box has extents (1,1,1) and moves out
                    // about 1.73 units, which keeps it from spawning inside the surface.
                    if (entity.spawnWithBounds == true) {
                        Collider col = entity.GetComponent<Collider>();
                        if (col != null)
                        {
                            Bounds b = col.bounds;
                            Vector3 offset = hit.normal * (b.extents.magnitude);

                            entity.transform.position += offset;
                        }
                    }
                }
                else
                {
                    Instantiate(entityPrefabDictionary[args[0].ToLower()].gameObject, hitPoint, normalRot);
                }
            }
        }
    }

    /// <summary>
    /// Spawns the chaser 40 units below the player. The first argument picks speed and growth rate
    /// from 0 to 4, and 5 destroys it at once.
    /// </summary>
    public void SpawnJack(string[] args)
    {
        if(args.Length == 0 || args[0] == "")
        {
            CommandConsole.Log("Incorrect Format, include difficulty:\n<color=green>0 (EASY)</color>, 1 (NORMAL), <color=yellow>2 (HARD)</color>, <color=red>3 (NIGHTMARE)</color>. \nExample: punishme 3", false);
            return;
        }

        // The chaser prefab is looked up by asset name through the asset manager.
        GameObject jackPrefab = CL_AssetManager.GetAssetGameObject("DEN_Jack");

        GameObject jackObject = GameObject.Instantiate(jackPrefab, ENT_Player.playerObject.transform.position + Vector3.up * -40, Quaternion.identity);
        int diff = int.Parse(args[0]);
        DEN_SimpleChaseKiller jack = jackObject.GetComponent<DEN_SimpleChaseKiller>();

        // Higher levels raise both the start speed and its growth rate. Levels 3 and 4 also turn
        // on ignoreCollisions.
        switch (diff)
        {
            case 0:
                jack.speedIncreaseRate = 0;
                jack.speed = 3;
                CommandConsole.Log("Jack Difficulty: <color=green>EASY</color>", false);
                break;
            case 1:
                jack.speedIncreaseRate = 0.005f;
                jack.speed = 5;
                CommandConsole.Log("Jack Difficulty: MEDIUM", false);
                break;
            case 2:
                jack.speedIncreaseRate = 0.01f;
                jack.speed = 7;
                CommandConsole.Log("Jack Difficulty: <color=yellow>HARD</color>", false);
                break;
            case 3:
                jack.speedIncreaseRate = 0.03f;
                jack.speed = 7;
                jack.ignoreCollisions = true;
                CommandConsole.Log("Jack Difficulty: <color=red>NIGHTMARE</color>", false);
                break;
            case 4:
                jack.speedIncreaseRate = 0.06f;
                jack.speed = 10;
                jack.ignoreCollisions = true;
                CommandConsole.Log("Jack <color=purple>SECRET</color> Difficulty: <color=purple>ULTRA-NIGHTMARE</color>\n<color=red>Good Luck. You will need it.</color>", false);
                break;
            // Level 5 removes the spawned object right away, though the closing message below
            // still prints.
            case 5:
                Destroy(jackObject);
                CommandConsole.Log("<color=purple>NO. WHY.</color> Go seek help. Please.", false);
                break;
        }

        CommandConsole.Log("<color=grey>Spawned the little freaky guy.</color> <color=red>Run.</color>", false);
    }
    #endregion


    #region KILLING FUNCTIONALITY


    /// <summary>
    /// Exposes the reviving flag set by DelayDeath.
    /// </summary>
    public bool IsReviving()
    {
        return reviving;
    }

    /// <summary>
    /// Revive sequence: play the death sound, slow time, fade in the revive overlay, load the disk
    /// save, restore gravity and time, wait for the world to load, then fade the overlay out and
    /// award the revive achievement.
    /// </summary>
    IEnumerator DelayDeath(CL_SaveManager.SaveState save)
    {
        // Blocks pause input in Update for the rest of the sequence.
        reviving = true;

        localPlayer.clipHandler.GetGroup("player").GetSet("death").Play();
        Time.timeScale = 0.1f;
        uiMan.reviveGroup.gameObject.SetActive(true);

        
        // The current generator is cleared before the save is loaded.
        WorldLoader.instance.ClearCurrentGenerator();
        localPlayer.SetGravityMult(1f);
        localPlayer.SetGravity(true);
        
        // The wait is in real time because timeScale is 0.1.
        yield return new WaitForSecondsRealtime(1f);
        float fadeSpeed = 0.5f;
        AudioSource src = CL_UIManager.instance.reviveGroup.GetComponent<AudioSource>();
        // Locks the player until after the save has loaded.
        localPlayer.Lock();
        
        // Raises alpha by 0.5 per real second, so the overlay fades in over about two seconds
        // while its audio rises at half that rate.
        while (uiMan.reviveGroup.alpha < 1)
        {
            src.volume += Time.unscaledDeltaTime * fadeSpeed * 0.5f;
            uiMan.reviveGroup.alpha += Time.unscaledDeltaTime * fadeSpeed;
            
            yield return null;
        }

        // Plays this object's own audio source at the moment the save loads.
        GetComponent<AudioSource>().Play();
        CL_SaveManager.LoadSave(save);
        localPlayer.SetGravityMult(1f);
        localPlayer.SetGravity(true);
        // Clears the death flag and restores normal time right after loading, so Update resumes
        // scoring from the loaded state.
        dead = false;
        Time.timeScale = 1;
        localPlayer.UnLock();
        yield return new WaitForSecondsRealtime(0.5f);
        
        // Waits for the world loader to finish building the loaded save before the overlay fades
        // out.
        if (WorldLoader.initialized == true)
        {
            while (!WorldLoader.isLoaded)
            {
                yield return null;
            }
        }

        // Pausing is allowed again during the fade-out.
        reviving = false;
        // Fades the overlay and its audio out at one unit per real second.
        while (uiMan.reviveGroup.alpha > 0)
        {
            uiMan.reviveGroup.alpha -= Time.unscaledDeltaTime;
            src.volume -= Time.unscaledDeltaTime * 1;
            yield return null;
        }

        reviving = false;
        lockPlayer = false;
        localPlayer.SetGravityMult(1f);
        localPlayer.SetGravity(true);
        // Clears the bloodied vignette and other vignettes along with the overlay, so no death
        // effects remain visible.
        CL_UIManager.instance.SetVignetteTarget("bloodied", 0);
        uiMan.reviveGroup.alpha = 0;
        uiMan.reviveGroup.gameObject.SetActive(false);
        uiMan.ResetVignettes();

        // The revive achievement is awarded only after a full revive.
        CL_AchievementManager.SetAchievementValue("ACH_REVIVE", true);

        // After a further real-time second, gravity is turned on once more.
        yield return new WaitForSecondsRealtime(1f);

        localPlayer.SetGravity(true);
    }

    /// <summary>
    /// Builds a pool of tip lists and returns one tip from a randomly chosen list. Each list has
    /// the same chance regardless of its size, so with the general list, a death-type list and one
    /// level list, each has a 1 in 3 chance.
    /// </summary>
    public string GetReleventTip()
    {
        List<TipList> tips = new List<TipList>();

        // The general list always goes in first, so the pool is never empty when Random.Range
        // picks from it.
        tips.Add(generalTips);

        if(curDeathType != null && curDeathType.tipList != null)
        {
            tips.Add(curDeathType.tipList);
        }

        // If a player died to something besides what they were "supposed" to...
        if (localPlayer != null && curDeathType != null && localPlayer.GetLastHitSource() != curDeathType.name)
        {
            // When the player's last hit source differs from the chosen death type, the first
            // death type matching that source adds its tips.
            foreach(DeathType d in deathTypes)
            {
                if(localPlayer.GetLastHitSource() == d.name && d.tipList != null)
                {
                    tips.Add(d.tipList);
                    break;
                }
            }
        }

        // The current level's region and level tips are added only when the world loader is
        // initialized and has a current level.
        if(WorldLoader.initialized && WorldLoader.instance.GetCurrentLevel() != null)
        {
            if(WorldLoader.instance.GetCurrentLevel().level.subRegion != null && WorldLoader.instance.GetCurrentLevel().level.subRegion.tips != null)
            {
                tips.AddRange(WorldLoader.instance.GetCurrentLevel().level.subRegion.tips);
            }

            if(WorldLoader.instance.GetCurrentLevel().level.tips != null)
            {
                tips.AddRange(WorldLoader.instance.GetCurrentLevel().level.tips);
            }
        }

        // Random.Range with integers excludes the upper bound, so the index always falls inside
        // the list.
        return tips[UnityEngine.Random.Range(0, tips.Count)].GetTip();
    }
    #endregion




    public float GetPlayerAscentRate()
    {
        return ascentRate;
    }

    /// <summary>
    /// Lets other code set the clock directly, which also changes the ascent rate computed from it.
    /// </summary>
    internal void SetGameTime(float f)
    {
        this.gameTime = f;
    }

    #region SAFE


    /// <summary>
    /// Returns true only when a manager exists, the safe flag is set and a player object exists.
    /// </summary>
    public static bool IsSafe()
    {
        if (gMan == null || gMan.isSafe == false || ENT_Player.playerObject == null)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Sets the flag and shows or hides the safe-area text to match it.
    /// </summary>
    public static void SetSafe(bool b)
    {
        if(gMan != null)
        {
            gMan.isSafe = b;
        }
        if (gMan.isSafe == true)
        {
            CL_UIManager.instance.safeAreaText.Show();
        }
        else
        {
            CL_UIManager.instance.safeAreaText.Hide();
        }
    }
    #endregion

    /// <summary>
    /// Achievements require both the current mode and the base mode to allow them. This means a
    /// sub-mode entered through SetGamemode can't enable them on its own.
    /// </summary>
    public static bool AreAchievementsAllowed()
    {
        if (gamemode.allowAchievements == true && gMan.baseGamemode.allowAchievements == true)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// With no current mode, the player's hard setting alone decides. Otherwise the mode must also
    /// allow hard mode.
    /// </summary>
    public static bool IsHardmode()
    {
        if(GetCurrentGamemode() == null)
        {
            return SettingsManager.settings.g_hard;
        }
        return GetCurrentGamemode().allowHardmode && SettingsManager.settings.g_hard;
    }
}
