/*
 * Makes a grip slippery: Interact pins the hand's hold height to 0.2. Each frame, every tracked
 * hand then slides down at slipSpeed. Past handShakeHoldTime the hand and the camera shake, with a
 * one-time start sound, and a hand is dropped once its own time passes maxHoldTime. Only the
 * overdue hand is dropped and the object stays active; times live in handHoldTime between Interact
 * and StopInteract.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class CL_Handhold_Icy : CL_Handhold
{
    public float maxHoldTime = 3f;
    public float slipSpeed = 1f;
    public float handShakeHoldTime = 1f;
    public float handShakeAmount = 0.1f;

    private Dictionary<ENT_Player.Hand, float> handHoldTime = new Dictionary<ENT_Player.Hand, float>();

    [Space]
    [Header("Audio")]
    public AudioClip slipSound;
    public AudioClip shakeStartSound;
    public UnityEvent slipEvent;

    internal override void Update()
    {
        base.Update();

        if (GetHolding())
        {
            if (hands.Count > 0)
            {
                for (int i = 0; i < hands.Count; i++)
                {
                    // Hands without an entry are skipped rather than timed.
                    if (handHoldTime.ContainsKey(hands[i]))
                    {
                        // True if the hand was already past the threshold, so the start sound
                        // plays only on the crossing frame.
                        bool first = handHoldTime[hands[i]] > handShakeHoldTime;
                        handHoldTime[hands[i]] += Time.deltaTime;
                        hands[i].OffsetHoldPosition(Vector3.down * Time.deltaTime * slipSpeed);
                        if(handHoldTime[hands[i]] > handShakeHoldTime)
                        {
                            hands[i].ShakeHand(handShakeAmount * Time.deltaTime);
                            CL_CameraControl.Shake.Invoke(0.0005f);
                            if (first == false)
                                if (shakeStartSound != null)
                                {
                                    AudioManager.PlaySound(shakeStartSound, transform.position);
                                }
                        }

                        if (handHoldTime[hands[i]] > maxHoldTime)
                        {
                            hands[i].DropHand(false);

                            if (slipSound != null)
                            {
                                AudioManager.PlaySound(slipSound, transform.position);
                            }

                            slipEvent.Invoke();
                            // Returning ends this frame's loop, so any other overdue hand is
                            // dropped on a later frame.
                            return;
                        }
                    }
                }
            }
        }
    }

    public override void Interact(ENT_Player p, ENT_Player.Hand hand)
    {
        if (handHoldTime.ContainsKey(hand) == false)
        {
            handHoldTime.Add(hand, 0);
        }

        base.Interact(p, hand);

        var holdPosition = hand.GetHoldPosition();
        // Height is fixed at 0.2 whatever the grab point; x and z are kept.
        holdPosition.y = 0.2f;
        hand.SetHoldPosition(holdPosition);
    }

    public override void StopInteract(ENT_Player p, ENT_Player.Hand dropHand, string s = "")
    {
        if (handHoldTime.ContainsKey(dropHand))
        {
            // Removing the entry restarts this hand's timer on its next grab.
            handHoldTime.Remove(dropHand);
        }
        base.StopInteract(p, dropHand, s);
    }
}
