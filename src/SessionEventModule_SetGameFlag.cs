/*
 * Sets one game flag with the configured state, data and save option as soon as the module is
 * initialized.
 */
using UnityEngine;

[System.Serializable]
public class SessionEventModule_SetGameFlag : SessionEventModule
{
    public string gameFlagID;
    public bool gameFlagState = true;
    public string data;
    public bool saveFlag;

    public override void Initialize(SessionEvent s)
    {
        base.Initialize(s);
        CL_GameManager.SetGameFlag(gameFlagID, gameFlagState, data, saveFlag);
    }
}
