/*
 * A teleport item whose remaining charges are stored in the item's "uses" data. Use starts a
 * squeeze. While used is set, LateUpdate sphere-casts from the camera every frame to move the
 * blink target, drive the effects and track any Blinkable it touches. StopUse either cancels a
 * short tap or spends one use, teleports the player to the last computed target and notifies the
 * Blinkable. The interface gives Blinkable targets default empty callbacks.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class HandItem_BlinkEye : HandItem
{
    int uses;
    public ParticleSystem blinkTargetEffect;
    public CL_Lamp blinkTargetLamp;
    public ParticleSystem blinkHoldEffect;
    public ParticleSystem crushEffect;
    public SpriteRenderer eyeSprite;
    public LayerMask blinkMask;
    public AudioSource squeezeAudioSource;
    public float blinkDistance = 10;
    public float squeezeAudioVolume = 0.8f;

    Vector3 blinkTargetPosition;
    UT_AudioClipHandler clipHandler;
    float holdTime, quickTime;

    Blinkable hitBlinkable;

    public override void Initialize(Item i, ENT_Player.Hand h)
    {
        base.Initialize(i, h);

        // A missing or non-numeric "uses" value leaves uses at 0, which makes Use refuse.
        int.TryParse(item.GetFirstDataStringByType("uses"), out uses);

        anim.SetInteger("Uses", uses);

        clipHandler = GetComponent<UT_AudioClipHandler>();

        StartCoroutine(SetUsesNextFrame());
    }

    IEnumerator SetUsesNextFrame()
    {
        yield return null;

        anim.SetInteger("Uses", uses);
    }

    public override void Use()
    {
        // Re-read from item data on every Use, so it matches what StopUse last stored.
        int.TryParse(item.GetFirstDataStringByType("uses"), out uses);

        if (uses <= 0)
            return;

        used = true;

        clipHandler.PlaySound("eye:squish");
        anim.SetBool("Squeeze", true);

        // Reset so StopUse can time this squeeze from zero.
        holdTime = 0;

        base.Use();
    }

    public override void StopUse()
    {
        // A tap under 0.2 s cancels without spending a use. While quickTime is still counting down
        // from a blink in the last 0.5 s, even a short tap goes ahead.
        if(holdTime < 0.2f && quickTime <= 0)
        {
            anim.SetBool("Squeeze", false);
            used = false;
            return;
        }

        // used is false when Use returned early for zero uses, so no teleport happens.
        if (used == false)
            return;

        used = false;

        uses--;
        // Clamped so the stored count never goes below 0.
        uses = Mathf.Max(uses, 0);

        anim.SetInteger("Uses", uses);
        anim.SetBool("Squeeze", false);

        item.SetFirstDataStringsofType("uses", uses.ToString());


        ENT_Player.playerObject.DropHang(0);
        // Goes to the target from the last LateUpdate while held; hanging is dropped first, then
        // the player is crouched and any grapple cleared.
        ENT_Player.playerObject.Teleport(blinkTargetPosition);
        ENT_Player.playerObject.SetCrouched(true);
        ENT_Player.playerObject.ClearGrapple();

        clipHandler.PlaySound("eye:warp");
        if (uses == 0) clipHandler.PlaySound("eye:crush");

        quickTime = 0.5f;

        if(hitBlinkable != null)
        {
            hitBlinkable.OnBlinkEnd();
            hitBlinkable.OnBlinkTeleport();
            hitBlinkable = null;
        }

        UpdateStats();
        base.StopUse();
    }

    public void Crush()
    {
        crushEffect.Play();
    }

    private void LateUpdate()
    {
        if (quickTime > 0)
            quickTime -= Time.deltaTime;

        if (used)
        {
            eyeSprite.material.SetFloat("_Shimmer", 20);
            holdTime += Time.deltaTime;

            if(squeezeAudioSource.isPlaying == false)
            {
                squeezeAudioSource.Play();
            }

            squeezeAudioSource.volume = Mathf.Lerp(squeezeAudioSource.volume, squeezeAudioVolume, Time.deltaTime * 2f);

            //Calculated targeted position
            blinkTargetPosition = (ENT_Player.playerObject.cam.transform.position + base.transform.forward * blinkDistance);

            RaycastHit hit;

            Vector3 origin = ENT_Player.playerObject.cam.transform.position;

            // This is a global physics flag, so back faces are made hittable only for this cast
            // and the flag is set back to false afterwards.
            Physics.queriesHitBackfaces = true;

            // The sphere has the player controller's radius, so the target is where a body that
            // size first touches, e.g. a wall 6 units away with blinkDistance 10 gives a target 6
            // units along the item's forward.
            if (Physics.SphereCast(origin, ENT_Player.playerObject.cCon.radius, transform.forward, out hit, blinkDistance, blinkMask.value))
            {
                blinkTargetPosition = origin + base.transform.forward * hit.distance;

                Blinkable b = hit.collider.GetComponent<Blinkable>();

                if (b != null)
                {
                    // OnBlinkStart runs on every frame the cast hits a Blinkable, not only the
                    // first.
                    hitBlinkable = b;
                    hitBlinkable.OnBlinkStart();
                }
                else
                {
                    if(hitBlinkable != null)
                    {
                        hitBlinkable.OnBlinkEnd();
                        hitBlinkable = null;
                    }
                }
            }
            else if (hitBlinkable != null)
            {
                hitBlinkable.OnBlinkEnd();
                hitBlinkable = null;
            }

            Physics.queriesHitBackfaces = false;

            blinkTargetEffect.transform.position = blinkTargetPosition;
            blinkTargetEffect.transform.rotation = Quaternion.identity;

            if (blinkTargetEffect.isPlaying == false)
            {
                blinkTargetEffect.Play();
                blinkHoldEffect.Play();
            }

            blinkTargetLamp.lampActive = true;
        }
        else
        {
            eyeSprite.material.SetFloat("_Shimmer", 0);

            squeezeAudioSource.volume = Mathf.Lerp(squeezeAudioSource.volume, 0, Time.deltaTime);

            blinkTargetEffect.transform.position = blinkTargetPosition;
            blinkTargetEffect.transform.rotation = Quaternion.identity;

            if (blinkTargetEffect.isPlaying == true)
            {
                blinkTargetEffect.Stop();
                blinkHoldEffect.Stop();
            }

            blinkTargetLamp.lampActive = false;
        }
    }

    /// <summary>
    /// An eye with 0 uses left, or one mid-squeeze, can't be dropped.
    /// </summary>
    public override bool CanDrop()
    {
        if (uses == 0)
            return false;

        return !used;
    }
}

/// <summary>
/// Default interface methods let implementers override only the callbacks they need. The eye calls
/// start on each targeted frame, end when the target is lost or at teleport, and teleport right
/// after the blink.
/// </summary>
interface Blinkable
{
    void OnBlinkStart() { }
    void OnBlinkEnd() { }
    void OnBlinkTeleport() { }
}
