/*
 * Grants every perk in the list to the player, one of each per call.
 */
using System.Collections.Generic;
using UnityEngine;


public class UT_PerkGiver : MonoBehaviour
{
    public List<Perk> perks;

    public void GivePerksToPlayer()
    {
        foreach (var perk in perks)
        {
            ENT_Player.playerObject.AddPerk(perk, 1);
        }
    }
}
