/*
 * Drives a running game host through saving and resuming, persistent stats and flags,
 * achievements, unlocks, scoring and recorded files. Each test calls World.Start, builds
 * components on new GameObjects through Place or UI, advances frames with Game.Step, and then
 * asserts on manager statics, on-screen text and files under World.DataFile. NewScene reloads the
 * main scene in the same process, so statics and objects kept with DontDestroyOnLoad survive it.
 * Restart tears the host down and sets it up again, so anything asserted afterwards must have come
 * back from disk. Tests that change shared statics, such as start items, the gamemode module or
 * hard mode, undo them in finally blocks so the change does not outlast the test even when an
 * assertion throws.
 */
using System.Collections.Generic;
using System.IO;
using Host;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// Saving and resuming runs, stats, achievements, unlocks, scoring, leaderboards, flags and records.
/// </summary>
public class SaveTests
{
    /// <summary>
    /// Creates an active root object and adds a T to it, so that component's Awake and OnEnable run
    /// inside AddComponent, before the caller sets any field. Tests that need fields in place
    /// before those callbacks build the object inactive instead.
    /// </summary>
    static T Place<T>(string name) where T : Component
    {
        return new GameObject(name).AddComponent<T>();
    }

    // Quits (every object is destroyed, so the save is written) and starts again in the same data folder.
    static void Restart(string scene = Game.GameMain)
    {
        Game.Quit();
        Game.Setup();
        Game.Load(scene);
        // The 180 frames let the reloaded scene and its managers start before the caller reads
        // save data, which callers do right after Restart returns.
        Game.Step(180);
    }

    /// <summary>
    /// Loads the main scene without quitting, so in-memory statics carry over, unlike Restart;
    /// objects placed in the old scene are destroyed by the load.
    /// </summary>
    static void NewScene()
    {
        SceneManager.LoadScene(Game.GameMain);
        Game.Step(240);
    }

    [Fact]
    public void SaveRun_WritesTheSessionFile_AndContinueRestoresAndDeletesIt()
    {
        World.Start();
        // Hard mode opens with ACH_ABYSS.
        Place<UT_AchievementSetter>("Setter").GetAchievement("ACH_ABYSS");
        // Hard mode changes the session file's name: here it is written as
        // ascend-hardmode-save.session, while with the setting off the same SaveRun writes
        // ascend-save.session.
        SettingsManager.settings.g_hard = true;
        try
        {
            // The parent is inactive so the Rope template never runs as a live item, and
            // DontDestroyOnLoad keeps it alive through the scene loads below so the start item can
            // still be resolved.
            GameObject prefabs = new GameObject("TestPrefabs");
            prefabs.SetActive(false);
            Object.DontDestroyOnLoad(prefabs);
            GameObject rope = new GameObject("Item_Rope");
            rope.transform.SetParent(prefabs.transform);
            Item_Object ropeItem = rope.AddComponent<Item_Object>();
            ropeItem.itemData.itemName = "Rope";
            ropeItem.itemData.prefabName = "Item_Rope";
            // Adding the template to the base database and refreshing the list is what lets the id
            // Item_Rope be looked up when the start items are given out.
            CL_AssetManager.GetDatabase("base").itemPrefabs.Add(rope);
            CL_AssetManager.RefreshDatabaseList();
            // The start item gives the new scene's player a Rope. It is cleared straight after
            // that scene loads, so the resumed scene gives out none, and the Rope asserted later
            // can only have come from the session file.
            CL_GameManager.gamemode.startItems.Add(new M_Gamemode.SpawnItem { itemid = "Item_Rope" });
            NewScene();
            CL_GameManager.gamemode.startItems.Clear();

            UT_GameStateController state = Place<UT_GameStateController>("State");
            // Roaches are set to 7 before saving and to 0 afterwards, so reading 7 after the
            // resume shows the value came from the session file.
            state.SetRoaches(7);
            UT_SaveDataCounter counter = Place<UT_SaveDataCounter>("Counter");
            counter.saveFlagName = "door";
            // Logs the first door count into the session stats, which the save then carries.
            counter.LogData();
            // 600 frames build up game time, so the later check that the resumed time is at least
            // the saved time is not passed by two zeros.
            Game.Step(600);
            float time = CL_GameManager.gMan.GetGameTime();

            state.SaveRun(false);
            string file = World.DataFile("Sessions/ascend-hardmode-save.session");
            Assert.True(File.Exists(file));

            state.SetRoaches(0);
            // The flag is read on the next scene load, which restores the session. The asserts
            // after it show that loading both clears the flag and deletes the file, so a run can
            // be continued only once.
            CL_SaveManager.loadSessionSaveOnLoad = true;
            NewScene();

            Assert.Equal(7, CL_GameManager.roaches);
            Assert.True(CL_GameManager.gMan.GetGameTime() >= time);
            Assert.Contains(ENT_Player.GetInventory().bagItems, i => i.itemName == "Rope");
            Assert.False(File.Exists(file));
            Assert.False(CL_SaveManager.loadSessionSaveOnLoad);
            // The resumed session stats count on from the saved ones, in one entry.
            Place<UT_SaveDataCounter>("Counter").saveFlagName = "door";
            // The counter placed before the scene change was destroyed with the old scene, so this
            // finds the new one. One saved count plus this one gives 2.
            Object.FindObjectOfType<UT_SaveDataCounter>().LogData();
            Assert.Equal(2, StatManager.GetStatisticInt(StatManager.sessionStats, "counter-door-amount"));
            Assert.Single(StatManager.sessionStats.statistics, s => s.id == "counter-door-amount");
        }
        finally
        {
            // Undoes both shared settings even when an assertion failed, since the gamemode and
            // settings objects outlive this test.
            CL_GameManager.gamemode.startItems.Clear();
            SettingsManager.settings.g_hard = false;
        }
    }

    /// <summary>
    /// Builds an item template under a new inactive, scene-persistent parent and registers it in
    /// the base database. itemName and prefabName both take the given name, for example Item_Rope
    /// for both, so tests can spawn by that id and then find the result by itemName.
    /// </summary>
    static Item_Object ItemPrefab(string name)
    {
        GameObject prefabs = new GameObject("TestPrefabs");
        prefabs.SetActive(false);
        Object.DontDestroyOnLoad(prefabs);
        GameObject go = new GameObject(name);
        go.transform.SetParent(prefabs.transform);
        Item_Object item = go.AddComponent<Item_Object>();
        item.itemData.itemName = name;
        item.itemData.prefabName = name;
        CL_AssetManager.GetDatabase("base").itemPrefabs.Add(go);
        CL_AssetManager.RefreshDatabaseList();
        return item;
    }

    [Fact]
    public void DiskCheckpoints_CountLives_AndLoadingOneUsesALifeAndMovesThePlayerBack()
    {
        World.Start();
        UT_SaveChecker checker = Place<UT_SaveChecker>("SaveChecker");
        checker.saveId = "disk-1";
        checker.saveType = CL_SaveManager.SaveState.SaveType.disk;
        int found = 0, missing = 0;
        // The counters record what the checker reports; after two frames it has checked once by
        // itself and found no disk-1 state.
        checker.trueEvent.AddListener(() => found++);
        checker.falseEvent.AddListener(() => missing++);
        Game.Step(2);
        Assert.Equal(1, missing);

        Transform player = ENT_Player.playerObject.transform;
        Vector3 saved = player.position;
        // The amounts add up on one state: 2 first, then 2 - 1 = 1, then 1 + 1 = 2, as the lives
        // asserts read. The first returned reference is kept for LoadSave.
        CL_SaveManager.SaveState disk = CL_SaveManager.CreateOrUpdateSaveState("disk-1", "disk", CL_SaveManager.SaveState.SaveType.disk, 2);
        CL_SaveManager.CreateOrUpdateSaveState("disk-1", "disk", CL_SaveManager.SaveState.SaveType.disk, -1);
        Assert.Equal(1, CL_SaveManager.GetNumberOfDiskLives());
        CL_SaveManager.CreateOrUpdateSaveState("disk-1", "disk", CL_SaveManager.SaveState.SaveType.disk, 1);
        Assert.Equal(2, CL_SaveManager.GetNumberOfDiskLives());
        checker.Check();
        Assert.Equal(1, found);

        // Moving the player 3 units away lets the position assert prove the load moved them back
        // to where the state was made.
        player.position = saved + new Vector3(3, 0, 0);
        Game.Step(2);
        // Loading a disk state uses one life, 2 down to 1, prints the remaining lives and leaves a
        // hammer in the bag. The 300 frames let the reload finish first.
        CL_SaveManager.LoadSave(disk);
        Game.Step(300);

        Assert.Equal(1, CL_SaveManager.GetNumberOfDiskLives());
        Assert.True((player.position - saved).magnitude < 1f);
        Assert.Contains(World.Screen, l => l.Contains("Life Lost. 1 Life Remaining."));
        Assert.Contains(ENT_Player.GetInventory().bagItems, i => i.itemName == "Item_Hammer");
    }

    [Fact]
    public void ResumedRun_KeepsAUsedTriggerSpawnerOff_AndMovedEntitiesWhereTheyWere()
    {
        World.Start();
        Item_Object rope = ItemPrefab("Item_Rope");
        // Components are added to the M_Level_Blank prefab itself, so every instance of that level
        // in the scenes below carries a child named Spawner and a box.
        GameObject levelPrefab = CL_AssetManager.GetAssetGameObject("M_Level_Blank");
        UT_TriggerSpawner spawner = UI<UT_TriggerSpawner>("Spawner", levelPrefab.transform);
        spawner.saveState = true;
        spawner.saveStateID = "spawner-1";
        // Min and max both set to 1 make exactly one Rope spawn, which the first Single assert
        // counts.
        spawner.minSpawnAmount = spawner.maxSpawnAmount = 1;
        spawner.spawnObjects = new List<GameObject> { rope.gameObject };
        GameEntity box = UI<GameEntity>("Ent_Box", levelPrefab.transform);
        // The entity id and its entry in entityPrefabs let the saved box be matched back to a
        // prefab when the run is resumed.
        box.entityPrefabID = "Ent_Box";
        CL_AssetManager.GetDatabase("base").entityPrefabs.Add(box.gameObject);
        CL_AssetManager.RefreshDatabaseList();
        NewScene();
        M_Level level = Object.FindObjectOfType<M_Level>();
        Assert.Single(level.GetComponentsInChildren<Item_Object>());
        // Moves the only box to local (2,0,0) so the resumed scene can be checked for that exact
        // position.
        level.GetComponentInChildren<GameEntity>().transform.localPosition = new Vector3(2, 0, 0);

        Place<UT_GameStateController>("State").SaveRun(false);
        CL_SaveManager.loadSessionSaveOnLoad = true;
        NewScene();

        level = Object.FindObjectOfType<M_Level>();
        // After the resume, the spawner that already fired comes back inactive and no Rope exists
        // under the level. The box appears once, at its moved position, not once more at its
        // prefab position.
        Assert.False(level.transform.Find("Spawner").gameObject.activeSelf);
        Assert.Empty(level.GetComponentsInChildren<Item_Object>());
        Assert.Equal(new Vector3(2, 0, 0), Assert.Single(level.GetComponentsInChildren<GameEntity>()).transform.localPosition);
    }

    [Fact]
    public void ResetWorld_RefreshesTheResetStateHere_AndReloadsTheRoomWithJustAHammer()
    {
        World.Start();
        Transform player = ENT_Player.playerObject.transform;
        // Makes a reset state with amount 1 and the last argument true, which shows up as
        // forceRoomReset on the state read back later.
        CL_SaveManager.CreateOrUpdateSaveState("reset", "reset", CL_SaveManager.SaveState.SaveType.reset, 1, true);
        Vector3 here = player.position + new Vector3(3, 0, 0);
        // The player is moved 3 units before ResetWorld so the asserts can tell whether the reset
        // used this spot or an older one.
        player.position = here;
        Game.Step(2);

        Place<UT_GameStateController>("State").ResetWorld();
        Game.Step(120);

        CL_SaveManager.SaveState reset = CL_SaveManager.GetSaveStateByID("reset", CL_SaveManager.SaveState.SaveType.reset);
        // ResetWorld raises the amount from 1 to 2 and keeps forceRoomReset. The player ends up
        // near the moved spot with exactly one hammer, so the room was reloaded from a reset state
        // taken here.
        Assert.Equal(2, reset.amount);
        Assert.True(reset.forceRoomReset);
        Assert.True((player.position - here).magnitude < 1f);
        Assert.Single(ENT_Player.GetInventory().bagItems, i => i.itemName == "Item_Hammer");
    }

    [Fact]
    public void Runs_GrowTheSavedTotalsAndModeStats_WhichTheStatPartsRead()
    {
        World.Start();
        // The kill command ends the run and the 300 frames let it finish. Each run adds one, so
        // two kills give runs = 2 in both the global and the mode stats.
        World.Type("kill", 300);
        Restart();
        World.Type("kill", 300);
        Restart();

        Assert.Equal(2, StatManager.GetStatisticInt(StatManager.saveData.gameStats, "runs"));
        Assert.Equal(2, StatManager.GetStatisticInt(CL_GameManager.gamemode.GetGamemodeSaveData().stats, "runs"));
        Assert.True(File.Exists(World.DataFile("save-backup.json")));

        TMP_Text text = Place<TextMeshProUGUI>("StatText");
        // The text object is switched off before UT_StatText is added and on again once its fields
        // are set, because the component fills the text when enabled. "Runs: " followed by 2 gives
        // "Runs: 2".
        text.gameObject.SetActive(false);
        UT_StatText stat = text.gameObject.AddComponent<UT_StatText>();
        stat.source = UT_StatText.StatSource.baseGamemode;
        stat.statistic = "runs";
        stat.textPrefix = "Runs: ";
        text.gameObject.SetActive(true);
        Assert.Equal("Runs: 2", text.text);

        UT_StatChecker checker = Place<UT_StatChecker>("StatChecker");
        checker.session = false;
        checker.statName = "runs";
        checker.evaluation = UT_StatChecker.Evaluation.greaterThan;
        // With session false the checker reads saved stats; runs is 2 and 2 > 1, so the true event
        // fires.
        checker.evaluationInteger = 1;
        bool passed = false;
        checker.trueEvent.AddListener(() => passed = true);
        checker.Check();
        Assert.True(passed);

        UT_SaveDataCounter counter = Place<UT_SaveDataCounter>("Counter");
        counter.saveFlagName = "door";
        counter.unityEventOnReachAmount = true;
        counter.targetCounterAmount = 2;
        int reached = 0;
        counter.succeedCounterEvent.AddListener(() => reached++);
        // The first count is 1, below the target of 2, so nothing fires. After the restart a new
        // counter logs again and reaches 2, which fires exactly once. This shows the first count
        // survived on disk.
        counter.LogData();
        Restart();
        counter = Place<UT_SaveDataCounter>("Counter");
        counter.saveFlagName = "door";
        counter.unityEventOnReachAmount = true;
        counter.targetCounterAmount = 2;
        counter.succeedCounterEvent.AddListener(() => reached++);
        counter.LogData();
        Assert.Equal(1, reached);
    }

    [Fact]
    public void CorruptSaveFile_IsKeptAside_AndTheBackupLoads()
    {
        World.Start();
        World.Type("kill", 300);
        Restart();
        // Copies the current save, which holds one run, over the backup so the backup has a known
        // value.
        File.WriteAllText(World.DataFile("save-backup.json"), File.ReadAllText(World.DataFile("save.json")));
        // Quitting comes before the garbage is written because quitting writes the save; the other
        // order would overwrite the bad file.
        Game.Quit();
        File.WriteAllText(World.DataFile("save.json"), "{ this is not a save file at all");
        Game.Setup();
        Game.Load(Game.GameMain);
        Game.Step(60);

        // The unreadable file is kept as save-error-backup.json, and runs = 1 shows the values
        // came from the backup.
        Assert.True(File.Exists(World.DataFile("save-error-backup.json")));
        Assert.Equal(1, StatManager.GetStatisticInt(StatManager.saveData.gameStats, "runs"));
    }

    [Fact]
    public void CorruptSaveFile_WithNoBackup_StartsAFreshSave()
    {
        World.Start();
        Game.Quit();
        File.WriteAllText(World.DataFile("save.json"), "{ this is not a save file at all");
        Game.Setup();
        Game.Load(Game.GameMain);
        Game.Step(60);

        Assert.True(StatManager.initialized);
        // An unreadable save still ends in an initialized save manager whose data carries version
        // 3.
        Assert.Equal(3, StatManager.saveData.version);
    }

    [Fact]
    public void OldVersionSave_IsBackedUpAndUpgraded_WithRoachesMovedToTheBank()
    {
        World.Start();
        Game.Quit();
        // A version 2 save whose ASCEND mode stats hold a bank-roaches value of 5.
        File.WriteAllText(World.DataFile("save.json"), "{\"gameStats\":{\"statistics\":[]},\"gameModes\":[{\"name\":\"ASCEND\",\"stats\":{\"statistics\":[{\"id\":\"bank-roaches\",\"type\":0,\"value\":\"5\"}]}}],\"version\":2}");
        Game.Setup();
        Game.Load(Game.GameMain);
        Game.Step(60);

        // Loading copies the old file to Backups/save-backup-v2.json, raises the version to 3 and
        // moves the 5 roaches into the standard-bank entry.
        Assert.True(File.Exists(World.DataFile("Backups/save-backup-v2.json")));
        Assert.Equal(3, StatManager.saveData.version);
        Assert.Equal(5, StatManager.saveData.GetRoachBankByID("standard-bank").value);
    }

    [Fact]
    public void EraseSaveData_DeletesTheSavedTotals()
    {
        World.Start();
        World.Type("kill", 300);
        Restart();
        // erasesavedata needs cheats on; after it, runs reads 0 and save.json is gone.
        World.Type("cheats true");
        World.Type("erasesavedata", 240);

        Assert.Equal(0, StatManager.GetStatisticInt(StatManager.saveData.gameStats, "runs"));
        Assert.False(File.Exists(World.DataFile("save.json")));
    }

    [Fact]
    public void SavedFlags_AreListed_SurviveANewSceneAndARestart_AndDriveFlagParts()
    {
        World.Start();
        UT_CheckFlag check = Place<UT_CheckFlag>("CheckFlag");
        check.flagName = "door";
        // Setting the same saved flag twice keeps the last value, so door is false. bell is set
        // with SetFlag instead and is not kept as a saved flag.
        check.SetSaveFlag("door:true");
        check.SetSaveFlag("door:false");
        check.SetFlag("bell:true");
        Assert.False(CL_GameManager.GetGameFlag("door").state);
        Assert.True(CL_GameManager.HasActiveFlag("bell"));

        NewScene();
        // After a scene change the saved door flag is still there while bell is gone.
        Assert.False(CL_GameManager.GetGameFlag("door").state);
        Assert.Null(CL_GameManager.GetGameFlag("bell"));
        // Setting door true with the last argument true makes it survive a full restart.
        CL_GameManager.SetGameFlag("door", true, "", true);
        Restart();
        Assert.True(CL_GameManager.HasActiveFlag("door"));

        check = Place<UT_CheckFlag>("CheckFlag");
        check.flagName = "door";
        int trues = 0;
        check.flagTrueEvent.AddListener(() => trues++);
        // With door true, one check fires the true event once.
        check.CheckFlag();
        Assert.Equal(1, trues);

        GameObject shown = new GameObject("Shown");
        // The toggle is added to an inactive object so its flag is set before it first enables; it
        // acts when enabled. With door true the object stays shown, and after hideIfTrue is set,
        // the next enable hides it.
        shown.SetActive(false);
        shown.AddComponent<UT_FlagToggle>().flag = "door";
        shown.SetActive(true);
        Assert.True(shown.activeSelf);
        shown.GetComponent<UT_FlagToggle>().hideIfTrue = true;
        shown.SetActive(false);
        shown.SetActive(true);
        Assert.False(shown.activeSelf);

        World.Type("cheats true");
        // listflags needs cheats on and prints each flag with its state.
        Assert.Contains("Flag: door -- True", World.Type("listflags"));
    }

    [Fact]
    public void Achievements_FromThresholdsAndSetters_AreSavedAsFlags_AndReachSteam_AndGiveExperience()
    {
        World.Start();
        int xp = CL_ProgressionManager.playerExperience;

        // 50 roaches and 90 frames pass the ACH_50ROACHES threshold. The unlock reaches the
        // Steamworks achievement, prints an achievement line and adds 10 experience.
        CL_GameManager.roaches = 50;
        Game.Step(90);
        Assert.True(CL_AchievementManager.GetAchievementValue("ACH_50ROACHES"));
        Assert.True(new Steamworks.Data.Achievement("ACH_50ROACHES").State);
        Assert.Contains(World.Screen, l => l.StartsWith("[achievement] <size=30>ACH_50ROACHES"));
        Assert.Equal(xp + 10, CL_ProgressionManager.playerExperience);

        Place<UT_AchievementSetter>("Setter").GetAchievement("ACH_PIPEWORKS");
        UT_LocationDataCollector visit = Place<UT_LocationDataCollector>("Visit");
        visit.locationName = "top";
        visit.unlockAchievement = true;
        visit.unlockName = "ACH_HABITATION";
        visit.unlockVisitAmount = 2;
        // The collector needs two visits to the location: after the first LogData the achievement
        // is still locked, and after the second it is unlocked.
        visit.LogData();
        Assert.False(CL_AchievementManager.GetAchievementValue("ACH_HABITATION"));
        visit.LogData();
        Assert.True(CL_AchievementManager.GetAchievementValue("ACH_HABITATION"));
        Assert.True(CL_AchievementManager.GetAchievementValue("ACH_PIPEWORKS"));
        // One kept to modes with a tag that neither this mode nor its base has is refused.
        CL_AchievementManager.instance.achievementCollections[0].achievements.Find(a => a.id == "ACH_ROCKETJUMP").modeTagWhitelist = new List<string> { "rockets" };
        NewScene();
        // The current mode and its base lack the rockets tag that was whitelisted above, so
        // setting ACH_ROCKETJUMP leaves it false.
        CL_AchievementManager.SetAchievementValue("ACH_ROCKETJUMP", true);
        Assert.False(CL_AchievementManager.GetAchievementValue("ACH_ROCKETJUMP"));

        Restart();
        // After a restart the unlocked achievements read back as saved flags. Saved experience is
        // 30 above the start, 10 of that from ACH_50ROACHES as asserted earlier.
        Assert.True(StatManager.saveData.GetFlagState("ACH_50ROACHES"));
        Assert.True(StatManager.saveData.GetFlagState("ACH_HABITATION"));
        Assert.Equal(xp + 30, StatManager.GetStatisticInt(StatManager.saveData.gameStats, "progression-experience"));
    }

    /// <summary>
    /// Parents a new object with worldPositionStays false, so its local position, rotation and
    /// scale stay the identity under the parent.
    /// </summary>
    static T UI<T>(string name, Transform parent) where T : Component
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent, false);
        return go.AddComponent<T>();
    }

    [Fact]
    public void ChallengeWin_GivesAMedal_CountsObjectives_SavesBestMedal_AndPostsToTheLeaderboardPanel()
    {
        World.Start();
        M_Gamemode mode = CL_GameManager.gamemode;
        GamemodeModule_Challenge challenge = new GamemodeModule_Challenge();
        // Score requirements of 0, 1 and 100000; a score of 900 meets Bronze and Silver but not
        // Gold, so the run earns Silver, stored as medal rank 2.
        challenge.medals = new List<GamemodeModule_Challenge.Medal>
        {
            new GamemodeModule_Challenge.Medal { medalTitle = "Bronze", scoreRequirement = 0 },
            new GamemodeModule_Challenge.Medal { medalTitle = "Silver", scoreRequirement = 1 },
            new GamemodeModule_Challenge.Medal { medalTitle = "Gold", scoreRequirement = 100000 },
        };
        mode.gamemodeModule = challenge;
        try
        {
            NewScene();
            CH_ChallengeCounter counter = Place<CH_ChallengeCounter>("Counter");
            // The two UnityEvents are built here because the objective is made in code, and
            // AddListener below needs an event that is not null.
            counter.objectives = new List<CH_ChallengeCounter.ObjectiveCounter>
            {
                new CH_ChallengeCounter.ObjectiveCounter { objectiveTitle = "Bells", objectiveDesc = "{count}/{goal}", progressHeaderDesc = "", finishedHeaderDesc = "All bells", targetAmount = 2, counterSuccessEvent = new UnityEngine.Events.UnityEvent(), counterProgressEvent = new UnityEngine.Events.UnityEvent() },
            };
            int rung = 0;
            counter.objectives[0].counterSuccessEvent.AddListener(() => rung++);
            Game.Step(2);
            // Two adds reach the target of 2, so the success event fires once and the
            // {count}/{goal} description renders as a green 2/2 under the title.
            counter.AddToCounter(1);
            counter.AddToCounter(1);
            Assert.Equal(1, rung);
            Assert.Contains(Object.FindObjectsOfType<TMP_Text>(), t => t.text == "Bells\n<color=green>2/2</color>");

            GamemodeModule_Challenge.AddScore(900);
            Place<UT_GameStateController>("State").state = "win";
            // Sending the win state ends the run; the 180 frames let the score screen and the
            // saved medal update.
            Object.FindObjectOfType<UT_GameStateController>().Send();
            Game.Step(180);

            Assert.Equal("Silver", StatManager.instance.GetScoreScreen(true).scoreRankText.text);
            Assert.Equal(2, StatManager.GetStatisticInt(mode.GetGamemodeSaveData().stats, "best-medal"));
            Assert.True(mode.HasWonGamemode());
            Assert.Equal(2, ChallengeMode.GetMedalRankFromGamemode(mode));

            // The run is on the mode screen's leaderboard.
            int score = (int)mode.GetPlayerScore(true);
            float time = CL_GameManager.gMan.GetGameTime();
            World.Type("click MainMenu");
            World.Type("click Play");
            World.Type("click GM_Ascend");
            Leaderboard_Panel panel = UI_GamemodeScreen.instance.activePanels["standard"].leaderboard;
            Leaderboard_Score first = panel.GetComponentsInChildren<Leaderboard_Score>()[0];
            Assert.Equal("Score", panel.scoreTypeText.text);
            Assert.Equal(score.ToString(), first.scoreText.text);
            World.Type("click SwitchScore");
            Assert.Equal("Time", panel.scoreTypeText.text);
            // The time column shows whole seconds as hh:mm:ss; for example, 75.6 seconds is cut to
            // 75 and shown as 00:01:15.
            Assert.Equal(System.TimeSpan.FromSeconds((int)time).ToString(@"hh\:mm\:ss"), first.scoreText.text);
        }
        finally
        {
            // Clears the challenge module from the shared gamemode whether or not the test passed.
            mode.gamemodeModule = null;
        }
    }

    /// <summary>
    /// Builds a popup inactive so its icon and text are set before any OnEnable runs; the
    /// RectTransform is added first so the UI children have one to sit under.
    /// </summary>
    static UI_ProgressionPopup Popup(string name)
    {
        GameObject go = new GameObject(name);
        go.SetActive(false);
        go.AddComponent<RectTransform>();
        UI_ProgressionPopup popup = go.AddComponent<UI_ProgressionPopup>();
        popup.icon = UI<UnityEngine.UI.Image>("Icon", go.transform);
        popup.text = UI<TextMeshProUGUI>("Text", go.transform);
        return popup;
    }

    /// <summary>
    /// Makes an unlock asset whose title, log text and hint are derived from the name, needing the
    /// given amount of experience.
    /// </summary>
    static ProgressionUnlock Unlock(string name, int experience)
    {
        ProgressionUnlock unlock = ScriptableObject.CreateInstance<ProgressionUnlock>();
        unlock.name = name;
        unlock.unlockTitle = name;
        unlock.unlockLogDescription = name + " log";
        unlock.unlockHint = "Climb more";
        unlock.unlockExperience = experience;
        return unlock;
    }

    [Fact]
    public void Experience_FromAnAchievement_UnlocksWithAPopup_ListedAtTheEnd_AndInTheLog()
    {
        World.Start();
        CL_ProgressionManager host = CL_ProgressionManager.instance;
        // The existing manager is replaced with one built inactive, so the unlock list and the
        // reused popup and death list are set before it enables.
        Object.DestroyImmediate(host.gameObject);
        // Rope needs 10 experience and drill 9999, so the 10 from one achievement unlocks only
        // rope.
        ProgressionUnlock rope = Unlock("rope", 10), drill = Unlock("drill", 9999);
        GameObject go = new GameObject("Progression");
        go.SetActive(false);
        CL_ProgressionManager progression = go.AddComponent<CL_ProgressionManager>();
        progression.unlockList = new List<ProgressionUnlock> { rope, drill };
        progression.popupAsset = host.popupAsset;
        progression.deathList = host.deathList;
        go.SetActive(true);
        Assert.False(CL_ProgressionManager.HasProgressionUnlock("rope"));

        Place<UT_AchievementSetter>("Setter").GetAchievement("ACH_RODGOD");
        Game.Step(30);
        // Ten experience meets rope's requirement: the unlock is recorded, an unlock_rope flag is
        // set, and the popup shows the title in capitals.
        Assert.Equal(10, CL_ProgressionManager.playerExperience);
        Assert.True(CL_ProgressionManager.HasProgressionUnlock("rope"));
        Assert.True(CL_GameManager.HasActiveFlag("unlock_rope"));
        Assert.Contains("ROPE", progression.popupAsset.text.text);

        World.Type("kill", 300);
        // After the run ends, the death screen lists the unlock in its popups.
        Assert.Contains(progression.deathList.GetComponentsInChildren<UI_ProgressionPopup>(), p => p.text.text.Contains("ROPE"));

        UI_ProgressionPopup log = Popup("Log");
        log.gameObject.AddComponent<UI_ProgressionLog>().unlock = rope;
        UI_ProgressionPopup locked = Popup("Locked");
        locked.gameObject.AddComponent<UI_ProgressionLog>().unlock = drill;
        log.gameObject.SetActive(true);
        locked.gameObject.SetActive(true);
        Game.Step(1);
        // An unlocked log entry shows its log text in capitals; a locked one shows REDACTED with
        // its hint.
        Assert.Contains("ROPE LOG", log.text.text);
        Assert.Contains("REDACTED", locked.text.text);
        Assert.Contains("Climb more", locked.text.text);

        Restart();
        // The experience total comes back after a restart.
        Assert.Equal(10, CL_ProgressionManager.playerExperience);
    }

    [Fact]
    public void Race_TimesTheLevel_KeepsTheBestTime_AndObjectivesShowIt()
    {
        World.Start();
        M_Level level = Object.FindObjectOfType<M_Level>();
        // The race controller sits under the level, and its times are stored under that level's
        // name.
        UT_RaceController race = UI<UT_RaceController>("Race", level.transform);
        UT_ObjectiveController objective = Place<UT_ObjectiveController>("Objective");
        objective.objectiveID = "goal";
        objective.objectiveTitle = "Goal";
        // createObjectiveOnStart makes the objective appear within the two frames, and updating
        // the description changes its shown text to "Goal\nReach the top".
        objective.createObjectiveOnStart = true;
        Game.Step(2);
        objective.UpdateObjectiveDescription("Reach the top");
        Assert.Contains(Object.FindObjectsOfType<TMP_Text>(), t => t.text == "Goal\nReach the top");

        race.RaceTrackerStart();
        // 60 frames come out as about one second, which is what the 0.9 to 1.1 range allows. The
        // first time is also a new best.
        Game.Step(60);
        race.RaceTrackerEnd();
        Assert.Contains(Object.FindObjectsOfType<TMP_Text>(), t => t.text.StartsWith("RACE: "));
        Assert.Contains(Object.FindObjectsOfType<TMP_Text>(), t => t.text.StartsWith("<color=yellow>New Best Time!"));
        float best = StatManager.instance.GetLevelStat(level.levelName).bestTime;
        Assert.InRange(best, 0.9f, 1.1f);

        race.RaceTrackerStart();
        // A second run over 120 frames is slower, so the best time is unchanged, though both times
        // are recorded.
        Game.Step(120);
        race.RaceTrackerEnd();
        Assert.Equal(best, StatManager.instance.GetLevelStat(level.levelName).bestTime);
        Assert.Equal(2, StatManager.instance.GetLevelStat(level.levelName).times.Count);

        Restart();
        // The best time survives a restart.
        Assert.Equal(best, StatManager.instance.GetLevelStat(level.levelName).bestTime);
    }

    [Fact]
    public void TrainingMode_SetsSectorFlags_AndItsStartEventFloods()
    {
        World.Start();
        M_Gamemode mode = CL_GameManager.gamemode;
        GamemodeModule_Training training = new GamemodeModule_Training();
        // The flood template is kept under an inactive, scene-persistent parent so it survives
        // NewScene without running by itself; the renderer and material are given so the flood has
        // something to draw with.
        GameObject prefabs = new GameObject("TestPrefabs");
        prefabs.SetActive(false);
        Object.DontDestroyOnLoad(prefabs);
        GameObject flood = new GameObject("Flood");
        flood.transform.SetParent(prefabs.transform);
        training.floodAsset = flood.AddComponent<DEN_DeathFloor>();
        training.floodAsset.deathFloorRenderer = flood.AddComponent<MeshRenderer>();
        training.floodAsset.deathFloorRenderer.material = new Material(Shader.Find("Standard"));
        mode.gamemodeModule = training;
        // With hazardFlood on in the sector settings, the new scene sets a hazardFlood flag and no
        // race flag.
        GamemodeModule_Training.GetSectorSettings().hazardFlood = true;
        try
        {
            NewScene();
            Assert.True(CL_GameManager.HasActiveFlag("hazardFlood"));
            Assert.False(CL_GameManager.HasActiveFlag("race"));

            // Running the start event places a flood, which ends up below y = -40 after two
            // frames.
            Place<UT_GamemodeEventController>("Events").RunEvent("start");
            Game.Step(2);
            Assert.Contains(Object.FindObjectsOfType<DEN_DeathFloor>(), d => d.transform.position.y < -40);
        }
        finally
        {
            // Resets both statics so later tests get default sector settings and no module.
            GamemodeModule_Training.sectorSettings = null;
            mode.gamemodeModule = null;
        }
    }

    [Fact]
    public void Records_RunRecord_TrackerReplay_AndBugReport_AreWrittenUnderTheDataFolder()
    {
        // The tracker session is cleared before the run starts, so the session read after the kill
        // belongs to this test.
        CL_GameTracker.session = null;
        World.Start();
        UT_SpeedrunLogger logger = Place<UT_SpeedrunLogger>("Logger");
        logger.logString = "bell";
        logger.Log();
        // Saving the log writes one file matching runrecord-ASCEND-*.txt, holding the logged text
        // followed by " - ".
        logger.SaveLog();
        string[] records = Directory.GetFiles(World.DataFile("Run Records"), "runrecord-ASCEND-*.txt");
        Assert.Single(records);
        Assert.Contains("bell - ", File.ReadAllText(records[0]));

        // A bug report is written as its own Report-* folder holding sessionreport.txt, which
        // names the gamemode.
        Place<UT_GameStateController>("State").CreateBugReport();
        string[] reports = Directory.GetDirectories(World.DataFile("Reports"), "Report-*");
        Assert.Single(reports);
        Assert.Contains("Gamemode: ASCEND", File.ReadAllText(Path.Combine(reports[0], "sessionreport.txt")));

        UT_TrackObject bell = Place<UT_TrackObject>("Bell");
        bell.objectType = "bell";
        // Tracking everything records the bell object in the game data written when the run ends,
        // under an id starting "Bell:".
        bell.updateType = UT_TrackObject.UpdateType.everything;
        Game.Step(40);
        bell.transform.position = new Vector3(0, 3, 0);
        // The run's height is the highest the player reached, not where they fell to.
        Vector3 start = ENT_Player.playerObject.transform.position;
        // The player is sent 30 up and back down, so a height above 25 shows the session keeps the
        // highest point.
        ENT_Player.playerObject.Teleport(new Vector3(0, 30, 0));
        Game.Step(40);
        ENT_Player.playerObject.Teleport(start);
        Game.Step(40);
        World.Type("kill", 300);
        string data = File.ReadAllText(World.DataFile("gameData.dat"));
        Assert.Contains("\"id\":\"Bell:", data);
        Assert.Contains("\"type\":1", data);
        Assert.True(CL_GameTracker.session.maxHeight > 25, "max height " + CL_GameTracker.session.maxHeight);

        GameObject trackerPrefab = new GameObject("Tracker");
        // The tracker prefab and the replay object are built inactive, so every reference is set
        // before the replay enables.
        trackerPrefab.SetActive(false);
        trackerPrefab.AddComponent<UnityEngine.UI.Image>();
        GameObject replayGo = new GameObject("Replay");
        replayGo.SetActive(false);
        UI_SessionTracker replay = replayGo.AddComponent<UI_SessionTracker>();
        replay.trackerObject = trackerPrefab;
        replay.startPosition = UI<RectTransform>("Start", replayGo.transform);
        replay.endPosition = UI<RectTransform>("End", replayGo.transform);
        replay.endPosition.localPosition = new Vector3(0, 100, 0);
        replay.eventIcons = new List<UI_SessionTracker.EventIcons> { new UI_SessionTracker.EventIcons { name = "default" } };
        replayGo.SetActive(true);
        Game.Step(1);
        // Pressing and releasing the Quote key plays the replay; the 300 frames let it run through
        // the recorded session.
        Input.StubPressKey(KeyCode.Quote);
        Game.Step(1);
        Input.StubReleaseKey(KeyCode.Quote);
        Game.Step(300);
        Assert.Contains(replay.trackedObjects, t => t.name == "Bell" && t.objectType == "bell");
        // Played again, the replay starts over from its first tick with new icons.
        Input.StubPressKey(KeyCode.Quote);
        Game.Step(1);
        Input.StubReleaseKey(KeyCode.Quote);
        Game.Step(300);
        Assert.Single(replay.trackedObjects, t => t.name == "Bell");
        // Start and End, and an icon per tracked object.
        Assert.Equal(replay.trackedObjects.Count + 2, replay.transform.childCount);

        // A kill's place, composed for an event, reads back as the same point.
        var kill = CL_GameTracker.Session.Tick.Event.EventType.kill;
        // Composing the point for a kill event and decomposing the created event gives back (1.5,
        // 2, -3) exactly.
        string place = CL_GameTracker.ComposeData(kill, new Vector3(1.5f, 2, -3));
        Assert.Equal(new Vector3(1.5f, 2, -3), CL_GameTracker.DecomposeData(CL_GameTracker.CreateEvent("Bell", "1", "bell", kill, place)));
    }

    [Fact]
    public void GameStateController_Entries_ReachTheManagers()
    {
        World.Start();
        UT_GameStateController state = Place<UT_GameStateController>("State");
        // With the timer off, 30 frames leave the game time unchanged; it is switched back on
        // before the pause checks.
        state.SetTimerState(false);
        float time = CL_GameManager.gMan.GetGameTime();
        Game.Step(30);
        Assert.Equal(time, CL_GameManager.gMan.GetGameTime());
        state.SetTimerState(true);
        state.SetPause(true);
        Assert.True(CL_GameManager.gMan.pauseMenu.activeSelf);
        state.SetPause(false);
        Assert.False(CL_GameManager.gMan.pauseMenu.activeSelf);
        state.SetSafe(true);
        Assert.True(CL_GameManager.IsSafe());

        // Without hard mode the session is saved as ascend-save.session; DeleteSave removes that
        // file.
        state.SaveRun();
        Assert.True(File.Exists(World.DataFile("Sessions/ascend-save.session")));
        state.DeleteSave();
        Assert.False(File.Exists(World.DataFile("Sessions/ascend-save.session")));
        // Logging a counter puts an entry into the session stats, so the empty check after
        // ClearSessionStats shows they were cleared.
        Place<UT_SaveDataCounter>("Counter").LogData();
        state.ClearSessionStats();
        Assert.Empty(StatManager.sessionStats.statistics);

        GameObject seeded = new GameObject("Seeded");
        // The object starts active, so UT_SeededEnable runs on being added and leaves it inactive.
        seeded.AddComponent<UT_SeededEnable>();
        Assert.False(seeded.activeSelf);

        state.KillPlayer();
        Game.Step(2);
        Assert.True(CL_GameManager.isDead());
    }

    [Fact]
    public void LevelParts_CustomCommand_Cheats_Spawners_AndAnAddedDatabase()
    {
        World.Start();
        Item_Object rope = ItemPrefab("Item_Rope");
        UT_CustomCommand command = Place<UT_CustomCommand>("Command");
        command.commandName = "ring";
        command.cheat = false;
        // A non-cheat command, once added, runs from the console without cheats; each typing fires
        // its event once.
        command.AddCommand();
        int rung = 0;
        command.commandEvent.AddListener(() => rung++);
        World.Type("ring");
        Assert.Equal(1, rung);

        GameObject spawnerGo = new GameObject("Spawner");
        // The spawner is built inactive so its fields are set before enabling triggers
        // spawnOnStart. The spawned rope carries the custom data "uses:3".
        spawnerGo.SetActive(false);
        UT_SpawnEntityByID spawner = spawnerGo.AddComponent<UT_SpawnEntityByID>();
        spawner.idToSpawn = "Item_Rope";
        spawner.spawnOnStart = true;
        spawner.useCustomEntityData = true;
        spawner.entityData = new List<string> { "uses:3" };
        spawnerGo.SetActive(true);
        Game.Step(2);
        Assert.Equal(new List<string> { "uses:3" }, spawnerGo.GetComponentInChildren<Item_Object>().itemData.data);

        SpawnTable table = ScriptableObject.CreateInstance<SpawnTable>();
        // A spawn chance of 1 with the rope prefab makes the table spawner put a rope under the
        // current level within two frames.
        table.spawnList = new List<SpawnTable.SpawnTableAsset> { new SpawnTable.SpawnTableAsset { name = "rope", spawnChance = 1, prefabs = new List<GameObject> { rope.gameObject } } };
        GameObject tableGo = new GameObject("TableSpawner");
        tableGo.SetActive(false);
        UT_SPT_Spawner tableSpawner = tableGo.AddComponent<UT_SPT_Spawner>();
        tableSpawner.spawnTable = table;
        tableSpawner.scaleUp = false;
        tableGo.SetActive(true);
        Game.Step(2);
        Assert.Contains(Object.FindObjectOfType<M_Level>().GetComponentsInChildren<Item_Object>(), i => i.name.StartsWith("Item_Rope"));

        WKAssetDatabase mod = ScriptableObject.CreateInstance<WKAssetDatabase>();
        mod.id = "mod";
        GameObject modItem = new GameObject("Item_Mod");
        modItem.SetActive(false);
        mod.itemPrefabs.Add(modItem);
        GameObject modGo = new GameObject("ModDatabase");
        modGo.SetActive(false);
        // Enabling the component registers the mod database, so its item is found by name. The
        // finally block removes it again so the shared asset list goes back to how it was.
        modGo.AddComponent<UT_InitializeAssetDatabase>().database = mod;
        modGo.SetActive(true);
        try
        {
            Assert.Equal(modItem, CL_AssetManager.GetAssetGameObject("Item_Mod"));
        }
        finally
        {
            CL_AssetManager.RemoveDatabase("mod");
        }

        int caught = 0;
        // After enabling cheats and using noclip, the trigger has fired once. StopCheats then
        // turns noclip off.
        Place<UT_CheatTrigger>("CheatTrigger").hasCheatedEvent.AddListener(() => caught++);
        World.Type("cheats true");
        World.Type("noclip");
        Assert.Equal(1, caught);
        Assert.True(ENT_Player.playerObject.noclip);
        Place<UT_StopCheats>("StopCheats").StopCheats();
        Assert.False(ENT_Player.playerObject.noclip);
    }

    [Fact]
    public void BranchGenerator_GeneratesASideBranch_AndMovesThePlayerIntoIt()
    {
        World.Start();
        M_Level level = Object.FindObjectOfType<M_Level>();
        M_GenerationBranch side = ScriptableObject.CreateInstance<M_GenerationBranch>();
        side.id = "side";
        side.generationType = M_GenerationBranch.GenerationType.singleLevel;
        side.branchEnd = M_GenerationBranch.BranchEnd.end;
        // A single-level branch whose playlist is the blank level, ending after it.
        side.playlistLevels = new List<M_Level> { CL_AssetManager.GetAssetGameObject("M_Level_Blank").GetComponent<M_Level>() };
        UT_BranchGenerator generator = Place<UT_BranchGenerator>("Branch");
        generator.branch = new List<M_GenerationBranch> { side };
        generator.currentLevel = level;
        generator.startTransform = level.levelExit;

        // Generating from the current level's exit, then 60 frames, leaves the player in a branch
        // whose id starts with side and tracks one level.
        generator.Generate();
        Game.Step(60);

        Assert.StartsWith("side", WorldLoader.instance.GetCurrentBranch().id);
        Assert.Single(WorldLoader.instance.GetCurrentBranch().levelTracker);
    }

    [Fact]
    public void WorldLoaderController_RestartsFromItsList_OnlyWithBothRemoveFlags_AndUnloadsBelowTheCurrentPiece()
    {
        World.Start();
        M_Level blank = CL_AssetManager.GetAssetGameObject("M_Level_Blank").GetComponent<M_Level>();
        // A copy that does not pause generation, so both pieces of the list are placed.
        M_Level open = Object.Instantiate(blank, blank.transform.parent);
        open.lastLevel = false;
        // Reads the branch anew on each call, since generation can replace the current branch and
        // its tracker.
        List<WorldLoader.LevelInfo> tracker() => WorldLoader.instance.GetCurrentBranch().levelTracker;
        M_Level first = tracker()[0].level;
        UT_WorldLoaderController controller = Place<UT_WorldLoaderController>("Loader");
        controller.generationParameters = new WorldLoader.GenerationParameters { generationType = WorldLoader.GenerationParameters.GenerationType.replace, preloadLevels = new List<M_Level> { open, blank } };

        // Restarting removes every piece, so it waits for both the current and previous pieces to be let go.
        controller.removePreviousLevels = true;
        // With only removePreviousLevels set, nothing is replaced: the tracker still holds the
        // first level alone.
        controller.SendToWorldLoader();
        Game.Step(60);
        Assert.Single(tracker());
        Assert.Equal(first, tracker()[0].level);

        controller.removeCurrentLevels = true;
        controller.SendToWorldLoader();
        Game.Step(60);
        // With both flags set, the first level is destroyed; Unity's == reports a destroyed object
        // as null. The list's two pieces are then placed.
        Assert.True(first == null);
        Assert.Equal(2, tracker().Count);

        // Teleporting to the second piece's spawn makes it the current level after 30 frames.
        ENT_Player.playerObject.Teleport(tracker()[1].level.spawnPosition.position, Quaternion.identity, false);
        Game.Step(30);
        Assert.Equal(tracker()[1], WorldLoader.instance.GetCurrentBranch().currentLevel);
        M_Level lower = tracker()[0].level;
        // Unloading previous levels removes the piece below the current one from the tracker and
        // destroys it.
        controller.UnloadPreviousLevels();
        Game.Step(2);
        Assert.Single(tracker());
        Assert.True(lower == null);
    }
}
