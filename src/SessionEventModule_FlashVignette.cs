/*
 * Session event module that flashes the UI vignette named by vignetteID, first applying a random
 * custom sprite and a custom colour when those are enabled. Initialize calls Activate, so the
 * flash fires as soon as the module is set up and again on each later Activate.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class SessionEventModule_FlashVignette : SessionEventModule
{
    public string vignetteID;

    public bool useCustomSprite;
    public List<Sprite> customSprites;
    public bool useCustomColor;
    public Color customColor = Color.white;

    public override void Initialize(SessionEvent s)
    {
        base.Initialize(s);
        Activate();
    }

    public override void Activate()
    {
        base.Activate();
        Play();
    }

    public void Play()
    {
        if (useCustomSprite)
            CL_UIManager.instance.SetVignetteImage(
                vignetteID,
                customSprites[UnityEngine.Random.Range(0, customSprites.Count)]
            );
        if (useCustomColor)
            CL_UIManager.instance.SetVignetteColor(vignetteID, customColor);
        CL_UIManager.instance.FlashVignette(vignetteID);
    }
}
