/*
 * Builds small creatures by hand the way their prefabs hold them: an inactive GameObject gets its
 * components and fields, then is activated so its setup runs with everything in place, and the
 * test checks behaviour after stepping frames at 60 per second. Sounds gives each sound set its
 * own AudioSource with no clip assigned, so Played can tell that a set was played from the clip on
 * its source. Param and the other reflection reads look at private state such as the animator's
 * parameter table, the AI's current state and the camera's shake amount. Layer masks are built
 * from the player's layer, so world checks skip the player and player checks hit only it.
 */
using System.Collections.Generic;
using Host;
using UnityEngine;
using Xunit;

/// <summary>
/// Small creatures and chasers (job 27): critters, slug grubs, striders, apparitions, the simple
/// chase killer, the clamberer and the plain wander state, each placed as its prefab holds it.
/// </summary>
public class CritterTests
{
    static ENT_Player Player => ENT_Player.playerObject;

    /// <summary>
    /// Returned inactive so the components added afterwards are configured before their activation
    /// code runs.
    /// </summary>
    static GameObject Body(string name, Vector3 position)
    {
        GameObject go = new GameObject(name);
        go.SetActive(false);
        go.transform.position = position;
        go.AddComponent<ObjectTagger>();
        return go;
    }

    /// <summary>
    /// The parent may be null for a root object; the position is set afterwards in world space.
    /// </summary>
    static Transform Child(string name, Transform parent, Vector3 position)
    {
        Transform t = new GameObject(name).transform;
        t.SetParent(parent, false);
        t.position = position;
        return t;
    }

    // A sound group whose sets each play through their own source, so a played set keeps its clip.
    static UT_AudioClipHandler.AudioGroup Sounds(GameObject go, string group, params string[] sets)
    {
        var g = new UT_AudioClipHandler.AudioGroup { name = group, audioSets = new List<UT_AudioClipHandler.AudioSet>() };
        foreach (string s in sets)
        {
            // Each clip is 4410 samples at 44100 Hz, a tenth of a second of mono audio, and is
            // placed in the set's clip list rather than on its source.
            g.audioSets.Add(new UT_AudioClipHandler.AudioSet { name = s, aud = go.AddComponent<AudioSource>(), clips = new List<AudioClip> { AudioClip.Create(s, 4410, 1, 44100, false) } });
        }
        // Needs a UT_AudioClipHandler on go already; the strider and clamberer gain theirs before
        // this call.
        go.GetComponent<UT_AudioClipHandler>().groups.Add(g);
        return g;
    }

    /// <summary>
    /// A set counts as played once its source holds a clip, since Sounds leaves every source's clip
    /// empty.
    /// </summary>
    static bool Played(UT_AudioClipHandler.AudioGroup g, string set) => g.audioSets.Find(s => s.name == set).aud.clip != null;

    static object Param(Animator a, string name)
    {
        // Reads the Animator's private parameter dictionary; a parameter that was never set gives
        // null, which is why the strider's walking check uses NotEqual(true, ...).
        var p = (Dictionary<string, object>)typeof(Animator).GetField("parameters", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(a);
        return p.TryGetValue(name, out object v) ? v : null;
    }

    // A critter on the floor (forward along the floor's normal), afraid of the player.
    static DEN_Critter Critter(Vector3 position, float runSpeed, GameObject splat)
    {
        GameObject go = Body("DEN_Critter", position);
        // Forward points up along the floor's normal, and the critter's up points along +z.
        go.transform.rotation = Quaternion.LookRotation(Vector3.up, Vector3.forward);
        go.AddComponent<AudioSource>().clip = AudioClip.Create("critter-loop", 44100, 1, 44100, false);
        go.AddComponent<UT_AudioClipHandler>();
        DEN_Critter critter = go.AddComponent<DEN_Critter>();
        critter.objectType = "critter";
        // The world mask is every layer except the player's, while the player mask is the player's
        // layer alone.
        critter.worldMask = ~(1 << Player.gameObject.layer);
        critter.playerMask = 1 << Player.gameObject.layer;
        critter.runSpeed = runSpeed;
        critter.deathEffect = splat;
        go.SetActive(true);
        return critter;
    }

    [Fact]
    public void Critter_RunsFromThePlayer_DiesUnderfoot_AndAKillIsCounted()
    {
        World.Start();
        // A fixed seed makes the wanderer's random movement repeat on every run.
        UnityEngine.Random.InitState(3);
        GameObject prefabs = new GameObject("Prefabs");
        prefabs.SetActive(false);
        // The splat sits under the inactive Prefabs object as a template; a death leaves a clone
        // named "CritterSplat(Clone)".
        GameObject splat = Child("CritterSplat", prefabs.transform, Vector3.zero).gameObject;
        Vector3 feet = new Vector3(Player.transform.position.x, 0.01f, Player.transform.position.z);
        // The runner starts 2.5 m from the player's feet and the wanderer far away; the third
        // critter, 0.7 m behind with run speed 0, cannot get away.
        DEN_Critter runner = Critter(feet + new Vector3(2.5f, 0, 0), 3, null);
        DEN_Critter wanderer = Critter(new Vector3(-4.5f, 0.01f, -4.5f), 3, null);
        DEN_Critter stuck = Critter(feet + new Vector3(0, 0, -0.7f), 0, splat);
        Vector3 from = runner.transform.position, far = wanderer.transform.position;
        // 60 frames are one second: at run speed 3 the runner covers more than 1.5 m, while the
        // wanderer stays within 0.6 m.
        Game.Step(60);

        // In fear it runs at its run speed; out of reach it only wanders at walking pace.
        Assert.True(Vector3.Distance(from, runner.transform.position) > 1.5f);
        Assert.True(Vector3.Distance(far, wanderer.transform.position) < 0.6f);
        Assert.InRange(runner.transform.position.y, -0.05f, 0.05f);
        // Caught at the player's feet: squashed, leaving its death effect.
        Assert.True(stuck == null);
        Assert.NotNull(GameObject.Find("CritterSplat(Clone)"));

        // Damage returns true only when the blow kills: 4 leaves the critter alive, 10 kills and
        // deactivates it, and this is the one critter kill counted, not the one squashed
        // underfoot.
        Assert.False(runner.Damage(4, "Hammer"));
        Assert.True(runner.Damage(10, "Hammer"));
        Assert.False(runner.gameObject.activeSelf);
        Assert.Equal(1, World.Kills("critter"));
    }

    [Fact]
    public void SlugGrub_WakesNearThePlayer_SleepsWhenLeft_AndWakesInTheBag()
    {
        World.Start();
        GameObject go = Body("DEN_SlugGrub", Player.transform.position + new Vector3(1, 0, 0));
        // Tilted 30 degrees about x; after simulation only the 90-degree heading remains.
        go.transform.rotation = Quaternion.Euler(30, 90, 0);
        // Without gravity the grub stays level beside the player instead of falling.
        go.AddComponent<Rigidbody>().useGravity = false;
        go.AddComponent<UT_AudioClipHandler>();
        Item_Object item = go.AddComponent<Item_Object>();
        item.itemData.prefabName = "Item_SlugGrub";
        DEN_SlugGrub grub = go.AddComponent<DEN_SlugGrub>();
        grub.animator = go.AddComponent<Animator>();
        grub.fearTags = new[] { "Player" };
        // Its sight only checks the player's layer, matching the "Player" fear tag.
        grub.sight.sightMask = 1 << Player.gameObject.layer;
        go.SetActive(true);

        // 170 frames next to the player are enough to set "awake" on the animator.
        Game.Step(170);
        Assert.Equal(true, Param(grub.animator, "awake"));
        // Under physics only its heading is kept.
        Assert.Equal(0f, go.transform.eulerAngles.x, 2);
        Assert.Equal(90f, go.transform.eulerAngles.y, 1);

        go.transform.position += new Vector3(0, 0, 10);
        // Ten metres away, 70 frames pass before "awake" is cleared.
        Game.Step(70);
        Assert.Equal(false, Param(grub.animator, "awake"));

        // Put away in the bag it falls asleep, then wakes within 2.5 s with no one near.
        item.itemData.inBag = true;
        // Toggling active makes the grub react to being in the bag, so it is asleep at once; 160
        // frames, about 2.7 s, exceed the 2.5 s it takes to wake.
        go.SetActive(false);
        go.SetActive(true);
        Assert.Equal(false, Param(grub.animator, "awake"));
        Game.Step(160);
        Assert.Equal(true, Param(grub.animator, "awake"));
    }

    [Fact]
    public void Strider_WalksItsNodes_AfterStanding_AndItsFootfallsSplashAndShakeThePlayer()
    {
        World.Start();
        Vector3 p = Player.transform.position;
        GameObject go = Body("DEN_Strider", p + new Vector3(0, 0, 6));
        DEN_Strider strider = go.AddComponent<DEN_Strider>();
        // The Animator is fetched rather than added, so adding the strider must have put one on
        // go.
        Animator anim = go.GetComponent<Animator>();
        UT_AudioClipHandler.AudioGroup sounds = Sounds(go, "strider", "call", "footstep");
        // Two nodes are placed 40 m out so that any walk toward them shows as movement.
        strider.nodeParent = Child("Nodes", null, p);
        Child("A", strider.nodeParent, p + new Vector3(0, 0, 40));
        Child("B", strider.nodeParent, p + new Vector3(40, 0, 40));
        strider.feet = new[] { Child("Foot", go.transform, go.transform.position + Vector3.right) };
        strider.splashEffect = Child("Splash", null, p).gameObject.AddComponent<ParticleSystem>();
        strider.playerMask = 1 << Player.gameObject.layer;
        strider.callFrequency = 2;
        go.SetActive(true);

        // It stands for its first five seconds, calling now and then.
        Game.Step(270);
        Assert.Equal(p + new Vector3(0, 0, 6), go.transform.position);
        Assert.NotEqual(true, Param(anim, "walking"));
        Assert.True(Played(sounds, "call"));
        // Its AI states hold the plain wander state, which it can be switched into by that state's name
        // ("null": it names none) and which adds nothing to its walk.
        var current = typeof(AIGameEntity).GetField("currentState", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
        AIC_Wander wander = new AIC_Wander();
        // The wander state is given a speed variable of "9", yet strider.speed stays 1 after
        // walking.
        wander.Initialize(strider, new[] { new DarkMachine.AI.AIStateVariable { id = "speed", data = "9" } });
        strider.aiStates = new List<DarkMachine.AI.AIStateComponent> { new DarkMachine.AI.AIC_Teeth_Wait(), wander };
        // The state is set by hand to the wait state so ChangeState has somewhere to change from.
        current.SetValue(strider, strider.aiStates[0]);
        strider.ChangeState("null");
        Assert.Same(wander, current.GetValue(strider));
        // Three seconds of walking carry it more than half a metre past its start along z.
        Game.Step(180);
        Assert.Equal(true, Param(anim, "walking"));
        Assert.True(go.transform.position.z > p.z + 6.5f);
        Assert.Equal(1f, strider.speed);

        // An animation event's footfall: the splash moves to that foot and the player's camera shakes.
        CL_CameraControl cam = Player.camRoot;
        var shake = typeof(CL_CameraControl).GetField("shakeAmount", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
        float before = (float)shake.GetValue(cam);
        // Footstep takes the index of a foot in feet.
        strider.Footstep(0);
        Assert.Equal(strider.feet[0].position, strider.splashEffect.transform.position);
        Assert.True(strider.splashEffect.isPlaying);
        Assert.True((float)shake.GetValue(cam) > before);
    }

    [Fact]
    public void Apparitions_TakeASpriteEach_AndDriftAroundWhereTheyAppeared()
    {
        World.Start();
        // Two sprites are shared by both apparitions; each must end up showing one of them.
        var sprites = new List<Sprite> { Sprite.Create(null, new Rect(0, 0, 16, 16), Vector2.one * 0.5f), Sprite.Create(null, new Rect(0, 0, 16, 16), Vector2.one * 0.5f) };
        var ghosts = new List<DEN_Apparition>();
        foreach (Vector3 at in new[] { new Vector3(3, 2, 3), new Vector3(-6, 2, 9) })
        {
            GameObject go = new GameObject("DEN_Apparition");
            go.SetActive(false);
            go.transform.position = at;
            DEN_Apparition ghost = go.AddComponent<DEN_Apparition>();
            ghost.apparitionSprite = go.AddComponent<SpriteRenderer>();
            ghost.randomSprites = sprites;
            go.SetActive(true);
            ghosts.Add(ghost);
        }
        Game.Step(120);
        // Positions after two seconds are compared with those one second later to prove the
        // apparitions keep moving.
        Vector3[] seen = { ghosts[0].transform.position, ghosts[1].transform.position };
        Game.Step(60);
        for (int i = 0; i < 2; i++)
        {
            Vector3 at = i == 0 ? new Vector3(3, 2, 3) : new Vector3(-6, 2, 9);
            Vector3 now = ghosts[i].transform.position;
            Assert.Contains(ghosts[i].apparitionSprite.sprite, sprites);
            Assert.NotEqual(seen[i], now);
            Assert.Equal(at.y, now.y);
            Assert.InRange(now.x - at.x, -1f, 1f);
            Assert.InRange(now.z - at.z, -1f, 1f);
        }
        // Different offsets from their start points show the two do not drift in step.
        Assert.NotEqual(ghosts[0].transform.position - new Vector3(3, 2, 3), ghosts[1].transform.position - new Vector3(-6, 2, 9));
    }

    [Fact]
    public void Punishme_SpawnsTheChaseKiller_WhichRunsThePlayerDown_KillsThem_AndLeaves()
    {
        World.Start();
        // The command is offered to a player who has beaten Jack's room (a saved flag).
        StatManager.saveData.SaveFlag("jackkill", true);
        StatManager.instance.SaveStats();
        UnityEngine.SceneManagement.SceneManager.LoadScene(Game.GameMain);
        Game.Step(120);
        World.Type("cheats true");
        // With 0 frames stepped, the chaser can be checked right after it spawns.
        Assert.Contains("Jack Difficulty: <color=red>NIGHTMARE</color>", World.Type("punishme 3", 0));
        DEN_SimpleChaseKiller chaser = Object.FindObjectOfType<DEN_SimpleChaseKiller>();
        Assert.Equal(7f, chaser.speed);
        Assert.True(chaser.ignoreCollisions);
        Assert.Null(chaser.transform.parent);
        // Sent from 40 below the player (it has risen for the frame that closes the console).
        Assert.InRange(chaser.transform.position.y, Player.transform.position.y - 40, Player.transform.position.y - 39.5f);

        // Up to 12 seconds for the chaser to reach and kill the player; it must be within 2.5 m at
        // that moment.
        World.StepUntil(() => Player.IsDead(), 60 * 12);
        Assert.True(Vector3.Distance(chaser.transform.position, Player.transform.position) < 2.5f);
        // Exactly one death is recorded in the session stats.
        Assert.Equal(1, StatManager.GetStatisticInt(StatManager.sessionStats, "deaths"));
        Game.Step(2);
        // Two frames after the kill the chaser is destroyed, which Unity's overloaded == reports
        // as null.
        Assert.True(chaser == null);
    }

    [Fact]
    public void Clamberer_ChasesWhatItSees_ChargesUpClose_AndHuntsOnceItsMemoryFades()
    {
        World.Start();
        Vector3 p = Player.transform.position;
        GameObject go = Body("TheClamberer", new Vector3(-4, 1, -4));
        go.AddComponent<Rigidbody>().useGravity = false;
        // The Seeker gives the clamberer a path search for its chase.
        go.AddComponent<Pathfinding.Seeker>();
        go.AddComponent<UT_AudioClipHandler>();
        UT_AudioClipHandler.AudioGroup sounds = Sounds(go, "clamberer", "target-sighted", "target-lost", "random");
        TheClamberer clamberer = go.AddComponent<TheClamberer>();
        clamberer.target = Player.transform;
        clamberer.chaseSpeed = 6;
        // A one-second memory, which the timings below rely on.
        clamberer.memoryTime = 1;
        clamberer.levelMask = ~(1 << Player.gameObject.layer);
        go.SetActive(true);

        // Two frames suffice for it to see the player, start chasing and play "target-sighted".
        Game.Step(2);
        Assert.Equal(TheClamberer.ClambererAIStates.chasing, clamberer.aiState);
        Assert.True(Played(sounds, "target-sighted"));
        float start = Vector3.Distance(go.transform.position, p);
        // It switches to charging within five seconds, having closed more than half a metre of the
        // distance.
        World.StepUntil(() => clamberer.aiState == TheClamberer.ClambererAIStates.charging, 60 * 5);
        Assert.True(Vector3.Distance(go.transform.position, p) < start - 0.5f);

        // Out of sight it keeps chasing for its memory, then goes back to hunting.
        go.transform.position = new Vector3(-40, 1, -4);
        // Half a second out of sight is still within its one-second memory, so it chases on
        // without "target-lost".
        Game.Step(30);
        Assert.Equal(TheClamberer.ClambererAIStates.chasing, clamberer.aiState);
        Assert.False(Played(sounds, "target-lost"));
        // After 1.5 s in total the memory has run out: it hunts and plays "target-lost".
        Game.Step(60);
        Assert.Equal(TheClamberer.ClambererAIStates.hunting, clamberer.aiState);
        Assert.True(Played(sounds, "target-lost"));
    }
}
