/*
 * Drives session events, announcements and audio through a started world and checks what a player
 * would see or hear. The Event, Print and EnterLevel helpers build event assets and enter level
 * pieces directly, so the level's event lists roll without loading a scene. Each test then
 * advances time only with Game.Step and reads screen lines, UI images, buffs and playing
 * AudioSources. The assertions treat about 60 steps as one second: four ticks of 240 steps, 1.5 s
 * event timers and 44100-sample clips all line up with that rate. World.Start must come first in
 * every test, and settings changed on the shared SettingsManager are set back at the end.
 */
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

    /// <summary>
    /// Name and id get the same string, which is why console lookups by id also match the asset
    /// name. The params array is copied into a new list, so later edits to the event do not touch
    /// the caller's array.
    /// </summary>
    static SessionEvent Event(string id, SessionEvent.EventStart start, params SessionEventModule[] modules)
    {
        SessionEvent e = ScriptableObject.CreateInstance<SessionEvent>();
        e.name = e.id = id;
        e.startCheck = start;
        e.modules = new List<SessionEventModule>(modules);
        return e;
    }

    /// <summary>
    /// An empty command runs nothing. A non-empty one is typed after the message prints, so
    /// "listflags" in the first test shows flags set by earlier modules.
    /// </summary>
    static SessionEventModule_PrintToConsole Print(string message, string command = "")
    {
        return new SessionEventModule_PrintToConsole { name = "print", consoleMessages = new List<string> { message }, consoleCommand = command };
    }

    // A level piece entered the way WorldLoader enters it.
    static M_Level EnterLevel(string name, params SessionEvent[] events) => EnterLevel(name, null, events);

    /// <summary>
    /// Adds exactly one event list and calls OnEnter by hand. With a null subregion the piece
    /// belongs to no subregion, which the after-subregion case depends on when it leaves the cave.
    /// </summary>
    static M_Level EnterLevel(string name, M_Subregion subregion, params SessionEvent[] events)
    {
        M_Level level = new GameObject(name).AddComponent<M_Level>();
        level.subRegion = subregion;
        SessionEventList list = ScriptableObject.CreateInstance<SessionEventList>();
        list.events = new List<SessionEvent>(events);
        level.sessionEventLists.Add(list);
        level.OnEnter();
        return level;
    }

    /// <summary>
    /// Substring match over every screen line, so each test uses messages that no other output
    /// contains.
    /// </summary>
    static int Count(string line) => World.Screen.Count(l => l.Contains(line));

    /// <summary>
    /// Mono clip at 44100 samples per second, so the length in seconds is exact; for example 0.5 s
    /// gives 22050 samples.
    /// </summary>
    static AudioClip Clip(string name, float seconds) => AudioClip.Create(name, (int)(44100 * seconds), 1, 44100, false);

    // Pooled one-shot sources now playing this clip.
    static AudioSource Playing(AudioClip clip) => Object.FindObjectsOfType<AudioSource>().FirstOrDefault(a => a.clip == clip && a.isPlaying);

    /// <summary>
    /// Shortcut to the live player's transform, read fresh on each use because the player object
    /// changes when a scene reloads.
    /// </summary>
    static Transform Player => ENT_Player.playerObject.transform;

    #endregion

    #region Session events

    /// <summary>
    /// Shows that the startOfLevel event's modules run in list order and that running events are
    /// tracked by id, both on entry and after StopAllWorldEvents.
    /// </summary>
    [Fact]
    public void EnteringALevel_RollsItsEvents_AndTheModulesRun()
    {
        World.Start();
        // Cheats are turned on before the event's console command "listflags" runs.
        World.Type("cheats true");
        // A startOfRegion event: entering a level piece does not roll it by itself.
        SessionEvent banner = Event("ev_banner", SessionEvent.EventStart.startOfRegion,
            new SessionEventModule_TextEvent { type = SessionEventModule_TextEvent.ScrawlType.header, playScrawl = "STORM WARNING", lines = new List<string>() });
        SessionEvent enter = Event("ev_enter", SessionEvent.EventStart.startOfLevel,
            new SessionEventModule_SetGameFlag { gameFlagID = "stormy", data = "" },
            Print("storm rolls in", "listflags"),
            new SessionEventModule_StartEvent { newEvent = banner },
            new SessionEventModule_FlashVignette { vignetteID = "bloodied", useCustomColor = true, customColor = Color.red, customSprites = new List<Sprite>() },
            new SessionEventModule_BasicControls { screenShake = 1f });
        // Rolled once a second while it is not running. The stop module ends it 1.5 s after each
        // start, so a new roll can start it again.
        SessionEvent tick = Event("ev_tick", SessionEvent.EventStart.checkEverySecond, Print("tick"), new SessionEventModule_StopEventAfterTime { timer = 1.5f });

        EnterLevel("M_Level_Storm", enter, tick, banner);
        // Two steps are enough for the startOfLevel modules to have run once.
        Game.Step(2);

        // Printed, ran its command (which shows the flag set just before), started the other event.
        Assert.Equal(1, Count("storm rolls in"));
        Assert.Contains(World.Screen, l => l.Contains("Flag: stormy -- True"));
        // The FlashVignette module with useCustomColor paints the named vignette's image in its
        // custom color.
        Image bloodied = CL_UIManager.instance.vignettes.First(v => v.name == "bloodied").image;
        Assert.Equal(Color.red, bloodied.color);
        // Screen shake shows up as a nonzero local offset on the first child of the camera root.
        Assert.NotEqual(Vector3.zero, ENT_Player.playerObject.camRoot.transform.GetChild(0).localPosition);
        // About four more seconds, long enough for the banner scrawl to appear and for tick to be
        // rolled several times.
        Game.Step(240);
        Assert.Contains("[header] STORM WARNING", World.Screen);
        // The startOfRegion event was rolled on entry only through the StartEvent module: once.
        Assert.Equal(1, World.Screen.Count(l => l == "[header] STORM WARNING"));
        // Rolled once a second while not running; it stops itself after 1.5 s: about every 2 s.
        Assert.InRange(Count("tick"), 2, 3);

        // A new level rolls its startOfLevel events, but an id still running is not started again.
        EnterLevel("M_Level_Storm2", enter);
        // The second piece lists only the enter event, which is still running under its id.
        Game.Step(2);
        // Still one, because a running id is skipped rather than restarted.
        Assert.Equal(1, Count("storm rolls in"));

        // StopAllEvents forgets running events, so the start event may run again even though its
        // id was still running.
        new GameObject("GameState").AddComponent<UT_GameStateController>().StopAllWorldEvents();
        // Snapshot of tick's output at the moment every event is forgotten; nothing may add to it
        // from here on.
        int ticks = Count("tick");
        // Started directly, this works because StopAllWorldEvents cleared the running record for
        // ev_enter.
        CL_EventManager.StartEvent(enter);
        Game.Step(70);
        // Two prints: one from the first entry, one from this direct start.
        Assert.Equal(2, Count("storm rolls in"));
        // The every-second roll now reads the new level's lists, which lack the tick event.
        Assert.Equal(ticks, Count("tick"));
    }

    /// <summary>
    /// Covers spawning at locators, camera direction checks, a module sequencer driving an FX zone,
    /// weather buffs, and the clean-up that happens when the level or subregion is left.
    /// </summary>
    [Fact]
    public void AnEventsModules_SpawnSequenceCheckTheCameraAndApplyWeather_UntilTheLevelIsLeft()
    {
        World.Start();
        UT_Locator near = new GameObject("Spot-Near").AddComponent<UT_Locator>();
        near.locatorID = "ev_spot";
        // The near locator is 2 m from the player and the far one 20 m, on either side of the
        // spawner's 5 m ring.
        near.transform.position = Player.position + Vector3.right * 2;
        UT_Locator far = new GameObject("Spot-Far").AddComponent<UT_Locator>();
        far.locatorID = "ev_spot";
        far.transform.position = Player.position + Vector3.right * 20;
        GameObject prefabs = new GameObject("TestPrefabs");
        // The prefab parent is inactive, so the crate placed under it stays dormant and only its
        // spawned copies take part.
        prefabs.SetActive(false);
        GameObject crate = new GameObject("Crate");
        crate.transform.SetParent(prefabs.transform);
        // One step lets the locators and the prefab holder settle before the event looks them up.
        Game.Step(1);

        // A zone far brighter than the scene. It only changes the frame after the sequencer adds
        // it and sends it "fadein".
        SessionEventModule_FXZone fx = new SessionEventModule_FXZone { name = "fx", fxData = new FXManager.FXData { worldBright = 7 } };
        // The three sequence steps use addModule and the next two values of the same enum. The
        // asserts show that the third one, targeting "add", removes the zone at 2 s.
        var seq = SessionEventModule_ModuleSequencer.SequenceEvent.SequenceEventType.addModule;
        SessionEvent storm = Event("ev_storm", SessionEvent.EventStart.startOfLevel,
            new SessionEventModule_Weather { name = "weather", cloudMaterials = new List<Material>(), fxZone = new FXManager.FXData(),
                weatherEffects = new BuffContainer { id = "storm", buffs = new List<BuffContainer.Buff> { new BuffContainer.Buff { id = "stormcold", maxAmount = 1 } } } },
            new SessionEventModule_LocatorSpawner { locatorID = "ev_spot", locatorAmount = 2, spawnList = new List<GameObject> { crate }, spawnMin = 2, spawnMax = 3 },
            new SessionEventModule_CameraDirectionCheck { direction = Vector3.forward, maxAngle = 10, modulesOnCheck = new List<SessionEventModule> { Print("looked ahead") } },
            new SessionEventModule_CameraDirectionCheck { direction = -Vector3.forward, maxAngle = 10, modulesOnCheck = new List<SessionEventModule> { Print("looked behind") } },
            new SessionEventModule_ModuleSequencer { sequenceEvents = new List<SessionEventModule_ModuleSequencer.SequenceEvent>
            {
                new SessionEventModule_ModuleSequencer.SequenceEvent { name = "add", time = 0.1f, type = seq, modules = new List<SessionEventModule> { fx } },
                new SessionEventModule_ModuleSequencer.SequenceEvent { name = "in", time = 0.2f, type = seq + 1, sequenceIDTarget = "add", message = "fadein", modules = new List<SessionEventModule>() },
                new SessionEventModule_ModuleSequencer.SequenceEvent { name = "del", time = 2f, type = seq + 2, sequenceIDTarget = "add", modules = new List<SessionEventModule>() },
            } },
            new SessionEventModule_AddModuleAfterTrigger { triggerEvent = SessionEventModule_AddModuleAfterTrigger.TriggerEvent.afterLevel, modules = new List<SessionEventModule> { Print("left the level") } },
            new SessionEventModule_StopEventAfterExit { exitEvent = SessionEventModule_StopEventAfterExit.ExitEvent.afterLevel });

        // Baseline brightness before the event, compared against both while the zone is active and
        // after it is removed.
        float bright = FXManager.fxData.worldBright;
        EnterLevel("M_Level_Storm", storm);
        // One second: the locator spawn, the camera checks and the 0.1 s and 0.2 s sequence steps
        // have all run.
        Game.Step(60);

        // Only the far locator is outside the 5 m ring: it gets Range(2, 3) = 2 crates.
        Assert.Equal(2, far.transform.childCount);
        // Of the two crates a locator could get, the worked value is Range(2, 3) with an exclusive
        // upper bound, so 2.
        Assert.Equal(0, near.transform.childCount);
        // The player starts facing forward, so only the check within 10° of Vector3.forward fires,
        // and it fires once.
        Assert.Equal(1, Count("looked ahead"));
        Assert.Equal(0, Count("looked behind"));
        // The camera's render blends the zone in.
        Assert.True(FXManager.fxData.worldBright > bright);
        // Three seconds in total, past the sequencer's 2 s removal of the zone.
        Game.Step(120);
        // The sequencer deleted the zone at 2 s; the weather buff has faded in.
        Assert.Equal(bright, FXManager.fxData.worldBright, 3);
        ENT_Player.PlayerBuff buffs = ENT_Player.playerObject.curBuffs;
        // The weather buff is partway up, neither zero nor at its maximum of 1, so it is still
        // fading in.
        Assert.InRange(buffs.GetBuff("stormcold"), 0.3f, 0.9f);

        // A level with no events: leaving the storm's level adds the afterLevel modules and stops
        // ev_storm.
        EnterLevel("M_Level_Next");
        Game.Step(2);
        Assert.Equal(1, Count("left the level"));
        // Stopping the event also takes its weather buff container off the player.
        Assert.False(buffs.HasBuffContainer("storm"));

        // Leaving a subregion for a level in none adds the after-subregion modules and stops the
        // event, so the next level that lists it starts it again.
        M_Subregion cave = ScriptableObject.CreateInstance<M_Subregion>();
        // The same subregion asset goes on both cave pieces, so moving between them would not
        // count as leaving it.
        cave.subregionName = "cave";
        SessionEvent inCave = Event("ev_cave", SessionEvent.EventStart.startOfLevel, Print("in the cave"),
            new SessionEventModule_AddModuleAfterTrigger { triggerEvent = SessionEventModule_AddModuleAfterTrigger.TriggerEvent.afterSubregion, modules = new List<SessionEventModule> { Print("left the cave") } },
            new SessionEventModule_StopEventAfterExit { exitEvent = SessionEventModule_StopEventAfterExit.ExitEvent.afterSubregion });
        EnterLevel("M_Level_Cave", cave, inCave);
        Game.Step(2);
        // M_Level_Out has no subregion, so this step leaves "cave" and the after-subregion print
        // fires.
        EnterLevel("M_Level_Out");
        Game.Step(2);
        Assert.Equal(1, Count("left the cave"));
        // ev_cave was stopped on exit, so entering a piece that lists it again starts it afresh.
        EnterLevel("M_Level_Cave2", cave, inCave);
        Game.Step(2);
        // Two cave prints, one per entry, prove the restart.
        Assert.Equal(2, Count("in the cave"));
    }

    /// <summary>
    /// Console commands find events in the asset database by name. An event that stops itself as it
    /// runs frees its id at once.
    /// </summary>
    [Fact]
    public void ConsoleStartsEventsByName_AndAnEventCanStopItself()
    {
        World.Start();
        World.Type("cheats true");
        SessionEvent once = Event("EV_Once", SessionEvent.EventStart.checkEverySecond, Print("once only"), new SessionEventModule_StopThisEvent());
        // Registered in the loaded asset database so "listevents" and "startevent" can see it.
        Resources.Load<WKAssetDatabase>("WK_AssetDatabase").sessionEvents.Add(once);

        // The listing prints the id, then the start type and the spawn chance, each on its own
        // line.
        Assert.Contains("EV_Once\n-- Spawn Type: checkEverySecond\n-- Spawn Chance: 1", World.Type("listevents"));
        // The lowercase prefix "ev_on" finds EV_Once, and below the fragment "once" also does, so
        // lookup ignores case and accepts partial names.
        Assert.Contains("Starting Event: EV_Once", World.Type("startevent ev_on"));
        // It stopped itself at once, so the same id starts again (a running id would throw).
        World.Type("startevent once");
        // The StopThisEvent module ended the first run right away, so the second start went ahead
        // and printed again.
        Assert.Equal(2, Count("once only"));
        Assert.Contains("Event Not Found.", World.Type("startevent nothing"));
        Assert.Contains("Missing Argument", World.Type("startevent"));
    }

    /// <summary>
    /// The cold event's buffs and the blizzard controller, along with the Her Domain countdown
    /// text.
    /// </summary>
    [Fact]
    public void ColdEvent_FreezesThePlayer_AndItsControllerBringsTheBlizzard_HerDomainCountsDown()
    {
        World.Start();
        GameObject go = new GameObject("Event_Cold");
        // Built inactive so every field below is set before the components wake.
        go.SetActive(false);
        Event_Cold cold = go.AddComponent<Event_Cold>();
        cold.coldEffects = new List<BuffContainer.Buff> { new BuffContainer.Buff { id = "coldness", maxAmount = 1 } };
        cold.blizzardDebuff = new BuffContainer { id = "blizzard", buffs = new List<BuffContainer.Buff> { new BuffContainer.Buff { id = "windchill", maxAmount = 1 } } };
        cold.snowEffect = go.AddComponent<ParticleSystem>();
        cold.blizzardSnow = new GameObject("BlizzardSnow").AddComponent<ParticleSystem>();
        cold.blizzardMaterial = new Material(Shader.Find("Standard"));
        cold.blizzardParticleWindZone = new GameObject("Wind").AddComponent<WindZone>();
        cold.blizzardAudio = go.AddComponent<AudioSource>();
        cold.blizzardObject = new GameObject("Blizzard");
        // Both the gap and the length are pinned at 100 s, so no blizzard begins by chance during
        // the test; only StartBlizzard starts one.
        cold.blizzardInbetweenTime = new Vector2(100, 100);
        cold.blizzardLength = new Vector2(100, 100);
        Event_Cold_Controller controller = go.AddComponent<Event_Cold_Controller>();
        TMPro.TMP_Text clock = new GameObject("Clock").AddComponent<TMPro.TextMeshProUGUI>();
        Event_HerDomain domain = clock.gameObject.AddComponent<Event_HerDomain>();
        domain.timerText = clock;
        go.SetActive(true);
        // After one second the coldness buff is close to its maximum of 1.
        Game.Step(60);

        ENT_Player.PlayerBuff buffs = ENT_Player.playerObject.curBuffs;
        Assert.True(buffs.GetBuff("coldness") > 0.9f);
        Assert.Equal(0f, buffs.GetBuff("windchill"));
        // Starting the blizzard applies the windchill debuff, and RunTimer starts the countdown.
        controller.StartBlizzard();
        domain.RunTimer();
        Game.Step(30);
        Assert.True(buffs.GetBuff("windchill") > 0);
        // Half a second after RunTimer the mm:ss text reads 29:59, one second below thirty
        // minutes.
        Assert.Equal("29:59", clock.text);

        // Turning the cold state off stops the snow particles within two steps.
        controller.SetColdEventState(false);
        Game.Step(2);
        Assert.False(cold.snowEffect.isPlaying);
        // Turned back on so the event's state is restored for what follows.
        controller.SetColdEventState(true);
    }

    [Fact]
    public void JacksCheatRoom_EndsWithTheChaserAndTheJackkillFlag_WhichUnlocksPunishme()
    {
        World.Start();
        // The only speaker, 3 m above the player, where the module's lines are expected to play.
        AudioSource pa = Speaker("PA", Player.position + Vector3.up * 3).GetComponent<AudioSource>();
        GameObject chaser = CL_AssetManager.GetAssetGameObject("DEN_Jack");
        AudioClip line = Clip("jack-end", 2);
        // A single announcement period with one line whose command is "end". The 0.5 s start timer
        // delays the first line.
        var jack = new SessionEventModule_Cheatrooms_Jack { name = "jack", startTimer = 0.5f, chaserAsset = chaser, announcements = new List<SessionEventModule_Cheatrooms_Jack.Jack_AnnouncementPeriod>
        {
            new SessionEventModule_Cheatrooms_Jack.Jack_AnnouncementPeriod { announcements = new List<SessionEventModule_Cheatrooms_Jack.Jack_AnnouncerEvent>
            {
                new SessionEventModule_Cheatrooms_Jack.Jack_AnnouncerEvent { name = "end", eventCommand = "end", audioClips = new List<AudioClip> { line } },
            } },
        } };
        SessionEvent room = Event("ev_jack", SessionEvent.EventStart.startOfLevel, jack);

        CL_EventManager.StartEvent(room);
        // Two-thirds of a second, past the 0.5 s start timer: the line is playing and the flag is
        // not yet set.
        Game.Step(40);
        Assert.True(pa.isPlaying && pa.clip == line);
        Assert.False(CL_GameManager.HasActiveFlag("jackkill"));
        // Fifteen seconds, enough for the end command to spawn the chaser and set the flag.
        Game.Step(900);
        // Spawned copies carry a suffix after "DEN_Jack", so the search matches on the prefix and
        // skips inactive objects.
        GameObject spawned = Object.FindObjectsOfType<Transform>().Select(t => t.gameObject).FirstOrDefault(g => g.name.StartsWith("DEN_Jack") && g.activeInHierarchy);
        Assert.NotNull(spawned);
        // The chaser appears 40 m below the player, within half a metre.
        Assert.Equal(Player.position.y - 40, spawned.transform.position.y, 0.5f);
        Assert.True(CL_GameManager.HasActiveFlag("jackkill"));
        // The event stopped, so it can start again.
        CL_EventManager.StartEvent(room);

        // The flag is the session's; a run that starts with it (here saved) offers punishme.
        StatManager.saveData.SaveFlag("jackkill", true);
        // The flag saved to stats carries into the freshly loaded run.
        StatManager.instance.SaveStats();
        SceneManager.LoadScene(Game.GameMain);
        Game.Step(120);
        World.Type("cheats true");
        // The command prints its usage example, which shows that punishme is offered in this run.
        Assert.Contains("Example: punishme 3", World.Type("punishme"));
    }
    #endregion

    #region Announcements and subtitles

    /// <summary>
    /// The AudioSource is added before the AnnouncementSource; callers read that AudioSource to see
    /// which clip the speaker plays.
    /// </summary>
    static AnnouncementSource Speaker(string name, Vector3 position)
    {
        GameObject go = new GameObject(name);
        go.transform.position = position;
        go.AddComponent<AudioSource>();
        return go.AddComponent<AnnouncementSource>();
    }

    /// <summary>
    /// With a fixed one-second timer, the PA plays the tone and then the clip on the nearest
    /// speaker, and shows the clip's localized subtitle one segment at a time.
    /// </summary>
    [Fact]
    public void TheTimerPlaysAnAnnouncementOnTheNearestSpeaker_WithItsSubtitleLineByLine()
    {
        World.Start();
        SettingsManager.settings.showSubtitles = true;
        GameObject language = new GameObject("Language");
        // The language object stays inactive until the language file is set, so the manager loads
        // this text when it wakes. Keys are clip names and "<br>" splits a subtitle into segments.
        language.SetActive(false);
        language.AddComponent<CL_LocalizationManager>().languageFile = new TextAsset(
            "{\"announcements\":{\"pa-drill\":\"Attention climbers.<br> This is a drill.\",\"pa-alarm\":\"Evacuate now. Proceed to the nearest exit calmly.\"}}");
        language.SetActive(true);
        AudioSource near = Speaker("PA-Near", Player.position + Vector3.up * 3).GetComponent<AudioSource>();
        // Speakers at 3 m and at 60 m; the announcement picks the nearer one.
        AudioSource far = Speaker("PA-Far", Player.position + Vector3.up * 60).GetComponent<AudioSource>();
        // The tone lasts 0.5 s and each spoken clip 3 s, which the later step counts depend on.
        AudioClip tone = Clip("pa-tone", 0.5f), drill = Clip("pa-drill", 3), alarm = Clip("pa-alarm", 3);
        AnnouncementController pa = AnnouncementController.instance;
        var drills = new AnnouncementController.AnnouncementCategory { name = "drills", tone = tone, clips = new List<AudioClip> { drill } };
        // Fills the category's announcement list from its clips before it is registered.
        drills.CreateAnnouncementListFromClips();
        pa.announcementCategories.Add(drills);
        // Setting min and max both to 1 fixes the delay at one second, and the reset applies it
        // now.
        pa.announcementTimeMin = pa.announcementTimeMax = 1;
        pa.ResetAnnouncementTimer();
        TMPro.TMP_Text subtitles = CL_UIManager.instance.subtitles;

        // At about 0.83 s nothing plays yet.
        Game.Step(50);
        Assert.False(near.isPlaying);
        // About 1.17 s in total, so the tone has started on the near speaker only.
        Game.Step(20);
        Assert.True(near.isPlaying && near.clip == tone);
        Assert.False(far.isPlaying);
        // Stopping the near source cuts the tone short; 60 steps later the drill clip is playing
        // there.
        near.GetComponent<AnnouncementSource>().StopAnnouncementSystem();
        Game.Step(60);
        Assert.True(near.isPlaying && near.clip == drill);
        // Only the part before "<br>" is shown first.
        Assert.Equal("Attention climbers.", subtitles.text);
        // About 2.8 s later the second segment is shown, with its leading space gone.
        Game.Step(170);
        Assert.Equal("This is a drill.", subtitles.text);

        // A forced line cuts in; its subtitle replaces the running one, whose end would blank it.
        new GameObject("PA-Button").AddComponent<UT_AnnouncementPlayer>().ForceAnnouncement(alarm);
        // The forced clip plays at once on the same speaker.
        Assert.True(near.isPlaying && near.clip == alarm);
        Assert.StartsWith("Evacuate now.", subtitles.text);
        // Three seconds on, past where the drill clip would end, the alarm's subtitle is still
        // shown.
        Game.Step(180);
        Assert.StartsWith("Evacuate now.", subtitles.text);
        // After the alarm clip ends the subtitle is blank.
        Game.Step(240);
        Assert.Equal("", subtitles.text);
        // The subtitle setting is shared, so it is set back.
        SettingsManager.settings.showSubtitles = false;
    }


    /// <summary>
    /// Event modules play a direct announcement, a timed announcement and a one-shot sound placed
    /// relative to the camera.
    /// </summary>
    [Fact]
    public void AnnouncementAndAudioModules_PlayOnThePAAndThePool()
    {
        World.Start();
        AudioSource pa = Speaker("PA", Player.position + Vector3.up * 3).GetComponent<AudioSource>();
        AudioClip hello = Clip("pa-hello", 1), later = Clip("pa-later", 1), creak = Clip("creak", 1);
        SessionEvent talk = Event("ev_talk", SessionEvent.EventStart.startOfLevel,
            new SessionEventModule_AnnouncementPlayer { audioClips = new List<AudioClip> { hello } },
            new SessionEventModule_AnnouncementSequence { announcements = new List<SessionEventModule_AnnouncementSequence.AnnouncerEvent>
            {
                new SessionEventModule_AnnouncementSequence.AnnouncerEvent { name = "later", time = 2, audioClips = new List<AudioClip> { later } },
            } },
            new SessionEventModule_AudioPlayer { clips = new List<AudioClip> { creak }, relativePositionToPlayerCamera = new Vector3(0, 0, 4) });

        // One step before starting gives the speaker a frame to settle in.
        Game.Step(1);
        CL_EventManager.StartEvent(talk);
        Game.Step(2);
        Assert.True(pa.isPlaying && pa.clip == hello);
        AudioSource creaking = Playing(creak);
        // The creak plays 4 m in front of the camera, checked to within 2 m.
        Assert.Equal(4f, Vector3.Distance(creaking.transform.position, ENT_Player.playerObject.cam.transform.position), 2);
        // Over two more seconds, past the sequence's 2 s entry, so the later clip has taken over
        // the PA.
        Game.Step(130);
        Assert.True(pa.isPlaying && pa.clip == later);
    }
    #endregion

    #region Music and sound

    /// <summary>
    /// Covers music channels, pooled one-shot sources, the UI click mixer and group:set keys on the
    /// player's clip handler.
    /// </summary>
    [Fact]
    public void SoundtrackAndPooledSounds_PlayTheirClips()
    {
        World.Start();
        // The scene's soundtrack list, as the inspector would hold it.
        AudioClip theme = Clip("theme", 60);
        // Runs when the scene loads, so the AudioManager of the freshly loaded Game-Main holds the
        // theme before anything asks for it.
        SceneManager.sceneLoaded += (s, m) => Object.FindObjectOfType<AudioManager>().music.Add(new AudioManager.Soundtrack { name = "theme", clip = theme, loop = true });
        SceneManager.LoadScene(Game.GameMain);
        // Two seconds for the loaded scene to finish starting.
        Game.Step(120);

        UT_SoundtrackController music = new GameObject("Music").AddComponent<UT_SoundtrackController>();
        music.PlaySong("theme");
        // The AudioManager's first AudioSource is the channel that PlaySong uses.
        AudioSource channel = AudioManager.instance.GetComponents<AudioSource>()[0];
        Assert.True(channel.isPlaying && channel.clip == theme && channel.loop);
        music.FadeOut();
        // After FadeOut, 1.5 s brings the channel's volume down to zero.
        Game.Step(90);
        Assert.True(channel.volume <= 0);
        music.PlaySong("theme");
        // StopMusic halts playback at once, with no steps in between.
        music.StopMusic();
        Assert.False(channel.isPlaying);

        // One-shot sounds borrow a pooled source and give it back when the clip ends.
        AudioClip bang = Clip("bang", 0.5f);
        GameObject speaker = new GameObject("Speaker");
        // Inactive until the clip is set, so the component's start plays the right clip.
        speaker.SetActive(false);
        speaker.AddComponent<UT_PlaySoundOnStart>().clip = bang;
        speaker.SetActive(true);
        Game.Step(1);
        AudioSource pooled = Playing(bang);
        Assert.NotNull(pooled);
        Assert.Equal(AudioManager.instance.gameMixer, pooled.outputAudioMixerGroup);
        // 0.75 s, past the 0.5 s clip: the pooled source's object is turned off, which hands it
        // back to the pool.
        Game.Step(45);
        Assert.False(pooled.gameObject.activeSelf);

        // A button's click plays on the UI mixer.
        AudioClip click = Clip("click", 0.2f);
        GameObject buttonGo = new GameObject("Button");
        // Inactive while the button and its audio are set up, then enabled so they are wired
        // together before the click.
        buttonGo.SetActive(false);
        Button button = buttonGo.AddComponent<Button>();
        UT_ButtonAudio buttonAudio = buttonGo.AddComponent<UT_ButtonAudio>();
        buttonAudio.onSubmit = true;
        buttonAudio.clickSound = click;
        buttonGo.SetActive(true);
        // Invoking onClick stands in for a real click.
        button.onClick.Invoke();
        AudioSource ui = Playing(click);
        Assert.NotNull(ui);
        Assert.Equal(AudioManager.instance.UIMixer, ui.outputAudioMixerGroup);

        // "group:set" keys: a set without a source goes through the pool, one with a source plays there.
        UT_AudioClipHandler handler = ENT_Player.playerObject.clipHandler;
        // The key "movement:jump" plays the clip named "movement-jump" through a pooled source.
        handler.PlaySound("movement:jump");
        Assert.NotNull(Object.FindObjectsOfType<AudioSource>().FirstOrDefault(a => a.isPlaying && a.clip != null && a.clip.name == "movement-jump"));
        // The fatigue group's "level" set owns an AudioSource, so the clip plays on that source.
        handler.FadeSound("fatigue:level", 1, 0.5f);
        AudioSource fatigue = handler.GetGroup("fatigue").GetSet("level").aud;
        Assert.True(fatigue.isPlaying && fatigue.clip.name == "fatigue-level");
        // An unknown set and a key with no ":set" part both report no sound.
        Assert.False(handler.HasSound("movement:nope"));
        Assert.False(handler.HasSound("movement"));
    }

    /// <summary>
    /// Layered soundtrack play and pause, volume fades on a single source, and weighted radio track
    /// picks.
    /// </summary>
    [Fact]
    public void MixerEffectsAndRadio_PlayAndFade()
    {
        World.Start();
        AudioClip low = Clip("low", 10), high = Clip("high", 10);
        GameObject mixGo = new GameObject("SoundtrackMixer");
        UT_SoundtrackMixer mixer = mixGo.AddComponent<UT_SoundtrackMixer>();
        mixer.clips.AddRange(new[] { low, high });
        // One step before Play, so the mixer has made one looping source per clip.
        Game.Step(1);
        mixer.Play();
        AudioSource[] layers = mixGo.GetComponents<AudioSource>();
        // Sources are made in clip order: low first, then high.
        Assert.Equal(new[] { low, high }, layers.Select(a => a.clip));
        Assert.All(layers, a => Assert.True(a.isPlaying && a.loop));
        mixer.Pause();
        Assert.All(layers, a => Assert.False(a.isPlaying));

        GameObject hum = new GameObject("Hum");
        hum.AddComponent<AudioSource>().clip = low;
        UT_AudioEffects effects = hum.AddComponent<UT_AudioEffects>();
        effects.lerpVolume = true;
        effects.lerpSpeed = 2;
        // FadeIn starts the source playing at once.
        effects.FadeIn();
        Assert.True(hum.GetComponent<AudioSource>().isPlaying);
        effects.FadeOut();
        Game.Step(120);
        // Two seconds after FadeOut at lerpSpeed 2, the volume has fallen below 0.1.
        Assert.InRange(hum.GetComponent<AudioSource>().volume, 0f, 0.1f);

        // The station picks by weight: a track of chance 0 never plays.
        ENV_RadioStation station = ScriptableObject.CreateInstance<ENV_RadioStation>();
        // Weights of 0 and 2: the weighted pick can only ever return "hit".
        station.tracks = new List<ENV_RadioStation.RadioTrack>
        {
            new ENV_RadioStation.RadioTrack { trackName = "never", trackClip = low, spawnSettings = new SpawnTable.SpawnSettings { spawnChance = 0 } },
            new ENV_RadioStation.RadioTrack { trackName = "hit", trackClip = high, spawnSettings = new SpawnTable.SpawnSettings { spawnChance = 2 } },
        };
        GameObject radioGo = new GameObject("Radio");
        // Inactive until the station and the source are set, so the radio starts with them when
        // enabled.
        radioGo.SetActive(false);
        ENV_Radio radio = radioGo.AddComponent<ENV_Radio>();
        radio.aud = radioGo.AddComponent<AudioSource>();
        radio.useRadioStation = radio.randomTrackEachPlay = true;
        radio.radioStation = station;
        int on = 0;
        // Counts every switch to on, including the first one when the radio is enabled.
        radio.toggleOnEvent.AddListener(() => on++);
        radioGo.SetActive(true);
        Game.Step(1);
        Assert.True(radio.aud.isPlaying && radio.aud.clip == high);
        // Twenty off-then-on pairs. Each switch on picks a new track, and every pick comes out as
        // high.
        for (int i = 0; i < 20; i++)
        {
            radio.Toggle();
            radio.Toggle();
            Assert.Equal(high, radio.aud.clip);
        }
        // 21 = one switch on when enabled plus twenty from the loop.
        Assert.Equal(21, on);
        // One more toggle turns it off.
        radio.Toggle();
        Assert.False(radio.aud.isPlaying);
    }


    /// <summary>
    /// Only the module whose name matches targetID gets the message; a message for an unknown id
    /// does nothing.
    /// </summary>
    [Fact]
    public void SendMessageToModules_FadesInTheNamedZone_OnStart()
    {
        World.Start();
        SessionEventModule_FXZone fx = new SessionEventModule_FXZone { name = "fx", fxData = new FXManager.FXData { worldBright = 7 } };
        // Delivers "fadein" to the module named "fx". The second message's target matches no
        // module.
        SessionEventModule_SendMessageToModules send = new SessionEventModule_SendMessageToModules { name = "send", messages = new List<SessionEventModule_SendMessageToModules.Message>
        {
            new SessionEventModule_SendMessageToModules.Message { targetID = "fx", message = "fadein" },
            new SessionEventModule_SendMessageToModules.Message { targetID = "nobody", message = "fadeout" },
        } };
        float bright = FXManager.fxData.worldBright;

        EnterLevel("M_Level_Glow", Event("ev_glow", SessionEvent.EventStart.startOfLevel, fx, send));
        // One second for the zone to fade in and blend into the frame.
        Game.Step(60);

        // Without the fadein (or if the fadeout for another id reached it) the zone stays at 0.
        Assert.True(FXManager.fxData.worldBright > bright);
    }

    #endregion
}
