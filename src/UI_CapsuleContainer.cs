/*
 * Plays a staggered intro over the capsule buttons under this object each time it is enabled.
 * After showWait seconds, Show runs on each active button in child order, with showDelay seconds
 * between them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UI_CapsuleContainer : MonoBehaviour
{
    public bool showOnEnable = true;
    private List<UI_CapsuleButton> buttons = new List<UI_CapsuleButton>();
    public float showDelay = 0.1f;
    public float showWait = 1f;

    private void OnEnable() {
        ShowEffect();
    }

    public void ShowEffect() {
        buttons = new List<UI_CapsuleButton>();
        if(showOnEnable) {
            // The list is rebuilt on every call, so buttons added since the last call are
            // included. When showOnEnable is false, the list is only cleared and nothing plays.
            buttons.AddRange(GetComponentsInChildren<UI_CapsuleButton>());
            StartCoroutine(ShowButtons());
        }
    }

    private IEnumerator ShowButtons() {
        yield return new WaitForSeconds(showWait);
        for(int i = 0; i < buttons.Count; i++) {
            if(buttons[i].gameObject.activeSelf) {
                buttons[i].Show();
                yield return new WaitForSeconds(showDelay);
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
