using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A perk the player holds. ENT_Player.AddPerk keeps an instantiated copy, initializes it and
/// updates it every frame. Its buffs go into the player's curBuffs, scaled by the stack count, and
/// its modules run beside them; ClearPerkEffects takes the buffs away again.
/// </summary>
[CreateAssetMenu(fileName = "New Perk", menuName = "White Knuckle/Perk")]
public class Perk : ScriptableObject
{
    public enum PerkPool { regular, unstable }

    public string id;
    public string title;
    [TextArea]
    public string description;
    public Sprite icon;
    public Sprite perkCard;
    public Sprite perkFrame;
    public int cost;
    public PerkPool spawnPool;
    // The current number of stacks; AddPerk sets it right after Initialize.
    public int stackAmount = 1;
    // A perk the player holds this many times is no longer offered. 0 means no limit.
    public int maxStacks;

    public List<BuffContainer> buffs = new List<BuffContainer>();

    [SerializeReference]
    public List<PerkModule> modules = new List<PerkModule>();

    ENT_Player player;
    float barValue = 1;

    /// <summary>
    /// Applies the buffs and initializes the modules; the first stack runs AddModule once.
    /// </summary>
    public void Initialize(ENT_Player p)
    {
        player = p;
        foreach (BuffContainer b in buffs)
        {
            // Containers without an id take the perk's, so ClearPerkEffects can find them by id.
            if (string.IsNullOrEmpty(b.id))
            {
                b.id = id;
            }
            b.Initialize();
            player.curBuffs.AddBuff(b);
        }
        foreach (PerkModule m in modules)
        {
            m.Initialize(this);
        }
        AddModules();
    }

    /// <summary>
    /// Per frame: the buffs follow the stack count, then every module updates.
    /// </summary>
    public void Update()
    {
        foreach (BuffContainer b in buffs)
        {
            b.SetMultiplier(stackAmount);
        }
        // From the end, so a module can remove itself.
        for (int i = modules.Count - 1; i >= 0; i--)
        {
            modules[i].Update();
        }
    }

    public bool CanSpawn()
    {
        if (maxStacks <= 0 || ENT_Player.playerObject == null)
        {
            return true;
        }
        Perk held = ENT_Player.playerObject.GetPerk(id);
        return held == null || held.stackAmount < maxStacks;
    }

    public void AddStack(int amount)
    {
        stackAmount += amount;
        for (int i = 0; i < amount; i++)
        {
            AddModules();
        }
    }

    /// <summary>
    /// Losing the last stack removes the perk from the player.
    /// </summary>
    public void RemoveStack(int amount)
    {
        stackAmount -= amount;
        if (stackAmount <= 0)
        {
            RemoveFromPlayer();
        }
    }

    public int GetStackAmount()
    {
        return stackAmount;
    }

    public void RemoveFromPlayer()
    {
        player.RemovePerk(this);
    }

    /// <summary>
    /// Takes this perk's buffs off the player. Removal is by id, so copies that a loaded save put
    /// back go too.
    /// </summary>
    public void ClearPerkEffects()
    {
        foreach (BuffContainer b in buffs)
        {
            player.curBuffs.RemoveBuffContainer(b.id);
        }
    }

    public void RemoveModule(PerkModule module)
    {
        modules.Remove(module);
    }

    public void SetBarValue(float value)
    {
        barValue = value;
    }

    public float GetBarValue()
    {
        return barValue;
    }

    /// <summary>
    /// True while the player holds this perk.
    /// </summary>
    public bool IsActive()
    {
        return player != null && player.perks.Contains(this);
    }

    // From the end, so a module can remove itself in AddModule.
    void AddModules()
    {
        for (int i = modules.Count - 1; i >= 0; i--)
        {
            modules[i].AddModule();
        }
    }

    [Serializable]
    public class PerkSaveData
    {
        public string id;
        public int stackAmount;

        public static PerkSaveData GetPerkSaveData(Perk perk)
        {
            PerkSaveData data = new PerkSaveData();
            data.id = perk.id;
            data.stackAmount = perk.stackAmount;
            return data;
        }

        public static void SetPerkSaveData(Perk perk, PerkSaveData data)
        {
            perk.stackAmount = data.stackAmount;
        }
    }
}
