/*
 * Wraps a UI Toggle in the training sector menu. On any value change it plays a click sound and
 * forwards its id and current isOn state to the owning App_TrainingSectorControls, which it joins
 * during Awake.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class App_TrainingSectorControls_Toggle : MonoBehaviour
{
    public string id;
    public string toggleAudio = "os:click";
    private Toggle toggle;
    public App_TrainingSectorControls app;
    private CanvasGroup group;
    private TMP_Text text;

    // Start is called before the first frame update
    void Awake()
    {
        toggle = GetComponent<Toggle>();
        toggle.onValueChanged.AddListener(a => { SendState(); });
        // app must already be assigned when Awake runs, since the toggle registers with it here.
        app.AddToggle(this);
        group = gameObject.AddComponent<CanvasGroup>();
        text = GetComponentInChildren<TMP_Text>();
    }

    public void SendState()
    {
        OS_Manager.soundPlayer.PlaySound(toggleAudio);
        app.ToggleSetting(id, toggle.isOn);
    }

    public Toggle GetToggle()
    {
        return toggle;
    }

    /// <summary>
    /// Greys the label when the toggle is disabled and turns it white when enabled.
    /// </summary>
    public void SetInteractable(bool b)
    {
        toggle.interactable = b;
        text.color = b ? Color.white : Color.grey;
    }
}
