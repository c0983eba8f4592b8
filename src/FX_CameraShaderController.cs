/*
 * Sets the attached camera's depth texture mode from useDepthTexture, in edit mode as well as play
 * mode, and hands the camera to FXManager.CameraFX before each render when useCameraFX is on.
 * RefreshDepthTexture runs on start, on every inspector change and, in play mode only, whenever
 * the settings raise SettingsRefreshUpdate; OnDestroy removes that handler so a destroyed
 * controller is not called.
 */
using Drawing;
using UnityEngine;

[ExecuteInEditMode]
public class FX_CameraShaderController : MonoBehaviour
{
    #region Declarations
    private Camera cam;
    public bool useCameraFX = false;
    public bool useDepthTexture = false;
    #endregion

    #region Main
    private void Start()
    {
        if (cam == null)
        {
            cam = gameObject.GetComponent<Camera>();
        }

        RefreshDepthTexture();

        if (Application.isPlaying)
            SettingsManager.SettingsRefreshUpdate += RefreshDepthTexture;
    }

    private void OnDestroy()
    {
        if (Application.isPlaying)
            SettingsManager.SettingsRefreshUpdate -= RefreshDepthTexture;
    }

    private void OnValidate()
    {
        if (cam == null)
        {
            cam = gameObject.GetComponent<Camera>();
        }

        RefreshDepthTexture();
    }

    private void RefreshDepthTexture()
    {
        // In play mode the debugCamDepthDisable setting overrides useDepthTexture; the null check
        // lets this run before settings exist.
        if (Application.isPlaying && SettingsManager.settings != null && SettingsManager.settings.debugCamDepthDisable)
        {
            cam.depthTextureMode = DepthTextureMode.None;
            return;
        }

        if (useDepthTexture)
            cam.depthTextureMode = DepthTextureMode.Depth;
        else
            cam.depthTextureMode = DepthTextureMode.None;
    }

    private bool IsUsingDepthTexture()
    {
        if (cam == null)
        {
            cam = gameObject.GetComponent<Camera>();
        }

        return cam.depthTextureMode == DepthTextureMode.Depth;
    }
    private void OnPreRender()
    {
        if (useCameraFX)
        {
            FXManager.CameraFX(cam);
        }
    }
    #endregion
}
