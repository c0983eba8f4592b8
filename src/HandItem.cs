/*
 * Base behaviour for an item held in a player's hand. Initialize binds it to its inventory Item
 * and hand and caches child hand sprites. Subclasses override Use, StopUse, Activate, CanDrop and
 * the aim-circle hooks. UpdateStats records one use in session statistics and progression.
 */
using System.Collections.Generic;
using UnityEngine;

public class HandItem : MonoBehaviour
{
    [HideInInspector]
    public Item item;
    [HideInInspector]
    public ENT_Player.Hand hand;
    public bool active;
    public bool used;
    public Animator anim;
    public bool canUseWhileHanging = true;
    public bool useAimCircle;
    public List<string> useStats;
    Hand_SpriteController[] handSprites;

    public virtual void Initialize(Item i, ENT_Player.Hand h)
    {
        item = i;
        // used starts from the Item's own flag, not false.
        used = i.used;
        hand = h;

        // SetHandColor reads this array, so Initialize must run before it.
        handSprites = gameObject.GetComponentsInChildren<Hand_SpriteController>();
    }

    public virtual void Use()
    {
        if (!canUseWhileHanging)
        {
            if (hand.GetPlayer().IsHanging())
            {
                return;
            }
        }
    }

    public virtual void StopUse()
    {
        if (!canUseWhileHanging)
        {
            if(hand.GetPlayer().IsHanging())
            {
                return;
            }
        }
    }

    /// <summary>
    /// Each name in useStats gets +1 as an int session stat. The item's progression stat then rises
    /// by one and unlocks are checked again.
    /// </summary>
    internal virtual void UpdateStats()
    {
        item.IsUnlocked();

        foreach (string s in useStats)
        {
            StatManager.sessionStats.UpdateStatistic(s, 1, StatManager.Statistic.DataType.Int, StatManager.Statistic.ModType.Add);
        }

        item.UpdateProgressionStat(1);
        CL_ProgressionManager.UpdateUnlocks();
    }

    public virtual bool ShowAimCircle()
    {
        return useAimCircle;
    }

    public virtual RaycastHit GetAimCircleHit()
    {
        return new RaycastHit();
    }

    public void SetHandColor(Color c)
    {
        if (handSprites.Length == 0)
            return;

        foreach(Hand_SpriteController h in handSprites)
        {
            h.SetColor(c);
        }
    }

    private void OnEnable()
    {
        
    }

    void Start()
    {
    }
    
    void Update()
    {
        
    }

    public virtual bool CanDrop()
    {
        return true;
    }

    /// <summary>
    /// Asks the owning inventory to destroy whatever is in this hand's slot, keyed by hand id.
    /// </summary>
    public virtual void RemoveItem()
    {
        item.inventory.DestroyItemInHand(hand.id);
    }

    public virtual void Activate()
    {
       
    }

    internal void Execute(Inventory inventory)
    {
    }
}
