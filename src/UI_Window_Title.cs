/*
 * Title bar that serves as its window's drag handle. Dragging moves the window with the OS cursor
 * while keeping the grab offset, can hide the contents for the drag, swaps sprites and plays start
 * and end sounds. Ending a drag or clicking raises the window and fires its events, and Update
 * eases the bar's colour toward target.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using DarkMachine.UI;

public class UI_Window_Title : MonoBehaviour, IPointerClickHandler, IDragHandler, IPointerEnterHandler, IPointerExitHandler, IBeginDragHandler, IEndDragHandler
{
    public Image sprite;
    private Vector3 offset;

    public UI_Window window;

    public Sprite normalSprite, dragSprite, unfocusedSprite;

    public Text titleText;

    public bool hideContentsOnDrag;

    private Color target = Color.white;

    public bool canDrag = true;

    private void Awake()
    {
        sprite = GetComponent<Image>();
    }

    private void Update()
    {
        if (sprite)
        {
            // Each channel moves at most 10 per second, so a full change from 0 to 1 takes 0.1
            // seconds.
            sprite.color = Vector4.MoveTowards(sprite.color, target, Time.deltaTime * 10);
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        sprite.sprite = normalSprite;
        window.MoveToTop();
        window.OnClick();
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (canDrag)
            window.transform.position = OS_Manager.mousePosition + (Vector2)offset;
    }

    /// <summary>
    /// Runs even when canDrag is false, so the sprite and sound still change while the window stays
    /// put.
    /// </summary>
    public void OnBeginDrag(PointerEventData eventData)
    {
        if (hideContentsOnDrag)
        {
            window.HideContents();
        }

        // The offset is the window position minus the cursor at grab time, so OnDrag keeps that
        // gap instead of snapping the window's pivot to the cursor.
        offset = window.transform.position - (Vector3)OS_Manager.mousePosition;
        sprite.sprite = dragSprite;
        OS_Manager.soundPlayer.PlaySound("os:drag-start");
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (hideContentsOnDrag)
        {
            window.ShowContents();
        }
        target = Color.white;
        sprite.sprite = normalSprite;
        window.MoveToTop();
        window.OnMove();
        OS_Manager.soundPlayer.PlaySound("os:drag-end");
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
    }

    public void OnPointerExit(PointerEventData eventData)
    {
    }

    public void SetTitle(string text)
    {
        if (titleText != null)
        {
            titleText.text = text;
        }
    }
}
