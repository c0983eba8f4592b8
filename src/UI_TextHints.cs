/*
 * Replaces {ActionName} placeholders in a text with the display strings of the player's input
 * bindings, so {Jump} shows the current binding for an action named Jump. The template is taken
 * from the text when the object is first enabled, and it is applied again whenever the control
 * scheme changes or settings refresh. A non-empty forceSchemeName picks the scheme to use in place
 * of the current one.
 */
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class UI_TextHints : MonoBehaviour
{
    private TMP_Text text;
    private string originalText;
    public string forceSchemeName = "";
    private string currentScheme = "";

    private PlayerInput input;

    public bool hideUnlessGamepad;
    private void Awake()
    {
        input = InputManager.GetPlayerInput();
        currentScheme = input.currentControlScheme;

        SettingsManager.SettingsRefreshUpdate += ReloadText;
    }
    private void OnDestroy()
    {
        SettingsManager.SettingsRefreshUpdate -= ReloadText;
    }
    private void OnEnable()
    {
        if (text == null)
        {
            text = GetComponent<TMP_Text>();
            originalText = text.text;
            if (text == null) return;
        }
        ReloadText();
    }

    private void Update()
    {
        // With hideUnlessGamepad the text is disabled whenever no gamepad is in use.
        if (hideUnlessGamepad && !InputManager.IsGamepad())
        {
            text.enabled = false;
            return;
        }
        text.enabled = true;

        if ((input.currentControlScheme != currentScheme))
        {
            currentScheme = input.currentControlScheme;
            ReloadText();
        }
    }

    public void ReloadText()
    {
        // Starting from the saved template each time lets placeholders match again after a scheme
        // change.
        text.text = originalText;
        foreach (var item in input.user.actions)
        {
            var prevBindingString = InputManager.QuickGetBindingDisplayString(forceSchemeName == "" ? input.currentControlScheme : forceSchemeName,item);
            text.text = text.text.Replace("{" + item.name + "}", prevBindingString);
        }
    }

    public void RefreshText()
    {
        // Unlike ReloadText, this makes the current text the new template, so call it after
        // setting new placeholder text.
        originalText = text.text;
        foreach (InputAction item in input.user.actions)
        {
            var prevBindingString = InputManager.QuickGetBindingDisplayString(forceSchemeName == "" ? input.currentControlScheme : forceSchemeName, item);
            text.text = text.text.Replace("{" + item.name + "}", prevBindingString);
        }
    }

    /// <summary>
    /// A static variant for any string, which always uses the current control scheme.
    /// </summary>
    public static string GetHintText(string s)
    {
        var input = InputManager.GetPlayerInput();

        foreach (InputAction item in input.user.actions)
        {
            var prevBindingString = InputManager.QuickGetBindingDisplayString(InputManager.GetPlayerInput().currentControlScheme, item);
            s = s.Replace("{" + item.name + "}", prevBindingString);
        }

        return s;
    }
}
