/*
 * Hurts the player for holding a grip past maxHoldTime. While any hand holds, damageTime counts
 * down and rearms every damageRate seconds, marking the damage frames. Past maxHoldTime the hands
 * shake. On a damage frame the player takes damage and each hand gains handStrainDamage through
 * AddGripStrength; damageSound and damageEvent fire, and with dropOnDamage every hand gets
 * dropGripWait added and is dropped. Hold time is tracked per hand in handHoldTime, kept by
 * Interact and StopInteract, or with useTotalHoldTime as one shared total that can drain while
 * unheld.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class CL_Handhold_Damage : CL_Handhold
{
    public float damage = 1f;
    public string damageType = "handhold-sharp";
    public float maxHoldTime = 0;
    /// <summary>
    /// Starts at zero, so the first held frame is a damage frame, and it keeps its value across
    /// releases.
    /// </summary>
    float damageTime = 0;
    public bool dropOnDamage;

    public float handStrainDamage = 1f;
    public float damageRate = 1f;
    public float dropGripWait = 0.3f;
    public float handShakeAmount = 0.1f;
    public bool useTotalHoldTime;
    public bool drainTotalHoldTime;
    private float holdShakeTimer = 0;

    private Dictionary<ENT_Player.Hand, float> handHoldTime = new Dictionary<ENT_Player.Hand, float>();

    [Space]
    [Header("Audio")]
    public AudioClip damageSound;
    public UnityEvent damageEvent;
    
    float totalHoldTime;
    private Quaternion localRotation;

    void Start() {
        localRotation = transform.localRotation;
    }

    internal override void Update()
    {
        base.Update();

        if (GetHolding())
        {
            if (hands.Count > 0)
            {
                damageTime -= Time.deltaTime;

                bool damageThisFrame = false;
                if (damageTime <= 0)
                {
                    damageTime = damageRate;
                    // Example: damageRate 1 gives a damage frame about once per second of holding.
                    damageThisFrame = true;
                }

                if (useTotalHoldTime)
                {
                    totalHoldTime += Time.deltaTime;
                    for (int i = 0; i < hands.Count; i++)
                    {
                        // Indexed directly, so every listed hand needs its entry from Interact.
                        handHoldTime[hands[i]] += Time.deltaTime;
                    }

                    // With the default maxHoldTime of 0, any positive hold time already passes
                    // this check.
                    if (totalHoldTime > maxHoldTime)
                    {
                        for (int i = 0; i < hands.Count; i++)
                        {
                            hands[i].ShakeHand(handShakeAmount * Time.deltaTime);
                        }

                        CL_CameraControl.Shake.Invoke(0.0005f);
                        
                        if (damageThisFrame)
                        {
                            // Damage goes to ENT_Player.playerObject rather than to the stored
                            // player.
                            ENT_Player.playerObject.Damage(damage, "handhold");
                            for (int i = 0; i < hands.Count; i++)
                            {
                                hands[i].AddGripStrength(handStrainDamage);
                            }
                        }
                    }

                    if (totalHoldTime > maxHoldTime && damageThisFrame)
                    {
                        if (damageSound != null)
                        {
                            // The sound plays at the first hand before the drop loop below runs.
                            AudioManager.PlaySound(damageSound, hands[0].handModel.position);
                        }

                        if (dropOnDamage)
                        {
                            for (int i = hands.Count - 1; i >= 0; i--)
                            {
                                // The wait is added before each drop; the loop runs backwards in
                                // case dropping shortens the list.
                                hands[i].AddHandWait(dropGripWait);
                                hands[i].DropHand(false);
                            }
                        }

                        damageEvent.Invoke();
                        // Returning skips the rest of this frame once the damage frame has been
                        // handled.
                        return;
                    }
                }
                else
                {
                    for (int i = 0; i < hands.Count; i++)
                    {
                        if (handHoldTime.ContainsKey(hands[i]))
                        {
                            handHoldTime[hands[i]] += Time.deltaTime;
                            if (handHoldTime[hands[i]] > maxHoldTime)
                            {
                                hands[i].ShakeHand(handShakeAmount * Time.deltaTime);
                                CL_CameraControl.Shake.Invoke(0.0005f);
                            }

                            // The first hand over the limit on a damage frame handles every hand,
                            // and the return leaves the others unchecked until the next frame.
                            if (handHoldTime[hands[i]] > maxHoldTime && damageThisFrame)
                            {
                                if (damageSound != null)
                                {
                                    AudioManager.PlaySound(damageSound, hands[0].handModel.position);
                                }

                                if (dropOnDamage)
                                {
                                    for(int j = hands.Count-1; j >= 0; j--)
                                    {
                                        hands[j].AddHandWait(dropGripWait);
                                        hands[j].DropHand(false);
                                    }
                                }

                                damageEvent.Invoke();

                                // Here damage and strain come after the sound, drop and event, the
                                // reverse of the shared-time order.
                                if (damageThisFrame)
                                {
                                    ENT_Player.playerObject.Damage(damage, "handhold");
                                    for (int j = 0; j < hands.Count; j++)
                                    {
                                        hands[j].AddGripStrength(handStrainDamage);
                                    }
                                }
                                return;
                            }
                        }
                    }
                }
            }
        }
        else
        {
            if (useTotalHoldTime)
            {
                if (drainTotalHoldTime)
                {
                    // Example: 2 seconds held drain back to zero after 2 seconds untouched.
                    totalHoldTime = Mathf.Max(totalHoldTime - Time.deltaTime, 0);
                }
            }
        }
    }

    public override void Interact(ENT_Player p, ENT_Player.Hand hand)
    {
        if (handHoldTime.ContainsKey(hand) == false)
        {
            // Added before the base call so Update finds the key; a repeat grab keeps its time.
            handHoldTime.Add(hand, 0);
        }

        base.Interact(p, hand);

        var holdPosition = hand.GetHoldPosition();
        hand.SetHoldPosition(holdPosition);
    }

    public override void StopInteract(ENT_Player p, ENT_Player.Hand dropHand, string s = "")
    {
        if (handHoldTime.ContainsKey(dropHand))
        {
            // Removing the entry restarts this hand's time on its next grab.
            handHoldTime.Remove(dropHand);
        }
        base.StopInteract(p, dropHand, s);
    }
}
