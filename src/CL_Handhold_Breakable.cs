/*
 * Makes a grip give way when it is held too long. Each held hand slides down at slipSpeed and
 * shakes after handShakeHoldTime. Once hold time passes maxHoldTime, every hand is dropped,
 * slipSound and slipEvent fire, and the object is deactivated. Time is counted per hand in
 * handHoldTime, whose entries Interact adds and StopInteract removes, or with useTotalHoldTime as
 * one shared totalHoldTime that can drain while nobody holds. In shared mode the object also
 * jitters around the rotation taken in Start, more strongly as totalHoldTime grows, with a
 * repeating shake sound.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class CL_Handhold_Breakable : CL_Handhold
{
    public float maxHoldTime = 3f;
    public float slipSpeed = 1f;
    public float handShakeHoldTime = 1f;
    public float handShakeAmount = 0.1f;
    public bool useTotalHoldTime;
    public bool drainTotalHoldTime;
    public float holdShakeAmount = 1f;
    public float holdShakeRate = 0.2f;
    private float holdShakeTimer = 0;

    private Dictionary<ENT_Player.Hand, float> handHoldTime = new Dictionary<ENT_Player.Hand, float>();

    [Space]
    [Header("Audio")]
    public AudioClip slipSound;
    public AudioClip shakeStartSound;
    public UnityEvent slipEvent;
    
    /// <summary>
    /// Survives releases; only drainTotalHoldTime lowers it again.
    /// </summary>
    float totalHoldTime;
    private Quaternion localRotation;

    void Start() {
        localRotation = transform.localRotation;
    }
    private float holdShakeSoundTimer;

    internal override void Update()
    {
        base.Update();

        if (useTotalHoldTime)
        {
            if (holdShakeTimer <= 0)
            {
                // The jitter is rebuilt from the rest rotation each time, so it never accumulates.
                // Example: totalHoldTime 2 and holdShakeAmount 1 give random angles of at most 2
                // degrees on each axis, rerolled every holdShakeRate seconds; at zero the object
                // returns to rest.
                transform.localRotation = localRotation *
                                          Quaternion.Euler(Random.insideUnitSphere * totalHoldTime * holdShakeAmount);
                holdShakeTimer = holdShakeRate;                
            }
            holdShakeTimer -= Time.deltaTime;
            
            if (holdShakeSoundTimer <= 0)
            {
                if (shakeStartSound != null)
                {
                    if (totalHoldTime > handShakeHoldTime)
                    {
                        // The third argument scales with progress, e.g. 1.5 of 3 seconds gives
                        // 0.5, and the timer waits one clip length so the sound repeats back to
                        // back.
                        AudioManager.PlaySound(shakeStartSound, transform.position,totalHoldTime / maxHoldTime);
                        holdShakeSoundTimer = shakeStartSound.length;
                    }
                }
            }
            else
            {
                holdShakeSoundTimer -= Time.deltaTime;
            }
        }

        if (GetHolding())
        {
            if (hands.Count > 0)
            {
                if (useTotalHoldTime)
                {
                    totalHoldTime += Time.deltaTime;
                    for (int i = 0; i < hands.Count; i++)
                    {
                        // Indexed directly, so each listed hand needs the entry that Interact
                        // adds.
                        handHoldTime[hands[i]] += Time.deltaTime;
                        // With slipSpeed 1, each hand slides one unit down per second held.
                        hands[i].OffsetHoldPosition(Vector3.down * Time.deltaTime * slipSpeed);
                    }

                    if (totalHoldTime > handShakeHoldTime)
                    {
                        for (int i = 0; i < hands.Count; i++)
                        {
                            hands[i].ShakeHand(handShakeAmount * Time.deltaTime);
                        }

                        CL_CameraControl.Shake.Invoke(0.0005f);
                    }

                    if (totalHoldTime > maxHoldTime)
                    {
                        // Runs backwards so indices stay valid if dropping removes hands from the
                        // list.
                        for (int i = hands.Count - 1; i >= 0; i--)
                        {
                            hands[i].DropHand(false);
                        }

                        if (slipSound != null)
                        {
                            AudioManager.PlaySound(slipSound, transform.position);
                        }

                        slipEvent.Invoke();
                        gameObject.SetActive(false);
                        // Returning stops any further work on the now inactive object this frame.
                        return;
                    }
                }
                else
                {
                    for (int i = 0; i < hands.Count; i++)
                    {
                        if (handHoldTime.ContainsKey(hands[i]))
                        {
                            // Records whether the hand was already past the threshold, so the
                            // start sound plays only on the frame it crosses, e.g. going from 0.98
                            // to 1.01 with a threshold of 1.
                            bool first = handHoldTime[hands[i]] > handShakeHoldTime;
                            handHoldTime[hands[i]] += Time.deltaTime;
                            hands[i].OffsetHoldPosition(Vector3.down * Time.deltaTime * slipSpeed);
                            if (handHoldTime[hands[i]] > handShakeHoldTime)
                            {
                                hands[i].ShakeHand(handShakeAmount * Time.deltaTime);
                                CL_CameraControl.Shake.Invoke(0.0005f);
                                if(first == false)
                                    if (shakeStartSound != null)
                                    {
                                        AudioManager.PlaySound(shakeStartSound, transform.position);
                                    }
                            }

                            // Any single hand passing maxHoldTime drops every hand.
                            if (handHoldTime[hands[i]] > maxHoldTime)
                            {
                                for (int j = hands.Count - 1; j >= 0; j--)
                                {
                                    hands[j].DropHand(false);
                                }

                                if (slipSound != null)
                                {
                                    AudioManager.PlaySound(slipSound, transform.position);
                                }

                                slipEvent.Invoke();
                                gameObject.SetActive(false);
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
                    // Example: 2.5 seconds of hold need 2.5 seconds untouched to drain back to
                    // zero.
                    totalHoldTime = Mathf.Max(totalHoldTime - Time.deltaTime, 0);
                }
            }
        }
    }

    public override void Interact(ENT_Player p, ENT_Player.Hand hand)
    {
        if (handHoldTime.ContainsKey(hand) == false)
        {
            // Added before the base call so Update finds the key; a repeat grab with the same hand
            // keeps its time.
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
            // Removing the entry restarts this hand's time at zero on its next grab.
            handHoldTime.Remove(dropHand);
        }
        base.StopInteract(p, dropHand, s);
    }
}
