/*
 * Exercises the running game through its player systems and checks the results. Every test calls
 * Start for a level with a wide floor, stubs named input actions to press or hold buttons,
 * advances frames with Game.Step, and then asserts on the player, its hands, the inventory and
 * world objects. The helpers build what a level or asset database would supply: boxes, tagged
 * handholds, item prefabs registered through CL_AssetManager, and buff containers. Input changes
 * are only read on later frames, so each Hold or Press is followed by stepping before an
 * assertion. Tests share static state such as ENT_Player.playerObject, Inventory.instance,
 * SettingsManager.settings and OS_Manager.mousePosition, so the last two are restored in finally
 * blocks.
 */
using System.IO;
using Host;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using Xunit.Abstractions;

/// <summary>The player: moving, dying, climbing, items, hand items, props, buffs and zones.</summary>
public class PlayerTests
{
    readonly ITestOutputHelper log;
    public PlayerTests(ITestOutputHelper log) { this.log = log; }

    /// <summary>
    /// An expression-bodied property, so each read returns the current static player rather than
    /// one captured earlier.
    /// </summary>
    static ENT_Player Player => ENT_Player.playerObject;

    /// <summary>
    /// Looks the action up by name on the player's input asset each time. Input System's FindAction
    /// returns null for a name it does not know.
    /// </summary>
    static InputAction Action(string name) => InputManager.GetPlayerInput().actions.FindAction(name);

    /// <summary>
    /// Sets the stubbed pressed state and leaves it set. Callers must step frames for it to be
    /// read, and must release it themselves.
    /// </summary>
    static void Hold(string name, bool pressed) => Action(name).StubSetPressed(pressed);

    /// <summary>
    /// Holds for the given frames, then releases and steps one more frame so the release is seen
    /// before the caller continues. For example, Press("Fire1", 3) spends four frames in all.
    /// </summary>
    static void Press(string name, int frames = 1)
    {
        Hold(name, true);
        Game.Step(frames);
        Hold(name, false);
        Game.Step();
    }

    // Types a console line; the host closes the console after it, as a player does (player input is locked while it is open).
    static string Type(string line, int frames = 1) => World.Type(line, frames + 1);

    // Starts Game-Main with a wider floor than the level's own.
    static ENT_Player Start()
    {
        World.Start();
        // The collider's centre is at y = -0.5 and it is 1 high, so its top face is at y = 0. At
        // 400 by 400 it still lies under the x positions up to 70 that later tests teleport to.
        GameObject ground = new GameObject("Ground");
        ground.transform.position = new Vector3(0, -0.5f, 0);
        ground.AddComponent<BoxCollider>().size = new Vector3(400, 1, 400);
        // Five frames let the player settle onto the new floor before any test reads its position.
        Game.Step(5);
        return Player;
    }

    /// <summary>
    /// Builds a bare box collider with no rigidbody. Trigger boxes serve as zones the player walks
    /// into, and solid ones as walls, holds, props and buttons.
    /// </summary>
    static GameObject Box(string name, Vector3 pos, Vector3 size, bool trigger = false)
    {
        GameObject go = new GameObject(name);
        go.transform.position = pos;
        BoxCollider c = go.AddComponent<BoxCollider>();
        c.size = size;
        c.isTrigger = trigger;
        return go;
    }

    [Fact]
    public void Moves_Jumps_Crouches_Sprints_AndALongDropHurts()
    {
        ENT_Player p = Start();
        Vector3 start = p.transform.position;

        // The Move value's y component is forward input; the test measures the progress along z.
        Action("Move").StubSetValue(new Vector2(0, 1));
        Game.Step(30);
        float walked = p.transform.position.z - start.z;
        Assert.True(walked > 1f, "walked " + walked);
        Hold("Sprint", true);
        float from = p.transform.position.z;
        Game.Step(30);
        float sprinted = p.transform.position.z - from;
        Hold("Sprint", false);
        Action("Move").StubSetValue(Vector2.zero);
        // Over the same 30 frames, sprinting must cover more than 1.2 times the walked distance.
        // For example, a walk of 3 units needs a sprint of more than 3.6.
        Assert.True(sprinted > walked * 1.2f, "sprinted " + sprinted + " walked " + walked);
        // 120 idle frames let the player stop before the jump, so the height check is not affected
        // by leftover motion.
        Game.Step(120);

        float ground = p.transform.position.y;
        Hold("Jump", true);
        Game.Step(15);
        Hold("Jump", false);
        Assert.True(p.transform.position.y > ground + 0.5f, "jumped to " + p.transform.position.y);
        Game.Step(120);
        // Assert.Equal with precision 1 rounds both heights to one decimal place, so the player
        // must land back at about its starting height.
        Assert.Equal(ground, p.transform.position.y, 1);

        // The standing height is taken from the controller before crouching, and after release it
        // is compared with standingHeight to two decimals.
        float height = p.cCon.height;
        Hold("Crouch", true);
        Game.Step(30);
        Assert.True(p.cCon.height < height, "crouched height " + p.cCon.height);
        Hold("Crouch", false);
        Game.Step(30);
        Assert.Equal(p.standingHeight, p.cCon.height, 2);

        Assert.Equal(p.maxHealth, p.health);
        // Drops the player from y = 100 onto the floor at y = 0. The loop steps at most 600 frames
        // until the controller reports grounded, then five more frames for the landing to take
        // effect.
        p.Teleport(new Vector3(0, 100, 0), Quaternion.identity);
        for (int i = 0; i < 600 && !p.cCon.isGrounded; i++)
        {
            Game.Step();
        }
        Game.Step(5);
        // The landing must cost more than one point of health but must not kill.
        Assert.True(p.health < p.maxHealth - 1, "health after the drop " + p.health);
        Assert.False(p.dead);
    }

    [Fact]
    public void HealthReachingZero_EndsTheRunWithTheScoreScreen_AndSavesIt()
    {
        ENT_Player p = Start();

        // maxHealth + 1 exceeds any health the player can have at this point. The 600 frames give
        // the death sequence time to show the score screen and write save.json.
        p.Damage(p.maxHealth + 1, "falling");
        Game.Step(600);

        Assert.True(p.dead);
        Assert.Contains(World.Screen, l => l.StartsWith("[score] "));
        Assert.Contains("deaths", File.ReadAllText(World.DataFile("save.json")));
    }

    [Fact]
    public void ConsoleCommands_Noclip_Godmode_InfiniteStamina_AddForce_HandsMobile()
    {
        ENT_Player p = Start();
        // Cheats are switched on before any other command in this test is typed.
        Type("cheats true");

        // Type returns the console output, so each command is checked by its confirmation text as
        // well as by the player field it sets.
        Assert.Contains("Noclip set to True", Type("noclip"));
        Assert.True(p.noclip);
        float y = p.transform.position.y;
        // In noclip, holding Jump for 30 frames must lift the player more than 1 unit.
        Hold("Jump", true);
        Game.Step(30);
        Hold("Jump", false);
        Assert.True(p.transform.position.y > y + 1f, "flew to " + p.transform.position.y);
        Type("noclip false");
        Assert.False(p.noclip);

        Assert.Contains("Godmode set to True", Type("godmode"));
        // With godmode on, Damage returns false and health stays at its maximum.
        Assert.False(p.Damage(100, "falling"));
        Assert.Equal(p.maxHealth, p.health);
        Type("godmode false");

        Assert.Contains("Infinite Stamina set to True", Type("infinitestamina true"));
        // A value that is not a boolean produces the parse message instead of a confirmation.
        Assert.Contains("Unable to parse", Type("infinitestamina maybe"));

        // 200 frames let earlier movement die down, so the z gain afterwards comes from the added
        // force of 5 along z.
        Game.Step(200);
        Vector3 before = p.transform.position;
        Type("addforcetoplayer 0 0 5");
        Assert.True(p.transform.position.z > before.z + 0.3f, "pushed to " + p.transform.position);

        Vector3 inv = Inventory.instance.itemHands[0].handInventoryRoot.localPosition;
        Type("hands-mobile");
        // hands-mobile moves the first hand's inventory root 0.12 along x, compared to three
        // decimals.
        Assert.Equal(inv.x + 0.12f, Inventory.instance.itemHands[0].handInventoryRoot.localPosition.x, 3);
    }

    // A handhold as a level places it: a collider tagged Handhold with the hold class.
    static T Hold<T>(Vector3 pos) where T : CL_Handhold
    {
        // Builds a 0.3 solid box named after the hold type.
        GameObject go = Box(typeof(T).Name, pos, Vector3.one * 0.3f);
        go.AddComponent<ObjectTagger>().tags.Add("Handhold");
        return go.AddComponent<T>();
    }

    // Places a hold straight ahead of the camera, in reach.
    static T HoldAhead<T>(ENT_Player p) where T : CL_Handhold
    {
        // The hold is placed 0.45 up and 1.2 along z. Callers teleport the player with
        // Quaternion.identity first, so that direction is ahead.
        return Hold<T>(p.transform.position + new Vector3(0, 0.45f, 1.2f));
    }

    [Fact]
    public void GrabsAHandhold_Hangs_GripDrains_AndLetsGo()
    {
        ENT_Player p = Start();
        // Starting at y = 5 means that a player still above 2 after 60 frames must be held up by
        // the hold.
        p.Teleport(new Vector3(5, 5, 0), Quaternion.identity);
        CL_Handhold hold = HoldAhead<CL_Handhold>(p);
        Hold("Fire1", true);
        Game.Step(10);
        Game.Step(10);
        Assert.Equal(ENT_Player.InteractType.hanging, p.hands[0].interactState);
        Assert.Same(hold, p.hands[0].currentInteract);
        float grip = p.hands[0].gripStrength;
        Game.Step(60);
        // Hanging for 60 frames must drain grip strength by more than 0.5.
        Assert.True(p.hands[0].gripStrength < grip - 0.5f, "grip " + grip + " -> " + p.hands[0].gripStrength);
        Assert.True(p.transform.position.y > 2f, "hangs at " + p.transform.position.y);

        Hold("Fire1", false);
        Game.Step(2);
        Assert.Equal(ENT_Player.InteractType.none, p.hands[0].interactState);
        // After release, the hold no longer reports itself in use.
        Assert.False(hold.GetInUse());
        Game.Step(60);
        // With nothing holding it up, the player falls from about 5 to below 1 within 60 frames.
        Assert.True(p.transform.position.y < 1f, "fell to " + p.transform.position.y);

        // An inactive hold is not grabbed.
        hold.active = false;
        // The teleport puts the player back in reach of the same hold, so only the inactive flag
        // keeps it from being grabbed.
        p.Teleport(new Vector3(5, 5, 0), Quaternion.identity);
        Hold("Fire1", true);
        Game.Step(5);
        Hold("Fire1", false);
        Assert.Equal(ENT_Player.InteractType.none, p.hands[0].interactState);
    }

    // Stands at x, holding Fire1 at a hold placed ahead, and returns it once grabbed.
    static T GrabAhead<T>(ENT_Player p, float x, System.Action<T> setup = null) where T : CL_Handhold
    {
        // Lets go of any earlier hold and waits 30 frames, so the player has dropped and landed
        // before it is moved.
        Hold("Fire1", false);
        Game.Step(30);
        // At y = 0.75 the player stands on the floor. Callers use x values 10 units apart, so
        // holds from earlier steps are out of reach.
        p.Teleport(new Vector3(x, 0.75f, 0), Quaternion.identity);
        Game.Step(2);
        T hold = HoldAhead<T>(p);
        // The setup runs before Fire1 is held, so listeners and damage values are in place on the
        // first frame of the grab.
        setup?.Invoke(hold);
        Hold("Fire1", true);
        Game.Step(3);
        // Fails here if the hold was not grabbed within three frames.
        Assert.Same(hold, p.hands[0].currentInteract);
        return hold;
    }

    [Fact]
    public void SpecialHolds_Break_Slip_Hurt_AndARopeSwings()
    {
        ENT_Player p = Start();

        int slips = 0;
        CL_Handhold_Breakable breakable = GrabAhead<CL_Handhold_Breakable>(p, 10, h => h.slipEvent.AddListener(() => slips++));
        Game.Step(120);
        // The breakable hold must not slip in the first 120 frames but must slip exactly once by
        // frame 200. It then deactivates its object and leaves the hand no longer hanging.
        Assert.Equal(0, slips);
        Game.Step(80);
        Assert.Equal(1, slips);
        Assert.False(breakable.gameObject.activeSelf);
        Assert.NotEqual(ENT_Player.InteractType.hanging, p.hands[0].interactState);

        slips = 0;
        // The icy hold must slip at least once in 200 frames, yet unlike the breakable one its
        // object stays active.
        CL_Handhold_Icy icy = GrabAhead<CL_Handhold_Icy>(p, 20, h => h.slipEvent.AddListener(() => slips++));
        Game.Step(200);
        Assert.True(slips >= 1);
        Assert.True(icy.gameObject.activeSelf);

        float health = p.health;
        // With damage set to 2, hanging on it for 90 frames must take more than 1.5 health.
        CL_Handhold_Damage sharp = GrabAhead<CL_Handhold_Damage>(p, 30, h => h.damage = 2);
        Game.Step(90);
        Assert.True(p.health < health - 1.5f, "health " + health + " -> " + p.health);

        // A rope: anchor, a swinging end and segments that are holds.
        Hold("Fire1", false);
        Game.Step(30);
        // The player moves 10 units on from the damage hold before the rope is built.
        p.Teleport(new Vector3(40, 0.75f, 0), Quaternion.identity);
        Game.Step(2);
        GameObject ropeGo = new GameObject("ENV_Rope");
        // The rope is assembled while inactive, so meshRoot, the segments and target are all set
        // before its components start when it is activated.
        ropeGo.SetActive(false);
        ropeGo.transform.position = p.transform.position + new Vector3(0, 3, 1.2f);
        ENV_Rope rope = ropeGo.AddComponent<ENV_Rope>();
        rope.meshRoot = new GameObject("Segments");
        rope.meshRoot.transform.SetParent(ropeGo.transform, false);
        for (int i = 0; i < 4; i++)
        {
            // Adds four segment boxes, each tagged Handhold with a rope hold. They are reparented
            // under meshRoot while keeping their world position.
            GameObject seg = Box("Segment" + i, ropeGo.transform.position, new Vector3(0.2f, 0.2f, 1f));
            seg.transform.SetParent(rope.meshRoot.transform, true);
            seg.AddComponent<ObjectTagger>().tags.Add("Handhold");
            seg.AddComponent<CL_Handhold_Rope>();
        }
        rope.target = new GameObject("RopeEnd").transform;
        // The free end starts 2.5 below the anchor, on a rigidbody with gravity off.
        rope.target.position = ropeGo.transform.position + Vector3.down * 2.5f;
        rope.target.gameObject.AddComponent<Rigidbody>().useGravity = false;
        ropeGo.SetActive(true);
        Game.Step(120);
        // After 120 frames, the third node must hang more than 1 below the anchor.
        Assert.True(rope.nodes[2].position.y < ropeGo.transform.position.y - 1f, "the rope hangs");
        Hold("Fire1", true);
        Game.Step(10);
        Assert.Equal(ENT_Player.InteractType.hanging, p.hands[0].interactState);
        Assert.IsType<CL_Handhold_Rope>(p.hands[0].currentInteract);
        // The first segment must be on the Interactable layer once the rope is set up.
        Assert.Equal(LayerMask.NameToLayer("Interactable"), rope.meshRoot.transform.GetChild(0).gameObject.layer);
        Vector3 end = rope.GetVelocity();
        // While hanging, Sprint with sideways input (x = 1) for 10 frames must change the rope's
        // velocity by more than 0.5 from the value recorded just before.
        Hold("Sprint", true);
        Action("Move").StubSetValue(new Vector2(1, 0));
        Game.Step(10);
        Action("Move").StubSetValue(Vector2.zero);
        Hold("Sprint", false);
        Assert.True((rope.GetVelocity() - end).magnitude > 0.5f, "swing " + rope.GetVelocity());
        Hold("Fire1", false);
        Game.Step(2);
    }

    // An item as the built game has it: a prefab registered in an asset database, with its hand model.
    static Item_Object ItemPrefab<THand>(string name, System.Action<THand> setup = null, params string[] data) where THand : HandItem
    {
        // The one-argument form uses a plain Item_Object and passes no object setup.
        return ItemPrefab<THand, Item_Object>(name, setup, null, data);
    }

    static TObj ItemPrefab<THand, TObj>(string name, System.Action<THand> setup, System.Action<TObj> objSetup, params string[] data) where THand : HandItem where TObj : Item_Object
    {
        GameObject root = new GameObject("TestPrefabs");
        // The inactive root keeps the hand model and world object from starting up, as stored
        // assets are.
        root.SetActive(false);
        GameObject hand = new GameObject(name + "_Hand");
        hand.transform.SetParent(root.transform);
        hand.AddComponent<ViewSway>();
        // The Animator is created and assigned to anim before the caller's setup runs, so setup
        // can rely on it.
        hand.AddComponent<THand>().anim = hand.AddComponent<Animator>();
        setup?.Invoke(hand.GetComponent<THand>());
        GameObject go = Box(name, Vector3.zero, Vector3.one * 0.3f);
        go.transform.SetParent(root.transform);
        // The world object gets the Item and Prop tags, a rigidbody and a CL_Prop, as the items in
        // these tests are given.
        go.AddComponent<ObjectTagger>().tags.AddRange(new[] { "Item", "Prop" });
        go.AddComponent<Rigidbody>();
        go.AddComponent<CL_Prop>();
        TObj obj = go.AddComponent<TObj>();
        // itemName and prefabName both get the given name. The data strings are appended as
        // "key:value" entries, such as "ammo:1" or "charge:5", which later tests read back.
        obj.itemData.itemName = obj.itemData.prefabName = name;
        obj.itemData.data.AddRange(data);
        objSetup?.Invoke(obj);
        obj.itemData.handItemAsset = hand.GetComponent<THand>();
        // Each prefab is registered in its own database with the id "test-" + name, so a test that
        // builds several items adds several databases.
        WKAssetDatabase db = ScriptableObject.CreateInstance<WKAssetDatabase>();
        db.id = "test-" + name;
        db.itemPrefabs.Add(go);
        CL_AssetManager.AddNewDatabase(db.id, db);
        return obj;
    }

    // Places the item ahead of the player and picks it up with the hand's fire button.
    static Item PickUp(ENT_Player p, Item_Object prefab, int hand = 0)
    {
        // Spawned 1 ahead at hand height with gravity off, so it stays where it was placed until
        // the fire press.
        Item_Object obj = Object.Instantiate(prefab, p.transform.position + new Vector3(0, 0.45f, 1f), Quaternion.identity);
        obj.GetComponent<Rigidbody>().useGravity = false;
        Game.Step(2);
        // Hand 0 uses Fire1 and hand 1 uses Fire2.
        Press("Fire" + (hand + 1));
        // Returns the hand's current item, which is null if the pickup failed; callers assert on
        // it.
        return Inventory.instance.itemHands[hand].currentItem;
    }

    [Fact]
    public void Items_PickUp_Bag_Swap_Drop_Throw_AndEncumbrance()
    {
        ENT_Player p = Start();
        Inventory inv = Inventory.instance;
        Item_Object prefab = ItemPrefab<HandItem>("Item_Test");

        Item item = PickUp(p, prefab);
        Assert.NotNull(item);
        Assert.Equal("Item_Test", item.itemName);
        Assert.Equal(ENT_Player.InteractType.item, p.hands[0].interactState);
        Assert.NotNull(item.GetHandItem());

        // Hand-Swap moves the item from the first hand to the second.
        Press("Hand-Swap");
        Assert.Null(inv.itemHands[0].currentItem);
        Assert.Same(item, inv.itemHands[1].currentItem);

        // Into the bag: with the bag open, fire on the holding hand.
        Hold("Inventory", true);
        Game.Step(2);
        Press("Fire2");
        Hold("Inventory", false);
        Game.Step(2);
        Assert.Contains(item, inv.bagItems);
        Assert.Null(inv.itemHands[1].currentItem);
        Assert.Equal(ENT_Player.InteractType.none, p.hands[1].interactState);
        // One item in the bag gives an encumbrance of exactly 1.
        Assert.Equal(1f, inv.GetEncumberance());

        // Thrown with the throw key: back in the world, out of the hand.
        Item second = PickUp(p, prefab);
        Assert.NotNull(second);
        // "q" is the name of the throw action.
        Press("q");
        Assert.Null(inv.itemHands[0].currentItem);
        Assert.True(second.GetDropObject().gameObject.activeSelf);
        // A thrown item's world object is active again and its inventory reference is cleared.
        Assert.Null(second.inventory);
    }

    static BuffContainer Buff(string id, string buff, float amount, float loseRate)
    {
        // Builds one container with one buff at maxAmount. The tests use a loseRate of 100 for a
        // container that runs out within ten frames, and 0 or 0.01 for ones that last the test.
        return new BuffContainer { id = id, loseRate = loseRate, buffs = new System.Collections.Generic.List<BuffContainer.Buff> { new BuffContainer.Buff { id = buff, maxAmount = amount } } };
    }

    [Fact]
    public void Buffs_CountEveryContainer_AndAnExpiredOneLeavesTheRestCounting()
    {
        ENT_Player p = Start();
        p.curBuffs.AddBuff(Buff("short", "addJump", 1, 100));
        p.curBuffs.AddBuff(Buff("long", "addSpeed", 2, 0.01f));
        Game.Step();
        // After one frame, the long container's addSpeed of 2 must read more than 1.9.
        Assert.True(p.curBuffs.GetBuff("addSpeed") > 1.9f);

        // The frame the short container runs out, the one after it still counts.
        for (int i = 0; i < 10 && p.curBuffs.GetBuffContainer("short") != null; i++)
        {
            // The loop steps at most ten frames, until the short container is gone.
            Game.Step();
        }
        // Fails if the short container is still there after those ten frames.
        Assert.Null(p.curBuffs.GetBuffContainer("short"));
        Assert.True(p.curBuffs.GetBuff("addSpeed") > 1.9f, "addSpeed " + p.curBuffs.GetBuff("addSpeed"));

        // A poison tick deals its poisonDamage.
        BuffContainer venom = Buff("venom", "poisoned", 1, 0.01f);
        // The same container also carries poisonDamage of 0.25. One frame after it is added,
        // health must drop by between 0.2 and 0.3.
        venom.buffs.Add(new BuffContainer.Buff { id = "poisonDamage", maxAmount = 0.25f });
        float health = p.health;
        p.curBuffs.AddBuff(venom);
        Game.Step();
        Assert.InRange(health - p.health, 0.2f, 0.3f);
    }

    // A prefab: an object under an inactive root, as assets are.
    static GameObject Prefab(GameObject go)
    {
        // Makes a new inactive root on each call, so each prefab object gets its own parent.
        GameObject root = new GameObject("TestPrefabs");
        root.SetActive(false);
        go.transform.SetParent(root.transform);
        return go;
    }

    static T Held<T>(Item item) where T : HandItem
    {
        // 30 frames let the picked-up item's hand model come into use. IsType then returns it
        // already cast.
        Game.Step(30);
        return Assert.IsType<T>(item.GetHandItem());
    }

    [Fact]
    public void Piton_IsPlacedOnTheWallAhead_AndTheHammerSecuresIt()
    {
        ENT_Player p = Start();
        // The player's interact mask is reused as the piton's hit mask, and later as the
        // projectile's hit mask.
        LayerMask world = p.interactMask;
        // The wall is 0.2 deep and centred 2.2 ahead, so its near face is 2.1 ahead of the player.
        Box("Wall", p.transform.position + new Vector3(0, 0, 2.2f), new Vector3(4, 4, 0.2f));
        GameObject pitonObject = Prefab(Box("Piton", Vector3.zero, Vector3.one * 0.2f));
        pitonObject.AddComponent<ObjectTagger>().tags.AddRange(new[] { "Handhold", "Hammerable" });
        CL_Handhold pitonHold = pitonObject.AddComponent<CL_Handhold>();
        // The piton's world object starts unsecured with no secure amount, and it can be hammered.
        pitonHold.secure = false;
        pitonHold.secureAmount = 0;
        pitonHold.canHammer = true;

        HandItem_Piton placer = Held<HandItem_Piton>(PickUp(p, ItemPrefab<HandItem_Piton>("Item_Piton", h => { h.pitonWorldObject = pitonObject; h.hitMask = world; })));
        Press("Fire1");
        // Fire1 starts the use, and PitonHit is called directly to place the piton on the wall.
        placer.PitonHit();
        Game.Step(2);
        Assert.True(placer.used);
        // A used piton item reports that it cannot be dropped.
        Assert.False(placer.CanDrop());
        // The placed copy is found by name among all handholds. Its position is then checked at
        // 1.8 ahead, to one decimal.
        CL_Handhold placed = System.Array.Find(Object.FindObjectsOfType<CL_Handhold>(), h => h.name.StartsWith("Piton"));
        Assert.NotNull(placed);
        Assert.Equal(p.transform.position.z + 1.8f, placed.transform.position.z, 1);
        Assert.False(placed.secure);

        // The hammer comes from the game's own asset database, into the second hand.
        HandItem_Hammer hammer = Held<HandItem_Hammer>(PickUp(p, CL_AssetManager.GetAssetGameObject("Item_Hammer").GetComponent<Item_Object>(), 1));
        for (int i = 0; i < 3; i++)
        {
            // Not secure before each of the three strikes, and secure only after the third.
            Assert.False(placed.secure, "secure after " + i + " strikes");
            Press("Fire2");
            Assert.True(hammer.used);
            // After each Fire2 press, Hit and Ready are called directly and two frames are
            // stepped.
            hammer.Hit();
            hammer.Ready();
            Game.Step(2);
        }
        Assert.True(placed.secure);
        // Each strike drives the piton further along z than where it was placed.
        Assert.True(placed.transform.position.z > p.transform.position.z + 1.8f, "hammered in to " + placed.transform.position.z);

        // A stuck prop with no hit sounds comes loose: struck as an entity through its breaking
        // velocity, as a damageable through its stuck health.
        foreach (string tag in new[] { "Entity", "Damageable" })
        {
            // The crate is 1.4 ahead and 2 tall, so it stands in front of the hammer.
            GameObject crate = Box("Crate", p.transform.position + new Vector3(0, 0, 1.4f), new Vector3(0.4f, 2, 0.4f));
            crate.AddComponent<ObjectTagger>().tags.AddRange(new[] { tag, "Prop" });
            crate.AddComponent<Rigidbody>().useGravity = false;
            CL_Prop prop = crate.AddComponent<CL_Prop>();
            prop.stuck = true;
            // Both variants have stuckHealth 1. The Entity crate has a low stuckStrength of 0.5;
            // the Damageable one has a high 100, so its release comes through stuckHealth.
            prop.stuckHealth = 1;
            prop.stuckStrength = tag == "Entity" ? 0.5f : 100;
            Game.Step(2);
            Press("Fire2");
            hammer.Hit();
            hammer.Ready();
            Game.Step(2);
            Assert.False(prop.stuck, tag);
            // Destroyed at once, so the second crate at the same spot is the only one struck.
            Object.DestroyImmediate(crate);
        }
    }

    [Fact]
    public void Food_AddsGrip_AndBuffsOnlyWhenSet_ABuffItemApplies_OnActivate()
    {
        ENT_Player p = Start();
        Item_Object wrapper = ItemPrefab<HandItem>("Item_Wrapper");
        // After eating, the item becomes the wrapper item. Eating adds 3 grip and carries the
        // snack buff.
        Item food = PickUp(p, ItemPrefab<HandItem_Food>("Item_Food", h => { h.usedObject = wrapper; h.gripAmountAdded = 3; h.buff = Buff("snack", "addSpeed", 1, 0.01f); }));
        HandItem_Food eater = Held<HandItem_Food>(food);
        Press("Fire1");
        // Once Fire1 starts eating, the food cannot be dropped.
        Assert.False(eater.CanDrop());
        p.hands[0].SetGripStrength(1);
        eater.Eat();
        eater.FinishEating();
        // Grip is set to 1 and eating adds 3, so it must read 4 to two decimals.
        Assert.Equal(4f, p.hands[0].gripStrength, 2);
        Assert.True(food.used);
        Assert.Equal("Item_Wrapper", food.prefabName);
        // Without useBuff the snack buff is not applied, though grip is.
        Assert.Null(p.curBuffs.GetBuffContainer("snack"));
        Assert.True(eater.CanDrop());
        eater.useBuff = true;
        // With useBuff set, Eat alone now applies the snack buff.
        eater.Eat();
        Assert.NotNull(p.curBuffs.GetBuffContainer("snack"));

        // The tonic goes into the second hand.
        HandItem_Buff tonic = Held<HandItem_Buff>(PickUp(p, ItemPrefab<HandItem_Buff>("Item_Tonic", h => h.buff = Buff("tonic", "addJump", 1, 0.01f)), 1));
        Press("Fire2");
        Assert.True(tonic.used);
        Assert.False(tonic.CanDrop());
        // Pressing Fire2 marks the tonic used, but its buff is only applied once Activate runs.
        Assert.Null(p.curBuffs.GetBuffContainer("tonic"));
        tonic.Activate();
        Game.Step();
        Assert.True(p.curBuffs.GetBuff("addJump") > 0.9f, "addJump " + p.curBuffs.GetBuff("addJump"));
    }

    /// <summary>
    /// Parses the part after the colon in the first data entry with the invariant culture, so
    /// "charge:5" gives 5. It relies on charge being the first entry.
    /// </summary>
    static float Charge(Item item) => float.Parse(item.data[0].Split(':')[1], System.Globalization.CultureInfo.InvariantCulture);

    [Fact]
    public void Flashlight_DrainsWhileCarried_APumpRecharges_AndTheLampFollowsTheHand()
    {
        ENT_Player p = Start();
        // The flashlight starts with charge 5, a maximum of 20 and a rate of 5. Its light position
        // is the hand model's own transform.
        Item_Object_Flashlight prefab = ItemPrefab<HandItem_Flashlight, Item_Object_Flashlight>("Item_Flashlight",
            h => h.lightPosition = h.transform,
            o =>
            {
                // The world object gets a Model child and a Lamp child with a CL_Lamp, which is
                // stored as lamp.
                new GameObject("Model").transform.SetParent(o.transform, false);
                GameObject lamp = new GameObject("Lamp");
                lamp.transform.SetParent(o.transform, false);
                o.lamp = lamp.AddComponent<CL_Lamp>();
            }, "charge:5", "maxcharge:20", "chargerate:5");
        Item item = PickUp(p, prefab);
        // Lying in the world, it took its own id as every item does.
        Assert.False(string.IsNullOrEmpty(item.itemGUID));
        HandItem_Flashlight light = Held<HandItem_Flashlight>(item);
        Game.Step(60);
        // From a charge of 5, 60 carried frames after equipping must leave between 3.2 and 4.6.
        Assert.InRange(Charge(item), 3.2f, 4.6f);
        Item_Object_Flashlight world = (Item_Object_Flashlight)item.GetDropObject();
        // While the item is held, its world lamp sits at the hand's light position, within 0.01.
        Assert.True(Vector3.Distance(light.lightPosition.position, world.lamp.transform.position) < 0.01f);

        Press("Fire1");
        light.Finish();
        // After Press and Finish, charge reads 10 to one decimal.
        Assert.Equal(10f, Charge(item), 1);
        Game.Step(60);
        // A further 60 carried frames bring it down to between 8.5 and 9.5.
        Assert.InRange(Charge(item), 8.5f, 9.5f);
    }

    [Fact]
    public void Note_ShowsItsText_AndIsHeldUpWhileTheButtonIsDown()
    {
        ENT_Player p = Start();
        HandItem_Note note = Held<HandItem_Note>(PickUp(p, ItemPrefab<HandItem_Note>("Item_Note", h =>
        {
            // Builds the hand root, a SpriteRenderer for the paper and a TextMeshPro text under
            // it.
            h.handRoot = new GameObject("NoteRoot").transform;
            h.handRoot.SetParent(h.transform, false);
            h.noteObject = new GameObject("Paper").AddComponent<SpriteRenderer>();
            h.noteObject.transform.SetParent(h.handRoot, false);
            h.text = h.noteObject.gameObject.AddComponent<TMPro.TextMeshPro>();
        }, "text: Keep climbing")));
        // The data value is " Keep climbing" with a leading space, and the note shows it without
        // the space.
        Assert.Equal("Keep climbing", note.text.text);
        Vector3 rest = note.handRoot.localPosition;

        Hold("Fire1", true);
        Game.Step(90);
        Assert.Same(note, HandItem_Note.currentActiveNote);
        Transform cam = p.cam.transform;
        // While held up, the note's root sits 0.95 in front of the camera, within 0.1.
        Assert.True(Vector3.Distance(note.handRoot.position, cam.position + cam.forward * 0.95f) < 0.1f, "held at " + note.handRoot.position);
        Hold("Fire1", false);
        Game.Step(120);
        Assert.Null(HandItem_Note.currentActiveNote);
        // After release, the root returns to within 0.05 of its resting local position.
        Assert.True(Vector3.Distance(note.handRoot.localPosition, rest) < 0.05f);
    }

    [Fact]
    public void BlinkEye_SqueezedAndReleased_TeleportsAhead_AndSpendsAUse()
    {
        ENT_Player p = Start();
        HandItem_BlinkEye eye = Held<HandItem_BlinkEye>(PickUp(p, ItemPrefab<HandItem_BlinkEye>("Item_Eye", h =>
        {
            // Fills the hand item's audio, effect, lamp, sprite and audio source fields. The
            // sprite gets a Standard shader material.
            h.gameObject.AddComponent<UT_AudioClipHandler>();
            h.blinkMask = LayerMask.GetMask("Default");
            h.blinkTargetEffect = new GameObject("Target").AddComponent<ParticleSystem>();
            // blinkHoldEffect and crushEffect share one ParticleSystem.
            h.blinkHoldEffect = h.crushEffect = h.gameObject.AddComponent<ParticleSystem>();
            h.blinkTargetLamp = h.gameObject.AddComponent<CL_Lamp>();
            h.eyeSprite = h.gameObject.AddComponent<SpriteRenderer>();
            h.eyeSprite.material = new Material(Shader.Find("Standard"));
            h.squeezeAudioSource = h.gameObject.AddComponent<AudioSource>();
        }, "uses:2")));
        Vector3 from = p.transform.position;

        // A 30-frame squeeze followed by release must move the player more than 8 along z.
        Hold("Fire1", true);
        Game.Step(30);
        Hold("Fire1", false);
        Game.Step(2);
        Assert.True(p.transform.position.z > from.z + 8f, "blinked to " + p.transform.position);
        // The blink spends one of the two uses, leaving "1".
        Assert.Equal("1", eye.item.GetFirstDataStringByType("uses"));
        eye.Crush();
        Assert.True(eye.crushEffect.isPlaying);

        // A tap shorter than 0.2 s (after the quick window) does not blink.
        Game.Step(60);
        from = p.transform.position;
        Press("Fire1");
        // A one-frame press leaves z unchanged to one decimal, and the use count stays at 1.
        Assert.Equal(from.z, p.transform.position.z, 1);
        Assert.Equal("1", eye.item.GetFirstDataStringByType("uses"));
    }

    [Fact]
    public void Launcher_ShootsAProjectileThatHitsAButton_SpendsAmmo_AndReloadsFromAnAmmoItem()
    {
        ENT_Player p = Start();
        LayerMask world = p.interactMask;
        // The button is 12 ahead at hand height, 2 by 2, so a projectile fired forward hits it.
        GameObject button = Box("Button", p.transform.position + new Vector3(0, 0.45f, 12f), new Vector3(2, 2, 0.2f));
        button.AddComponent<ObjectTagger>().tags.Add("Button");
        int pressed = 0;
        button.AddComponent<CL_Button>().activeEvent.AddListener(() => pressed++);
        GameObject bolt = Prefab(new GameObject("Bolt"));
        Projectile proj = bolt.AddComponent<Projectile>();
        proj.hitMask = world;
        proj.airResistance = 0;
        // The bolt and its hit effect are inactive prefabs. With air resistance 0, the bolt's
        // flight is not slowed by drag.
        proj.hitEffect = Prefab(new GameObject("BoltHit"));

        // One round loaded, taking ammo tagged "bolt".
        Item launcher = PickUp(p, ItemPrefab<HandItem_Shoot>("Item_Launcher", h => { h.projectile = bolt; h.aimMask = world; h.useAmmo = true; h.ammoTag = "bolt"; }, "ammo:1"));
        HandItem_Shoot gun = Held<HandItem_Shoot>(launcher);
        Press("Fire1");
        // The ammo count already drops to 0 on the press, before Shoot is called.
        Assert.Equal("0", launcher.GetFirstDataStringByType("ammo"));
        Assert.False(gun.CanDrop());
        // Shoot is called directly; three frames later the projectile is more than 1 ahead.
        gun.Shoot();
        Game.Step(3);
        Projectile flying = Object.FindObjectOfType<Projectile>();
        Assert.NotNull(flying);
        Assert.True(flying.transform.position.z > p.transform.position.z + 1f, "flies at " + flying.transform.position);
        Game.Step(30);
        Assert.Equal(1, pressed);
        // A hit consumes the projectile. Unity's Instantiate adds "(Clone)" to the name, which is
        // how the spawned hit effect is found.
        Assert.Null(Object.FindObjectOfType<Projectile>());
        Assert.NotNull(GameObject.Find("BoltHit(Clone)"));
        // The used state is cleared, so the next Fire1 press can start a reload.
        gun.ResetUsedState();

        // Empty: a press uses up the ammo item in the other hand to reload.
        Item_Object ammo = ItemPrefab<HandItem>("Item_Bolt", null);
        // The ammo item's tag matches the launcher's ammoTag.
        ammo.itemData.itemTag = "bolt";
        PickUp(p, ammo, 1);
        Game.Step(30);
        Press("Fire1");
        // With the launcher empty, the press consumes the bolt item from the second hand and
        // leaves the gun in use until FinishReload.
        Assert.Null(Inventory.instance.itemHands[1].currentItem);
        Assert.True(gun.used);
        gun.FinishReload();
        // FinishReload sets the ammo back to 1 and clears the used flag.
        Assert.Equal("1", launcher.GetFirstDataStringByType("ammo"));
        Assert.False(gun.used);
    }

    [Fact]
    public void DraggedProp_FollowsTheHoldPoint_AndIsThrown_AShatteredPropFlies_Shrinks_AndGoes()
    {
        ENT_Player p = Start();
        // A 0.4 pickupable prop, 1.2 ahead at hand height, with gravity off.
        GameObject crate = Box("Crate", p.transform.position + new Vector3(0, 0.45f, 1.2f), Vector3.one * 0.4f);
        crate.AddComponent<ObjectTagger>().tags.AddRange(new[] { "Pickupable", "Prop" });
        crate.AddComponent<Rigidbody>().useGravity = false;
        CL_Prop prop = crate.AddComponent<CL_Prop>();
        Game.Step(2);

        // Grabbed 1.2 ahead, it is drawn out to the hold distance in front of the camera.
        Hold("Fire1", true);
        Game.Step(3);
        Assert.Equal(ENT_Player.InteractType.grab, p.hands[0].interactState);
        Assert.Same(prop, p.hands[0].grabTarget);
        Game.Step(30);
        Transform cam = p.cam.transform;
        // The hold point is the camera position plus holdDistance along its forward. The prop's
        // anchor point, in world space, must come within 0.2 of it.
        Vector3 holdPoint = cam.position + cam.forward * prop.holdDistance;
        Assert.True(Vector3.Distance(prop.transform.TransformPoint(prop.anchorPoint), holdPoint) < 0.2f, "prop at " + prop.transform.position + " hold point " + holdPoint);

        Press("q");
        Assert.Equal(ENT_Player.InteractType.none, p.hands[0].interactState);
        Assert.Null(p.hands[0].grabTarget);
        // Throwing with q leaves the prop moving faster than 1 along z.
        Assert.True(prop.GetRigidbody().velocity.z > 1f, "thrown at " + prop.GetRigidbody().velocity);
        Hold("Fire1", false);

        // A pickupable body with no prop on it (here a button) is let go of again without a fault.
        GameObject lever = Box("Lever", p.transform.position + new Vector3(0, 0.45f, 1.2f), Vector3.one * 0.4f);
        lever.AddComponent<ObjectTagger>().tags.Add("Pickupable");
        lever.AddComponent<Rigidbody>().useGravity = false;
        lever.AddComponent<CL_Button>();
        Game.Step(2);
        // Standard error is swapped for a StringWriter during the press and restored right after,
        // so anything written there in those frames can be searched for "Exception".
        System.IO.TextWriter log = System.Console.Error;
        System.IO.StringWriter faults = new System.IO.StringWriter();
        System.Console.SetError(faults);
        Press("Fire1", 3);
        System.Console.SetError(log);
        Assert.DoesNotContain("Exception", faults.ToString());
        Assert.Null(p.hands[0].grabTarget);
        // Removed at once, so it does not affect the shatter check that follows.
        Object.DestroyImmediate(lever);

        // Shattered pieces: pushed away from the pivot, shrinking, gone after their lifetime.
        GameObject shards = new GameObject("Shards");
        // The shard root is assembled while inactive, so its piece and settings are in place
        // before UT_ShatterProp starts.
        shards.SetActive(false);
        shards.transform.position = new Vector3(0, 5, 0);
        // The piece lies 1 along x from the root at the same height, so a push away from the pivot
        // points along +x.
        Rigidbody piece = Box("Piece", new Vector3(1, 5, 0), Vector3.one * 0.1f).AddComponent<Rigidbody>();
        piece.useGravity = false;
        piece.transform.SetParent(shards.transform, true);
        UT_ShatterProp shatter = shards.AddComponent<UT_ShatterProp>();
        shatter.shatterStrength = 50;
        shatter.lifeTime = 1;
        shards.SetActive(true);
        Game.Step(30);
        Assert.True(piece.velocity.x > 0, "piece moves " + piece.velocity);
        // The piece starts at scale 1, and after 30 frames its scale must be between 0.3 and 0.8.
        Assert.InRange(piece.transform.localScale.x, 0.3f, 0.8f);
        Game.Step(40);
        // Unity's overloaded == reports a destroyed object as null. The root must be gone 70
        // frames after activation, with a lifeTime of 1.
        Assert.True(shards == null);
    }

    // Stands the player at x on the floor and gives the frame loop time to settle.
    static void StandAt(ENT_Player p, float x)
    {
        p.Teleport(new Vector3(x, 0.75f, 0), Quaternion.identity);
        Game.Step(30);
    }

    [Fact]
    public void Zones_Damage_Push_Gravity_Heat_AndAnAddedForce()
    {
        ENT_Player p = Start();

        // A damage trigger that hurts over time while the player stands in it, and stops once out.
        StandAt(p, 20);
        // A 2 by 3 by 2 trigger at x = 30 with damage 1 over time.
        UT_DamageTrigger spikes = Box("Spikes", new Vector3(30, 1, 0), new Vector3(2, 3, 2), true).AddComponent<UT_DamageTrigger>();
        spikes.damageOverTime = true;
        spikes.damage = 1;
        float health = p.health;
        StandAt(p, 30);
        Game.Step(60);
        // Over 30 frames of StandAt plus 60 more, at least 2 health must be lost.
        Assert.True(p.health <= health - 2, "health in the spikes " + health + " -> " + p.health);
        StandAt(p, 40);
        health = p.health;
        Game.Step(60);
        // Ten units away, health must not drop any further over 60 frames.
        Assert.True(p.health >= health, "health out of the spikes " + health + " -> " + p.health);

        // A force zone pushes the player along its force while inside.
        UT_ForceZone wind = Box("Wind", new Vector3(50, 1, 0), new Vector3(4, 3, 60), true).AddComponent<UT_ForceZone>();
        wind.force = new Vector3(0, 0, 20);
        StandAt(p, 50);
        // The zone lists the player among its entities while the player is inside it.
        Assert.Contains(p, wind.gameEntities);
        Assert.True(p.transform.position.z > 0.5f, "pushed to " + p.transform.position);

        // Inside a zero-gravity zone the player floats; away from it, gravity is back.
        GameObject zero = new GameObject("GravityZone");
        zero.transform.position = new Vector3(60, 5, 0);
        zero.AddComponent<UT_GravityZone>().gravity = 0;
        Game.Step(2);
        p.Teleport(new Vector3(60, 5, 0), Quaternion.identity);
        Game.Step(60);
        Assert.True(p.transform.position.y > 4f, "floats at " + p.transform.position.y);
        // Moving the zone 140 away takes the player out of it, and within 90 frames the player
        // falls from 5 to below 1.
        zero.transform.position = new Vector3(200, 5, 0);
        Game.Step(90);
        Assert.True(p.transform.position.y < 1f, "fell to " + p.transform.position.y);

        // A heater near the player thaws the freezing buff.
        BuffContainer freezing = Buff("freezing", "addGravity", 1, 0);
        p.curBuffs.AddBuff(freezing);
        UT_Heater heater = new GameObject("Heater").AddComponent<UT_Heater>();
        heater.transform.position = p.transform.position;
        heater.heatRate = 1;
        Game.Step(30);
        Assert.InRange(p.curBuffs.GetBuffContainer("freezing").GetMultiplier(), 0.3f, 0.7f);

        // A level event pushes the player through UT_AddForceToPlayer.
        StandAt(p, 70);
        // The pusher is fired from a UnityEvent listener, and within 10 frames the player must
        // pass x = 70.5 from 70.
        UT_AddForceToPlayer pusher = new GameObject("Pusher").AddComponent<UT_AddForceToPlayer>();
        pusher.force = new Vector3(5, 0, 0);
        UnityEngine.Events.UnityEvent levelEvent = new UnityEngine.Events.UnityEvent();
        levelEvent.AddListener(pusher.AddForce);
        levelEvent.Invoke();
        Game.Step(10);
        Assert.True(p.transform.position.x > 70.5f, "pushed to " + p.transform.position);
    }

    [Fact]
    public void InstantDeath_KillsThePlayerWhoEntersIt()
    {
        ENT_Player p = Start();
        // A 2 by 3 by 2 trigger at x = 10, typed "deathfloor".
        UT_InstantDeath pit = Box("Pit", new Vector3(10, 1, 0), new Vector3(2, 3, 2), true).AddComponent<UT_InstantDeath>();
        pit.type = "deathfloor";
        Game.Step(10);
        // Ten frames with the player elsewhere do not kill.
        Assert.False(p.dead);
        // StandAt teleports the player into the pit; death must follow within its 30 frames.
        StandAt(p, 10);
        Assert.True(p.dead);
    }

    [Fact]
    public void KillBubble_GrowsOverThePlayer_AndKills()
    {
        ENT_Player p = Start();
        GameObject go = new GameObject("KillBubble");
        // Built inactive, so bubbleTransform and growSpeed are set before the bubble starts.
        go.SetActive(false);
        go.transform.position = p.transform.position + new Vector3(0, 0, 5);
        ENV_KillBubble bubble = go.AddComponent<ENV_KillBubble>();
        bubble.bubbleTransform = new GameObject("Bubble").transform;
        bubble.growSpeed = 4;
        go.SetActive(true);
        Game.Step(30);
        Assert.False(p.dead);
        bubble.GrowTo(6);
        Game.Step(30);
        // Growing toward 6 at speed 4, after 30 frames the bubble's scale must be between 2.5 and
        // 3.5.
        Assert.InRange(bubble.bubbleTransform.localScale.x, 2.5f, 3.5f);
        Game.Step(60);
        // By 60 frames later the bubble covers the player, 5 away, and kills it.
        Assert.True(p.dead);
    }

    [Fact]
    public void PocketKeys_PutInAndTakeOut_AndABagOverCapacityWeighsThePlayerDown()
    {
        ENT_Player p = Start();
        Inventory inv = Inventory.instance;
        Item_Object prefab = ItemPrefab<HandItem>("Item_Rock");

        Item first = PickUp(p, prefab);
        // Pocket1 moves the held rock out of the hand into bagItems. After 30 frames, the first
        // pocket refers to it.
        Press("Pocket1");
        Assert.Null(inv.itemHands[0].currentItem);
        Assert.Contains(first, inv.bagItems);
        Game.Step(30);
        Assert.Same(first, inv.pockets[0].item?.itemData);
        // A second press takes it back into the hand and out of bagItems, and a third puts it back
        // in the pocket.
        Press("Pocket1");
        Assert.Same(first, inv.itemHands[0].currentItem);
        Assert.DoesNotContain(first, inv.bagItems);
        Press("Pocket1");

        // The pocket holds one item; the rest go into the opened bag.
        for (int n = 2; n <= 7; n++)
        {
            PickUp(p, prefab);
            Press("Pocket1");
            Assert.NotNull(inv.itemHands[0].currentItem);
            Hold("Inventory", true);
            Game.Step(2);
            Press("Fire1");
            Hold("Inventory", false);
            Game.Step(2);
            Assert.Equal(n, inv.bagItems.Count);
        }
        // With 7 rocks, the encumbrance must read 0.8 to three decimals.
        Assert.Equal(0.8f, inv.GetEncumberance(), 3);
        // An addCapacity buff of 2 makes the unencumbered amount read 7.
        p.curBuffs.AddBuff(Buff("pack", "addCapacity", 2, 0));
        Game.Step();
        Assert.Equal(7f, inv.GetUnencumberanceAmount(), 1);
    }

    [Fact]
    public void AHeldKeyIsInserted_AndInventoryChecksSeeTaggedItems()
    {
        ENT_Player p = Start();
        int hasItem = 0, noItem = 0, found = 0, fails = 0;
        // The checker looks for items tagged "key". The detector searches the hand as well and
        // keeps running until it finds one.
        UT_InventoryChecker checker = new GameObject("Checker").AddComponent<UT_InventoryChecker>();
        checker.inventoryCheckTags.Add("key");
        checker.hasItemEvent.AddListener(() => hasItem++);
        checker.noItemEvent.AddListener(() => noItem++);
        UT_ItemDetector detector = new GameObject("Detector").AddComponent<UT_ItemDetector>();
        detector.searchTag = "key";
        detector.checkInHand = true;
        detector.runContinuouslyUntilFound = true;
        detector.searchSuccess.AddListener(() => found++);
        detector.searchFail.AddListener(() => fails++);
        // After 70 frames without a key, the detector has failed two or three times, and one Check
        // reports no item.
        Game.Step(70);
        checker.Check();
        Assert.Equal((0, 1), (hasItem, noItem));
        Assert.Equal(0, found);
        Assert.InRange(fails, 2, 3);

        // The key's interactor acts on objects tagged "Keyhole" and destroys the item when used.
        Item_Interactor_Insertable insert = ScriptableObject.CreateInstance<Item_Interactor_Insertable>();
        insert.interactionTag = "Keyhole";
        insert.interactionType = Item_Interactor.InteractionType.destroyItem;
        Item_Object keyPrefab = ItemPrefab<HandItem>("Item_Key", null, null, "door:7");
        keyPrefab.itemData.itemTag = "key";
        keyPrefab.itemData.interactor = insert;
        keyPrefab.itemData.interactType = Item.InteractType.usable;
        Item key = PickUp(p, keyPrefab);
        Assert.NotNull(key);
        checker.Check();
        // With the key in hand, Check now fires hasItem.
        Assert.Equal((1, 1), (hasItem, noItem));
        Game.Step(60);
        // The detector reports its find exactly once over 60 frames.
        Assert.True(found == 1, "found " + found + " fails " + fails);

        // The keyhole is 1.2 ahead at hand height, in reach of the held key.
        GameObject hole = Box("Keyhole", p.transform.position + new Vector3(0, 0.45f, 1.2f), Vector3.one * 0.3f);
        hole.AddComponent<ObjectTagger>().tags.Add("Keyhole");
        UT_InsertableItem lockSlot = hole.AddComponent<UT_InsertableItem>();
        int opened = 0;
        lockSlot.activeEvent.AddListener(() => opened++);
        Game.Step(30);
        // Fire1 inserts the key: the slot fires once, is marked pressed and the hand is left
        // empty.
        Press("Fire1");
        Assert.Equal(1, opened);
        Assert.True(lockSlot.hasBeenPressed);
        Assert.Null(Inventory.instance.itemHands[0].currentItem);
        checker.Check();
        // With the key consumed, the next Check fires noItem again.
        Assert.Equal((1, 2), (hasItem, noItem));
    }

    [Fact]
    public void Hud_CrosshairFollowsTheSettings_AndAHeldItemTrailsTheCursor()
    {
        Start();
        GameObject hud = new GameObject("Crosshair");
        // The HUD object is built inactive, so all its fields are set before the controller starts
        // on SetActive.
        hud.SetActive(false);
        UI_CrosshairController cross = hud.AddComponent<UI_CrosshairController>();
        cross.crosshair = new GameObject("Cross").transform;
        cross.handsRoot = new GameObject("Hands").transform;
        cross.crosshairRenderer = hud.AddComponent<UnityEngine.UI.Image>();
        foreach (string n in new[] { "dot", "cross" })
        {
            // Two sprites named by index: settings.crosshair 0 selects "dot" and 1 selects
            // "cross".
            Sprite sprite = Sprite.Create(null, new Rect(0, 0, 16, 16), new Vector2(0.5f, 0.5f));
            sprite.name = n;
            cross.crosshairSprites.Add(sprite);
        }
        var settings = SettingsManager.settings;
        // The original settings are saved, so the finally block can put back the shared values
        // this test changes.
        int crosshair = settings.crosshair;
        float scale = settings.crosshairScale;
        try
        {
            settings.crosshair = 0;
            hud.SetActive(true);
            Assert.Equal("dot", cross.crosshairRenderer.sprite.name);
            // On activation, the hands root is scaled by the handIconScale setting.
            Assert.Equal(settings.handIconScale, cross.handsRoot.localScale.x, 3);
            settings.crosshair = 1;
            settings.crosshairScale = 2;
            // The changed settings apply only after RefreshSettings. Crosshair scale 2 then shows
            // as a local scale of 2.
            SettingsManager.RefreshSettings();
            Assert.Equal("cross", cross.crosshairRenderer.sprite.name);
            Assert.Equal(2f, cross.crosshair.localScale.x, 3);
        }
        finally
        {
            settings.crosshair = crosshair;
            settings.crosshairScale = scale;
            // Restores the shared settings even when an assertion fails, and removes the HUD.
            Object.Destroy(hud);
        }

        Vector2 mouse = OS_Manager.mousePosition;
        try
        {
            // A new held item is placed at (14, 8) for a cursor at (13.4, 7.2), so both
            // coordinates are rounded up on creation.
            OS_Manager.mousePosition = new Vector2(13.4f, 7.2f);
            GameObject held = new GameObject("HeldItem");
            held.AddComponent<UI_HeldItem>();
            Assert.Equal(new Vector3(14, 8, 0), held.transform.position);
            OS_Manager.mousePosition = new Vector2(100, 50);
            Game.Step(60);
            // After the cursor moves to (100, 50), the held item must be within 1 of it after 60
            // frames.
            Assert.True(Vector3.Distance(held.transform.position, new Vector3(100, 50, 0)) < 1f, "trails at " + held.transform.position);
        }
        finally
        {
            // The shared cursor position is restored whether or not the assertions pass.
            OS_Manager.mousePosition = mouse;
        }
    }
}
