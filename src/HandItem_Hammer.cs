/*
 * A melee tool that sphere-casts 2.8 units from the main camera every frame to find a target and
 * highlights hammerable handholds. On gamepad it also turns the view toward nearby unsecured
 * handholds. Use starts the swing once. Hit then acts on whatever the last HitCast found: it
 * damages, hammers a handhold deeper, presses a button, or pushes entities and props. Ready clears
 * used for the next swing. The fields hit, hasHit and hitTagger are the state HitCast hands to
 * Hit.
 */
using UnityEngine;

public class HandItem_Hammer : HandItem
{
    public int damage = 1;
    public LayerMask hitMask;
    public UT_AudioClipHandler aud;
    public GameObject hitEffect;
    public float hammerAssist = 50;
    public float hammerAmount = 0.35f;
    public float hammerAssistRadius = 1;

    RaycastHit hit;
    bool hasHit;
    ObjectTagger hitTagger;

    public bool banHammer;

    private void OnEnable()
    {
        used = false;
    }

    private void Update()
    {
        // Debug view only: draws where a thin cast lands, separately from HitCast's own result.
        if (CL_UIManager.debug)
        {
            RaycastHit debugHit;

            if (Physics.SphereCast(Camera.main.transform.position, 0.1f, Camera.main.transform.forward, out debugHit, 2.8f, hitMask))
            {
                CL_DebugView.draw.SphereOutline(debugHit.point, 0.1f, Color.magenta);
            }
        }

        HitCast();

        // Only targets tagged both Hammerable and Highlightable that also carry a UT_Highlight are
        // highlighted.
        if (hasHit)
        {
            if (hitTagger != null)
            {
                if (hitTagger.HasTag("Hammerable") && hitTagger.HasTag("Highlightable"))
                {
                    UT_Highlight hi = hitTagger.GetComponent<UT_Highlight>();
                    if (hi != null)
                    {
                        hi.Highlight();
                    }
                }
            }
        }
    }

    public override void Use()
    {
        base.Use();

        if (used)
            return;

        used = true;
        anim.SetTrigger("Use");

        CL_CameraControl.Shake.Invoke(0.01f);
    }

    public void HitCast()
    {
        float raySize = 0.1f;

        if (Physics.SphereCast(Camera.main.transform.position, raySize, Camera.main.transform.forward, out hit, 2.8f, hitMask))
        {
            hasHit = true;
            hitTagger = hit.collider.GetComponent<ObjectTagger>();
        }
        else
        {
            hasHit = false;
            hitTagger = null;
        }

        // Gamepad aim assist searches a capsule of hammerAssistRadius for unsecured hammerable
        // handholds. The capsule runs from the camera to the hit point, or to 2.5 units ahead when
        // nothing was hit.
        if (InputManager.IsGamepad())
        {
            Vector3 checkPos = Camera.main.transform.position + Camera.main.transform.forward * 2.5f;

            if (hasHit)
            {
                checkPos = hit.point;
            }

            Collider[] checkCol = Physics.OverlapCapsule(checkPos, Camera.main.transform.position, hammerAssistRadius, hitMask);
            foreach(Collider c in checkCol)
            {
                ObjectTagger ot = c.GetComponent<ObjectTagger>();
                if(ot != null)
                {
                    if(ot.HasTag("Hammerable") && ot.HasTag("Highlightable"))
                    {
                        CL_Handhold handHold = ot.GetComponent<CL_Handhold>();

                        if (handHold != null && handHold.secure == false)
                        {
                            // Direction to the handhold is measured from one unit in front of the
                            // camera. Its difference from forward, in camera space, becomes
                            // rotation velocity with local x driving y and local y driving x, e.g.
                            // diff (0.2, 0.1, 0) gives rotVec (0.1, -0.2, 0), scaled by
                            // hammerAssist and deltaTime.
                            Vector3 handDir = (handHold.transform.position - (Camera.main.transform.forward + Camera.main.transform.position)).normalized;
                            Vector3 diff = (Camera.main.transform.forward - handDir).normalized;

                            diff = Camera.main.transform.InverseTransformVector(diff);

                            Vector3 rotVec = new Vector3(diff.y, -diff.x, 0);

                            ENT_Player.playerObject.AddRotationVelocity(rotVec * hammerAssist * Time.deltaTime);

                            // The first qualifying handhold becomes hitTagger and the search
                            // stops; hit itself is not changed here.
                            hasHit = true;
                            hitTagger = ot;

                            return;
                        }
                    }
                }
            }
        }
    }

    public void Hit()
    {
        // Strike damage is damage plus the addStrike buff, e.g. 1 + 2 = 3.
        float buffAmt = ENT_Player.playerObject.curBuffs.GetBuff("addStrike");

        float damageAmount = damage + buffAmt;

        if (hasHit)
        {
            // banHammer destroys the hit object outright and skips all tag handling.
            if (banHammer)
            {
                Destroy(hit.collider.gameObject);
                aud.GetGroup("hammer").PlayAudioSet("hit");
                return;
            }

            if (hitTagger != null)
            {
                // The sound depends on tags; Damageable and other targets share the plain "hit"
                // set.
                if (hitTagger.HasTag("Creature"))
                {
                    aud.GetGroup("hammer").PlayAudioSet("hit-barnacle");
                }
                else if (hitTagger.HasTag("Damageable"))
                {
                    aud.GetGroup("hammer").PlayAudioSet("hit");
                }
                else
                {
                    aud.GetGroup("hammer").PlayAudioSet("hit");
                }

                // Only one of Damageable, Handhold or Button is acted on, checked in that order.
                if (hitTagger.HasTag("Damageable"))
                {
                    Damageable d = hit.collider.GetComponent<Damageable>();
                    d.Damage(damageAmount, "Hammer");
                }
                else if (hitTagger.HasTag("Handhold")) 
                {
                    CL_Handhold hh = hitTagger.GetComponent<CL_Handhold>();
                    if(hh != null)
                    {
                        // The handhold is driven in by hammerAmount plus the addHammer buff. The
                        // sound depends on whether it is secure after this hit.
                        if (hh.canHammer)
                        {
                            float addedHammer = ENT_Player.playerObject.curBuffs.GetBuff("addHammer");
                            hh.HammerIn(hammerAmount + addedHammer);

                            if (hh.secure == false)
                            {
                                aud.GetGroup("hammer").PlayAudioSet("hit-piton");
                            }
                            else
                            {
                                aud.GetGroup("hammer").PlayAudioSet("hit-secure");
                            }
                        }
                    }
                }
                else if (hitTagger.HasTag("Button"))
                {
                    CL_Button h = hitTagger.GetComponent<CL_Button>();
                    if(h != null)
                    {
                        if (h.hammerCanPress)
                        {
                            h.Interact();
                        }
                    }
                   
                }

                // Checked separately from the branch above: a Hitbox pushes its owning entity, an
                // Entity pushes itself. Props get 40 at the hit point plus breaking velocity;
                // other entities get 20 along the view.
                if (hitTagger.HasTag("Hitbox"))
                {
                    GameEntity entity = hitTagger.GetComponent<ENT_Hitbox>().GetEntity();

                    if(entity.GetTagger().HasTag("Prop"))
                    {
                        entity.AddForceAtPosition(Camera.main.transform.forward * 40, hit.point);

                        CL_Prop p1 = entity.GetComponent<CL_Prop>();

                        if(p1 != null)
                        {
                            p1.AddBreakingVelocity(Camera.main.transform.forward);
                        }
                    }
                    else
                    {
                        entity.AddForce(Camera.main.transform.forward * 20);
                    }
                }
                else if (hitTagger.HasTag("Entity"))
                {
                    GameEntity entity = hitTagger.GetComponent<GameEntity>();

                    if (hitTagger.HasTag("Prop"))
                    {
                        entity.AddForceAtPosition(Camera.main.transform.forward * 40, hit.point);

                        CL_Prop p1 = entity.GetComponent<CL_Prop>();

                        if (p1 != null)
                        {
                            p1.AddBreakingVelocity(Camera.main.transform.forward);
                        }
                    }
                    else
                    {
                        if(entity != null)
                            entity.AddForce(Camera.main.transform.forward * 20);
                    }
                }
            }
            else
            {
                aud.GetGroup("hammer").PlayAudioSet("hit");
            }

            Instantiate(hitEffect, hit.point, Quaternion.Euler(hit.normal), null);

            CL_CameraControl.Shake.Invoke(0.015f);

            // After a landed hit, used stays true until Ready clears it. A miss plays the swing
            // sound and leaves used as Use set it.
            used = true;
        }
        else
        {
            aud.GetGroup("hammer").PlayAudioSet("swing");
        }
    }

    /// <summary>
    /// Use and Hit both set used, so without this call the hammer can't swing again until OnEnable.
    /// </summary>
    public void Ready()
    {
        used = false;
    }
}
