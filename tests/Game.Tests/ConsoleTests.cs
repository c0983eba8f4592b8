/*
 * Drives the in-game command console end to end: each test starts a world, types lines with
 * World.Type, which returns the console's answer, and checks both the game state a command changed
 * and what the console printed. Cheat commands only answer after "cheats true", and tests switch
 * cheats, the game mode and the roach count back afterwards because these are static fields that
 * outlive a test. Logged swaps standard error so a test can assert that no exception text was
 * written. Keys presses and then releases keys across two frames so the console sees one full key
 * press.
 */
using System;
using System.IO;
using System.Linq;
using Host;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// The command console (job 26): Shift+BackQuote opens it, typed lines run the commands that the
/// game's scripts register, and each answers in the console's history.
/// </summary>
public class ConsoleTests
{
    /// <summary>
    /// Shortcut to the console singleton; because it is named Console, the standard console must be
    /// written out as System.Console in this class.
    /// </summary>
    static CommandConsole Console => CommandConsole.instance;

    // Runs the typing with the engine log (standard error) captured, as a player would watch it.
    static string Logged(Action typing)
    {
        // The previous writer is kept so the finally block can put it back even when typing
        // throws; otherwise later tests would keep writing into this test's StringWriter.
        TextWriter before = System.Console.Error;
        StringWriter log = new StringWriter();
        System.Console.SetError(log);
        try
        {
            typing();
        }
        finally
        {
            System.Console.SetError(before);
        }
        // Only reached when typing returns normally; an exception from typing still leaves
        // standard error restored before it propagates.
        return log.ToString();
    }

    /// <summary>
    /// Holds every key down for one frame and then releases all of them for a second frame, so
    /// LeftShift+BackQuote registers as one combination and calling this again counts as a new
    /// press.
    /// </summary>
    static void Keys(params KeyCode[] keys)
    {
        foreach (KeyCode k in keys)
        {
            Input.StubPressKey(k);
        }
        Game.Step();
        foreach (KeyCode k in keys)
        {
            Input.StubReleaseKey(k);
        }
        Game.Step();
    }

    [Fact]
    public void EveryOtherCommand_AnswersFromTheStart_WithCheatsOn()
    {
        // With frames: 0 no frames are stepped before the prefab is added; the 180 frames below
        // then let the level load with the crate already in the list.
        World.Start(frames: 0);
        // An entity prefab in the game manager's list, as the scene's inspector holds them.
        GameObject prefabs = new GameObject("Prefabs");
        // The inactive parent keeps the crate as a template that never runs in the scene, so the
        // spawned copy is the one found as "Crate(Clone)".
        prefabs.SetActive(false);
        GameObject crate = new GameObject("Crate");
        crate.transform.SetParent(prefabs.transform);
        crate.AddComponent<BoxCollider>();
        CL_GameManager.gMan.gameEntityPrefabs.Add(crate.AddComponent<GameEntity>());
        Game.Step(180);
        ENT_Player player = ENT_Player.playerObject;
        // The first tracked level of the current branch, used as the target of
        // teleportplayertolevel and to measure offsetworld.
        M_Level level = WorldLoader.instance.GetCurrentBranch().levelTracker[0].level;

        string log = Logged(() =>
        {
            // Every command after this one needs cheats; without it each would answer "Unknown
            // command", as the second test shows.
            Assert.Contains("Cheats Enabled", World.Type("cheats true"));

            Assert.Contains(WorldLoader.instance.seed.ToString(), World.Type("getgenerationseed"));
            Assert.Contains("Level : m_level_blank", World.Type("listlevels"));
            // The listing prints the prefab name in lower case ("Crate" as "crate"), while
            // spawnentity below takes the name as the prefab spells it.
            Assert.Contains("Game Entity : crate", World.Type("listentityprefabs"));

            World.Type("spawnentity Crate");
            Assert.Contains(UnityEngine.Object.FindObjectsOfType<GameEntity>(), e => e.name == "Crate(Clone)");
            // An unknown entity name only produces a message; nothing is spawned.
            Assert.Contains("No entity with the name 'ghost' exists.", World.Type("spawnentity ghost"));

            Assert.Contains("Notarget set to True", World.Type("notarget"));
            Assert.True(CL_GameManager.noTarget);
            Assert.Contains("Notarget set to False", World.Type("notarget false"));

            // The trailing 1 steps one more frame after typing, so the move has been applied
            // before the position is checked.
            World.Type("teleportplayer 3 40 2", 1);
            Assert.True(Vector3.Distance(new Vector3(3, 40, 2), player.transform.position) < 0.1f);
            World.Type("teleportplayertolevel blank", 1);
            Assert.True(Vector3.Distance(level.spawnPosition.position, player.transform.position) < 0.1f);

            World.Type("setroaches 5");
            Assert.Equal(5, CL_GameManager.roaches);

            CL_GameManager.SetGameFlag("console-flag", true);
            Assert.Contains("Flag: console-flag -- True", World.Type("listflags"));

            float y = level.transform.position.y;
            World.Type("offsetworld 10");
            // offsetworld adds its argument to the level's height: a level at y = 0 ends at y =
            // 10, compared to three decimals.
            Assert.Equal(y + 10, level.transform.position.y, 3);
        });

        // Standard error covered every command above; any exception text written while they ran
        // fails the test.
        Assert.DoesNotContain("Exception", log);
        // Each typed line must appear in the history and start a line on the screen; "notarget
        // false" was typed too but is not checked here.
        foreach (string typed in new[] { "getgenerationseed", "listlevels", "listentityprefabs", "spawnentity Crate", "notarget", "teleportplayer 3 40 2", "teleportplayertolevel blank", "setroaches 5", "listflags", "offsetworld 10" })
        {
            Assert.Contains(typed, Console.GetCommandHistory());
            Assert.Contains(World.Screen, l => l.StartsWith(typed));
        }
        // The roach count is static and would otherwise carry 5 into later tests.
        CL_GameManager.roaches = 0;
    }

    [Fact]
    public void Console_OpensAndCloses_RefusesCheatsWhileOff_AndReportsUnknownCommands()
    {
        World.Start();

        Assert.False(CommandConsole.IsConsoleVisible());
        // Each Shift+BackQuote toggles the console, and player input stays locked for exactly as
        // long as it is open; Escape closes it as well.
        Keys(KeyCode.LeftShift, KeyCode.BackQuote);
        Assert.True(CommandConsole.IsConsoleVisible());
        Assert.True(Console.consoleUI.activeSelf);
        Assert.True(CL_GameManager.gMan.lockPlayerInput);
        Keys(KeyCode.LeftShift, KeyCode.BackQuote);
        Assert.False(CommandConsole.IsConsoleVisible());
        Assert.False(Console.consoleUI.activeSelf);
        Assert.False(CL_GameManager.gMan.lockPlayerInput);
        Keys(KeyCode.LeftShift, KeyCode.BackQuote);
        Keys(KeyCode.Escape);
        Assert.False(CommandConsole.IsConsoleVisible());

        // A cheat while cheats are off answers like an unknown command and does nothing.
        Assert.Contains("Unknown command: setroaches", World.Type("setroaches 7"));
        Assert.Equal(0, CL_GameManager.roaches);
        // While cheats are off, help leaves the cheat commands out of its list.
        Assert.DoesNotContain("setroaches", World.Type("help"));
        Assert.Contains("Unknown command: nosuch", World.Type("nosuch"));
        // Names are matched as typed.
        Assert.Contains("Unknown command: HELP", World.Type("HELP"));
        // "maybe" is not a boolean, so cheats stay off and the tracker on screen stays hidden.
        Assert.Contains("Unable to parse maybe", World.Type("cheats maybe"));
        Assert.False(CommandConsole.cheatsEnabled);
        Assert.False(CL_UIManager.instance.cheatTracker.activeSelf);

        // Enabling marks the session; a mode that blocks cheats still refuses them.
        World.Type("cheats");
        Assert.True(CommandConsole.cheatsEnabled);
        Assert.True(CommandConsole.hasCheated);
        Assert.True(CL_UIManager.instance.cheatTracker.activeSelf);
        Assert.Contains("setroaches", World.Type("help"));
        // The game mode's allowCheats overrides cheatsEnabled; the finally block restores it so
        // later tests are not blocked.
        CL_GameManager.gamemode.allowCheats = false;
        try
        {
            Assert.Contains("cheats are blocked here", World.Type("setroaches 7"));
            Assert.DoesNotContain("setroaches", World.Type("help"));
        }
        finally
        {
            CL_GameManager.gamemode.allowCheats = true;
        }
        // Neither blocked attempt changed the roach count.
        Assert.Equal(0, CL_GameManager.roaches);
        Assert.Contains("Cheats Disabled", World.Type("cheats false"));
    }

    [Fact]
    public void Console_SplitsArguments_RecallsHistory_AndAutocompletes()
    {
        World.Start();
        World.Type("cheats true");

        // Arguments split on single spaces; too few answer with the command's own format line.
        Assert.Contains("Use teleportplayer x y z", World.Type("teleportplayer 1 2"));
        Assert.Contains("Use setroaches X", World.Type("setroaches"));
        Assert.Contains("Height Required", World.Type("offsetworld"));
        Assert.Contains("Entity Must Have Name", World.Type("spawnentity"));
        Assert.Contains("Use level names as arguments", World.Type("loadlevels"));
        // A double space gives an empty first argument.
        Assert.Contains("Unable to parse  arg", World.Type("notarget  true"));
        Assert.False(CL_GameManager.noTarget);

        // The history keeps every line exactly as typed and in order, failed ones and the double
        // space included.
        Assert.Equal(new[] { "cheats true", "teleportplayer 1 2", "setroaches", "offsetworld", "spawnentity", "loadlevels", "notarget  true" }, Console.GetCommandHistory());
        Keys(KeyCode.LeftShift, KeyCode.BackQuote);
        // Up walks back from the newest entry: one press gives entry 7, three presses give entry 5
        // ("spawnentity"), one Down gives entry 6, and a further Down past the newest entry stays
        // on it.
        Keys(KeyCode.UpArrow);
        Assert.Equal("notarget  true", Console.inputField.text);
        Keys(KeyCode.UpArrow);
        Keys(KeyCode.UpArrow);
        Assert.Equal("spawnentity", Console.inputField.text);
        Keys(KeyCode.DownArrow);
        Assert.Equal("loadlevels", Console.inputField.text);
        Keys(KeyCode.DownArrow);
        Keys(KeyCode.DownArrow);
        Assert.Equal("notarget  true", Console.inputField.text);

        // Tab takes the first command, alphabetically, that starts with the text.
        Console.inputField.text = "TELE";
        // "TELE" matches both "teleportplayer" and "teleportplayertolevel" even though typed
        // command names are case sensitive; the alphabetically first one fills the field.
        Keys(KeyCode.Tab);
        Assert.Equal("teleportplayer", Console.inputField.text);
        // Cleared so the next typed line is not appended to the completed text.
        Console.inputField.text = "";
        World.Type("cheats false");
    }

    [Fact]
    public void SetGenerationSeed_ReloadsTheSceneWithThatSeed()
    {
        World.Start();
        World.Type("cheats true");

        // 240 frames give the scene time to reload after the command; the log covers the whole
        // reload.
        string log = Logged(() => World.Type("setgenerationseed 1234", 240));

        Assert.DoesNotContain("Exception", log);
        Assert.Equal(Game.GameMain, SceneManager.GetActiveScene().name);
        // customSeed records that the seed came from the command, and the reloaded world keeps
        // 1234.
        Assert.True(WorldLoader.customSeed);
        Assert.Equal(1234, WorldLoader.instance.seed);
        Assert.Contains("1234", World.Type("getgenerationseed"));
    }

    [Fact]
    public void LoadLevels_StartsTheLevelTesterWithTheNamedLevels()
    {
        World.Start();
        World.Type("cheats true");

        try
        {
            // 240 frames let the level tester start and load the named level; the name is typed in
            // lower case.
            string log = Logged(() => World.Type("loadlevels m_level_blank", 240));

            Assert.DoesNotContain("Exception", log);
            // The loaded level is reported under its asset name, capitalised as "M_Level_Blank".
            Assert.Contains("Loaded Level Into List: M_Level_Blank", string.Join("\n", World.Screen));
            Assert.Equal("GM_Level_Tester", CL_GameManager.gamemode.name);
            // The named levels, then the null level.
            Assert.Equal(new[] { "M_Level_Blank", "MX_Level_Null" }, CL_GameManager.gamemode.playlistLevels.ConvertAll(l => l.name));
            Assert.Contains("m_level_blank", World.Type("listloadedlevels"));
        }
        finally
        {
            // Clearing the static game mode keeps the level tester from carrying into later tests.
            CL_GameManager.gamemode = null;
        }
    }

    [Fact]
    public void EraseSaveData_RestartsWithEmptyData_AndLoadChangesTheScene()
    {
        World.Start();
        World.Type("cheats true");
        // The trailing true makes this flag go into the save data, as the next line checks.
        CL_GameManager.SetGameFlag("kept", true, "", true);
        Assert.Contains(StatManager.saveData.flags, f => f.name == "kept");

        // Erasing reloads the main game scene within the 240 frames, and the flag is gone both
        // from the save data and from the active flags.
        Assert.Contains("Erased all saved statistics", World.Type("erasesavedata", 240));
        Assert.Equal(Game.GameMain, SceneManager.GetActiveScene().name);
        Assert.DoesNotContain(StatManager.saveData.flags, f => f.name == "kept");
        Assert.False(CL_GameManager.HasActiveFlag("kept"));

        // load takes a scene name; 60 frames are enough for the main menu to become the active
        // scene.
        World.Type("load " + Game.MainMenu, 60);
        Assert.Equal(Game.MainMenu, SceneManager.GetActiveScene().name);
    }
}
