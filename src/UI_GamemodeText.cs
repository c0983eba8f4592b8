/*
 * Shows the current gamemode's name, prefixed by append, refreshing on each enable and whenever
 * Refresh is called, and clears the text when no gamemode is set.
 */
using UnityEngine;
using TMPro;

public class UI_GamemodeText : MonoBehaviour
{
    TMP_Text text;
    public string append = "";

    public bool includeGamemodeOptions = true;

    private void Awake()
    {
        text = GetComponent<TMP_Text>();
    }
    private void OnEnable()
    {
        Refresh();
    }
    public void Refresh()
    {
        if (CL_GameManager.gamemode != null)
            text.text = append + CL_GameManager.GetGamemodeName(includeGamemodeOptions, false);
        else
            text.text = "";
    }
}
