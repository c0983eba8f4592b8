/*
 * Saves a PNG of the screen, scaled by the size factor, into a Screenshots folder under persistent
 * data, or into setPath when one is given, and names it with a millisecond timestamp.
 */
using System;
using System.IO;
using UnityEngine;

public class Screenshot
{
	public static void TakeScreenshot(int size = 1, string setPath = "")
	{
		string folder = Path.Combine(Application.persistentDataPath, "Screenshots");
		Directory.CreateDirectory(folder);
		if (setPath != "")
		{
			folder = setPath;
		}
		string timestamp = DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss-fff");
		string path = "Screenshot_" + timestamp + ".png";
		string filePath = Path.Combine(folder, path);
		ScreenCapture.CaptureScreenshot(filePath, size);
		Debug.Log("Screenshot saved to: " + filePath);
	}
}
