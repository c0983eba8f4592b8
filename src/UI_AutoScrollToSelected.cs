/*
 * Keeps the currently selected UI element inside a ScrollRect's viewport. Each LateUpdate it
 * checks that the selection lives under the scroll content and not under an ignored branch. It
 * then asks CalculateScrollOffset how far the target sticks out of the viewport and shifts the
 * content's anchored position by that amount in one step, without animation.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UI_AutoScrollToSelected : MonoBehaviour
{

    private ScrollRect scrollRect;
    /// <summary>
    /// Selections under any of these transforms are never scrolled to; IsChildOf also matches the
    /// transform itself.
    /// </summary>
    public List<Transform> ignoreList;
    /// <summary>
    /// When set, scrolling only happens while the gamepad is the active input.
    /// </summary>
    public bool onlyScrollOnController;
    private void Awake()
    {
        scrollRect = GetComponent<ScrollRect>();
    }

    private void LateUpdate()
    {
        if(onlyScrollOnController && !InputManager.IsGamepad()) return;
        GameObject currentSelected = EventSystem.current.currentSelectedGameObject;
        if (currentSelected == null)
            return;
        
        // Check if current in ignore list
        foreach(Transform t in ignoreList) {
            if(currentSelected.transform.IsChildOf(t)) return;
        }
        
        // Selected objects outside this ScrollRect's content are left alone.
        if (!currentSelected.transform.IsChildOf(scrollRect.content))
            return;

        RectTransform target = currentSelected.GetComponent<RectTransform>();
        if (target == null)
            return;

        Vector2 scrollOffset = CalculateScrollOffset(scrollRect, target);

        if (scrollRect.vertical)
        {
            float newY = scrollRect.content.anchoredPosition.y + scrollOffset.y;
            scrollRect.content.anchoredPosition = new Vector2(scrollRect.content.anchoredPosition.x, newY);
        }

        if (scrollRect.horizontal)
        {
            float newX = scrollRect.content.anchoredPosition.x + scrollOffset.x;
            scrollRect.content.anchoredPosition = new Vector2(newX, scrollRect.content.anchoredPosition.y);
        }
    }


    /// <summary>
    /// Compares world-space corners of the viewport and the target. GetWorldCorners fills
    /// bottom-left, top-left, top-right and bottom-right in that order, which is why index 1 gives
    /// the top and index 0 the bottom. The result is zero on any axis where the target already
    /// fits.
    /// </summary>
    private Vector2 CalculateScrollOffset(ScrollRect scrollRect, RectTransform target)
    {
        Vector2 offset = Vector2.zero;

        RectTransform content = scrollRect.content;
        RectTransform viewport = scrollRect.viewport;

        // Compute bounds in parent space
        Vector3[] contentCorners = new Vector3[4];
        content.GetWorldCorners(contentCorners);

        Vector3[] viewportCorners = new Vector3[4];
        viewport.GetWorldCorners(viewportCorners);

        Vector3[] targetCorners = new Vector3[4];
        target.GetWorldCorners(targetCorners);

        // For vertical scrolling (adjust Y)
        if (scrollRect.vertical)
        {
            Vector3 contentTopLeft = contentCorners[1];
            Vector3 contentBottomLeft = contentCorners[0];
            float viewportTop = viewportCorners[1].y;
            float viewportBottom = viewportCorners[0].y;
            float targetTop = targetCorners[1].y;
            float targetBottom = targetCorners[0].y;

            // Example: a viewport top at 100 and a target top at 120 give -20, which lowers the
            // content until the target's top meets the viewport's top. A target below the bottom
            // edge gets a positive offset instead. If the target is taller than the viewport,
            // aligning its top wins.
            if (targetTop > viewportTop)
            {
                offset.y = viewportTop - targetTop;
            }
            else if (targetBottom < viewportBottom)
            {
                offset.y = viewportBottom - targetBottom;
            }
        }

        // For horizontal scrolling (adjust X)
        if (scrollRect.horizontal)
        {
            Vector3 contentLeft = contentCorners[0];
            Vector3 contentRight = contentCorners[2];
            float viewportLeft = viewportCorners[0].x;
            float viewportRight = viewportCorners[2].x;
            float targetLeft = targetCorners[0].x;
            float targetRight = targetCorners[2].x;

            // Horizontal mirrors this: a target past the left edge gets a positive offset that
            // moves the content right, and one past the right edge gets a negative offset.
            if (targetLeft < viewportLeft)
            {
                offset.x = viewportLeft - targetLeft;
            }
            else if (targetRight > viewportRight)
            {
                offset.x = viewportRight - targetRight;
            }
        }

        return offset;
    }
}
