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
}
