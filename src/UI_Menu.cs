/*
 * Groups the UI_MenuButton children so that opening one button's screen disables every other
 * button's screen and locks the menu's CanvasGroup until EnableMenu runs again.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class UI_Menu : MonoBehaviour
{
	List<UI_MenuButton> menuButtons;
	CanvasGroup group;

	private void OnEnable()
	{
		EnableMenu();
	}

	internal void DisableMenus(UI_MenuButton activeButton)
	{
		group.interactable = false;
		foreach (UI_MenuButton i in menuButtons)
		{
			if (i != activeButton)
			{
				i.DisableScreen();
			}
		}
	}

	public void EnableMenu()
	{
		if (group == null)
		{
			group = GetComponent<CanvasGroup>();
		}
		group.interactable = true;
	}

	private void Awake()
	{
		menuButtons = new List<UI_MenuButton>();
		menuButtons.AddRange(GetComponentsInChildren<UI_MenuButton>());

		foreach (UI_MenuButton i in menuButtons)
		{
			i.Initialize(this);
		}

		group = GetComponent<CanvasGroup>();

		// Passing null matches no button, so every screen is disabled at start; DisableMenus also
		// locks the group, which is why it is re-enabled next.
		DisableMenus(null);
		group.interactable = true;
	}
}
