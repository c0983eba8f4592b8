/*
 * Keeps a static list of named checkpoints with the game time at which each was reached, and
 * writes them to a text report. Initialize must run before AddEvent, which appends to that list.
 * SaveLog writes a header with the version, time and game mode, then one "id - time" line per
 * event, into the Run Records folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class SpeedrunManager
{
	public static void Initialize()
	{
		SpeedrunManager.sessionEvents = new List<SpeedrunManager.SpeedrunEvent>();
	}

	public static void AddEvent(string s)
	{
		SpeedrunManager.SpeedrunEvent speedrunEvent = new SpeedrunManager.SpeedrunEvent();
		speedrunEvent.id = s;
		speedrunEvent.time = CL_GameManager.gMan.GetGameTime();
		Debug.Log(string.Format("Speedlog: Reached {0} at {1}", s, speedrunEvent.time));
		SpeedrunManager.sessionEvents.Add(speedrunEvent);
	}

	public static void SaveLog()
	{
		// When there is no session list or it has no events, no file is written.
		if (SpeedrunManager.sessionEvents == null || SpeedrunManager.sessionEvents.Count == 0)
		{
			return;
		}
		string text = "";
		string timestamp = DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss");
		text = text + "White Knuckle Speedrun Report - " + Application.version + "\n";
		text = text + timestamp + " -- " + CL_GameManager.GetGamemodeName(true, false) + "\n";
		foreach (SpeedrunManager.SpeedrunEvent speedrunEvent in SpeedrunManager.sessionEvents)
		{
			text += string.Format("{0} - {1}\n", speedrunEvent.id, speedrunEvent.time);
		}
		string recordFolder = Path.Combine(Application.persistentDataPath, "Run Records");
		Directory.CreateDirectory(recordFolder);
		// Splitting on newline turns the text into lines; the trailing newline yields one empty
		// last line.
		File.WriteAllLines(Path.Combine(recordFolder, "runrecord-" + CL_GameManager.GetGamemodeName(true, false) + "-" + timestamp + ".txt"), text.Split('\n', StringSplitOptions.None));
	}

	public static List<SpeedrunManager.SpeedrunEvent> sessionEvents;

	public class SpeedrunEvent
	{
		public string id;

		public float time;
	}
}
