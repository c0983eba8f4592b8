/*
 * Animates a menu button on hover and selection, and can lock it behind an achievement. Each frame
 * it re-reads the achievement and sets the button, its optional CanvasGroup and its lock icon to
 * match, so an achievement earned while the menu is open unlocks the button without reopening the
 * menu. Show is called by a container to play a delayed intro punch.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UI_CapsuleButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
{
    /// <summary>
    /// Seconds ShowAnimation waits before its punch.
    /// </summary>
    public float showDelayAnimation;
    private Selectable button;


    // Buttons that can be locked behind achievements
    public string unlockAchievement;
    public Image unlockIcon; // Icon showing an achievement is needed next to the button to unlock it
    private CanvasGroup group;
    
    // Start is called once before the first execution of Update after the MonoBehaviour is created
    void Start()
    {
        button = GetComponent<Selectable>();
        group = GetComponent<CanvasGroup>();
    }

    // Update is called once per frame
    void Update()
    {
        CheckAchievement();
    }

    private void CheckAchievement() {
        // A locked button is non-interactable and drawn at half opacity with the lock icon shown.
        if(unlockAchievement != "") {
            bool unlocked = CL_AchievementManager.GetAchievementValue(unlockAchievement);
            if(unlockIcon != null) { unlockIcon.gameObject.SetActive(!unlocked); }
            if(group != null) { 
                group.interactable = unlocked; 
                group.alpha = unlocked ? 1f : 0.5f; 
            }
            
            // button comes from GetComponent in Start, so a Selectable must sit on the same
            // object.
            button.interactable = unlocked;
        }
        else {
            // Default if no achievement is required
            if(unlockIcon != null) { unlockIcon.gameObject.SetActive(false); }
            if(group != null) { 
                group.interactable = true; 
                group.alpha = 1f; 
            }

            button.interactable = true;
        }
    }

    public void Show() {
        if(button == null) { return; }
        // Coroutines cannot be started on an inactive object, so inactive buttons skip the intro.
        if(!button.gameObject.activeInHierarchy) { return; }
        StartCoroutine(ShowAnimation());
    }

    public IEnumerator ShowAnimation() {
        yield return new WaitForSeconds(showDelayAnimation);
        // Strength 0.04 with vibrato 5 and elasticity 0.5 gives a small wobble over half a second.
        transform.DOPunchScale(Vector3.one*0.04f, 0.5f, 5, 0.5f);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {   
        if(button == null || !button.interactable) { return; }
        // Hover and selection both punch and grow the button to 1.05; leaving or deselecting eases
        // it back to 1 over the same quarter second.
        transform.DOPunchScale(Vector3.one*0.04f, 0.25f, 5, 0.5f);
        transform.DOScale(1.05f, 0.25f);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if(button == null || !button.interactable) { return; }
        transform.DOScale(1f, 0.25f);
    }

    public void OnSelect(BaseEventData data)
    {
        if(button == null || !button.interactable) { return; }
        transform.DOPunchScale(Vector3.one*0.04f, 0.25f, 5, 0.5f);
        transform.DOScale(1.05f, 0.25f);
    }

    public void OnDeselect(BaseEventData data)
    {
        if(button != null && !button.interactable) { return; }
        transform.DOScale(1f, 0.25f);
    }
}
