/*
 * Persists input rebinds: overrides load from the PlayerPrefs key "rebinds" on enable and are
 * saved back as JSON on disable, so a reset is stored at the next disable.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class RebindSaveLoad : MonoBehaviour
{
    public InputActionAsset actions;

    public void OnEnable()
    {
        string rebinds = PlayerPrefs.GetString("rebinds");
        if (!string.IsNullOrEmpty(rebinds)) 
            actions.LoadBindingOverridesFromJson(rebinds);
    }

    public void OnDisable()
    {
        string rebinds = actions.SaveBindingOverridesAsJson();
        PlayerPrefs.SetString("rebinds", rebinds);
    }

    public void ResetKeyBindings()
    {
        actions.RemoveAllBindingOverrides();
    }

}
