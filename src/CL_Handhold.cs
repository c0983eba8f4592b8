/*
 * Tracks the hands gripping a climbable hold and makes an unsecured hold work loose. Interact adds
 * hands to the shared list, and StopInteract removes them through LetGo; once none remain, it
 * clears the player and fires stopEvent through Stop. While the hold is unsecured and in use,
 * FixedUpdate drifts it along its forward axis and lowers secureAmount until it breaks below zero.
 * HammerIn pushes it back and raises secureAmount until it is secure. Subclasses extend Update,
 * Interact and StopInteract and call these base versions.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class CL_Handhold : MonoBehaviour, Clickable
{
    public bool active = true;
    private ENT_Player player;
    private bool holding; //gets set true when first hand interacts
    internal List<ENT_Player.Hand> hands = new List<ENT_Player.Hand>();
    private bool inUse = false; //gets set true when first hand interacts, false when last hand is removed           

    public bool secure = true;
    public float secureAmount = 1;
    public float secureMoveMax = 0.45f;

    public float dragMult = 10f;
    public float velocityMult = 1f;
    public float climbMult = 1f;
    public float strainRate = 1f;

    public UnityEvent activeEvent;
    public UnityEvent stopEvent;
    
    public bool canHammer;
    public GameObject breakObject;
    public UnityEvent hammerEvent;

    public float climbGrav;

    private float offsetAmount = 0f;
    private UT_SoftParent softParent;

    public Renderer handholdRenderer;

    private bool initialized;

    void Start() {
        Initialize();
    }

    public void Initialize()
    {
        if(initialized == true)
            return;
        initialized = true;
        softParent = GetComponent<UT_SoftParent>();
        if(handholdRenderer == null)
            handholdRenderer = GetComponent<Renderer>();
        
        if(handholdRenderer != null)
            handholdRenderer.material = FXManager.GetSharedHandholdMaterial(handholdRenderer.material);
    }

    internal virtual void Update()
    {
        // Restores holding when hands are listed but the flag is off, taking the player from the
        // first listed hand.
        if (holding == false)
        {
            if (hands.Count > 0)
            {
                holding = true;
                player = hands[0].GetPlayer();
            }
        }
    }

    public void Reset() {

    }
    
    /// <summary>
    /// Only the active flag decides whether a hand may grab; the player and hand are ignored.
    /// </summary>
    public bool CanInteract(ENT_Player p, ENT_Player.Hand hand) {
        return active;
    }

    internal virtual void Stop()
    {
        holding = false;
        stopEvent.Invoke();
    }

    public virtual void Interact(ENT_Player p, ENT_Player.Hand hand)
    {
        activeEvent.Invoke();
        holding = true;
        player = p;
        inUse = true;

        // activeEvent fires on every call, but this check keeps a repeated grab from listing the
        // same hand twice.
        if (!hands.Contains(hand))
            hands.Add(hand);
    }

    public virtual void StopInteract(ENT_Player p, ENT_Player.Hand dropHand, string s = "")
    {
        LetGo(dropHand);

        if (hands.Count == 0) {
            player = null;
            Stop();
        }
    }
    
    public ObjectTagger GetTagger() {
        return gameObject.GetComponent<ObjectTagger>();
    }
    public GameObject GetGameObject() {
        return gameObject;
    }

    public virtual void HammerIn(float amount = 0.35f)
    {
        if(secure == true) return;
        hammerEvent.Invoke();
        // Keeps the next FixedUpdate from drifting the hold back out in the same physics step;
        // FixedUpdate clears the flag afterwards.
        skipFixedUpdate = true;
        secureAmount += amount;
        // Example: amount 0.35 gives -0.1575; with offsetAmount -0.4 and secureMoveMax 0.45 the
        // sum -0.5575 is too far, so the move is clamped to -0.05 and the offset ends at -0.45.
        var amt = -0.45f * amount;
        if (offsetAmount + amt < -secureMoveMax)
        {
            amt = -secureMoveMax - offsetAmount;
        }

        if (softParent)
        {
            softParent.SoftMove(transform.forward * amt);
            offsetAmount += amt;
        }
        else
        {
            transform.position += transform.forward * amt;
            offsetAmount += amt;
        }

        // Example: from 0.4, two default hits give 0.75 then 1.1, so the second hit marks the hold
        // secure and stops the drift.
        if(secureAmount >= 1)
        {
            var hl = GetComponent<UT_Highlight>();
            if(hl != null)
                hl.active = false;
            secure = true;
        }
    }
    
    /// <summary>
    /// A null hand clears every hand; only inUse is updated here, while clearing the player and
    /// firing stopEvent is left to StopInteract.
    /// </summary>
    public void LetGo(ENT_Player.Hand dropHand = null)
    {
        if (dropHand != null)
            hands.Remove(dropHand); //remove a certain hand
        else
            hands.Clear(); //remove all hands 
        
        if (hands.Count == 0)
            inUse = false;
    }

    bool skipFixedUpdate = false;

    void FixedUpdate() {
        if (secure == false && inUse == true && !skipFixedUpdate)
        {
            if(secureAmount < 0)
            {
                Instantiate(breakObject, transform.position, transform.rotation);
                // This loop ends only once DropHand has taken each hand out of the list.
                while(hands.Count > 0)
                {
                    hands[0].DropHand(false);
                }
                var audGroup = GetComponent<UT_AudioClipHandler>();
                if(audGroup != null)
                {
                    audGroup.GetGroup("piton").PlayAudioSetAtPoint("break", transform.position);
                }
                LetGo();                
                Destroy(gameObject);
            }
            
            if (softParent)
            {
                softParent.SoftMove(transform.forward * Time.fixedDeltaTime * 0.05f);
            }
            else
                transform.position += transform.forward * Time.fixedDeltaTime * 0.05f;
            // Inside FixedUpdate Time.deltaTime is the fixed step, so from 1 the hold breaks after
            // about 8.7 seconds held, having drifted about 0.43 units.
            secureAmount -= Time.deltaTime * 0.115f;
            offsetAmount += Time.fixedDeltaTime * 0.05f;
        }
        skipFixedUpdate = false;
    }
    
    public bool GetHolding() {
        return holding;
    }

    public bool GetInUse() {
        return inUse;
    }

    public ENT_Player GetPlayer() {
        return player;
    }

    public virtual float GetClimbMult()
    {
        return climbMult;
    }

    /// <summary>
    /// Only the flag changes; secureAmount keeps its value.
    /// </summary>
    public void SetSecure(bool b) {
        secure = b;
    }
}
