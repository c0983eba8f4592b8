using System.IO;
using System.Linq;
using Host;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class MenusTests
{
    // Settings are static in the game and outlive a scene reset: start each test from the defaults.
    static void StartAt(string scene)
    {
        SettingsManager.settings = null;
        SettingsManager.SettingsRefreshUpdate = null;
        World.Start(scene);
    }

    static T Find<T>() where T : Object => Object.FindObjectOfType<T>(true);

    static void OpenMode()
    {
        Find<UI_Gamemode_Button>().GetComponent<Button>().onClick.Invoke();
        Game.Step();
    }

    [Fact]
    public void ModeSelection_StartsContinuesAndDeletesTheModesRun()
    {
        var err = new System.IO.StringWriter(); System.Console.SetError(err);
        try { Inner(); } finally { File.WriteAllText("/tmp/menus-err.txt", err.ToString()); }
    }
    void Inner()
    {
        StartAt(Game.MainMenu);
        Assert.Equal("ASCEND", Find<UI_Gamemode_Button>().title.text);

        OpenMode();
        UI_GamemodeScreen_Panel panel = UI_GamemodeScreen.instance.activePanels["standard"];
        Assert.True(panel.gameObject.activeInHierarchy);
        Assert.False(panel.hasSaveObjects[0].activeSelf);
        panel.LoadGamemode();
        Game.Step(180);
        Assert.Equal(Game.GameMain, SceneManager.GetActiveScene().name);
        Assert.Contains(World.Screen, l => l == "[header] ASCEND");

        CL_SaveManager.instance.SaveSession(true);
        string file = World.DataFile("Sessions/ascend-save.session");
        Assert.True(File.Exists(file));
        SceneManager.LoadScene(Game.MainMenu);
        Game.Step(60);

        OpenMode();
        panel = UI_GamemodeScreen.instance.activePanels["standard"];
        Assert.True(panel.hasSaveObjects[0].activeSelf);
        Assert.StartsWith("Continue: ", panel.continueButtonText.text);
        panel.LoadGamemodeSave();
        Game.Step(180);
        Assert.True(CL_SaveManager.isSessionSave);

        SceneManager.LoadScene(Game.MainMenu);
        Game.Step(60);
        OpenMode();
        panel = UI_GamemodeScreen.instance.activePanels["standard"];
        panel.DeleteGamemodeSave();
        Assert.False(File.Exists(file));
        OpenMode();
        Assert.False(panel.hasSaveObjects[0].activeSelf);
    }
}
