/*
 * Drives a fixed body that reaches for its target with a separate rigidbody hand. Each frame
 * LateUpdate measures distances and chooses one mode: retreat, follow a pathfinding route, chase
 * in the open or pull a held target. It then sets the hand's velocity through HandLocomotion.
 * Routes come from Seeker requests from body to target; when a new route arrives, the hand backs
 * up along its current route to the last node both share, then switches. While chasing in the open
 * the hand lays breadcrumb points at corners, which the arm segments bend through and the hand
 * retraces on the way back. Two static fields record which instance holds the player, so the
 * others retreat meanwhile.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Drawing;
using Pathfinding;
using System;
using Unity.Mathematics;

/// <summary>
/// Passed as the Grappler to the player's SetGrappled while it holds the player.
/// </summary>
public class DEN_VentThing : AIGameEntity,AIGameEntity.Grappler
{
    /// <summary>
    /// Steered through handRigidbody's velocity; distances are measured from both this hand and the
    /// body's own transform.
    /// </summary>
    public Transform hand;
    private Rigidbody handRigidbody;
    /// <summary>
    /// Camera-space point where the first-person hand sprite sits while the player is held.
    /// </summary>
    public Vector3 handOffset = new Vector3(0.5f, 0.5f, 0);
    public GameObject handRenderer;
    public Animator handAnimator;
    private Animator bodyAnimator;
    public SpriteRenderer handSpriteRenderer;
    private Seeker seeker;
    /// <summary>
    /// Route the hand is travelling, indexed by currentWaypoint; targetPath is the newest route to
    /// the target and replaces reachPath once the hand reaches their shared node.
    /// </summary>
    private Path reachPath;
    private Path targetPath;
    /// <summary>
    /// Breadcrumbs laid while chasing, oldest first; the arms run through them and GetPathVector
    /// pops them from the end.
    /// </summary>
    private List<Vector3> chasePlayerPath;
    private bool isChasingPlayer;
    private bool retreating;
    /// <summary>
    /// True while the hand steps backwards along reachPath; it turns off hand collisions and
    /// selects handRetreatSpeed.
    /// </summary>
    private bool repathing;

    public float activationDistance = 50f;
    public float handSpeed = 1;
    public float outOfRangeSpeedMult = 3;
    public float finalStrikeSpeedMult = 2f;
    public float handRetreatSpeed = 7;
    public float pullForce = 2;
    public float handbobAmplitude = 0.5f;
    public float handbobFrequency = 1;
    /// <summary>
    /// Radius around a waypoint inside which the hand moves on; it is 1.5 times larger while
    /// holding a target and for breadcrumbs.
    /// </summary>
    public float waypointSwitchDistance = 0.5f;
    private Vector3 lastTargetPosition;
    private bool targetVisible;
    GameEntity targetEntity;
    float targetDistance;
    float distanceFromBody;
    bool aboutToGrabTarget;

    /// <summary>
    /// Used by two checks: the free-hand stall timer in LateUpdate and the held-but-not-moving
    /// timer in PullTarget.
    /// </summary>
    float stuckTime;
    float unstickTime;
    Vector3 stuckPosition;
    Vector3 lastHandPosition;
    private int currentWaypoint;
    private int lastWaypoint;

    /// <summary>
    /// Waypoint the hand walks toward along reachPath, where 0 is the body end; repathTargetIndex
    /// is -1 when no switch is pending, else the shared node index for the newest targetPath.
    /// </summary>
    private int targetWaypointIndex;
    private int repathTargetIndex = -1;
    private float pathCheckTime = 1;
    bool reachedEndOfPath;
    bool findingPath;
    private bool hasGrabbedTarget;
    private float grabTime;

    /// <summary>
    /// If disabled mid-grab, the target is dropped so the player's gravity and grapple state are
    /// restored.
    /// </summary>
    void OnDisable()
    {
        if (hasGrabbedTarget)
        {
            DropTarget();
        }
    }

    private float retreatTime;
    /// <summary>
    /// Drains 1 per second while the held player hangs and refills 1 per second while nothing is
    /// held; at 0 the hand lets go, so with handStamina 5 a hanging player is freed after 5 s from
    /// full.
    /// </summary>
    private float curHandStamina = 5;
    public float handStamina = 5;
    private Vector3 handShake = Vector3.zero;
    private float shakeTime = 0.1f;
    public float playerStaminaDrainMult = 1;
    public float playerStaminaRecoveryMult = 0.3f;

    void Awake()
    {
        // The static flags are shared by all instances; when no holder is recorded, a leftover
        // grabbed flag is cleared.
        if (grabberVentThing == null)
        {
            playerIsGrabbed = false;
        }
        seeker = this.gameObject.AddComponent<Seeker>();
        handRigidbody=hand.GetComponent<Rigidbody>();
        bodyAnimator = GetComponent<Animator>();
        // Needs ENT_Player.playerObject to exist at Awake; every instance targets the player by
        // default.
        SetTarget(ENT_Player.playerObject.transform);
        curHandStamina = handStamina;
        // Initialize must come before the GetGroup lookups; LateUpdate later only changes the
        // volumes of these two sets.
        clipHandler.Initialize();
        clipHandler.GetGroup("hand").GetSet("fatigue").Play();
        clipHandler.GetGroup("hand").GetSet("tension").Play();
        arms = new List<Transform>();
        armRenderers = new List<MeshRenderer>();
        chasePlayerPath = new List<Vector3>();
        // Random offset of up to 0.2 units added to the reachPath waypoints the hand steers to and
        // the arms pass through.
        navOffset = UnityEngine.Random.insideUnitSphere * 0.2f;
        if(this.transform.lossyScale.x <0||this.transform.lossyScale.y<0||this.transform.lossyScale.z < 0)
        {
            this.transform.localScale = new Vector3(-1, 1, 1);
        }
    }
    public override void Update()
    {
        base.Update();
        handAnimator.SetBool("retreating", retreating);

        if (reachPath != null)
        {
            if (reachPath.vectorPath != null)
            {
                // Keeps currentWaypoint inside a shorter replacement path; for example, a 4-point
                // path with currentWaypoint 6 clamps it to 3.
                if (currentWaypoint >= reachPath.vectorPath.Count)
                {
                    if (currentWaypoint > 0)
                    {
                        currentWaypoint = reachPath.vectorPath.Count - 1;
                    }
                }
            }
        }

        // Debug overlay only: hand state, reachPath in red (RP), breadcrumbs (CP) and targetPath
        // in blue (TP).
        if(CL_UIManager.debug)
        {
            CL_DebugView.draw.Label2D((float3)hand.position, "Cur Waypoint: " + currentWaypoint + " Last: " + lastWaypoint + " Target Waypoint: " + targetWaypointIndex + " Can See Target: " + targetVisible, 14);
            if (reachPath != null&&reachPath.vectorPath.Count >= currentWaypoint-1)
            {

                CL_DebugView.draw.Arrow((float3)hand.position, (float3)reachPath.vectorPath[currentWaypoint]);
                for (int i = 0; i < reachPath.vectorPath.Count - 1; i++)
                {

                    CL_DebugView.draw.Arrow(reachPath.vectorPath[i] + navOffset, reachPath.vectorPath[i + 1] + navOffset, Color.red);
                    CL_DebugView.draw.Label2D(reachPath.vectorPath[i] + navOffset, "RP:" + i.ToString(), 14);
                }
                CL_DebugView.draw.Label2D((float3)(hand.position + Vector3.up), "Reachpath Count: " + reachPath.vectorPath.Count + " Repathing: " + repathing + " Retreating: " + retreating, 14);
            }
            if (chasePlayerPath != null && chasePlayerPath.Count > 0)
            {
                for (int i = 0; i < chasePlayerPath.Count - 1; i++)
                {

                    CL_DebugView.draw.Arrow((float3)chasePlayerPath[i], (float3)chasePlayerPath[i + 1], Color.red);
                    CL_DebugView.draw.Label2D((float3)chasePlayerPath[i], "CP:" + i.ToString(), 14);
                }
            }
            if (targetPath != null && targetPath.vectorPath.Count >= currentWaypoint - 1)
            {
                for (int i = 0; i < targetPath.vectorPath.Count - 1; i++)
                {

                    CL_DebugView.draw.Arrow((float3)targetPath.vectorPath[i], (float3)targetPath.vectorPath[i + 1], Color.blue);
                    CL_DebugView.draw.Label2D((float3)targetPath.vectorPath[i] + Vector3.up, "TP:" + i.ToString(), Color.blue);
                }
            }
        }
    }
    /// <summary>
    /// Runs after Update each frame. It refreshes arms and distances and updates the stall, sound
    /// and retreat state. Path following is used when the target is hidden or the hand is
    /// retreating, a pull when holding, otherwise a direct chase. The held mode returns after
    /// PullTarget and the watched-but-hidden case returns with the hand frozen, so neither reaches
    /// HandLocomotion.
    /// </summary>
    private void LateUpdate()
    {
        CalculateArms();
        sight.Update();
        targetPosition = target.position;
        // targetDistance is hand to target; distanceFromBody is body to target, not body to hand.
        targetDistance = Vector3.Distance(hand.position, target.position);
        distanceFromBody = Vector3.Distance(transform.position, target.position);

        // A retreating hand within 1 unit of the body is snapped home.
        if(Vector3.Distance(transform.position,hand.position)<1&&retreating)
        {
            hand.position = transform.position;
        }

        // While the target is beyond activationDistance, retreatTime is refreshed every frame,
        // keeping the hand retreating until the target comes back in range.
        if (distanceFromBody > activationDistance)
        {
            if (hasGrabbedTarget)
            {
                DropTarget();
            }

            retreatTime = 2;
        }
        Vector3 moveForce = Vector3.zero;

        if (!hasGrabbedTarget)
        {
            curHandStamina = Mathf.Clamp(curHandStamina + Time.deltaTime, 0, handStamina);
        }

        if (!hasGrabbedTarget)
        {
            // Stall check: moving under 0.2 units per second adds to stuckTime, and after 2 s
            // unstickTime gives one second with collisions off. At 60 fps the threshold is about
            // 0.0033 units per frame.
            if (Vector3.Distance(lastHandPosition, hand.position) < 0.2f * Time.deltaTime)
            {
                stuckTime += Time.deltaTime;
                if (stuckTime > 2f)
                {
                    unstickTime = 1;
                }
            }
            else
            {
                stuckTime = 0;
            }
        }

        // Collisions are off while unsticking, retreating or backtracking, and always on while
        // holding a target.
        if ((unstickTime > 0||retreating||repathing)&&!hasGrabbedTarget)
        {

            unstickTime -= Time.deltaTime;
            handRigidbody.detectCollisions = false;
        } else
        {
            handRigidbody.detectCollisions = true;
        }

        // Stored after the stall check so next frame compares against this frame's position.
        lastHandPosition = hand.position;

        // Sounds fire only when crossing 15 units from the body, tracked by targetIsCloseToBody.
        if (!targetIsCloseToBody && distanceFromBody < 15)
        {
            targetIsCloseToBody = true;
            clipHandler.PlaySound("body:anger", transform.position);
        }
        else if (targetIsCloseToBody && distanceFromBody > 15)
        {
            targetIsCloseToBody = false;
            clipHandler.PlaySound("body:targetescape", transform.position);
        }

        // Another instance holds the player, so this hand keeps retreating.
        if(playerIsGrabbed&&!hasGrabbedTarget)
        {
            retreatTime = 2.5f;
            retreating = true;
        } else if(targetDistance < 15 && distanceFromBody > 8 && !hasGrabbedTarget && !retreating&&ENT_Player.playerObject.camRoot.CanSeeTarget(hand,45) && !retreating)
        {
            if(targetVisible)
            {
                retreatTime = 2.5f;
                retreating = true;
                if(targetWaypointIndex>0)
                {
                    targetWaypointIndex = 0;
                }
                if (targetDistance < 10)
                {
                    clipHandler.PlaySound("hand:fear", hand.position);
                }
                CL_CameraControl.ShakeAtPosition(hand.transform.position, 2.5f * Time.deltaTime, 20);
            } else
            {
                handRigidbody.velocity = Vector3.zero;
                stuckTime = 0;
                return;
            }

            

        }

        // Tints the hand from white at full stamina to red at empty.
        handSpriteRenderer.color = Color.Lerp(Color.red, Color.white, curHandStamina / handStamina);

        var fatigueAudioSet = clipHandler.GetGroup("hand").GetSet("fatigue");
        // Fatigue volume eases toward the spent-stamina fraction; tension eases to its maximum
        // only while any instance holds the player.
        fatigueAudioSet.SetVolume(Mathf.Lerp(fatigueAudioSet.GetCurrentVolume(), 1 - (curHandStamina / handStamina), Time.deltaTime * 3));
        if (playerIsGrabbed)
        {
            var tensionAudioSet = clipHandler.GetGroup("hand").GetSet("tension");
            tensionAudioSet.SetVolume(Mathf.Lerp(tensionAudioSet.GetCurrentVolume(), tensionAudioSet.maxVolume,  Time.deltaTime * 1));

        } else
        {
            var tensionAudioSet = clipHandler.GetGroup("hand").GetSet("tension");
            tensionAudioSet.SetVolume(Mathf.Lerp(tensionAudioSet.GetCurrentVolume(), 0, Time.deltaTime * 1));
        }

        // Backtracking resets the goal to the body each frame; GetPathVector replaces it with
        // repathTargetIndex when a switch is pending.
        if (repathing)
        {
            targetWaypointIndex = 0;
        }

        // While retreatTime is positive the hand is sent back toward waypoint 0 and chasing stops;
        // when it runs out, retreating is cleared once.
        if (retreatTime > 0)
        {
            retreatTime -= Time.deltaTime;
            retreating = true;
            targetWaypointIndex = 0;
            isChasingPlayer = false;
        } else
        {
            if(retreating)
            {
                isChasingPlayer = false;
                retreating = false;
            }
        }

        if ((!targetVisible && !hasGrabbedTarget)||retreating)
        {
            NavigationUpdate();
            moveForce = GetPathVector();
        }
        else if(!retreating)
        {
            isChasingPlayer = false;
            // The reach sound plays once inside 5 units and rearms only beyond 8, so jitter around
            // 5 does not replay it.
            if(!hasGrabbedTarget && targetDistance < 5 && targetVisible&&!aboutToGrabTarget)
            {
                aboutToGrabTarget = true;
                clipHandler.PlaySound("hand:reachfortarget", hand.position);

            } else if(targetDistance > 8)
            {
                aboutToGrabTarget = false;
            }
            // Grabbing within 1 unit claims the static holder fields and deals 1 damage.
            if (!hasGrabbedTarget && targetDistance < 1 && targetVisible)
            {
                hasGrabbedTarget = true;
                clipHandler.PlaySound("hand:grabplayer", hand.position);
                bodyAnimator.SetBool("chomping", true);
                playerIsGrabbed = true;
                grabberVentThing = this;
                if (targetEntity != null)
                {
                    targetEntity.Damage(1, objectType);
                }
            }

            // While holding, the hand walks back toward waypoint 0 dragging the target; PullTarget
            // places the hand directly, so HandLocomotion is skipped.
            if (hasGrabbedTarget)
            {
                targetWaypointIndex = 0;
              
                moveForce = GetPathVector();
                PullTarget(moveForce);
                return;
            } else
            {
                if(targetVisible)
                {
                    isChasingPlayer = true;
                } else
                {
                    isChasingPlayer = false;
                }
                moveForce = ChasePlayer();
            }
        }
        HandLocomotion(moveForce);


    }
    /// <summary>
    /// Returns the unit direction from hand to target and extends the breadcrumb trail. The first
    /// call seeds it with the hand position. When the line from the newest breadcrumb to the hand
    /// is blocked on sight.sightMask, the hit point moved 0.2 units off the surface is added,
    /// unless it is within 0.5 of the newest breadcrumb.
    /// </summary>
    Vector3 ChasePlayer()
    {

        Vector3 dirToPlayer = (targetPosition - hand.position).normalized;
        if(chasePlayerPath.Count==0)
        {
            chasePlayerPath.Add(hand.position);
        }
        RaycastHit hit;
        if (Physics.Linecast(chasePlayerPath[chasePlayerPath.Count - 1], hand.position, out hit, sight.sightMask))
        {
            if (Vector3.Distance(hit.point, chasePlayerPath[chasePlayerPath.Count - 1]) > 0.5f)
            {
                chasePlayerPath.Add(hit.point + hit.normal * 0.2f);
            }
        }
        return dirToPlayer;

    }
    /// <summary>
    /// Discards every breadcrumb.
    /// </summary>
    void StopChasingPlayer()
    {
        chasePlayerPath = new List<Vector3>();
    }

    public void SetTarget(Transform t)
    {
        target = t;
        // targetEntity is null when the transform has no GameEntity; a grab then moves the
        // transform directly and skips damage.
        targetEntity = t.GetComponent<GameEntity>();
    }

    Vector3 navOffset;
    bool targetIsCloseToBody;
    private static bool playerIsGrabbed;
    private static DEN_VentThing grabberVentThing;

    /// <summary>
    /// Throttled to one check per second: a new body-to-target route is requested only if the
    /// target moved more than 1 unit since the last request, or none exists. The Seeker reports the
    /// finished route through OnTargetPathComplete.
    /// </summary>
    public void NavigationUpdate()
    {
        if (pathCheckTime > 0)
        {
            pathCheckTime -= Time.deltaTime;
            return;
        }
        else
        {
            float targetDelta = Vector3.Distance(lastTargetPosition, targetPosition);

            pathCheckTime = 1;
            if (targetDelta > 1 || targetPath == null)
            {
                lastTargetPosition = targetPosition;
                targetPath = seeker.StartPath(transform.position, targetPosition, OnTargetPathComplete);
            }
        }
        pathCheckTime = 1f;
    }
    /// <summary>
    /// Refreshes targetVisible from the eye's sight check on each entity tick; LateUpdate only
    /// reads the flag.
    /// </summary>
    public override void TickUpdate()
    {
        base.TickUpdate();

        if (sight.CanSeeTarget(sight.eyeObject.position, target, sight.sightDistance))
        {
            targetVisible = true;

        }
        else
        {
            targetVisible = false;
        }
    }
    /// <summary>
    /// Failed searches are ignored. The first good path also becomes reachPath; each later one sets
    /// repathTargetIndex to the last node it shares with reachPath, which GetPathVector backs up to
    /// before switching.
    /// </summary>
    public void OnTargetPathComplete(Path p)
    {
        if (!p.error)
        {
            targetPath = p;
            if (reachPath == null)
            {
                reachPath = targetPath;
            }
            if (targetPath != null && reachPath != null)
            {
                repathTargetIndex = GetLastCommonNodeIndexOnPath(reachPath, targetPath);
            }
        }
    }
    /// <summary>
    /// Walks both node lists in step and returns the last index whose positions match: a=[A,B,C,D]
    /// and b=[A,B,X] give 1. A shorter b that matches throughout gives b's last index; an immediate
    /// mismatch or an empty a gives 0.
    /// </summary>
    public int GetLastCommonNodeIndexOnPath(Path a, Path b)
    {
        for (int i = 0; i < a.path.Count; i++)
        {
            if (i >= b.path.Count)
            {
                return Mathf.Max(b.path.Count - 1, 0);
            }
            if (a.path[i].position == b.path[i].position)
            {
                if (i == a.path.Count - 1)
                {
                    return i;
                }
                else
                {
                    continue;
                }
            }
            else
            {
                return Mathf.Max(i - 1, 0);
            }
        }
        return 0;
    }

    /// <summary>
    /// Lets go without drop damage, retreats for 5 s and hides the first-person hand sprite
    /// immediately.
    /// </summary>
    public void ReleaseGrapple()
    {
        Debug.Log("Releasing!");
        DropTarget(false);
        retreatTime = 5;
        retreating = true;
        handSpriteRenderer.gameObject.SetActive(false);
    }

    /// <summary>
    /// Turns the hand and sets its velocity to vel times a speed, plus a bob. While chasing it
    /// faces the target; otherwise it faces away from the start of the arm segment ending at the
    /// hand, or along the current path segment when there are no arms. The bob traces a circle of
    /// radius handbobAmplitude in the hand's up/right plane at handbobFrequency radians per second.
    /// </summary>
    public void HandLocomotion(Vector3 vel)
    {
        Vector3 forwardMoveDir = vel;
        if (reachPath != null)
        {
            if (reachPath.vectorPath != null)
            {
                if (reachPath.vectorPath.Count > currentWaypoint)
                {
                    if (currentWaypoint >= 1)
                    {
                        // Direction of the path segment leading into the current waypoint; at
                        // waypoint 0, body to hand.
                        forwardMoveDir = reachPath.vectorPath[currentWaypoint] - reachPath.vectorPath[currentWaypoint - 1];
                    }
                    else if (currentWaypoint == 0)
                    {
                        forwardMoveDir = hand.position - (transform.position);
                    }
                }
            }
        }

        if (!isChasingPlayer)
        {
            if (arms != null)
            {
                if (arms.Count > 0)
                {
                    // Skips turning when the hand sits exactly on the arm start, which would give
                    // a zero look direction.
                    if ((hand.position - arms[lastArmID].position).sqrMagnitude != 0)
                    {
                        hand.rotation = Quaternion.Lerp(hand.rotation, Quaternion.LookRotation(hand.position - arms[lastArmID].position, Vector3.up), Time.deltaTime * 3);
                    }
                } else
                {
                    hand.rotation = Quaternion.Lerp(hand.rotation, Quaternion.LookRotation(forwardMoveDir, Vector3.up), Time.deltaTime * 3);
                }

            }
            else
            {
                hand.rotation = Quaternion.Lerp(hand.rotation, Quaternion.LookRotation(forwardMoveDir, Vector3.up), Time.deltaTime * 3);
            }
            
        } else
        {
            hand.rotation = Quaternion.Lerp(hand.rotation, Quaternion.LookRotation(target.position - hand.position, Vector3.up), Time.deltaTime * 3);
        }




        Vector3 bobForce = ((hand.up * Mathf.Sin(Time.time * handbobFrequency) + hand.right * Mathf.Cos(Time.time * handbobFrequency))) * handbobAmplitude;
        // Example: handSpeed 1 in hard mode with the target over 20 units away gives 1 x 1.5 x 3 =
        // 4.5. The final-strike boost needs the target visible and within 5, and the hand outside
        // the player's 90-degree view.
        float speed = repathing ? handRetreatSpeed : handSpeed;
        if(CL_GameManager.IsHardmode())
        {
            speed *= 1.5f;
        }
        if (!retreating&&targetDistance > 20)
        {
            speed *= outOfRangeSpeedMult;
        } else if (!retreating && targetVisible && !ENT_Player.playerObject.camRoot.CanSeeTarget(hand, 90) && targetDistance < 5)
        {
            speed *= finalStrikeSpeedMult;
        }
        handRigidbody.velocity = (vel * speed) + bobForce;
    }
    /// <summary>
    /// Returns the steering direction for path following and moves currentWaypoint. With no
    /// reachPath, or an index past its end, it aims straight at the body. Breadcrumbs take priority
    /// and are retraced newest first. Otherwise the hand steps toward targetWaypointIndex, backing
    /// up while retreating or when a pending switch lies behind it.
    /// </summary>
    public Vector3 GetPathVector()
    {
        if (reachPath == null||currentWaypoint >= reachPath.vectorPath.Count)
        {
            return (transform.position - hand.position).normalized;
        }
        else
        {
            Vector3 dir = ((reachPath.vectorPath[currentWaypoint] + navOffset) - hand.position).normalized;
            // The combined list is indexed only by currentWaypoint, which lies in the reachPath
            // part.
            List<Vector3> path = new List<Vector3>();
            path.AddRange(reachPath.vectorPath);
            bool ending = false;
            if (chasePlayerPath.Count > 0)
            {
                path.AddRange(chasePlayerPath);
                ending = true;
            }
            if (ending)
            {
                // Returned unnormalized, so HandLocomotion's velocity grows with distance to the
                // breadcrumb; each breadcrumb is removed within 1.5 x waypointSwitchDistance.
                float handDist = Vector3.Distance(hand.position, chasePlayerPath[(chasePlayerPath.Count - 1)]);
                dir = chasePlayerPath[(chasePlayerPath.Count - 1)] - hand.position;
                if (handDist < waypointSwitchDistance * 1.5f)
                {
                    chasePlayerPath.RemoveAt(chasePlayerPath.Count - 1);
                }
                return dir;
            }
            else
            {
                reachedEndOfPath = false;

                if (repathTargetIndex >= 0)
                {
                    targetWaypointIndex = repathTargetIndex;
                }
                bool switchWaypoint = false;
                // lastWaypoint <= currentWaypoint means the last step was forward or there was
                // none, so one backward step is forced at once; later backward steps need the hand
                // to reach each waypoint.
                if (targetWaypointIndex < currentWaypoint || retreating)
                {
                    if (lastWaypoint <= currentWaypoint)
                    {
                        switchWaypoint = true;
                        dir = ((reachPath.vectorPath[currentWaypoint] + navOffset) - hand.position).normalized;
                    }
                }
                float waypointDistance = Vector3.Distance(hand.position, (path[currentWaypoint]));
                float pDist = waypointSwitchDistance;
                if (hasGrabbedTarget)
                {
                    pDist *= 1.5f;
                }

                // Reaching the current waypoint allows a step in whichever direction the goal
                // lies.
                if (waypointDistance < pDist * 1)
                {
                    switchWaypoint = true;
                }
                if (switchWaypoint)
                {
                    if (currentWaypoint < targetWaypointIndex && !retreating)
                    {

                        // At the final waypoint the hand stays on it.
                        if (currentWaypoint + 1 < reachPath.vectorPath.Count)
                        {
                            lastWaypoint = currentWaypoint;
                            currentWaypoint++;
                        }
                        else
                        {
                            reachedEndOfPath = true;
                        }
                        if (!hasGrabbedTarget)
                        {
                            repathing = false;
                        }

                    }
                    else if(currentWaypoint > targetWaypointIndex || retreating)
                    {

                        // Stops at waypoint 0 and marks the hand as backtracking.
                        if (currentWaypoint > 0)
                        {
                            lastWaypoint = currentWaypoint;
                            currentWaypoint--;
                        }


                        if (!hasGrabbedTarget)
                        {
                            repathing = true;
                        }
                        dir = ((reachPath.vectorPath[currentWaypoint] + navOffset) - hand.position).normalized;

                    } else if(currentWaypoint == targetWaypointIndex && targetPath != null && targetPath.vectorPath != null && targetPath.vectorPath.Count > 0)
                    {
                        reachPath = targetPath;
                        targetWaypointIndex = targetPath.path.Count - 1;
                        repathTargetIndex = -1;
                        lastWaypoint = currentWaypoint;

                        if (!hasGrabbedTarget)
                        {
                            repathing = false;
                        }
                    }
                }

                return dir;
            }


        }

    }

    private float grabPower = 0.4f;
    /// <summary>
    /// Runs every frame while holding. The hand is placed 1 unit past the target along dir, the
    /// path direction back toward the body, and the target is pushed that way by pullForce. For the
    /// player it also disables gravity, shows the first-person hand and turns the player. It drains
    /// or restores grip and hand stamina, and lets go on stamina loss, a stall or reaching the
    /// body.
    /// </summary>
    public void PullTarget(Vector3 dir)
    {
        if (hasGrabbedTarget)
        {
            targetWaypointIndex = 0;
            Vector3 moveDir = Vector3.zero;
            if(reachPath!=null)
            {
                moveDir = dir;
            } else
            {
                moveDir = (transform.position - hand.position);
            }

            if (targetEntity != null)
            {
                hand.position = (targetPosition + ((moveDir.normalized) * 1));
                targetEntity.AddForce((moveDir.normalized) * Time.deltaTime * pullForce);

                if (targetEntity == ENT_Player.playerObject)
                {
                    ENT_Player.playerObject.SetGrappled(true, this);
                    ENT_Player.playerObject.SetGravity(false);
                    ENT_Player.playerObject.SetGravityMult(0);

                    handSpriteRenderer.gameObject.SetActive(true);
                    handRenderer.gameObject.SetActive(false);
                    Transform playerCamera = ENT_Player.playerObject.cam.transform;

                    // grabTime eases toward 1, sliding the sprite up from one unit below
                    // handOffset; DropHandSprite plays the reverse.
                    grabTime = Mathf.Lerp(grabTime, 1, Time.deltaTime * 5);
                    shakeTime -= Time.deltaTime;
                    if(shakeTime <= 0)
                    {
                        shakeTime = 0.1f;
                        // Re-rolled every 0.1 s; the radius grows with spent stamina, from 0 at
                        // full to 0.02 at empty.
                        handShake = UnityEngine.Random.insideUnitSphere * (1-(curHandStamina / handStamina)) * 0.02f;
                    }
                    Vector3 handPosition = playerCamera.TransformPoint(handOffset);
                    handSpriteRenderer.transform.position = Vector3.Lerp(handPosition + -playerCamera.transform.up, handPosition, grabTime) + handShake;
                    handSpriteRenderer.transform.rotation = playerCamera.transform.rotation;
                    Quaternion pRot = ENT_Player.playerObject.transform.rotation;
                    // Beyond 10 units from the body the player is turned away from the horizontal
                    // pull once more than 60 degrees off; closer in, toward it once more than 10
                    // degrees off.
                    if (distanceFromBody > 10)
                    {
                        if(Vector3.Angle(-Vector3.Scale(moveDir, new Vector3(1f, 0, 1f)), ENT_Player.playerObject.transform.forward) > 60)
                        {
                            ENT_Player.playerObject.transform.rotation = Quaternion.Lerp(pRot, Quaternion.LookRotation(-Vector3.Scale(moveDir, new Vector3(1f, 0, 1f)), Vector3.up), Time.deltaTime * 2);

                        }
                    } else
                    {
                        if (Vector3.Angle(Vector3.Scale(moveDir, new Vector3(1f, 0, 1f)), ENT_Player.playerObject.transform.forward) > 10)
                        {
                            ENT_Player.playerObject.transform.rotation = Quaternion.Lerp(pRot, Quaternion.LookRotation(Vector3.Scale(moveDir, new Vector3(1f, 0, 1f)), Vector3.up), Time.deltaTime * 2);

                        }
                    }
                    // Dragged within 2 units of the body: release, then kill.
                    if (distanceFromBody < 2)
                    {
                        DropTarget();
                        targetEntity.Kill(objectType);
                    }
                    // Hanging player: grip drains, 1.5 times faster in hard mode, and the hand
                    // tires 1 per second until it lets go at 0. stuckPosition follows the hand so
                    // the stall timer starts fresh when hanging ends.
                    if (ENT_Player.playerObject.IsHanging())
                    {
                        float playerGripMult = 1;
                        if(CL_GameManager.IsHardmode())
                        {
                            playerGripMult = 1.5f;
                        }
                        ENT_Player.playerObject.AddGripStrength(-(playerStaminaDrainMult * Time.deltaTime) * playerGripMult, true);
                        CL_CameraControl.Shake(0.05f * Time.deltaTime);
                        curHandStamina = Mathf.Clamp(curHandStamina - (Time.deltaTime), 0, handStamina);
                        if (curHandStamina <= 0)
                        {

                            DropTarget();
                            return;
                        }
                        stuckPosition = hand.position;
                    }
                    else if (!ENT_Player.playerObject.IsHanging())
                    {
                        // Not hanging: if the hand stays within 1 unit of stuckPosition for over 5
                        // s it lets go; meanwhile the player's grip recovers.
                        if (Vector3.Distance(stuckPosition, hand.position) < 1)
                        {

                            stuckTime += Time.deltaTime;
                            if (stuckTime > 5)
                            {
                                DropTarget();
                                stuckTime = 0;
                                return;
                            }
                        }
                        else
                        {
                            stuckPosition = hand.position;
                            stuckTime = 0;
                        }
                        ENT_Player.playerObject.AddGripStrength(playerStaminaRecoveryMult * Time.deltaTime, false);
                    }
                    CL_UIManager.instance.SetVignetteTarget("bloodied", 0.8f);
                    CL_UIManager.instance.SetVignetteTarget("fade", 0.5f);
                    CL_UIManager.instance.SetVignetteTarget("hurt", 0.5f);


                }
                else
                {
                    Debug.Log("Grabbed Something Other Than Player");
                }


            }
            else
            {
                // Target without a GameEntity: its transform is moved 1 unit behind the hand,
                // opposite the pull.
                target.position = (hand.position + ((-moveDir.normalized) * 1));
            }
        }


    }
    /// <summary>
    /// Ends a hold: clears the grab flag, starts a 5 s retreat and shows the world hand again. For
    /// the player it clears the static holder fields, restores gravity and vignettes, and animates
    /// the sprite away. It deals 2 damage unless damage is false, as ReleaseGrapple passes.
    /// </summary>
    public void DropTarget(bool damage = true)
    {
        clipHandler.PlaySound("hand:dropplayer", hand.position);
        grabTime = 0;
        hasGrabbedTarget = false;
        retreatTime = 5;
        handRenderer.gameObject.SetActive(true);

        bodyAnimator.SetBool("chomping", false);
        if (targetEntity != null)
        {
            if (targetEntity == ENT_Player.playerObject)
            {
                playerIsGrabbed = false;
                grabberVentThing = null;
                ENT_Player.playerObject.SetGravity(true);
                ENT_Player.playerObject.SetGrappled(false, this);
                ENT_Player.playerObject.SetGravityMult(1);

              
                CL_UIManager.instance.SetVignetteTarget("bloodied", 0);
                CL_UIManager.instance.SetVignetteTarget("fade", 0);
                CL_UIManager.instance.SetVignetteTarget("hurt", 0);
                if (gameObject != null)
                {
                    StartCoroutine(DropHandSprite());
                }
            }
            if (damage)
            {
                targetEntity.Damage(2, objectType);
            }

        }
    }

    /// <summary>
    /// dropTime falls from 1 to 0 over a second, so the sprite slides from handOffset to one unit
    /// below it before being hidden.
    /// </summary>
    private IEnumerator DropHandSprite()
    {
        Transform playerCamera = ENT_Player.playerObject.cam.transform;
        float dropTime = 1;
        while (dropTime > 0)
        {
            dropTime -= Time.deltaTime;
            Vector3 handPosition = playerCamera.TransformPoint(handOffset);
            handSpriteRenderer.transform.position = Vector3.Lerp(handPosition + -playerCamera.transform.up, handPosition, dropTime);
            handSpriteRenderer.transform.rotation = playerCamera.transform.rotation;
            yield return null;

        }
        handSpriteRenderer.gameObject.SetActive(false);
    }

    /// <summary>
    /// Prefab for arm segments; arms and armRenderers are parallel lists grown together, capped at
    /// 50.
    /// </summary>
    public GameObject armAsset;
    List<Transform> arms;
    List<MeshRenderer> armRenderers;
    /// <summary>
    /// Index of the segment ending at the hand; HandLocomotion faces the hand away from its start.
    /// </summary>
    int lastArmID = 0;
    /// <summary>
    /// Lays stretched arm segments from the body through passed waypoints and breadcrumbs to the
    /// hand. Points are reachPath waypoints 0 to currentWaypoint, then the breadcrumbs; after a
    /// forward step the current waypoint is dropped, as the hand has not reached it. Segment i
    /// spans path[i] to path[i+1], except segment 0 starts at the body and the last ends at the
    /// hand. Example: currentWaypoint 3 gives body to wp1, wp1 to wp2, wp2 to hand.
    /// </summary>
    void CalculateArms()
    {

        List<Vector3> path = new List<Vector3>();
        // At waypoint 0 no waypoints are added, and without breadcrumbs one arm spans body to
        // hand.
        if (currentWaypoint > 0)
        {

            for (int i = 0; i <= currentWaypoint; i++)
            {
                path.Add(reachPath.vectorPath[i] + navOffset);
            }
        }
        if (lastWaypoint <= currentWaypoint)
        {
            if (path.Count > currentWaypoint)
            {
                path.RemoveAt(currentWaypoint);
            }
        }

        if (chasePlayerPath.Count > 0)
        {
            path.AddRange(chasePlayerPath);
        }
        for (int i =0;i<path.Count;i++)
        {
            if (CL_UIManager.debug)
            {
                CL_DebugView.draw.SphereOutline((float3)path[i], 1, Color.magenta);
            }
        }

        int useableArms = (path.Count - 1);
        // Covers every point and every pooled arm, so spare arms get hidden.
        for (int i = 0; i < Mathf.Max(path.Count, Mathf.Max(arms.Count, 1)); i++)
        {



            // Adds one arm per missing index up to 50; beyond that the loop breaks and the chain
            // stops short.
            if (i >= arms.Count && arms.Count < 50 || arms.Count == 0)
            {
                arms.Add(Instantiate(armAsset, transform).transform);
                armRenderers.Add(arms[arms.Count - 1].GetComponent<MeshRenderer>());
            }
            if (i >= arms.Count)
            {
                break;
            }

            if (i == useableArms)
            {
                lastArmID = i;
            }

            if (i > useableArms && i > 0)
            {
                if (arms[i].gameObject.activeSelf)
                {
                    arms[i].gameObject.SetActive(false);
                }

            }
            else
            {
                if (!arms[i].gameObject.activeSelf)
                {
                    arms[i].gameObject.SetActive(true);
                }

                Vector3 start, end;
                bool isPath = (path != null && path.Count > useableArms);

                if (i > 0 && isPath)
                {
                    start = path[i];
                }
                else
                {
                    start = transform.position;
                }

                if (useableArms > i && isPath)
                {
                    end = path[i + 1];
                }
                else
                {
                    end = hand.position;
                }
                arms[i].position = start;
                if (end - start != Vector3.zero)
                {
                    arms[i].rotation = Quaternion.LookRotation(end - start, Vector3.up);
                }

                // Segment length goes into the z scale; _Slack and _Wiggle get 0.1 times the
                // length clamped to 1, so segments of 1 unit or more all get 0.1.
                arms[i].localScale = new Vector3(1, 1, Vector3.Distance(end, start));

                float slack = Mathf.Clamp(arms[i].localScale.z, 0f, 1f);
                armRenderers[i].material.SetFloat("_Slack", slack * 0.1f);
                armRenderers[i].material.SetFloat("_Wiggle", slack * 0.1f);
            }

        }


    }

    /// <summary>
    /// Damage makes the hand drop what it holds, damaging that target, and retreat for 5 s before
    /// the base damage runs; the base result is returned.
    /// </summary>
    public override bool Damage(float amount, string type)
    {
        if (hasGrabbedTarget)
        {
            DropTarget();
        }
        retreatTime = 5;
        retreating = true;
        if (base.Damage(amount, type))
        {
            return true;
        }
        return false;

    }

    public override void DrawGizmos()
    {

        if (GizmoContext.InSelection(this))
        {
            Draw.WireSphere((float3)transform.position, activationDistance, UnityEngine.Color.yellow);
        }
    }

    /// <summary>
    /// Breadcrumbs and lastHandPosition are raised by amount too, so the stall check sees no jump;
    /// the route is rebuilt a frame later.
    /// </summary>
    public override void OffsetEntity(float amount)
    {
        base.OffsetEntity(amount);
        for (int i = 0; i < chasePlayerPath.Count; i++)
        {
            chasePlayerPath[i] += Vector3.up * amount;
        }
        StartCoroutine(RepathAfterOffset());
        lastHandPosition += Vector3.up * amount;
    }

    /// <summary>
    /// After one frame it requests a body-to-hand path, uses it as reachPath at once, and snaps the
    /// hand back to the body at waypoint 0.
    /// </summary>
    IEnumerator RepathAfterOffset()
    {

        currentWaypoint = 0;
        yield return null;

        targetPath = seeker.StartPath(transform.position, hand.position, OnTargetPathComplete);
        this.reachPath = targetPath;

        currentWaypoint = 0;
        hand.position = transform.position;
    }
}
