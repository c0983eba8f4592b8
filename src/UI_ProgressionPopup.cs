/*
 * Shows an icon-and-text card that can slide in from an offset, pulse, hold and slide back out.
 * Popup queues that animation as a coroutine. UpdateInformation on its own sets the content
 * without moving the card.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;
using Drawing;


public class UI_ProgressionPopup : MonoBehaviourGizmos
{
    public Image icon;
    public TMP_Text text;
    public bool animateOnPopup = true;
    public Vector2 hidePositionOffset;
    private Vector2 rootPositon = Vector2.zero;
    private bool showingAnimation = false;
    public float openSpeed = 1;
    public float holdTime = 2;

    private RectTransform rectTransform;

    private void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
        // The anchored position at Awake is the shown position. The hidden position is that plus
        // hidePositionOffset.
        rootPositon = rectTransform.anchoredPosition;
        if (animateOnPopup)
        {
            rectTransform.anchoredPosition = rootPositon + hidePositionOffset;
        }
    }

    public void Popup(Sprite i, string title, string desc)
    {
        StartCoroutine(PopupAnimation(i, title, desc));
    }


    System.Collections.IEnumerator PopupAnimation(Sprite i, string title, string desc)
    {
        // Waits one frame at a time until the running animation ends. The flag is set again before
        // the next yield, so popups that are waiting play one after another.
        if (showingAnimation)
        {
            while (showingAnimation)
            {
                yield return null;
            }
        }

        UpdateInformation(i, title, desc);

        showingAnimation = true;

        // Slides and waits use unscaled time. With openSpeed 1 and holdTime 2, a popup takes 4
        // seconds even while the game is paused.
        rectTransform.DOAnchorPos(rootPositon, openSpeed).SetUpdate(true);
        yield return new WaitForSecondsRealtime(openSpeed);
        transform.DOPunchScale(Vector3.one * 0.05f, 0.5f, 3, 1.2f);
        yield return new WaitForSecondsRealtime(holdTime);
        rectTransform.DOAnchorPos(rootPositon + hidePositionOffset, openSpeed).SetUpdate(true);
        yield return new WaitForSecondsRealtime(openSpeed);

        showingAnimation = false;
    }

    public void UpdateInformation(Sprite i, string title, string desc)
    {
        icon.sprite = i;
        // The title is uppercased at size 20, and the description is shown in grey on the next
        // line.
        text.text = "<size=20>" + title.ToUpper() + "</size>\n<color=grey>" + desc + "</color>";
    }

    public override void DrawGizmos()
    {
        // While this object is selected in the editor, draws a cross where the card's current
        // world position plus hidePositionOffset lands.
        if (GizmoContext.InSelection(this))
        {
            if(rectTransform == null)
            {
                rectTransform = GetComponent<RectTransform>();
            }
            Draw.Cross((Vector3)rectTransform.position + (Vector3)hidePositionOffset, 20, new Color(1, 0.561f, 0, 0.25f));
        }
    }
}
