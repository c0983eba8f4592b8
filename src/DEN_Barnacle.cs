/*
 * Drives a creature whose tongues reach out to nearby surfaces, catch entities that cross them,
 * drag those entities back and bite them. Start hands each Tongue a back-reference through
 * Initialize, and every Tongue reads its tuning from the owning barnacle's public fields. Each
 * LateUpdate calls HurtHeld before animating the tongues, so bites use the canBite flag left by
 * the previous frame's AnimateTongue. A tongue moves through its states in this order: searching,
 * reaching, grabbing, retracting, then back to searching. The barnacle also shakes its geo before
 * a delayed vomit and crossfades three audio loops to match what the tongues are doing.
 */
using System.Collections.Generic;
using UnityEngine;
using LibBSP;

[RequireComponent(typeof(UT_AudioClipHandler))]
public class DEN_Barnacle : GameEntity, AIGameEntity.Grappler
{
    /// <summary>
    /// Holds one tongue's state machine and its visuals. Initialize must run before AnimateTongue,
    /// because every other member dereferences the barnacle and the components found there.
    /// </summary>
    [System.Serializable]
    public class Tongue
    {
        public enum TongueState
        {
            retracting,
            reaching,
            searching,
            grabbing
        }

        DEN_Barnacle barnacle;
        public Transform tongue;
        CL_Handhold tongueHandhold;
        Vector3 targetPoint;
        Transform hitTarget;
        public ParticleSystem goopParticle;

        Vector3 reachPoint;
        Vector3 reachVelocity;
        bool targetFound = false;
        bool hasLatched = false;
        float retractTime = 0f;
        float reachTime = 0f;
        float tongueSlack;
        float pullStrength=0f;
        Transform visualObject;
        Material tongueMaterial;
        public RopeSimulation ropeSim = null;
        GameEntity grabbedEntity;
        public UT_Damage tongueDamage;
        TongueState state;

        bool canBite = false;

        /// <summary>
        /// Sets both the tip and the target at the tongue base, so the first frames draw a
        /// zero-length tongue while searching begins.
        /// </summary>
        public void Initialize(DEN_Barnacle b)
        {
            this.barnacle = b;
            ropeSim = new RopeSimulation(5, 5f, .5f, Vector3.up * barnacle.tongueGravity);
            visualObject = tongue.GetChild(0);
            // Reading Renderer.material gives this tongue its own material instance, so the
            // SetFloat calls below affect only this tongue.
            tongueMaterial = visualObject.GetComponent<Renderer>().material;
            tongueDamage = visualObject.GetComponent<UT_Damage>();
            reachPoint = tongue.position;
            targetPoint = tongue.position;
            // The tongue's own UT_Damage reports hits and kills to this tongue. A kill forces a
            // retract.
            if (tongueDamage != null)
            {
                tongueDamage.DamageAction += DamageTongue;
                tongueDamage.KillAction += KillTongue;
            }
            state = TongueState.searching;
            tongueHandhold = tongue.GetComponentInChildren<CL_Handhold>();
        }

        /// <summary>
        /// Tongue hits only reach the barnacle's health while searching. The hurt sound plays in
        /// every state.
        /// </summary>
        public void DamageTongue(float amount)
        {
            if (state == TongueState.searching)
            {
                barnacle.Damage(amount, "tongue");
            }
            barnacle.clipHandler.PlaySound("barnacle:hurt");
        }

        public void KillTongue()
        {
            Retract();
            if (barnacle != null)
            {
                barnacle.clipHandler.PlaySound("barnacle:hurt");
            }
        }

        public void FindTarget()
        {
            RaycastHit hit;
            // Aims along forward with a random offset up to tongueScatter long. For example, a
            // scatter of 0.1 tilts the ray by at most about 6 degrees.
            Vector3 randomDir = tongue.forward + (Random.onUnitSphere * barnacle.tongueScatter);
            if (CL_GameManager.IsHardmode())
            {
                // In hard mode, aims at where the player will be one second from now at current
                // velocity. This applies only when the player is within scanDistance and that
                // point is within 60 degrees of forward, and the scatter then shrinks to 5
                // percent.
                if (ENT_Player.playerObject != null && Vector3.Distance(ENT_Player.playerObject.transform.position, tongue.position) < barnacle.scanDistance)
                {
                    Vector3 pVel = ENT_Player.playerObject.cCon.velocity;
                    float deadTime = 1f;
                    Vector3 futurePosition = (ENT_Player.playerObject.transform.position + (pVel * deadTime)) - tongue.position;
                    float futureAngle = Vector3.Angle(tongue.forward, futurePosition.normalized);
                    if (futureAngle < 60f)
                    {
                        randomDir = futurePosition.normalized + (Random.onUnitSphere * barnacle.tongueScatter*0.05f);
                    }
                }
            }

            // A hit only records the point. AnimateTongue calls Extend in the same frame when
            // targetFound is true.
            if (Physics.Raycast(tongue.position, randomDir, out hit, barnacle.scanDistance, barnacle.hitMask))
            {
                targetFound = true;
                targetPoint = hit.point;
                reachVelocity += Vector3.up * barnacle.tongueGravity * 10f;
                state = TongueState.searching;
            }
            else
            {
                // A miss keeps the target at the base, and AnimateTongue retries on its next
                // searching frame.
                targetFound = false;
                targetPoint = tongue.position;
            }
               
        }

        public void AnimateTongue()
        {
            
            if (CL_UIManager.debug)
            {
                CL_DebugView.draw.SphereOutline(reachPoint, 0.1f, Color.magenta);
                CL_DebugView.draw.Label2D(reachPoint, "State : " + state.ToString(), 10f, Color.magenta);
            }
            
            // targetDist is measured before any state change. The free-tongue motion and the
            // reaching latch check both use it.
            Vector3 targetTongueEndpoint = targetPoint;
            float targetDist = Vector3.Distance(targetTongueEndpoint, reachPoint);
            
            


            if (grabbedEntity == null)
            {
                // The pull toward the target is clamped to length tongueSpeed and then scaled by
                // tongueSpeed again. With speed 1 and the target 3 away, the speed is 1; at 0.4
                // away it is 0.4, so the tip slows as it arrives. The added Vector3.up gives a
                // constant upward drift.
                reachVelocity = Vector3.ClampMagnitude(targetTongueEndpoint - reachPoint, barnacle.tongueSpeed) * barnacle.tongueSpeed + Vector3.up;

                // Perlin noise sampled at the tip's x and y gives a wiggle that is scaled by the
                // remaining distance and capped at half of tongueSpeed, so it fades out near the
                // target.
                float bW = Mathf.PerlinNoise(reachPoint.x * 0.5f, reachPoint.y * 0.5f);
                Vector3 bodyWiggle = new Vector3(bW - 0.5f, bW*-1 - 0.5f, bW - 0.5f);
                reachVelocity += Vector3.ClampMagnitude(bodyWiggle * targetDist, barnacle.tongueSpeed * 0.5f);

                reachPoint += reachVelocity * Time.deltaTime;
                // LookRotation needs a nonzero direction, so the rotation update is skipped when
                // the tip sits exactly on the tongue root.
                if ((reachPoint - visualObject.position).MagnitudeSquared() > 0)
                {
                    visualObject.rotation = Quaternion.LookRotation(reachPoint - visualObject.position);
                }
                // Stretches the child along local z to the root-to-tip distance, and that length
                // is fed to the shader as _Length.
                visualObject.localScale = new Vector3(1, 1, Vector3.Distance(visualObject.position, reachPoint));
                tongueMaterial.SetFloat("_Wiggle", barnacle.tongueWiggle * targetDist*0.25f);
                tongueMaterial.SetFloat("_Length", visualObject.localScale.z);
                // Slack eases toward distance times tongueGravity at a rate of deltaTime, so it
                // lags behind sudden changes in length.
                tongueSlack = Mathf.Lerp(tongueSlack, targetDist * barnacle.tongueGravity, Time.deltaTime);
                tongueMaterial.SetFloat("_Slack", tongueSlack);
                
            }
            else
            {

                // A dead entity is let go, and the state switch is skipped for this frame. The
                // state stays grabbing, so next frame PullTarget finds no entity and retracts.
                if (grabbedEntity.IsDead())
                {
                    grabbedEntity = null;
                    return;
                }

                // Pins the tip half a unit below the entity and a quarter unit in front of it,
                // rather than at its origin.
                reachPoint = grabbedEntity.transform.position + (Vector3.down * 0.5f) + (grabbedEntity.transform.forward * 0.25f);
                targetTongueEndpoint = reachPoint;
                float d = Vector3.Distance(visualObject.position, reachPoint);
                visualObject.localScale = new Vector3(1, 1, d);
                visualObject.rotation = Quaternion.LookRotation(reachPoint - visualObject.position);
                tongueMaterial.SetFloat("_Wiggle", barnacle.tongueWiggle * 0.5f);
                tongueMaterial.SetFloat("_Length", visualObject.localScale.z);
                tongueSlack = Mathf.Lerp(tongueSlack, .2f*barnacle.tongueGravity, Time.deltaTime);
                tongueMaterial.SetFloat("_Slack", tongueSlack);
                float pD = Vector3.Distance(grabbedEntity.transform.position, tongue.position);
                // Biting is allowed only while the entity is within 2 units of the tongue base.
                if (pD < 2f)
                {
                    canBite = true;
                }
                else
                {
                    // The tongue breaks off past twice scanDistance, or past one scanDistance when
                    // the entity is above the barnacle. With scanDistance 5, those limits are 10
                    // and 5.
                    float stretchDist = 2f;
                    if (grabbedEntity.transform.position.y > barnacle.transform.position.y)
                    {
                        stretchDist = 1f;
                    }
                    if (pD > barnacle.scanDistance*stretchDist)
                    {
                        Retract();
                    }
                    canBite = false;
                }
                
            }

            // After death the tongue is still drawn and can still follow a held entity, but its
            // states no longer advance.
            if (barnacle.dead)
            {
                return;
            }

            switch (state)
            {
                case TongueState.searching:
                    {
                        // retractTime is the cooldown set when a retract finishes. No new target
                        // is sought until it runs out.
                        if (retractTime > 0f)
                        {
                            retractTime -= Time.deltaTime;
                            targetTongueEndpoint = tongue.position;
                        }
                        else
                        {
                            if (!targetFound)
                            {
                                FindTarget();
                            }
                            if (targetFound)
                            {
                                Extend();
                            }
                        }
                        break;
                    }
                case TongueState.reaching:
                    {
                        // Reaching lasts a random time between tongueReachTimeMin and
                        // tongueReachTimeMax, and the tongue retracts when that time expires, even
                        // if nothing was caught.
                        reachTime -= Time.deltaTime;
                        if (reachTime < 0f)
                        {
                            Retract();
                            return;
                        }
                        
                        // The latch sound plays once per extension. Retract and DropTarget clear
                        // hasLatched.
                        if (targetDist < 0.5f)
                        {
                            if (!hasLatched)
                            {
                                hasLatched = true;
                                barnacle.clipHandler.PlaySound("barnacle:latch", reachPoint);
                            }
                            
                        }
                        // Restores full climbing on the handhold, which PullTarget may have set to
                        // zero.
                        tongueHandhold.climbMult = 1f;
                        // While reaching, the segment from base to tip is tested every frame for
                        // something to grab.
                        ScanForPlayer();
                        break;
                    }
                case TongueState.retracting:
                    {
                        // Retract and DropTarget moved targetPoint back to the base, so this waits
                        // until the tip is within 0.5 of home. It then starts the cooldown.
                        if (Vector3.Distance(reachPoint, targetPoint) < 0.5f)
                        {
                            state = TongueState.searching;
                            retractTime = barnacle.tongueRetractTime;
                        }
                        break;
                    }
                case TongueState.grabbing:
                    {
                        PullTarget();
                        break;
                    }
            }

            // canBite can only stay true while grabbing, so HurtHeld never bites from any other
            // state.
            if (state != TongueState.grabbing)
            {
                canBite = false;
            }
            
        }



        public void Extend()
        {
            state = TongueState.reaching;
            barnacle.clipHandler.PlaySound("barnacle:reach");
            goopParticle.Play();
            // Random.Range with float arguments can return any value between the two bounds,
            // including either one.
            reachTime = Random.Range(barnacle.tongueReachTimeMin, barnacle.tongueReachTimeMax);
        }

        /// <summary>
        /// Releases the player's grapple first. If the barnacle is unset, the method returns before
        /// it plays a sound, clears the grab or resets health. From any state, the tip then homes
        /// in on the base.
        /// </summary>
        public void Retract()
        {
            targetFound = false;
            state = TongueState.retracting;

            if (grabbedEntity != null && grabbedEntity.GetTagger().HasTag("Player"))
            {
                ENT_Player p = grabbedEntity.GetComponent<ENT_Player>();
                if (p != null)
                {
                    p.SetGrappled(false, barnacle);
                }
            }
            if (barnacle == null)
            {
                return;
            }
            grabbedEntity = null;
            if (barnacle.clipHandler != null)
            {
                barnacle.clipHandler.PlaySound("barnacle:retract");
            }
            tongueDamage.ResetHealth();
            hasLatched = false;
            targetPoint = tongue.position;
            
        }

        /// <summary>
        /// Does the same work as Retract, but plays its sound at the tip and checks neither the
        /// barnacle nor its clip handler. Die uses it when the barnacle is killed.
        /// </summary>
        public void DropTarget()
        {
            if (grabbedEntity != null && grabbedEntity.GetTagger().HasTag("Player"))
            {
                ENT_Player p = grabbedEntity.GetComponent<ENT_Player>();
                if (p != null)
                {
                    p.SetGrappled(false, barnacle);
                }
            }
            targetFound = false; state = TongueState.retracting;
            grabbedEntity = null;
            barnacle.clipHandler.PlaySound("barnacle:retract", reachPoint);
            
            tongueDamage.ResetHealth();
            hasLatched = false;
            targetPoint = tongue.position;
        }

        public void Die()
        {
            DropTarget();
        }

        /// <summary>
        /// Runs every frame while grabbing. pullStrength starts at 0 after a grab and eases toward
        /// the barnacle's value, in hard mode toward 1.5 times that value and four times faster.
        /// </summary>
        void PullTarget()
        {
            if (grabbedEntity == null)
            {
                Retract();
                return;
            }
            if (CL_GameManager.IsHardmode())
            {
                pullStrength = Mathf.Lerp(pullStrength, barnacle.pullStrength * 1.5f, Time.deltaTime * 0.8f);
            }
            else
            {
                pullStrength = Mathf.Lerp(pullStrength, barnacle.pullStrength, Time.deltaTime * 0.2f);
            }


            // Pulls harder when the entity is stretched beyond scanDistance. With scanDistance 5
            // and the entity 8 away, stretchMult is 1.6; within 5 units it stays at 1.
            float stretchMult = Mathf.Max(Vector3.Distance(tongue.position, grabbedEntity.transform.position) / barnacle.scanDistance, 1f);
            if (grabbedEntity.GetTagger().HasTag("Player"))
            {
                ENT_Player p = grabbedEntity.GetComponent<ENT_Player>();
                if (p != null)
                {
                    // The player is flagged as grappled again on every pull frame, and every
                    // release path clears that flag.
                    p.SetGrappled(true, barnacle);
                }
            }
            // The pull points from the entity toward the tongue base and scales with deltaTime, so
            // its strength does not depend on frame rate.
            grabbedEntity.TonguePull((tongue.position - grabbedEntity.transform.position).normalized * Time.deltaTime * pullStrength * stretchMult);

            // The handhold becomes unclimbable once the entity rises above the tongue base.
            if (grabbedEntity.transform.position.y > tongue.position.y)
            {
                tongueHandhold.climbMult = 0f;
            }
            else
            {
                tongueHandhold.climbMult = 1f;
            }
        }

        void ArriveAtTarget()
        {
   
        }

        void ScanForPlayer()
        {
            RaycastHit hit;
            // The linecast returns only the first collider on playerMask between base and tip. A
            // collider without a GameEntity is skipped.
            if (Physics.Linecast(tongue.position, reachPoint, out hit, barnacle.playerMask))
            {
                grabbedEntity = hit.collider.GetComponent<GameEntity>();

                if (grabbedEntity == null)
                {
                    return;
                }

                // An entity is ignored only when it has none of the grab tags and does have an
                // ignore tag. An entity carrying a grab tag is caught even if it is also
                // ignore-tagged.
                if (!(grabbedEntity.GetTagger().HasTagInList(barnacle.grabTags.ToArray())))
                {
                    if (grabbedEntity.GetTagger().HasTagInList(barnacle.ignoreTags.ToArray()))
                    {
                        grabbedEntity = null;
                        return;
                    }
                }

                if (grabbedEntity.IsDead())
                {
                    grabbedEntity = null;
                    if(state == TongueState.grabbing)
                    {
                        state = TongueState.retracting;
                    }
                    return;
                }
                
                // pullStrength is reset here so that every new grab ramps up from zero.
                state = TongueState.grabbing;
                pullStrength = 0.0f;
                grabbedEntity.Damage(0f, "Barnacle");
                barnacle.clipHandler.PlaySound("barnacle:grabbed-object");
            }
        }

        public GameEntity GetGrabbed()
        {
            return grabbedEntity;
        }

        public bool CanBite()
        {
            return canBite;
        }

        public TongueState GetState()
        {
            return state;
        }

        /// <summary>
        /// Shifts the target and the tip together, so moving the entity does not make the tongue
        /// chase its old position.
        /// </summary>
        public void OffsetTargetPoint(Vector3 o)
        {
            this.targetPoint += o;
            this.reachPoint += o;
        }
    }

    /// <summary>
    /// Each tongue runs independently, but they all share the tuning fields below.
    /// </summary>
    public List<Tongue> tongues;
    public LayerMask hitMask;
    public LayerMask playerMask;
    public Transform geo;

    public enum AudioState
    {
        idle,
        pulling,
        eating
    }

    public bool spawnPolyps = true;
    public int polypCount = 5;
    public List<GameObject> polyps;

    public float tongueScatter = 0.1f;
    /// <summary>
    /// scanDistance is the search ray length, the unit for break distances and the unit for pull
    /// stretch.
    /// </summary>
    public float scanDistance = 5f;
    public float tongueGravity = 1f;
    public float tongueSpeed = 1f;
    public float tongueRetractTime = 5f;
    public float tongueReachTimeMin = 10f;
    public float tongueReachTimeMax = 40f;
    public float tongueWiggle = 0.1f;
    public float pullStrength = 0.1f;
    float bodyWiggle = 0f;

    public float damage = 1f;
    /// <summary>
    /// attackRate is the number of seconds between bite checks. At 0.5 with damage 1, a held entity
    /// takes 2 damage per second.
    /// </summary>
    public float attackRate = 0.5f;
    float attackTime = 0f;

    float vomitTimer = 0f;
    /// <summary>
    /// Starts true so that no vomit happens until a bite's Damage call returns true.
    /// </summary>
    bool hasVomited = true;

    public bool dropOnDamage = false;

    public ParticleSystem vomitSystem;
    public ParticleSystem spikeSystem;

    Quaternion startRotation;

    bool eating = false;

    public Animator animator;

    public List<string> grabTags = new List<string> { "Player", "Prop" };
    public List<string> ignoreTags = new List<string> { "BarnacleIgnore" };
    public List<string> vomitTags = new List<string> { "BarnacleBad" };

    UT_AudioClipHandler clipHandler;
    AudioState audioState = AudioState.idle;

    public override void Start()
    {
        base.Start();
        clipHandler = GetComponent<UT_AudioClipHandler>();
        foreach (Tongue t in tongues)
        {
            t.Initialize(this);
        }
        startRotation = geo.localRotation;

        // Each polyp gets up to 10 random rays of length 4, cast back from half a unit in front of
        // the barnacle, and is skipped if all of them miss. So fewer than polypCount polyps may
        // spawn. The polyps list must be non-empty, since the integer Random.Range excludes its
        // upper bound.
        if (spawnPolyps)
        {
            Vector3 origin = transform.position + (transform.forward * 0.5f);
            for (int i = 0; i < polypCount; i++)
            {
                RaycastHit hit;
                for (int j = 0; j < 10; j++)
                {
                    if (Physics.Raycast(origin, (-transform.forward * 0.8f) + Random.onUnitSphere, out hit,4f, hitMask))
                    {
                        Instantiate(polyps[Random.Range(0, polyps.Count)], hit.point, Quaternion.LookRotation(hit.normal), transform);
                        break;
                    }
                }

            }
        }
    }

    private void LateUpdate()
    {
        HurtHeld();
        
        // During the vomit delay, the geo is jittered by noise of up to 2.5 degrees per axis,
        // since each component lies within plus or minus 0.5 and is multiplied by 5.
        if (vomitTimer > 0f && !hasVomited)
        {
            float noiseSpeed = 20f;
            Vector3 n = new Vector3(Mathf.PerlinNoise(Time.time * noiseSpeed, geo.position.y) - 0.5f,
                Mathf.PerlinNoise(-Time.time * noiseSpeed, geo.position.x) - 0.5f, Mathf.PerlinNoise(Time.time * noiseSpeed, geo.position.z) - 0.5f);
            geo.localRotation = startRotation * Quaternion.Euler(n * 5f);
            vomitTimer -= Time.deltaTime;
        }
        if (vomitTimer <= 0f && !hasVomited)
        {
            Vomit();
        }

        // Eases back toward the start rotation every frame, so the shaking settles once the timer
        // ends.
        geo.localRotation = Quaternion.Lerp(geo.localRotation, startRotation, Time.deltaTime * 3f);

        foreach (Tongue t in tongues)
        {
            t.AnimateTongue();
        }

        
        // Other loops are stopped only when the audio state changes, while the current loop keeps
        // fading in every frame. Biting takes priority over pulling.
        if (eating)
        {
            if (audioState != AudioState.eating)
            {
                clipHandler.StopSound("barnacle:pull-target");
                clipHandler.StopSound("barnacle:loop-idle");
            }
            audioState = AudioState.eating;
            clipHandler.FadeIn("barnacle:bite", Time.deltaTime * 15f);
            if (spikeSystem != null && !spikeSystem.isPlaying)
            {
                spikeSystem.Play();
            }
        }
        else
        {
            if (IsPulling())
            {
                if(audioState != AudioState.pulling)
                {
                    clipHandler.StopSound("barnacle:bite");
                    clipHandler.StopSound("barnacle:loop-idle");
                }
                audioState = AudioState.pulling;
                clipHandler.FadeIn("barnacle:pull-target", Time.deltaTime * 15f);
            }
            else
            {
                // Idle fades the bite and pull loops out instead of stopping them. The spike
                // particles stop only here.
                audioState = AudioState.idle;
                clipHandler.FadeSound("barnacle:bite", 0f, Time.deltaTime * 15f);
                clipHandler.FadeSound("barnacle:pull-target", 0f, Time.deltaTime * 15f);
                clipHandler.FadeIn("barnacle:loop-idle", Time.deltaTime * 15f);
                if (spikeSystem != null && spikeSystem.isPlaying)
                {
                    spikeSystem.Stop();
                }
            }
            
        }
    }

    /// <summary>
    /// The dead check makes repeated kills do nothing. Each tongue drops its target, which also
    /// releases a grappled player.
    /// </summary>
    public override void Kill(string type = "")
    {
        if (dead)
        {
            return;
        }
        base.Kill();
        clipHandler.StopSound("barnacle:loop-idle");
        foreach (Tongue t in tongues)
        {
            t.Die();

        }
        clipHandler.PlaySound("barnacle:die");

        
        if (animator != null)
        {
            animator.SetBool("dead", true);
        }
    }

    /// <summary>
    /// Returns false without sound or animation once dead. With dropOnDamage set, any hit makes
    /// every tongue let go through KillTongue.
    /// </summary>
    public override bool Damage(float amount, string type)
    {
        if (dead)
        {
            return false;
        }
        clipHandler.PlaySound("barnacle:hurt");
        if (animator != null)
        {
            animator.SetTrigger("hurt");
        }
        if (dropOnDamage)
        {
            ReleaseGrapple();
        }

        return base.Damage(amount, type);
    }

    /// <summary>
    /// Between ticks, eating keeps its last value, so the bite audio continues across the whole
    /// attackRate interval.
    /// </summary>
    public void HurtHeld()
    {
        attackTime -= Time.deltaTime;
        if (attackTime > 0f)
        {
            return;
        }

        eating = false;

        attackTime = attackRate;
        // Tongues are checked in list order, and only the first one that can bite acts on each
        // tick.
        foreach (Tongue t in tongues)
        {
            if (t.CanBite())
            {
                // A vomit-tagged entity, or one whose maxHealth is zero, is spat out at once. The
                // vomit skips the delay.
                if (t.GetGrabbed() != null && (t.GetGrabbed().GetTagger().HasTagInList(vomitTags.ToArray()) || t.GetGrabbed().maxHealth == 0f))
                {
                    t.Retract();
                    Vomit();
                    return;
                }
                if (t.GetGrabbed() != null)
                {
                    // A true result from Damage arms the vomit, which fires after the one-second
                    // shake set below.
                    if (t.GetGrabbed().Damage(damage, "barnacle"))
                    {
                        hasVomited = false;
                    }
                }
                else
                {
                    t.Retract();
                }
                eating = true;

                
                vomitTimer = 1f;
                break;
            }
        }
        
    }

    void Vomit()
    {
        if (vomitSystem != null)
        {
            vomitSystem.Play();
        }
        hasVomited = true;
        clipHandler.PlaySound("barnacle:burp");
    }

    /// <summary>
    /// True while any tongue is grabbing. It selects the pulling audio.
    /// </summary>
    bool IsPulling()
    {
        foreach (Tongue t in tongues)
        {
            if (t.GetState() == Tongue.TongueState.grabbing)
            {
                return true;
            }
        }
        return false;
    }

    public void ReleaseGrapple()
    {
        foreach(Tongue t in tongues)
        {
            t.KillTongue();
        }
    }

    /// <summary>
    /// Tongue points are stored in world space, so they are shifted up by the same amount as the
    /// entity.
    /// </summary>
    public override void OffsetEntity(float amount)
    {
        base.OffsetEntity(amount);
        foreach(Tongue t in tongues)
        {
            t.OffsetTargetPoint(Vector3.up * amount);
        }
    }
}
