/*
 * Food that restores grip. Use plays the eating animation once and marks the item used. Eat adds
 * grip strength, swaps the item to its used asset, optionally applies a buff and records stats.
 * FinishEating ends the window in which the item can't be dropped.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class HandItem_Food : HandItem
{
    public float gripAmountAdded = 10f;

    public Item_Object usedObject;
    bool inUse;

    public bool useBuff;
    public BuffContainer buff;
    
    void Start()
    {

    }

    void Update()
    {
    }

    public override void Initialize(Item i, ENT_Player.Hand h)
    {
        base.Initialize(i, h);

        // An already-eaten item shows its empty state as soon as it is equipped.
        if (used)
            anim.SetBool("Empty", true);
    }

    public void Eat()
    {
        hand.GetPlayer().AddGripStrength(gripAmountAdded);

        item.SetUsed(true);
        item.SetItemAsset(usedObject);

        if (useBuff)
        {
            buff.Initialize();

            CL_GameManager.gMan.localPlayer.Buff(buff);
        }

        UpdateStats();
    }

    public override void Use()
    {
        base.Use();

        if (used)
        {
            anim.SetBool("Empty", true);
        }
        else
        {
            anim.SetTrigger("Eat");
            anim.SetBool("Empty", true);

            used = true;
            inUse = true;
        }
    }

    public void FinishEating()
    {
        inUse = false;
    }

    public override bool CanDrop()
    {
        // Dropping is blocked only between Use and FinishEating.
        return !inUse;
    }
}
