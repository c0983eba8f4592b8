/*
 * Makes one menu screen's CanvasGroup interactive or not and fires UnityEvents when it opens and
 * closes. Initialize links it to the parent UI_Menu and leaves it non-interactive, and CloseScreen
 * hands control back by re-enabling that menu.
 */
using UnityEngine;
using UnityEngine.Events;

public class UI_MenuScreen : MonoBehaviour
{
    private UI_Menu menu;
    private CanvasGroup group;
    public UnityEvent openEvent;
    public UnityEvent closeEvent;

    internal void Disable()
    {
        group.interactable = false;
    }

    internal void Initialize(UI_MenuButton uI_MenuButton, UI_Menu parentMenu)
    {
        menu = parentMenu;
        group = GetComponent<CanvasGroup>();
        group.interactable = false;
    }

    public void Open()
    {
        Debug.Log("Opening Menu");
        // Open also fetches the CanvasGroup itself, so it works even if Initialize never ran.
        if(group == null)
        {
            group = GetComponent<CanvasGroup>();
        }
        group.interactable = true;
        openEvent.Invoke();
    }

    public void CloseScreen()
    {
        if (menu != null)
            menu.EnableMenu();

        closeEvent.Invoke();
    }


}
