/*
 * Forwards debug actions to the player, inventory, world loader and effect singletons, one public
 * method per action.
 */
using System.Collections.Generic;
using UnityEngine;

public class UT_DebugController : MonoBehaviour
{
    public void ToggleNoclip()
    {
        ENT_Player.playerObject.noclip = !ENT_Player.playerObject.noclip;
    }

    public void GiveItem(Item_Object o)
    {
        List<Item> items  = new List<Item>();

        Item item = o.itemData.GetClone();
        // The item lands one unit along the bag's z axis with a jitter of at most 0.01 units, so
        // items given in a row don't share one exact position.
        item.bagPosition = new Vector3(0, 0, 1) + Random.insideUnitSphere * 0.01f;
        item.bagRotation = Quaternion.LookRotation(item.upDirection);

        items.Add(item);
        Inventory.instance.LoadItemsIntoBag(items);
    }

    public void TeleportPlayerToLevel(string s)
    {
        WorldLoader.instance.TeleportPlayerToTargetLevel(new string[] { s });
    }

    public void KillPlayer()
    {
        ENT_Player.playerObject.Kill("");
    }

    public void ToggleFullbright()
    {
        // These console-style handlers take an argument array, and an empty one is passed.
        FXManager.Fullbright(new string[0]);
    }

    public void ToggleMass()
    {
        DEN_DeathFloor.instance.DeathGooToggle(new string[0]);
    }
}
