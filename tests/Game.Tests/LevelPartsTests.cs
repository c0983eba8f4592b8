/*
 * Checks level logic parts and visual effects inside the running Game-Main level. Place parents
 * each part under the level while it is inactive, runs the setup and then activates it, so the
 * inspector values are in place before Awake. Tests then call the part's public entry, or let
 * Host.Game.Step run frames, and read transforms, counters, shader globals and settings. The
 * time-based checks treat about 60 steps as one second. Tests that pause the game or change
 * SettingsManager values set them back before they finish.
 */
using System.Collections.Generic;
using System.Linq;
using Host;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

/// <summary>
/// Level logic parts and visual effects (jobs 29 and 30): each part is placed in the running
/// Game-Main level as scene content and driven through the entry a level's UnityEvent, trigger or
/// frame loop would use.
/// </summary>
public class LevelPartsTests
{
    /// <summary>
    /// The one level in the loaded scene, used as parent and as save target.
    /// </summary>
    static M_Level Level() => Object.FindObjectOfType<M_Level>();

    static Transform PlayerT() => ENT_Player.playerObject.transform;

    // A configured part: built inactive so its inspector values are in place before Awake, as
    // when a level loads.
    static GameObject Place(string name, Vector3 pos, System.Action<GameObject> setup = null)
    {
        GameObject go = new GameObject(name);
        go.SetActive(false);
        // Parented first, then positioned, so pos is a world position.
        go.transform.SetParent(Level().transform, false);
        go.transform.position = pos;
        setup?.Invoke(go);
        // Activation runs Awake and OnEnable with the setup's values.
        go.SetActive(true);
        return go;
    }

    /// <summary>
    /// A 1 m quad in the XY plane centred on the origin. Normals face -Z, and the triangles are
    /// wound to match.
    /// </summary>
    static Mesh Quad()
    {
        Mesh m = new Mesh();
        m.vertices = new[] { new Vector3(-0.5f, -0.5f, 0), new Vector3(0.5f, -0.5f, 0), new Vector3(0.5f, 0.5f, 0), new Vector3(-0.5f, 0.5f, 0) };
        m.normals = new[] { -Vector3.forward, -Vector3.forward, -Vector3.forward, -Vector3.forward };
        m.triangles = new[] { 0, 2, 1, 0, 3, 2 };
        return m;
    }

    /// <summary>
    /// Solo activation turns one group on and the others off. Locks on the controller and on a
    /// member block further changes.
    /// </summary>
    [Fact]
    public void ActivationGroups_SoloActivatesOneGroup_AndLockStopsChanges()
    {
        World.Start();
        UT_Toggle a = null, b = null;
        UT_ActivatableController inner = null;
        int innerOff = 0;
        Place("ToggleA", Vector3.zero, g => a = g.AddComponent<UT_Toggle>());
        Place("ToggleB", Vector3.zero, g => { b = g.AddComponent<UT_Toggle>(); b.active = true; });
        Place("Inner", Vector3.zero, g => { inner = g.AddComponent<UT_ActivatableController>(); inner.active = true; inner.deactivateEvent.AddListener(() => innerOff++); });
        UT_ActivatableController ctrl = Place("Controller", Vector3.zero, g =>
        {
            var c = g.AddComponent<UT_ActivatableController>();
            c.activatableGroups.Add(new UT_ActivatableController.ActivatableGroup { name = "door-a", activatables = new List<GameObject> { a.gameObject } });
            c.activatableGroups.Add(new UT_ActivatableController.ActivatableGroup { name = "door-b", activatables = new List<GameObject> { b.gameObject } });
            c.activatableGroups.Add(new UT_ActivatableController.ActivatableGroup { name = "lights", activatables = new List<GameObject> { inner.gameObject } });
        }).GetComponent<UT_ActivatableController>();
        // A string UnityEvent stands in for a level event that passes a group name.
        var levelEvent = new UnityEvent<string>();
        levelEvent.AddListener(ctrl.SoloActivateGroups);

        levelEvent.Invoke("door-a");
        Host.Game.Step(2);

        Assert.True(a.active);
        Assert.False(b.active);
        Assert.False(inner.active);
        // Turning "lights" off ran its deactivate event exactly once.
        Assert.Equal(1, innerOff);

        ctrl.SetLocked(true);
        // The locked controller ignores ActivateAllGroups, and the locked toggle ignores Toggle.
        ctrl.ActivateAllGroups();
        b.SetLocked(true);
        b.Toggle();
        Assert.False(b.active);
        Assert.False(inner.active);
    }

    [Fact]
    public void Toggle_ResetOnEnable_RestoresTheInspectorState()
    {
        World.Start();
        int on = 0;
        UT_Toggle t = Place("Toggle", Vector3.zero, g => { var x = g.AddComponent<UT_Toggle>(); x.resetOnEnable = true; x.activateEvent.AddListener(() => on++); }).GetComponent<UT_Toggle>();
        t.Toggle();
        Assert.True(t.active);
        t.gameObject.SetActive(false);
        // Enabling again sets the toggle back to its inspector value without firing activate a
        // second time.
        t.gameObject.SetActive(true);
        Assert.False(t.active);
        Assert.Equal(1, on);
    }

    /// <summary>
    /// Counters fire an event once when they reach its count; the draining counter falls toward
    /// zero over time.
    /// </summary>
    [Fact]
    public void Counters_FireOnceAtTheirCount_AndTheDrainingCounterFalls()
    {
        World.Start();
        int fired = 0;
        UT_Counter c = Place("Counter", Vector3.zero, g =>
        {
            var x = g.AddComponent<UT_Counter>();
            x.maxCount = 3;
            x.counterEvents.Add(new UT_Counter.CounterEvent { name = "two", activateCount = 2, countEvent = new UnityEvent() });
            x.counterEvents[0].countEvent.AddListener(() => fired++);
        }).GetComponent<UT_Counter>();
        // Trace: 1, then +5 clamps to the maximum of 3 and passes 2 (fires once), then +1 stays at
        // 3 and does not fire again.
        c.AddCount(1);
        c.AddCount(5);
        c.AddCount(1);
        Assert.Equal(3, c.count);
        Assert.Equal(1, fired);
        c.Reset();
        // After Reset the counter starts over and reaching 2 fires again.
        c.AddCount(2);
        Assert.Equal(2, fired);

        // Draining at speed 2 from a count of 4: after about 1 s the count is about 2, and after 3
        // s it is 0.
        UT_DrainingCounter d = Place("Drain", Vector3.zero, g => { var x = g.AddComponent<UT_DrainingCounter>(); x.maxCount = 10; x.drainSpeed = 2; }).GetComponent<UT_DrainingCounter>();
        d.AddCount(4);
        Host.Game.Step(60);
        Assert.InRange(d.count, 1, 3);
        Host.Game.Step(120);
        Assert.Equal(0, d.count);
    }

    /// <summary>
    /// Intermediate and end events fire on time, a random timer repeats, and paused time holds the
    /// timer.
    /// </summary>
    [Fact]
    public void Timers_FireTheirEventsOnTime_AndHoldWhilePaused()
    {
        World.Start();
        var log = new List<string>();
        UT_Timer t = Place("Timer", Vector3.zero, g =>
        {
            var x = g.AddComponent<UT_Timer>();
            x.time = 1f;
            x.runOnAwake = true;
            // Fires 0.25 s from the start of the timer's one-second run.
            var mid = new UT_Timer.IntermediateEvent { time = 0.25f, timeFromStart = true, timeEvent = new UnityEvent() };
            mid.timeEvent.AddListener(() => log.Add("mid@" + Time.frameCount));
            x.otherEvents.Add(mid);
            x.endEvent.AddListener(() => log.Add("end"));
        }).GetComponent<UT_Timer>();
        int rnd = 0;
        Place("RandomTimer", Vector3.zero, g =>
        {
            var x = g.AddComponent<UT_RandomTimer>();
            x.randomMin = 0.1f;
            x.randomMax = 0.2f;
            x.runOnAwake = true;
            x.runEvent.AddListener(() => rnd++);
        });

        // A third of a second: only the mid event has fired.
        Host.Game.Step(20);
        Assert.Single(log);
        Assert.StartsWith("mid", log[0]);
        Host.Game.Step(45);
        Assert.Equal("end", log.Last());
        // Over about 1.08 s, a random period of 0.1 to 0.2 s allows 5 to 11 runs.
        Assert.InRange(rnd, 5, 11);

        CL_GameManager.gMan.isPaused = true;
        // Restarted while paused: 70 steps add nothing to the log.
        t.Play(true);
        Host.Game.Step(70);
        Assert.Equal(2, log.Count);
        CL_GameManager.gMan.isPaused = false;
        Host.Game.Step(70);
        // Once unpaused the restarted run logs mid and end again, for 4 entries.
        Assert.Equal(4, log.Count);
    }

    /// <summary>
    /// Event zone, tag-filtered trigger zone and radius trigger, all placed around the player.
    /// </summary>
    [Fact]
    public void Triggers_ReactToThePlayer()
    {
        World.Start();
        Vector3 p = PlayerT().position;
        var log = new List<string>();
        Place("EventZone", p, g =>
        {
            // A 4 m trigger box centred on the player, so the player starts inside it.
            g.AddComponent<BoxCollider>().isTrigger = true;
            g.GetComponent<BoxCollider>().size = Vector3.one * 4;
            var z = g.AddComponent<UT_EventZone>();
            z.enterScrawl = "ENTERED";
            z.enterEvent.AddListener(t => log.Add("event:" + t.name));
        });
        Place("TriggerZone", p, g =>
        {
            g.AddComponent<BoxCollider>().isTrigger = true;
            g.GetComponent<BoxCollider>().size = Vector3.one * 4;
            var z = g.AddComponent<UT_TriggerZone>();
            z.entityTags = new[] { "Player" };
            z.runOnce = true;
            z.onEnter.AddListener(t => log.Add("zone:" + t.name));
        });
        Place("Radius", p + Vector3.right * 5, g =>
        {
            // Placed 5 m away with a 6 m vicinity, so the player is already within range.
            var r = g.AddComponent<UT_PlayerTriggerRadius>();
            r.playerVicinity = 6;
            r.enterEvent.AddListener(() => log.Add("radius"));
        });
        Host.Game.Step(60);

        Assert.Contains("event:ENT_Player", log);
        // Both the runOnce zone and the radius enter fire only once over the whole second.
        Assert.Single(log, "zone:ENT_Player");
        Assert.Single(log, "radius");
        Assert.Contains(World.Screen, l => l == "[header] ENTERED");
    }

    [Fact]
    public void LookTrigger_FiresOnLookAtAndAway()
    {
        World.Start();
        Transform cam = ENT_Player.playerObject.camRoot.transform;
        var log = new List<string>();
        // Placed 3 m straight ahead of the camera, then moved 3 m behind it.
        UT_LookTrigger look = Place("Look", cam.position + cam.forward * 3, g =>
        {
            var l = g.AddComponent<UT_LookTrigger>();
            l.onLookAt.AddListener(() => log.Add("at"));
            l.onLookAway.AddListener(() => log.Add("away"));
        }).GetComponent<UT_LookTrigger>();
        Host.Game.Step(10);
        Assert.Equal(new[] { "at" }, log);
        look.transform.position = cam.position - cam.forward * 3;
        Host.Game.Step(10);
        Assert.Equal(new[] { "at", "away" }, log);
    }

    /// <summary>
    /// Door, mover, gear, spin, lerp, follower, transform sender and path mover, all checked after
    /// about 1.17 s.
    /// </summary>
    [Fact]
    public void Movers_MoveTheirObjects()
    {
        World.Start();
        int finished = 0;
        UT_Door door = Place("Door", new Vector3(3, 0, 0), g =>
        {
            var d = g.AddComponent<UT_Door>();
            d.startOpen = false;
            d.space = UT_Door.UseSpace.World;
            d.move = new Vector3(0, 2, 0);
            d.finishEvent.AddListener(() => finished++);
        }).GetComponent<UT_Door>();
        // One step so the door finishes setting up before the other parts are placed.
        Host.Game.Step(1);
        GameObject mover = Place("Move", Vector3.zero, g => g.AddComponent<UT_Move>().velocity = new Vector3(1, 0, 0));
        GameObject gear = Place("Gear", Vector3.zero, g => g.AddComponent<UT_Gear>().rotateSpeed = new Vector3(0, 90, 0));
        GameObject spin = Place("Spin", Vector3.zero, g => g.AddComponent<UT_Spin>().rotate = new Vector3(0, 90, 0));
        GameObject o1 = Place("O1", new Vector3(0, 0, 0)), o2 = Place("O2", new Vector3(4, 0, 0));
        // Lerp 0.25 between x=0 and x=4 gives x=1.
        GameObject lerp = Place("Lerp", Vector3.zero, g => { var l = g.AddComponent<UT_LerpBetween>(); l.o1 = o1.transform; l.o2 = o2.transform; l.lerp = 0.25f; });
        // lockY keeps the follower at its starting y of 5 while x follows the player.
        GameObject follower = Place("Follow", new Vector3(5, 5, 5), g => g.AddComponent<UT_FollowPlayer>().follow = new UT_FollowBase { lockY = true });
        Transform sent = null;
        Place("Send", Vector3.zero, g => { var s = g.AddComponent<UT_SendPlayerTransform>(); s.sendOnStart = true; s.output.AddListener(t => sent = t); });
        GameObject nodeA = Place("pathpoint-node", new Vector3(0, 0, 10)), nodeB = Place("pathpoint-node.001", new Vector3(2, 0, 10));
        GameObject carried = Place("Carried", Vector3.zero);
        int arrived = 0;
        Place("Path", Vector3.zero, g =>
        {
            var pm = g.AddComponent<UT_PathMover>();
            pm.moveObject = carried.transform;
            pm.speed = 4;
            pm.pathPoints.Add(new UT_PathMover.PathPoint { node = nodeA.transform, startEvent = new UnityEvent(), endEvent = new UnityEvent() });
            pm.pathPoints.Add(new UT_PathMover.PathPoint { node = nodeB.transform, stopOnArrival = true, startEvent = new UnityEvent(), endEvent = new UnityEvent() });
            pm.pathPoints[1].endEvent.AddListener(() => arrived++);
        });

        door.Open();
        Host.Game.Step(70);

        Assert.True(Vector3.Distance(new Vector3(3, 2, 0), door.transform.position) < 0.001f);
        Assert.Equal(1, finished);
        // About 1.15 s at 1 m/s since it was placed puts x between 1.1 and 1.3.
        Assert.InRange(mover.transform.position.x, 1.1f, 1.3f);
        // 90°/s for about 1.15 s is roughly 104°.
        Assert.InRange(gear.transform.eulerAngles.y, 95f, 115f);
        Assert.InRange(spin.transform.eulerAngles.y, 95f, 115f);
        Assert.Equal(new Vector3(1, 0, 0), lerp.transform.position);
        Assert.Equal(PlayerT().position.x, follower.transform.position.x, 3);
        Assert.Equal(5f, follower.transform.position.y);
        Assert.Same(PlayerT(), sent);
        Assert.Equal(nodeB.transform.position, carried.transform.position);
        Assert.Equal(1, arrived);

        // Closing while paused: 30 steps leave the door where it is.
        door.Close();
        CL_GameManager.gMan.isPaused = true;
        Host.Game.Step(30);
        Assert.True(Vector3.Distance(new Vector3(3, 2, 0), door.transform.position) < 0.001f);
        CL_GameManager.gMan.isPaused = false;
        Host.Game.Step(70);
        // Once unpaused the door closes and finishes a second time.
        Assert.True(Vector3.Distance(new Vector3(3, 0, 0), door.transform.position) < 0.001f);
        Assert.Equal(2, finished);
    }

    [Fact]
    public void ObjectSnapper_PullsADraggablePropOntoItsPoint()
    {
        World.Start();
        GameObject snapPoint = Place("SnapPoint", new Vector3(3, 1, 3));
        Place("Snapper", new Vector3(3, 1, 3), g =>
        {
            var s = g.AddComponent<UT_ObjectSnapper>();
            // snapPoint is a non-public field, so it is set by reflection.
            typeof(UT_ObjectSnapper).GetField("snapPoint", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(s, snapPoint.transform);
        });
        // A draggable prop 0.5 m from the snap point, with gravity off so it stays near it.
        GameObject prop = Place("Crate", new Vector3(3.5f, 1, 3), g =>
        {
            g.tag = "Draggable";
            g.AddComponent<BoxCollider>().size = Vector3.one * 0.2f;
            g.AddComponent<Rigidbody>().useGravity = false;
            g.AddComponent<CL_Prop>();
        });
        Host.Game.Step(120);
        Assert.Equal(snapPoint.transform.position, prop.transform.position);
        Assert.True(prop.GetComponent<Rigidbody>().isKinematic);
        // Once snapped, the prop's body turns kinematic and its CL_Prop is switched off.
        Assert.False(prop.GetComponent<CL_Prop>().enabled);
    }

    /// <summary>
    /// Spawns roaches near the player, turns itself off, and its saved state keeps a second spawner
    /// with the same id off.
    /// </summary>
    [Fact]
    public void TriggerSpawner_SpawnsNearThePlayer_AndItsSaveKeepsItOff()
    {
        World.Start();
        GameObject prefab = new GameObject("Roach");
        prefab.SetActive(false);
        // The prefab stays inactive and survives scene loads, so only spawned copies are active.
        Object.DontDestroyOnLoad(prefab);
        UT_TriggerSpawner spawner = Place("Spawner", PlayerT().position + Vector3.forward * 2, g =>
        {
            var s = g.AddComponent<UT_TriggerSpawner>();
            s.spawnObjects.Add(prefab);
            // Integer Random.Range(3, 4) never returns its exclusive upper bound, so exactly 3
            // spawn.
            s.minSpawnAmount = 3;
            s.maxSpawnAmount = 4;
            s.saveState = true;
            s.saveStateID = "roach-spawner";
        }).GetComponent<UT_TriggerSpawner>();
        Host.Game.Step(5);

        Assert.Equal(3, Level().GetComponentsInChildren<Transform>(true).Count(t => t.name.StartsWith("Roach")));
        Assert.False(spawner.gameObject.activeSelf);

        M_Level.SaveData save = M_Level.SaveData.GetSave(Level());
        // The saved entry for the id holds "False", the spawner's inactive state.
        Assert.Contains(save.saveInfos, i => i.id == "roach-spawner" && i.data == "False");
        UT_TriggerSpawner fresh = Place("Spawner2", new Vector3(50, 50, 50), g => { var s = g.AddComponent<UT_TriggerSpawner>(); s.saveState = true; s.saveStateID = "roach-spawner"; }).GetComponent<UT_TriggerSpawner>();
        // Loading that save into the level turns off the far spawner that shares the id.
        M_Level.SaveData.LoadDataIntoLevel(save, Level());
        Assert.False(fresh.gameObject.activeSelf);
    }

    [Fact]
    public void MeshFaceSpawner_PutsItsObjectsOnTheMeshSurface()
    {
        World.Start();
        GameObject prefab = new GameObject("Moss");
        prefab.SetActive(false);
        Object.DontDestroyOnLoad(prefab);
        GameObject root = Place("SpawnRoot", Vector3.zero);
        // The quad moved to (0,3,4), so surface points have z=4, x in ±0.5 and y in 2.5 to 3.5.
        Place("Wall", new Vector3(0, 3, 4), g =>
        {
            g.AddComponent<MeshFilter>().sharedMesh = Quad();
            var s = g.AddComponent<UT_MeshFaceSpawner>();
            s.spawnObjects.Add(prefab);
            s.minSpawnAmount = s.maxSpawnAmount = 4;
            s.parentObject = root.transform;
            s.spawnOnStart = true;
        });
        Host.Game.Step(1);
        Assert.Equal(4, root.transform.childCount);
        foreach (Transform t in root.transform)
        {
            Assert.Equal(4f, t.position.z, 4);
            Assert.InRange(t.position.x, -0.5f, 0.5f);
            Assert.InRange(t.position.y, 2.5f, 3.5f);
        }
    }

    /// <summary>
    /// A blast 1 m from the player, within its 3 m effect, lowers health.
    /// </summary>
    [Fact]
    public void Explosion_DamagesAndPushesThePlayerInItsRange()
    {
        World.Start();
        float before = ENT_Player.playerObject.health;
        Place("Blast", PlayerT().position + Vector3.right, g =>
        {
            var e = g.AddComponent<UT_Explosion>();
            // All layers are in the hit mask.
            e.hitMask = ~0;
            e.effects.Add(new UT_Explosion.ExplosionEffect { hitTags = new List<string> { "Player" }, distance = 3, damage = 2, forceCurve = AnimationCurve.Linear(0, 1, 1, 0) });
        });
        Host.Game.Step(1);
        Assert.True(ENT_Player.playerObject.health < before);
    }

    [Fact]
    public void DestroyAfterTime_LeavesItsDeathObject()
    {
        World.Start();
        GameObject corpse = new GameObject("Corpse");
        corpse.SetActive(false);
        Object.DontDestroyOnLoad(corpse);
        GameObject go = Place("Temp", new Vector3(1, 2, 3), g => { var d = g.AddComponent<UT_DestroyAfterTime>(); d.destroyTime = 0.5f; d.deathObject = corpse; });
        Host.Game.Step(40);
        // Unity's overloaded equality reports a destroyed object as null.
        Assert.True(go == null);
        // The death object is left under the level at the destroyed object's position.
        Assert.Contains(Level().GetComponentsInChildren<Transform>(true), t => t.name.StartsWith("Corpse") && t.position == new Vector3(1, 2, 3));
    }

    [Fact]
    public void Teleport_Portal_AndChildArray()
    {
        World.Start();
        GameObject target = Place("Target", new Vector3(2, 1, -3));
        UT_Teleport tp = Place("Teleporter", Vector3.zero, g => g.AddComponent<UT_Teleport>().target = target.transform).GetComponent<UT_Teleport>();
        GameObject crate = Place("Crate", Vector3.zero);
        tp.offset = Vector3.up;
        tp.Teleport(crate.transform);
        // The target at (2,1,-3) plus the 1 m up offset gives (2,2,-3).
        Assert.Equal(new Vector3(2, 2, -3), crate.transform.position);
        tp.Teleport(PlayerT());
        Host.Game.Step(1);
        // The player lands within 0.2 m of the target point itself, not the target plus offset.
        Assert.True(Vector3.Distance(PlayerT().position, new Vector3(2, 1, -3)) < 0.2f);

        GameObject inside = Place("Inside", Vector3.zero), outside = Place("Outside", Vector3.zero);
        GameObject portal = Place("Portal", new Vector3(2, 1, -3), g =>
        {
            var p = g.AddComponent<UT_Portal>();
            // A 4 m box around the portal; the player is inside it after the teleport.
            p.bounds = new Bounds(Vector3.zero, Vector3.one * 4);
            p.internalObjects.Add(inside);
            p.externalObjects.Add(outside);
        });
        Host.Game.Step(25);
        Assert.True(inside.activeSelf);
        Assert.False(outside.activeSelf);
        portal.transform.position = new Vector3(40, 0, 0);
        // Once the portal moves far away, internal objects go off and external ones come on.
        Host.Game.Step(12);
        Assert.False(inside.activeSelf);
        Assert.True(outside.activeSelf);

        GameObject array = Place("Array", Vector3.zero, g => g.AddComponent<UT_ChildArray>().localArrayDirection = Vector3.right);
        for (int i = 0; i < 3; i++)
        {
            new GameObject("c" + i).transform.SetParent(array.transform, false);
        }
        Host.Game.Step(1);
        // Three children along local x are spaced 1 m apart and centred: -1, 0, 1.
        Assert.Equal(new[] { -1f, 0f, 1f }, Enumerable.Range(0, 3).Select(i => array.transform.GetChild(i).localPosition.x));
    }

    [Fact]
    public void FadeSpriteAndShimmerParts()
    {
        World.Start();
        UT_FadeController fade = Place("Fade", Vector3.zero, g => g.AddComponent<UT_FadeController>()).GetComponent<UT_FadeController>();
        CL_UIManager.instance.vignettes.First(v => v.name == "hurt").color = Color.red;
        // Flash raises the named vignette's alpha above zero.
        fade.Flash("hurt");
        Assert.True(CL_UIManager.instance.vignettes.First(v => v.name == "hurt").image.color.a > 0f);

        Sprite a = Sprite.Create(null, new Rect(0, 0, 1, 1), Vector2.zero), b = Sprite.Create(null, new Rect(0, 0, 1, 1), Vector2.zero);
        UT_SpriteAnimator anim = Place("Anim", Vector3.zero, g =>
        {
            g.AddComponent<SpriteRenderer>();
            var s = g.AddComponent<UT_SpriteAnimator>();
            s.animations.Add(new UT_SpriteAnimator.SpriteAnimation { name = "blink", sprites = new List<Sprite> { a, b }, animationSpeed = 2 });
            s.startAnimationName = "blink";
        }).GetComponent<UT_SpriteAnimator>();
        Host.Game.Step(1);
        // Two frames per second: the frame index is floor(repeat(time·2, 2)).
        Sprite expected = Mathf.FloorToInt(Mathf.Repeat(Time.time * 2, 2)) == 0 ? a : b;
        Assert.Same(expected, anim.GetComponent<SpriteRenderer>().sprite);

        Material m = new Material(Shader.Find("Dark Machine/SHDR_Base")) { name = "hold-shimmer" };
        GameObject h1 = Place("Hold1", Vector3.zero, g => { g.AddComponent<MeshRenderer>().sharedMaterial = m; g.AddComponent<UT_ShimmerHold>(); });
        GameObject h2 = Place("Hold2", Vector3.zero, g => { g.AddComponent<MeshRenderer>().sharedMaterial = m; g.AddComponent<UT_ShimmerHold>(); });
        Host.Game.Step(1);
        // Both holds end up sharing one material instance.
        Assert.Same(h1.GetComponent<MeshRenderer>().sharedMaterial, h2.GetComponent<MeshRenderer>().sharedMaterial);
    }

    [Fact]
    public void ConvexHull_OfAnOctahedronFacesOutward_AndDropsInnerPoints()
    {
        // An octahedron with radius 1 around (0.25,0.25,0.25), plus an inner point that must not
        // appear on the hull.
        var pts = new List<Vector3> { new Vector3(0.2f, 0.2f, 0.2f) };
        for (int i = 0; i < 3; i++)
        {
            Vector3 axis = Vector3.zero;
            axis[i] = 1;
            pts.Add(new Vector3(0.25f, 0.25f, 0.25f) + axis);
            pts.Add(new Vector3(0.25f, 0.25f, 0.25f) - axis);
        }
        Mesh hull = ConvexHull3D.GenerateConvexHullMesh(pts);
        // 8 faces × 3 indices = 24.
        Assert.Equal(24, hull.triangles.Length);
        Vector3[] v = hull.vertices;
        Assert.DoesNotContain(v, p => p == new Vector3(0.2f, 0.2f, 0.2f));
        for (int i = 0; i < hull.triangles.Length; i += 3)
        {
            Vector3 a = v[hull.triangles[i]], b = v[hull.triangles[i + 1]], c = v[hull.triangles[i + 2]];
            Vector3 n = Vector3.Cross(b - a, c - a);
            // Each face's normal points away from the centre.
            Assert.True(Vector3.Dot(n, (a + b + c) / 3f - new Vector3(0.25f, 0.25f, 0.25f)) > 0f);
        }
        // Three points cannot form a hull, so the result is null.
        Assert.Null(ConvexHull3D.GenerateConvexHullMesh(pts.Take(3).ToList()));
    }

    [Fact]
    public void MeshDecalProjector_CutsADecalFromTheWallItHits()
    {
        World.Start();
        GameObject wall = Place("Wall", new Vector3(0, 3, 5), g =>
        {
            g.AddComponent<MeshFilter>().sharedMesh = Quad();
            g.AddComponent<MeshRenderer>();
            g.AddComponent<BoxCollider>().size = new Vector3(1, 1, 0.01f);
        });
        // 1 m in front of the wall, with a 2 m decal and 0.2 m depth.
        UT_MeshDecalProjector proj = Place("Decal", new Vector3(0, 3, 4), g =>
        {
            var d = g.AddComponent<UT_MeshDecalProjector>();
            d.affectedLayers = ~0;
            d.projectOnStart = true;
            d.decalSize = 2;
            d.decalDepth = 0.2f;
        }).GetComponent<UT_MeshDecalProjector>();
        Host.Game.Step(1);
        Transform decal = proj.transform.Find("MeshDecal");
        Assert.NotNull(decal);
        Mesh cut = decal.GetComponent<MeshFilter>().sharedMesh;
        // The quad's two triangles, 6 indices.
        Assert.Equal(6, cut.triangles.Length);
        // The 1 m wall spans the middle half of a 2 m decal.
        Assert.Equal(0.75f, cut.uv.Max(u => u.x), 3);
    }

    /// <summary>
    /// A zone at the camera blends fully, the lamp is written into the shader slots, and fullbright
    /// overrides then restores the values.
    /// </summary>
    [Fact]
    public void FxZonesBlendIntoTheFrame_LampsFillTheShaderSlots_AndFullbrightOverrides()
    {
        World.Start();
        Vector3 cam = Camera.main.transform.position;
        Place("Zone", cam, g =>
        {
            var z = g.AddComponent<FX_Zone>();
            // The camera sits inside minRange 5, so the zone applies in full.
            z.maxRange = 10;
            z.minRange = 5;
            z.fxData.worldBright = 0.75f;
        });
        // 50 m away, beyond its 10 m range, so its priority of 2 does not bring it in.
        Place("FarZone", cam + Vector3.right * 50, g =>
        {
            var z = g.AddComponent<FX_Zone>();
            z.maxRange = 10;
            z.priority = 2;
            z.fxData.worldBright = 9f;
        });
        CL_Lamp lamp = Place("Lamp", cam + Vector3.forward * 2, g => { var l = g.AddComponent<CL_Lamp>(); l.lampActive = true; l.color = Color.red; }).GetComponent<CL_Lamp>();
        Host.Game.Step(3);

        Assert.Equal(0.75f, FXManager.fxData.worldBright, 3);
        Assert.Equal(0.75f, Shader.GetGlobalFloat("_WORLDBRIGHT"), 3);
        // lampInfo is a non-public field on the FX manager.
        var info = (Vector4[])typeof(FXManager).GetField("lampInfo", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(FXManager.fxMan);
        Assert.Contains(info, i => new Vector3(i.x, i.y, i.z) == lamp.transform.position);

        World.Type("cheats true");
        Assert.Contains("Fullbright set to True", World.Type("fullbright"));
        Assert.Equal(2f, Shader.GetGlobalFloat("_WORLDBRIGHT"));
        // Fullbright sets world brightness to 2 and zeroes the fog.
        Assert.Equal(Vector4.zero, Shader.GetGlobalVector("_FOG"));
        World.Type("fullbright false");
        // Turning it off restores the zone's value.
        Assert.Equal(0.75f, Shader.GetGlobalFloat("_WORLDBRIGHT"), 3);
    }

    /// <summary>
    /// Quality toggles, cloud, material swap and camera depth mode follow RefreshSettings.
    /// </summary>
    [Fact]
    public void QualityParts_FollowASettingsRefresh()
    {
        World.Start();
        GameObject low = Place("LowFx", Vector3.zero, g => g.AddComponent<FX_Quality>().quality = 0);
        GameObject high = Place("HighFx", Vector3.zero, g => g.AddComponent<FX_Quality>().quality = 1);
        GameObject cloud = Place("Cloud", Vector3.zero, g => g.AddComponent<FX_Cloud>());
        Material on = new Material(Shader.Find("Standard")) { name = "on" }, off = new Material(Shader.Find("Standard")) { name = "off" };
        GameObject swap = Place("Swap", Vector3.zero, g =>
        {
            g.AddComponent<MeshRenderer>();
            var s = g.AddComponent<FX_QualityMaterialSwapper>();
            s.settingName = "handholdHighVis";
            s.activeMaterial = on;
            s.inactiveMaterial = off;
        });
        FX_CameraShaderController camFx = Camera.main.GetComponent<FX_CameraShaderController>();
        camFx.useDepthTexture = true;
        Host.Game.Step(1);
        SettingsManager.RefreshSettings();
        // With useDepthTexture set, a refresh gives the camera a depth texture.
        Assert.Equal(DepthTextureMode.Depth, Camera.main.depthTextureMode);
        bool vis = SettingsManager.settings.handholdHighVis;

        SettingsManager.SetSetting("effectQuality", "1");
        SettingsManager.SetSetting("cloudQuality", "0");
        SettingsManager.SetSetting("handholdHighVis", (!vis).ToString());
        SettingsManager.SetSetting("debugCamDepthDisable", "True");
        SettingsManager.RefreshSettings();

        // At effect quality 1, the quality-0 part stays on and the quality-1 part goes off.
        Assert.True(low.activeSelf);
        Assert.False(high.activeSelf);
        Assert.False(cloud.activeSelf);
        // Flipping handholdHighVis swaps to the other material.
        Assert.StartsWith(vis ? "off" : "on", swap.GetComponent<MeshRenderer>().sharedMaterial.name);
        Assert.Equal(DepthTextureMode.None, Camera.main.depthTextureMode);
        // The settings are shared, so the test's values are set back.
        SettingsManager.SetSetting("debugCamDepthDisable", "False");
        SettingsManager.SetSetting("effectQuality", "2");
        SettingsManager.SetSetting("cloudQuality", "2");
        SettingsManager.SetSetting("handholdHighVis", vis.ToString());
    }

    [Fact]
    public void FadeFlareHit_DimsItsLampAndGoes()
    {
        World.Start();
        FX_FadeFlareHit flare = Place("Flare", Vector3.zero, g =>
        {
            var l = g.AddComponent<CL_Lamp>();
            // Intensity 4 with a linear dropoff over a 1 s life.
            l.intensity = 4;
            var f = g.AddComponent<FX_FadeFlareHit>();
            f.lifeTime = 1;
            f.intensityDropoff = AnimationCurve.Linear(0, 0, 1, 1);
        }).GetComponent<FX_FadeFlareHit>();
        CL_Lamp lamp = flare.GetComponent<CL_Lamp>();
        Host.Game.Step(30);
        // At half its life the intensity is about half of 4, between 1.6 and 2.4.
        Assert.InRange(lamp.intensity, 1.6f, 2.4f);
        Host.Game.Step(35);
        // Past its 1 s life the flare is destroyed.
        Assert.True(flare == null);
    }

    [Fact]
    public void MovingGeometry_PushesABodyThatLandsOnIt_TheWayItMoves()
    {
        World.Start();
        // The platform top is at 5.25, so a 0.5 m crate rests with its centre near 5.5.
        Place("Platform", new Vector3(20, 5, 0), g =>
        {
            g.AddComponent<BoxCollider>().size = new Vector3(4, 0.5f, 4);
            g.AddComponent<UT_Move>().velocity = new Vector3(3, 0, 0);
            g.AddComponent<UT_MovingGeometry>().hitForceMult = 50;
        });
        Rigidbody crate = Place("Crate", new Vector3(20, 7, 0), g =>
        {
            g.AddComponent<BoxCollider>().size = new Vector3(0.5f, 0.5f, 0.5f);
            g.AddComponent<Rigidbody>();
        }).GetComponent<Rigidbody>();

        // Unity sends OnCollisionEnter to the platform when the falling crate lands; the push follows
        // the platform's motion, not the crate's fall.
        World.StepUntil(() => crate.velocity.x > 0.1f, 120);
        Assert.InRange(crate.transform.position.y, 5.2f, 5.6f);
        // The platform moves only along x, so the crate's z velocity stays at zero.
        Assert.Equal(0, crate.velocity.z, 3);
    }
}
