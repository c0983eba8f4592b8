/*
 * Counts a perk's removeTime down while unpaused, shows the remaining fraction on the perk's bar,
 * plays a sound at the halfway point and removes the perk from the player once the time reaches
 * zero.
 */
using UnityEngine;

public class PerkModule_RemovalTimer : PerkModule
{
    private float startTime;

    public float removeTime;

    private bool halfWayTick;

    private bool hasRemoved = false;

    public override void Initialize(Perk p)
    {
        base.Initialize(p);
        // startTime keeps the full duration because removeTime itself is counted down. With 30
        // seconds, the bar reads 0.5 at 15 seconds left.
        startTime = removeTime;
    }

    public override void Update()
    {
        base.Update();
        if (!CL_GameManager.gMan.isPaused)
        {
            removeTime -= Time.deltaTime;
            DebugMenu.UpdateDebugText.Invoke("perkremoval:" + perk.id, "Removing Perk - " + perk.id + " :" + removeTime.ToString());
            perk.SetBarValue(removeTime / startTime);
            // The flags make the halfway sound and the removal each happen only once.
            if (removeTime <= (startTime / 2f) && !halfWayTick)
            {
                halfWayTick = true;
                ENT_Player.playerObject.clipHandler.PlaySound("perk:timerhalf");
            }

            if (removeTime <= 0 && !hasRemoved)
            {
                hasRemoved = true;
                ENT_Player.playerObject.clipHandler.PlaySound("perk:loss");
                perk.RemoveFromPlayer();
                DebugMenu.DeleteDebugText.Invoke("perkremoval:" + perk.id);
            }
        }
    }
}
