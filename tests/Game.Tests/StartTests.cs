/*
 * Five xUnit tests drive the game through World: each starts a scene, steps frames, types host or
 * console lines, then checks the captured screen text, active scene, saved files or static state.
 * They rely on World.Start clearing the shared screen list, cheat flags and asset databases and
 * choosing a new data folder, so one test's state does not leak into the next.
 */
using System.IO;
using Host;
using UnityEngine;
using Xunit;

public class StartTests
{
    [Fact]
    public void Intro_AKeyDuringTheClipSkipsIt_ShowsLoading_AndLetsTheMainMenuIn()
    {
        // Only 10 frames run, so the intro clip is still playing when the key is typed.
        World.Start(Game.Intro, 10);

        // Both outputs are joined, so the check passes whichever line showed the loading text.
        Assert.Contains("Loading: 0%", World.Type("press Space") + World.Type("screen"));
        Game.Step(30);
        Assert.Equal(Game.MainMenu, UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        Assert.Contains("Play", World.Type("click"));
    }

    [Fact]
    public void MainMenu_WritesSettingsAndSave_AndHelpListsCommands()
    {
        World.Start(Game.MainMenu);

        string help = World.Type("help");
        Assert.Contains("cheats", help);
        Assert.Contains("help", help);
        // Quitting writes both files into this test's own data folder.
        Game.Quit();
        Assert.True(File.Exists(World.DataFile("settings.json")));
        Assert.True(File.Exists(World.DataFile("save.json")));
    }

    [Fact]
    public void GameMain_SetsUpTheModeAndGeneratesTheLevel()
    {
        World.Start();

        Assert.Contains(World.Screen, l => l.Contains("CURRENT GAMEMODE"));
        Assert.Contains(World.Screen, l => l == "[header] ASCEND");
        Assert.Equal(1f, Time.timeScale);
        World.Type("cheats true");
        Assert.Contains("m_level_blank", World.Type("listloadedlevels"));
    }

    [Fact]
    public void Kill_EndsTheRunWithTheScoreScreen_AndSavesIt_AndItsRestartClimbsAgain()
    {
        World.Start();

        World.Type("kill");

        Assert.Contains(World.Screen, l => l.StartsWith("[score] "));
        string save = File.ReadAllText(World.DataFile("save.json"));
        Assert.Contains("ASCEND", save);
        Assert.Contains("deaths", save);

        // Clearing the list keeps the first run's header from satisfying the check after the
        // restart.
        World.Screen.Clear();
        World.Type("click Restart");
        Game.Step(180);
        Assert.Contains(World.Screen, l => l == "[header] ASCEND");
        Assert.False(ENT_Player.playerObject.IsDead());
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void HandholdManager_CopiesAHoldOntoALevelObject_WhichOwnsTheCopy()
    {
        World.Start();
        HandholdManager holds = Object.FindObjectOfType<HandholdManager>();
        // With spawnPrefab off, the assertions expect the hold component on the named level object
        // itself, at its original position.
        holds.handholdTypes[0].spawnPrefab = false;
        GameObject level = new GameObject("Level");
        GameObject named = new GameObject("handhold.007");
        named.transform.SetParent(level.transform);
        named.transform.position = new Vector3(3, 4, 5);

        holds.LoadHandholds(level);
        Game.Step(2);

        CL_Handhold hold = named.GetComponent<CL_Handhold>();
        Assert.NotNull(hold);
        Assert.Same(named, hold.gameObject);
        Assert.Equal(new Vector3(3, 4, 5), hold.transform.position);
        Assert.True(hold.isActiveAndEnabled);
    }
}
