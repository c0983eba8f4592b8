/*
 * Turns off the player's noclip and god mode and the full-bright effect.
 */
using UnityEngine;

public class UT_StopCheats : MonoBehaviour
{
    public void StopCheats()
    {
        ENT_Player.playerObject.noclip = false;
        ENT_Player.playerObject.SetGodMode(false);
        FXManager.fullBright = false;
    }
}
