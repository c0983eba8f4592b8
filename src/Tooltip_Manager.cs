/*
 * Drives a single tooltip box through static actions that Tooltip components invoke. While
 * enabled, a hover shows and sizes the box near the cursor and lose-focus hides it.
 */
using TMPro;
using UnityEngine;

public class Tooltip_Manager : MonoBehaviour
{
    public TMP_Text tipText;
    public RectTransform tipWindow;

    public static System.Action<string, Vector2> OnMouseHover;
    public static System.Action OnMouseLoseFocus;

    private void OnEnable()
    {
        OnMouseHover += ShowTip;
        OnMouseLoseFocus += HideTip;
    }

    private void OnDisable()
    {
        OnMouseHover -= ShowTip;
        OnMouseLoseFocus -= HideTip;

    }

    // Start is called before the first frame update
    void Start()
    {
        tipText.text = null;
        tipWindow.gameObject.SetActive(false);
    }

    void ShowTip(string tip, Vector2 mousePos)
    {
        tipText.text = tip;
        // Width is preferredWidth plus 6, capped at 200 with no padding. For example 120 gives 126
        // and 250 gives 200; height is preferredHeight plus 5.
        tipWindow.sizeDelta = new Vector2(tipText.preferredWidth > 200 ? 200 : tipText.preferredWidth + 6, tipText.preferredHeight + 5);
        tipWindow.gameObject.SetActive(true);
        Vector3 position = new Vector2(mousePos.x, mousePos.y);

        // Shifts the box by half its size when the cursor's anchored position lies within half a
        // box of the 0–512 or 0–344 bounds. A 126-wide box with cursor x 40 (under 63) moves right
        // by 63.
        if (OS_Manager.mousePosition.x < (tipWindow.sizeDelta.x / 2))
            position.x += (tipWindow.sizeDelta.x / 2);

        if (OS_Manager.mousePosition.x > (512) - (tipWindow.sizeDelta.x / 2))
            position.x -= (tipWindow.sizeDelta.x / 2);

        if (OS_Manager.mousePosition.y < (tipWindow.sizeDelta.y / 2))
            position.y += (tipWindow.sizeDelta.y / 2);

        if (OS_Manager.mousePosition.y > (344) - (tipWindow.sizeDelta.y / 2))
            position.y -= (tipWindow.sizeDelta.y / 2);

        tipWindow.position = position;
    }

    void HideTip()
    {
        tipText.text = null;
        tipWindow.gameObject.SetActive(false);
    }
}
