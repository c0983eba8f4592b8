using System;
using System.Collections.Generic;
using System.IO;
using Host;
using UnityEngine;

/// <summary>
/// Starts the game the way the host does, in a fresh data folder, and keeps what the screen showed.
/// </summary>
public static class World
{
    public static readonly List<string> Screen = new List<string>();

    public static void Start(string scene = Game.GameMain, int frames = 180)
    {
        StubHost.Reset();
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N")));
        CommandConsole.cheatsEnabled = false;
        CommandConsole.hasCheated = false;
        // An earlier test's old save leaves the upgrade dialogue due at the next menu.
        StatManager.showUpgradeDialogue = false;
        Screen.Clear();
        Game.Output = Screen.Add;
        Game.Setup();
        // The game's asset manager is static and keeps the databases earlier tests added (with
        // destroyed prefabs): start again from the built game's one.
        typeof(CL_AssetManager).GetField("databases", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
        Game.Load(scene);
        Game.Step(frames);
    }

    /// <summary>Enters a line as the host does (a host line, else a console line) and returns what the screen showed for it.</summary>
    public static string Type(string line, int frames = 120)
    {
        int from = Screen.Count;
        Game.Enter(line, frames);
        return string.Join("\n", Screen.GetRange(from, Screen.Count - from));
    }

    public static string DataFile(string name)
    {
        return Path.Combine(Application.persistentDataPath, name);
    }

    /// <summary>Runs frames until done() holds, at most the given number, and asserts it.</summary>
    public static void StepUntil(Func<bool> done, int frames = 900)
    {
        for (int i = 0; i < frames && !done(); i++)
        {
            Game.Step();
        }
        Xunit.Assert.True(done());
    }

    /// <summary>Kills of one object type the game tracker logged this session.</summary>
    public static int Kills(string objectType)
    {
        int n = 0;
        foreach (var tick in CL_GameTracker.session.ticks)
        {
            n += tick.events.FindAll(e => e.type == CL_GameTracker.Session.Tick.Event.EventType.kill && e.objectType == objectType).Count;
        }
        return n;
    }
}
