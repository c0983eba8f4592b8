/*
 * Links a button to one UI_MenuScreen. UI_Menu's Awake calls Initialize, which wires the click to
 * OpenScreen, and OpenScreen has the menu disable all other screens before opening this one.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_MenuButton : MonoBehaviour
{
    public UI_MenuScreen screen;

    UI_Menu parentMenu;

    public void OpenScreen()
    {
        parentMenu.DisableMenus(this);
        screen.Open();
    }

    public void DisableScreen()
    {
        screen.Disable();
    }

    public void Initialize(UI_Menu menu)
    {
        parentMenu = menu;

        screen.Initialize(this, parentMenu);

        GetComponent<Button>().onClick.AddListener(OpenScreen);
    }
}
