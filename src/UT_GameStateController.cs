/*
 * Gives UnityEvents in scenes and UI a set of parameter-light entry points. Each method forwards
 * to a game manager, save, stat, UI, event or player singleton, and most do nothing else.
 */
using UnityEngine;

public class UT_GameStateController : MonoBehaviour
{
    public string state;

    public void Send()
    {
        // Sends whatever state string is set on this component. RestartScene sends the fixed
        // "restart" state.
        CL_GameManager.ChangeState(state);
    }
    public void RestartScene()
    {
        CL_GameManager.ChangeState("restart");
    }
    public void LoadMainMenu()
    {
        CL_GameManager.gMan.LoadScene("Main-Menu");
    }
    public void SetGamemode(M_Gamemode gamemode)
    {
        CL_GameManager.gMan.SetGamemode(gamemode);
    }
    public void LoadScene(string sceneName)
    {
        CL_GameManager.gMan.LoadScene(sceneName);
    }
    public void SetTimerState(bool b)
    {
        CL_GameManager.gMan.SetTimerState(b);
    }
    public void SetPause(bool b)
    {
        if(b) { CL_GameManager.gMan.Pause(); }
        else { CL_GameManager.gMan.UnPause(); }
    }
    public void ResetScores()
    {
        // Erases stored stats, then returns to the main menu.
        StatManager.instance.EraseStats();
        CL_GameManager.gMan.LoadScene("Main-Menu");
    }
    public void ResetWorld(bool keepItems = false)
    {
        CL_SaveManager.SaveState sav;

        // Both branches create or update a save state named "reset". Only the save type differs,
        // with resetwithitems when keepItems is true. The state is then loaded immediately.
        if(!keepItems) { sav = CL_SaveManager.CreateOrUpdateSaveState("reset", "reset", CL_SaveManager.SaveState.SaveType.reset, 1, true); }
        else { sav = CL_SaveManager.CreateOrUpdateSaveState("reset", "reset", CL_SaveManager.SaveState.SaveType.resetwithitems, 1, true); }

        CL_SaveManager.LoadSave(sav);
    }
    public void RefreshStatText()
    {
        // The delegate is null when nothing has subscribed, so it is only invoked when set.
        if (StatManager.refreshStatText != null)
        {
            StatManager.refreshStatText();
        }
    }
    public void SetWhiteOutFade(float f)
    {
        CL_UIManager.instance.SetVignetteTarget("whiteout", f);
    }
    public void FlashVignette(string n)
    {
        CL_UIManager.instance.FlashVignette(n);
    }
    public void QuickFlashVignette(string n)
    {
        CL_UIManager.instance.QuickFlashVignette(n);
    }
    public void CreateBugReport()
    {
        BugReporter.CreateBugReport();
    }
    public void SetPresetSeed(string s)
    {
        WorldLoader.SetPresetSeed(s);
    }
    public void SetSafe(bool b)
    {
        CL_GameManager.SetSafe(b);
    }
    public void DeleteSave()
    {
        // The save to delete is chosen by the current gamemode name and the hard-mode setting.
        CL_SaveManager.DeleteSessionSave(CL_GameManager.GetGamemodeName(false, false), SettingsManager.settings.g_hard);
    }
    public void SaveRun(bool clearStats = true)
    {
        CL_SaveManager.instance.SaveSession(clearStats);
    }
    public void SaveLastSessionToFile()
    {
        CL_SaveManager.instance.SaveLastSessionToFile(true);
    }
    public void ClearSessionStats()
    {
        // Replaces the session stats with a fresh object instead of clearing fields.
        StatManager.sessionStats = new StatManager.GameStats();
    }
    public void StopAllWorldEvents()
    {
        CL_EventManager.StopAllEvents();
    }
    public void SetRoaches(int i)
    {
        CL_GameManager.roaches = i;
    }
    public void KillPlayer()
    {
        ENT_Player.playerObject.Kill();
    }
    public void LoadGamemode(M_Gamemode gm)
    {
        // Sets the static gamemode field directly, unlike SetGamemode, then loads the scene named
        // by that gamemode.
        CL_GameManager.gamemode = gm;

        CL_GameManager.gMan.LoadScene(gm.gamemodeScene);
    }
}
