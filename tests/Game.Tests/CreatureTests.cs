/*
 * Sets up creatures and hazards in a live scene the way their prefabs hold them, advances the game
 * frame by frame through Game.Step, and checks what each does to the player, to the world's
 * counters and to its own state. Static builders assemble GameObjects with the components and
 * fields each behaviour reads. They usually keep the object inactive while fields are filled and
 * activate it last, so its startup code sees them set. Each test begins with World.Start() and
 * reaches the player through Player. Some tests drive the console through World.Type, seed
 * UnityEngine.Random for repeatable runs, or redirect Console.Error to catch logged errors. A few
 * change global state such as the cheat flag, an achievement or the game mode, and only some of
 * them put it back.
 */
using System.Collections.Generic;
using Host;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using Xunit;

/// <summary>
/// Creatures and hazards (jobs 27-28): each placed in the level the way a level prefab holds it.
/// </summary>
public class CreatureTests
{
    /// <summary>
    /// Read from ENT_Player.playerObject on every access, so it follows whatever that static field
    /// holds at the moment rather than a player cached from an earlier test.
    /// </summary>
    static ENT_Player Player => ENT_Player.playerObject;

    /// <summary>
    /// The object is active from creation, so Unity runs T's Awake and OnEnable inside
    /// AddComponent, before the caller can set any field. It suits only components that need no
    /// fields at startup or are configured afterwards.
    /// </summary>
    static T Place<T>(string name, Vector3 position) where T : Component
    {
        GameObject go = new GameObject(name);
        go.transform.position = position;
        go.AddComponent<ObjectTagger>();
        return go.AddComponent<T>();
    }

    /// <summary>
    /// Builds a clip-handler group with one audio set per name in sets. Each set holds a single
    /// mono clip of 4410 samples at 44100 Hz, which is 0.1 s. With no names the list is empty
    /// rather than null. No set gets an AudioSource here; VentThing and Buddy attach one afterwards
    /// where a set must actually play.
    /// </summary>
    static UT_AudioClipHandler.AudioGroup Sounds(string group, params string[] sets)
    {
        var g = new UT_AudioClipHandler.AudioGroup { name = group, audioSets = new List<UT_AudioClipHandler.AudioSet>() };
        foreach (string s in sets)
        {
            g.audioSets.Add(new UT_AudioClipHandler.AudioSet { name = s, clips = new List<AudioClip> { AudioClip.Create(s, 4410, 1, 44100, false) } });
        }
        return g;
    }

    // The rising goo as the game's scene holds it: a renderer, the roar sound, already started.
    static DEN_DeathFloor Goo(float below)
    {
        GameObject go = new GameObject("DEN_DeathFloor");
        // The floor starts the given distance under the player's current position; Goo(30) puts it
        // 30 below.
        go.transform.position = Player.transform.position + Vector3.down * below;
        go.AddComponent<ObjectTagger>();
        go.AddComponent<UT_AudioClipHandler>().groups.Add(Sounds("goo", "roar"));
        DEN_DeathFloor goo = go.AddComponent<DEN_DeathFloor>();
        goo.usePlayerStartHeight = false;
        goo.deathFloorRenderer = go.AddComponent<MeshRenderer>();
        // Each builder makes its own Material from the built-in Standard shader, so no two objects
        // share one.
        goo.deathFloorRenderer.material = new Material(Shader.Find("Standard"));
        return goo;
    }


    /// <summary>
    /// Reads the private instance field currentState of AIGameEntity by reflection and returns the
    /// state's name, such as "wander", "chase", "retreat" or "burrow". If the field is missing or
    /// still null the call throws a NullReferenceException, so use it only after the entity has had
    /// frames to pick a state.
    /// </summary>
    static string State(AIGameEntity e) =>
        ((DarkMachine.AI.AIStateComponent)typeof(AIGameEntity).GetField("currentState", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(e)).name;

    /// <summary>
    /// Parents with worldPositionStays false, so the new child sits at its parent's origin with
    /// identity local rotation and scale until moved.
    /// </summary>
    static Transform Child(string name, Transform parent)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent, false);
        return go.transform;
    }

    // The teeth prefab: a root holding the entity, whose model, particles and eye are children.
    static DEN_Teeth Teeth(Vector3 position, params DarkMachine.AI.AIStateVariable[] variables)
    {
        // The root stays inactive until every child and every DEN_Teeth field is set, so no
        // component on it starts with unassigned references.
        GameObject root = new GameObject("Teeth");
        root.SetActive(false);
        // The entity lives on a child of the root. The model (Geo), particles and FX are its
        // siblings, not its children, so moving the entity's transform leaves the model behind.
        // The tests therefore move both together.
        Transform t = Child("DEN_Teeth", root.transform);
        t.position = position;
        t.gameObject.AddComponent<ObjectTagger>();
        t.gameObject.AddComponent<Pathfinding.Seeker>();
        DEN_Teeth teeth = t.gameObject.AddComponent<DEN_Teeth>();
        teeth.clipHandler = t.gameObject.AddComponent<UT_AudioClipHandler>();
        teeth.geoRoot = Child("Geo", root.transform);
        teeth.geoRoot.position = position;
        teeth.anim = teeth.geoRoot.gameObject.AddComponent<Animator>();
        teeth.ik = teeth.geoRoot.gameObject.AddComponent<IK_Controller>();
        teeth.meshRenderer = teeth.geoRoot.gameObject.AddComponent<SkinnedMeshRenderer>();
        teeth.meshRenderer.material = new Material(Shader.Find("Standard"));
        // A chained assignment: modelCenter, handParticleLocator and cameraTakeover all point at
        // the same Geo transform.
        teeth.modelCenter = teeth.handParticleLocator = teeth.cameraTakeover = teeth.geoRoot;
        teeth.handParticle = Child("HandParticle", root.transform).gameObject.AddComponent<ParticleSystem>();
        // The screen-hands particle sits two levels down: ScreenHandsRoot under the root,
        // ScreenHands under that.
        teeth.screenHandEffect = Child("ScreenHands", Child("ScreenHandsRoot", root.transform)).gameObject.AddComponent<ParticleSystem>();
        teeth.fxZone = Child("FX", root.transform).gameObject.AddComponent<FX_Zone>();
        teeth.sight.eyeObject = teeth.geoRoot;
        // A layer mask with only the player's layer bit set; if the player were on layer 8 this
        // would be 256.
        teeth.sight.sightMask = 1 << Player.gameObject.layer;
        // Takes the params array as given, so it is empty rather than null when no variables are
        // passed.
        teeth.stateVariables = variables;
        // Activating the root wakes the entity and all its siblings at once, each with its fields
        // already assigned.
        root.SetActive(true);
        return teeth;
    }

    #region Creatures

    // A flying hunter (drone or bloodbug) as its prefab sets it up: body, collider, sounds, eyes on the player.
    static T Flyer<T>(string type, Vector3 position) where T : Denizen
    {
        GameObject go = new GameObject(type);
        // Kept inactive while built, so the flyer's Awake and OnEnable see the body, collider,
        // sounds and speeds already in place.
        go.SetActive(false);
        go.transform.position = position;
        go.AddComponent<ObjectTagger>().tags.Add("Entity");
        Rigidbody rigid = go.AddComponent<Rigidbody>();
        // A light body, 0.1 in mass, whose drag of 2 bleeds off speed between pushes; the trailing
        // bloodbug raises drag to 20.
        rigid.mass = 0.1f;
        rigid.drag = 2;
        CapsuleCollider body = go.AddComponent<CapsuleCollider>();
        body.radius = 0.25f;
        body.height = 0.5f;
        go.AddComponent<AudioSource>();
        go.AddComponent<UT_AudioClipHandler>();
        T bug = go.AddComponent<T>();
        bug.objectType = type;
        // The fields are looked up on the runtime type, because they are public fields of the
        // concrete flyer and not of Denizen. Type.GetField(string) finds only public fields, and
        // SetValue on a null result throws, so a flyer type without both fields fails here.
        bug.GetType().GetField("flySpeed").SetValue(bug, 4f);
        bug.GetType().GetField("flySpeedClamp").SetValue(bug, 3f);
        // Three health points: HuntChargeHitAndDie relies on a hit of 1 leaving it alive and a
        // further 5 killing it.
        bug.health = bug.maxHealth = 3;
        bug.sight.sightMask = 1 << Player.gameObject.layer;
        // Activated last so startup code runs with every field above already set.
        go.SetActive(true);
        return bug;
    }

    static void HuntChargeHitAndDie(Denizen bug, System.Func<bool> wandering)
    {
        // Health is taken before the hunt; the only later check is that it has dropped below this
        // value.
        float health = Player.health;
        // Seeding UnityEngine.Random with 5 makes any random choice in the flyer's AI repeat from
        // run to run.
        UnityEngine.Random.InitState(5);
        // Twenty frames are enough for a flyer placed a few metres from the player, with the
        // player in sight, to have left wandering.
        Game.Step(20);
        Assert.False(wandering());
        // Steps at most 600 frames and stops at the first frame where the player's health changes.
        // If the charge never lands, the assert that follows fails.
        for (int i = 0; i < 600 && Player.health == health; i++)
        {
            Game.Step();
        }
        Assert.True(Player.health < health);

        // Of 3 health, a hit of 1 leaves 2: the flyer is still alive and no kill is counted yet.
        bug.Damage(1, "Hammer");
        Assert.False(bug.IsDead());
        Assert.Equal(0, World.Kills(bug.objectType));
        // A further 5 kills it. The third hit lands on a dead flyer, and the kill count must stay
        // at 1, not become 2.
        bug.Damage(5, "Hammer");
        Assert.True(bug.IsDead());
        bug.Damage(5, "Hammer");
        Assert.Equal(1, World.Kills(bug.objectType));
    }

    [Fact]
    public void Drone_HuntsThePlayerOnSight_ChargesIntoThem_AndDiesCounted()
    {
        World.Start();
        DEN_Drone drone = Flyer<DEN_Drone>("drone", Player.transform.position + new Vector3(0, 1, 4));
        // The drone's fly sound plays through the AudioSource that Flyer already added.
        drone.flyAudio = drone.GetComponent<AudioSource>();
        drone.targetTags = new[] { "Player" };
        // The drone starts 1 up and 4 ahead, about 4.12 (the square root of 17) from the player,
        // which is inside the charge distance of 6. The 0.1 windup keeps the charge quick.
        drone.chargeDistance = 6;
        drone.chargeWindup = 0.1f;
        // The wandering check is a lambda, so it reads aiState fresh each time it is called.
        HuntChargeHitAndDie(drone, () => drone.aiState == DEN_Drone.AIStates.wandering);
    }

    [Fact]
    public void Bloodbug_HuntsThePlayerOnSight_ChargesIntoThem_AndDiesCounted()
    {
        World.Start();
        DEN_Bloodbug bug = Flyer<DEN_Bloodbug>("bloodbug", Player.transform.position + new Vector3(0, 1, 4));
        // The bloodbug's animator field is not set by Flyer, so it gets an Animator of its own
        // here.
        bug.animator = bug.gameObject.AddComponent<Animator>();
        bug.targetTags = new[] { "Player" };
        // A sight distance of 10 covers the roughly 4.12 starting gap, so the bug sees the player
        // from its first frames.
        bug.sightDistance = 10;
        bug.chargeDistance = 6;
        bug.chargeWindup = 0.1f;
        HuntChargeHitAndDie(bug, () => bug.aiState == DEN_Bloodbug.AIStates.wandering);

        // A slow bug closes on the player for seconds on end; it stops by them instead of flying
        // metres past on the error built up on the way.
        World.Start();
        // A second world and a second bug, 10 ahead and 1 up, for the overshoot check.
        DEN_Bloodbug trailer = Flyer<DEN_Bloodbug>("bloodbug", Player.transform.position + new Vector3(0, 1, 10));
        trailer.animator = trailer.gameObject.AddComponent<Animator>();
        // Drag of 20, against the 2 that Flyer sets, makes this bug slow, so it spends seconds
        // closing the gap.
        trailer.GetComponent<Rigidbody>().drag = 20;
        trailer.alwaysTargetPlayer = true;
        // Tracks the smallest value of the bug's z minus the player's z. It is positive while the
        // bug is in front and negative once it has passed the player.
        float nearest = float.MaxValue;
        // 60 × 25 = 1500 frames.
        for (int i = 0; i < 60 * 25; i++)
        {
            Game.Step();
            nearest = Mathf.Min(nearest, trailer.transform.position.z - Player.transform.position.z);
        }
        // The bug may end up at most 3 behind the player on z. A nearest of −2.5 passes; −3.2
        // fails, and the message prints it.
        Assert.True(nearest > -3, "flew on to " + nearest);
    }

    [Fact]
    public void Teeth_WanderChaseRetreatBurrowAndResurface_AndTheConsoleLocksIt()
    {
        World.Start();
        // A burrow point at (4, 0, 4) is the only burrow in this world.
        DarkMachine.AI.AI_Burrow burrow = new GameObject("Burrow").AddComponent<DarkMachine.AI.AI_Burrow>();
        burrow.transform.position = new Vector3(4, 0, 4);
        DEN_Teeth teeth = Teeth(Player.transform.position + new Vector3(0, 0, 12));
        // After 90 frames the new teeth must be the static instance and wandering, with the player
        // 12 away.
        Game.Step(90);
        Assert.Same(teeth, DEN_Teeth.instance);
        Assert.Equal("wander", State(teeth));

        // Seen within sight distance: the chase closes in on the player.
        teeth.transform.position = teeth.geoRoot.position = Player.transform.position + new Vector3(0, 0, 8);
        Game.Step(2);
        Assert.Equal("chase", State(teeth));
        Game.Step(120);
        // From 8 away, 120 frames of chasing must bring it inside 7.5.
        Assert.True(Vector3.Distance(teeth.transform.position, Player.transform.position) < 7.5f);

        // The teeth-lock command answers only once cheats are on; its reply must report the AI set
        // to True.
        World.Type("cheats true");
        Assert.Contains("Teeth AI set to True", World.Type("teeth-toggleailock"));
        // With the lock on, the position must not change at all over 30 frames.
        Vector3 held = teeth.transform.position;
        Game.Step(30);
        Assert.Equal(held, teeth.transform.position);
        // The same command with the argument false releases the lock before the flare part.
        World.Type("teeth-toggleailock false");

        // A flare drives it off; after retreating it burrows and comes up at the burrow nearest the player.
        teeth.Damage(1, "flare");
        Assert.Equal("retreat", State(teeth));
        // Damage returns false for a 100-point hammer blow while retreating, so the blow does not
        // kill it.
        Assert.False(teeth.Damage(100, "Hammer"));
        // The player is moved next to the burrow at (4, 0, 4) so that burrow is the nearest one.
        Player.Teleport(new Vector3(0, 1, 0), Quaternion.identity);
        Game.Step(60 * 10);
        Assert.Equal("burrow", State(teeth));
        Game.Step(60 * 10);
        // The model's root is switched off while the teeth are underground.
        Assert.False(teeth.geoRoot.gameObject.activeSelf);
        // Expected within 0.01 of (4, 0, 3.5), half a unit off the burrow's (4, 0, 4) on z. The
        // failure message prints both the teeth's and the player's positions.
        Assert.True(Vector3.Distance(new Vector3(4, 0, 3.5f), teeth.transform.position) < 0.01f, teeth.transform.position.ToString() + Player.transform.position);
        Game.Step(60 * 10);
        Assert.True(teeth.geoRoot.gameObject.activeSelf);
        // Back to wander, which sees the player next to the burrow at once.
        Assert.Equal("chase", State(teeth));

        // A freshly placed UT_TeethController removes the teeth. The check uses Unity's == null,
        // which is true for a destroyed object even though the C# reference is not null.
        new GameObject("TeethController").AddComponent<UT_TeethController>().RemoveTeeth();
        Game.Step(2);
        Assert.True(DEN_Teeth.instance == null);

        // The state variables reach the wander it starts in: 12 away with burrowDistance 5, it burrows.
        DEN_Teeth near = Teeth(Player.transform.position + new Vector3(0, 0, 12), new DarkMachine.AI.AIStateVariable { id = "burrowDistance", data = "5" });
        Game.Step(10);
        Assert.Equal("burrow", State(near));
    }

    // A roach on the floor by the player, afraid of it.
    static DEN_Roach Roach(Vector3 position, float runSpeed)
    {
        GameObject go = new GameObject("DEN_Roach");
        go.SetActive(false);
        go.transform.position = position;
        // LookRotation(up, forward) turns the roach's forward axis to the sky and its up axis
        // along world z.
        go.transform.rotation = Quaternion.LookRotation(Vector3.up, Vector3.forward);
        go.AddComponent<ObjectTagger>();
        // A one-second looping clip, 44100 mono samples at 44100 Hz.
        go.AddComponent<AudioSource>().clip = AudioClip.Create("roach-loop", 44100, 1, 44100, false);
        go.AddComponent<UT_AudioClipHandler>();
        DEN_Roach roach = go.AddComponent<DEN_Roach>();
        // Every layer except the player's, the inverse of the sight mask below.
        roach.worldMask = ~(1 << Player.gameObject.layer);
        roach.sight.sightMask = 1 << Player.gameObject.layer;
        roach.fearTags = new[] { "Player" };
        roach.runSpeed = runSpeed;
        // The death effect is an inactive empty object.
        roach.deathEffect = new GameObject("RoachSplat");
        roach.deathEffect.SetActive(false);
        go.SetActive(true);
        return roach;
    }

    [Fact]
    public void Roach_FleesThePlayer_AndIsKilledUnderfootCounted()
    {
        World.Start();
        // A point at the player's x and z, 0.01 above y = 0, where the roaches are set.
        Vector3 feet = new Vector3(Player.transform.position.x, 0.01f, Player.transform.position.z);
        // The runner starts 0.9 to the player's +x side with a run speed of 2. The stuck roach
        // starts 0.7 behind on z with a run speed of 0, so it cannot get away.
        DEN_Roach runner = Roach(feet + new Vector3(0.9f, 0, 0), 2);
        DEN_Roach stuck = Roach(feet + new Vector3(0, 0, -0.7f), 0);
        Game.Step(60);
        // After 60 frames the runner must be beyond 1.3 on x, at least 0.4 farther out than it
        // started.
        Assert.True(runner.transform.position.x > feet.x + 1.3f);
        Assert.Equal(0, StatManager.GetStatisticInt(StatManager.sessionStats, "roach-killed"));

        Game.Step(90);
        // By now the stuck roach has been destroyed underfoot and counted once, while the runner
        // is still alive.
        Assert.True(stuck == null);
        Assert.True(runner != null);
        Assert.Equal(1, StatManager.GetStatisticInt(StatManager.sessionStats, "roach-killed"));
        // Damage returns true when the hammer kills the runner, and the session's roach-killed
        // count rises to 2 one frame later.
        Assert.True(runner.Damage(1, "Hammer"));
        Game.Step();
        Assert.Equal(2, StatManager.GetStatisticInt(StatManager.sessionStats, "roach-killed"));
    }

    [Fact]
    public void Face_LoopsThroughItsNodes_AndResetfaceSendsItBack()
    {
        World.Start();
        GameObject go = new GameObject("DEN_Face");
        // Inactive until its nodes are listed, so the face starts with its route known.
        go.SetActive(false);
        go.AddComponent<ObjectTagger>();
        DEN_Face face = go.AddComponent<DEN_Face>();
        face.speed = 6;
        face.turnSpeed = 6;
        // Three nodes at height 20 form an L-shaped route, (0,20,0) to (12,20,0) to (12,20,12).
        // The face starts 6 short of the first node.
        foreach (Vector3 p in new[] { new Vector3(0, 20, 0), new Vector3(12, 20, 0), new Vector3(12, 20, 12) })
        {
            Transform node = new GameObject("Node").transform;
            node.position = p;
            face.nodes.Add(node);
        }
        go.transform.position = new Vector3(0, 20, -6);
        go.SetActive(true);
        Game.Step(240);
        // After 240 frames at speed 6 it must have moved more than 3 away from the first node.
        Assert.True(Vector3.Distance(face.transform.position, face.nodes[0].position) > 3);

        World.Type("cheats true");
        World.Type("resetface", 0);
        // Back at its first node, less the frame that closes the console.
        Assert.True(Vector3.Distance(face.nodes[0].position, face.transform.position) < 0.5f);
    }

    // A gasbag drifting just under the player, as its prefab holds it: body, mesh, sounds, tagged to blow on the player.
    [Fact]
    public void Gasbag_BelowThePlayer_ExplodesAndLaunchesThemUp_ForTheGasbagJump()
    {
        World.Start();
        GameObject go = new GameObject("DEN_Gasbag");
        go.SetActive(false);
        // Placed 1 below and 0.5 ahead of the player, inside reach of its explode tags.
        go.transform.position = Player.transform.position + new Vector3(0, -1, 0.5f);
        go.AddComponent<ObjectTagger>().tags.Add("Entity");
        go.AddComponent<Rigidbody>();
        go.AddComponent<SphereCollider>().radius = 0.3f;
        go.AddComponent<MeshFilter>();
        go.AddComponent<UT_AudioClipHandler>();
        DEN_Gasbag bag = go.AddComponent<DEN_Gasbag>();
        bag.objectType = "gasbag";
        // A single empty mesh is enough for the mesh options list.
        bag.meshOptions = new List<Mesh> { new Mesh() };
        bag.explodeTags = new[] { "Player" };
        go.SetActive(true);

        float health = Player.health;
        // The achievement must start false. It is reset at the end, so later runs see it false
        // too.
        Assert.False(CL_AchievementManager.GetAchievementValue("ACH_GASBAGJUMP"));
        Game.Step(20);
        // Within 20 frames the bag must be dead, the player hurt and the achievement set.
        Assert.True(bag.IsDead());
        Assert.True(Player.health < health);
        Assert.True(CL_AchievementManager.GetAchievementValue("ACH_GASBAGJUMP"));
        CL_AchievementManager.SetAchievementValue("ACH_GASBAGJUMP", false);
    }

    #endregion

    #region Hazards

    // A warp fissure on a wall ahead of the player, and a blink eye in the player's hand, as their prefabs hold them.
    [Fact]
    public void WarpFissure_OpenedThenBlinkedInto_PeelsAndFiresItsTeleport()
    {
        World.Start();
        GameObject wall = new GameObject("ENV_WarpFissure");
        wall.SetActive(false);
        // The wall stands 4 ahead of the camera along the player's facing, a 4 by 4 box 0.2 thick.
        wall.transform.position = Player.cam.transform.position + Player.transform.forward * 4;
        wall.AddComponent<BoxCollider>().size = new Vector3(4, 4, 0.2f);
        wall.AddComponent<MeshRenderer>().material = new Material(Shader.Find("Standard"));
        ENV_WarpFissure fissure = wall.AddComponent<ENV_WarpFissure>();
        fissure.clipHandler = wall.AddComponent<UT_AudioClipHandler>();
        fissure.loopEffects = wall.AddComponent<UT_AudioEffects>();
        int teleports = 0;
        // Counts how many times the blink teleport event fires.
        fissure.onBlinkTeleport.AddListener(() => teleports++);
        wall.SetActive(true);

        GameObject prefabs = new GameObject("Prefabs");
        // The item models sit under an inactive root, so neither the hand item nor the world prop
        // runs on its own.
        prefabs.SetActive(false);
        GameObject model = Child("Item_BlinkEye_Hand", prefabs.transform).gameObject;
        model.AddComponent<ViewSway>();
        model.AddComponent<UT_AudioClipHandler>();
        HandItem_BlinkEye eye = model.AddComponent<HandItem_BlinkEye>();
        eye.anim = model.AddComponent<Animator>();
        eye.blinkTargetEffect = Child("Target", model.transform).gameObject.AddComponent<ParticleSystem>();
        eye.blinkHoldEffect = Child("Hold", model.transform).gameObject.AddComponent<ParticleSystem>();
        eye.blinkTargetLamp = Child("Lamp", model.transform).gameObject.AddComponent<CL_Lamp>();
        eye.eyeSprite = model.AddComponent<SpriteRenderer>();
        eye.eyeSprite.material = new Material(Shader.Find("Standard"));
        eye.squeezeAudioSource = model.AddComponent<AudioSource>();
        // Mask 1 is layer 0 only, the Default layer that new GameObjects such as the fissure wall
        // start on.
        eye.blinkMask = 1;
        GameObject world = Child("Item_BlinkEye", prefabs.transform).gameObject;
        world.AddComponent<BoxCollider>();
        world.AddComponent<Rigidbody>();
        world.AddComponent<CL_Prop>();
        // The world prop's prefabName matches the Item's, so the database entry and the item refer
        // to the same prefab.
        world.AddComponent<Item_Object>().itemData.prefabName = "Item_BlinkEye";
        WKAssetDatabase db = ScriptableObject.CreateInstance<WKAssetDatabase>();
        db.id = "test-blinkeye";
        db.itemPrefabs.Add(world);
        // Registers the database under the id "test-blinkeye", holding only the world prop.
        CL_AssetManager.AddNewDatabase(db.id, db);
        // The eye starts with two uses; a successful blink must leave "1".
        Item item = new Item { itemName = "Blink Eye", prefabName = "Item_BlinkEye", handItemAsset = eye, data = new List<string> { "uses:2" }, pickupSounds = new List<AudioClip>() };
        Inventory.instance.AddItemToHand(item, Player.hands[0]);
        Game.Step(2);

        // Opening is refused to a player who has cheated.
        fissure.PeekFissure();
        CommandConsole.hasCheated = true;
        fissure.OpenFissure();
        Game.Step(120);
        // Float values are compared exactly, so the open amount must be exactly 0.06.
        Assert.Equal(0.06f, fissure.fissureOpen);
        Assert.Contains("[tip] Huh? looks like you cheated or something?", string.Join("|", World.Screen));
        // The flag is cleared again, and opening then sets the value to 1 at once, with no frame
        // stepped.
        CommandConsole.hasCheated = false;
        fissure.OpenFissure();
        Assert.Equal(1f, fissure.fissureOpen);

        // Squeezing the eye at the open fissure peels it; letting go blinks through it.
        InputAction fire = InputManager.GetPlayerInput().actions.FindAction("Fire1");
        // Holding Fire1 for 30 frames with the eye aimed at the open fissure takes its value from
        // 1 to 3.
        fire.StubSetPressed(true);
        Game.Step(30);
        Assert.Equal(3f, fissure.fissureOpen);
        Vector3 from = Player.transform.position;
        // Releasing fires exactly one teleport within 2 frames and moves the player more than 1.
        fire.StubSetPressed(false);
        Game.Step(2);
        Assert.Equal(1, teleports);
        Assert.True(Vector3.Distance(from, Player.transform.position) > 1);
        Assert.Equal("1", item.GetFirstDataStringByType("uses"));
    }

    // A lightning discharge running down through the player: its bolt, lamp and sounds as the prefab holds them.
    [Fact]
    public void LightningDischarge_StrikesOnItsTimer_AndHurtsWhatItRunsThrough()
    {
        World.Start();
        GameObject go = new GameObject("ENV_LightningDischarge");
        go.SetActive(false);
        // The discharge root sits 5 above the player.
        go.transform.position = Player.transform.position + Vector3.up * 5;
        go.AddComponent<UT_AudioClipHandler>();
        ENV_LightningDischarge bolt = go.AddComponent<ENV_LightningDischarge>();
        bolt.dischargeRoot = Child("Discharge", go.transform).gameObject;
        bolt.endTransform = Child("End", bolt.dischargeRoot.transform);
        // The end is 6 below the root, so the bolt from 5 above to 1 below the player's position
        // runs through them.
        bolt.endTransform.localPosition = Vector3.down * 6;
        MeshRenderer flash = Child("Bolt", bolt.dischargeRoot.transform).gameObject.AddComponent<MeshRenderer>();
        flash.material = new Material(Shader.Find("Standard"));
        bolt.lightningRenderers = new List<Renderer> { flash };
        bolt.lamps = new List<CL_Lamp>();
        bolt.lightningParticle = go.AddComponent<ParticleSystem>();
        bolt.loopAudio = go.AddComponent<AudioSource>();
        // A linear strike curve from (0,0) to (1,1).
        bolt.strikeCurve = AnimationCurve.Linear(0, 0, 1, 1);
        // Min and max wait are equal, so the strike timer is fixed at 1 with no random spread.
        bolt.strikeWaitMin = bolt.strikeWaitMax = 1;
        bolt.strikeBuildupLength = 0.5f;
        bolt.damageMask = 1 << Player.gameObject.layer;
        // Damage hits only the player's layer, within 0.5 of the bolt.
        bolt.damageRadius = 0.5f;
        go.SetActive(true);

        float health = Player.health;
        // At 90 frames the flash must still be off and health unchanged. By 120 frames it must be
        // on and the player hurt.
        Game.Step(90);
        Assert.False(flash.gameObject.activeSelf);
        Assert.Equal(health, Player.health);
        Game.Step(30);
        Assert.True(flash.gameObject.activeSelf);
        Assert.True(Player.health < health);
    }

    // A turret on the floor facing the player: base, gun and barrel, its sight, effects and sounds; a lamp
    // head on it follows the player (UT_LookatPlayer).
    [Fact]
    public void Turret_TurnsOnThePlayer_AndShootsThem_UntilKnockedOver()
    {
        World.Start();
        GameObject go = new GameObject("DEN_Turret");
        go.SetActive(false);
        // 3 to the side and 6 ahead. LookRotation(-forward) faces it down −z, back toward the
        // player.
        go.transform.position = Player.transform.position + new Vector3(3, 0, 6);
        go.transform.rotation = Quaternion.LookRotation(-Vector3.forward);
        go.AddComponent<ObjectTagger>();
        // Kinematic, so physics does not move it before it is knocked over.
        go.AddComponent<Rigidbody>().isKinematic = true;
        DEN_Turret turret = go.AddComponent<DEN_Turret>();
        turret.clipHandler = go.AddComponent<UT_AudioClipHandler>();
        turret.turretGun = Child("Gun", go.transform);
        // The gun sits 1 above the base and the barrel 0.5 ahead of the gun; the gun is the
        // vision's eye.
        turret.turretGun.localPosition = Vector3.up;
        turret.turretBarrel = Child("Barrel", turret.turretGun);
        turret.turretBarrel.localPosition = Vector3.forward * 0.5f;
        turret.shootParticles = turret.turretBarrel.gameObject.AddComponent<ParticleSystem>();
        turret.hitParticles = Child("Hit", go.transform).gameObject.AddComponent<ParticleSystem>();
        turret.flashParticles = Child("Flash", go.transform).gameObject.AddComponent<ParticleSystem>();
        // The player is about 6.7 away in the horizontal plane (the square root of 9 + 36), inside
        // the sight distance of 15.
        turret.vision = new DarkMachine.AI.AISightComponent { eyeObject = turret.turretGun, sightDistance = 15, sightMask = 1 << Player.gameObject.layer };
        turret.shootMask = 1 << Player.gameObject.layer;
        // No spread, so every shot goes straight along the barrel.
        turret.bulletSpread = 0;
        turret.lookSpeed = 5;
        // The player is about 26.6° (atan(3/6)) off the turret's facing, inside the 60° turn
        // limit.
        turret.maxTurnAngle = 60;
        // A UT_LookatPlayer under the gun, expected to end up pointing within 5° of the player.
        UT_LookatPlayer head = Child("Lamp", turret.turretGun).gameObject.AddComponent<UT_LookatPlayer>();
        go.SetActive(true);

        float health = Player.health;
        Game.Step(120);
        Assert.True(Player.health < health);
        Assert.True(Vector3.Angle(head.transform.forward, Player.transform.position - head.transform.position) < 5);

        int deaths = 0;
        turret.deathEvent.AddListener(() => deaths++);
        // A hit of 4 returns false and a further 5 returns true. After 90 frames the death event
        // has fired exactly once and the turret is inactive.
        Assert.False(turret.Damage(4, "Hammer"));
        Assert.True(turret.Damage(5, "Hammer"));
        Game.Step(90);
        Assert.Equal(1, deaths);
        Assert.False(turret.active);
    }

    // The vent thing as its prefab holds it: a body with its hand (a rigidbody), arm segment, sprite and sounds.
    static DEN_VentThing VentThing(Vector3 position)
    {
        GameObject go = new GameObject("DEN_VentThing");
        go.SetActive(false);
        go.transform.position = position;
        go.AddComponent<ObjectTagger>();
        go.AddComponent<Animator>();
        DEN_VentThing vent = go.AddComponent<DEN_VentThing>();
        vent.objectType = "ventthing";
        vent.clipHandler = go.AddComponent<UT_AudioClipHandler>();
        // The hand group has two sets, fatigue and tension, and each gets its own AudioSource on
        // the body.
        UT_AudioClipHandler.AudioGroup hand = Sounds("hand", "fatigue", "tension");
        hand.audioSets.ForEach(a => a.aud = go.AddComponent<AudioSource>());
        vent.clipHandler.groups.Add(hand);
        vent.hand = Child("Hand", go.transform);
        // Gravity is off on the hand's rigidbody, so it does not fall between reaches.
        vent.hand.gameObject.AddComponent<Rigidbody>().useGravity = false;
        vent.handRenderer = Child("HandModel", vent.hand).gameObject;
        vent.handAnimator = vent.handRenderer.AddComponent<Animator>();
        vent.handSpriteRenderer = Child("HandSprite", go.transform).gameObject.AddComponent<SpriteRenderer>();
        vent.armAsset = new GameObject("Arm");
        vent.armAsset.AddComponent<MeshRenderer>().material = new Material(Shader.Find("Standard"));
        // The vent thing looks from its hand.
        vent.sight.eyeObject = vent.hand;
        vent.sight.sightMask = 1 << Player.gameObject.layer;
        go.SetActive(true);
        return vent;
    }

    /// <summary>
    /// Builds a path whose vectorPath is the given points, the smoothed route, and whose node list
    /// has one GraphNode per node position converted to Int3. The two lists may differ in length:
    /// four nodes smoothed to two points, for example.
    /// </summary>
    static Pathfinding.Path Route(Vector3[] nodes, params Vector3[] points)
    {
        var p = new Pathfinding.Path { vectorPath = new List<Vector3>(points) };
        foreach (Vector3 n in nodes)
        {
            p.path.Add(new Pathfinding.GraphNode { position = (Pathfinding.Int3)n });
        }
        return p;
    }

    [Fact]
    public void VentThing_SwitchingToAShorterSmoothedRoute_AtItsEnd_KeepsReaching()
    {
        World.Start();
        DEN_VentThing vent = VentThing(Player.transform.position + new Vector3(0, 0.5f, 5));
        // A sight mask of 0 sees nothing, so only the routes handed in steer the hand.
        vent.sight.sightMask = 0;
        vent.handSpeed = 5;
        // b is the body, m a bend 2 across and 2 toward the player, p the player, and q 3 beyond
        // the player on −z.
        Vector3 b = vent.transform.position, m = b + new Vector3(2, 0, -2), p = Player.transform.position, q = p + new Vector3(0, 0, -3);
        Game.Step(90);

        // Unseen, the hand follows the route the seeker hands over: body, bend, player.
        vent.OnTargetPathComplete(Route(new[] { b, m, p }, b, m, p));
        World.StepUntil(() => Vector3.Distance(vent.hand.position, p) < 0.3f);
        // A longer route sharing those three nodes, smoothed to two points, is switched to at its end
        // without indexing past it.
        var log = new System.IO.StringWriter();
        var stderr = System.Console.Error;
        System.Console.SetError(log);
        // Four nodes, b, m, p and q, smoothed to just two points, b and q. The route is switched
        // while the hand is already at the end of the old one.
        vent.OnTargetPathComplete(Route(new[] { b, m, p, q }, b, q));
        Game.Step(5);
        System.Console.SetError(stderr);
        Assert.DoesNotContain("Exception", log.ToString());
        // It then heads on to the new route's end.
        World.StepUntil(() => Vector3.Distance(vent.hand.position, q) < 0.5f, 120);
    }

    [Fact]
    public void VentThing_ReachesForThePlayer_GrabsAndDragsThemToItsBody()
    {
        World.Start();
        DEN_VentThing vent = VentThing(Player.transform.position + new Vector3(0, 0.5f, 5));
        float health = Player.health;
        // Struck before it holds anyone, it only retreats.
        vent.Damage(1, "Hammer");
        Assert.Equal(health, Player.health);
        // Steps at most 1200 frames and stops at the first change in health, which must be a loss
        // of exactly 1.
        for (int i = 0; i < 1200 && Player.health == health; i++)
        {
            Game.Step();
        }
        // Grabbed (1 damage), then dragged back to the body, where it kills.
        Assert.Equal(health - 1, Player.health);
        Vector3 grabbed = Player.transform.position;
        // Steps at most 600 frames and stops once the player dies.
        for (int i = 0; i < 600 && !Player.IsDead(); i++)
        {
            Game.Step();
        }
        // The player must end more than 1 closer to the body than where they were grabbed; grabbed
        // 5 away, they must end under 4.
        Assert.True(Vector3.Distance(vent.transform.position, Player.transform.position) < Vector3.Distance(vent.transform.position, grabbed) - 1);
        Assert.True(Player.IsDead());
    }

    [Fact]
    public void GooController_AndTrigger_DriveTheGooFromLevelEvents()
    {
        World.Start();
        // The goo starts 30 below the player.
        DEN_DeathFloor goo = Goo(30);
        // Two world shifts within a second hold the goo still until a second after the last.
        goo.OffsetEntity(1);
        Game.Step(30);
        goo.OffsetEntity(1);
        Game.Step(120);
        Assert.True(goo.IsActive());
        goo.SetActive(false);
        // The controller is placed at y 20 and the trigger at y −5, added after the goo is
        // switched off.
        UT_GooController controller = Place<UT_GooController>("GooController", new Vector3(0, 20, 0));
        UT_GooTrigger trigger = Place<UT_GooTrigger>("GooTrigger", new Vector3(0, -5, 0));
        int fired = 0;
        trigger.outputEvent.AddListener(() => fired++);
        Game.Step(5);
        // Nothing has passed the trigger yet, so it has not fired.
        Assert.Equal(0, fired);

        UnityEvent e = new UnityEvent();
        // Called through a UnityEvent as a level would. The controller is at 20 and the offset is
        // −20, so the goo goes to y 0 (checked to 2 decimals), past the trigger at −5, which fires
        // once.
        e.AddListener(() => controller.SetHeightRelativeToController(-20));
        e.Invoke();
        Game.Step(3);
        Assert.Equal(0f, goo.transform.position.y, 2);
        Assert.Equal(1, fired);

        controller.SetSpeed(4);
        // A speed of 4 adjusted by −10 would be −6; the expected speed is 0.
        controller.AdjustSpeed(-10);
        Assert.Equal(0f, goo.GetCurrentSpeed());
        // After DestroyMass the goo object is gone within 2 frames. SetHeight is then called with
        // no goo, and the test passes only if that call does not throw.
        controller.DestroyMass();
        Game.Step(2);
        Assert.True(goo == null);
        controller.SetHeight(3);
    }

    [Fact]
    public void GooSaveData_IsRestoredRelativeToThePlayerWhenASaveLoads()
    {
        World.Start();
        DEN_DeathFloor goo = Goo(12);
        // Speed 2.5 and inactive are the values captured. The gap is goo y minus player y, about
        // −12.
        goo.SetSpeed(2.5f);
        Game.Step(2);
        goo.SetActive(false);
        float gap = goo.transform.position.y - Player.transform.position.y;
        CL_SaveManager.SaveState save = CL_SaveManager.CreateOrUpdateSaveState("test", "", CL_SaveManager.SaveState.SaveType.standard);
        // Speed and active state are changed after the save, so loading must put them back.
        goo.SetSpeed(0.1f);
        goo.SetActive(true);

        // The player rises 4 after the save. A restored gap of −12 puts the goo at the player's
        // new height minus 12, not at its old y.
        Player.transform.position += Vector3.up * 4;

        // What LoadSave applies once the player stands again (its LoadDelay), after a trip to disk.
        DEN_DeathFloor.SaveData data = JsonUtility.FromJson<DEN_DeathFloor.SaveData>(JsonUtility.ToJson(save.gooData));
        goo.LoadDataFromSave(data);
        Assert.Equal(2.5f, goo.GetCurrentSpeed());
        Assert.False(goo.IsActive());
        Assert.Equal(gap, goo.transform.position.y - Player.transform.position.y, 2);
    }

    #endregion

    #region Buddy, spawning, door, nightmare, lamps, graphs

    // The buddy drone as its prefab holds it: a drone that won't charge, DEN_Buddy and its sounds
    // (the event lines on a source of their own); a level controller hands it a speaking event.
    static DEN_Drone Buddy(Vector3 position, out AudioSource voice)
    {
        DEN_Drone drone = Flyer<DEN_Drone>("buddy", position);
        drone.flyAudio = drone.GetComponent<AudioSource>();
        drone.targetTags = new[] { "Player" };
        // A buddy never charges.
        drone.willCharge = false;
        UT_AudioClipHandler.AudioGroup sounds = Sounds("buddy", "bark", "foundplayer", "relocateplayer", "lostplayer", "event");
        // Only the "event" set gets an AudioSource. It is returned through voice so the test can
        // watch which line plays.
        voice = sounds.audioSets.Find(a => a.name == "event").aud = drone.gameObject.AddComponent<AudioSource>();
        drone.GetComponent<UT_AudioClipHandler>().groups.Add(sounds);
        // DEN_Buddy is added to an already active drone, so its Awake runs here.
        drone.gameObject.AddComponent<DEN_Buddy>();
        return drone;
    }

    [Fact]
    public void BuddyDrone_SpeaksToThePlayerOnTheLevelsEvent_AndDyingClearsItsFlag()
    {
        World.Start();
        // The level's flag starts true; the buddy's death must clear it.
        CL_GameManager.SetGameFlag("buddy-i1", true);
        DEN_Drone drone = Buddy(Player.transform.position + new Vector3(0, 1, 6), out AudioSource voice);
        AudioClip line = AudioClip.Create("buddy-hello", 44100, 1, 44100, false);
        UT_BuddyController controller = Place<UT_BuddyController>("BuddyController", Vector3.zero);
        // The event id "speak" uses a module that speaks the single one-second line.
        controller.buddyEvent = new DEN_Buddy.BuddyEvent { id = "speak", module = new BuddyModule_SpeakToPlayer { speakClips = new List<AudioClip> { line } } };
        UnityEvent level = new UnityEvent();
        // The listeners run in the order added: first the buddy is set, then its event plays.
        level.AddListener(() => controller.SetBuddy(drone.transform));
        level.AddListener(controller.PlayBuddyEvent);
        Game.Step(2);

        // It comes to the player and, after 5 s, speaks its line.
        level.Invoke();
        // At 240 frames no line has played yet. By 360 frames the line is on the voice source and
        // playing.
        Game.Step(60 * 4);
        Assert.Null(voice.clip);
        Game.Step(60 * 2);
        Assert.Same(line, voice.clip);
        Assert.True(voice.isPlaying);

        // Killed while on its way to speak again: the event stops and the level's flag clears.
        Game.Step(60 * 2);
        voice.clip = null;
        level.Invoke();
        Game.Step(60);
        Assert.True(CL_GameManager.GetGameFlag("buddy-i1").state);
        drone.Damage(10, "Hammer");
        Game.Step(60 * 6);
        Assert.False(CL_GameManager.GetGameFlag("buddy-i1").state);
        Assert.Null(voice.clip);
    }

    // A level hands the buddy a hangout spot: only a buddy takes it; it is steered back from over 10
    // away and gives it up (searching again) from over 18.
    [Fact]
    public void BuddyDrone_HangoutSpot_PullsItBackFromAfar_AndIsDroppedWhenTooFar()
    {
        World.Start();
        DEN_Drone drone = Buddy(Player.transform.position + new Vector3(0, 1, 6), out _);
        DEN_Buddy buddy = drone.GetComponent<DEN_Buddy>();
        UT_BuddyController controller = Place<UT_BuddyController>("BuddyController", Vector3.zero);
        Transform spot = Child("Spot", controller.transform);
        // The spot is 12 from the drone, beyond the 10 from which it is steered back.
        spot.position = drone.transform.position + new Vector3(12, 0, 0);
        Game.Step(2);
        // The player has no DEN_Buddy, so handing the spot over while the player is the buddy must
        // not start a hangout.
        controller.SetBuddy(Player.transform);
        controller.SetBuddyHangoutSpot(spot);
        Assert.False(buddy.IsHanging());

        controller.SetBuddy(drone.transform);
        controller.SetBuddyHangoutSpot(spot);
        // Target search is turned off while it travels; dropping the spot must turn it back on.
        drone.lookForTarget = false;
        World.StepUntil(() => Vector3.Distance(drone.transform.position, spot.position) < 8);
        Assert.True(buddy.IsHanging());

        // 19 from the spot is past 18, so one frame drops the hangout.
        drone.transform.position = spot.position + new Vector3(0, 0, 19);
        Game.Step();
        Assert.False(buddy.IsHanging());
        Assert.True(drone.lookForTarget);
    }

    // An entity prefab in the asset database (the scene's manager lists those), spawned at a wall in view.
    [Fact]
    public void Spawnentity_PlacesADatabaseEntityOffTheWallInView_AndNamesWhatIsMissing()
    {
        World.Start();
        GameObject prefabs = new GameObject("Prefabs");
        prefabs.SetActive(false);
        // Kept through Game.Load so the crate prefab stays in the database for the loaded scene.
        Object.DontDestroyOnLoad(prefabs);
        GameObject crate = Child("DEN_Crate", prefabs.transform).gameObject;
        crate.AddComponent<BoxCollider>();
        crate.AddComponent<GameEntity>();
        // Adds the crate to the database loaded from Resources under "WK_AssetDatabase" before the
        // main scene loads.
        Resources.Load<WKAssetDatabase>("WK_AssetDatabase").entityPrefabs.Add(crate);
        Game.Load(Game.GameMain);
        Game.Step(180);
        Transform cam = Camera.main.transform;
        GameObject wall = new GameObject("Wall");
        // A 4 by 4 wall 0.2 thick, 4 ahead of the camera and facing it, so its front face is 3.9
        // away.
        wall.transform.position = cam.position + cam.forward * 4;
        wall.transform.rotation = cam.rotation;
        wall.AddComponent<BoxCollider>().size = new Vector3(4, 4, 0.2f);

        World.Type("cheats true");
        // The listing shows the prefab name in lower case, "den_crate".
        Assert.Contains("Game Entity : den_crate", World.Type("listentityprefabs"));
        Assert.Contains("No entity with the name 'DEN_Nothing' exists.", World.Type("spawnentity DEN_Nothing"));
        World.Type("spawnentity DEN_Crate");
        // Found by name prefix, since Instantiate adds "(Clone)" to the copy's name.
        GameEntity spawned = System.Array.Find(Object.FindObjectsOfType<GameEntity>(), e => e.name.StartsWith("DEN_Crate"));
        // Pushed off the wall's face (3.9 ahead) by half its bounds diagonal.
        Assert.Equal(3.9f - new Vector3(0.5f, 0.5f, 0.5f).magnitude, Vector3.Distance(cam.position, spawned.transform.position), 2);
    }

    // An engraved door ahead of the player, as its prefab holds it: the eye it pulls toward, its swinging door, sounds.
    [Fact]
    public void EngravedDoor_LookedAt_HurtsAndSpeaksItsHeader_AndKillsUpClose()
    {
        World.Start();
        GameObject go = new GameObject("DEN_EngravedDoor");
        go.SetActive(false);
        // The door stands 5 ahead of the camera along the player's facing.
        go.transform.position = Player.cam.transform.position + Player.transform.forward * 5;
        go.AddComponent<AudioSource>();
        DEN_EngravedDoor door = go.AddComponent<DEN_EngravedDoor>();
        // The eye and the swinging door are children at the door's origin.
        door.lookTarget = Child("Eye", go.transform);
        door.door = Child("Door", go.transform);
        door.doorSwingCurve = AnimationCurve.Linear(0, 0, 1, 1);
        door.vision.eyeObject = door.lookTarget;
        door.vision.sightDistance = 20;
        door.vision.sightMask = 1 << Player.gameObject.layer;
        door.proximityEffects.id = "door-near";
        door.lookEffects.id = "door-look";
        door.damage = 1;
        door.headerStrings = new List<string> { "COME CLOSER" };
        // The header string is shown in red as a tip; it must appear within 30 frames along with
        // damage and the whisper.
        door.headerFrequency = 5;
        door.speakSource = go.AddComponent<AudioSource>();
        door.speakClips = new List<AudioClip> { AudioClip.Create("whisper", 44100, 1, 44100, false) };
        go.SetActive(true);

        float health = Player.health;
        Game.Step(30);
        Assert.True(Player.health < health);
        Assert.Contains("[tip] <color=red>COME CLOSER</color>", World.Screen);
        Assert.True(door.speakSource.isPlaying);

        // Teleported to 0.5 in front of the door with facing unchanged. Within 2 frames the door
        // has swung, the player is dead, and the last hit source is "engraveddoor".
        Player.Teleport(go.transform.position - Player.transform.forward * 0.5f, Player.transform.rotation);
        Game.Step(2);
        Assert.NotEqual(Quaternion.identity, door.door.localRotation);
        Assert.True(Player.IsDead());
        Assert.Equal("engraveddoor", Player.GetLastHitSource());
    }

    // The ladder nightmare: gone outside the Ladder mode; in it, it hovers over the player at the
    // height the level's controller gives and, once allowed, hunts down a long fall.
    [Fact]
    public void LadderNightmare_OnlyInTheLadderMode_HoversAbove_AndHuntsALongFall()
    {
        World.Start();
        // Placed under the current game mode, it must be destroyed within 2 frames.
        DEN_LadderNightmare stray = Place<DEN_LadderNightmare>("DEN_LadderNightmare", Vector3.zero);
        Game.Step(2);
        Assert.True(stray == null);

        // Renames the current game mode to "Ladder" so the nightmare stays. Nothing here changes
        // the name back.
        CL_GameManager.GetCurrentGamemode().gamemodeName = "Ladder";
        // Seeding with 3 keeps the nightmare's random choices the same on every run.
        UnityEngine.Random.InitState(3);
        GameObject go = new GameObject("DEN_LadderNightmare");
        go.transform.position = Player.transform.position + Vector3.up * 15;
        go.AddComponent<UT_AudioClipHandler>().groups.Add(Sounds("nightmare", "attack", "hide", "breath"));
        DEN_LadderNightmare nightmare = go.AddComponent<DEN_LadderNightmare>();
        UT_LadderNightmare_Controller controller = Place<UT_LadderNightmare_Controller>("NightmareController", Vector3.zero);
        UnityEvent level = new UnityEvent();
        // The level gives a distance of 4 and turns breathing on. After 240 frames it must hover
        // between 3.9 and 5.1 above the player.
        level.AddListener(() => controller.SetNightmareDistance(4));
        level.AddListener(() => controller.SetNightmareBreathing(true));
        Game.Step(2);
        level.Invoke();
        Game.Step(240);
        Assert.InRange(nightmare.transform.position.y - Player.transform.position.y, 3.9f, 5.1f);

        controller.SetNightmareCanAttack(true);
        // A drop of 35: more than 25, too little to hurt on landing; it comes down after the player.
        Player.Teleport(Player.transform.position + Vector3.up * 35, Player.transform.rotation);
        for (int i = 0; i < 600 && !Player.IsDead(); i++)
        {
            Game.Step();
        }
        Assert.Equal("laddernightmare", Player.GetLastHitSource());
    }

    // The teeth in a chase, lit by an effector lamp: stunned once, then fear drives it off. Its
    // model's animator sends the leap event to DEN_Teeth_Animator.
    [Fact]
    public void Teeth_LitByALampInTheChase_IsStunned_ThenRetreats()
    {
        World.Start();
        DEN_Teeth teeth = Teeth(Player.transform.position + new Vector3(0, 0, 9));
        // The animator-event receiver is attached to Geo, where the model's Animator is, and
        // pointed at the teeth.
        teeth.geoRoot.gameObject.AddComponent<DEN_Teeth_Animator>().teeth = teeth;
        Game.Step(60 * 5);
        Assert.Equal("chase", State(teeth));
        // A SendMessage with no receiver makes Unity log "has no receiver"; the redirected
        // Console.Error must not contain it.
        var log = new System.IO.StringWriter();
        var stderr = System.Console.Error;
        System.Console.SetError(log);
        teeth.geoRoot.gameObject.SendMessage("LeapStart");
        System.Console.SetError(stderr);
        Assert.DoesNotContain("no receiver", log.ToString());

        GameObject go = new GameObject("Lamp");
        // Inactive while the lamp's effector flag and range of 30 are set; it sits at the player's
        // position.
        go.SetActive(false);
        go.transform.position = Player.transform.position;
        CL_Lamp lamp = go.AddComponent<CL_Lamp>();
        lamp.isEffector = true;
        lamp.range = 30;
        go.SetActive(true);
        Game.Step(70);
        // After 70 frames its position is recorded. It must stay exactly there for 30 frames while
        // still in chase, then be in retreat 240 frames later.
        Vector3 stunned = teeth.transform.position;
        Game.Step(30);
        Assert.Equal(stunned, teeth.transform.position);
        Assert.Equal("chase", State(teeth));
        Game.Step(60 * 4);
        Assert.Equal("retreat", State(teeth));
        Object.Destroy(go);
    }

    // A point graph built at runtime from a node parent's direct children, once the scene's A* exists.
    [Fact]
    public void NodeGraphCreator_BuildsAPointGraphOnceAstarExists_AndRemovesItOnDisable()
    {
        World.Start();
        GameObject go = new GameObject("AI_NodeGraphCreator");
        go.SetActive(false);
        AI_NodeGraphCreator creator = go.AddComponent<AI_NodeGraphCreator>();
        creator.parentNode = Child("Nodes", go.transform);
        // Three nodes at x 0, 4 and 8, height 1, directly under the parent.
        for (int i = 0; i < 3; i++)
        {
            Child("Node", creator.parentNode).position = new Vector3(i * 4, 1, 0);
        }
        // A grandchild under the first node; the expected count of 3 shows it is not taken as a
        // node.
        Child("NotANode", creator.parentNode.GetChild(0));
        go.SetActive(true);
        Game.Step(3);
        // With no AstarPath in the scene, no graph is built in 3 frames.
        Assert.Null(creator.pointGraph);

        AstarPath astar = new GameObject("AstarPath").AddComponent<AstarPath>();
        Game.Step(2);
        // Two frames after AstarPath appears, a three-node point graph is built and listed in its
        // graphs.
        Assert.Equal(3, creator.pointGraph.nodeCount);
        Assert.Contains(creator.pointGraph, astar.data.graphs);
        // Deactivating removes the graph from the list at once, with no frame stepped.
        go.SetActive(false);
        Assert.DoesNotContain(creator.pointGraph, astar.data.graphs);
        Object.Destroy(astar.gameObject);
    }

    #endregion
}
