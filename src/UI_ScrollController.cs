/*
 * Moves a ScrollRect by one viewport at a time, either jumping to the target or easing there in a
 * coroutine. The public methods pick the axis. The per-axis methods turn the viewport size into a
 * normalized step and clamp the target, and the ScrollTo methods apply it. Both axes share one
 * coroutine field, so a new smooth scroll stops the one already running.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(ScrollRect))]
public class UI_ScrollController : MonoBehaviour
{
    [Header("Assign your ScrollRect here (or via GetComponent).")]
    [SerializeField]
    private ScrollRect scrollRect;

    [Header("Smooth Scrolling Options")]
    [Tooltip("Enable or disable smooth scrolling (lerping).")]
    public bool useSmoothScrolling;

    [Tooltip("Controls the speed of the smooth scroll (larger = faster).")]
    public float scrollSpeed = 5f;

    private Coroutine scrollCoroutine;

    /// <summary>
    /// Runs in the editor when the component is added or reset, and fills the field from the
    /// required ScrollRect.
    /// </summary>
    private void Reset()
    {
        // If ScrollRect not assigned in the Inspector, 
        // automatically assign it if found on the same GameObject.
        if (scrollRect == null)
        {
            scrollRect = GetComponent<ScrollRect>();
        }
    }

    /// <summary>
    /// Scroll to the next page in the direction the ScrollRect is configured for.
    /// </summary>
    public void ScrollToNextPage()
    {
        // Both public methods do nothing until a ScrollRect is assigned.
        if (scrollRect == null)
        {
            return;
        }

        // Check orientation using horizontal/vertical
        if (scrollRect.vertical)
        {
            ScrollNextPageVertical();
        }
        else if (scrollRect.horizontal)
        {
            ScrollNextPageHorizontal();
        }
    }

    /// <summary>
    /// Scroll to the previous page in the direction the ScrollRect is configured for.
    /// </summary>
    public void ScrollToPreviousPage()
    {
        if (scrollRect == null)
        {
            return;
        }

        if (scrollRect.vertical)
        {
            ScrollPreviousPageVertical();
        }
        else if (scrollRect.horizontal)
        {
            ScrollPreviousPageHorizontal();
        }
    }

    #region Vertical
    private void ScrollNextPageVertical()
    {
        // Content height
        float contentHeight = scrollRect.content.rect.height;

        // One page height (viewport height)
        float pageHeight = scrollRect.viewport.rect.height / contentHeight;

        // Vertical normalized position is 1 at the top, so the next page subtracts the step. From
        // 1 the target is 0.75, and near 0 the clamp stops at the bottom.
        float target = scrollRect.verticalNormalizedPosition - pageHeight;
        target = Mathf.Clamp01(target);

        ScrollToVerticalPosition(target);
    }

    private void ScrollPreviousPageVertical()
    {
        float contentHeight = scrollRect.content.rect.height;
        float pageHeight = scrollRect.viewport.rect.height / contentHeight;

        // Adds a page to move back toward the top, clamped at 1.
        float target = scrollRect.verticalNormalizedPosition + pageHeight;
        target = Mathf.Clamp01(target);

        ScrollToVerticalPosition(target);
    }

    private void ScrollToVerticalPosition(float targetPosition)
    {
        if (useSmoothScrolling)
        {
            // Stopping the running coroutine keeps two scrolls from fighting over the position.
            if (scrollCoroutine != null)
            {
                StopCoroutine(scrollCoroutine);
            }
            scrollCoroutine = StartCoroutine(SmoothScrollVertical(targetPosition));
        }
        else
        {
            scrollRect.verticalNormalizedPosition = targetPosition;
        }
    }
    #endregion

    #region Horizontal
    private void ScrollNextPageHorizontal()
    {
        // Content width
        float contentWidth = scrollRect.content.rect.width;

        // One page width (viewport width)
        float pageWidth = scrollRect.viewport.rect.width / contentWidth;

        // Horizontal position grows toward the right, so the next page adds the step, unlike the
        // vertical case.
        float target = scrollRect.horizontalNormalizedPosition + pageWidth;
        target = Mathf.Clamp01(target);

        ScrollToHorizontalPosition(target);
    }

    private void ScrollPreviousPageHorizontal()
    {
        float contentWidth = scrollRect.content.rect.width;
        float pageWidth = scrollRect.viewport.rect.width / contentWidth;

        float target = scrollRect.horizontalNormalizedPosition - pageWidth;
        target = Mathf.Clamp01(target);

        ScrollToHorizontalPosition(target);
    }

    private void ScrollToHorizontalPosition(float targetPosition)
    {
        if (useSmoothScrolling)
        {
            if (scrollCoroutine != null)
            {
                StopCoroutine(scrollCoroutine);
            }
            scrollCoroutine = StartCoroutine(SmoothScrollHorizontal(targetPosition));
        }
        else
        {
            scrollRect.horizontalNormalizedPosition = targetPosition;
        }
    }
    #endregion

    /// <summary>
    /// Eases toward the target for about one second of scaled time, then snaps exactly onto it.
    /// </summary>
    private IEnumerator SmoothScrollVertical(float targetPos)
    {
        float startPos = scrollRect.verticalNormalizedPosition;
        float elapsed = 0f;

        // Duration to lerp over
        while (elapsed < 1f)
        {
            elapsed += Time.deltaTime;
            // Each frame closes deltaTime times scrollSpeed of the remaining gap. At 60 fps with
            // scrollSpeed 5, that is about 8% per frame.
            float newPos = Mathf.Lerp(scrollRect.verticalNormalizedPosition, targetPos, Time.deltaTime * scrollSpeed);
            scrollRect.verticalNormalizedPosition = newPos;
            yield return null;
        }

        scrollRect.verticalNormalizedPosition = targetPos;
        // Clearing the field records that no scroll is running, so the next call has nothing to
        // stop.
        scrollCoroutine = null;
    }

    /// <summary>
    /// Uses the same easing as the vertical version, on the horizontal axis.
    /// </summary>
    private IEnumerator SmoothScrollHorizontal(float targetPos)
    {
        float startPos = scrollRect.horizontalNormalizedPosition;
        float elapsed = 0f;

        // Duration to lerp over
        while (elapsed < 1f)
        {
            elapsed += Time.deltaTime;
            float newPos = Mathf.Lerp(scrollRect.horizontalNormalizedPosition, targetPos, Time.deltaTime * scrollSpeed);
            scrollRect.horizontalNormalizedPosition = newPos;
            yield return null;
        }

        scrollRect.horizontalNormalizedPosition = targetPos;
        scrollCoroutine = null;
    }
}
