/*
 * Lets the UI back input press this button by invoking its onClick, but only after a short
 * real-time delay following each enable.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class UI_CloseButtonOnBack : MonoBehaviour
{
    private Button button;
    private bool active = false;

    private void Start() {
        button = GetComponent<Button>();
    }

    private void OnEnable() {
        StartCoroutine(ActivateAfterDelay());
    }

    private void OnDisable() {
        active = false;
    }

    void Update()
    {
        if(!active) { return; }
        if (button.IsInteractable() && InputManager.GetButton("UIBackButton").Down)
        {
            button.onClick.Invoke();
        }
    }


    IEnumerator ActivateAfterDelay() {
        // A realtime wait still runs when timeScale is 0. Until it ends, back presses are ignored,
        // so a press on the enabling frame cannot fire the button.
        yield return new WaitForSecondsRealtime(0.1f);
        active = true;
    }
}
