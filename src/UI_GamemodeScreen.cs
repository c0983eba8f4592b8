/*
 * Shows the detail screen for one chosen gamemode and starts or resumes it. Awake registers the
 * single instance and hides the object. Initialize then swaps in the mode's panel, instantiated
 * once per panel id and reused afterwards, fills it from the mode and save state, and opens it
 * while locking the gamemode selector. LoadGamemode and LoadGamemodeSave load the mode's scene,
 * and CloseWindow hides the panel and returns interaction to the selector.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Linq;

public class UI_GamemodeScreen : MonoBehaviour, GamemodeHolder
{
	public static UI_GamemodeScreen instance;
	CanvasGroup group;
	M_Gamemode baseGamemode;

	public Dictionary<string, UI_GamemodeScreen_Panel> activePanels;
	UI_GamemodeScreen_Panel currentPanel;

	public GameObject loadingText;
	public CanvasGroup gamemodeSelectorGroup;

	private void Awake()
	{
		instance = this;
		group = GetComponent<CanvasGroup>();
		gameObject.SetActive(false);
		activePanels = new Dictionary<string, UI_GamemodeScreen_Panel>();
	}

	public void Initialize(M_Gamemode mode)
	{
		if(currentPanel != null)
		{
			currentPanel.gameObject.SetActive(false);
		}

		// Panels are cached by id, so modes sharing one panel id reuse the same instance, and only
		// its first use calls Initialize on it.
		if (!activePanels.ContainsKey(mode.gamemodePanel.id))
		{
			activePanels.Add(mode.gamemodePanel.id, Instantiate(mode.gamemodePanel, transform));
			activePanels[mode.gamemodePanel.id].Initialize();
		}

		baseGamemode = mode;
		
		// currentPanel must be set before OpenWindow, which reads its lerpOpen and openEvent.
		currentPanel = activePanels[mode.gamemodePanel.id];
		activePanels[mode.gamemodePanel.id].gameObject.SetActive(true);

		OpenWindow();
		group.interactable = true;
        gamemodeSelectorGroup.interactable = false;

		currentPanel.firstSelect.Select();

		if (currentPanel.descriptionField != null)
		{
			currentPanel.descriptionField.text = baseGamemode.modeDescription;
		}

		// This is set before the text refreshes below, because UI_GamemodeText.Refresh reads
		// CL_GameManager.gamemode.
		CL_GameManager.gamemode = baseGamemode;
		if(mode.screenArt != null)
		{
			currentPanel.background.sprite = mode.screenArt;
		}

		bool hasSave;
		
		foreach (UT_StatText i in currentPanel.GetStats())
		{
			i.RefreshText(CL_GameManager.GetGamemodeName(true, false));
		}

		foreach (UI_GamemodeText i in GetComponentsInChildren<UI_GamemodeText>())
		{
			i.Refresh();
		}

		currentPanel.leaderboard.Refresh();

		hasSave = CL_SaveManager.SessionFileExists(baseGamemode.gamemodeName, SettingsManager.settings.g_hard);
		// Competitive mode hides the continue option even when a session file exists for this mode
		// and difficulty.
		if (SettingsManager.settings.g_competitive)
		{
			hasSave = false;
		}

		foreach (GameObject i in currentPanel.hasSaveObjects)
		{
			i.SetActive(hasSave);
		}
		foreach (GameObject i in currentPanel.noSaveObjects)
		{
			i.SetActive(!hasSave);
		}

		if (hasSave)
		{
			currentPanel.continueButtonText.text = "Continue: " + CL_SaveManager.GetSessionArea(baseGamemode.gamemodeName, SettingsManager.settings.g_hard);
		}
	}

	public void LoadGamemode()
	{
		CL_GameManager.gamemode = baseGamemode;
		SceneManager.LoadScene(baseGamemode.gamemodeScene);
		loadingText.SetActive(true);
	}

	public void LoadGamemodeSave()
	{
		// The flag is set before LoadGamemode, so it is already in place when the scene loads.
		CL_SaveManager.loadSessionSaveOnLoad = true;
		LoadGamemode();
	}

	public void DeleteGamemodeSave()
	{
		CL_SaveManager.DeleteSessionSave(baseGamemode.gamemodeName, SettingsManager.settings.g_hard);
	}

	public void CloseWindow()
	{
		// With a lerpOpen, the panel animates closed and the screen object stays active; without
		// one, the whole screen is deactivated.
		if(currentPanel.lerpOpen != null)
		{
			currentPanel.lerpOpen.Hide();
        }
		else
		{
            gameObject.SetActive(false);
        }
		gamemodeSelectorGroup.interactable = true;
        group.interactable = false;
	}

	public void OpenWindow()
	{
		gameObject.SetActive(true);

        if (currentPanel.lerpOpen != null)
        {
            currentPanel.lerpOpen.Show();
        }
        currentPanel.openEvent.Invoke();
	}

    public M_Gamemode GetGamemode()
    {
        return baseGamemode;
    }
}
