/*
 * Base perk module holding its owning perk, with overridable hooks for when the perk is added and
 * for every frame. The subclasses add cloned items to the bag once, drop tagged items each frame,
 * or set the death floor's speed multiplier.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


[Serializable]
public class PerkModule
{
    public string name;

    //For reference from within the module.
    internal Perk perk;

    public virtual void Initialize(Perk p)
    {
        perk = p;
    }

    //When the perk is added to the stack
    public virtual void AddModule()
    {
    }

    //Per frame
    public virtual void Update()
    {
    }
}

/// <summary>
/// Runs once: clones each listed item and places it at (0, 0, 1) with a jitter up to 0.01 and an
/// upright rotation. It loads the clones with their stored values, then removes itself from the
/// perk.
/// </summary>
public class PerkModule_ItemAdder : PerkModule
{
    public List<Item_Object> itemsToAdd;

    public override void AddModule()
    {
        base.AddModule();

        Debug.Log("Adding items into inventory - " + perk.name);

        foreach(Item_Object o in itemsToAdd)
        {
            if (o != null)
            {
                Debug.Log(o.name);
            }
        }

        List<Item> adding = new List<Item>();

        foreach (Item_Object io in itemsToAdd)
        {
            if (io == null)
            {
                continue;
            }

            Item curClone = io.itemData.GetClone();

            curClone.bagPosition = new Vector3(0, 0, 1) + UnityEngine.Random.insideUnitSphere * 0.01f;

            curClone.bagRotation = Quaternion.LookRotation(curClone.upDirection);

            adding.Add(curClone);
        }

        Inventory.instance.LoadItemsIntoBag(adding);

        perk.RemoveModule(this);
    }
}

public class PerkModule_ItemRemover : PerkModule
{
    public string itemTagToRemove;

    /// <summary>
    /// Each frame, removes at most one item with the tag, dropping it from the hand holding it or
    /// out of the bag at the player's position.
    /// </summary>
    public override void Update()
    {
        base.Update();

        {
            Item i = Inventory.instance.GetItemByTag(itemTagToRemove);
            if (i != null)
            {
                if(i.GetHandItem() != null)
                {
                    Inventory.instance.DropItemFromHand(ENT_Player.playerObject.transform.position, 
                        i.GetHandItem().hand.id);
                }
                else
                {
                    Inventory.instance.DropItemIntoWorld(i, ENT_Player.playerObject.transform.position);
                }
            }

        }
    }
}

public class PerkModule_MassController : PerkModule
{
    public float massMult;

    /// <summary>
    /// Reapplies the multiplier every frame for as long as a death floor exists.
    /// </summary>
    public override void Update()
    {
        base.Update();

        if (DEN_DeathFloor.instance != null)
        {
            DEN_DeathFloor.instance.SetUpdateSpeedMultiplier(massMult);
        }
    }
}
