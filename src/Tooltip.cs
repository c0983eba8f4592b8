/*
 * Shows a tip after the pointer rests here for 0.5 s. Entering restarts a timer coroutine that
 * sends the text and the cursor's world position plus offset to Tooltip_Manager. Exiting, or
 * disabling while hovered, stops the timer and hides the tip.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class Tooltip : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    float timeToWait = 0.5f;
    [TextArea]
    public string tip;
    bool isShowing;
    public Vector2 offset;

    public void OnPointerEnter(PointerEventData eventData)
    {
        StopAllCoroutines();
        StartCoroutine(StartTimer());
        isShowing = true;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        StopAllCoroutines();
        Tooltip_Manager.OnMouseLoseFocus();
        isShowing = false;
    }

    /// <summary>
    /// isShowing is set on enter, not when the tip appears, so disabling during the wait also sends
    /// a hide.
    /// </summary>
    private void OnDisable()
	{
        if (isShowing)
        {
            StopAllCoroutines();
            Tooltip_Manager.OnMouseLoseFocus();
        }
    }

    void ShowMessage()
    {
        Tooltip_Manager.OnMouseHover(tip, OS_Manager.mouseRealPosition + offset);
    }

    IEnumerator StartTimer()
    {
        yield return new WaitForSeconds(timeToWait);
        ShowMessage();
    }

}
