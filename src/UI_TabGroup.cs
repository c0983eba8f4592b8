/*
 * Runs a row of tab buttons: the tab whose name matches is shown, the others are hidden, and
 * button and optional text colors follow the open or closed state. Start hooks each button to
 * SelectTab and opens the first tab without sound. Two named input buttons cycle through the tabs
 * and skip tabs with inactive buttons. Input is read only after 0.1 s of real time since enabling,
 * and only while any parent canvas group is interactable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class UI_TabGroup : MonoBehaviour
{
    [SerializeField]
    private bool active = false;

    public Color openColor;
    public Color closeColor;
    public bool changeTextColor;
    public Color textOpenColor;
    public Color textCloseColor;

    public List<Tab> tabs = new List<Tab>();
    [Serializable]
    public class Tab
    {
        public string name;
        public Button button;
        public GameObject tabObject;
        public Selectable firstSelect;
        public TMP_Text buttonText; 
        public bool onlyDev;
    }

    public string tabLeftButton;
    public string tabRightButton;
    private int currentTab;
    public bool disableIfGamepad;
    public bool autoSelectOnEnable;

    private CanvasGroup group;
    public CanvasGroup parentCanvasGroup;

    public AudioClip switchTabSound;
    public float switchTabSoundVolume = .5f;

    private void Start()
    {
        group = GetComponent<CanvasGroup>();

        foreach (var item in tabs)
        {
            if (item.button != null)
            {
                Tab currentTab = item;
                item.button.onClick.AddListener(new UnityEngine.Events.UnityAction(() => { SelectTab(currentTab.name); }));

                // Hiding dev-only buttons also makes SwitchTab skip their tabs.
                if (item.onlyDev)
                {
                    item.button.gameObject.SetActive(false);
                }
            }
        }

        // Opens the first tab silently; tabs must not be empty.
        SelectTab(tabs[0].name, true);
    }
    private void OnEnable()
    {
        StartCoroutine(ActivateAfterDelay());
    }
    IEnumerator ActivateAfterDelay()
    {
        yield return new WaitForSecondsRealtime(.1f);
        active = true;
    }
    private void OnDisable()
    {
        active = false;
    }
    public void SelectTab(string tabName)
    {
        SelectTab(tabName, false);
    }
    public void SelectTab(string tabName, bool skipAudio)
    {
        for (int i = 0; i < tabs.Count; i++)
        {
            Tab item = tabs[i];
            // Names must match exactly; every tab with that name opens, and if none matches, all
            // tabs close.
            if (item.name == tabName)
            {
                item.button.image.color = openColor;
                if (changeTextColor) item.buttonText.color = textOpenColor;

                item.tabObject.SetActive(true);
                currentTab = i;

                // The first selectable is selected only when it is not already selected.
                if (item.firstSelect != null)
                    if (EventSystem.current.currentSelectedGameObject == null || EventSystem.current.currentSelectedGameObject != item.firstSelect.gameObject)
                    {
                        item.firstSelect.Select();
                    }

            }
            else
            {
                item.button.image.color = closeColor;
                if (changeTextColor) item.buttonText.color = textCloseColor;

                item.tabObject.SetActive(false);
            }
        }

        // The sound plays even when the tab was already open, unless skipAudio is set.
        if (switchTabSound != null)
        {
            if (!skipAudio)
                AudioManager.PlayUISound(switchTabSound, switchTabSoundVolume);
        }
    }
    private void Update()
    {
        if (!active) return;
        if (parentCanvasGroup != null)
        {
            if (!parentCanvasGroup.interactable)
            {
                return;
            }
        }
        // With disableIfGamepad, this object's CanvasGroup is made non-interactable while a
        // gamepad is active, so a CanvasGroup must be present.
        if (disableIfGamepad)
        {
            if (InputManager.instance != null && InputManager.IsGamepad())
            {
                group.interactable = false;
            }
            else
            {
                group.interactable = true;
            }
        }

        // Both button names must be set; left is checked first, and a left press ends this frame's
        // handling.
        if (tabLeftButton != "" && tabRightButton != "")
        {
            if (InputManager.GetButton(tabLeftButton).Down)
            {
                SwitchTab(-1);
                return;
            }
            if (InputManager.GetButton(tabRightButton).Down)
            {
                SwitchTab(1);
            }
        }
    }

    private void SwitchTab(int x = 1)
    {
        currentTab += x;

        // Wraps around: stepping right from the last tab gives 0, and stepping left from 0 gives
        // the last tab.
        if (currentTab >= tabs.Count)
        {
            currentTab = 0;
        }
        if (currentTab < 0)
        {
            currentTab = tabs.Count - 1;
        }

        // Keeps stepping in the same direction past tabs whose buttons are inactive; for example,
        // from tab 0 with tab 1 hidden, a right press lands on tab 2.
        if (!tabs[currentTab].button.gameObject.activeSelf)
        {
            SwitchTab(x);
            return;
        }


        // Opening happens through the button's click, which runs SelectTab via the listener added
        // in Start.
        foreach (Tab item in tabs)
        {
            if (item.name == tabs[currentTab].name)
            {
                item.button.Select();
                item.button.onClick.Invoke();
            }
        }
    }
}
