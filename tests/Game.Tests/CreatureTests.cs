using System.Collections.Generic;
using Host;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

/// <summary>
/// Creatures and hazards (jobs 27-28): each placed in the level the way a level prefab holds it.
/// </summary>
public class CreatureTests
{
    static ENT_Player Player => ENT_Player.playerObject;

    static T Place<T>(string name, Vector3 position) where T : Component
    {
        GameObject go = new GameObject(name);
        go.transform.position = position;
        go.AddComponent<ObjectTagger>();
        return go.AddComponent<T>();
    }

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
        go.transform.position = Player.transform.position + Vector3.down * below;
        go.AddComponent<ObjectTagger>();
        go.AddComponent<UT_AudioClipHandler>().groups.Add(Sounds("goo", "roar"));
        DEN_DeathFloor goo = go.AddComponent<DEN_DeathFloor>();
        goo.usePlayerStartHeight = false;
        goo.deathFloorRenderer = go.AddComponent<MeshRenderer>();
        goo.deathFloorRenderer.material = new Material(Shader.Find("Standard"));
        return goo;
    }

    #region Hazards

    [Fact]
    public void Goo_Rises_AndTheConsoleCommandsStopMoveSpeedAndArmIt()
    {
        World.Start();
        DEN_DeathFloor goo = Goo(30);
        Game.Step(2);
        float y = goo.transform.position.y;
        Game.Step(60);
        Assert.True(goo.transform.position.y > y + 0.5f);
        Assert.Equal(Player.transform.position.x, goo.transform.position.x, 3);

        World.Type("cheats true");
        Assert.Contains("Death Goo Activity set to False", World.Type("deathgoo-stop"));
        y = goo.transform.position.y;
        Game.Step(30);
        Assert.Equal(y, goo.transform.position.y);
        Assert.Contains("Unable to parse", World.Type("deathgoo-stop maybe"));
        Assert.False(goo.IsActive());

        Assert.Contains("Goo Speed set to 3", World.Type("deathgoo-speed 3"));
        Assert.Equal(3f, goo.GetCurrentSpeed());
        Assert.Contains("Goo Kill set to False", World.Type("deathgoo-cankill"));
        Assert.Contains("Relative Goo Height set to 5", World.Type("deathgoo-height 5"));
        Assert.Equal(Player.transform.position.y + 5, goo.transform.position.y, 2);
        Assert.False(Player.IsDead());

        World.Type("deathgoo-cankill true");
        Assert.False(Player.IsDead());
        World.Type("deathgoo-stop");
        Assert.True(Player.IsDead());
    }

    [Fact]
    public void GooController_AndTrigger_DriveTheGooFromLevelEvents()
    {
        World.Start();
        DEN_DeathFloor goo = Goo(30);
        goo.SetActive(false);
        UT_GooController controller = Place<UT_GooController>("GooController", new Vector3(0, 20, 0));
        UT_GooTrigger trigger = Place<UT_GooTrigger>("GooTrigger", new Vector3(0, -5, 0));
        int fired = 0;
        trigger.outputEvent.AddListener(() => fired++);
        Game.Step(5);
        Assert.Equal(0, fired);

        UnityEvent e = new UnityEvent();
        e.AddListener(() => controller.SetHeightRelativeToController(-20));
        e.Invoke();
        Game.Step(3);
        Assert.Equal(0f, goo.transform.position.y, 2);
        Assert.Equal(1, fired);

        controller.SetSpeed(4);
        controller.AdjustSpeed(-10);
        Assert.Equal(0f, goo.GetCurrentSpeed());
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
        goo.SetSpeed(2.5f);
        Game.Step(2);
        goo.SetActive(false);
        float gap = goo.transform.position.y - Player.transform.position.y;
        CL_SaveManager.SaveState save = CL_SaveManager.CreateOrUpdateSaveState("test", "", CL_SaveManager.SaveState.SaveType.standard);
        goo.SetSpeed(0.1f);
        goo.SetActive(true);

        Player.transform.position += Vector3.up * 4;

        // What LoadSave applies once the player stands again (its LoadDelay), after a trip to disk.
        DEN_DeathFloor.SaveData data = JsonUtility.FromJson<DEN_DeathFloor.SaveData>(JsonUtility.ToJson(save.gooData));
        goo.LoadDataFromSave(data);
        Assert.Equal(2.5f, goo.GetCurrentSpeed());
        Assert.False(goo.IsActive());
        Assert.Equal(gap, goo.transform.position.y - Player.transform.position.y, 2);
    }

    #endregion
}
