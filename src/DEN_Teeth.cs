/*
 * A single enemy that moves its root transform along an A* path toward targetPosition and eases
 * separate visible geometry onto nearby level surfaces, so that it walks on floors or climbs walls
 * and ceilings. Each frame Update measures how fast the geometry really moved and runs the
 * inherited state machine. It then runs the current state's Execute, Navigation, which asks the
 * Seeker for a new path about once a second, and ClimbTowardsTarget, which steps along the
 * waypoints. Animation then uses the ray probe in GetFacingNormal to place the body and drives the
 * animator, particles and shader. The Leap coroutine takes over position while leaping is set, and
 * Navigation and ClimbTowardsTarget stand aside until it clears.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Pathfinding;
using DarkMachine.AI;

public class DEN_Teeth : AIGameEntity
{
    /// <summary>
    /// The one live DEN_Teeth. OnEnable sets it only when it is empty, and OnDisable clears it only
    /// if it still points to this object.
    /// </summary>
    public static DEN_Teeth instance;
    /// <summary>
    /// Visible body, moved apart from this transform: the path moves transform, and Animation and
    /// Leap ease geoRoot onto surfaces. realVelocity is measured from it.
    /// </summary>
    public Transform geoRoot;
    [SerializeField] public Animator anim;
    [SerializeField] public IK_Controller ik = null;
    public Transform modelCenter;
    public ParticleSystem handParticle;
    public Transform handParticleLocator;

    public ParticleSystem screenHandEffect;
    /// <summary>
    /// Cached in Awake. LateUpdate pins it to the main camera every frame so the screen hand
    /// particles stay in view.
    /// </summary>
    private Transform screenHandEffectParent;

    //Mesh
    [SerializeField] public SkinnedMeshRenderer meshRenderer;
    /// <summary>
    /// Taken from meshRenderer.material, which gives a per-renderer material instance, so the
    /// shader writes in Update affect only this body.
    /// </summary>
    private Material bodyMaterial;

    [SerializeField] public FX_Zone fxZone = null;
    public Transform cameraTakeover;

    /// <summary>
    /// Scales both the movement velocity and the animator's speedmult.
    /// </summary>
    internal float speedMult = 1;
    /// <summary>
    /// While climbing, true makes ClimbTowardsTarget ease toward chargeSpeed instead of baseSpeed.
    /// </summary>
    internal bool charging = false;
    /// <summary>
    /// When true, it stops aggression growth, path movement, the screen hand effect and surface
    /// snapping.
    /// </summary>
    internal bool locked = false;

    /// <summary>
    /// Smoothed surface normal. A dot with world up above 0.4 counts as floor (walking); anything
    /// else counts as climbing.
    /// </summary>
    Vector3 facingDir = new Vector3();

    public LayerMask levelMask;
    public float cohesionEffectMultiplier = 1f;
    public float cohesionColorMultiplier = 5f;
    public float baseSpeed = 3f;
    public float chargeSpeed = 5f;
    public float walkSpeed = 1f;
    public float stopDistance = 3f;
    public float jumpSpeed = 5f;
    public float jumpArcHeight = 3f;

    /// <summary>
    /// Eased at rate 5 per second toward walkSpeed, chargeSpeed or baseSpeed, depending on climbing
    /// and charging.
    /// </summary>
    private float curSpeed = 1;

    private bool climbing = true;

    public float attackDamage = 1f;
    public float aggression = 1f;
    public float aggressionMult = 1f;
    public float aggressionRate = .01f;
    /// <summary>
    /// Multiplies aggression growth while the player is more than 15 units away.
    /// </summary>
    public float aggressionOutOfRangeModifier = 3f;

    internal float curBarkTime = 0f;
    public float barkTime = 10f;
    /// <summary>
    /// Set when Navigation sends a path request. OnPathComplete clears it, and so does Navigation
    /// when the timer runs out again while a request is still pending.
    /// </summary>
    private bool findingPath = false;
    private Seeker seeker;
    private Path path;
    /// <summary>
    /// Seconds left before Navigation may request another path; reset to 1 after each completion.
    /// </summary>
    private float pathCheckTime = 1f;
    /// <summary>
    /// A waypoint within this distance of the root counts as reached.
    /// </summary>
    private float nextWaypointDistance = 3f;
    private int currentWaypoint = 0;
    private bool reachedEndOfPath = false;
    private float distanceToPlayer = 0f;

    /// <summary>
    /// Leap clears it so that Animation does not fight the leap's own placement of geoRoot.
    /// </summary>
    private bool snapGeo = true;

    public enum AIMoveStates
    {
        normal,
        leaping,
        climbing,
        crawling,
        falling
    }

    public bool disableAI = false;

    /// <summary>
    /// Intended movement velocity from ClimbTowardsTarget. realVelocity is what the geometry
    /// actually did.
    /// </summary>
    private Vector3 velocity = Vector3.zero;
    private Vector3 realVelocity = Vector3.zero;
    private Vector3 lastObjectPosition = Vector3.zero;

    /// <summary>
    /// Push away from nearby surfaces, rebuilt from zero on every GetFacingNormal call and added to
    /// velocity.
    /// </summary>
    private Vector3 seperationVelocity = Vector3.zero;

    private Vector3 surfaceDir = Vector3.zero;

    public float stunDamage = 3f;

    /// <summary>
    /// Nearest ray hit from GetFacingNormal. It falls back to modelCenter's position when no ray
    /// hits.
    /// </summary>
    private Vector3 closestSurface = Vector3.zero;


    /// <summary>
    /// Decays by 1 per second toward 0 and drives the _Wiggle shader value.
    /// </summary>
    private float cohesionEffect = .01f;

    bool leaping = false;

    private float curStunDamage = 0f;

    /// <summary>
    /// Console-controlled freeze. Update returns before the state machine, effects and animation
    /// run.
    /// </summary>
    private bool lockAI = false;

    /// <summary>
    /// Decays by 0.5 per second, so a value of 1 fades from full red to black in two seconds.
    /// </summary>
    private float burnEffect = 0f;

    void OnEnable()
    {
        // Makes the parent a scene root. OffsetEntity only moves the parent in that case, and
        // Despawn destroys that parent.
        transform.parent.parent = null;
        // A second enemy destroys its own parent at once, so only the first one survives.
        if (instance != null)
        {
            Despawn();
        }
        else
        {
            instance = this;
        }


        CommandConsole.AddCommand("teeth-toggleailock", SetTeethAILock, true);
    }

    void OnDisable()
    {
        if (instance == this)
        {
            instance = null;
        }

        CommandConsole.RemoveCommand("teeth-toggleailock");
    }

    void Awake()
    {
        // The inherited clip handler must be initialized before PlaySound is called.
        clipHandler.Initialize();
        clipHandler.PlaySound("teeth:spawn");
        CL_CameraControl.Shake(0.15f);

        anim.keepAnimatorStateOnDisable = true;

        seeker = GetComponent<Seeker>();

        // Seeds the position so that the first realVelocity is not measured from the world origin.
        lastObjectPosition = geoRoot.transform.position;

        screenHandEffectParent = screenHandEffect.transform.parent;

        if (target == null)
        {
            target = ENT_Player.GetPlayer().transform;
        }

        // Order matters: index 0, the wander state, becomes the starting state below.
        aiStates = new List<AIStateComponent>()
        {
            new AIC_Teeth_Wander(),
            new AIC_Teeth_Chase(),
            new AIC_Teeth_Burrow(),
            new AIC_Teeth_Wait(),
            new AIC_Teeth_Retreat()
        };

        // Every state gets the same shared stateVariables, so values written by one state are seen
        // by the others.
        foreach (AIStateComponent stateComponent in aiStates)
        {
            stateComponent.Initialize(this, stateVariables);
        }

        currentState = aiStates[0];
        currentState.Enter(this, null);

        // Player ascent rate, clamped to 0.85–2. For example, a rate of 3 clamps to 2, so
        // baseSpeed 3 becomes 6.
        baseSpeed *= Mathf.Clamp(CL_GameManager.gMan.GetPlayerAscentRate(), .85f, 2f);

        bodyMaterial = meshRenderer.material;

        // Hard mode adds its bonus after the ascent scaling, so the extra unit is not multiplied.
        if (CL_GameManager.IsHardmode())
        {
            baseSpeed += 1f;
            aggression *= 2;
        }
    }

    public override void Update()
    {
        if (lockAI)
        {
            return;
        }
        else
        {
            // Observed speed of the visible body. For example, 0.05 units in 1/60 s gives 3 units
            // per second, which later decides the idle animation.
            realVelocity = (geoRoot.transform.position - lastObjectPosition) / Time.deltaTime;
            lastObjectPosition = geoRoot.transform.position;
        }

        base.Update(); //Run finite statemachine

        // While paused the state machine has still run, but effect decay, AI movement and
        // animation are skipped.
        if (CL_GameManager.gMan.isPaused)
        {
            return;
        }

        cohesionEffect = Mathf.Max(cohesionEffect - Time.deltaTime, 0f);
        bodyMaterial.SetFloat("_Wiggle", cohesionEffect * cohesionEffectMultiplier);

        burnEffect = Mathf.Max(burnEffect - (Time.deltaTime * 0.5f), 0f);
        // The red channel follows burnEffect, so 0.5 gives (0.5, 0, 0) for both the shimmer and
        // the emission colour.
        Color myColor = Color.Lerp(Color.black, Color.red, burnEffect);
        bodyMaterial.SetColor("_ShimmerColor", myColor);
        bodyMaterial.SetColor("_EmissionColor", myColor);

        if (!disableAI)
        {
            // Cached for aggression growth here and for the particle intensities in Animation.
            distanceToPlayer = CL_GameManager.gMan.PlayerDistance(transform.position);

            sight.Update();

            // Order: the state reacts to fresh sight, Navigation may then request a path, and
            // ClimbTowardsTarget moves along the current one.
            currentState.Execute(this);

            Navigation();

            ClimbTowardsTarget();

            if (!locked)
            {
                // Normal mode clamps aggression to 0–1.35 before adding, so it can only pass 1.35
                // by one frame's increment. Hard mode doubles the rate and has no clamp. For
                // example, a rate of .01 beyond 15 units gives .03 per second.
                float aggressionModifier = aggressionRate;
                if (CL_GameManager.IsHardmode())
                {
                    aggressionModifier *= 2;
                }
                else
                {
                    aggression = Mathf.Clamp(aggression, 0f, 1.35f);
                }

                if (distanceToPlayer > 15)
                {
                    aggression += (aggressionModifier * Time.deltaTime) * aggressionOutOfRangeModifier;
                }
                else
                {
                    aggression += (aggressionModifier * Time.deltaTime);
                }
            }
        }

        // Runs even when disableAI is set, so visuals keep updating.
        Animation();

        if (CL_UIManager.debug)
        {
            CL_DebugView.draw.SphereOutline(transform.position, .3f, new Color(1, 0, 0, .6f));
            CL_DebugView.draw.Label2D(transform.position + Vector3.up, "State: " + currentState.name + " Vel: " + realVelocity, 8, Drawing.LabelAlignment.Center, Color.white);
            CL_DebugView.draw.Label2D(transform.position + Vector3.up * 1.5f, "Aggression: " + (aggression * aggressionMult), 8f, Drawing.LabelAlignment.Center, Color.red);
        }
    }

    private void LateUpdate()
    {
        screenHandEffectParent.transform.position = Camera.main.transform.position;
        screenHandEffectParent.transform.rotation = Camera.main.transform.rotation;
    }

    private void Navigation()
    {
        // During a leap the coroutine requests its own path on landing.
        if (leaping)
        {
            return;
        }

        if (pathCheckTime > 0)
        {
            pathCheckTime -= Time.deltaTime;
            return;
        }

        // When a request is still pending once the timer runs out, the flag is cleared and the
        // timer restarted, so another request can go out a second later.
        if (!findingPath)
        {
            findingPath = true;
            path = seeker.StartPath(transform.position, targetPosition, OnPathComplete);
            currentWaypoint = 0;
        }
        else
        {
            pathCheckTime = 1f;
            findingPath = false;
        }
    }

    /// <summary>
    /// On error the old path and waypoint index stay in use, but the one-second timer still
    /// restarts.
    /// </summary>
    public void OnPathComplete(Path p)
    {
        findingPath = false;
        pathCheckTime = 1f;

        if (!p.error)
        {
            path = p;
            currentWaypoint = 0;
        }
    }

    void Animation()
    {
        if (geoRoot.gameObject.activeSelf)
        {
            // Exponential ease: each frame moves the blend a deltaTime fraction of the way to 1
            // while the body is active, or to 0 otherwise.
            fxZone.blend = Mathf.Lerp(fxZone.blend, 1f, Time.deltaTime);
        }
        else
        {
            fxZone.blend = Mathf.Lerp(fxZone.blend, 0f, Time.deltaTime);
        }

        // Anything at or below 0.3 units per second of real movement counts as idle.
        if (realVelocity.magnitude <= 0.3f)
        {
            anim.SetBool("idle", true);
        }
        else
        {
            anim.SetBool("idle", false);
        }

        anim.SetFloat("speedmult", speedMult * aggression * aggressionMult);

        handParticle.transform.position = handParticleLocator.position;
        handParticle.transform.rotation = Quaternion.Lerp(handParticle.transform.rotation, handParticleLocator.rotation, Time.deltaTime);

        ParticleSystem.EmissionModule em = handParticle.emission;
        // Lerp clamps its t, so 25 particles at distance 0 fall to 0 at 10 or more. For example,
        // at 4 units the rate is 15.
        em.rateOverTimeMultiplier = Mathf.Lerp(25, 0, distanceToPlayer / (10f));

        if (!locked)
        {
            ParticleSystem.ShapeModule shape = screenHandEffect.shape;

            if (distanceToPlayer < 10)
            {
                if (!screenHandEffect.isPlaying)
                {
                    screenHandEffect.Play();
                }
            }
            else
            {
                if (screenHandEffect.isPlaying)
                {
                    screenHandEffect.Stop();
                }
            }

            // Ring radius grows from 2 at distance 0 to 3 at distance 10.
            shape.radius = Mathf.Lerp(2, 3, distanceToPlayer / (10));

            ParticleSystem.EmissionModule emission = screenHandEffect.emission;
            emission.rateOverTimeMultiplier = Mathf.Lerp(9, 0, distanceToPlayer / (10));
        }

        if (snapGeo && !locked)
        {
            Vector3 moveInput = velocity;
            facingDir = Vector3.Lerp(facingDir, GetFacingNormal().normalized, Time.deltaTime * 4);
            // The normal points mostly upward, so the body is on a floor.
            if (Vector3.Dot(facingDir, Vector3.up) > 0.4f)
            {
                if (climbing)
                {
                    climbing = false;
                }
            }
            else if (!climbing)
            {
                climbing = true;
            }
            

            if (climbing)
            {
                // On walls the back faces the surface and the head points along the movement. The
                // body sits at the nearest hit plus facingDir, so up to one unit out along the
                // normal.
                Quaternion idealRotation = Quaternion.LookRotation(-facingDir, moveInput.normalized);
                Vector3 idealLoc = facingDir;

                geoRoot.transform.rotation = Quaternion.Lerp(geoRoot.transform.rotation, idealRotation, Time.deltaTime * 8);
                geoRoot.transform.position = Vector3.Lerp(geoRoot.transform.position, closestSurface + idealLoc, Time.deltaTime * 2);

                anim.SetBool("climbing", true);
            }
            else
            {
                Vector3 idealPos = closestSurface;
                Quaternion idealRotation;

                // LookRotation needs a non-zero direction, so the body falls back to world forward
                // when not moving.
                if (moveInput.normalized != Vector3.zero)
                {
                    idealRotation = Quaternion.LookRotation(moveInput.normalized, Vector3.up);//facing right direction
                }
                else
                {
                    idealRotation = Quaternion.LookRotation(Vector3.forward, Vector3.up);
                }

                // Prefers the ground straight below within 3 units and holds the body 1.4 units
                // above it. With no hit it uses the nearest probe hit.
                if (Physics.Raycast(modelCenter.position, Vector3.down, out RaycastHit hit, 3f, levelMask))
                {
                    idealPos = hit.point;
                }

                geoRoot.transform.rotation = Quaternion.Lerp(geoRoot.transform.rotation, idealRotation, Time.deltaTime * 4);
                geoRoot.transform.position = Vector3.Lerp(geoRoot.transform.position, idealPos + Vector3.up * 1.4f, Time.deltaTime * 4);

                anim.SetBool("climbing", false);

                ik.DeactivateAllIK();
            }
        }
    }

    /// <summary>
    /// Casts 16 rays over a sphere, skewed against the current velocity, and sums the normals of
    /// every hit. It records the closest hit point and a separation push, then returns a smoothed,
    /// unnormalized result that callers normalize.
    /// </summary>
    private Vector3 GetFacingNormal()
    {
        int numOfVectors = 16;
        Vector3[] dirs = GenerateEquidistantVectors(numOfVectors);
        Vector3 ideal = Vector3.zero;

        // Half the movement direction seeds the sum, so with no hits the result leans toward where
        // it is going.
        ideal = velocity.normalized * .5f;

        float maxDistance = 3f;
        closestSurface = modelCenter.position;
        float closestDistance = Mathf.Infinity;

        seperationVelocity = Vector3.zero;

        for (int i = 0; i < numOfVectors; i++)
        {
            Vector3 dir = dirs[i] - Vector3.ClampMagnitude(velocity * 0.25f, 0.9f);
            if (Physics.Raycast(modelCenter.position, dir, out RaycastHit hit, maxDistance, levelMask))
            {
                ideal += hit.normal;

                if (hit.distance < closestDistance)
                {
                    closestDistance = hit.distance;
                    closestSurface = hit.point;
                }
                
                // Closer hits push harder. For example, a hit at 0.6 of 3 units adds the normal
                // times (2.4/3)/16*0.15 = 0.0075.
                seperationVelocity += hit.normal * (((maxDistance - hit.distance) / maxDistance) / numOfVectors) * .15f;

                if (CL_UIManager.debug)
                {
                    CL_DebugView.draw.Line(modelCenter.position, hit.point, new Color(1, 0, 0, .1f));
                    CL_DebugView.draw.Cross(hit.point, 0.3f, new Color(1, 0, 0, .1f));
                }
            }
            else
            {
                if (CL_UIManager.debug)
                {
                    CL_DebugView.draw.DashedLine(modelCenter.position, modelCenter.position + (dir * 3f), 0.1f, 0.1f, new Color(0, 1, 0, .02f));
                }
            }
        }

        // Smoothed at rate 10 per second, so one frame's probe cannot flip the facing.
        surfaceDir = Vector3.Lerp(surfaceDir, ideal, Time.deltaTime * 10);
        return surfaceDir;
    }

    /// <summary>
    /// Moves the root one frame along the path and advances the waypoint index. It hands off to
    /// StartLeap when the current waypoint sits on a leap link.
    /// </summary>
    private void ClimbTowardsTarget()
    {
        if (locked)
        {
            return;
        }

        if (leaping)
        {
            return;
        }

        // Needs a path, and a waypoint index valid in both the node list and the vector list.
        if (path == null || currentWaypoint >= path.path.Count || currentWaypoint >= path.vectorPath.Count)
        {
            return;
        }

        Vector3 dirToTarget = targetPosition - transform.position;

        reachedEndOfPath = false;

        dirToTarget = (path.vectorPath[currentWaypoint] - transform.position).normalized;

        // Any control node on the current waypoint's link ends movement for this frame. Only the
        // two leap types start a leap.
        NodeLink2 link = NodeLink2.GetNodeLink(path.path[currentWaypoint]);
        if (link != null)
        {
            if(CL_UIManager.debug)
            {
                CL_DebugView.draw.Label2D(transform.position, "Link Node: " + link.gameObject.name, 8f, Drawing.LabelAlignment.Center, Color.white);
            }

            AI_ControlNode node = link.GetComponent<AI_ControlNode>();
            if (node != null)
            {
                if (node.aiNodeType == AI_ControlNode.NodeType.farLeap || node.aiNodeType == AI_ControlNode.NodeType.shortLeap)
                {
                    StartLeap(node);
                }

                Debug.Log("Found a link node: " + link.gameObject.name);
                return;
            }
        }

        if (!climbing)
        {
            curSpeed = Mathf.Lerp(curSpeed, walkSpeed, Time.deltaTime * 5f);
        }
        else
        {
            if (charging)
            {
                curSpeed = Mathf.Lerp(curSpeed, chargeSpeed, Time.deltaTime * 5f);
            }
            else
            {
                curSpeed = Mathf.Lerp(curSpeed, baseSpeed, Time.deltaTime * 5f);
            }
        }

        // Aggression scales speed only while climbing; walking always uses a factor of 1.
        float mult = (aggression * aggressionMult);
        if (!climbing)
        {
            mult = 1;
        }

        // For example, curSpeed 3, speedMult 1 and aggression 1.2 give a target of 3.6 units per
        // second, eased at rate 5. The separation push is added on top unsmoothed.
        velocity = Vector3.Lerp(velocity, dirToTarget * curSpeed * speedMult * mult, Time.deltaTime * 5f) + seperationVelocity;

        transform.position += velocity * Time.deltaTime;

        // Skips every waypoint already within reach in one frame and stops on the last one,
        // marking the end of the path.
        while (Vector3.Distance(transform.position, path.vectorPath[currentWaypoint]) < nextWaypointDistance * 1)
        {
            if(currentWaypoint + 1 >= path.vectorPath.Count)
            {
                reachedEndOfPath = true;
                break;
            }
            else
            {
                currentWaypoint++;
            }
        }
    }

    /// <summary>
    /// Ignored while a leap is running. The nearer end of the link becomes the takeoff point and
    /// the farther end the landing point.
    /// </summary>
    public void StartLeap(AI_ControlNode controlNode)
    {
        if(leaping)
        {
            return;
        }

        NodeLink2 link = controlNode.GetLinkNode();

        float distanceToStart = Vector3.Distance(transform.position, link.StartTransform.position);
        float distanceToEnd = Vector3.Distance(transform.position, link.EndTransform.position);
        Transform endTarget = distanceToStart < distanceToEnd ? link.EndTransform : link.StartTransform; //Which point did we choose?
        Transform startTarget = distanceToStart > distanceToEnd ? link.EndTransform : link.StartTransform;

        StartCoroutine(Leap(endTarget, startTarget, controlNode));
    }

    /// <summary>
    /// Runs a windup, then a parabolic flight, then a landing settle. It sets leaping for the whole
    /// time and keeps tag 1 changed until 2.5 s after landing.
    /// </summary>
    public IEnumerator Leap(Transform leapEnd, Transform leapStart, AI_ControlNode controlNode)
    {
        curBarkTime = barkTime;

        leaping = true;

        // Flips the bit for path tag 1 in traversableTags. The end of the coroutine sets it with
        // OR.
        seeker.traversableTags = seeker.traversableTags ^ (1 << 1);

        snapGeo = false;

        // Windup lasts 2.13 s for a far leap, or 1 s with flight speed times 1.2 for a short one.
        float leapAnimTimer = 2.13f;
        float jumpSpeedMult = 1f;
        if (controlNode.aiNodeType == AI_ControlNode.NodeType.shortLeap)
        {
            leapAnimTimer = 1f;
            jumpSpeedMult = 1.2f;
            anim.SetBool("shortleap", true);
        }
        else
        {
            anim.SetBool("shortleap", false);
        }

        anim.SetBool("leaping", true);
        anim.SetTrigger("leap");

        // A landing above the root uses the link transforms' up vectors; otherwise the up vectors
        // are inverted.
        bool isFacingUp = Vector3.Dot(leapEnd.position - this.transform.position, Vector3.up) > 0;
        
        clipHandler.PlaySound("teeth:grunt");

        Quaternion startRotation;
        Quaternion endRotation;

        if (isFacingUp)
        {
            startRotation = Quaternion.LookRotation(-leapStart.forward, leapStart.up); ;
            endRotation = Quaternion.LookRotation(-leapEnd.forward, leapEnd.up);
        }
        else
        {
            startRotation = Quaternion.LookRotation(-leapStart.forward, -leapStart.up); ;
            endRotation = Quaternion.LookRotation(-leapEnd.forward, -leapEnd.up);
        }

        float animTime = 0f;

        // During the windup only the geometry eases toward the takeoff point; the root stays put.
        while (animTime < leapAnimTimer)
        {
            animTime += Time.deltaTime;
            geoRoot.transform.position = Vector3.Lerp(geoRoot.transform.position, leapStart.position, Time.deltaTime * 2);
            geoRoot.transform.rotation = Quaternion.Lerp(geoRoot.transform.rotation, startRotation, Time.deltaTime * 2);

            if(CL_UIManager.debug)
            {
                CL_DebugView.draw.Arrow(geoRoot.transform.position, geoRoot.transform.position + geoRoot.transform.up, Color.magenta);
                CL_DebugView.draw.Arrow(geoRoot.transform.position, geoRoot.transform.position + geoRoot.transform.forward, Color.blue);
            }

            yield return null;
        }

        clipHandler.PlaySound("teeth:leap");

        anim.SetBool("leaping", false);

        ik.DeactivateAllIK();

        // Snaps the geometry back onto the root before the flight.
        geoRoot.transform.position = transform.position;

        float jumpTime = 0;

        Vector3 startPosition = transform.position;
        float leapDistance = Vector3.Distance(transform.position, leapEnd.position);

        while (jumpTime < 1f)
        {
            // Progress per second is jumpSpeed*jumpSpeedMult/leapDistance. For example, 10 units
            // at jumpSpeed 5 gives 0.5 per second, a two-second flight.
            jumpTime += Time.deltaTime / leapDistance * jumpSpeed * jumpSpeedMult;

            // Parabola that is 0 at both ends and 1 at the midpoint. For example, jumpTime 0.25
            // gives 0.75 of jumpArcHeight.
            float jumpPos = -Mathf.Pow(2 * jumpTime - 1f, 2) + 1f;
            // Lands half a unit along the landing transform's forward vector.
            transform.position = Vector3.Lerp(startPosition, leapEnd.position + leapEnd.forward * .5f, jumpTime) + (Vector3.up * jumpPos * jumpArcHeight);


            geoRoot.transform.position = transform.position;
            geoRoot.transform.rotation = Quaternion.Lerp(startRotation, endRotation, jumpTime);

            if (CL_UIManager.debug)
            {
                CL_DebugView.draw.Arrow(geoRoot.transform.position, geoRoot.transform.position + geoRoot.transform.up, Color.magenta);
                CL_DebugView.draw.Arrow(geoRoot.transform.position, geoRoot.transform.position + geoRoot.transform.forward, Color.blue);
            }
            yield return null;
        }

        geoRoot.transform.rotation = endRotation;
        geoRoot.transform.position = Vector3.Lerp(geoRoot.transform.position, leapEnd.position + leapEnd.forward * .5f, Time.deltaTime * 2);

        anim.SetBool("leaping", false);

        // Plans again from the landing spot, since the old waypoints belong to the takeoff side.
        path = seeker.StartPath(transform.position, targetPosition, OnPathComplete);

        CL_CameraControl.CalculateShake(transform.position, .15f, 15f);

        snapGeo = true;

        facingDir = GetFacingNormal().normalized;

        clipHandler.PlaySound("teeth:land");

        // Half a second of settling before leaping clears and ClimbTowardsTarget and Navigation
        // resume.
        yield return new WaitForSeconds(.5f);

        facingDir = GetFacingNormal().normalized;
        geoRoot.transform.rotation = endRotation;
        leaping = false;

        yield return new WaitForSeconds(2f);

        seeker.traversableTags = seeker.traversableTags | (1 << 1);
    }

    /// <summary>
    /// Adds stun from hits and switches to retreat at the stunDamage threshold, or at once for a
    /// flare. It returns false in every case and ignores hits while retreating.
    /// </summary>
    public override bool Damage(float amount, string type)
    {
        if(currentState.name == "retreat")
        {
            return false;
        }

        clipHandler.PlaySound("teeth:hurt");

        if (type == "Hammer")
        {
            // With stunDamage 3, a Hammer hit of 8 adds 1, so three such hits cause a retreat.
            amount /= 8f;
        }

        curStunDamage += amount;

        curBarkTime = barkTime;
        Debug.Log("Taken Damage!");

        if (curStunDamage >= stunDamage || type == "flare")
        {
            curStunDamage = 0;
            ChangeState("retreat");
        }
        return false;
    }

    /// <summary>
    /// Fibonacci sphere: y steps evenly from 1 to -1 and each point turns by the golden angle.
    /// numPoints must be at least 2 because the step divides by numPoints - 1.
    /// </summary>
    private Vector3[] GenerateEquidistantVectors(int numPoints)
    {
        Vector3[] vectors = new Vector3[numPoints];
        float goldenAngle = Mathf.PI * (3 - Mathf.Sqrt(5)); // Golden angle in radians

        for (int i = 0; i < numPoints; i++)
        {
            float y = 1 - (i / (float)(numPoints - 1)) * 2; // Map i to y from 1 to -1
            float radius = Mathf.Sqrt(1 - y * y); // Radius at y

            float theta = goldenAngle * i; // Angle around the y-axis

            // Convert spherical to Cartesian coordinates
            float x = Mathf.Cos(theta) * radius;
            float z = Mathf.Sin(theta) * radius;

            vectors[i] = new Vector3(x, y, z);
        }

        return vectors;
    }

    public void Despawn()
    {
        // Destroying the parent also removes this child object.
        Destroy(transform.parent.gameObject);
    }

    public void SetTeethAILock(string[] args)
    {
        // With no argument the lock toggles. Otherwise the first argument is parsed, and
        // Convert.ToBoolean throws on text other than true or false.
        if(args.Length == 0)
        {
            lockAI = !lockAI;
            CommandConsole.Log("Teeth AI set to " + lockAI.ToString());
            return;
        }

        lockAI = System.Convert.ToBoolean(args[0]);

        CommandConsole.Log("Teeth AI set to " + lockAI.ToString());
    }

    /// <summary>
    /// Update decays the value by 1 per second from here.
    /// </summary>
    public void SetCohesionEffect(float f)
    {
        cohesionEffect = f;
    }

    public void SetBurnEffect(float f)
    {
        burnEffect = f;
    }

    /// <summary>
    /// Shifts the whole rig vertically, but only while its parent is a scene root.
    /// </summary>
    public override void OffsetEntity(float amount)
    {
        if (transform.parent.parent == null)
        {
            transform.parent.position += Vector3.up * amount;
        }
    }
}
