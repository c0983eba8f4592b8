/*
 * Applies the CRT effect on a camera: OnPreCull prepares it each frame and OnRenderImage hands
 * source and destination to ProcessEffect.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.PostProcessing;

[AddComponentMenu("Image Effects/CRT/Ultimate CRT")]
public class CRTEffect : BaseCRTEffect
{
    void OnPreCull()
    {
        InternalPreRender();
    }

    private void OnRenderImage(RenderTexture src, RenderTexture dest)
    {
        ProcessEffect(src, dest);
    }

}
