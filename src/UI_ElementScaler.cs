/*
 * Scales a RectTransform between minScale and maxScale according to screen width, in edit mode as
 * well as play mode. Start applies the scale once, and Update reapplies it whenever the screen
 * size changes.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteAlways]
public class UI_ElementScaler : MonoBehaviour
{
    [Header("Scale Settings")]
    [Tooltip("Minimum scale factor for the UI element.")]
    public float minScale = 0.8f;

    [Tooltip("Maximum scale factor for the UI element.")]
    public float maxScale = 1.2f;

    [Header("Resolution Settings")]
    [Tooltip("Minimum window width resolution.")]
    public float minResolution = 800f;

    [Tooltip("Maximum window width resolution.")]
    public float maxResolution = 1920f;

    private RectTransform rectTransform;
    private Vector2 lastWindowSize;

    void Start()
    {
        rectTransform = GetComponent<RectTransform>();
        UpdateScale();
    }

    private void Update()
    {
            Vector2 currentWindowSize = new Vector2(Screen.width, Screen.height);

            if (currentWindowSize != lastWindowSize)
            {
                UpdateScale();
                lastWindowSize = currentWindowSize;
            }
    }

    void UpdateScale()
    {
        // Example with the defaults: a width of 1360 stays 1360 after clamping, gives (1360 - 800)
        // / 1120 = 0.5, and Lerp(0.8, 1.2, 0.5) yields 1.0; widths at or below 800 give 0.8, and
        // widths at or above 1920 give 1.2.
        float currentResolution = Mathf.Clamp(Screen.width, minResolution, maxResolution);

        float scaleFactor = (currentResolution - minResolution) / (maxResolution - minResolution);

        float newScale = Mathf.Lerp(minScale, maxScale, scaleFactor);

        rectTransform.localScale = new Vector3(newScale, newScale, 1f);
    }
}
