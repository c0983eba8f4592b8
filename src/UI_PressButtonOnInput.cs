/*
 * Clicks a Button when a named InputManager button goes down, and can keep the Button
 * non-interactive while a gamepad is in use.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_PressButtonOnInput : MonoBehaviour
{
    public string input;
    private Button button;
    public bool disableButtonIfGamepad;

    void Start()
    {
        button = GetComponent<Button>();

    }

    void Update()
    {
        if (button.IsInteractable() && InputManager.GetButton(input).Down)
        {
            button.onClick.Invoke();
        }

        // This is rewritten every frame and overrides interactable values set elsewhere. The click
        // check above reads the value left from the last frame.
        if (disableButtonIfGamepad && InputManager.IsGamepad())
        {
            button.interactable = false;
        }
        else
        {
            button.interactable = true;
        }
    }
}
