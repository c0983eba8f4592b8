/*
 * Keeps the training sector menu's toggles and flood-speed slider in step with the settings object
 * returned by GamemodeModule_Training.GetSectorSettings(). Toggles register themselves here by id.
 * When one changes, ToggleSetting writes the value into the settings, and UpdateToggles then
 * applies the menu's rules, redraws the toggles and pushes the result through UpdateSectorFlags.
 */
using DarkMachine.UI;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class App_TrainingSectorControls : MonoBehaviour
{
    public List<M_Region> sectorRegions;
    /// <summary>
    /// Filled by AddToggle from each toggle's Awake. Unity runs every Awake of objects loaded with
    /// the scene before any Start, so those toggles are registered before the first UpdateToggles.
    /// </summary>
    public Dictionary<string, App_TrainingSectorControls_Toggle> toggleList;
    public SubmitSlider floodSpeedSlider;

    private void Start()
    {
        // The slider is seeded from the stored flood speed before UpdateToggles runs, because
        // UpdateToggles copies the slider's value back into the settings.
        floodSpeedSlider.value = GamemodeModule_Training.GetSectorSettings().floodSpeed;
        UpdateToggles();
    }

    public void AddToggle(App_TrainingSectorControls_Toggle toggle)
    {
        if(toggleList == null)
        {
            toggleList = new Dictionary<string, App_TrainingSectorControls_Toggle>();
        }
        // Ids must be unique, because Dictionary.Add throws when a second toggle uses the same id.
        toggleList.Add(toggle.id, toggle);
    }

    /// <summary>
    /// Normalizes the settings before showing them: at least one zone stays on, and race mode
    /// clears the hazards.
    /// </summary>
    public void UpdateToggles()
    {
        UpdateToggleState("modeStandard", !GamemodeModule_Training.GetSectorSettings().race);
        UpdateToggleState("modeRace", GamemodeModule_Training.GetSectorSettings().race);
        // Default climb if nothing is turned on
        if (!GamemodeModule_Training.GetSectorSettings().zoneClimbing && !GamemodeModule_Training.GetSectorSettings().zoneItems && !GamemodeModule_Training.GetSectorSettings().zoneMastery)
        {
            GamemodeModule_Training.GetSectorSettings().zoneClimbing = true;
        }

        // The hazard flags are cleared in the settings themselves, not only in the UI. For
        // example, flood on in standard mode, then race, then standard again leaves hazardFlood
        // false.
        if(GamemodeModule_Training.GetSectorSettings().race)
        {
            GamemodeModule_Training.GetSectorSettings().hazardBarnacles = false;
            GamemodeModule_Training.GetSectorSettings().hazardFlood = false;
            GamemodeModule_Training.GetSectorSettings().hazardDrones = false;
            GamemodeModule_Training.GetSectorSettings().hazardTurrets = false;
        }

        // Each toggle is set without notify, so syncing it does not fire onValueChanged and loop
        // back through SendState into ToggleSetting.
        UpdateToggleState("zoneClimbing", GamemodeModule_Training.GetSectorSettings().zoneClimbing);
        UpdateToggleState("zoneItems", GamemodeModule_Training.GetSectorSettings().zoneItems);
        UpdateToggleState("zoneMastery", GamemodeModule_Training.GetSectorSettings().zoneMastery);
        UpdateToggleState("hazardBarnacles", GamemodeModule_Training.GetSectorSettings().hazardBarnacles);
        UpdateToggleState("hazardFlood", GamemodeModule_Training.GetSectorSettings().hazardFlood);
        UpdateToggleState("hazardDrones", GamemodeModule_Training.GetSectorSettings().hazardDrones);
        UpdateToggleState("hazardTurrets", GamemodeModule_Training.GetSectorSettings().hazardTurrets);

        // The slider's value is stored whenever UpdateToggles runs, so slider changes reach the
        // settings on the next resync.
        GamemodeModule_Training.GetSectorSettings().floodSpeed = floodSpeedSlider.value;

        UpdateInteractableState("hazardBarnacles", !GamemodeModule_Training.GetSectorSettings().race);
        UpdateInteractableState("hazardFlood", !GamemodeModule_Training.GetSectorSettings().race);
        // Drones and turrets can be switched only when the named achievement is held, and never in
        // race mode.
        UpdateInteractableState("hazardDrones", !GamemodeModule_Training.GetSectorSettings().race && CL_AchievementManager.GetAchievementValue("ACH_PIPEWORKS"));
        UpdateInteractableState("hazardTurrets", !GamemodeModule_Training.GetSectorSettings().race && CL_AchievementManager.GetAchievementValue("ACH_HABITATION"));
        // The slider is usable only when flood is on and race mode is off.
        floodSpeedSlider.interactable = !GamemodeModule_Training.GetSectorSettings().race && GamemodeModule_Training.GetSectorSettings().hazardFlood;

        GamemodeModule_Training.UpdateSectorFlags();
    }

    /// <summary>
    /// Ids with no registered toggle are skipped. A toggle is touched only when its shown state
    /// differs; for example, zoneItems already on with b true does nothing.
    /// </summary>
    void UpdateToggleState(string id, bool b)
    {
        if(toggleList.ContainsKey(id) && toggleList[id].GetToggle().isOn != b)
        {
            Debug.Log("Updating Toggle State: " + id + " :: " + b);
            toggleList[id].GetToggle().SetIsOnWithoutNotify(b);
        }
    }

    /// <summary>
    /// Goes through the toggle wrapper so the label colour changes along with interactability.
    /// </summary>
    void UpdateInteractableState(string id, bool b)
    {
        if(toggleList.ContainsKey(id) && toggleList[id].GetToggle().interactable != b)
        {
            toggleList[id].SetInteractable(b);
        }
    }

    /// <summary>
    /// The two mode ids ignore b and set race from the id alone. Unknown ids change no setting but
    /// still trigger the resync below.
    /// </summary>
    public void ToggleSetting(string id, bool b)
    {
        switch (id)
        {
            case "modeStandard":
                GamemodeModule_Training.GetSectorSettings().race = false;
                break;
            case "modeRace":
                GamemodeModule_Training.GetSectorSettings().race = true;
                break;
            case "zoneClimbing":
                GamemodeModule_Training.GetSectorSettings().zoneClimbing = b;
                break;
            case "zoneItems":
                GamemodeModule_Training.GetSectorSettings().zoneItems = b;
                break;
            case "zoneMastery":
                GamemodeModule_Training.GetSectorSettings().zoneMastery = b;
                break;
            case "hazardBarnacles":
                GamemodeModule_Training.GetSectorSettings().hazardBarnacles = b;
                break;
            case "hazardDrones":
                GamemodeModule_Training.GetSectorSettings().hazardDrones = b;
                break;
            case "hazardFlood":
                GamemodeModule_Training.GetSectorSettings().hazardFlood = b;
                break;
            case "hazardTurrets":
                GamemodeModule_Training.GetSectorSettings().hazardTurrets = b;
                break;
        }

        UpdateToggles();
    }

}
