/*
 * Drives the game's menu, HUD, settings and UI widget code through scripted frames and checks the
 * visible results and the files written to disk. Each test first calls StartAt, which clears
 * static state that outlives a scene reset and then loads a scene. Input arrives in two ways:
 * World.Type commands, which click, set widgets or run console lines, and stubbed keys or input
 * actions that Press and Tap hold for one frame. Game.Step advances frames so per-frame code runs.
 * Restarts are simulated with Game.Quit followed by Game.Setup and Game.Load, after which settings
 * and bindings are read back from disk.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Host;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

public class MenusTests
{
    // Settings are static in the game and outlive a scene reset: start each test from the defaults.
    static void StartAt(string scene)
    {
        // Clearing the static refresh delegate drops subscriptions from objects of the previous
        // test's scene, which would otherwise stay attached to it.
        SettingsManager.settings = null;
        SettingsManager.SettingsRefreshUpdate = null;
        // Another test's computer may be left in use, which blocks pausing.
        OS_Manager.inUse = false;
        World.Start(scene);
    }

    /// <summary>
    /// Passing true includes inactive objects, so panels and toggles that start hidden can still be
    /// found; the call returns one object of the type.
    /// </summary>
    static T Find<T>() where T : Object => Object.FindObjectOfType<T>(true);

    // Play, then the mode's capsule, as a player clicks them.
    static UI_GamemodeScreen_Panel OpenMode()
    {
        World.Type("click Play");
        World.Type("click GM_Ascend");
        // The panel is looked up under the "standard" key of the active panels, not under the name
        // of the clicked capsule.
        return UI_GamemodeScreen.instance.activePanels["standard"];
    }

    static void ToMainMenu()
    {
        // The pause menu's MainMenu button leaves the run, and the 60 frames give the menu scene
        // time to load before the caller continues.
        World.Type("press Pause");
        World.Type("click MainMenu");
        Game.Step(60);
    }

    /// <summary>
    /// GameObject.Find only sees active objects, so this reaches only widgets that are showing at
    /// the time; with no object of that name it returns null and GetComponent then throws.
    /// </summary>
    static T Named<T>(string name) => GameObject.Find(name).GetComponent<T>();

    [Fact]
    public void ModeSelection_StartsContinuesAndDeletesTheModesRun()
    {
        StartAt(Game.MainMenu);
        // The first gamemode button found is expected to be the Ascend capsule, titled in upper
        // case.
        Assert.Equal("ASCEND", Find<UI_Gamemode_Button>().title.text);

        UI_GamemodeScreen_Panel panel = OpenMode();
        Assert.True(panel.gameObject.activeInHierarchy);
        // On a fresh start the mode has no session, so the save objects at index 0 stay hidden.
        Assert.False(panel.hasSaveObjects[0].activeSelf);
        World.Type("click NewRun");
        // 180 frames give the new run time to load GameMain and show the mode's header.
        Game.Step(180);
        Assert.Equal(Game.GameMain, SceneManager.GetActiveScene().name);
        Assert.Contains(World.Screen, l => l == "[header] ASCEND");

        // Saving by hand writes the mode's session file, which the next menu visit detects.
        CL_SaveManager.instance.SaveSession(true);
        string file = World.DataFile("Sessions/ascend-save.session");
        Assert.True(File.Exists(file));
        ToMainMenu();

        panel = OpenMode();
        Assert.True(panel.hasSaveObjects[0].activeSelf);
        Assert.StartsWith("Continue: ", panel.continueButtonText.text);
        // Continuing loads the stored session rather than starting a new run, and the
        // isSessionSave flag reports it.
        World.Type("click Continue");
        Game.Step(180);
        Assert.True(CL_SaveManager.isSessionSave);

        ToMainMenu();
        panel = OpenMode();
        // Deleting removes the session file at once, with no frame step needed.
        World.Type("click Delete");
        Assert.False(File.Exists(file));
        World.Type("click Back");
        Assert.False(panel.gameObject.activeInHierarchy);
        // Reopening the capsule after Back shows the panel with its save objects hidden again,
        // since no file remains.
        World.Type("click GM_Ascend");
        Assert.False(panel.hasSaveObjects[0].activeSelf);
    }

    /// <summary>
    /// Each widget is a bare new GameObject in the active scene; callers add the components they
    /// need.
    /// </summary>
    static GameObject Widget(string name) => new GameObject(name);

    [Fact]
    public void SettingsWidgets_ChangeSettingsJson_AndApplyIt()
    {
        StartAt(Game.MainMenu);
        int timerOff = 0;
        // The event follows g_timer; with the timer off by default, its inactive event fires once
        // within the first two frames.
        UT_SettingEvent ev = Widget("TimerEvent").AddComponent<UT_SettingEvent>();
        ev.settingName = "g_timer";
        ev.inactiveEvent.AddListener(() => timerOff++);
        // A bare object scaled by the UIScale setting; its localScale shows the change made below.
        Transform scaled = Widget("Scaled").AddComponent<UI_UIScaleToSettings>().transform;
        Game.Step(2);
        Assert.Equal(1, timerOff);
        // The defaults, before any change: the master volume label and the music slider both show
        // 0.75.
        Assert.Equal("0.75", Named<TMPro.TMP_Text>("MasterVolumeText").text);
        Assert.Equal(0.75f, Named<Slider>("MusicVolume").value);
        // A first start has no refresh rate saved yet when the menu opens: the current mode is
        // added after the listed ones and chosen.
        Assert.Equal(3, Named<TMPro.TMP_Dropdown>("Resolution").value);

        World.Type("click Settings");
        // Each line sets one named widget as a player would; clicking Voice advances the voice
        // option by one.
        foreach (string line in new[] { "set MusicVolume 0", "set MasterVolume 0.5", "set UIScale 0.5", "set VSync false", "set Crosshair 1", "click Voice", "set Resolution 0" })
        {
            World.Type(line);
        }

        // GetFloat reports the exposed mixer parameter in decibels through its out argument, and
        // after these changes the test expects -80.
        Object.FindObjectOfType<SettingsManager>().musicMixer.GetFloat("MasterVolume", out float db);
        Assert.Equal(-80f, db);
        Assert.Equal("0.5", Named<TMPro.TMP_Text>("MasterVolumeText").text);
        Assert.Equal(0, QualitySettings.vSyncCount);
        // The label reads "Voice 2" while the saved voice value checked below is 1.
        Assert.Equal("Voice 2", Named<TMPro.TMP_Text>("VoiceText").text);
        Assert.Equal(0.5f, scaled.localScale.x);
        Assert.Equal(0.6f, Named<CanvasScaler>("Canvas").scaleFactor, 3);
        // Quitting writes settings.json, which is parsed back into the settings type so each
        // stored field can be checked.
        Game.Quit();
        SettingsManager.GameSettings saved = JsonUtility.FromJson<SettingsManager.GameSettings>(File.ReadAllText(World.DataFile("settings.json")));
        Assert.Equal(0f, saved.musicVolume);
        Assert.Equal(0.5f, saved.masterVolume);
        Assert.Equal(0.5f, saved.UIScale);
        Assert.False(saved.vsync);
        Assert.Equal(1, saved.crosshair);
        Assert.Equal(1, saved.voice);
        // Resolution option 0 is saved as 1280 by 720.
        Assert.Equal(1280, saved.screenResX);
        Assert.Equal(720, saved.screenResY);
    }

    [Fact]
    public void KeyBindings_AreSavedAndRestored()
    {
        StartAt(Game.MainMenu);
        // Overrides binding 0 of the Jump action in the live PlayerInput, then quits so the
        // override is written out.
        InputAction jump = Object.FindObjectOfType<UnityEngine.InputSystem.PlayerInput>().actions.FindAction("Jump");
        jump.ApplyBindingOverride(0, "<Keyboard>/j");
        Game.Quit();

        // Setup and Load stand in for a relaunch; the new PlayerInput must pick up the override
        // from storage.
        Game.Setup();
        Game.Load(Game.MainMenu);
        jump = Object.FindObjectOfType<UnityEngine.InputSystem.PlayerInput>().actions.FindAction("Jump");
        // effectivePath reports the override in place of the default path.
        Assert.Equal("<Keyboard>/j", jump.bindings[0].effectivePath);
        World.Type("click Settings");
        // ResetBindings clears the override, and after another relaunch binding 0 has no override
        // path at all.
        World.Type("click ResetBindings");
        Game.Quit();
        Game.Setup();
        Game.Load(Game.MainMenu);
        Assert.Null(Object.FindObjectOfType<UnityEngine.InputSystem.PlayerInput>().actions.FindAction("Jump").bindings[0].overridePath);
    }

    static void Press(KeyCode key)
    {
        // The key is held for exactly one frame and released on the next, so code that checks for
        // a key-down sees a single press.
        Input.StubPressKey(key);
        Game.Step();
        Input.StubReleaseKey(key);
        Game.Step();
    }

    [Fact]
    public void Hud_TimerAscentVignettesAndDebugKeys()
    {
        StartAt(Game.GameMain);
        CL_UIManager ui = CL_UIManager.instance;
        // A text object carrying UT_Framerate displays the measured rate; after the steps below
        // the test expects "60 FPS".
        UT_Framerate fps = new GameObject("Fps").AddComponent<TMPro.TextMeshProUGUI>().gameObject.AddComponent<UT_Framerate>();
        Game.Step(60);
        // The timer text is already counting while the timer object itself is still hidden.
        Assert.Matches(@"^00:0\d:\d\d$", ui.timer.text);
        Assert.False(ui.timer.gameObject.activeSelf);
        Assert.Contains("Ascent: ", ui.ascentTracker.text);

        // The test checks only the combined result of these four keys: the timer, the ascent
        // tracker's parent and the debug menu all become visible.
        Press(KeyCode.F3);
        Press(KeyCode.F4);
        Press(KeyCode.F5);
        Press(KeyCode.Tab);
        Game.Step(20);
        Assert.True(ui.timer.gameObject.activeSelf);
        Assert.True(ui.ascentTracker.transform.parent.gameObject.activeSelf);
        Assert.True(ui.debugMenu.gameObject.activeSelf);
        Assert.Equal("60 FPS", fps.GetComponent<TMPro.TMP_Text>().text);
        // A further F5 sets the static debug flag, and the one after it hides the debug menu
        // again.
        Press(KeyCode.F5);
        Assert.True(CL_UIManager.debug);
        Press(KeyCode.F5);
        Assert.False(ui.debugMenu.gameObject.activeSelf);
        // The ascent tracker flag is static, so it is turned back off before the test moves on.
        CL_UIManager.ascentTrackerActive = false;

        // A vignette eases toward its target over unscaled time.
        ui.SetVignetteTarget("whiteout", 1);
        // Sixty frames leave the whiteout vignette partway to its target of 1, with alpha between
        // 0.5 and 0.8.
        Game.Step(60);
        float a = ui.vignettes.Find(v => v.name == "whiteout").image.color.a;
        Assert.InRange(a, 0.5f, 0.8f);

        // A flash with an image shows that image.
        Sprite splash = Sprite.Create(null, new Rect(0, 0, 1, 1), Vector2.zero);
        ui.FlashVignetteImage("hurt", splash);
        Game.Step(1);
        Assert.Same(splash, ui.vignettes.Find(v => v.name == "hurt").image.sprite);
    }

    [Fact]
    public void PauseTimescaleFramerateAndFreecam()
    {
        StartAt(Game.GameMain);
        World.Type("press Pause");
        Assert.Equal(0f, Time.timeScale);
        Assert.True(CL_GameManager.gMan.pauseMenu.activeSelf);
        World.Type("click Resume");
        Assert.Equal(1f, Time.timeScale);
        Assert.False(CL_GameManager.gMan.pauseMenu.activeSelf);

        // Cheats are switched on first, and the console commands after it run with cheats enabled.
        World.Type("cheats true");
        World.Type("timescale 0.5");
        Assert.Equal(0.5f, Time.timeScale);
        // timescale with no argument sets the scale back to 1.
        World.Type("timescale");
        Assert.Equal(1f, Time.timeScale);
        World.Type("targetframerate 30");
        // World.Type returns the console's reply, so the reply text can be checked.
        Assert.Contains("Current Framerate is 30", World.Type("targetframerate"));

        Assert.Contains("Free Camera set to True", World.Type("freecam"));
        Assert.True(CL_GameManager.gMan.freecam);
        Transform cam = Object.FindObjectOfType<DebugCameraController>().transform;
        Vector3 from = cam.position;
        // Holding the Fly action at (0, 1) for 30 frames moves the debug camera upward; the value
        // is zeroed afterwards so later frames stop moving it.
        Object.FindObjectOfType<PlayerInput>().actions.FindAction("Fly").StubSetValue(new Vector2(0, 1));
        Game.Step(30);
        Assert.True(cam.position.y > from.y);
        Object.FindObjectOfType<PlayerInput>().actions.FindAction("Fly").StubSetValue(Vector2.zero);
        // Without an argument freecam turned the camera on here; with false it turns it off.
        Assert.Contains("Free Camera set to False", World.Type("freecam false"));

        ToMainMenu();
        Assert.Equal(Game.MainMenu, SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void HardAndCompetitiveToggles_ShowTheirObjects_OnlyAfterTheAbyss()
    {
        StartAt(Game.MainMenu);
        OpenMode();
        // Both mode objects are found even while hidden, through the Find helper that includes
        // inactive objects.
        GameObject hardOnly = Find<UT_HardModeEnable>().gameObject;
        GameObject competitiveOnly = Find<UT_CompetitiveModeEnable>().gameObject;
        // A widget with disable set shows while hard mode is off, the reverse of the scene's
        // hard-only object; it is configured while inactive so its enable code sees the flag.
        GameObject notHard = Widget("NotHard");
        notHard.SetActive(false);
        notHard.AddComponent<UT_HardModeEnable>().disable = true;
        notHard.SetActive(true);
        Game.Step(2);
        Assert.False(hardOnly.activeSelf);
        Assert.True(notHard.activeSelf);

        // Locked until ACH_ABYSS: the refresh turns the setting back off.
        World.Type("set Hard true");
        Assert.False(SettingsManager.settings.g_hard);
        Assert.False(hardOnly.activeSelf);

        // With ACH_ABYSS set, the same commands take effect and the visible objects follow the
        // settings at once, without a frame step.
        CL_AchievementManager.SetAchievementValue("ACH_ABYSS", true);
        World.Type("set Hard false");
        World.Type("set Hard true");
        World.Type("set Competitive true");
        Assert.True(hardOnly.activeSelf);
        Assert.False(notHard.activeSelf);
        Assert.True(competitiveOnly.activeSelf);
        // Turning hard off again swaps the two hard-mode objects back.
        World.Type("set Hard false");
        Assert.False(hardOnly.activeSelf);
        Assert.True(notHard.activeSelf);
    }

    [Fact]
    public void Menu_ScreensPagesLockedCapsulesAndVersion()
    {
        StartAt(Game.MainMenu);
        UI_Menu menu = Find<UI_Menu>();
        UI_MenuButton play = menu.GetComponentInChildren<UI_MenuButton>();
        // The interactable flag of the screen's CanvasGroup marks that screen as the open one.
        CanvasGroup select = play.screen.GetComponent<CanvasGroup>();
        Assert.False(select.interactable);
        World.Type("click Play");
        Assert.True(select.interactable);
        // Opening a screen makes the main menu's own group non-interactive, and Back reverses
        // both.
        Assert.False(menu.GetComponent<CanvasGroup>().interactable);
        World.Type("click Back");
        Assert.True(menu.GetComponent<CanvasGroup>().interactable);
        Assert.False(select.interactable);

        GameObject locked = Widget("Locked");
        locked.AddComponent<Button>();
        locked.AddComponent<CanvasGroup>();
        // A capsule locked behind ACH_ABYSS, along with the Button and CanvasGroup it drives.
        locked.AddComponent<UI_CapsuleButton>().unlockAchievement = "ACH_ABYSS";
        // Three pages share one title, so the header differs only by position, as in "Tips (1/3)".
        UI_PageHolder pages = Widget("Pages").AddComponent<UI_PageHolder>();
        pages.pageTitle = pages.gameObject.AddComponent<TMPro.TextMeshProUGUI>();
        for (int i = 0; i < 3; i++)
        {
            UI_Page page = Widget("Page" + i).AddComponent<UI_Page>();
            page.title = "Tips";
            pages.pages.Add(page);
        }
        TMPro.TMP_Text version = Widget("Version").AddComponent<TMPro.TextMeshProUGUI>();
        // The version component is added while inactive, so it fills the text on activation with
        // "beta" appended.
        version.gameObject.SetActive(false);
        version.gameObject.AddComponent<UI_VersionText>().append = "beta";
        version.gameObject.SetActive(true);
        Game.Step(2);
        Assert.False(locked.GetComponent<Button>().interactable);
        // While locked the capsule is half transparent and not clickable; one frame after the
        // achievement is set it becomes clickable.
        Assert.Equal(0.5f, locked.GetComponent<CanvasGroup>().alpha);
        CL_AchievementManager.SetAchievementValue("ACH_ABYSS", true);
        Game.Step();
        Assert.True(locked.GetComponent<Button>().interactable);

        Assert.Equal("Tips (1/3)", pages.pageTitle.text);
        // PreviousPage from the first page wraps to the last, going from 1/3 to 3/3, which shows
        // page index 2 and hides index 0.
        pages.PreviousPage();
        Assert.Equal("Tips (3/3)", pages.pageTitle.text);
        Assert.True(pages.pages[2].gameObject.activeSelf);
        Assert.False(pages.pages[0].gameObject.activeSelf);
        // The version text ends with the appended word followed by a bracketed suffix.
        Assert.EndsWith("] beta [steam]", version.text);

        // LoadScene on the menu manager switches the active scene within two frames.
        Find<MenuManager>().LoadScene(Game.GameMain);
        Game.Step(2);
        Assert.Equal(Game.GameMain, SceneManager.GetActiveScene().name);
    }

    static Sprite Art(string name)
    {
        // A 16 by 16 sprite with a centred pivot, named so that tests can tell sprites apart by
        // name.
        Sprite s = Sprite.Create(null, new Rect(0, 0, 16, 16), new Vector2(0.5f, 0.5f));
        s.name = name;
        return s;
    }

    /// <summary>
    /// For example, Arts("x", 3) gives sprites named x0, x1 and x2, in that order.
    /// </summary>
    static Sprite[] Arts(string prefix, int n) => Enumerable.Range(0, n).Select(i => Art(prefix + i)).ToArray();

    // A challenge mode (test content) with medals at scores 10/20/30, won once with best score 25.
    static M_Gamemode ChallengeWithSave(string name, float score)
    {
        M_Gamemode mode = ScriptableObject.CreateInstance<M_Gamemode>();
        mode.name = "GM_" + name;
        mode.gamemodeName = name;
        mode.unlockAchievement = mode.unlockHint = "";
        // A timed challenge starting at 600, the number from which the medal goal time below is
        // derived.
        GamemodeModule_Challenge challenge = new GamemodeModule_Challenge { useTime = true, startingScore = 600 };
        challenge.medals = new[] { 10f, 20f, 30f }.Select(r => new GamemodeModule_Challenge.Medal { scoreRequirement = r }).ToList();
        mode.gamemodeModule = challenge;
        // The mode is added to the asset database loaded from Resources, and a stat set holding
        // the score and one win is stored under the mode's name in the save data, where the medal
        // code reads it.
        Resources.Load<WKAssetDatabase>("WK_AssetDatabase").gamemodeAssets.Add(mode);
        StatManager.GameStats stats = new StatManager.GameStats();
        stats.UpdateStatistic("score", score, StatManager.Statistic.DataType.Float);
        stats.UpdateStatistic("wins", 1, StatManager.Statistic.DataType.Int);
        StatManager.saveData.UpdateGamemodeStats(name, stats);
        return mode;
    }

    static UI_MedalViewer Viewer(GameObject holder, TMPro.TMP_Text counter, int goal)
    {
        GameObject go = Widget("Medal");
        // Kept inactive until every field is set, so the viewer's activation code sees the holder,
        // the sprites and the goal.
        go.SetActive(false);
        UI_MedalViewer viewer = go.AddComponent<UI_MedalViewer>();
        viewer.medalImage = go.AddComponent<Image>();
        viewer.medalSprites.AddRange(Arts("viewer", 3));
        viewer.gamemodeHolder = holder;
        viewer.counterText = counter;
        // The goal counter is shown only when a counter text is given.
        viewer.showMedalGoal = counter != null;
        viewer.medalGoalLevel = goal;
        go.SetActive(true);
        return viewer;
    }

    [Fact]
    public void Medals_OnTheModeButtonAndViewers_FollowTheSavedScore()
    {
        StartAt(Game.MainMenu);
        // With medals at 10, 20 and 30, a score of 25 passes two requirements, which is rank 2.
        M_Gamemode mode = ChallengeWithSave("CHALLENGE", 25);
        GameObject b = Widget("ChallengeButton");
        // Built while inactive so the button reads its mode and medal fields when it is activated.
        b.SetActive(false);
        b.AddComponent<Image>();
        b.AddComponent<Button>();
        b.AddComponent<UI_CapsuleButton>();
        UI_Gamemode_Button button = b.AddComponent<UI_Gamemode_Button>();
        button.gamemode = mode;
        button.title = Widget("Title").AddComponent<TMPro.TextMeshProUGUI>();
        button.unlockText = Widget("Unlock").AddComponent<TMPro.TextMeshProUGUI>();
        button.showMedals = true;
        button.medals = Arts("button", 3).ToList();
        button.medalImage = Widget("MedalImage").AddComponent<Image>();
        // The medal image starts hidden, and the button shows it for a mode that has earned a
        // medal.
        button.medalImage.gameObject.SetActive(false);
        b.SetActive(true);
        // Rank 2 (score 25 passes 10 and 20): the button shows its second sprite.
        Assert.True(button.medalImage.gameObject.activeSelf);
        Assert.Equal("button1", button.medalImage.sprite.name);

        // With goal 0 and no counter this viewer shows the best medal; its sprite list is indexed
        // by rank, so rank 2 gives viewer2, while the button shows button1.
        UI_MedalViewer best = Viewer(b, null, 0);
        TMPro.TMP_Text goalText = Widget("Goal").AddComponent<TMPro.TextMeshProUGUI>();
        // This viewer targets medal index 1 and writes the time needed for it into the counter
        // text.
        UI_MedalViewer goal = Viewer(b, goalText, 1);
        Game.Step(2);
        Assert.Equal("viewer2", best.medalImage.sprite.name);
        Assert.Equal(Color.white, best.medalImage.color);
        // The goal of medal 1: 600 / 20 seconds.
        Assert.Equal("00:30", goalText.text);
        Assert.Equal("viewer1", goal.medalImage.sprite.name);

        // No save for the mode: rank 0, the first sprite.
        StatManager.saveData.gameModes.Clear();
        // Refresh re-reads the save, and two frames later the sprite reflects the cleared stats.
        best.Refresh();
        Game.Step(2);
        Assert.Equal("viewer0", best.medalImage.sprite.name);

        // Five gold modes earn the achievement when the menu starts.
        for (int i = 0; i < 5; i++)
        {
            // A score of 30 passes all three requirements, so each of these modes holds the top
            // medal; five of them earn the gold achievement but not the platinum one.
            ChallengeWithSave("GOLD" + i, 30);
        }
        // Reloading the menu scene runs the medal achievement check.
        SceneManager.LoadScene(Game.MainMenu);
        Game.Step(2);
        Assert.True(CL_AchievementManager.GetAchievementValue("ACH_CHA_GOLD_5"));
        Assert.False(CL_AchievementManager.GetAchievementValue("ACH_CHA_PLAT_5"));
    }

    [Fact]
    public void Slideshow_CrossFadesThroughTheUnlockedSlides()
    {
        StartAt(Game.MainMenu);
        // The seen-two flag unlocks the third slide, while the second slide's flag is never set.
        StatManager.saveData.SaveFlag("seen-two", true);
        GameObject go = Widget("Slideshow");
        go.SetActive(false);
        UI_GamemodeSlideshowController show = go.AddComponent<UI_GamemodeSlideshowController>();
        show.imageForeground = Widget("Front").AddComponent<Image>();
        show.imageBackground = Widget("Back").AddComponent<Image>();
        // Each slide gets one sprite, named slide0, slide1 or slide2 after its position.
        show.slides = new[] { "", "locked", "seen-two" }.Select((flag, i) => new UI_GamemodeSlideshowController.SlideHolder { unlockFlagID = flag, slideImages = new List<Sprite> { Art("slide" + i) } }).ToList();
        go.SetActive(true);
        Game.Step(2);
        // Two frames after activation the first slide is fully shown on the foreground.
        Assert.Equal("slide0", show.imageForeground.sprite.name);
        Assert.Equal(1f, show.imageForeground.color.a);
        // 150 frames land inside the first cross-fade, with the foreground alpha between 0.3 and
        // 0.8.
        Game.Step(120 + 30);
        // The locked slide is skipped; the next shows under the fading foreground.
        Assert.Equal("slide2", show.imageBackground.sprite.name);
        Assert.InRange(show.imageForeground.color.a, 0.3f, 0.8f);
        // After 180 more frames the cycle has come back to the first slide, again partway through
        // a fade.
        Game.Step(30 + 120 + 30);
        // Then back to the first, fading in on the foreground.
        Assert.Equal("slide0", show.imageForeground.sprite.name);
        Assert.InRange(show.imageForeground.color.a, 0.2f, 0.8f);
    }

    [Fact]
    public void MenuManager_UpgradeDialogueSeedWindowAndQuit()
    {
        StartAt(Game.MainMenu);
        // A save of an older version, without the full game's flag: the menu shows the upgrade dialogue once.
        Game.Quit();
        // An old save with version 2, no modes and no flags, written while the game is quit so the
        // next setup reads it.
        File.WriteAllText(World.DataFile("save.json"), "{\"version\":2,\"gameModes\":[],\"flags\":[]}");
        Game.Setup();
        Game.Load(Game.MainMenu);
        Game.Step(2);
        MenuManager menu = Find<MenuManager>();
        Assert.True(menu.saveUpgradeMenu.GetComponent<CanvasGroup>().interactable);
        Assert.False(menu.menu.GetComponent<CanvasGroup>().interactable);
        // Along with the dialogue, a save-demo.json file is present on disk.
        Assert.True(File.Exists(World.DataFile("save-demo.json")));
        World.Type("click Back");
        Assert.True(menu.menu.GetComponent<CanvasGroup>().interactable);
        // Loading the menu again does not reopen the dialogue, and the main menu stays
        // interactable.
        SceneManager.LoadScene(Game.MainMenu);
        Game.Step(2);
        menu = Find<MenuManager>();
        Assert.True(menu.menu.GetComponent<CanvasGroup>().interactable);

        Input.StubPressKey(KeyCode.LeftShift);
        Input.StubPressKey(KeyCode.S);
        Game.Step();
        // Shift and S without Control leave the seed window closed; adding Control opens it on the
        // next frame.
        Assert.False(menu.seedWindow.activeSelf);
        Input.StubPressKey(KeyCode.LeftControl);
        Game.Step();
        Assert.True(menu.seedWindow.activeSelf);
        foreach (KeyCode k in new[] { KeyCode.LeftShift, KeyCode.S, KeyCode.LeftControl })
        {
            // The stubbed keys are released so they are not held in later frames or tests.
            Input.StubReleaseKey(k);
        }

        World.Type("click Quit");
        Assert.True(StubHost.QuitRequested);
        // Quit asks the host to exit and shuts down the Steam manager; the static flag is then
        // cleared because it would otherwise carry over into other tests.
        Assert.True(SteamManager.hasShutdown);
        SteamManager.hasShutdown = false;
    }

    [Fact]
    public void SafeToggle_FollowsTheSafeFlagAndTheSavedSession()
    {
        StartAt(Game.GameMain);
        GameObject target = Widget("SaveAndQuit");
        GameObject unsafeTarget = Widget("NotSafe");
        GameObject sessionTarget = Widget("Continue");
        // Builds a UI_SafeToggle while inactive, then activates it so it checks its condition with
        // type and invert already set.
        UI_SafeToggle Toggle(GameObject t, UI_SafeToggle.SafeToggleType type, bool invert)
        {
            GameObject go = Widget("Toggle");
            go.SetActive(false);
            UI_SafeToggle toggle = go.AddComponent<UI_SafeToggle>();
            toggle.toggleObject = t;
            toggle.type = type;
            toggle.invertCheck = invert;
            go.SetActive(true);
            return toggle;
        }
        UI_SafeToggle safe = Toggle(target, UI_SafeToggle.SafeToggleType.onSafe, false);
        UI_SafeToggle notSafe = Toggle(unsafeTarget, UI_SafeToggle.SafeToggleType.onSafe, true);
        UI_SafeToggle session = Toggle(sessionTarget, UI_SafeToggle.SafeToggleType.onHasSession, false);
        // At the start the game is not safe and has no session, so only the inverted toggle shows
        // its target.
        Assert.False(target.activeSelf);
        Assert.True(unsafeTarget.activeSelf);
        Assert.False(sessionTarget.activeSelf);

        CL_GameManager.SetSafe(true);
        // Marking the game safe and saving a session change both conditions; each toggle is then
        // cycled off and on so it checks again.
        CL_SaveManager.instance.SaveSession(true);
        foreach (UI_SafeToggle t in new[] { safe, notSafe, session })
        {
            t.gameObject.SetActive(false);
            t.gameObject.SetActive(true);
        }
        Assert.True(target.activeSelf);
        Assert.False(unsafeTarget.activeSelf);
        Assert.True(sessionTarget.activeSelf);
    }

    static void Tap(string action)
    {
        // The same one-frame press as Press, applied to a named action of the active PlayerInput.
        InputAction a = Object.FindObjectOfType<PlayerInput>().actions.FindAction(action);
        a.StubSetPressed(true);
        Game.Step();
        a.StubSetPressed(false);
        Game.Step();
    }

    [Fact]
    public void GamepadWidgets_PressButtonsSelectFirstAndLockPointerUi()
    {
        StartAt(Game.GameMain);
        int backs = 0;
        Button back = Widget("Back").AddComponent<Button>();
        back.onClick.AddListener(() => backs++);
        // Clicks the Back button when UIBackButton fires, and disables the button under a gamepad
        // scheme.
        UI_PressButtonOnInput press = back.gameObject.AddComponent<UI_PressButtonOnInput>();
        press.input = "UIBackButton";
        press.disableButtonIfGamepad = true;
        CanvasGroup pointerOnly = Widget("PointerOnly").AddComponent<CanvasGroup>();
        // Under a gamepad scheme this group becomes non-interactive.
        pointerOnly.gameObject.AddComponent<UI_DisableInteractionOnGamepad>();
        Button first = Widget("First").AddComponent<Button>();
        // With gamepadOnly set, navigation selects this button only under a gamepad scheme.
        first.gameObject.AddComponent<UI_FirstSelect>().gamepadOnly = true;
        Game.Step();
        Tap("UIBackButton");
        // With the default scheme the action clicks the button once, and navigating selects
        // nothing.
        Assert.Equal(1, backs);
        Assert.True(pointerOnly.interactable);
        InputAction navigate = Object.FindObjectOfType<PlayerInput>().actions.FindAction("Navigate");
        navigate.StubSetValue(new Vector2(0, -1));
        Game.Step();
        navigate.StubSetValue(Vector2.zero);
        Assert.Null(UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject);

        // Switching the control scheme to Gamepad changes all three widgets one frame later.
        InputManager.GetPlayerInput().user.ActivateControlScheme("Gamepad");
        Game.Step();
        Assert.False(back.interactable);
        Assert.False(pointerOnly.interactable);
        Tap("UIBackButton");
        // The disabled button ignores the action, so the count stays at 1.
        Assert.Equal(1, backs);
        navigate.StubSetValue(new Vector2(0, -1));
        Game.Step();
        navigate.StubSetValue(Vector2.zero);
        Assert.Same(first.gameObject, UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject);
    }

    [Fact]
    public void TabGroup_ShoulderButtonsStepAndWrap_SkippingDevTabs()
    {
        StartAt(Game.GameMain);
        GameObject go = Widget("Tabs");
        go.SetActive(false);
        UI_TabGroup group = go.AddComponent<UI_TabGroup>();
        go.AddComponent<CanvasGroup>();
        // Any two button actions serve as the shoulder buttons.
        group.tabLeftButton = "Pocket1";
        group.tabRightButton = "Pocket2";
        group.openColor = Color.white;
        group.closeColor = Color.grey;
        // The tabs are in the order Play, Dev, Stats, and only Dev is marked onlyDev.
        foreach (string name in new[] { "Play", "Dev", "Stats" })
        {
            Button b = Widget(name + "Button").AddComponent<Button>();
            b.image = b.gameObject.AddComponent<Image>();
            group.tabs.Add(new UI_TabGroup.Tab { name = name, button = b, tabObject = Widget(name), onlyDev = name == "Dev" });
        }
        go.SetActive(true);
        Game.Step(10);
        Assert.True(group.tabs[0].tabObject.activeSelf);
        Assert.False(group.tabs[2].tabObject.activeSelf);
        // Right from Play skips Dev and opens Stats, whose button takes the open colour; right
        // again wraps to Play, and left from Play wraps back to Stats.
        Tap("Pocket2");
        Assert.True(group.tabs[2].tabObject.activeSelf);
        Assert.False(group.tabs[0].tabObject.activeSelf);
        Assert.Equal(Color.white, group.tabs[2].button.image.color);
        Tap("Pocket2");
        Assert.True(group.tabs[0].tabObject.activeSelf);
        Tap("Pocket1");
        Assert.True(group.tabs[2].tabObject.activeSelf);
        // Clicking a tab's own button opens that tab directly.
        group.tabs[0].button.onClick.Invoke();
        Assert.True(group.tabs[0].tabObject.activeSelf);
    }

    [Fact]
    public void DebugTools_ScrawlScalerAndBuildToggle()
    {
        StartAt(Game.GameMain);
        UT_DebugController debug = Widget("Debug").AddComponent<UT_DebugController>();
        // Each toggle is called twice to put noclip and fullbright back, because both are held in
        // static state.
        debug.ToggleNoclip();
        Assert.True(ENT_Player.playerObject.noclip);
        debug.ToggleNoclip();
        Assert.False(ENT_Player.playerObject.noclip);
        debug.ToggleFullbright();
        Assert.True(FXManager.fullBright);
        debug.ToggleFullbright();

        UT_ScrawlEffect scrawl = Widget("Scrawl").AddComponent<UT_ScrawlEffect>();
        scrawl.gameObject.AddComponent<AudioSource>();
        scrawl.playScrawl = "WELCOME";
        // A one-second clip: 100 samples, 1 channel, 100 Hz, not streamed.
        scrawl.playEffect = AudioClip.Create("sting", 100, 1, 100, false);
        // One frame lets the new component start before Play is called.
        Game.Step();
        scrawl.Play();
        Game.Step(30);
        Assert.Contains(World.Screen, l => l == "[header] WELCOME");
        Assert.True(scrawl.GetComponent<AudioSource>().isPlaying);

        // The 1920-wide screen sits halfway between 1280 and 2560.
        UI_ElementScaler scaler = Widget("Scaled").AddComponent<RectTransform>().gameObject.AddComponent<UI_ElementScaler>();
        scaler.minResolution = 1280;
        scaler.maxResolution = 2560;
        GameObject otherBuild = Widget("DemoOnly");
        otherBuild.SetActive(false);
        // Picks a build type other than the current one: standard when running a dev build,
        // otherwise dev.
        otherBuild.AddComponent<UT_BuildTypeToggler>().enableType = SettingsManager.buildType == SettingsManager.BuildType.dev ? SettingsManager.BuildType.standard : SettingsManager.BuildType.dev;
        otherBuild.SetActive(true);
        GameObject thisBuild = Widget("ThisBuild");
        thisBuild.SetActive(false);
        thisBuild.AddComponent<UT_BuildTypeToggler>().enableType = SettingsManager.buildType;
        thisBuild.SetActive(true);
        Game.Step();
        Assert.Equal(1f, scaler.transform.localScale.x, 3);
        Assert.False(otherBuild.activeSelf);
        Assert.True(thisBuild.activeSelf);

        // KillPlayer leaves the player marked dead within two frames.
        debug.KillPlayer();
        Game.Step(2);
        Assert.True(ENT_Player.playerObject.dead);
    }

    [Fact]
    public void ScrollViews_PageByViewportAndFollowTheSelection()
    {
        StartAt(Game.GameMain);
        GameObject view = Widget("Scroll");
        RectTransform viewport = view.AddComponent<RectTransform>();
        // A viewport 300 tall over content 1200 tall, scrolling vertically only.
        viewport.sizeDelta = new Vector2(100, 300);
        ScrollRect scroll = view.AddComponent<ScrollRect>();
        scroll.horizontal = false;
        scroll.viewport = viewport;
        scroll.content = Widget("Content").AddComponent<RectTransform>();
        scroll.content.SetParent(view.transform, false);
        scroll.content.sizeDelta = new Vector2(100, 1200);
        UI_ScrollController pager = view.AddComponent<UI_ScrollController>();
        // The inspector's reference (Unity fills it when the component is added in the editor).
        typeof(UI_ScrollController).GetField("scrollRect", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(pager, scroll);
        view.AddComponent<UI_AutoScrollToSelected>().ignoreList = new List<Transform>();
        // A normalized vertical position of 1 is the top of the content.
        scroll.verticalNormalizedPosition = 1;

        // A page is the viewport over the content: 300 / 1200.
        pager.ScrollToNextPage();
        // One page from the top: 1 - 300/1200 = 0.75.
        Assert.Equal(0.75f, scroll.verticalNormalizedPosition, 3);
        pager.ScrollToPreviousPage();
        // Two steps back from 0.75: the first returns to 1, and the second stays clamped at 1.
        pager.ScrollToPreviousPage();
        Assert.Equal(1f, scroll.verticalNormalizedPosition, 3);
        // With smooth scrolling the position eases toward 0.75 over frames: still between 0.76 and
        // 0.99 after 10 frames, and arrived after 70.
        pager.useSmoothScrolling = true;
        pager.ScrollToNextPage();
        Game.Step(10);
        Assert.InRange(scroll.verticalNormalizedPosition, 0.76f, 0.99f);
        Game.Step(60);
        Assert.Equal(0.75f, scroll.verticalNormalizedPosition, 3);

        // Selecting an item below the viewport brings its bottom edge to the viewport's.
        Button item = Widget("Item").AddComponent<RectTransform>().gameObject.AddComponent<Button>();
        RectTransform itemRect = (RectTransform)item.transform;
        itemRect.SetParent(scroll.content, false);
        itemRect.sizeDelta = new Vector2(100, 50);
        // The item spans -525 to -475 in content space, below the 300-tall viewport.
        itemRect.localPosition = new Vector3(0, -500, 0);
        item.Select();
        Game.Step();
        Vector3[] corners = new Vector3[4];
        itemRect.GetWorldCorners(corners);
        // corners[0] is the bottom-left corner; the viewport is centred on the origin with a
        // height of 300, so its bottom edge sits at -150.
        Assert.Equal(-150f, corners[0].y, 2);
    }
}
