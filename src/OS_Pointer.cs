/*
 * Software cursor image for the computer screen. OS_Manager moves its transform, and while the
 * computer is under control Update clamps the anchored position into the min/max rectangle.
 * Initialize must run first, because Update reads os.
 */
using UnityEngine;
using UnityEngine.UI;

public class OS_Pointer : MonoBehaviour
{
    OS_Manager os;

    public Vector2 maxPosition;
    public Vector2 minPosition;

    RectTransform rectTransform;
    Image cursorImage;

    /// <summary>
    /// Called from OS_Manager.Awake; caches the components that SetSprite and GetImage use.
    /// </summary>
    public void Initialize(OS_Manager o)
	{
        os = o;
        rectTransform = GetComponent<RectTransform>();
        cursorImage = GetComponent<Image>();
    }

    // Update is called once per frame
    void Update()
    {
        if (!os.canControl)
            return;

        //Keep cursor clamped inside of the screen
        Vector2 clampedPosition = rectTransform.anchoredPosition;
        clampedPosition.x = Mathf.Clamp(clampedPosition.x, minPosition.x, maxPosition.x);
        clampedPosition.y = Mathf.Clamp(clampedPosition.y, minPosition.y, maxPosition.y);
        rectTransform.anchoredPosition = clampedPosition;
    }

    public void SetSprite(Sprite s)
    {
        cursorImage.sprite = s;
    }

    public Image GetImage()
    {
        return cursorImage;
    }
}
