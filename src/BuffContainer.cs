using System.Collections.Generic;
using UnityEngine;



// Container to link with gamedesigner to mod / add new attributes once the foundation is set
[System.Serializable]
public class BuffContainer
{
    [System.Serializable]
    public class Buff
    {
        public string id; // name tag
        public float maxAmount; // full life buff value
        [HideInInspector] public float amount; // value for buff

    }
    public string id; // the name to reference it for any script
    public string desc; // desc of what the perk does
    public List<Buff> buffs;

    public float loseRate = 0.1f; // how quickly the buff rate with lose, they should probably all average out the same

    public bool loseRateEffectedByPerks = true;

    public float buffTime = 1; // dont touch fr
    public bool loseOverTime = true; // pretty cool, lets a buff have no down time when hit for spell / stuff like that

    public float multiplier = 1; // helps scale new passive actions

    // helps with combo animation timing
    public void Initialize()
    {
        buffTime = 1;
        multiplier = 1;
    }
    public bool Update()
    {
        if (loseOverTime)
        {
            // Clamped to at least 0.1, so the addLoseRate buff can slow the fade but never stop or
            // reverse it. For example, -0.5 gives 0.5 and -2 gives 0.1.
            float loss = Mathf.Max(1 + ENT_Player.playerObject.curBuffs.GetBuff("addLoseRate"), 0.1f);
            // With loseRate 0.1 and a factor of 1, buffTime falls from 1 to 0 in 10 seconds.
            buffTime -= Time.deltaTime * loseRate * loss;
        }
        foreach (Buff buff in buffs)
        {
            // Amount scales linearly with buffTime, so at 0.25 it is a quarter of maxAmount. Lerp
            // clamps, so once buffTime drops below zero the amount is 0.
            buff.amount = Mathf.Lerp(buff.maxAmount, 0, 1 - buffTime);
        }

        if (buffTime < 0)
        {
            return true;
        }

        return false;
    }
    public float GetMultiplier()
    {
        return multiplier;
    }

    public void SetMultiplier(float m)
    {
        multiplier = m;
    }
}
