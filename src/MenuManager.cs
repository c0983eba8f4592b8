/*
 * Sets up the main menu scene: on wake it unpauses the game, frees and shows the cursor, and
 * spawns a randomly chosen background whose unlock flag is met. On start it opens the save upgrade
 * dialogue if the stat system asked for it, then checks challenge achievements. Each frame it
 * watches for a key chord that opens the seed window.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MenuManager : MonoBehaviour
{
	private void Awake()
	{
		// Undo any paused state carried over from gameplay so that menu time, audio and cursor
		// behave normally.
		CL_GameManager.gMan.isPaused = false;
		CL_GameManager.showCursor = true;
		Time.timeScale = 1f;
		AudioListener.pause = false;
		Cursor.lockState = CursorLockMode.None;
		Cursor.visible = true;
		SelectMenuBackground();
	}

	private void Start()
	{
		if (StatManager.showUpgradeDialogue)
		{
			this.saveUpgradeMenu.Initialize(null, this.menu);
			Debug.Log("Showing Upgrade Dialogue!");
			this.menu.DisableMenus(null);
			this.saveUpgradeMenu.Open();
			// Cleared after opening, so the dialogue is not shown again on the next menu start.
			StatManager.showUpgradeDialogue = false;
		}
		ChallengeMode.CheckChallengeAchievements();
	}

	private void Update()
	{
		// Ctrl+Shift+S opens the seed window; the activeSelf check skips this while it is already
		// open.
		if (!this.seedWindow.activeSelf && Input.GetKey(KeyCode.S) && Input.GetKey(KeyCode.LeftShift) && Input.GetKey(KeyCode.LeftControl))
		{
			this.seedWindow.SetActive(true);
		}
	}

	public void SelectMenuBackground()
	{
		if (!StatManager.initialized)
		{
			return;
		}
		List<GameObject> list = new List<GameObject>();
		foreach (MenuManager.BackgroundScene backgroundScene in this.backgroundScenes)
		{
			// An empty unlockFlagID makes the background always eligible; otherwise the matching
			// save flag must be set.
			if (!(backgroundScene.unlockFlagID != "") || StatManager.saveData.GetFlagState(backgroundScene.unlockFlagID))
			{
				list.Add(backgroundScene.asset);
			}
		}
		UnityEngine.Object.Instantiate<GameObject>(list[UnityEngine.Random.Range(0, list.Count)], base.transform);
	}

	public void LoadScene(string s)
	{
		SceneManager.LoadScene(s);
	}

	public void Quit()
	{
		SteamManager.Shutdown();
		Application.Quit();
	}

	public List<MenuManager.BackgroundScene> backgroundScenes;

	public UI_Menu menu;

	public GameObject seedWindow;

	public UI_MenuScreen saveUpgradeMenu;

	[Serializable]
	public class BackgroundScene
	{
		public string name;

		public string unlockFlagID;

		public GameObject asset;
	}
}
