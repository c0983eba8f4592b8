/*
 * Plays click and hover sounds through AudioManager for a Button on the same object, and only
 * while that button is interactable. With onSubmit set, the click sound follows the button's
 * onClick and selection plays the hover sound. Without onSubmit, pointer clicks play the click
 * sound and selection is silent. Pointer hover plays in both cases.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UT_ButtonAudio : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, ISelectHandler
{
    [Range(0f, 1f)]
    public float volume = 1;

    public bool onSubmit;
    public AudioClip clickSound;
    public AudioClip hoverSound;

    private Button button;

    private void Awake()
    {
        button = gameObject.GetComponent<Button>();
        // The listener is added only here, so changing onSubmit after Awake does not add or remove
        // it.
        if (onSubmit)
        {
            button.onClick.AddListener(OnSubmit);
        }
    }

    public void OnSubmit()
    {
        if(button == null || !button.IsInteractable())
            return;
        AudioManager.PlayUISound(clickSound, volume);
    }

    public void OnPointerClick(PointerEventData pointerEventData)
    {
        if(onSubmit || button == null || !button.IsInteractable())
            return;
        AudioManager.PlayUISound(clickSound, volume);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (button == null || !button.IsInteractable())
            return;
        AudioManager.PlayUISound(hoverSound, volume);
    }

    public void OnSelect(BaseEventData eventData)
    {
        if (!onSubmit || button == null || !button.IsInteractable())
            return;
        AudioManager.PlayUISound(hoverSound, volume);
    }
}
