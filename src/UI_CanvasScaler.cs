/*
 * Drives a CanvasScaler's scale factor from screen width, a response curve and the player's UI
 * scale setting, recomputed every frame so that a resized window takes effect at once.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(CanvasScaler))]
public class UI_CanvasScaler : MonoBehaviour
{
    private CanvasScaler canvasScaler;

    [Header("Scale Settings")]
    [Tooltip("Minimum scale factor for UI elements.")]
    public float minScale = 0.8f;
    
    [Tooltip("Maximum scale factor for UI elements.")]
    public float maxScale = 1.2f;

    [Header("Resolution Settings")]
    [Tooltip("Minimum screen width resolution.")]
    public float minResolution = 800f;  // Minimum width resolution
    
    [Tooltip("Maximum screen width resolution.")]
    public float maxResolution = 1920f;  // Maximum width resolution

    public AnimationCurve scaleCurve;
    private float currentScale = 1f;


    private void Start() {
        canvasScaler = GetComponent<CanvasScaler>();
        // Constant pixel size mode lets this script set scaleFactor directly.
        canvasScaler.uiScaleMode = CanvasScaler.ScaleMode.ConstantPixelSize;
        // The setting is read once here, because the event subscription only fires on later
        // changes.
        Refresh();

        UpdateScale();
    }

    private void Update() {
        UpdateScale();
    }

    private void UpdateScale() {
        // Example: width 1360 in the 800 to 1920 range gives (1360-800)/1120 = 0.5. With a linear
        // curve, that lerps to 1.0 between 0.8 and 1.2, which is then multiplied by the UI scale
        // setting.
        float resolutionFactor = (Mathf.Clamp(Screen.width, minResolution, maxResolution) - minResolution) / (maxResolution - minResolution);
        resolutionFactor = scaleCurve.Evaluate(resolutionFactor);
        float finalScale = Mathf.Lerp(minScale, maxScale, resolutionFactor) * currentScale;
        // Screens wider than 2.5:1, such as 5120x1440 at about 3.6:1, get a further 0.6 factor.
        if((float)Screen.width/(float)Screen.height > 2.5f) { finalScale*=0.6f; }
        canvasScaler.scaleFactor = finalScale;
    }

    private void OnEnable() {
        SettingsManager.SettingsRefreshUpdate += Refresh;
    }

    private void OnDisable() {
        SettingsManager.SettingsRefreshUpdate -= Refresh;
    }

    private void Refresh() {
        currentScale = SettingsManager.settings.UIScale;
    }
}
