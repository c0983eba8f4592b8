// Stand-in for the Ultimate CRT image effect's BaseCRTEffect (a camera image effect; nothing is drawn) (the asset can't be had here).
using UnityEngine;

public abstract partial class BaseCRTEffect : MonoBehaviour
{
    protected void InternalPreRender()
    {
    }

    // Would draw the CRT look of src into dest (null: the screen).
    protected void ProcessEffect(Texture src, RenderTexture dest)
    {
    }

    // The texture the camera renders into: the one it already has, if any.
    protected virtual RenderTexture CreateCameraTexture(RenderTexture currentCameraTexture) => currentCameraTexture;

    protected virtual void OnCameraPostRender(Texture texture)
    {
    }
}
