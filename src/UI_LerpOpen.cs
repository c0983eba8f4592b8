/*
 * Animates a UI element between a shown pose and a hidden pose using DOTween on unscaled time. The
 * shown pose is its scale and local position at Awake; the hidden pose uses startScale and adds
 * the offset startPosition. state records whether the element is shown, so repeated Show or Hide
 * calls do nothing. Each call first completes any running tween, snaps to the opposite pose, then
 * tweens. A CanvasGroup on the object, if present, is interactable only while shown, and
 * startHidden puts the element in the hidden pose at start and on each enable.
 */
using UnityEngine;
using DG.Tweening;
using Drawing;
using Unity.Mathematics;

public class UI_LerpOpen : MonoBehaviourGizmos
{
    public Vector3 startPosition = new Vector3(0, 0, 0);
    public Vector3 startScale = new Vector3(0, 0, 0);

    Vector3 rootPositon = new Vector3(0, 0, 0);
    Vector3 rootScale = new Vector3(0, 0, 0);

    Vector3 targetSize;
    Vector3 targetPosition;

    public float positionLerpTime = 1;
    public float scaleLerpTime = 1;

    public bool affectScale = true;
    public bool affectPosition = true;

    public Ease easeIn = Ease.Linear;
    public Ease easeOut = Ease.Linear;

    public float easeInAmplitude = 1;
    public float easeOutAmplitude = 1;

    CanvasGroup group;

    public bool startHidden;
    public bool hideOpposite;

    bool state;
    
    private void Awake()
    {
        // The pose set in the editor becomes the shown target, so it must be read before the
        // hidden pose is applied below.
        targetSize = transform.localScale;
        targetPosition = transform.localPosition;

        group = GetComponent<CanvasGroup>();

        rootPositon = transform.localPosition;
        rootScale = transform.localScale;

        if (startHidden == true)
        {

            if (group != null)
            {
                group.interactable = false;
            }

            if (affectScale == true)
            {
                transform.localScale = startScale;
            }

            if (affectPosition == true)
            {
                transform.localPosition = targetPosition + startPosition;
            }

            state = false;

        }
        else
        {
            state = true;
        }
    }

    private void OnEnable()
    {
        if (startHidden == true)
        {
            if (group != null)
            {
                group.interactable = false;
            }

            if (affectScale == true)
            {
                transform.localScale = startScale;
            }

            if (affectPosition == true)
            {
                transform.localPosition = targetPosition + startPosition;
            }
        }
        else
        {
            // Without startHidden, Show usually returns at once because Awake left state true; it
            // animates only if the element was hidden before being disabled.
            Show();
        }
    }

    private void OnDisable()
    {
        // Resetting state lets the next Show animate from the hidden pose that OnEnable restores.
        if (startHidden == true)
        {
            state = false;
        }

        // Completing tweens on disable jumps them to their end values instead of leaving the
        // element mid-animation.
        DG.Tweening.DOTween.Complete(transform);
    }

    public override void DrawGizmos()
    {
        if (Drawing.GizmoContext.InSelection(this))
        {
            // While the object is selected, this marks the hidden position, converted to world
            // space through the parent's transform.
            Draw.Cross((float3)transform.parent.TransformPoint(transform.localPosition + startPosition), 20, new Color(1, 0.561f, 0, 0.25f));
        }
    }

    public void Hide()
    {
        if (state == false)
		{
            return;
		}
        else
        {
            state = false;
        }

        // Completing the tweens and then snapping to the shown pose makes every hide start from
        // the same place, even if a show tween was still running.
        DG.Tweening.DOTween.Complete(transform);

        if (affectScale == true)
        {
            transform.localScale = targetSize;
        }

        if (affectPosition == true)
        {
            transform.localPosition = targetPosition;
        }

        if (affectScale == true)
        {
            // SetUpdate(true) runs the tween on unscaled time, so it still plays while
            // Time.timeScale is 0.
            transform.DOScale(startScale, scaleLerpTime).SetUpdate(true);
        }

        if (affectPosition == true)
        {
            // With hideOpposite, the element leaves by the mirrored offset: for a target of
            // (0,0,0) and a startPosition of (0,-500,0), it enters from (0,-500,0) but exits to
            // (0,500,0).
            if (hideOpposite == false)
            {
                transform.DOLocalMove((targetPosition + startPosition), positionLerpTime).SetUpdate(true).SetEase(easeOut, easeOutAmplitude, 0);
            }
            else
            {
                transform.DOLocalMove((targetPosition - startPosition), positionLerpTime).SetUpdate(true).SetEase(easeOut, easeOutAmplitude, 0);
            }
        }

        if (group != null)
        {
            group.interactable = false;
        }

    }
    public void Show()
    {
        if (state == true)
        {
            return;
        }

        if (gameObject.activeSelf == false)
        {
            // Activating the object here runs OnEnable first, which for startHidden already places
            // the element in the hidden pose.
            gameObject.SetActive(true);
        }

        state = true;

        DG.Tweening.DOTween.Complete(transform);

        if (affectScale == true)
        {
            transform.localScale = startScale;
        }

        if (affectPosition == true)
        {
            transform.localPosition = targetPosition + startPosition;
        }

        if (affectScale == true)
        {
            transform.DOScale(targetSize, scaleLerpTime).SetUpdate(true).SetEase(easeIn);
        }

        if (affectPosition == true)
        {
            transform.DOLocalMove(targetPosition, positionLerpTime).SetUpdate(true).SetEase(easeIn, easeInAmplitude, 0);
        }

        if (group != null)
        {
            // Interaction is enabled as the show tween begins, just as Hide disables it as the
            // hide tween begins.
            group.interactable = true;
        }
    }
}
