/*
 * CRT effect driven from camera post-render rather than OnRenderImage. It prepares on pre-cull,
 * and when the base creates no texture it falls back to a screen-sized one with no depth buffer.
 * The post-render texture is then processed with a null destination.
 */
using UnityEngine;
using DG.Tweening;

[AddComponentMenu("Image Effects/CRT/Ultimate CRT (standalone)")]
public class StandaloneCRTEffect : BaseCRTEffect
{
    void OnPreCull()
    {
        InternalPreRender();
    }

    protected override RenderTexture CreateCameraTexture(RenderTexture currentCameraTexture)
    {
        var baseTexture = base.CreateCameraTexture(currentCameraTexture);
        if (baseTexture != null)
            return baseTexture;

        return new RenderTexture(Screen.width, Screen.height, 0);
    }

    protected override void OnCameraPostRender(Texture texture)
    {
        ProcessEffect(texture, null);
    }

}
