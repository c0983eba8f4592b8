/*
 * Passes a named event to the module of the gamemode that is currently active.
 */
using UnityEngine;

public class UT_GamemodeEventController : MonoBehaviour
{
    public void RunEvent(string s)
    {
        CL_GameManager.GetCurrentGamemode().gamemodeModule.RunEvent(s);
    }
}
