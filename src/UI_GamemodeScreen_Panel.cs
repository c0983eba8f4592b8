/*
 * Acts as a gamemode screen panel that forwards load, save-load, delete-save, close and gamemode
 * queries to the shared UI_GamemodeScreen instance, so buttons on the panel can call it directly.
 * As a GamemodeHolder it lets other components, such as the medal viewer, read the gamemode
 * through this panel. Initialize must run before GetStats, which returns null until then.
 */
using System.Collections.Generic;
using TMPro;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UI_GamemodeScreen_Panel : MonoBehaviour, GamemodeHolder
{
    public string id;
    public Leaderboard_Panel leaderboard;
    public Image background;
    public UI_LerpOpen lerpOpen;
    public Selectable firstSelect;
    public UnityEvent openEvent;
    public TMP_Text descriptionField;
    public TMP_Text continueButtonText;
    public List<GameObject> hasSaveObjects = new List<GameObject>();
    public List<GameObject> noSaveObjects = new List<GameObject>();
    UT_StatText[] stats;

    public void Initialize()
    {
        // The stat texts are collected once, and inactive children are skipped by this overload.
        stats = GetComponentsInChildren<UT_StatText>();
    }

    public UT_StatText[] GetStats()
    {
        return stats;
    }

    public void LoadGamemode()
    {
        UI_GamemodeScreen.instance.LoadGamemode();
    }

    public void LoadGamemodeSave()
    {
        UI_GamemodeScreen.instance.LoadGamemodeSave();
    }

    public void DeleteGamemodeSave()
    {
        UI_GamemodeScreen.instance.DeleteGamemodeSave();
    }

    public void CloseWindow()
    {
        UI_GamemodeScreen.instance.CloseWindow();
    }

    public M_Gamemode GetGamemode()
    {
        return UI_GamemodeScreen.instance.GetGamemode();
    }
}
