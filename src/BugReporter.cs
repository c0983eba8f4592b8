/*
 * Gathers diagnostics into a new folder under the persistent data path: copies of the player logs,
 * the save and settings files, a generated session report and a screenshot. CreateBugReport runs
 * these steps in a fixed order. It unpauses the game before requesting the screenshot, opens the
 * folder in the file browser, then starts ReRunPause on the game manager so the game is paused
 * again one frame later. GetBugReportString reads live state from the game manager, world loader,
 * player and other singletons, and can also be called on its own.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;

/// <summary>
/// Plain class with only static members, so any coroutine it needs has to be started on a
/// MonoBehaviour such as the game manager.
/// </summary>
public class BugReporter
{
    public static void CreateBugReport()
    {
        // An exception from any step ends the remaining steps and is only logged, so a partly
        // filled report folder can be left behind.
        try
        {
            // Get the path to your game files
            string gamePath = Application.persistentDataPath;

            // Create timestamp for unique report folder
            string timestamp = DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss");
            // The timestamp has one-second resolution, so two reports made within the same second
            // share one folder; the copies below pass overwrite true and the report text is
            // rewritten, so the later report replaces the earlier files.
            string reportFolder = System.IO.Path.Combine(gamePath, "Reports", "Report-" + timestamp);

            // Create report folder
            System.IO.Directory.CreateDirectory(reportFolder);

            // Copy required game files
            // 1. Log files (Player.log and Player-prev.log)
            string playerLogPath = System.IO.Path.Combine(gamePath, "Player.log");
            string playerPrevLogPath = System.IO.Path.Combine(gamePath, "Player-prev.log");

            // Each source file is copied only if it exists, so a missing log, save or settings
            // file is simply absent from the report instead of stopping it.
            if (System.IO.File.Exists(playerLogPath))
            {
                System.IO.File.Copy(playerLogPath, System.IO.Path.Combine(reportFolder, "Player.log"), true);
            }

            if (System.IO.File.Exists(playerPrevLogPath))
            {
                System.IO.File.Copy(playerPrevLogPath, System.IO.Path.Combine(reportFolder, "Player-prev.log"), true);
            }

            // 2. Save files
            string savePath = System.IO.Path.Combine(gamePath, "save.json");
            if (System.IO.File.Exists(savePath))
            {
                System.IO.File.Copy(savePath, System.IO.Path.Combine(reportFolder, "save.json"), true);
            }

            string settingsPath = System.IO.Path.Combine(gamePath, "settings.json");
            if (System.IO.File.Exists(settingsPath))
            {
                System.IO.File.Copy(settingsPath, System.IO.Path.Combine(reportFolder, "settings.json"), true);
            }

            // 3. Any additional session data
            string sessionData = GetBugReportString();
            System.IO.File.WriteAllText(System.IO.Path.Combine(reportFolder, "sessionreport.txt"), sessionData);

            // Un-Pause
            CL_GameManager.gMan.UnPause();

            // Take a screenshot
            Screenshot.TakeScreenshot(1, reportFolder);

            // Open the folder in file explorer
            // Convert the path to Windows format if needed
            string windowsPath = reportFolder.Replace("/", "\\");
            // The "/select," switch makes the file browser open the Reports directory with the new
            // folder highlighted; forward slashes were swapped for backslashes first so the
            // argument uses the platform's separator.
            Process.Start("explorer.exe", "/select," + windowsPath);
            // Started after the screenshot request, so the game stays unpaused for the rest of
            // this frame and ReRunPause pauses it again on the next one.
            CL_GameManager.gMan.StartCoroutine(ReRunPause());
            // Log success
            Debug.Log("Bug report generated successfully at: " + reportFolder);
        }
        catch (Exception e)
        {
            Debug.LogError("Error creating bug report: " + e.Message);
        }
    }

    /// <summary>
    /// Yields once, so Pause runs one frame after the coroutine starts rather than immediately.
    /// </summary>
    internal static IEnumerator ReRunPause()
    {
        yield return null;
        CL_GameManager.gMan.Pause();
    }

    /// <summary>
    /// Collects one line per fact in a list, then appends each with "\n", which leaves a trailing
    /// newline after the last line; empty entries serve as section separators.
    /// </summary>
    public static string GetBugReportString()
    {
        // Create bug report
        string reportString = "";

        // Write game version and settings info
        List<string> sessionInfo = new List<string>();
        sessionInfo.Add("Report: " + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss"));
        sessionInfo.Add("Version: " + Application.version);
        sessionInfo.Add("");
        sessionInfo.Add("Gamemode: " + CL_GameManager.GetGamemodeName(true));
        sessionInfo.Add("Ascent: " + CL_GameManager.gMan.GetPlayerAscent());
        sessionInfo.Add("Ascent Rate: " + CL_GameManager.gMan.GetPlayerAscentRate());
        // Score is rate times ascent, e.g. a rate of 1.5 at ascent 200 reports 300.
        sessionInfo.Add("Current Score: " + CL_GameManager.gMan.GetPlayerAscentRate() * CL_GameManager.gMan.GetPlayerAscent());
        sessionInfo.Add("Player Corrected Height: " + CL_GameManager.gMan.GetPlayerCorrectedHeight());
        sessionInfo.Add("Roaches: " + CL_GameManager.roaches);

        sessionInfo.Add("");

        // Level Information 
        if (WorldLoader.initialized)
        {
            // The value after "@" is the current level's position in the current branch's level
            // list, and is -1 when IndexOf does not find it there.
            sessionInfo.Add("WorldLoader - Current Level: " + WorldLoader.instance.GetCurrentLevel().level.levelName + " @ " + WorldLoader.instance.GetCurrentBranch().levelTracker.IndexOf(WorldLoader.instance.GetCurrentLevel()) + " || pos - " + WorldLoader.instance.GetCurrentLevel().level.transform.position);
            sessionInfo.Add("WorldLoader - Current Seed: " + WorldLoader.instance.seed);
            sessionInfo.Add("WorldLoader - Starting Seed: " + WorldLoader.instance.startingSeed);
            sessionInfo.Add("WorldLoader - Loaded Levels: " + WorldLoader.instance.GetCurrentBranch().levelTracker.Count);
            foreach (WorldLoader.LevelInfo s in WorldLoader.instance.GetCurrentBranch().levelTracker)
            {
                sessionInfo.Add("Level - " + s.level.levelName);
            }
        }
        else
        {
            sessionInfo.Add("WorldLoader: Not Initialized");
        }

        sessionInfo.Add("");

        // Player Info
        sessionInfo.Add("Player Info");
        sessionInfo.Add("Player-Pos: " + ENT_Player.playerObject.transform.position);
        sessionInfo.Add("Player-Health: " + ENT_Player.playerObject.health);
        sessionInfo.Add("Player-LastHit: " + ENT_Player.playerObject.GetLastHitSource());
        sessionInfo.Add("--");
        
        // Perks
        sessionInfo.Add("Player-Perks: " + ENT_Player.playerObject.perks.Count);
        foreach (Perk p in ENT_Player.playerObject.perks)
        {
            sessionInfo.Add("Perk - " + p.id);
        }
        sessionInfo.Add("--");

        // Buffs
        sessionInfo.Add("Player-Buffs: " + ENT_Player.playerObject.curBuffs.currentBuffs.Count);
        // Each buff container gets one header line with its combined multiplier, followed by one
        // "--" line per buff it holds.
        foreach (BuffContainer bc in ENT_Player.playerObject.curBuffs.currentBuffs)
        {
            sessionInfo.Add("BuffContainer - " + bc.id + " || Current Mult:" + bc.GetMultiplier());
            // Log Buffs 
            foreach (BuffContainer.Buff b in bc.buffs)
            {
                sessionInfo.Add("-- Buff - id: " + b.id + " || amount: " + b.amount);
            }
        }
        sessionInfo.Add("");

        // Unlocks
        if (CL_ProgressionManager.instance != null)
        {
            sessionInfo.Add("Progression Unlocks: " + CL_ProgressionManager.GetUnlockList().Count);
            foreach (ProgressionUnlock pu in CL_ProgressionManager.GetUnlockList())
            {
                sessionInfo.Add("Unlock - " + pu.id + " || " + pu.state);
            }
        }

        sessionInfo.Add("");

        // Session Flags
        if (CL_GameManager.gMan.sessionFlags != null)
        {
            sessionInfo.Add("Session Flags: " + CL_GameManager.gMan.sessionFlags.Count);
            foreach (CL_GameManager.SessionFlag sf in CL_GameManager.gMan.sessionFlags)
            {
                sessionInfo.Add("Flag - " + sf.name + " || " + sf.state + " || " + sf.data);
            }
        }
        sessionInfo.Add("");

        // DeathGoo
        if (DEN_DeathFloor.instance != null)
        {
            sessionInfo.Add("DeathGoo - Active: " + DEN_DeathFloor.instance.IsActive());
            sessionInfo.Add("DeathGoo - Height: " + DEN_DeathFloor.instance.transform.position.y);
            sessionInfo.Add("DeathGoo - Speed: " + DEN_DeathFloor.instance.GetCurrentSpeed());
            sessionInfo.Add("DeathGoo - Speed Multiplier: " + DEN_DeathFloor.instance.GetCurrentSpeedMult());
        }
        sessionInfo.Add("");

        // CommandConsole
        if (CommandConsole.instance != null)
        {
            sessionInfo.Add("Command Console: Active");
            // Every entry of the console's command history is copied as-is onto its own "CC ||"
            // line.
            foreach (string s in CommandConsole.instance.GetCommandHistory())
            {
                sessionInfo.Add("CC || " + s);
            }
        }

        // Formulate the report
        foreach (string s in sessionInfo)
        {
            reportString += s;
            reportString += "\n";
        }

        return reportString;
    }
}
