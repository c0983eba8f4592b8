using System.Collections.Generic;
using System.Linq;
using Host;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Session events and their modules, announcements with subtitles, music and sound.
/// </summary>
public class EventsTests
{
    #region Scene content

    static SessionEvent Event(string id, SessionEvent.EventStart start, params SessionEventModule[] modules)
    {
        SessionEvent e = ScriptableObject.CreateInstance<SessionEvent>();
        e.name = e.id = id;
        e.startCheck = start;
        e.modules = new List<SessionEventModule>(modules);
        return e;
    }

    static SessionEventModule_PrintToConsole Print(string message, string command = "")
    {
        return new SessionEventModule_PrintToConsole { name = "print", consoleMessages = new List<string> { message }, consoleCommand = command };
    }

    // A level piece entered the way WorldLoader enters it.
    static M_Level EnterLevel(string name, params SessionEvent[] events)
    {
        M_Level level = new GameObject(name).AddComponent<M_Level>();
        SessionEventList list = ScriptableObject.CreateInstance<SessionEventList>();
        list.events = new List<SessionEvent>(events);
        level.sessionEventLists.Add(list);
        level.OnEnter();
        return level;
    }

    static int Count(string line) => World.Screen.Count(l => l.Contains(line));

    static AudioClip Clip(string name, float seconds) => AudioClip.Create(name, (int)(44100 * seconds), 1, 44100, false);

    // Pooled one-shot sources now playing this clip.
    static AudioSource Playing(AudioClip clip) => Object.FindObjectsOfType<AudioSource>().FirstOrDefault(a => a.clip == clip && a.isPlaying);

    static Transform Player => ENT_Player.playerObject.transform;

    #endregion

    #region Session events

    [Fact]
    public void EnteringALevel_RollsItsEvents_AndTheModulesRun()
    {
        World.Start();
        World.Type("cheats true");
        SessionEvent banner = Event("ev_banner", SessionEvent.EventStart.startOfRegion,
            new SessionEventModule_TextEvent { type = SessionEventModule_TextEvent.ScrawlType.header, playScrawl = "STORM WARNING", lines = new List<string>() });
        SessionEvent enter = Event("ev_enter", SessionEvent.EventStart.startOfLevel,
            new SessionEventModule_SetGameFlag { gameFlagID = "stormy", data = "" },
            Print("storm rolls in", "listflags"),
            new SessionEventModule_StartEvent { newEvent = banner },
            new SessionEventModule_FlashVignette { vignetteID = "goop", useCustomColor = true, customColor = Color.red, customSprites = new List<Sprite>() },
            new SessionEventModule_BasicControls { screenShake = 1f });
        SessionEvent tick = Event("ev_tick", SessionEvent.EventStart.checkEverySecond, Print("tick"), new SessionEventModule_StopEventAfterTime { timer = 1.5f });

        EnterLevel("M_Level_Storm", enter, tick, banner);
        Game.Step(2);

        // Printed, ran its command (which shows the flag set just before), started the other event.
        Assert.Equal(1, Count("storm rolls in"));
        Assert.Contains(World.Screen, l => l.Contains("Flag: stormy -- True"));
        Image goop = CL_UIManager.instance.vignettes.First(v => v.name == "goop").image;
        Assert.Equal(Color.red, goop.color);
        Assert.NotEqual(Vector3.zero, ENT_Player.playerObject.camRoot.transform.GetChild(0).localPosition);
        Game.Step(240);
        Assert.Contains("[header] STORM WARNING", World.Screen);
        // The startOfRegion event was rolled on entry only through the StartEvent module: once.
        Assert.Equal(1, World.Screen.Count(l => l == "[header] STORM WARNING"));
        // Rolled once a second while not running; it stops itself after 1.5 s: about every 2 s.
        Assert.InRange(Count("tick"), 2, 3);

        // A new level rolls its startOfLevel events, but an id still running is not started again.
        EnterLevel("M_Level_Storm2", enter);
        Game.Step(2);
        Assert.Equal(1, Count("storm rolls in"));

        // StopAllEvents forgets running events, so the start event may run again even though its
        // id was still running.
        new GameObject("GameState").AddComponent<UT_GameStateController>().StopAllWorldEvents();
        int ticks = Count("tick");
        CL_EventManager.StartEvent(enter);
        Game.Step(70);
        Assert.Equal(2, Count("storm rolls in"));
        // The every-second roll now reads the new level's lists, which lack the tick event.
        Assert.Equal(ticks, Count("tick"));
    }
    #endregion
}
