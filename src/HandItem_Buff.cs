/*
 * A consumable that works in two stages. Use plays the animation, camera shake, sound and useEvent
 * once. Activate initializes the main buff and any secondary buffs, applies them to the local
 * player and records stats.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class HandItem_Buff : HandItem
{
    public BuffContainer buff;
    public bool useSecondaryBuffs;
    public List<BuffContainer> secondaryBuffs;
    public AudioClip audioClip;
    public float audioVolume;
    public UnityEvent useEvent;

    private void OnEnable()
    {
        used = false;
    }

    public override void Use()
    {
        base.Use();

        // Only the first Use after enabling does anything; later calls return until OnEnable
        // clears used.
        if (used)
            return;

        used = true;
        anim.SetTrigger("Use");

        CL_CameraControl.Shake.Invoke(0.015f);

       if(audioClip != null)
            AudioManager.PlaySound(audioClip, transform.position, audioVolume);

        useEvent.Invoke();
    }
    public override void Activate()
    {
        CL_CameraControl.Shake.Invoke(0.115f);
        buff.Initialize();

        //Apply buff
        CL_GameManager.gMan.localPlayer.Buff(buff);

        if (useSecondaryBuffs)
        {
            foreach(BuffContainer b in secondaryBuffs)
            {
                b.Initialize();
                CL_GameManager.gMan.localPlayer.Buff(b);
            }
        }

        UpdateStats();
    }

    public override bool CanDrop()
    {
        return !used;
    }
}
