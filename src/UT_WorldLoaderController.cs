/*
 * Forwards generation parameters and level unloading requests to the WorldLoader singleton.
 */
using UnityEngine;

public class UT_WorldLoaderController : MonoBehaviour
{
    public WorldLoader.GenerationParameters generationParameters;

    public bool removePreviousLevels = false;
    public bool removeCurrentLevels = false;
    public bool removeFutureLevels = true;

    public void SendToWorldLoader()
    {
        // Generation restarts only when both removal flags are set; any other combination makes
        // this call do nothing.
        if (removeCurrentLevels && removePreviousLevels)
        {
            WorldLoader.instance.  RestartGenerationFromLevelList(generationParameters);
        }

    }

    public void UnloadPreviousLevels()
    {
        WorldLoader.instance.UnloadPreviousLevels(0);
    }

}
