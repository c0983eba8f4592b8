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

    static ENT_Player Player => ENT_Player.playerObject;

    static InputAction Action(string name) => InputManager.GetPlayerInput().actions.FindAction(name);

    static void Hold(string name, bool pressed) => Action(name).StubSetPressed(pressed);

    static void Press(string name, int frames = 1)
    {
        Hold(name, true);
        Game.Step(frames);
        Hold(name, false);
        Game.Step();
    }

    // Types a console line, then closes the console as a player does (player input is locked while it is open).
    static string Type(string line, int frames = 1)
    {
        string shown = World.Type(line, frames);
        Input.StubPressKey(KeyCode.LeftShift);
        Input.StubPressKey(KeyCode.BackQuote);
        Game.Step();
        Input.StubReleaseKey(KeyCode.BackQuote);
        Input.StubReleaseKey(KeyCode.LeftShift);
        Game.Step();
        Assert.False(CommandConsole.IsConsoleVisible());
        return shown;
    }

    // Starts Game-Main with a wide floor (the level's own floor is 10 x 10).
    static ENT_Player Start()
    {
        World.Start();
        GameObject ground = new GameObject("Ground");
        ground.transform.position = new Vector3(0, -0.5f, 0);
        ground.AddComponent<BoxCollider>().size = new Vector3(400, 1, 400);
        Game.Step(5);
        return Player;
    }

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
        Assert.True(sprinted > walked * 1.2f, "sprinted " + sprinted + " walked " + walked);
        Game.Step(120);

        float ground = p.transform.position.y;
        Hold("Jump", true);
        Game.Step(15);
        Hold("Jump", false);
        Assert.True(p.transform.position.y > ground + 0.5f, "jumped to " + p.transform.position.y);
        Game.Step(120);
        Assert.Equal(ground, p.transform.position.y, 1);

        float height = p.cCon.height;
        Hold("Crouch", true);
        Game.Step(30);
        Assert.True(p.cCon.height < height, "crouched height " + p.cCon.height);
        Hold("Crouch", false);
        Game.Step(30);
        Assert.Equal(p.standingHeight, p.cCon.height, 2);

        Assert.Equal(p.maxHealth, p.health);
        p.Teleport(new Vector3(0, 100, 0), Quaternion.identity);
        for (int i = 0; i < 600 && !p.cCon.isGrounded; i++)
        {
            Game.Step();
        }
        Game.Step(5);
        Assert.True(p.health < p.maxHealth - 1, "health after the drop " + p.health);
        Assert.False(p.dead);
    }

    [Fact]
    public void HealthReachingZero_EndsTheRunWithTheScoreScreen_AndSavesIt()
    {
        ENT_Player p = Start();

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
        Type("cheats true");

        Assert.Contains("Noclip set to True", Type("noclip"));
        Assert.True(p.noclip);
        float y = p.transform.position.y;
        Hold("Jump", true);
        Game.Step(30);
        Hold("Jump", false);
        Assert.True(p.transform.position.y > y + 1f, "flew to " + p.transform.position.y);
        Type("noclip false");
        Assert.False(p.noclip);

        Assert.Contains("Godmode set to True", Type("godmode"));
        Assert.False(p.Damage(100, "falling"));
        Assert.Equal(p.maxHealth, p.health);
        Type("godmode false");

        Assert.Contains("Infinite Stamina set to True", Type("infinitestamina true"));
        Assert.Contains("Unable to parse", Type("infinitestamina maybe"));

        Game.Step(200);
        Vector3 before = p.transform.position;
        Type("addforcetoplayer 0 0 5");
        Assert.True(p.transform.position.z > before.z + 0.3f, "pushed to " + p.transform.position);

        Vector3 inv = Inventory.instance.itemHands[0].handInventoryRoot.localPosition;
        Type("hands-mobile");
        Assert.Equal(inv.x + 0.12f, Inventory.instance.itemHands[0].handInventoryRoot.localPosition.x, 3);
    }

    // A handhold as a level places it: a collider tagged Handhold with the hold class.
    static T Hold<T>(Vector3 pos) where T : CL_Handhold
    {
        GameObject go = Box(typeof(T).Name, pos, Vector3.one * 0.3f);
        go.AddComponent<ObjectTagger>().tags.Add("Handhold");
        return go.AddComponent<T>();
    }

    // Places a hold straight ahead of the camera, in reach.
    static T HoldAhead<T>(ENT_Player p) where T : CL_Handhold
    {
        return Hold<T>(p.transform.position + new Vector3(0, 0.45f, 1.2f));
    }

    [Fact]
    public void GrabsAHandhold_Hangs_GripDrains_AndLetsGo()
    {
        ENT_Player p = Start();
        p.Teleport(new Vector3(5, 5, 0), Quaternion.identity);
        CL_Handhold hold = HoldAhead<CL_Handhold>(p);
        Hold("Fire1", true);
        Game.Step(10);
        Game.Step(10);
        Assert.Equal(ENT_Player.InteractType.hanging, p.hands[0].interactState);
        Assert.Same(hold, p.hands[0].currentInteract);
        float grip = p.hands[0].gripStrength;
        Game.Step(60);
        Assert.True(p.hands[0].gripStrength < grip - 0.5f, "grip " + grip + " -> " + p.hands[0].gripStrength);
        Assert.True(p.transform.position.y > 2f, "hangs at " + p.transform.position.y);

        Hold("Fire1", false);
        Game.Step(2);
        Assert.Equal(ENT_Player.InteractType.none, p.hands[0].interactState);
        Assert.False(hold.GetInUse());
        Game.Step(60);
        Assert.True(p.transform.position.y < 1f, "fell to " + p.transform.position.y);

        // An inactive hold is not grabbed.
        hold.active = false;
        p.Teleport(new Vector3(5, 5, 0), Quaternion.identity);
        Hold("Fire1", true);
        Game.Step(5);
        Hold("Fire1", false);
        Assert.Equal(ENT_Player.InteractType.none, p.hands[0].interactState);
    }

    // Stands at x, holding Fire1 at a hold placed ahead, and returns it once grabbed.
    static T GrabAhead<T>(ENT_Player p, float x, System.Action<T> setup = null) where T : CL_Handhold
    {
        Hold("Fire1", false);
        Game.Step(30);
        p.Teleport(new Vector3(x, 0.75f, 0), Quaternion.identity);
        Game.Step(2);
        T hold = HoldAhead<T>(p);
        setup?.Invoke(hold);
        Hold("Fire1", true);
        Game.Step(3);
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
        Assert.Equal(0, slips);
        Game.Step(80);
        Assert.Equal(1, slips);
        Assert.False(breakable.gameObject.activeSelf);
        Assert.NotEqual(ENT_Player.InteractType.hanging, p.hands[0].interactState);

        slips = 0;
        CL_Handhold_Icy icy = GrabAhead<CL_Handhold_Icy>(p, 20, h => h.slipEvent.AddListener(() => slips++));
        Game.Step(200);
        Assert.True(slips >= 1);
        Assert.True(icy.gameObject.activeSelf);

        float health = p.health;
        CL_Handhold_Damage sharp = GrabAhead<CL_Handhold_Damage>(p, 30, h => h.damage = 2);
        Game.Step(90);
        Assert.True(p.health < health - 1.5f, "health " + health + " -> " + p.health);

        // A rope: anchor, a swinging end and segments that are holds.
        Hold("Fire1", false);
        Game.Step(30);
        p.Teleport(new Vector3(40, 0.75f, 0), Quaternion.identity);
        Game.Step(2);
        GameObject ropeGo = new GameObject("ENV_Rope");
        ropeGo.SetActive(false);
        ropeGo.transform.position = p.transform.position + new Vector3(0, 3, 1.2f);
        ENV_Rope rope = ropeGo.AddComponent<ENV_Rope>();
        rope.meshRoot = new GameObject("Segments");
        rope.meshRoot.transform.SetParent(ropeGo.transform, false);
        for (int i = 0; i < 4; i++)
        {
            GameObject seg = Box("Segment" + i, ropeGo.transform.position, new Vector3(0.2f, 0.2f, 1f));
            seg.transform.SetParent(rope.meshRoot.transform, true);
            seg.AddComponent<ObjectTagger>().tags.Add("Handhold");
            seg.AddComponent<CL_Handhold_Rope>();
        }
        rope.target = new GameObject("RopeEnd").transform;
        rope.target.position = ropeGo.transform.position + Vector3.down * 2.5f;
        rope.target.gameObject.AddComponent<Rigidbody>().useGravity = false;
        ropeGo.SetActive(true);
        Game.Step(120);
        Assert.True(rope.nodes[2].position.y < ropeGo.transform.position.y - 1f, "the rope hangs");
        Hold("Fire1", true);
        Game.Step(10);
        Assert.Equal(ENT_Player.InteractType.hanging, p.hands[0].interactState);
        Assert.IsType<CL_Handhold_Rope>(p.hands[0].currentInteract);
        Assert.Equal(LayerMask.NameToLayer("Interactable"), rope.meshRoot.transform.GetChild(0).gameObject.layer);
        Vector3 end = rope.GetVelocity();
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
    static Item_Object ItemPrefab<THand>(string name) where THand : HandItem
    {
        GameObject root = new GameObject("TestPrefabs");
        root.SetActive(false);
        GameObject hand = new GameObject(name + "_Hand");
        hand.transform.SetParent(root.transform);
        hand.AddComponent<ViewSway>();
        hand.AddComponent<THand>();
        GameObject go = Box(name, Vector3.zero, Vector3.one * 0.3f);
        go.transform.SetParent(root.transform);
        go.AddComponent<ObjectTagger>().tags.AddRange(new[] { "Item", "Prop" });
        go.AddComponent<Rigidbody>();
        go.AddComponent<CL_Prop>();
        Item_Object obj = go.AddComponent<Item_Object>();
        obj.itemData.itemName = obj.itemData.prefabName = name;
        obj.itemData.handItemAsset = hand.GetComponent<THand>();
        WKAssetDatabase db = ScriptableObject.CreateInstance<WKAssetDatabase>();
        db.id = "test-" + name;
        db.itemPrefabs.Add(go);
        CL_AssetManager.AddNewDatabase(db.id, db);
        return obj;
    }

    // Places the item ahead of the player and picks it up with the hand's fire button.
    static Item PickUp(ENT_Player p, Item_Object prefab, int hand = 0)
    {
        Item_Object obj = Object.Instantiate(prefab, p.transform.position + new Vector3(0, 0.45f, 1f), Quaternion.identity);
        obj.GetComponent<Rigidbody>().useGravity = false;
        Game.Step(2);
        Press("Fire" + (hand + 1));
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
        Assert.Equal(1f, inv.GetEncumberance());

        // Thrown with the throw key: back in the world, out of the hand.
        Item second = PickUp(p, prefab);
        Assert.NotNull(second);
        Press("q");
        Assert.Null(inv.itemHands[0].currentItem);
        Assert.True(second.GetDropObject().gameObject.activeSelf);
        Assert.Null(second.inventory);
    }

    static BuffContainer Buff(string id, string buff, float amount, float loseRate)
    {
        return new BuffContainer { id = id, loseRate = loseRate, buffs = new System.Collections.Generic.List<BuffContainer.Buff> { new BuffContainer.Buff { id = buff, maxAmount = amount } } };
    }

    [Fact]
    public void Buffs_CountEveryContainer_AndAnExpiredOneLeavesTheRestCounting()
    {
        ENT_Player p = Start();
        p.curBuffs.AddBuff(Buff("short", "addJump", 1, 100));
        p.curBuffs.AddBuff(Buff("long", "addSpeed", 2, 0.01f));
        Game.Step();
        Assert.True(p.curBuffs.GetBuff("addSpeed") > 1.9f);

        // The frame the short container runs out, the one after it still counts.
        for (int i = 0; i < 10 && p.curBuffs.GetBuffContainer("short") != null; i++)
        {
            Game.Step();
        }
        Assert.Null(p.curBuffs.GetBuffContainer("short"));
        Assert.True(p.curBuffs.GetBuff("addSpeed") > 1.9f, "addSpeed " + p.curBuffs.GetBuff("addSpeed"));
    }
}
