/*
 * Steers a climbing creature toward a target using A* paths, rigidbody velocity, and a sphere of
 * raycasts that decides how firmly it clings to surfaces. Each Update, DecisionTree picks hunting,
 * chasing or charging from line of sight and a fading memory, and from time to time requests a
 * path to the remembered point; OnPathComplete installs the result. Movement then follows the
 * waypoints, or heads straight for a stop point near the target when charging. ScanAround senses
 * nearby geometry, sets the grip that offsets the added gravity, and updates the surface direction
 * the body turns toward. Limb is a separate IK helper that scores candidate grab points and eases
 * a limb toward the chosen one.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions.Must;
using Pathfinding;
using System.Linq;
using FastIKFabric = DitzelGames.FastIK.FastIKFabric;

[RequireComponent (typeof(UT_AudioClipHandler))]
public class TheClamberer : MonoBehaviour
{     
    [Header("Movement")]
    public float huntSpeed = 1;
    public float chaseSpeed;       
    public float stopDistance = 3;
    Vector3 velocity;

    Rigidbody rigid;
    
    //AI
    [Header("AI")]
    public ClambererAIStates aiState = ClambererAIStates.hunting;
    public AIMoveStates moveState = AIMoveStates.normal;
    public Transform target;
    public float sightDistance=10;
    public float memoryTime = 10;
    /// <summary>
    /// Seconds of memory left after losing sight; it resets to memoryTime each time the target is
    /// seen.
    /// </summary>
    private float curMemory;
    /// <summary>
    /// The point paths are requested toward: the target's position while it is seen, otherwise a
    /// random point near it.
    /// </summary>
    private Vector3 memoryTarget;
    private float targetDistance;
    private bool targetVisible;
    /// <summary>
    /// Smoothed direction toward nearby surfaces, used for the body's yaw and the debug arrow.
    /// </summary>
    Vector3 surfaceDir = Vector3.forward;

    public LayerMask levelMask;
    List<Vector3> foundHits = new List<Vector3>();
    /// <summary>
    /// Grip from 0 to 1, rebuilt on each ScanAround call; at 1 the added gravity is cancelled
    /// completely.
    /// </summary>
    float grabPoints;

    //pathfinding
    private float pathCheckTime = 1;
    /// <summary>
    /// Waypoints count as passed within 1.5 times this distance, which is 4.5 units.
    /// </summary>
    private float nextWaypointDistance = 3;
    /// <summary>
    /// Keeps at most one path request pending at a time.
    /// </summary>
    private bool findingPath;
    Seeker seeker;

    
    Path path;
    int currentWaypoint;
    bool reachedEndOfPath;

    //animation
    [Header("Animation")]
    public float rotationSpeed = 5;
    
    
    void Start()
    {
       rigid = GetComponent<Rigidbody>();
       seeker = GetComponent<Seeker>();
       clipHandler = GetComponent<UT_AudioClipHandler>();
       randomSoundTime = randomSoundInterval;
    }

    
    

    

    void Update()
    {
        // Without a target nothing runs, including movement and the added gravity.
        if (target == null)
        {
            return;
        }
        targetDistance = Vector3.Distance(transform.position, target.position);
        // The order matters. DecisionTree reads the reachedEndOfPath left by the previous
        // Movement, and Movement reads the aiState just chosen.
        DecisionTree();       
        Movement();
        RandomNoises();

        if (CL_UIManager.debug)
        {
            CL_DebugView.draw.SphereOutline(transform.position,0.3f,Color.yellow);
            CL_DebugView.draw.Arrowhead(transform.position+rigid.velocity, rigid.velocity, 0.5f, Color.yellow);

            CL_DebugView.draw.Arrowhead(transform.position+surfaceDir.normalized,surfaceDir,.25f,Color.cyan);

            CL_DebugView.draw.Label2D(transform.position+Vector3.up,"Clamberer : "+aiState.ToString(),10,Color.yellow);

            if (CanSeeTarget(target, sightDistance))
            {
                CL_DebugView.draw.Label2D(transform.position+Vector3.up*1.2f,"TARGET VISIBLE",16,Color.red);
            }
            CL_DebugView.draw.Cross(memoryTarget,0.8f,Color.blue);
            CL_DebugView.draw.SphereOutline(memoryTarget,2,Color.blue);
        }
    }
    public float randomSoundInterval = 4;
     float randomSoundTime;
    [Header("Audio")]
    UT_AudioClipHandler clipHandler;
    void DecisionTree()
    {
        if (CanSeeTarget(target, sightDistance))
        {
            // The sighted sound plays only on the change from not visible.
            if (!targetVisible)
            {
                clipHandler.PlaySound("clamberer:target-sighted");
            }
            targetVisible = true;
            // Within 5 units the creature charges straight at the target instead of following the
            // path.
            if (targetDistance < 5)
            {
                aiState = ClambererAIStates.charging;
            }
            else
            {
                aiState = ClambererAIStates.chasing;
            }
            memoryTarget = target.position;
            
            curMemory = memoryTime; 
        }
        else
        {

            // While memory lasts, the creature keeps chasing. Each time it finishes a path, it
            // picks a new search point up to 10 units from the target's true position.
            if (curMemory >= 0)
            {
                curMemory -= Time.deltaTime;
                aiState = ClambererAIStates.chasing;

                if (reachedEndOfPath)
                {
                    memoryTarget = target.position+Random.insideUnitSphere*10;
                    reachedEndOfPath = false;
                }

                
            }
            else
            {
                // targetVisible is cleared only once memory runs out, so the lost sound plays
                // once, about memoryTime seconds after the last sighting.
                if (targetVisible)
                {
                    targetVisible = false;
                    clipHandler.PlaySound("clamberer:target-lost");
                }
                aiState = ClambererAIStates.hunting;
                if (reachedEndOfPath)
                {
                    memoryTarget = target.position+Random.insideUnitSphere*10;
                    reachedEndOfPath = false;
                }
            }
        }

        // A path request goes out only after pathCheckTime expires and no other request is
        // pending. The callback resets both, giving about one request per second at most.
        if (pathCheckTime > 0)
        {
            pathCheckTime -= Time.deltaTime;
        }
        else 
        {
            if (!findingPath)
            {
                findingPath = true;
                seeker.StartPath(transform.position, memoryTarget, OnPathComplete);
            }
        }
    }

    void Movement()
    {
       Vector3 toTargetDir = target.position-transform.position;
       
       // The point stopDistance short of the target on the line from the creature, used as the
       // charge goal. With stopDistance 3 and the target 10 units away, it lies 7 units ahead.
       Vector3 targetMoveDir = (target.position-toTargetDir.normalized*stopDistance);
        
        
       // Used only for the debug text.
       float checkUpVector = Vector3.Dot(surfaceDir.normalized, Vector3.up);

       

       DebugMenu.UpdateDebugText.Invoke("creature-surface",checkUpVector.ToString());
       
       float speed = 1f;
        
        //align with surface
        transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.LookRotation(Vector3.Scale(surfaceDir.normalized, new Vector3(1,0,1))), Time.deltaTime*rotationSpeed);
        if (aiState == ClambererAIStates.chasing || aiState ==ClambererAIStates.charging)
        {
            speed *= chaseSpeed;
        }
        else 
        {
            speed *= huntSpeed;
        }

        // Until the first path arrives, the creature only turns; ScanAround and gravity are
        // skipped.
        if (path == null)
        {
            return;
        }
        Vector3 uVel = Vector3.zero;


        if (aiState != ClambererAIStates.charging)
        {
            // Cleared every frame and set again only when the last waypoint is within range.
            reachedEndOfPath = false;
            float distanceToWaypoint;
            // Skips ahead through every waypoint within 4.5 units in a single frame, stopping at
            // the last one.
            while (true)
            {
                distanceToWaypoint = Vector3.Distance(transform.position, path.vectorPath[currentWaypoint]);
                if (distanceToWaypoint < nextWaypointDistance*1.5f)
                {
                   
                    if (currentWaypoint + 1 < path.vectorPath.Count)
                    {
                        currentWaypoint++;
                    }
                    else 
                    {
                        reachedEndOfPath = true;
                        break;
                    }
                }
                else
                {
                   break;
                }
            }

            // Near the end of the path, speed scales by the square root of distance over 3. At 1.5
            // units the factor is about 0.71, and beyond 3 units it exceeds 1.
            float slowdownFactor = reachedEndOfPath ? Mathf.Sqrt(distanceToWaypoint / nextWaypointDistance) : 1f;

            toTargetDir = (path.vectorPath[currentWaypoint] - transform.position).normalized;

            uVel = toTargetDir * speed * slowdownFactor;
        }
        else 
        {
            // Charging ignores the path and heads for the stop point short of the target.
            uVel = (targetMoveDir - transform.position).normalized * speed;
        }
       
       


       
       
       ScanAround();
       
       // Grip 0 adds -16 of downward acceleration, grip 0.5 adds -8, and grip 1 adds none.
       float gravMult = (1-grabPoints)*-16f;

       uVel.y+=gravMult;

       // uVel acts as an acceleration: it is scaled by frame time and added to the rigidbody's
       // velocity.
       rigid.velocity += uVel*Time.deltaTime;
    }

    void RandomNoises()
    {
        // A noise plays each time the countdown drops below zero, and the countdown then restarts
        // at randomSoundInterval.
        if (randomSoundTime >= 0)
        {
            randomSoundTime -= Time.deltaTime;
        }
        else
        {
            randomSoundTime = randomSoundInterval;
            clipHandler.PlaySound("clamberer:random");
        }
    }

    /// <summary>
    /// Holds one IK limb's grab state. ChooseGrabTarget picks where to reach, and Animate releases
    /// out-of-range holds and eases the IK target.
    /// </summary>
    [System.Serializable]
    public class Limb
    {
        public FastIKFabric ikSolver;

        public Transform parent;
        /// <summary>
        /// How far a held point may sit below the body, along the parent's up axis, before it is
        /// let go.
        /// </summary>
        public float releaseValue=0.5f;
        /// <summary>
        /// Seconds after a grab or release before a new grab target can be taken.
        /// </summary>
        public float releaseWait=1;
        public bool grabbing;
        public Vector3 grabTarget;
        public float maxReach;

        /// <summary>
        /// Ramps from 0 to 1 over about a second while grabbing and back down when free; it drives
        /// limbState.
        /// </summary>
        float reachValue;
        float releaseWaitTime;
        public LimbState limbState;
        

        Vector3 limbDirection;

        public void Initialize()
        {
            
            limbDirection = parent.up;

        }
        public bool ShouldLetGo(Vector3 dVel,Vector3 dPos)
        {
            Vector3 pToG = (grabTarget-dPos);
            Vector3 pUp = parent.up;
            float gUpDistance = Vector3.Dot(pToG,pUp);
            float gDistance = Vector3.Distance(parent.position, grabTarget);


            if (gUpDistance< -releaseValue || gDistance > maxReach)
            {
               return true;
            }
           return false;
           
        }

        /// <summary>
        /// Points below the parent's up plane or beyond maxReach score negative infinity. Otherwise
        /// the score is (velocity alignment + 1 + 0.3 × height above the body) × (up distance + 1).
        /// A point straight along the motion, 1 unit higher and 1 unit along up, scores (1+1+0.3)×2
        /// = 4.6.
        /// </summary>
        float CalculateGrabHeuristic(Vector3 hitPos,Vector3 dPos, Vector3 dVel)
        {
            Vector3 pToG = (hitPos-dPos);
            float gHeight = hitPos.y - dPos.y;

            Vector3 pUp = parent.up;
            float gUpDistance = Vector3.Dot(pToG,pUp);
            float gDistance = Vector3.Distance(parent.position, hitPos);

            if (gUpDistance < 0)
            {
                return float.NegativeInfinity;
            }

            if (gDistance > maxReach)
            {
                return float.NegativeInfinity;
            }

            return (Vector3.Dot(pToG.normalized, dVel.normalized)+1+gHeight*0.3f)*(gUpDistance+1);
        }
        public void ChooseGrabTarget(Vector3[] hits, Vector3 dPos, Vector3 dVel)
        {

            // First throws on an empty array, so hits must hold at least one point. Starting
            // maxVal at -10 lets any score above -10 win, but only scores above 0.5 are adopted
            // below.
            Vector3 goal = hits.First();
            float maxVal = -10;

            bool foundAny = false;

            for (int i = 0; i < hits.Length; i++)
            {
                foundAny = true;
                float hV = CalculateGrabHeuristic(hits[i],dPos,dVel);

                if (hV != float.NegativeInfinity && hV > maxVal)
                {
                    maxVal = hV;
                    goal = hits[i];

                }
            }

            // The current hold competes with the new hits, so it is kept unless a new point scores
            // higher.
            if (grabbing)
            {
                float hV = CalculateGrabHeuristic(grabTarget,dPos,dVel);
                if (hV > maxVal)
                {
                    maxVal = hV;
                    goal = grabTarget;

                }
            }

            CL_DebugView.draw.Label2D(ikSolver.transform.position, "H: "+maxVal.ToString(), 12,Color.white);

            // Switching also needs releaseWait to have elapsed since the last grab or release,
            // which stops rapid flipping between points.
            if (maxVal > 0.5f && releaseWaitTime <= 0 && foundAny)
            {
                grabTarget = goal;
                grabbing = true;
                releaseWaitTime = releaseWait;
            }


        }

        public void Release()
        {
            grabbing = false;
            releaseWaitTime = releaseWait;
        }
        public void Animate(Vector3 dVel, Vector3 dPos)
        {

            if (releaseWaitTime > 0)
            {
                releaseWaitTime -= Time.deltaTime;
            }
            
            Vector3 pUp = parent.up;
            CL_DebugView.draw.Line(parent.position,parent.position+pUp,Color.red);

            if (grabbing)
            {
                if (ShouldLetGo(dVel, dPos))
                {
                    Release();
                }
            }

            if (grabbing)
            {
                // The IK target eases toward the grab point by a fraction of 6 times frame time
                // per frame, so it never snaps.
                ikSolver.Target.position = Vector3.Lerp(ikSolver.Target.position, grabTarget, Time.deltaTime * 6);
                
                CL_DebugView.draw.SphereOutline(grabTarget,0.3f,Color.red);
               
                if (reachValue < 1)
                {
                    reachValue += Time.deltaTime;
                    limbState = LimbState.reaching;
                }
                else
                {
                    reachValue = 1;
                    limbState = LimbState.grabbed;
                }

                return;
                
            }
            else
            {
                // When free, the IK target drifts to just below the solver's own position, so the
                // limb hangs.
                ikSolver.Target.position = Vector3.Lerp(ikSolver.Target.position, (ikSolver.transform.position+Vector3.down*0.1f), Time.deltaTime*6f);
                if (reachValue > 0)
                {
                    reachValue -= Time.deltaTime;
                    limbState = LimbState.reaching;
                }
                else
                {
                    reachValue = 0;
                    limbState = LimbState.idle;
                }
            }
        }

        public enum LimbState
        {
            idle, reaching,grabbed
        }
    }

    public enum AIMoveStates
    {
        normal, jumping, climbing, crawling, falling
    }

    /// <summary>
    /// DecisionTree assigns only hunting, chasing and charging.
    /// </summary>
    public enum ClambererAIStates
    {
        idling, chasing, charging, hunting, waiting, running
    }

    /// <summary>
    /// Casts 32 rays of 3 units each, in directions spread over a sphere. Each ray is shifted
    /// against the velocity by a quarter of it, at most 0.9 units, which tilts the sphere away from
    /// the direction of travel. Hits nearer than 0.75 push the body away and farther hits pull it
    /// in. Each hit adds 0.5 grip, capped at 1, so two hits already give full grip.
    /// </summary>
    public void ScanAround()
    {
        grabPoints = 0;
        int detail=32;
        Vector3[] sfPoints = GenerateEquidistantVectors(detail);

        

        float checkdistance = 3;
        foundHits.Clear();

        Vector3 uVel = Vector3.zero;

        // The new surface direction starts from the motion direction at weight 0.5 and gains 0.8
        // toward each ray that hits.
        uVel = rigid.velocity.normalized*0.5f;

        for (int i=0; i < detail; i++)
        {
            
            
            Vector3 checkDir = sfPoints[i]-Vector3.ClampMagnitude(rigid.velocity*0.25f, 0.9f);

            if (Physics.Raycast(transform.position, checkDir,out RaycastHit hit,checkdistance,levelMask))
            {
                if (hit.distance < checkdistance/4)
                {
                    rigid.velocity += -checkDir*Time.deltaTime*1;
                }
                else
                {
                    rigid.velocity += checkDir*Time.deltaTime*1;
                }
                foundHits.Add(hit.point);

                uVel += checkDir.normalized*0.8f;
              
                grabPoints = Mathf.Clamp(grabPoints+0.5f,0,1f);

                if (CL_UIManager.debug)
                {
                    CL_DebugView.draw.Line(transform.position,hit.point, new Color(1,0,0,0.1f));
                    CL_DebugView.draw.Cross(hit.point,0.3f, new Color(1,0,0,0.1f));

                }
            }
            else
            {
                if (CL_UIManager.debug)
                {
                    CL_DebugView.draw.DashedLine(transform.position,transform.position+checkDir*3,0.1f,0.1f, new Color(0,1,0,0.02f));
                }
            }
        }

        // Smoothed toward the new sum so the body's yaw does not jump between frames.
        surfaceDir = Vector3.Lerp(surfaceDir,uVel, Time.deltaTime*10);
        
    }
    

    /// <summary>
    /// Casts on all layers up to dist. It returns true only when the first collider hit sits on t's
    /// own transform, so anything in between, or a collider on a child of t, counts as not seen.
    /// </summary>
    public bool CanSeeTarget(Transform t, float dist = 10)
    {
        if (Physics.Raycast(transform.position,t.position-transform.position,out RaycastHit hit,dist))
        {

            if (hit.collider.transform == t)
            {
                return true;
            }
           return false;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Builds a Fibonacci sphere. y steps evenly from 1 to -1, each point's radius is sqrt(1 - y²),
    /// and azimuth advances by the golden angle π(3-√5), about 137.5 degrees. numPoints must be at
    /// least 2, since the step divides by numPoints - 1. For 32 points, i = 0 is the top pole and i
    /// = 31 the bottom.
    /// </summary>
    public Vector3[] GenerateEquidistantVectors(int numPoints)
     {
         Vector3[] points = new Vector3[numPoints];
         float angleIncrement = Mathf.PI * (3 - Mathf.Sqrt(5));
         
         for (int i = 0; i < numPoints; i++)
         {
             float y = 1 - (float)i / (numPoints - 1) * 2;
             float radius = Mathf.Sqrt(1 - y * y);
             float azimuth = angleIncrement * i;
             
             float x = Mathf.Cos(azimuth) * radius;
             float z = Mathf.Sin(azimuth) * radius;
             
             points[i] = new Vector3(x, y, z);
         }
         
         return points;
     }

     //pathfinding
    public void OnPathComplete(Path p)
    {
        
        // The pending flag is cleared and the timer restarted even on error; a failed path leaves
        // the previous one in use.
        findingPath = false;
        pathCheckTime = 1;

        if (!p.error)
        {
            path = p;
            // Following restarts from the first waypoint of the new path.
            currentWaypoint = 0;
        }

       
    }
}
