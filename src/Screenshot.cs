using System;
using System.IO;
using UnityEngine;

public class Screenshot
{
	public static void TakeScreenshot(int size = 1, string setPath = "")
	{
		string text = Path.Combine(Application.persistentDataPath, "Screenshots");
		Directory.CreateDirectory(text);
		// setPath replaces the default folder, which is still created; the custom folder is not.
		if (setPath != "")
		{
			text = setPath;
		}
		string text2 = DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss-fff");
		string path = "Screenshot_" + text2 + ".png";
		string text3 = Path.Combine(text, path);
		// size is passed on as the capture's resolution multiplier.
		ScreenCapture.CaptureScreenshot(text3, size);
		Debug.Log("Screenshot saved to: " + text3);
	}
}
