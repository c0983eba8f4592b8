/*
 * Drives a flying enemy that wanders between random spots, locks onto a tagged target it can see,
 * and charges into that target from time to time to deal damage and knockback. Each physics step,
 * FixedUpdate runs AI and then Movement. AI picks targetPosition and the movement state. Movement
 * steers toward that point with a PID force plus Perlin noise, then turns the body toward a look
 * vector. Target data lives in one shared Target instance. Its visibility is refreshed only on
 * tick frames, and its timer clears it once sight has been lost long enough. A charge ends after
 * about one second of thrust or on the first collision, whichever comes first.
 */
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering.PostProcessing;

public class DEN_Drone : Denizen {
    public float flySpeed = 1f;
    public float flySpeedClamp = 1f;
    public float crawlSpeed = 1f;
    [Header("Drone")]
    public LayerMask flyMask;
    public float hoverDistance = 1f;
    public float rotationSpeed = 2f;
    public float maxBankAngle = 45f;
    public float hoverTimeMin = 1f;
    public float hoverTimeMax = 2f;
    private float hoverTime;
    public float chargeHitForce = 2f;
    
    public MovementState moveState;
    
    public enum AIStates {
        searching,
        wandering,
        hunting,
        charging
    }
    
    [Header("AI")]
    public AIStates aiState = AIStates.wandering;
    public float loseTargetTimer = 5f;
    public float chargeDistance;
    public bool willCharge = true;
    public float chargeWindup = 3f;
    public float chargeCooldown = 10f;
    private float chargeTime;
    private float chargeCooldownTime;
    public bool lookForTarget = true;
    
    [Header("Physics")]
    public float pGain = 1f;
    public float iGain = 0.1f;
    public float dGain = 0.5f;

    private Vector3 positionErrorSum = Vector3.zero;
    private Vector3 lastPositionError = Vector3.zero;
    
    public float noiseIntensity = 0.5f;
    public float noiseFrequency = 1f;
    
    private float restTimer;
    private bool foundRestSpot;
    private bool hasCharged;
    
    public AudioSource flyAudio;
    private float flyAudioTarget;

    private Collision collision;
    
    private DEN_Drone.Target droneTarget;
    
    private Vector3 targetMoveVector;
    
    public bool alwaysTargetPlayer;

    public string[] targetTags;

    private Vector3 lookVector;
    
    //Raycast
    private RaycastHit searchRaycast;

    private bool grounded;
    private Vector3 wallNormal;

    private Vector3 facingDir;

    private Rigidbody rigid;
    private float noiseOffsetX;
    private float noiseOffsetY;
    private float noiseOffsetZ;
    private Vector3 landDir;
    
    public enum MovementState {
        flying,
        charging
    }

    /// <summary>
    /// Holds what the drone knows about its current target. Clear resets only the references and
    /// visibility; lastSighted and lastSightedTimer keep their old values.
    /// </summary>
    public class Target {
        public Transform transform;
        public ObjectTagger tagger;
        public GameEntity entity;
        public Vector3 lastSighted;
        public bool isVisible;
        public float lastSightedTimer;

        public void Clear() {
            transform = null;
            tagger = null;
            entity = null;
            isVisible = false;
        }
    }

    /// <summary>
    /// Picks a first wander point before any AI step runs. Each noise axis gets its own random
    /// phase, so separate drones sample different parts of the noise curve. The fly volume set in
    /// the Inspector is stored as the level the sound fades back to.
    /// </summary>
    public override void Start() {
        base.Start();
        droneTarget = new Target();
        rigid = GetComponent<Rigidbody>();
        targetPosition = FindWanderSpot();
        
        rigid.AddForce(transform.forward);
        
        noiseOffsetX = UnityEngine.Random.Range(0f, 100f);
        noiseOffsetY = UnityEngine.Random.Range(0f, 100f);
        noiseOffsetZ = UnityEngine.Random.Range(0f, 100f);

        clipHandler = GetComponent<UT_AudioClipHandler>();
            
        // The int overload of Random.Range is used here, so the value is a whole number from 5 to
        // 14.
        restTimer = UnityEngine.Random.Range(5, 15);
        flyAudioTarget = flyAudio.volume;
        
        // Player-locked drones get their target before the first physics step, so AI never sees an
        // empty target on its first run.
        if (alwaysTargetPlayer) {
            droneTarget.transform = CL_GameManager.gMan.localPlayer.transform;
            droneTarget.tagger = CL_GameManager.gMan.localPlayer.GetTagger();
            droneTarget.entity = CL_GameManager.gMan.localPlayer;
            droneTarget.isVisible = true;
        }
    }

    public override void FixedUpdate() {
        base.FixedUpdate();
        // Refills the player reference whenever it is empty, for example after Clear, and starts
        // the lost-sight timer high.
        if (alwaysTargetPlayer && droneTarget.transform == null) {
            droneTarget.transform = CL_GameManager.gMan.localPlayer.transform;
            droneTarget.tagger = CL_GameManager.gMan.localPlayer.GetTagger();
            droneTarget.entity = CL_GameManager.gMan.localPlayer;
            droneTarget.isVisible = true;
            droneTarget.lastSightedTimer = 1000f;
        }

        // Once dead, the fly sound is lerped toward zero each step and stopped when it falls to
        // 0.1 or below. AI and steering are skipped, leaving the rigidbody to plain physics.
        if (dead) {
            //stop audio
            if (flyAudio.volume > 0.1f && flyAudio.isPlaying) {
                flyAudio.volume = Mathf.Lerp(flyAudio.volume, 0f, Time.fixedDeltaTime * 5f);
            } else if (flyAudio.isPlaying) flyAudio.Stop();
            return;
        }
        AI();
        Movement();
    }

    private void Update() {
        if (CL_UIManager.debug) {
            CL_DebugView.draw.Cross(targetPosition, 0.5f, Color.green);
        }
    }

    /// <summary>
    /// Ticks the charge cooldown, updates the lost-sight timer, runs the current state to set
    /// targetPosition and moveState, and on tick frames refreshes level parenting and target
    /// visibility. The timer logic reads the visibility stored on the last tick frame.
    /// </summary>
    private void AI() {
        float targetDistance = 0f;
        
        //Tick down charge timer
        if (chargeCooldownTime > 0f) chargeCooldownTime -= Time.fixedDeltaTime;
        
        if (this.droneTarget.transform == null) {
            aiState = AIStates.wandering;
        } else {
            targetDistance = Vector3.Distance(transform.position, this.droneTarget.transform.position);
            
            //handle target timer
            if (!this.droneTarget.isVisible)  {
                this.droneTarget.lastSightedTimer -= Time.fixedDeltaTime;
            } else {
                this.droneTarget.lastSightedTimer = loseTargetTimer;
            }
            // Clearing the target sends the drone back to wandering in the same step, before the
            // state switch runs.
            if (this.droneTarget.lastSightedTimer <= 0) {
                this.droneTarget.Clear();
                aiState = AIStates.wandering;
            }
        }

        //Handle states
        switch (aiState) {
            case AIStates.wandering:
                moveState = MovementState.flying;
                // The hover countdown runs only while the drone is within 1 unit of its wander
                // point. When the countdown reaches zero, a new point is chosen and a fresh hover
                // time is drawn between hoverTimeMin and hoverTimeMax.
                if (Vector3.Distance(this.transform.position, this.targetPosition) < 1f) {
                    if (hoverTime <= 0f) {
                        this.targetPosition = FindWanderSpot();
                        hoverTime = UnityEngine.Random.Range(hoverTimeMin, hoverTimeMax);
                    } else hoverTime -= Time.deltaTime;
                }

                // Player-locked drones leave wandering on the next step, because FixedUpdate keeps
                // refilling their target.
                if (alwaysTargetPlayer) aiState = AIStates.hunting;
                
                break;

            case AIStates.hunting:
                moveState = MovementState.flying;
                if (this.droneTarget.isVisible) {
                    // Aims for a point hoverDistance short of a spot 0.5 above the target, along
                    // the line from the drone. Example: target at (0,0,0), drone at (0,0.5,10) and
                    // hoverDistance 3 give (0,0.5,3).
                    this.targetPosition = (this.droneTarget.transform.position + (Vector3.up * 0.5f)) - ((((this.droneTarget.transform.position + (Vector3.up * 0.5f)) - transform.position)).normalized * hoverDistance);
                    // targetDistance is measured to the target's pivot, not to the raised aim
                    // point. A charge needs the cooldown to have run out and willCharge to be set.
                    if (targetDistance < chargeDistance && chargeCooldownTime <= 0f && willCharge) {
                        this.aiState = AIStates.charging;
                        clipHandler.PlaySound( "drone:chargewindup");
                    }
                } else {
                    // Without sight, the drone flies to where the target was last seen.
                    // lastSighted is only written on tick frames while the target is visible.
                    this.targetPosition = this.droneTarget.lastSighted;
                }
                break;

            case AIStates.charging:
                // During windup the aim point sits 1 unit short of the raised target position, so
                // the drone closes in before thrusting.
                this.targetPosition = (this.droneTarget.transform.position + new Vector3(0, 0.5f, 0)) - ((((this.droneTarget.transform.position + new Vector3(0, 0.5f, 0)) - transform.position)).normalized * 1f);
                chargeTime += Time.fixedDeltaTime;
                // After chargeWindup seconds, movement switches to charging and a flat 100-unit
                // force toward the target is added every step. hasCharged makes the charge sound
                // play only once.
                if (chargeTime > chargeWindup) {
                    moveState = MovementState.charging;
                    rigid.AddForce((droneTarget.transform.position - transform.position).normalized * 100f);
                    if (!this.hasCharged) {
                        this.hasCharged = true;
                        clipHandler.PlaySound("drone:charge");
                    }
                    // If no collision has ended the charge, one second after windup the drone
                    // returns to hunting and the cooldown restarts.
                    if (chargeTime > (chargeWindup + 1f)) {
                        moveState = MovementState.flying;
                        aiState = AIStates.hunting;
                        chargeCooldownTime = chargeCooldown;
                        chargeTime = 0f;
                        hasCharged = false;
                    }
                }
                break;
        }

        if (IsTickFrame()) {

            //set parent for dynamic levels
            if (WorldLoader.initialized) {
                // Reparents the drone under the nearest level's root, so it moves with that level.
                this.transform.parent = WorldLoader.GetClosestLevelToPosition(transform.position).level.GetParentRoot();
            }
            
            //handle aggro
            if (lookForTarget) {
                // The early return skips both the ground push and the sight checks for
                // player-locked drones.
                if (alwaysTargetPlayer) {
                    this.droneTarget.isVisible = true;
                    this.droneTarget.lastSighted = this.droneTarget.transform.position;
                    return;
                }
                // On tick frames, adds 50 units of upward force whenever flyMask geometry lies
                // within 3 units below, lifting the drone away from the floor.
                if (Physics.Raycast(transform.position, -Vector3.up, out RaycastHit groundHit, 3f, flyMask.value)) {
                    rigid.AddForce(Vector3.up * 50f);
                }
                if (droneTarget.transform == null) {
                    //search for target
                    FindTarget();
                } else {
                    // The target counts as visible only with line of sight and while
                    // CL_GameManager.noTarget is false.
                    if (sight.CanSeeTarget(transform.position, droneTarget.transform, sight.sightDistance, null) && !CL_GameManager.noTarget) {
                        this.droneTarget.isVisible = true;
                        this.droneTarget.lastSighted = this.droneTarget.transform.position;
                    } else {
                        this.droneTarget.isVisible = false;
                    }
                }
            } else {
                // With lookForTarget off, the target is always marked unseen, so its timer runs
                // out and it is cleared.
                this.droneTarget.isVisible = false;
            }
        }
    }

    /// <summary>
    /// Both movement states end in Fly. Afterwards targetMoveVector is added as a force and the
    /// rotation is eased toward lookVector.
    /// </summary>
    private void Movement() {
        switch (moveState) {
            case MovementState.flying:
                Fly();
                break;
            case MovementState.charging:
                Charge();
                break;
        }
        rigid.AddForce(targetMoveVector);
        ApplyBankingRotation();
    }

    private void Fly() {
        // Gravity and dynamic physics are switched on every step, so hovering depends on the PID
        // force and the ground push working against gravity.
        rigid.useGravity = true;
        rigid.isKinematic = false;
        flyAudio.volume = Mathf.Lerp(flyAudio.volume, flyAudioTarget, Time.fixedDeltaTime * 3f);
        if (this.moveState != MovementState.charging) moveState = MovementState.flying;
        // Each axis samples Perlin noise at its own offset, shifted by -0.5. This gives roughly
        // -0.5 to 0.5 per axis before scaling by noiseIntensity.
        Vector3 noiseVector = new Vector3(Mathf.PerlinNoise(Time.time * noiseFrequency + noiseOffsetX, 0) - 0.5f, 
            Mathf.PerlinNoise(Time.time * noiseFrequency + noiseOffsetY, 0) - 0.5f, 
            Mathf.PerlinNoise(Time.time * noiseFrequency + noiseOffsetZ, 0) - 0.5f);
        noiseVector *= noiseIntensity;
        Vector3 positionError = targetPosition - this.transform.position;
        Vector3 pTerm = positionError;
            
        // The integral is clamped to length 1 before this step's error is added. It can end
        // slightly above 1 but cannot grow without bound.
        positionErrorSum = Vector3.ClampMagnitude(positionErrorSum, 1f);
        positionErrorSum += positionError * Time.fixedDeltaTime;
        if (CL_UIManager.debug) {
            //Debug P I D
            CL_DebugView.draw.Arrow(transform.position, transform.position + positionErrorSum, Color.green);
            CL_DebugView.draw.Arrow(transform.position, transform.position + rigid.velocity, Color.blue);
            CL_DebugView.draw.Arrow(transform.position, transform.position + positionError, Color.red);
        }
        Vector3 iTerm = positionErrorSum;
        
        // Rate of change of the error per second. On the first step lastPositionError is zero, so
        // this is the whole error divided by the step.
        Vector3 dTerm = (positionError - lastPositionError) / Time.fixedDeltaTime;

        Vector3 pidOut = pGain * pTerm + iGain * iTerm + dGain * dTerm;
        
        // The PID output is scaled by flySpeed, then limited to flySpeedClamp. An output of length
        // 4 with both set to 1 becomes a unit force, so far goals do not get stronger pushes.
        pidOut = Vector3.ClampMagnitude(pidOut * flySpeed, flySpeedClamp);
        rigid.AddForce(pidOut + noiseVector);

        //dual vectors
        if (!this.droneTarget.isVisible) {
            lookVector = Vector3.Scale((rigid.velocity.normalized + positionError.normalized).normalized, new Vector3(1f, 0.2f, 1f));
        } else {
            // A charging drone faces straight at the target. Otherwise it faces the midpoint
            // between the target and its aim point.
            if (aiState == AIStates.charging) lookVector = this.droneTarget.transform.position - this.transform.position;
            else lookVector = Vector3.Lerp(this.droneTarget.transform.position, targetPosition, 0.5f) - this.transform.position;
        }
        
        // Stored for the next step's derivative term.
        lastPositionError = positionError;
    }

    private void Charge() {
        Fly();
        
    }

    /// <summary>
    /// Turns toward lookVector with its vertical part cut to 30%, rolling by the signed yaw
    /// difference clamped to plus or minus maxBankAngle. Example: a heading 90° to the right with
    /// maxBankAngle 45 rolls 45°. Each call, the slerp covers a fraction rotationSpeed × deltaTime
    /// of the way.
    /// </summary>
    private void ApplyBankingRotation() {
        // A near-zero look vector falls back to the direction toward targetPosition.
        if (this.lookVector.magnitude < 0.01f) lookVector = targetPosition - transform.position;
        Vector3 scaledVelocity = lookVector.normalized;
        scaledVelocity.y *= 0.3f;
        // Calculate the target banking angle
        float targetBankingAngle = Mathf.Clamp(
            Vector3.SignedAngle(transform.forward, scaledVelocity, Vector3.up),
            -maxBankAngle, maxBankAngle);

        // Calculate the target rotation with banking
        Quaternion bankingRotation = Quaternion.Euler(0, 0, -targetBankingAngle);
        Quaternion targetRotation = Quaternion.LookRotation(scaledVelocity, Vector3.up) * bankingRotation;

        // Apply the rotation with a slerp for smoother transition
        transform.rotation = Quaternion.Slerp(transform.rotation, targetRotation, Time.deltaTime * rotationSpeed);
    }
    
    /// <summary>
    /// Picks a random direction and a distance of 1 to 10. If flyMask geometry is in the way, the
    /// point moves to 2 units off the hit surface. If a line to that point is also blocked, it
    /// becomes 20% of the hit distance along the ray. Example: a wall hit at 5 units with a blocked
    /// offset point gives a point 1 unit out.
    /// </summary>
    private Vector3 FindWanderSpot() {
        Vector3 walkVector = UnityEngine.Random.onUnitSphere * UnityEngine.Random.Range(1f, 10f);
        if (Physics.Raycast(transform.position, walkVector, out RaycastHit hit, walkVector.magnitude, flyMask.value)) {
            Vector3 newTargetPosition = hit.point + hit.normal * 2f;
            if (Physics.Linecast(transform.position, newTargetPosition, flyMask.value)) {
                newTargetPosition = transform.position + walkVector.normalized * (hit.distance * 0.2f);
            }
            return newTargetPosition;
        }
        return this.transform.position + walkVector;
    }
    
    /// <summary>
    /// Takes the first collider in sight range that carries one of targetTags and is visible. No
    /// distance sorting is done, so with several candidates the choice follows the order
    /// OverlapSphere returns.
    /// </summary>
    private void FindTarget() {
        if (CL_GameManager.noTarget) return;
        
        Collider[] colliders = Physics.OverlapSphere(this.transform.position, sight.sightDistance, sight.sightMask);

        foreach (Collider collider in colliders) {
            if (ObjectTagger.TagCheck(collider.gameObject, this.targetTags, out ObjectTagger newTarget)) {
                if (sight.CanSeeTarget(this.transform.position, collider.transform, sight.sightDistance, null)) {
                    droneTarget.transform = collider.transform;
                    droneTarget.tagger = newTarget;
                    droneTarget.entity = collider.GetComponent<GameEntity>();
                    droneTarget.isVisible = true;
                    aiState = AIStates.hunting;
                    break;
                }
            }
        }
    }
    
    /// <summary>
    /// This stays null until the first Stay callback, and OnCollisionEnter skips its wandering
    /// bounce until then.
    /// </summary>
    private void OnCollisionStay(Collision other) {
        collision = other;
    }

    private void OnCollisionEnter(Collision other) {
        // Any collision during a charge ends the charge, whether or not an entity was hit.
        if (moveState == MovementState.charging) {
            ObjectTagger target = other.gameObject.GetComponent<ObjectTagger>();
            if (target != null && target.HasTag("Entity")) {
                GameEntity entity = other.gameObject.GetComponent<GameEntity>();
                float forceScale = 1f;
                float damageScale = 1f;
                // Hardmode multiplies knockback by 1.7 and damage by 2.
                if (CL_GameManager.IsHardmode()) {
                    forceScale = 1.7f;
                    damageScale = 2f;
                }

                Vector3 hitEffectVector = other.transform.position - this.transform.position;

                // Knockback is the flat direction from drone to victim plus 0.5 upward. A victim
                // straight ahead on +z gets (0,0.5,1), which normalizes to about (0,0.45,0.89).
                hitEffectVector = Vector3.Scale(hitEffectVector.normalized, new Vector3(1f, 0f, 1f)) + Vector3.up * 0.5f;
                
                entity.AddForce(hitEffectVector.normalized * chargeHitForce * forceScale);
                entity.Damage(damageScale, objectType);
                if (target.HasTag("Player")) {
                    entity.GetComponent<ENT_Player>().DropHang(0.1f);
                }
            }

            moveState = MovementState.flying;
            aiState = AIStates.hunting;
            // Hardmode shortens the cooldown to 75%, so a chargeCooldown of 10 becomes 7.5
            // seconds.
            if (CL_GameManager.IsHardmode()) {
                chargeCooldownTime = chargeCooldown * 0.75f;
            } else {
                chargeCooldownTime = chargeCooldown;
            }
            chargeTime = 0f;
            hasCharged = false;
        } else {
            if (moveState == MovementState.flying) {
                // While wandering, the drone is pushed along the stored contact impulse and
                // retargets 1 unit off that contact's first point, along its normal.
                if (aiState == AIStates.wandering && rigid != null && collision != null) {
                    rigid.AddForce(collision.impulse.normalized * 5f);
                    targetPosition = collision.contacts[0].point + collision.contacts[0].normal;
                }
            }
        }

        if (dead) grounded = true;
    }

    private void OnCollisionExit(Collision other) {
        if (dead) grounded = false;
    }

    /// <summary>
    /// Pushes are multiplied by 10 on the drone's rigidbody before the base Denizen also handles
    /// them.
    /// </summary>
    public override void AddForce(Vector3 v) {
        this.rigid.AddForce(v * 10f);
        base.AddForce(v);
    }

    /// <summary>
    /// The hurt sound plays only while the drone is alive; damage is passed on either way.
    /// </summary>
    public override bool Damage(float amount, string type) {
        if (!dead) {
            clipHandler.PlaySound("drone:hurt");
        }
        return base.Damage(amount, type);
    }

    /// <summary>
    /// Runs once, guarded by dead. It unfreezes rotation and adds a random spin so the body
    /// tumbles, moves it to CreaturePassthrough, spawns destroyObject under the same parent, zeroes
    /// health and logs a kill event.
    /// </summary>
    public override void Kill(string type = "") {
        if (dead) return;

        deathEvent.Invoke();
        
        rigid.freezeRotation = false;
        rigid.AddTorque(UnityEngine.Random.onUnitSphere * 10f);
        clipHandler.PlaySound("drone:die");
        this.gameObject.layer = LayerMask.NameToLayer("CreaturePassthrough");
        this.dead = true;
        if (destroyObject) {
            Instantiate(destroyObject, transform.position, transform.rotation, transform.parent);
        }

        health = 0f;
        CL_GameTracker.AddEventToSession(CL_GameTracker.CreateEvent(this.name, gameObject.GetInstanceID().ToString(), objectType, CL_GameTracker.Session.Tick.Event.EventType.kill, this.transform.position));
    }

    /// <summary>
    /// Target is a class, so this returns the live instance, and callers see and can change the
    /// drone's own target state.
    /// </summary>
    public Target GetTarget() {
        return droneTarget;
    }

    public UnityEvent deathEvent;
}
