/*
 * Plays DOTween punch animations on a UI element when it is selected, or when it is clicked or
 * submitted if animateOnSubmit is set. Each entry in selectAnimations is a text spec of the form
 * name:strength:duration, parsed again on every trigger, and unknown names are ignored. All three
 * handlers do nothing while the attached Selectable is not interactable.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UI_AnimateOnSelect : MonoBehaviour, ISelectHandler, IPointerClickHandler, ISubmitHandler
{
    public bool animateOnSubmit;
    /// <summary>
    /// Each entry needs at least three colon-separated parts. Numbers are parsed with the invariant
    /// culture, so a decimal point is required whatever the player's locale.
    /// </summary>
    public List<string> selectAnimations;

    private Vector3 startScale;
    private Selectable selectable;

    private void Awake() {
        // The scale captured here is restored before each scale punch, so repeated punches start
        // from the original size.
        startScale = transform.localScale;
        selectable = GetComponent<Selectable>();
    }

    public void OnPointerClick(PointerEventData eventData)
    {   
        if(selectable && !selectable.IsInteractable()) return;
        if(animateOnSubmit) {
            Animate();
        }
    }

    public void OnSelect(BaseEventData eventData)
    {
        if(selectable && !selectable.IsInteractable()) return;
        if(!animateOnSubmit) {
            Animate();
        }
    }

    public void OnSubmit(BaseEventData eventData)
    {
        if(selectable && !selectable.IsInteractable()) return;
        if(animateOnSubmit) {
            Animate();
        }
    }

    private void OnDisable() {
        transform.DOComplete();
    }

    private void Animate() {
        // Completing running tweens first jumps them to their end state, so a new punch does not
        // stack on one that is unfinished.
        transform.DOComplete();
        foreach (string an in selectAnimations) {
            string[] animData = an.Split(':');
            switch (animData[0]) {
                case "punch-position":
                    // SetUpdate(true) runs the tween on unscaled time, so it still plays while
                    // timeScale is 0.
                    transform.DOPunchPosition(Vector3.one*(float.Parse(animData[1], NumberStyles.Float, CultureInfo.InvariantCulture)), float.Parse(animData[2], NumberStyles.Float, CultureInfo.InvariantCulture)).SetUpdate(true);
                    break;
                case "punch-scale":
                    transform.localScale = startScale;
                    transform.DOPunchScale(Vector3.one*(float.Parse(animData[1], NumberStyles.Float, CultureInfo.InvariantCulture)), float.Parse(animData[2], NumberStyles.Float, CultureInfo.InvariantCulture)).SetUpdate(true);
                    break;
                case "punch-rotation": 
                    transform.DOPunchRotation(Vector3.one*(float.Parse(animData[1], NumberStyles.Float, CultureInfo.InvariantCulture)), float.Parse(animData[2], NumberStyles.Float, CultureInfo.InvariantCulture)).SetUpdate(true);
                    break;
            }
        }
    }
}
