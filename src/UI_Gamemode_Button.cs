/*
 * Drives one gamemode capsule in the selection menu. Awake copies unlock data from the gamemode,
 * hides modes marked hidden until unlocked and shows a medal for won modes. Initialize runs once,
 * as soon as UI_GamemodeScreen.instance exists; it wires the click to open that screen for this
 * mode and fills in the art, title and stats. Settings refreshes then update the run-in-progress
 * marker and the roach counter.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;

public class UI_Gamemode_Button : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler, GamemodeHolder
{
	public M_Gamemode gamemode;
	public TMP_Text title;
	UI_GamemodeScreen gamemodeScreen;
	UT_StatText[] stats;
	bool initialized;

	public UI_LerpOpen runInProgressDisplay;

	public TMP_Text roachCounter;
	public GameObject roachCounterRoot;

	public bool showMedals;
	public List<Sprite> medals;
	public Image medalImage;

	UI_CapsuleButton capsule;

	public TMP_Text unlockText;

	private void Awake()
	{
		stats = GetComponentsInChildren<UT_StatText>();
		capsule = GetComponent<UI_CapsuleButton>();

		capsule.unlockAchievement = gamemode.unlockAchievement;

		unlockText.text = gamemode.unlockHint;

		if(gamemode.hiddenUntilUnlocked)
		{
			gameObject.SetActive(false);
		}

		if(showMedals == true)
		{
            // The rank is shifted to a zero-based index, so rank 0 gives -1 and shows no medal. A
            // rank past the end of the list falls back to the first sprite; for example, rank 3
            // with two sprites gives index 2, which becomes 0.
            int medalID = ChallengeMode.GetMedalRankFromGamemode(gamemode) - 1;
            if (gamemode.HasWonGamemode() == true && medalID >= 0)
			{
                Debug.Log(medalID);
                if (medalID >= medals.Count)
                {
                    medalID = 0;
                }

                medalImage.sprite = medals[medalID];
                medalImage.gameObject.SetActive(true);
            }
        }
	}

	private void OnEnable()
	{
		// Initialization waits for UI_GamemodeScreen.instance: OnEnable tries first and Update
		// retries each frame until it exists, while the initialized flag limits it to one run.
		if (!initialized && UI_GamemodeScreen.instance)
		{
			gamemodeScreen = UI_GamemodeScreen.instance;
			Initialize();
		}
		
		SettingsManager.SettingsRefreshUpdate += UpdateOnSettingsRefresh;
	}

	private void OnDisable()
	{
		SettingsManager.SettingsRefreshUpdate -= UpdateOnSettingsRefresh;
	}

	void UpdateOnSettingsRefresh()
	{
        if (runInProgressDisplay != null)
        {
            // Competitive settings treat a run as not in progress even if a session file exists,
            // matching the gamemode screen.
            bool hasSave = CL_SaveManager.SessionFileExists(this.gamemode.gamemodeName, SettingsManager.settings.g_hard);

            if (SettingsManager.settings.g_competitive)
            {
                hasSave = false;
            }

            if (hasSave)
            {
                runInProgressDisplay.Show();
                title.color = new Color(1, 0.52f, 0); //set to new color: #FF8500
            }
            else
            {
				runInProgressDisplay.Hide();
                title.color = Color.white;
            }
        }

        if (roachCounter != null)
        {
            int roaches = StatManager.saveData.GetRoachBankByID(this.gamemode.GetRoachBankID()).value;

            // The counter root is hidden for zero or negative balances or when the mode hides its
            // bank amount, but the text is still updated.
            if (roaches <= 0 || this.gamemode.showBankAmount == false)
            {
                roachCounterRoot.SetActive(false);
            }
            else
            {
                roachCounterRoot.SetActive(true);
            }

            roachCounter.text = $"{roaches}";
        }
    }

    private void Update()
	{
		if (!initialized && UI_GamemodeScreen.instance)
		{
			gamemodeScreen = UI_GamemodeScreen.instance;
			Initialize();
		}
	}

	public void Initialize()
	{
		initialized = true;

		// The listener captures this button's gamemode, so a click switches the shared screen to
		// it; because Initialize runs once, the listener is added once.
		GetComponent<Button>().onClick.AddListener(() =>
		{
			gamemodeScreen.Initialize(gamemode);
		});

		GetComponent<Image>().sprite = gamemode.capsuleArt;

		// A custom capsule name is used only when it is set and non-empty; otherwise the gamemode
		// name is shown.
		if (gamemode.useCustomCapsuleName == true)
		{
			if (gamemode.capsuleName != null && gamemode.capsuleName != "")
			{
				title.text = gamemode.capsuleName;
			}
			else
			{
                title.text = gamemode.gamemodeName;
            }
        }
		else
		{
            title.text = gamemode.gamemodeName;
        }

        foreach (UT_StatText i in stats)
		{
			i.RefreshText(gamemode.gamemodeName);
		}

		UpdateOnSettingsRefresh();
	}

    bool isHovering;

	public void OnPointerEnter(PointerEventData eventData)
	{
		isHovering = true;
    }

	public void OnPointerExit(PointerEventData eventData)
	{
        isHovering = false;
    }

    /// <summary>
    /// Selection and deselection set isHovering the same way pointer enter and exit do, so keyboard
    /// or gamepad focus counts as hovering.
    /// </summary>
    public void OnSelect(BaseEventData data)
    {
        isHovering = true;
    }

	public void OnDeselect(BaseEventData data)
	{
        isHovering = false;
    }

    public M_Gamemode GetGamemode()
    {
        return gamemode;
    }
}
