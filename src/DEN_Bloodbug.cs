/*
 * Drives a flying creature each physics step: AI picks a state (wandering, resting, hunting or
 * charging) and a target position, then Movement turns that into rigidbody forces through a PID
 * controller, or into clinging to a surface when landed. FixedUpdate runs AI and Movement in that
 * order while the creature is alive, and they share targetPosition, moveState and the Target
 * record. Collision callbacks feed back in: a hit while charging damages an Entity-tagged object
 * and ends the charge, and contact while resting switches to landed crawling. Once dead, only the
 * buzz fade and the turn along the fall run.
 */
using System;
using UnityEngine;

public class DEN_Bloodbug : Denizen
{
    [Header("Bloodbug")]
    public LayerMask flyMask;
    float hoverTime;
    public MovementState moveState;
    /// <summary>
    /// Holds the current prey: its transform and tag data, where it was last seen, whether the last
    /// sight check saw it, and a countdown that AI lowers while the prey is hidden. Clear leaves
    /// lastSighted and lastSightedTimer untouched.
    /// </summary>
    public class Target
    {
        public Transform transform;
        public ObjectTagger tagger;
        public GameEntity entity;
        public Vector3 lastSighted;
        public bool isVisible;
        public float lastSightedTimer;

        public void Clear()
        {
            transform = null;
            tagger = null;
            entity = null;
            isVisible = false;
        }
    }

    /// <summary>
    /// Decision states; each one sets where the creature flies, while MovementState sets how it
    /// gets there.
    /// </summary>
    public enum AIStates
    {
        searching,
        wandering,
        resting,
        hunting,
        charging
    }

    public float flySpeed = 1f;
    public float flySpeedClamp = 1f;
    public float crawlSpeed = 1f;
    public float rotationSpeed = 2f;
    public float maxBankAngle = 45f; // Maximum banking angle in degrees
    public float hoverTimeMin = 1f;
    public float hoverTimeMax = 2f;
    public float chargeHitForce = 2f;

    [Header("AI")]
    public AIStates aiState = AIStates.wandering;

    /// <summary>
    /// Radius of the overlap search in FindTarget and the range passed to every sight check.
    /// </summary>
    public float sightDistance;
    /// <summary>
    /// Seconds a target may stay unseen before AI clears it; the countdown refills to this value on
    /// each step the target is visible.
    /// </summary>
    public float loseTargetTimer = 5f;
    /// <summary>
    /// Charging starts only when the target is closer than this and chargeCooldownTime has run out.
    /// </summary>
    public float chargeDistance;
    /// <summary>
    /// Seconds of windup before the pull toward the target begins; the dash then lasts one more
    /// second.
    /// </summary>
    public float chargeWindup = 3f;
    public float chargeCooldown = 10f;
    float chargeTime;
    float chargeCooldownTime;

    /// <summary>
    /// Counts down twice over: while wandering it is the time until resting begins, and once a rest
    /// spot is found it is the time spent resting.
    /// </summary>
    float restTimer;
    bool foundRestSpot;
    bool hasCharged;

    AudioSource flyAudio;
    /// <summary>
    /// Volume read from the AudioSource at start; Fly fades back up to it after crawling or death
    /// faded the buzz.
    /// </summary>
    float flyAudioTarget;
    /// <summary>
    /// Latest contact from OnCollisionStay or a resting OnCollisionEnter; Crawl reads it to know it
    /// is touching a surface.
    /// </summary>
    Collision collision;

    [Header("Physics")]
    public float pGain = 1f;

    public float iGain = 0.1f;
    public float dGain = 0.5f;
    /// <summary>
    /// Integral and last error of the PID in Fly; both persist across steps and across state
    /// changes.
    /// </summary>
    private Vector3 positionErrorSum = Vector3.zero;
    private Vector3 lastPositionError = Vector3.zero;
    /// <summary>
    /// Scale and speed of the Perlin wobble added to the flying force.
    /// </summary>
    public float noiseIntensity = 0.5f;
    public float noiseFrequency = 1f;

    public enum MovementState
    {
        flying,
        landed,
        charging
    }

    public bool alwaysTargetPlayer;

    Target bloodbugTarget;
    Vector3 targetMoveVector;
    public string[] targetTags;
    Vector3 lookVector;
    RaycastHit searchRaycast;
    /// <summary>
    /// Set by collision callbacks; while false, Crawl falls back to flying.
    /// </summary>
    bool grounded;
    /// <summary>
    /// Surface normal used as the up axis while clinging.
    /// </summary>
    Vector3 wallNormal;
    Vector3 facingDir;
    Rigidbody rigid;

    float noiseOffsetX;
    float noiseOffsetY;
    float noiseOffsetZ;
    /// <summary>
    /// Preferred crawl heading, kept roughly tangent to the wall by the reroll test in Crawl.
    /// </summary>
    Vector3 landDir;

    [Header("Visuals")]
    public Animator animator;

    /// <summary>
    /// Sets up the target record, rigidbody and a first wander spot, and randomises the three noise
    /// offsets so bugs don't wobble in step. The integer Range overload makes the first rest begin
    /// after a whole 5 to 14 seconds. With alwaysTargetPlayer the local player becomes the target
    /// at once.
    /// </summary>
    public override void Start()
    {
        base.Start();
        bloodbugTarget = new Target();
        rigid = GetComponent<Rigidbody>();
        targetPosition = FindWanderSpot();
        rigid.AddForce(transform.forward);
        noiseOffsetX = UnityEngine.Random.Range(0f, 100f);
        noiseOffsetY = UnityEngine.Random.Range(0f, 100f);
        noiseOffsetZ = UnityEngine.Random.Range(0f, 100f);
        clipHandler = GetComponent<UT_AudioClipHandler>();
        flyAudio = GetComponent<AudioSource>();
        restTimer = UnityEngine.Random.Range(5, 15);
        flyAudioTarget = flyAudio.volume;

        if (alwaysTargetPlayer)
        {
            bloodbugTarget.transform = CL_GameManager.gMan.localPlayer.transform;
            bloodbugTarget.tagger = CL_GameManager.gMan.localPlayer.GetTagger();
            bloodbugTarget.entity = CL_GameManager.gMan.localPlayer;
            bloodbugTarget.isVisible = true;
        }
    }

    public override void FixedUpdate()
    {
        base.FixedUpdate();

        if (alwaysTargetPlayer)
        {
            // Reacquires the player whenever the transform is null, with a large sighted timer so
            // the target is not dropped straight away.
            if (bloodbugTarget.transform == null)
            {
                bloodbugTarget.transform = CL_GameManager.gMan.localPlayer.transform;
                bloodbugTarget.tagger = CL_GameManager.gMan.localPlayer.GetTagger();
                bloodbugTarget.entity = CL_GameManager.gMan.localPlayer;
                bloodbugTarget.isVisible = true;
                bloodbugTarget.lastSightedTimer = 1000f;
            }
        }

        if (dead)
        {
            // While dead, the volume lerps down until it reaches 0.1, then the source stops.
            if (flyAudio.volume > 0.1f && flyAudio.isPlaying)
                flyAudio.volume = Mathf.Lerp(flyAudio.volume, 0, Time.fixedDeltaTime * 5);
            else if (flyAudio.isPlaying)
                flyAudio.Stop();

            // Above 1 unit per second the body turns to point along its fall; slower, it snaps to
            // world forward.
            if (rigid.velocity.magnitude > 1)
            {
                Quaternion targetRotation = Quaternion.LookRotation(rigid.velocity.normalized, transform.forward);
                transform.rotation = Quaternion.Lerp(transform.rotation, targetRotation, Time.fixedDeltaTime * 10f);
            }
            else
            {
                transform.rotation = Quaternion.LookRotation(Vector3.forward); // Reset rotation when not moving
            }
        }
        else
        {
            // AI runs first so this step's forces use the current state and targetPosition.
            AI();
            Movement();
        }
    }

    public override void Update()
    {
        base.Update();
        if (CL_UIManager.debug)
        {
            CL_DebugView.draw.Cross(targetPosition, 0.5f, Color.green);
        }
    }

    /// <summary>
    /// Updates the charge cooldown and target memory, acts on aiState to set targetPosition and
    /// moveState, then on tick frames refreshes visibility, lift and the target search. distance
    /// stays 0 when there is no target.
    /// </summary>
    private void AI()
    {
        float distance = 0;
        if (chargeCooldownTime > 0)
            chargeCooldownTime -= Time.fixedDeltaTime;

        // Without a target every state but resting drops to wandering, so the hunting and charging
        // cases below always have a non-null transform.
        if (bloodbugTarget.transform == null)
        {
            if (aiState != AIStates.resting)
            {
                aiState = AIStates.wandering;
            }
        }
        else
        {
            distance = Vector3.Distance(transform.position,
                bloodbugTarget.transform.position);

            if (!bloodbugTarget.isVisible) //Count down to lose target
            {
                bloodbugTarget.lastSightedTimer -= Time.fixedDeltaTime;
            }
            else
                bloodbugTarget.lastSightedTimer = loseTargetTimer;

            // Example: with loseTargetTimer 5 and a 0.02 second step, the target is dropped after
            // 250 unseen steps.
            if (bloodbugTarget.lastSightedTimer <= 0)
            {
                bloodbugTarget.Clear();
                aiState = AIStates.wandering;
            }
        }

        switch (aiState) //Logic where to fly
        {
            case AIStates.wandering:
                moveState = MovementState.flying;
                // Within 1 unit the bug hovers for hoverTime before picking the next spot;
                // hoverTime is rerolled only when a new spot is chosen.
                if (Vector3.Distance(transform.position, targetPosition) < 1f) // Arrived at target position
                {
                    if (hoverTime <= 0f)
                    {
                        targetPosition = FindWanderSpot();
                        hoverTime = UnityEngine.Random.Range(hoverTimeMin, hoverTimeMax);
                    }
                    else
                        hoverTime -= Time.deltaTime;
                }

                restTimer -= Time.fixedDeltaTime; //TIME UNTIL WE SEARCH FOR A SPOT TO LAND
                // At zero the bug switches to resting with a fresh 10 to 29 second rest, and
                // foundRestSpot is reset so resting first looks for a surface.
                if (restTimer <= 0)
                {
                    aiState = AIStates.resting;
                    restTimer = UnityEngine.Random.Range(10, 30);
                    foundRestSpot = false;
                }

                // Overrides the wandering result on the same step, so such a bug goes straight to
                // hunting.
                if (alwaysTargetPlayer)
                {
                    aiState = AIStates.hunting;
                }

                break;
            case AIStates.resting:
                // FindRestSpot casts one random ray per step until it hits; until then
                // targetPosition is a wander spot. Because the check below follows, the rest
                // countdown starts on the same step a spot is found.
                if (!foundRestSpot)
                {
                    targetPosition = FindRestSpot();
                }

                if (foundRestSpot)
                {
                    restTimer -= Time.fixedDeltaTime; //TIME SPENT RESTING
                    if (restTimer <= 0)
                    {
                        // Leaving rest restores flying and sets a shorter gap of 2 to 9 seconds
                        // before the next rest.
                        moveState = MovementState.flying;
                        aiState = AIStates.wandering;
                        targetPosition = FindWanderSpot();
                        restTimer = UnityEngine.Random.Range(2, 10);
                    }
                }

                break;
            case AIStates.hunting:
                moveState = MovementState.flying;
                if (bloodbugTarget.isVisible)
                {
                    // Aims 1 unit short of a point half a unit above the target, along the line
                    // from the bug. Example: bug at (0,0.5,5) and target at the origin give
                    // targetTop (0,0.5,0) and a goal of (0,0.5,1).
                    Vector3 targetTop = bloodbugTarget.transform.position + Vector3.up * 0.5f;
                    targetPosition = targetTop - (targetTop - transform.position).normalized * 1f;
                    if (distance < chargeDistance && chargeCooldownTime <= 0)
                    {
                        aiState = AIStates.charging;
                        animator.SetBool("charging", true);
                        clipHandler.PlaySound("bloodbug:chargewindup");
                    }
                }
                else
                {
                    // A hidden target is chased to where it was last seen until the lose timer
                    // runs out.
                    targetPosition = bloodbugTarget.lastSighted;
                }

                break;
            case AIStates.charging:
                // Keeps following the target during windup, with the same 1 unit standoff as
                // hunting.
                Vector3 targetTop1 = bloodbugTarget.transform.position + Vector3.up * 0.5f;
                targetPosition = targetTop1 - (targetTop1 - transform.position).normalized * 1f;
                chargeTime += Time.fixedDeltaTime;
                // After chargeWindup seconds, each step for one more second adds a pull of 50
                // toward the target, the charge sound plays once through hasCharged, and the
                // charge then ends in hunting with the cooldown set. A collision while charging
                // ends it sooner in OnCollisionEnter.
                if (chargeTime > chargeWindup)
                {
                    moveState = MovementState.charging;
                    rigid.AddForce((bloodbugTarget.transform.position - transform.position).normalized * 50);
                    if (!hasCharged)
                    {
                        hasCharged = true;
                        clipHandler.PlaySound("bloodbug:charge");
                    }

                    if (chargeTime > chargeWindup + 1)
                    {
                        moveState = MovementState.flying;
                        aiState = AIStates.hunting;
                        chargeCooldownTime = chargeCooldown;
                        chargeTime = 0;
                        hasCharged = false;
                        animator.SetBool("charging", false);
                    }
                }

                break;
        }

        // Sight, lift and target search run only on steps IsTickFrame reports, not on every
        // physics step.
        if (IsTickFrame())
        {
            // A player-locked bug skips the sight check, lift and target search and just records
            // the player's position.
            if (alwaysTargetPlayer)
            {
                bloodbugTarget.isVisible = true;
                bloodbugTarget.lastSighted = bloodbugTarget.transform.position;
                return;
            }

            // Ground within 3 units below gives an upward push of 50; this runs in every state,
            // resting included.
            if (
                Physics.Raycast(transform.position,
                    -Vector3.up, out searchRaycast, 3f, flyMask))
            {
                rigid.AddForce(Vector3.up * 50);
            }

            if (bloodbugTarget.transform == null)
            {
                FindTarget();
            }
            else
            {
                // While CL_GameManager.noTarget is set the target counts as hidden, so its lose
                // timer runs down.
                if (CanSeeTarget(bloodbugTarget.transform, sightDistance) && !CL_GameManager.noTarget)
                {
                    bloodbugTarget.isVisible = true;
                    bloodbugTarget.lastSighted = bloodbugTarget.transform.position;
                }
                else
                    bloodbugTarget.isVisible = false;
            }
        }
    }

    /// <summary>
    /// Each state method adds its own force before targetMoveVector is applied. Banking is skipped
    /// while landed so it does not override Crawl's surface-aligned rotation.
    /// </summary>
    void Movement()
    {
        switch (moveState)
        {
            case MovementState.flying:
                Fly();
                break;
            case MovementState.landed:
                Crawl();
                break;
            case MovementState.charging:
                Charge();
                break;
        }

        rigid.AddForce(targetMoveVector);
        if (moveState != MovementState.landed)
            ApplyBankingRotation();
    }

    /// <summary>
    /// Clings to a surface: on contact it turns off gravity, finds the wall normal by raycasting
    /// toward targetPosition, picks a heading along the wall, and once nearly still turns kinematic
    /// and rotates to face that heading with the wall as up. When not grounded it defers to Fly,
    /// which turns gravity and physics back on.
    /// </summary>
    void Crawl()
    {
        if (!grounded) //If not near any surfaces, fly
        {
            Fly();
            return;
        }

        flyAudio.volume = Mathf.Lerp(flyAudio.volume, 0, Time.fixedDeltaTime * 3);
        moveState = MovementState.landed;
        animator.SetBool("grounded", true);
        if (!rigid.isKinematic)
        {
            // Speed equals the remaining distance to the goal, so the approach slows as the bug
            // nears the goal.
            rigid.velocity = targetPosition - transform.position;
        }

        if (rigid.isKinematic)
        {
            transform.rotation =
                Quaternion.Lerp(transform.rotation, Quaternion.LookRotation(facingDir, wallNormal),
                    Time.fixedDeltaTime * 5f);
        }

        if (collision != null)
        {
            if (collision.contactCount > 0)
            {
                rigid.useGravity = false;
                if (!rigid.isKinematic)
                    rigid.velocity = Vector3.zero;
                // The default normal points toward the goal; a hit within 5 units replaces it with
                // the real surface normal.
                wallNormal = (targetPosition - transform.position).normalized;

                if (Physics.Raycast(transform.position, (targetPosition - transform.position), out var hit, 5f,
                        flyMask))
                {
                    wallNormal = hit.normal;
                }

                // landDir is rerolled when it points too far into or out of the wall, with a dot
                // below -0.8 or above 0.1. Example: landDir along the normal gives a dot of 1, so
                // a new random tangent heading is drawn.
                float dot = Vector3.Dot(landDir, wallNormal);
                if (dot < -0.8 || dot > 0.1f)
                    landDir = Vector3.ProjectOnPlane(UnityEngine.Random.onUnitSphere, wallNormal).normalized;

                // At 0.1 units per second or slower the body becomes kinematic, so physics stops
                // moving it and only the rotation lerp below updates it.
                if (rigid.velocity.magnitude > 0.1f)
                    facingDir = Vector3.ProjectOnPlane(landDir, wallNormal).normalized;
                else
                {
                    facingDir = Vector3.ProjectOnPlane(landDir, wallNormal).normalized;
                    rigid.isKinematic = true;
                }

                if (CL_UIManager.debug)
                {
                    CL_DebugView.draw.Arrow(transform.position, transform.position + facingDir, wallNormal, 0.5f,
                        Color.yellow);
                    CL_DebugView.draw.Arrow(transform.position, transform.position + wallNormal, wallNormal, 0.5f,
                        Color.red);
                }

                transform.rotation =
                    Quaternion.Lerp(transform.rotation, Quaternion.LookRotation(facingDir, wallNormal),
                        Time.fixedDeltaTime * 5f);
            }
        }
    }

    /// <summary>
    /// Turns gravity and physics back on, fades the buzz up, and steers with PID force plus Perlin
    /// noise.
    /// </summary>
    void Fly()
    {
        rigid.useGravity = true;
        
        rigid.isKinematic = false;
        animator.SetBool("grounded", false);
        flyAudio.volume = Mathf.Lerp(flyAudio.volume, flyAudioTarget, Time.fixedDeltaTime * 3);

        // Charging keeps its state so the charge path keeps running through here.
        if (moveState != MovementState.charging)
            moveState = MovementState.flying;

        // PerlinNoise returns values around 0 to 1, so subtracting 0.5 centres each axis near
        // zero; separate offsets keep the axes from moving together.
        Vector3 randomForce = new Vector3(
            Mathf.PerlinNoise(Time.time * noiseFrequency + noiseOffsetX, 0) - 0.5f,
            Mathf.PerlinNoise(Time.time * noiseFrequency + noiseOffsetY, 0) - 0.5f,
            Mathf.PerlinNoise(Time.time * noiseFrequency + noiseOffsetZ, 0) - 0.5f
        );

        randomForce *= noiseIntensity;

            Vector3 error = targetPosition - transform.position;
        Vector3 proportional = error; // Proportional term

        // PID on position error. Example with default gains: error (2,0,0), no change since last
        // step and a small integral give a signal of about 2. Scaled by flySpeed 1 and clamped to
        // flySpeedClamp 1, the force is 1. The integral is clamped before this step's error is
        // added, so it stays near magnitude 1 and can't wind up.
        positionErrorSum = Vector3.ClampMagnitude(positionErrorSum, 1f);
        positionErrorSum += error * Time.fixedDeltaTime; // Use UnityEngine.Time.fixedDeltaTime for physics-based control
        Vector3 integral = positionErrorSum; // Integral term

        // On the first step lastPositionError is zero, so the derivative jumps by the whole error;
        // the magnitude clamp below limits the resulting force.
        Vector3 derivative = (error - lastPositionError) / Time.fixedDeltaTime; // Derivative term

        Vector3 controlSignal = pGain * proportional + iGain * integral + dGain * derivative;
        controlSignal = Vector3.ClampMagnitude(controlSignal * flySpeed, flySpeedClamp);

        rigid.AddForce(controlSignal + randomForce);

        // lookVector feeds banking. A hidden target gives a blend of velocity and goal direction
        // with its vertical part cut to 0.2; charging faces the target; otherwise the bug faces
        // its goal.
        if (!bloodbugTarget.isVisible)
            lookVector = Vector3.Scale((rigid.velocity.normalized + error.normalized).normalized,
                new Vector3(1, .2f, 1));
        else if (aiState == AIStates.charging)
        {
            lookVector = bloodbugTarget.transform.position - transform.position;
        }
        else
            lookVector = targetPosition - transform.position;

        // Saved for the next step's derivative.
        lastPositionError = error;
    }

    void Charge()
    {
        Fly();
    }

    /// <summary>
    /// Turns toward the horizontal part of lookVector and rolls into the turn by the yaw error, up
    /// to maxBankAngle. Example: a 30 degree yaw error rolls 30 degrees, and a 60 degree error is
    /// clamped to 45.
    /// </summary>
    void ApplyBankingRotation()
    {
        // Calculate the desired yaw rotation (heading)
        Vector3 targetDirection = lookVector.normalized;
        targetDirection.y = 0; // Keep the yaw rotation in the horizontal plane
        // Calculate the yaw angle (heading)
        float yawAngle = Vector3.SignedAngle(transform.forward, targetDirection, Vector3.up);
        // Clamp the banking angle (rotation around the Z-axis)
        float bankingAngle = Mathf.Clamp(yawAngle, -maxBankAngle, maxBankAngle);
        // Create the banking rotation around the Z-axis
        Quaternion bankingRotation = Quaternion.Euler(0, 0, -bankingAngle);
        // Calculate the target rotation (yaw only)
        Quaternion targetRotation = Quaternion.LookRotation(targetDirection) * bankingRotation;
        // Smoothly rotate towards the target rotation
        transform.rotation = Quaternion.Slerp(transform.rotation, targetRotation,
            Time.deltaTime * rotationSpeed);
    }

    /// <summary>
    /// One random ray of up to 10 units per call. A hit becomes the rest spot; a miss keeps the bug
    /// flying toward a new wander spot and leaves foundRestSpot false, so the next step tries
    /// again.
    /// </summary>
    Vector3 FindRestSpot()
    {
        Vector3 dir = UnityEngine.Random.onUnitSphere;
        Vector3 restPoint;
        if (Physics.Raycast(transform.position, dir, out RaycastHit hit, 10f, flyMask))
        {
            restPoint = hit.point;
            foundRestSpot = true;
            return restPoint;
        }
        else
        {
            moveState = MovementState.flying;
            foundRestSpot = false;
            return FindWanderSpot();
        }
    }

    /// <summary>
    /// Picks a random direction 1 to 10 units long. If a surface blocks it, the goal is 2 units off
    /// the surface along its normal; if the line to that point is also blocked, the goal is 20
    /// percent of the way to the hit. Example: a hit at distance 5 with a blocked offset point
    /// gives a goal 1 unit out along the ray.
    /// </summary>
    Vector3 FindWanderSpot()
    {
        Vector3 dir = UnityEngine.Random.onUnitSphere * UnityEngine.Random.Range(1, 10.0f);
        Vector3 position;
        if (Physics.Raycast(transform.position, dir, out RaycastHit hit, dir.magnitude, flyMask))
        {
            Vector3 newPos = hit.point + (hit.normal * 2.0f);
            if (Physics.Linecast(transform.position, newPos, flyMask))
            {
                newPos = transform.position + (dir.normalized * hit.distance * 0.2f);
            }

            position = newPos;
        }
        else
        {
            position = transform.position + dir;
        }

        return position;
    }

    /// <summary>
    /// Takes the first collider in the overlap sphere that carries a target tag and passes the
    /// sight check, then switches to hunting. The order of the overlap results decides between
    /// several candidates, and entity is null when the collider has no GameEntity.
    /// </summary>
    void FindTarget()
    {
        if (CL_GameManager.noTarget)
            return;

        Collider[] hits = Physics.OverlapSphere(transform.position, sightDistance, sight.sightMask);
        foreach (var collider in hits)
        {
            if (ObjectTagger.TagCheck(collider.gameObject, targetTags, out var tagger))
            {
                if (CanSeeTarget(collider.transform, sightDistance))
                {
                    bloodbugTarget.transform = collider.transform;
                    bloodbugTarget.tagger = tagger;
                    bloodbugTarget.entity = collider.GetComponent<GameEntity>();
                    bloodbugTarget.isVisible = true;
                    aiState = AIStates.hunting;
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Refreshed on every contact step so Crawl can tell it is still touching something.
    /// </summary>
    private void OnCollisionStay(Collision other)
    {
        collision = other;
    }

    /// <summary>
    /// While charging, an Entity-tagged hit is pushed away horizontally with 0.5 of lift and takes
    /// 1 damage; hard mode doubles the damage and multiplies the push by 1.7. Any hit during the
    /// charge ends it and starts the cooldown, which is 25 percent shorter on hard mode.
    /// </summary>
    private void OnCollisionEnter(Collision other)
    {
        if (moveState == MovementState.charging) //IF ATTACKING
        {
            var tagger = other.gameObject.GetComponent<ObjectTagger>(); //Get tagger
            if (tagger != null)
            {
                if (tagger.HasTag("Entity"))
                {
                    GameEntity entity = other.gameObject.GetComponent<GameEntity>();
                    float damageMultiplier = 1;
                    float hitMultiplier = 1;

                    if (CL_GameManager.IsHardmode())
                    {
                        damageMultiplier = 2f;
                        hitMultiplier = 1.7f;
                    }

                    Vector3 dir = other.transform.position - transform.position;
                    dir = Vector3.Scale(dir.normalized, new Vector3(1, 0, 1)) + new Vector3(0, .5f, 0);
                    entity.AddForce(dir.normalized * chargeHitForce * hitMultiplier);
                    entity.Damage(1 * damageMultiplier, objectType);
                }
            }

            animator.SetTrigger("chargehit");
            animator.SetBool("charging", false);
            moveState = MovementState.flying;
            aiState = AIStates.hunting;
            if (CL_GameManager.IsHardmode())
                chargeCooldownTime = chargeCooldown * 0.75f;
            else
                chargeCooldownTime = chargeCooldown;
            chargeTime = 0;
            hasCharged = false;
        }
        else if (aiState == AIStates.resting)
        {
            moveState = MovementState.landed;
            grounded = true;
            landDir = transform.forward;
            animator.SetBool("grounded", true);
            collision = other;
        }

        // A dead body records ground contact for the animator; OnCollisionExit clears it only
        // while dead.
        if (dead)
        {
            grounded = true;
            animator.SetBool("grounded", true);
        }
    }

    private void OnCollisionExit(Collision other)
    {
        if (dead)
        {
            grounded = false;
            animator.SetBool("grounded", false);
        }
    }

    /// <summary>
    /// Applies a push as an instant velocity change on the rigidbody, then passes it to the base.
    /// </summary>
    public override void AddForce(Vector3 v)
    {
        rigid.AddForce(v, ForceMode.VelocityChange);
        base.AddForce(v);
    }

    /// <summary>
    /// Hurt sound and animation play only while alive; the base call decides the damage outcome.
    /// </summary>
    public override bool Damage(float amount, string type)
    {
        if (!dead)
        {
            clipHandler.PlaySound("bloodbug:hurt");
            animator.SetTrigger("hurt");
        }

        return base.Damage(amount, type);
    }

    /// <summary>
    /// Returns early if already dead. Otherwise it moves the body to the CreaturePassthrough layer,
    /// shrinks the capsule radius to 0.1, spawns destroyObject if one is set, and records a kill
    /// event under the object's instance id. Setting dead switches FixedUpdate to the falling path.
    /// </summary>
    public override void Kill(string type = "")
    {
        if (dead)
            return;
        
        clipHandler.PlaySound("bloodbug:die");
        animator.SetBool("dead", true);
        animator.SetLayerWeight(1, 1);
        gameObject.layer = LayerMask.NameToLayer("CreaturePassthrough");
        dead = true;

        if (destroyObject)
        {
            Instantiate(destroyObject, transform.position, transform.rotation, transform.parent);
        }
        health = 0;
        GetComponent<CapsuleCollider>().radius = .1f;
        
        CL_GameTracker.AddEventToSession(CL_GameTracker.CreateEvent(name,
            gameObject.GetInstanceID().ToString(), objectType,
            CL_GameTracker.Session.Tick.Event.EventType.kill, transform.position));
    }
}
