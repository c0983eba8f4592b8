// The host: does Unity's part for the game in src/ (registers what the built game would load,
// builds the scenes, runs the frames, and is the keyboard, mouse and screen: host lines in
// host/Lines.cs, anything else typed into the game's console).
using System;
using System.Collections.Generic;
using Febucci.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Obj = UnityEngine.Object;

namespace Host
{
    public static partial class Game
    {
        /// <summary>
        /// The scene names used throughout: Setup registers a builder under each, Mode sets a
        /// mode's gamemodeScene to GameMain, and BuildIntro points UT_Intro at MainMenu. A scene
        /// loaded by any other string has no builder here.
        /// </summary>
        public const string Intro = "Intro", MainMenu = "Main-Menu", GameMain = "Game-Main";

        // Where the screen's lines go (stdout in the program; tests may capture them).
        public static Action<string> Output = Console.WriteLine;

        /// <summary>
        /// State filled by Setup and read by the scene builders. BuildIntro, BuildMainMenu and
        /// BuildGameMain all use these prefabs, assets or the database, so Setup must run before
        /// any scene is loaded.
        /// </summary>
        static InputActionAsset actions;
        static AudioMixer mixer;
        static M_Gamemode gamemode;
        static AchievementCollection achievements;
        static WKAssetDatabase database;
        /// <summary>
        /// Set by BuildCommon for each scene and read by SettingsScreen. BuildMainMenu therefore
        /// calls BuildCommon before SettingsScreen, so the Reset Bindings button binds to the
        /// current scene's RebindSaveLoad.
        /// </summary>
        static RebindSaveLoad rebind;
        static GameObject prefabs, scoreScreen, backgroundPrefab, audioSourcePrefab, handholdPrefab, popupPrefab, perkIconPrefab, objectivePrefab;
        /// <summary>
        /// The number of characters of the console history already sent to Output. Print prints
        /// only the part beyond this count.
        /// </summary>
        static int printed;
        /// <summary>
        /// The last text printed under each key ("header", "tip", "score" and so on), so Show
        /// prints a text only when it differs from the previous one.
        /// </summary>
        static readonly Dictionary<string, string> shown = new Dictionary<string, string>();

        #region Setup

        /// <summary>
        /// Registers what Unity loads from the built game: the asset database, the input actions,
        /// the script execution order and one builder per scene. Call again after StubHost.Reset.
        /// </summary>
        public static void Setup()
        {
            // Clearing both printing trackers lets a fresh run after a Reset print the console
            // history from its start and show every header again.
            printed = 0;
            shown.Clear();

            // Project settings: script execution order the code needs but does not declare.
            Type[] early = { typeof(CommandConsole), typeof(InputManager), typeof(SettingsManager), typeof(StatManager), typeof(SteamManager), typeof(AudioManager), typeof(WorldLoader) };
            // Example values: CommandConsole at index 0 gets -100, InputManager -90, and so on up
            // to WorldLoader at index 6, which gets -40. All of them run before scripts at the
            // default order of 0, in the listed order.
            for (int i = 0; i < early.Length; i++)
            {
                StubHost.SetExecutionOrder(early[i], -100 + i * 10);
            }
            // -1 places DebugMenu after every early manager above but still ahead of default-order
            // scripts.
            StubHost.SetExecutionOrder(typeof(DebugMenu), -1);

            // One asset is shared by every scene: BuildCommon hands it to both PlayerInput and
            // RebindSaveLoad, so key rebinding changes the same actions the player reads.
            actions = ScriptableObject.CreateInstance<InputActionAsset>();
            actions.name = "Controls";
            InputActionMap player = actions.AddActionMap("Player");
            foreach (string a in new[] { "Move", "Look", "Fly" })
            {
                // The Vector2 value actions get no binding here, unlike the buttons below.
                player.AddAction(a, InputActionType.Value).expectedControlType = "Vector2";
            }
            // Button actions with their default binding (what key rebinding overrides).
            foreach (string a in new[] { "Jump space", "Sprint leftShift", "Crouch leftCtrl", "Inventory tab", "Hand-Swap x", "Fire1 <Mouse>/leftButton", "Fire2 <Mouse>/rightButton", "q q", "Rotate r", "Pause escape", "Pocket1 1", "Pocket2 2" })
            {
                // Each entry is "action binding", split on the single space, so an action name
                // must contain no space. A binding starting with "<" is a full control path and is
                // kept as given; otherwise "<Keyboard>/" is prepended. For example, "Jump space"
                // binds Jump to "<Keyboard>/space", "Fire1 <Mouse>/leftButton" stays as is, and "q
                // q" makes an action named q bound to "<Keyboard>/q". Fire1 and Fire2 match the
                // hands' fireButton names in BuildPlayer, and Pocket1 and Pocket2 match the
                // inventory pocket keys.
                string[] p = a.Split(' ');
                player.AddAction(p[0], InputActionType.Button).AddBinding(p[1].StartsWith("<") ? p[1] : "<Keyboard>/" + p[1]);
            }
            // The UI map's actions are created without bindings.
            InputActionMap ui = actions.AddActionMap("UI");
            ui.AddAction("Navigate", InputActionType.Value).expectedControlType = "Vector2";
            ui.AddAction("Cancel", InputActionType.Button);
            ui.AddAction("UIBackButton", InputActionType.Button);

            mixer = ScriptableObject.CreateInstance<AudioMixer>();
            mixer.name = "Mixer";
            // Group looks these up by name later for AudioManager, so the three names here must
            // match the ones passed to Group in BuildCommon.
            foreach (string g in new[] { "Game", "Soundtrack", "UI" })
            {
                mixer.AddGroup(g);
            }

            // Prefabs are assets, not scene objects: they sit active under an inactive root that
            // survives scene loads, so they never wake, while their clones do.
            prefabs = new GameObject("Prefabs");
            prefabs.SetActive(false);
            Obj.DontDestroyOnLoad(prefabs);

            // Every Prefab call parents under the inactive root created just above, so all prefab
            // building must come after it. The score screen also has to exist before Mode runs,
            // because Mode reads its UI_ScoreScreen.
            scoreScreen = Prefab("UI_ScoreScreen");
            UI_ScoreScreen screen = scoreScreen.AddComponent<UI_ScoreScreen>();
            screen.deathText = Text("DeathText", scoreScreen.transform);
            screen.tipText = Text("TipText", scoreScreen.transform);
            screen.scoreRankText = Text("ScoreRankText", scoreScreen.transform);
            // Child returns a plain object; the Image is added so the score screen has a rank
            // image to fill.
            screen.scoreRankImage = Child("ScoreRankImage", scoreScreen.transform, Vector3.zero).AddComponent<Image>();
            screen.timeDifferenceText = Text("TimeDifferenceText", scoreScreen.transform);
            // Gives the score screen Restart and Main Menu buttons that call this controller.
            WaysOn(scoreScreen.AddComponent<UT_GameStateController>());
            backgroundPrefab = Prefab("MenuBackground");
            audioSourcePrefab = Prefab("PooledAudioSource");
            audioSourcePrefab.AddComponent<AudioSource>();
            handholdPrefab = Prefab("HH_Standard");
            // A 0.3-unit cube collider, the same size as the hammer pickup's collider.
            handholdPrefab.AddComponent<BoxCollider>().size = Vector3.one * 0.3f;
            // The "Handhold" tag is also given to the player's fake handholds in BuildPlayer.
            handholdPrefab.AddComponent<ObjectTagger>().tags.Add("Handhold");
            handholdPrefab.AddComponent<CL_Handhold>();
            popupPrefab = Prefab("UI_ProgressionPopup");
            popupPrefab.AddComponent<RectTransform>();
            UI_ProgressionPopup popup = popupPrefab.AddComponent<UI_ProgressionPopup>();
            popup.icon = Child("Icon", popupPrefab.transform, Vector3.zero).AddComponent<Image>();
            popup.text = Text("Text", popupPrefab.transform);
            objectivePrefab = Prefab("Objective");
            objectivePrefab.AddComponent<TextMeshProUGUI>();
            perkIconPrefab = Prefab("UI_Perk_Icon");
            // Uses Unity's built-in sprite shader, so the icon renders without a project material.
            perkIconPrefab.AddComponent<SpriteRenderer>().sharedMaterial = new Material(Shader.Find("Sprites/Default"));
            // The stack count text sits on a child named Stacks under the icon prefab.
            perkIconPrefab.AddComponent<UI_Perk_Icon>().text = Text("Stacks", perkIconPrefab.transform);

            // Every achievement the code sets by its id (settings check ACH_ABYSS before allowing hard mode).
            achievements = ScriptableObject.CreateInstance<AchievementCollection>();
            // The list is replaced rather than appended to, so a repeated Setup builds it from
            // scratch.
            achievements.achievements = new List<CL_AchievementManager.GameAchievement>();
            foreach (string id in new[] { "ACH_10000_METERS", "ACH_1000_METERS", "ACH_100ROACHES", "ACH_2000_METERS", "ACH_250_METERS", "ACH_5000_METERS", "ACH_500ROACHES",
                "ACH_500_METERS", "ACH_50GRUBSKILLED", "ACH_50ROACHES", "ACH_ABYSS", "ACH_BARNACLED", "ACH_BLOODBUGKILL", "ACH_CHA_GOLD_5", "ACH_CHA_PLAT_5", "ACH_CRIMINAL",
                "ACH_CRUSHED", "ACH_FANKILL", "ACH_FLAREJUMP", "ACH_GASBAGJUMP", "ACH_GETPERK", "ACH_GETUNSTABLEPERK", "ACH_HABITATION", "ACH_LONGFALL", "ACH_PATHFINDER",
                "ACH_PIPEWORKS", "ACH_PITONIST", "ACH_REVIVE", "ACH_ROACHSMASH", "ACH_ROCKETJUMP", "ACH_RODGOD", "ACH_STEAMDEATH", "ACH_TEETHKILL", "ACH_THINGKILL" })
            {
                // Each id doubles as the display name and the Steam achievement id. The announce
                // text is empty.
                achievements.achievements.Add(new CL_AchievementManager.GameAchievement { id = id, name = id, announceText = "", steamAchievementID = id });
            }

            // Single-level modes: generation yields the playlist's levels. The default mode posts
            // its runs to its leaderboards; the level tester that `loadlevels` starts is hidden
            // from the menu and plays the named levels, then the null level.
            M_Level level = BlankLevel();
            // One panel prefab is shared by both modes.
            UI_GamemodeScreen_Panel panel = ModePanel();
            // The Ascend mode becomes the field that BuildCommon sets as every scene's default
            // gamemode, and it plays the blank level.
            gamemode = Mode("GM_Ascend", "ASCEND", panel, level);
            gamemode.steamLeaderboardName = "ascend";
            // No levels are passed, so the params array is empty and the tester's playlist starts
            // empty.
            M_Gamemode tester = Mode("GM_Level_Tester", "LEVEL TESTER", panel);
            tester.hiddenUntilUnlocked = true;
            // A level with no floor or spawn point. Its entrance and exit are both its own root
            // transform, and lastLevel ends generation after it.
            GameObject nullLevel = Prefab("MX_Level_Null");
            M_Level blank = nullLevel.AddComponent<M_Level>();
            blank.levelName = nullLevel.name;
            blank.lastLevel = true;
            blank.levelEntrance = blank.levelExit = blank.transform;

            // Kept both as a local and in the field that BuildMainMenu (one capsule per mode) and
            // BuildCommon (the spawnable entities) read later.
            WKAssetDatabase db = database = ScriptableObject.CreateInstance<WKAssetDatabase>();
            db.name = "WK_AssetDatabase";
            db.id = "base";
            // The database lists two levels, two modes, one entity (DEN_Jack) and one item (the
            // hammer pickup). The hand item prefab is reached only through the pickup's itemData.
            db.levelPrefabs.AddRange(new[] { level.gameObject, nullLevel });
            db.gamemodeAssets.AddRange(new[] { gamemode, tester });
            db.entityPrefabs.Add(Jack());
            db.itemPrefabs.Add(Hammer());
            // One plain placeholder perk, so `addperk` and the perk shop have a perk to give.
            Perk perk = ScriptableObject.CreateInstance<Perk>();
            // The name and the id are the same string.
            perk.name = perk.id = "Perk_Placeholder";
            perk.title = "Placeholder";
            perk.icon = perk.perkCard = perk.perkFrame = Sprite("perk-placeholder");
            db.perkAssets.Add(perk);
            // Registered under the same string as db.name, which is the name the game loads it by.
            Resources.Register("WK_AssetDatabase", db);
            // After a Reset the game's asset manager still holds the old database: swap in the new.
            if (CL_AssetManager.instance != null)
            {
                // On the first Setup there is no asset manager yet, so this block is skipped.
                // After a Reset the old "base" entry is removed before the new one is added under
                // the same id.
                CL_AssetManager.RemoveDatabase(db.id);
                CL_AssetManager.AddNewDatabase(db.id, db);
            }

            // Each builder runs when its scene is loaded by that name.
            StubHost.RegisterScene(MainMenu, BuildMainMenu);
            StubHost.RegisterScene(GameMain, BuildGameMain);
            StubHost.RegisterScene(Intro, BuildIntro);
        }

        // The placeholder level: entrance, exit, spawn point, a floor and three handholds in reach
        // of the spawn point (the middle one straight ahead, 45 degrees up).
        static M_Level BlankLevel()
        {
            GameObject root = Prefab("M_Level_Blank");
            M_Level level = root.AddComponent<M_Level>();
            // Saves find the level asset again by this name.
            level.levelName = root.name;
            // Generation stops after this piece.
            level.lastLevel = true;
            // The entrance is at the root, the exit 10 units up, and the spawn point 1 unit up,
            // just above the floor.
            level.levelEntrance = Child("Entrance", root.transform, Vector3.zero).transform;
            level.levelExit = Child("Exit", root.transform, new Vector3(0, 10, 0)).transform;
            level.spawnPosition = Child("Spawn", root.transform, new Vector3(0, 1, 0)).transform;
            // A collider 1 unit thick centred at y = -0.5, so its top face lies at y = 0. It spans
            // 100 by 100 units.
            BoxCollider floor = Child("Floor", root.transform, new Vector3(0, -0.5f, 0)).AddComponent<BoxCollider>();
            floor.size = new Vector3(100, 1, 100);
            for (int i = 0; i < 3; i++)
            {
                // This makes plain children named "handhold", "handhold.001" and "handhold.002". i
                // = 0 goes to (-1, 1.8, 1.2), i = 1 to (0, 2.4, 1.2) and i = 2 to (1, 3.0, 1.2):
                // each step moves one unit right and 0.6 up, all 1.2 ahead.
                Child(i == 0 ? "handhold" : "handhold." + i.ToString("000"), root.transform, new Vector3(i - 1, 1.8f + i * 0.6f, 1.2f));
            }
            return level;
        }

        // A single-level mode played in Game-Main, with the mode screen's panel and the score screen.
        static M_Gamemode Mode(string name, string title, UI_GamemodeScreen_Panel panel, params M_Level[] levels)
        {
            M_Gamemode mode = ScriptableObject.CreateInstance<M_Gamemode>();
            mode.name = name;
            // The title serves as both the mode's name in the UI and its intro text.
            mode.gamemodeName = mode.introText = title;
            mode.gamemodeScene = GameMain;
            mode.modeType = M_Gamemode.GameType.single;
            // The params array is copied into a new list. Calling with no levels gives an empty
            // playlist.
            mode.playlistLevels = new List<M_Level>(levels);
            // The same score screen component from the prefab serves as both the win screen and
            // the lose screen.
            mode.winScreen = mode.loseScreen = scoreScreen.GetComponent<UI_ScoreScreen>();
            mode.gamemodePanel = panel;
            return mode;
        }

        // The chase killer that `punishme` and `spawnentity den_jack` send after the player.
        static GameObject Jack()
        {
            GameObject jack = Prefab("DEN_Jack");
            jack.AddComponent<ObjectTagger>();
            // The body floats, since gravity is off. Movement is left to the chase killer
            // component.
            jack.AddComponent<Rigidbody>().useGravity = false;
            jack.AddComponent<SphereCollider>().radius = 0.4f;
            DEN_SimpleChaseKiller chaser = jack.AddComponent<DEN_SimpleChaseKiller>();
            chaser.objectType = "jack";
            chaser.sight.eyeObject = jack.transform;
            chaser.sight.sightDistance = 30;
            // The sight mask contains only the player layer's bit. When no "Player" layer exists,
            // PlayerLayer falls back to 0, so the mask becomes 1.
            chaser.sight.sightMask = 1 << PlayerLayer;
            return jack;
        }

        // The hammer that a disk or reset load leaves in the bag: a prop to pick up, and the hand
        // item that swings it.
        static GameObject Hammer()
        {
            GameObject hand = Prefab("Item_Hammer_Hand");
            hand.AddComponent<ViewSway>();
            HandItem_Hammer hammer = hand.AddComponent<HandItem_Hammer>();
            hammer.anim = hand.AddComponent<Animator>();
            // Every layer except the player's, so a swing cannot hit the player's own body.
            hammer.hitMask = ~(1 << PlayerLayer);
            hammer.hitEffect = Prefab("HammerHitEffect");
            hammer.aud = hand.AddComponent<UT_AudioClipHandler>();
            // This creates one group named "hammer" with five sets, each holding one placeholder
            // clip named "hammer-swing", "hammer-hit" and so on.
            Sounds(hammer.aud, "hammer:swing,hit,hit-barnacle,hit-piton,hit-secure");
            // The pickup prop. It is the prefab listed in the database's items, and it links to
            // the hand item through itemData.
            GameObject go = Prefab("Item_Hammer");
            go.AddComponent<BoxCollider>().size = Vector3.one * 0.3f;
            go.AddComponent<ObjectTagger>().tags.AddRange(new[] { "Item", "Prop" });
            go.AddComponent<Rigidbody>();
            go.AddComponent<CL_Prop>();
            Item_Object item = go.AddComponent<Item_Object>();
            // The item name and the prefab name are both "Item_Hammer".
            item.itemData.itemName = item.itemData.prefabName = go.name;
            item.itemData.handItemAsset = hammer;
            return go;
        }

        // The mode screen's panel: description, art, leaderboard, and the buttons shown with a saved run.
        static UI_GamemodeScreen_Panel ModePanel()
        {
            GameObject root = Prefab("UI_GamemodeScreen_Panel");
            UI_GamemodeScreen_Panel panel = root.AddComponent<UI_GamemodeScreen_Panel>();
            panel.id = "standard";
            panel.background = root.AddComponent<Image>();
            panel.descriptionField = Text("Description", root.transform);
            // New Run is the first button selected on the panel, and its click calls the panel's
            // LoadGamemode.
            panel.firstSelect = Button("NewRun", root.transform, panel.LoadGamemode);
            Button cont = Button("Continue", root.transform, panel.LoadGamemodeSave);
            panel.continueButtonText = Text("ContinueText", cont.transform);
            // Continue and Delete are the objects the panel lists under hasSaveObjects; Back is
            // not among them.
            panel.hasSaveObjects.Add(cont.gameObject);
            panel.hasSaveObjects.Add(Button("Delete", root.transform, panel.DeleteGamemodeSave).gameObject);
            Button("Back", root.transform, panel.CloseWindow);
            // The leaderboard is a child of the panel, and its scores are laid out directly under
            // its own transform.
            Leaderboard_Panel board = panel.leaderboard = Child("Leaderboard", root.transform, Vector3.zero).AddComponent<Leaderboard_Panel>();
            Button("SwitchScore", board.transform, board.SwitchScore);
            board.scoreRoot = board.transform;
            board.title = Text("Title", board.transform);
            board.scoreTypeText = Text("ScoreType", board.transform);
            // The row template for each leaderboard score is a separate prefab under the prefab
            // root, with its own avatar image and three texts.
            board.scorePrefab = Prefab("Leaderboard_Score").AddComponent<Leaderboard_Score>();
            board.scorePrefab.profile = board.scorePrefab.gameObject.AddComponent<RawImage>();
            board.scorePrefab.nameText = Text("Name", board.scorePrefab.transform);
            board.scorePrefab.positionText = Text("Position", board.scorePrefab.transform);
            board.scorePrefab.scoreText = Text("Score", board.scorePrefab.transform);
            return panel;
        }

        #endregion

        #region Scenes

        // The intro: a placeholder clip of one second, skipped by any key or ended a second after
        // the clip, then the loading text under its panel while Main-Menu is let in.
        public static void BuildIntro()
        {
            // A plain canvas without the scaler that UICanvas adds; it only holds the loading
            // panel.
            GameObject canvas = New("Canvas");
            GameObject intro = New("Intro");
            // A placeholder video clip one second long. Any key skips it, or it ends a second
            // after the clip.
            intro.AddComponent<UnityEngine.Video.VideoPlayer>().clip = new UnityEngine.Video.VideoClip { name = "intro", length = 1 };
            UT_Intro ut = intro.AddComponent<UT_Intro>();
            ut.loadScene = MainMenu;
            // The loading text sits inside LoadingPanel, which sits under the canvas.
            ut.loadPercentageText = Text("LoadingText", Child("LoadingPanel", canvas.transform, Vector3.zero).transform);
        }

        public static void BuildMainMenu()
        {
            // BuildCommon runs first: besides the shared managers, it sets the rebind field that
            // SettingsScreen (called below) binds its Reset Bindings button to.
            BuildCommon(false);
            MenuManager menu = New("MenuManager").AddComponent<MenuManager>();
            menu.seedWindow = Child("SeedWindow", menu.transform, Vector3.zero);
            // The seed window starts hidden.
            menu.seedWindow.SetActive(false);
            // The only menu background. Its unlock flag is an empty string.
            menu.backgroundScenes.Add(new MenuManager.BackgroundScene { name = "default", unlockFlagID = "", asset = backgroundPrefab });
            // Achievements are earned here too (medal checks on start), which updates the unlocks.
            New("ProgressionManager").AddComponent<CL_ProgressionManager>();

            // The menu: a Play button opens the mode selection, one capsule per mode of the asset
            // database; a capsule opens the mode screen. Settings opens the settings screen, Quit
            // quits. The upgrade dialogue is a screen too; each screen has a Back button.
            GameObject canvas = UICanvas();
            // Menu buttons need an EventSystem in the scene to receive clicks.
            New("EventSystem").AddComponent<EventSystem>();
            GameObject root = Child("Menu", canvas.transform, Vector3.zero);
            root.AddComponent<CanvasGroup>();
            GameObject select = Child("GamemodeSelect", canvas.transform, Vector3.zero);
            select.AddComponent<CanvasGroup>();
            select.AddComponent<UI_CapsuleContainer>();
            // Play carries a UI_MenuButton whose screen is the mode selection's UI_MenuScreen,
            // given a Back button by Back. The CanvasGroup added above is what Back disables on
            // close.
            Child("Play", root.transform, Vector3.zero).AddComponent<Button>().gameObject.AddComponent<UI_MenuButton>().screen = Back(select.AddComponent<UI_MenuScreen>());
            Child("Settings", root.transform, Vector3.zero).AddComponent<Button>().gameObject.AddComponent<UI_MenuButton>().screen = SettingsScreen(canvas.transform);
            Button("Quit", root.transform, menu.Quit);
            // The upgrade dialogue is its own menu screen under the canvas, not under the menu
            // root.
            menu.saveUpgradeMenu = Child("SaveUpgrade", canvas.transform, Vector3.zero).AddComponent<UI_MenuScreen>();
            // Closed until the menu opens it.
            menu.saveUpgradeMenu.gameObject.AddComponent<CanvasGroup>().interactable = false;
            Back(menu.saveUpgradeMenu);
            menu.menu = root.AddComponent<UI_Menu>();
            // One capsule per database mode, named after the mode asset: with the database built
            // by Setup, that is GM_Ascend and GM_Level_Tester.
            foreach (M_Gamemode mode in database.gamemodeAssets)
            {
                GameObject b = Child(mode.name, select.transform, Vector3.zero);
                b.AddComponent<Image>();
                b.AddComponent<Button>();
                b.AddComponent<CanvasGroup>();
                b.AddComponent<UI_CapsuleButton>();
                UI_Gamemode_Button button = b.AddComponent<UI_Gamemode_Button>();
                button.gamemode = mode;
                button.title = Text("Title", b.transform);
                button.unlockText = Text("UnlockText", b.transform);
            }
            // The mode screen dims the selector through its CanvasGroup and shows the Loading
            // object, which starts hidden.
            GameObject screen = Child("GamemodeScreen", canvas.transform, Vector3.zero);
            screen.AddComponent<CanvasGroup>();
            UI_GamemodeScreen modeScreen = screen.AddComponent<UI_GamemodeScreen>();
            modeScreen.gamemodeSelectorGroup = select.GetComponent<CanvasGroup>();
            modeScreen.loadingText = Child("Loading", screen.transform, Vector3.zero);
            modeScreen.loadingText.SetActive(false);
            // Hard and competitive play, each with a label shown while it is on.
            Child("Hard", screen.transform, Vector3.zero).AddComponent<Toggle>().gameObject.AddComponent<ToggleSettingsBinder>().settingName = "g_hard";
            TMP_Text label = Text("HardModeLabel", screen.transform);
            label.text = "HARD MODE";
            label.gameObject.AddComponent<UT_HardModeEnable>();
            Child("Competitive", screen.transform, Vector3.zero).AddComponent<Toggle>().gameObject.AddComponent<ToggleSettingsBinder>().settingName = "g_competitive";
            label = Text("CompetitiveLabel", screen.transform);
            label.text = "COMPETITIVE";
            label.gameObject.AddComponent<UT_CompetitiveModeEnable>();
        }

        // The settings screen: a widget for each kind of setting, bound to the setting it changes.
        static UI_MenuScreen SettingsScreen(Transform canvas)
        {
            GameObject go = Child("SettingsScreen", canvas, Vector3.zero);
            go.AddComponent<CanvasGroup>();
            Transform t = go.transform;
            // Music volume uses the submit slider type and is bound to the musicVolume setting.
            Child("MusicVolume", t, Vector3.zero).AddComponent<DarkMachine.UI.SubmitSlider>().gameObject.AddComponent<SliderSettingBinder>().settingName = "musicVolume";
            Slider master = Child("MasterVolume", t, Vector3.zero).AddComponent<Slider>();
            master.gameObject.AddComponent<SliderSettingBinder>().settingName = "masterVolume";
            // The master volume text is bound to the same setting as the slider, and the slider's
            // change event also refreshes the text directly.
            TextSettingsBinder masterText = Text("MasterVolumeText", master.transform).gameObject.AddComponent<TextSettingsBinder>();
            masterText.settingName = "masterVolume";
            master.onValueChanged.AddListener(masterText.DisplayFloat);
            Slider scale = Child("UIScale", t, Vector3.zero).AddComponent<Slider>();
            // The UI scale slider's range runs from 0.5 to 1.5.
            scale.minValue = 0.5f;
            scale.maxValue = 1.5f;
            scale.gameObject.AddComponent<SliderSettingBinder>().settingName = "UIScale";
            Child("VSync", t, Vector3.zero).AddComponent<Toggle>().gameObject.AddComponent<ToggleSettingsBinder>().settingName = "vsync";
            DropdownBinder crosshair = Child("Crosshair", t, Vector3.zero).AddComponent<DropdownBinder>();
            crosshair.settingName = "crosshair";
            crosshair.dropdown = crosshair.gameObject.AddComponent<TMP_Dropdown>();
            // Option index 0 is Cross and index 1 is Dot, the same order as the crosshair sprites
            // in BuildGameMain, so an index picks the matching sprite.
            crosshair.dropdown.options.AddRange(new[] { new TMP_Dropdown.OptionData { text = "Cross" }, new TMP_Dropdown.OptionData { text = "Dot" } });
            // The lambda discards the new index and asks the binder to read the dropdown itself.
            // The resolution dropdown below is wired the same way.
            crosshair.dropdown.onValueChanged.AddListener(v => crosshair.OnUpdateDropDown());
            Settings_Resolution resolution = Child("Resolution", t, Vector3.zero).AddComponent<Settings_Resolution>();
            resolution.dropdown = resolution.gameObject.AddComponent<TMP_Dropdown>();
            resolution.dropdown.onValueChanged.AddListener(v => resolution.OnUpdateDropDown());
            VoiceSettingsBinder voice = Child("Voice", t, Vector3.zero).AddComponent<VoiceSettingsBinder>();
            voice.settingName = "voice";
            voice.voiceToggle = voice.gameObject.AddComponent<Button>();
            voice.text = Text("VoiceText", voice.transform);
            // Two placeholder clips serve as the voice examples.
            voice.voiceExamples = new[] { Clip("voice-1"), Clip("voice-2") };
            // The button binds the rebind instance as it stands now, so BuildCommon must have run
            // earlier in the same scene build.
            Button("ResetBindings", t, rebind.ResetKeyBindings);
            return Back(go.AddComponent<UI_MenuScreen>());
        }

        // A screen's Back button closes it: the menu it came from is usable again, the screen not.
        static UI_MenuScreen Back(UI_MenuScreen screen)
        {
            // Back adds a Back button whose click calls CloseScreen on this screen.
            Button("Back", screen.transform, screen.CloseScreen);
            // The CanvasGroup is looked up when the screen closes, not now. Every caller adds a
            // CanvasGroup to the screen's object before calling Back; without one, GetComponent
            // would return null when the close event fires.
            screen.closeEvent.AddListener(() => screen.GetComponent<CanvasGroup>().interactable = false);
            return screen;
        }

        // A scene's canvas, scaled by the screen's width and the UIScale setting.
        static GameObject UICanvas()
        {
            GameObject canvas = New("Canvas");
            canvas.AddComponent<CanvasScaler>();
            // A linear curve from (0, 0) to (1, 1) maps the scaler's input to itself.
            canvas.AddComponent<UI_CanvasScaler>().scaleCurve = AnimationCurve.Linear(0, 0, 1, 1);
            return canvas;
        }

        public static void BuildGameMain()
        {
            GameObject canvas = UICanvas();
            CL_UIManager ui = canvas.AddComponent<CL_UIManager>();
            ui.canvas = canvas.transform;
            // Each name gets a white vignette image named "Vignette-" plus the name, nine in all,
            // which the UI manager looks up by name.
            foreach (string v in new[] { "fade", "hurt", "bloodied", "whiteout", "roids", "goop", "pills", "freezing", "warming" })
            {
                ui.vignettes.Add(new CL_UIManager.Vignette { name = v, color = Color.white, image = Child("Vignette-" + v, canvas.transform, Vector3.zero).AddComponent<Image>() });
            }
            ui.subtitles = Text("Subtitles", canvas.transform);
            ui.subtitleBacking = Child("SubtitleBacking", canvas.transform, Vector3.zero).AddComponent<Image>();
            ui.timer = Text("Timer", canvas.transform);
            Transform ascentPanel = Child("AscentPanel", canvas.transform, Vector3.zero).transform;
            ui.ascentTracker = Text("AscentTracker", ascentPanel);
            ui.scoreTracker = Text("ScoreTracker", ascentPanel);
            ui.ascentRateTracker = Text("AscentRateTracker", ascentPanel);
            ui.highScoreTracker = Text("HighScoreTracker", ascentPanel);
            ui.header = Scrawl("Header", canvas.transform);
            ui.ascentHeader = Scrawl("AscentHeader", canvas.transform);
            ui.highscoreHeader = Scrawl("HighscoreHeader", canvas.transform);
            ui.tipHeader = Scrawl("TipHeader", canvas.transform);
            // Where CL_AchievementManager.ShowAchievement announces an achievement.
            Scrawl("AchievementText", canvas.transform).gameObject.AddComponent<UI_AchievementText>();
            // The cheat marker starts hidden.
            ui.cheatTracker = Child("CheatTracker", canvas.transform, Vector3.zero);
            ui.cheatTracker.SetActive(false);
            // The game's UI input module, which an in-world computer swaps for its own.
            ui.standardInputModule = New("EventSystem");
            ui.standardInputModule.AddComponent<UnityEngine.EventSystems.EventSystem>();
            ui.crosshair = Child("Crosshair", canvas.transform, Vector3.zero).AddComponent<Image>();
            // The crosshair picked in the settings, and the hand icons' size.
            UI_CrosshairController crosshair = ui.crosshair.gameObject.AddComponent<UI_CrosshairController>();
            crosshair.crosshair = ui.crosshair.transform;
            crosshair.crosshairRenderer = ui.crosshair;
            // Sprite order follows the settings dropdown: index 0 is cross, index 1 is dot.
            crosshair.crosshairSprites = new List<Sprite> { Sprite("crosshair-cross"), Sprite("crosshair-dot") };
            // The hand icons' root is passed to BuildPlayer below, which puts one icon per hand
            // under it.
            crosshair.handsRoot = Child("HandIcons", canvas.transform, Vector3.zero).transform;
            ui.loadingPopup = Child("LoadingPopup", canvas.transform, Vector3.zero);
            // The "safe area" notice a safe zone shows (CL_GameManager.SetSafe).
            ui.safeAreaText = Child("SafeAreaText", canvas.transform, Vector3.zero).AddComponent<UI_LerpOpen>();
            // The revive overlay (disk revive, mind scan): hidden and clear until faded in, with its sound.
            ui.reviveGroup = Child("ReviveGroup", canvas.transform, Vector3.zero).AddComponent<CanvasGroup>();
            // The revive overlay starts fully transparent and inactive.
            ui.reviveGroup.alpha = 0;
            ui.reviveGroup.gameObject.AddComponent<AudioSource>();
            ui.reviveGroup.gameObject.SetActive(false);
            ui.debugMenu = Child("DebugMenu", canvas.transform, Vector3.zero).AddComponent<DebugMenu>();
            // A text child for the debug menu to write into.
            Text("DebugText", ui.debugMenu.transform);
            // The pause menu (shown by Pause): resume, restart or leave for the main menu.
            GameObject pause = Child("PauseMenu", canvas.transform, Vector3.zero);
            // The pause menu starts inactive. Resume unpauses through the menu's own controller,
            // and WaysOn adds Restart and Main Menu beside it.
            Text("PauseTitle", pause.transform).text = "PAUSED";
            UT_GameStateController state = pause.AddComponent<UT_GameStateController>();
            Button("Resume", pause.transform, () => state.SetPause(false));
            WaysOn(state);
            pause.SetActive(false);
            GameObject objectives = Child("ObjectiveViewer", canvas.transform, Vector3.zero);
            objectives.AddComponent<RectTransform>();
            UI_ObjectiveViewer viewer = objectives.AddComponent<UI_ObjectiveViewer>();
            viewer.objectiveParent = Child("Objectives", objectives.transform, Vector3.zero).AddComponent<RectTransform>();
            // Each objective the viewer shows is a clone of this prefab under Objectives.
            viewer.objectiveAsset = objectivePrefab;
            viewer.objectiveViewerTitle = Text("Title", objectives.transform);
            viewer.objectiveEarnSound = Clip("objective-earn");

            // The player is built before BuildCommon creates the managers, then assigned to the
            // game manager as its local player.
            ENT_Player player = BuildPlayer(crosshair.handsRoot);
            CL_GameManager gm = BuildCommon(true);
            gm.localPlayer = player;
            gm.uiMan = ui;
            gm.pauseMenu = pause;
            gm.fxMan = New("FXManager").AddComponent<FXManager>();
            // The only death type, named "default", with the text "Died".
            gm.deathTypes.Add(new CL_GameManager.DeathType { name = "default", deathText = "Died" });
            gm.generalTips = ScriptableObject.CreateInstance<TipList>();
            gm.generalTips.tips = new List<string> { "Keep climbing." };

            New("GameTracker").AddComponent<CL_GameTracker>();
            New("SaveManager").AddComponent<CL_SaveManager>();
            CL_ProgressionManager progression = New("ProgressionManager").AddComponent<CL_ProgressionManager>();
            // The progression manager's popup is a live clone under the canvas, while the death
            // list's popup asset is the prefab itself.
            progression.popupAsset = Obj.Instantiate(popupPrefab, canvas.transform).GetComponent<UI_ProgressionPopup>();
            progression.deathList = Child("DeathList", canvas.transform, Vector3.zero).AddComponent<UI_ProgressionUnlockList>();
            progression.deathList.gameObject.AddComponent<UI_LerpOpen>();
            progression.deathList.unlockPopupAsset = popupPrefab.GetComponent<UI_ProgressionPopup>();
            progression.deathList.unlockListRoot = progression.deathList.transform;
            New("EventManager").AddComponent<CL_EventManager>();
            // The PA system and the language file its subtitles come from (a placeholder with no lines).
            New("LocalizationManager").AddComponent<CL_LocalizationManager>().languageFile = new TextAsset("{\"announcements\":{}}");
            New("AnnouncementController").AddComponent<AnnouncementController>();
            GameObject world = New("WorldLoader");
            HandholdManager holds = world.AddComponent<HandholdManager>();
            // The single handhold type, "standard", which spawns the handhold prefab.
            holds.handholdTypes.Add(new HandholdManager.HandholdType { name = "standard", prefab = handholdPrefab, spawnPrefab = true });
            world.AddComponent<WorldLoader>();
            New("NavigationManager").AddComponent<DarkMachine.AI.AI_NavigationManager>();
            New("DebugView").AddComponent<CL_DebugView>();
            // The free camera (`freecam`): off until the command turns it on.
            GameObject debugCam = New("DebugCamera");
            // Both the free camera and its listener start disabled, so the player's camera is the
            // only active one.
            debugCam.AddComponent<Camera>().enabled = false;
            debugCam.AddComponent<AudioListener>().enabled = false;
            debugCam.AddComponent<DebugCameraController>();
        }

        // The objects both scenes have; returns the scene's game manager.
        static CL_GameManager BuildCommon(bool inGame)
        {
            // The console UI starts hidden. Type opens it with Shift+BackQuote.
            GameObject console = New("CommandConsole");
            CommandConsole cc = console.AddComponent<CommandConsole>();
            cc.consoleUI = Child("ConsoleUI", console.transform, Vector3.zero);
            cc.historyText = Text("History", cc.consoleUI.transform);
            cc.inputField = Child("Input", cc.consoleUI.transform, Vector3.zero).AddComponent<TMP_InputField>();
            cc.historyScrollRect = Child("Scroll", cc.consoleUI.transform, Vector3.zero).AddComponent<ScrollRect>();
            cc.consoleUI.SetActive(false);

            GameObject input = New("InputManager");
            PlayerInput pi = input.AddComponent<PlayerInput>();
            pi.actions = actions;
            // The control scheme is set by name.
            pi.defaultControlScheme = "KeyboardMouse";
            input.AddComponent<InputManager>();
            rebind = input.AddComponent<RebindSaveLoad>();
            rebind.actions = actions;

            // The settings manager gets the shared mixer as its music mixer.
            New("SettingsManager").AddComponent<SettingsManager>().musicMixer = mixer;
            StatManager stats = New("StatManager").AddComponent<StatManager>();
            New("AchievementManager").AddComponent<CL_AchievementManager>().achievementCollections.Add(achievements);
            AudioManager audio = New("AudioManager").AddComponent<AudioManager>();
            audio.mixer = mixer;
            // Each of these looks up a group that Setup added to the mixer.
            audio.gameMixer = Group("Game");
            audio.soundtrackMixer = Group("Soundtrack");
            audio.UIMixer = Group("UI");
            // The UI sounds the code plays by name.
            audio.clips = new List<AudioClip> { Clip("tick1"), Clip("ui_challenge_failed"), Clip("ui_challenge_major_objective_earned") };
            // The prefab is written into a non-public instance field through reflection. If
            // AudioManager has no field with this name, GetField returns null and SetValue throws
            // a NullReferenceException.
            SetField(audio, "audioSourcePrefab", audioSourcePrefab);
            New("SteamManager").AddComponent<SteamManager>();

            CL_GameManager gm = New("GameManager").AddComponent<CL_GameManager>();
            gm.defaultGamemode = gamemode;
            // The entity prefabs the scene's manager lists for `spawnentity`: those of the asset database.
            gm.gameEntityPrefabs = database.entityPrefabs.ConvertAll(e => e.GetComponent<GameEntity>()).FindAll(e => e != null);
            gm.statManager = stats;
            gm.audMan = audio;
            // Both are true only for Game-Main; the main menu's manager can neither pause nor
            // record scores.
            gm.canPause = gm.allowScores = inGame;
            return gm;
        }

        static ENT_Player BuildPlayer(Transform handIcons)
        {
            GameObject go = New("ENT_Player");
            int playerLayer = PlayerLayer;
            // The player's layer is the one every mask below leaves out.
            go.layer = playerLayer;
            go.tag = "Player";
            go.AddComponent<ObjectTagger>().tags.AddRange(new[] { "Player", "Entity", "Damageable" });
            CharacterController cc = go.AddComponent<CharacterController>();
            cc.height = 1.5f;
            go.AddComponent<AudioSource>();
            Inventory inv = go.AddComponent<Inventory>();
            UT_AudioClipHandler clips = go.AddComponent<UT_AudioClipHandler>();
            ENT_Player p = go.AddComponent<ENT_Player>();
            p.cCon = cc;
            p.clipHandler = clips;
            // Every layer except the player's, so the player's own collider never blocks its
            // interact, jump, step or inventory checks.
            LayerMask world = ~(1 << playerLayer);
            p.interactMask = p.jumpMask = p.stepMask = p.inventoryItemMask = world;
            // Inspector values: vel is in the controller's own scale (moved by vel * fixedDeltaTime * 175).
            p.gravity = -0.15f;
            p.jumpHeight = 0.3f;

            // The camera target and the camera root both sit 0.45 units above the player's origin.
            p.mainCamTarget = Child("CamTarget", go.transform, new Vector3(0, 0.45f, 0)).transform;
            p.camRoot = Child("CamRoot", go.transform, new Vector3(0, 0.45f, 0)).AddComponent<CL_CameraControl>();
            // The camera is nested as CamRoot, then CamShake, then Main Camera. The shake object
            // is kept apart from the camera control.
            GameObject camGo = Child("Main Camera", Child("CamShake", p.camRoot.transform, Vector3.zero).transform, Vector3.zero);
            camGo.tag = "MainCamera";
            p.cam = camGo.AddComponent<Camera>();
            camGo.AddComponent<FX_CameraShaderController>().useCameraFX = true;
            p.camTransform = camGo.transform;
            // The inventory camera and the inventory root follow the main camera.
            p.inventoryCam = Child("InventoryCamera", camGo.transform, Vector3.zero).AddComponent<Camera>();
            p.invRoot = Child("InvRoot", camGo.transform, Vector3.zero).transform;
            p.aimCircle = Child("AimCircle", go.transform, Vector3.zero).AddComponent<SpriteRenderer>();
            p.windAudio = Child("WindAudio", go.transform, Vector3.zero).AddComponent<AudioSource>();
            p.perkIconAsset = perkIconPrefab.GetComponent<UI_Perk_Icon>();
            p.perkIconHolder = Child("PerkIcons", go.transform, Vector3.zero).transform;

            // For each of the two hands: i = 0 gets Fire1 and a model at x = -0.3, and i = 1 gets
            // Fire2 at x = 0.3, both 0.4 below and 0.5 ahead of the camera.
            for (int i = 0; i < 2; i++)
            {
                ENT_Player.Hand h = p.hands[i];
                h.id = i;
                h.fireButton = "Fire" + (i + 1);
                GameObject model = Child("Hand" + i, camGo.transform, new Vector3(i * 0.6f - 0.3f, -0.4f, 0.5f));
                model.AddComponent<ViewSway>();
                h.handModel = model.transform;
                h.handSprite = Child("HandSprite", model.transform, Vector3.zero).AddComponent<SpriteRenderer>();
                h.uiInteract = Child("HandIcon" + i, handIcons, Vector3.zero).AddComponent<Image>();
                h.openSprite = Sprite("hand-open");
                h.grabSprite = Sprite("hand-grabbed");
                h.normalSprite = Sprite("hand-normal");
            }
            // Two inactive handholds, one per hand, tagged like real handholds.
            p.grabAnywhereFakeHandholds = new CL_Handhold[2];
            for (int i = 0; i < 2; i++)
            {
                GameObject fake = Child("FakeHandhold" + i, go.transform, Vector3.zero);
                fake.AddComponent<ObjectTagger>().tags.Add("Handhold");
                p.grabAnywhereFakeHandholds[i] = fake.AddComponent<CL_Handhold>();
                fake.SetActive(false);
            }
            // Each interaction sprite is a placeholder named after its key.
            foreach (string s in new[] { "hand-open", "hand-point", "hand-grabbed", "hand-item", "lock" })
            {
                p.interactionSprites.Add(new ENT_Player.InteractionSprite { name = s, sprite = Sprite(s) });
            }
            // The one footstep set, named "default", with a single placeholder clip.
            p.footsteps.Add(new ENT_Player.Footsteps { name = "default", audio = new List<AudioClip> { Clip("footstep") } });

            // The sounds the player plays.
            Sounds(clips, "fatigue:level,drop", "movement:jump,fem-jump,land-soft,land-medium,land-heavy,fem-land-heavy,mantle", "climbing:handhold,drop",
                "perk:jumpboost-prime,jumpboost,doublejump,doublejump-recharge", "player:hurt,fem-hurt,hurt-falling,hurt-heat,cough,fem-cough,death,death-splatter",
                "inventory:inventory-swap,inventory-drop,inventory-toobig,inventory-overencumbered");
            // The fatigue loop has its own source, whose volume follows grip strength.
            clips.groups[0].audioSets[0].aud = Child("FatigueAudio", go.transform, Vector3.zero).AddComponent<AudioSource>();

            // The world item root, the view-space inventory root, the bag and its center locator
            // are separate children.
            inv.itemRoot = Child("ItemRoot", go.transform, Vector3.zero).transform;
            inv.playerInventoryRoot = Child("PlayerInventoryRoot", camGo.transform, Vector3.zero).transform;
            inv.inventory = Child("Inventory", go.transform, Vector3.zero).transform;
            inv.inventoryCenterLocator = Child("InventoryCenter", inv.inventory, Vector3.zero).transform;
            MeshRenderer bag = Child("Bag", inv.inventory, Vector3.zero).AddComponent<MeshRenderer>();
            bag.material = new Material(Shader.Find("Standard"));
            inv.bagRenderer = bag;
            for (int i = 0; i < 2; i++)
            {
                // One inventory hand per player hand, with index i matching the player's hand i.
                inv.itemHands[i].handInventoryRoot = Child("HandInventory" + i, camGo.transform, Vector3.zero).transform;
                // The hand model sways down out of view while the hand holds an item.
                inv.itemHands[i].handModel = p.hands[i].handModel.GetComponent<ViewSway>();
                // Pocket i is keyed "Pocket" + (i + 1), matching the Pocket1 and Pocket2 actions,
                // targets hand i, and sits at x = i - 0.5, that is -0.5 and 0.5, one unit below
                // the inventory.
                inv.pockets.Add(new Inventory.Pocket { key = "Pocket" + (i + 1), targetHandID = i, transform = Child("Pocket" + (i + 1), inv.inventory, new Vector3(i - 0.5f, -1, 0)).transform });
            }
            return p;
        }

        #endregion

        #region Frames, keyboard and screen

        /// <summary>Ends the run as Unity quits: every object is destroyed (OnDestroy saves).</summary>
        public static void Quit()
        {
            // The Reset leaves the host empty; Setup must run again before another Load.
            StubHost.Reset();
        }

        /// <summary>Loads a scene by name now, as Unity loads the first scene.</summary>
        public static void Load(string scene)
        {
            // The scene's first screen is printed at once, before any frame has run.
            StubHost.LoadFirstScene(scene);
            Print();
        }

        /// <summary>Runs frames of 1/60 s, printing what the screen shows after each.</summary>
        public static void Step(int frames = 1)
        {
            // The loop stops early once the game has asked to quit, so fewer frames than requested
            // may run.
            for (int i = 0; i < frames && !StubHost.QuitRequested; i++)
            {
                StubHost.Step();
                Print();
            }
        }

        /// <summary>
        /// Types a line into the game's console as a player does: Shift+BackQuote opens it, the
        /// line goes into its input field, Return submits it and Shift+BackQuote closes it again
        /// (an open console locks the player's input); then a few frames run.
        /// </summary>
        public static void Type(string line, int frames = 120)
        {
            // Without a console in the scene, the line is dropped and no frames run.
            if (CommandConsole.instance == null)
            {
                return;
            }
            // The console is opened only when it is closed, since the same keys would close an
            // open one.
            if (!CommandConsole.IsConsoleVisible())
            {
                ToggleConsole();
            }
            CommandConsole.instance.inputField.text = line;
            // Return is held for exactly one frame, the frame in which the console submits the
            // line.
            Input.StubPressKey(KeyCode.Return);
            Step();
            Input.StubReleaseKey(KeyCode.Return);
            // The console may already have closed itself (a scene load, for example), so it is
            // closed only when still visible.
            if (CommandConsole.IsConsoleVisible())
            {
                ToggleConsole();
            }
            // At least one frame, so the console keys are seen released before the next line.
            Step(Math.Max(1, frames));
        }

        static void ToggleConsole()
        {
            // Both keys go down, one frame runs, then both come up. The release is seen by the
            // next frame.
            Input.StubPressKey(KeyCode.LeftShift);
            Input.StubPressKey(KeyCode.BackQuote);
            Step();
            Input.StubReleaseKey(KeyCode.BackQuote);
            Input.StubReleaseKey(KeyCode.LeftShift);
        }

        // Prints new console lines, header and achievement texts once fully typed, and a shown score screen.
        static void Print()
        {
            if (CommandConsole.instance != null)
            {
                string h = CommandConsole.instance.historyText.text;
                // A shorter history than already printed means it was cleared or replaced (for
                // example by a new scene's console), so printing starts again from its beginning.
                if (h.Length < printed)
                {
                    printed = 0;
                }
                if (h.Length > printed)
                {
                    // Only the new tail is printed, with leading newlines trimmed. For example,
                    // with printed = 10 and a history of 25 characters, characters 10 to 24 are
                    // printed, then printed becomes 25.
                    Output(h.Substring(printed).TrimStart('\n'));
                    printed = h.Length;
                }
            }
            CL_UIManager ui = CL_UIManager.instance;
            if (ui != null)
            {
                // Each header has its own key, so each is printed once whenever its text changes.
                Show("header", ui.header);
                Show("ascent", ui.ascentHeader);
                Show("highscore", ui.highscoreHeader);
                Show("tip", ui.tipHeader);
            }
            if (CL_AchievementManager.textInstance != null)
            {
                // The announced achievement is read through the scrawl on the achievement
                // manager's text instance.
                Show("achievement", CL_AchievementManager.textInstance.GetComponent<UT_TextScrawl>());
            }
            if (StatManager.instance != null && StatManager.instance.GetScoreScreen() != null)
            {
                UI_ScoreScreen s = StatManager.instance.GetScoreScreen();
                // An inactive score screen records an empty text, so the same death and tip lines
                // are printed again the next time the screen shows.
                Show("score", s.gameObject.activeInHierarchy ? s.deathText.text + " - " + s.tipText.text : "");
            }
        }

        static void Show(string key, UT_TextScrawl scrawl)
        {
            Febucci.UI.Core.TypewriterCore tw = scrawl.GetComponent<Febucci.UI.Core.TypewriterCore>();
            // A text is read only while the typewriter is neither typing it in nor erasing it, so
            // half-typed text is never printed.
            if (!tw.isShowingText && !tw.isHidingText)
            {
                Show(key, scrawl.GetComponent<TMP_Text>().text);
            }
        }

        static void Show(string key, string text)
        {
            // A missing key leaves last null, which counts as "". For example, the header going
            // "A", then "", then "A" prints "[header] A" twice, because the empty text is recorded
            // but not printed.
            shown.TryGetValue(key, out string last);
            if (text != (last ?? ""))
            {
                shown[key] = text;
                if (text != "")
                {
                    Output("[" + key + "] " + text);
                }
            }
        }

        #endregion

        #region Placeholders and helpers

        static GameObject New(string name) => new GameObject(name);

        static GameObject Child(string name, Transform parent, Vector3 localPosition)
        {
            GameObject go = new GameObject(name);
            // Passing false keeps local values, so the local position set next is relative to the
            // parent.
            go.transform.SetParent(parent, false);
            go.transform.localPosition = localPosition;
            return go;
        }

        // Restart and Main menu buttons beside a game-state controller.
        static void WaysOn(UT_GameStateController state)
        {
            // The buttons are children of the controller's object and call its restart and main
            // menu methods.
            Button("Restart", state.transform, state.RestartScene);
            Button("MainMenu", state.transform, state.LoadMainMenu);
        }

        // A button whose click calls the method (on a prefab, the clone's copy calls the clone's).
        static Button Button(string name, Transform parent, UnityEngine.Events.UnityAction onClick)
        {
            Button b = Child(name, parent, Vector3.zero).AddComponent<Button>();
            // The click calls the given method, which is bound when the button is made.
            b.onClick.AddListener(onClick);
            return b;
        }

        /// <summary>
        /// Each text is a TextMeshProUGUI on its own child object at the parent's origin.
        /// </summary>
        static TMP_Text Text(string name, Transform parent) => Child(name, parent, Vector3.zero).AddComponent<TextMeshProUGUI>();

        static UT_TextScrawl Scrawl(string name, Transform parent)
        {
            // A scrawl is a text with a per-character typewriter and the scrawl component on the
            // same object. Print's Show waits on that typewriter.
            GameObject go = Text(name, parent).gameObject;
            go.AddComponent<TypewriterByCharacter>();
            return go.AddComponent<UT_TextScrawl>();
        }

        // Sound groups as "group:set,set...", a placeholder clip each.
        static void Sounds(UT_AudioClipHandler clips, params string[] groups)
        {
            foreach (string g in groups)
            {
                // Each entry must hold a colon: the part before it names the group and the part
                // after lists its sets. For example, "climbing:handhold,drop" gives group climbing
                // with sets handhold and drop, whose clips are named "climbing-handhold" and
                // "climbing-drop".
                string[] parts = g.Split(':');
                var group = new UT_AudioClipHandler.AudioGroup { name = parts[0], audioSets = new List<UT_AudioClipHandler.AudioSet>() };
                foreach (string set in parts[1].Split(','))
                {
                    group.audioSets.Add(new UT_AudioClipHandler.AudioSet { name = set, clips = new List<AudioClip> { Clip(parts[0] + "-" + set) } });
                }
                clips.groups.Add(group);
            }
        }

        /// <summary>
        /// NameToLayer returns -1 for an unknown layer name, and Max turns that into layer 0.
        /// </summary>
        static int PlayerLayer => Mathf.Max(0, LayerMask.NameToLayer("Player"));

        /// <summary>
        /// A mono placeholder of 22050 samples at 44100 Hz, half a second long.
        /// </summary>
        static AudioClip Clip(string name) => AudioClip.Create(name, 22050, 1, 44100, false);

        static Sprite Sprite(string name)
        {
            // A 16 by 16 sprite with no texture and a centred pivot, named afterwards so that
            // lookups by name find it.
            Sprite s = UnityEngine.Sprite.Create(null, new Rect(0, 0, 16, 16), new Vector2(0.5f, 0.5f));
            s.name = name;
            return s;
        }

        /// <summary>
        /// Takes the first matching group. A name with no match makes the index throw.
        /// </summary>
        static AudioMixerGroup Group(string name) => mixer.FindMatchingGroups(name)[0];

        /// <summary>
        /// Every prefab is a child of the inactive prefab root, at its origin.
        /// </summary>
        static GameObject Prefab(string name) => Child(name, prefabs.transform, Vector3.zero);

        /// <summary>
        /// Looks up a non-public instance field by name on the target's runtime type and writes the
        /// value into it.
        /// </summary>
        static void SetField(object target, string field, object value) =>
            target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(target, value);

        #endregion
    }
}
