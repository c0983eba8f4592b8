using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Update runs in edit mode too, but movement only happens while playing.
/// </summary>
[ExecuteInEditMode]
public class UT_PathMover : Drawing.MonoBehaviourGizmos
{
    [System.Serializable]
    public class PathPoint
    {
        public Transform node;  // Transform of the path node
        /// <summary>
        /// Multiplies the base speed for the segment that ends at this node.
        /// </summary>
        public float speed = 1f;  // Speed for this specific segment
        public float waitTime = 0f;  // Time to wait at this node
        public bool stopOnArrival;
        public bool useCustomCurve;
        public AnimationCurve movementCurve;
        public AudioClip startSound;
        public AudioClip endSound;

        public UnityEngine.Events.UnityEvent startEvent;
        public UnityEngine.Events.UnityEvent endEvent;
    }

    public Transform moveObject;
    public float speed = 5f;  // Base speed for moving along the path
    public float offset;
    public float startWait;
    public bool active = true;
    public AnimationCurve movementCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f); // Default to linear curve
    public bool loop;
    /// <summary>
    /// Needs at least one entry with a node before Awake, because Awake reads index 0 before
    /// Update's empty check.
    /// </summary>
    public List<PathPoint> pathPoints;  // List of path points with individual speeds
    /// <summary>
    /// Index of the node being moved toward, not the one just left.
    /// </summary>
    private int currentPointIndex;  // Index of the current path point
    /// <summary>
    /// Progress from 0 to 1 along the current segment, before easing.
    /// </summary>
    private float currentLerpTime;  // Time for lerping between nodes
    private float currentSegmentDistance;  // Distance of the current segment
    /// <summary>
    /// Seconds left to wait. Movement holds while this is &gt;= 0, so even a wait of 0 costs one
    /// frame.
    /// </summary>
    private float currentWaitTime;  // Time spent waiting at current node
    private Vector3 segmentStartPosition;  // Start position of the current segment
    private Quaternion segmentStartRotation; // Start rotation of the current segment

    public AudioSource aud;
    private bool isMovingForward = true;

    private bool hasPlayedStartSound;

    // Awake is called the first time the object is turned on
    private void Awake()
    {
        // Starting Node
        moveObject.position = pathPoints[0].node.position;
        moveObject.rotation = pathPoints[0].node.rotation;
        segmentStartRotation = pathPoints[0].node.rotation; // Initial rotation

        // Calculate total travel time
        float totalTravelTime = 0f;
        for (int i = 0; i < pathPoints.Count; i++)
        {
            PathPoint currentPoint = pathPoints[i];
            // Repeat wraps the last point back to the first, so the total includes the closing
            // segment even without loop.
            PathPoint nextPoint = pathPoints[Mathf.FloorToInt(Mathf.Repeat(i + 1, pathPoints.Count))];
            float segmentDistance = GetSegmentDistance(currentPoint, nextPoint);
            // For example, a 10 unit segment at point speed 2 and base speed 5 takes 10 / (2 * 5)
            // = 1 second, plus waitTime.
            float segmentTravelTime = segmentDistance / (currentPoint.speed * speed) + currentPoint.waitTime;
            totalTravelTime += segmentTravelTime;
        }

        // Adjust position based on offset
        float offsetTime = Mathf.Repeat(offset, totalTravelTime);
        float accumulatedTime = 0f;
        Transform segmentStartNode = pathPoints[0].node;

        for (int i = 0; i < pathPoints.Count; i++)
        {
            PathPoint currentPoint = pathPoints[i];
            PathPoint nextPoint = pathPoints[Mathf.FloorToInt(Mathf.Repeat(i + 1, pathPoints.Count))];
            float segmentDistance = GetSegmentDistance(currentPoint, nextPoint);
            float segmentTravelTime = segmentDistance / (currentPoint.speed * speed);
            float totalSegmentTime = segmentTravelTime + currentPoint.waitTime;

            accumulatedTime += totalSegmentTime;

            if (offsetTime < accumulatedTime)
            {
                float timeInSegment = offsetTime - (accumulatedTime - totalSegmentTime);
                // As in ArriveAtNode, a node's wait comes before the travel to the next node.
                currentPointIndex = Mathf.FloorToInt(Mathf.Repeat(i + 1, pathPoints.Count));
                segmentStartNode = currentPoint.node;

                if (timeInSegment >= currentPoint.waitTime)
                {
                    // Within segment travel time
                    currentLerpTime = (timeInSegment - currentPoint.waitTime) / segmentTravelTime;
                }
                else
                {
                    // Within wait time, set lerpTime to 0
                    currentLerpTime = 0f;
                    currentWaitTime = currentPoint.waitTime - timeInSegment;
                }

                // Set position and rotation
                float easedLerp = 0f;

                if (pathPoints[currentPointIndex].useCustomCurve)
                {
                    easedLerp = pathPoints[currentPointIndex].movementCurve.Evaluate(currentLerpTime);
                }
                else
                {
                    easedLerp = movementCurve.Evaluate(currentLerpTime);
                }
                moveObject.position = Vector3.Lerp(currentPoint.node.position, nextPoint.node.position, easedLerp);
                moveObject.rotation = currentPoint.node.rotation;
                break;
            }
        }

        // Apply start wait time
        currentWaitTime += startWait;

        // Initialize segment distance and starting positions/rotations
        Transform currentTargetNode = pathPoints[currentPointIndex].node;
        // Measured from the segment's start node, so a start mid-segment goes on from the lerp
        // time the offset gave.
        currentSegmentDistance = Vector3.Distance(segmentStartNode.position, currentTargetNode.position);
        segmentStartPosition = segmentStartNode.position;
        segmentStartRotation = segmentStartNode.rotation;

        // Get Audio
        if (aud == null)
        {
            aud = GetComponent<AudioSource>();
        }
    }

    private void OnEnable()
    {
        // Keeps the segment start in step with vertical world shifts. Without this, the lerp would
        // pull moveObject back toward the old start.
        DarkMachineFunctions.offsetAction += WorldOffset;
    }

    private void OnDisable()
    {
        DarkMachineFunctions.offsetAction -= WorldOffset;
    }

    // Update is called once per frame
    private void Update()
    {
        if (pathPoints == null || pathPoints.Count == 0)
        {
            Debug.LogWarning("Path points not set or empty.");
            return;
        }

        if (!active)
        {
            return;
        }

        // Move only if playing and not paused
        if (Application.isPlaying)
        {
            MoveAlongPath();
        }
    }

    /// <summary>
    /// Editor button. It takes only direct children whose name contains "pathpoint-node", in
    /// hierarchy order, and replaces the whole list, dropping all per-point settings.
    /// </summary>
    [EditorCools.Button("Generate Path Points")]
    private void GeneratePathPoints()
    { 
        pathPoints = new List<PathPoint>();

        // Iterate through all child objects of the parent transform
        foreach (Transform child in transform)
        {
            if (child.name.Contains("pathpoint-node"))
            {
                PathPoint newPoint = new PathPoint
                {
                    node = child,
                    speed = 1f, // Default speed
                    waitTime = 0f // Default wait time
                };
                pathPoints.Add(newPoint);
            }
        }

        // Optional: Log a warning if no matching objects were found
        if (pathPoints.Count == 0)
        {
            Debug.LogWarning("No path points found with 'pathpoint-node' in their name.");
        }
    }

    // Function to handle movement along the path with per-node speed control
    private void MoveAlongPath()
    {
        // Check if wait time is over
        if (currentWaitTime >= 0.0f)
        {
            // Decrease the wait time
            currentWaitTime -= Time.deltaTime;

            // Return if still waiting
            return;
        }

        else if (!hasPlayedStartSound)
        {
            if (aud != null && pathPoints[currentPointIndex].startSound != null)
            {
                aud.clip = pathPoints[currentPointIndex].startSound;
                aud.Play();
            }
            hasPlayedStartSound = true;

            // Invoke start event for the node
            pathPoints[currentPointIndex].startEvent.Invoke();
        }

        // Get the speed for the current segment
        Transform currentTargetNode = pathPoints[currentPointIndex].node;
        float moveSpeed = speed * Time.deltaTime * pathPoints[currentPointIndex].speed;

        // Calculate the distance to move based on the speed
        currentLerpTime += moveSpeed / currentSegmentDistance;

        // While moving
        // Calculate positions
        float easedLerpTime = 0f;

        if (pathPoints[currentPointIndex].useCustomCurve)
        {
            easedLerpTime = pathPoints[currentPointIndex].movementCurve.Evaluate(currentLerpTime);
        }
        else
        {
            easedLerpTime = movementCurve.Evaluate(currentLerpTime);
        }

        // Check the lerp time is valid and the current target node is
        if (!float.IsNaN(easedLerpTime) && currentTargetNode != null)
        {
            moveObject.position = Vector3.Lerp(segmentStartPosition, currentTargetNode.position, easedLerpTime);

            // Calculate the rotation based on both position and node rotation
            Quaternion nodeRotation = currentTargetNode.rotation;
            Quaternion interpolatedRotation = Quaternion.Lerp(segmentStartRotation, nodeRotation, easedLerpTime);
            moveObject.rotation = interpolatedRotation;

        }

        // On arrival
        if (currentLerpTime >= 1f)
        {
            ArriveAtNode();
        }
    }

    private void ArriveAtNode()
    {
        // The wait at arrival uses the arrived node's waitTime.
        currentWaitTime = pathPoints[currentPointIndex].waitTime;

        // Invoke arrival event for the node
        pathPoints[currentPointIndex].endEvent.Invoke();

        if (pathPoints[currentPointIndex].stopOnArrival)
        {
            // StartMove resumes from this node.
            active = false;
        }

        // Play a sound on arrival
        if (aud != null && pathPoints[currentPointIndex].endSound != null)
        {
            aud.clip = pathPoints[currentPointIndex].endSound;
            aud.Play();
        }
        hasPlayedStartSound = false;

        // Set lerp time to 0
        currentLerpTime = 0f;

        // Set the start position and rotation to the moving object for correct interpolation
        segmentStartPosition = moveObject.position;
        segmentStartRotation = moveObject.rotation;

        // Determine next node
        // Loop the points
        if (loop)
        {
            // Loop back to the first node
            currentPointIndex = (currentPointIndex + 1) % pathPoints.Count;
        }
        else
        {
            if (isMovingForward)
            {
                if (currentPointIndex < pathPoints.Count - 1)
                {
                    // Move to the next node
                    currentPointIndex++;
                }
                else
                {
                    // Reached the end; switch direction
                    isMovingForward = false;
                    currentPointIndex--;  // Move back to the previous node
                }
            }
            else
            {
                if (currentPointIndex > 0)
                {
                    // Move to the previous node
                    currentPointIndex--;
                }
                else
                {
                    // Reached the start; switch direction
                    isMovingForward = true;
                    currentPointIndex++;  // Move to the next node
                }
            }
        }


        // Recalculate the segment distance for the new target node
        Transform currentTargetNode = pathPoints[currentPointIndex].node;
        currentSegmentDistance = Vector3.Distance(moveObject.position, currentTargetNode.position);
    }

    // Helper method to calculate the distance of a segment
    private float GetSegmentDistance(PathPoint p1, PathPoint p2)
    {
        return Vector3.Distance(p1.node.position, p2.node.position);
    }

    public override void DrawGizmos()
    {
        // Every point needs a node, and moveObject must be set, for the gizmos to draw.
        if (pathPoints.Count == 0)
        {
            return;
        }

        // Draw MoveObject direction
        Drawing.Draw.Arrow(moveObject.position, moveObject.position + moveObject.forward, Vector3.up, 0.1f, Color.cyan);
        Drawing.Draw.Arrow(moveObject.position, moveObject.position + moveObject.up, Vector3.up, 0.1f, Color.green);

        // Draw offset
        Drawing.Draw.Label2D(transform.position + Vector3.up * 0.5f, "OFFSET: " + offset + "\n WAIT: " + startWait, Color.yellow);

        // Draw nodes
        for (int i = 0; i < pathPoints.Count; i++)
        {
            // Draw direction
            // Forward
            Drawing.Draw.Arrow(pathPoints[i].node.position, pathPoints[i].node.position + pathPoints[i].node.forward, Vector3.up, 0.1f, Color.blue);
            //up
            Drawing.Draw.Arrow(pathPoints[i].node.position, pathPoints[i].node.position + pathPoints[i].node.up, Vector3.up, 0.1f, Color.green);

            // Draw labels
            Drawing.Draw.Label2D(pathPoints[i].node.position + Vector3.up * 0.25f, pathPoints[i].node.name +
                "\nS:" + pathPoints[i].speed + " W:" + pathPoints[i].waitTime, 14f);

            // Draw Lines
            if (pathPoints.Count > i + 1)
            {
                // The arrow head size grows with the base speed.
                Drawing.Draw.Arrow(pathPoints[i].node.position, pathPoints[i + 1].node.position, Vector3.up, speed * 0.1f, Color.magenta);
            }
            else if (loop)
            {
                Drawing.Draw.Arrow(pathPoints[i].node.position, pathPoints[0].node.position, Vector3.up, speed * 0.1f, Color.magenta);
            }
        }
    }

    public void StartMove()
    {
        active = true;
    }

    public void StopMove()
    {
        active = false;
    }

    public void WorldOffset(float f)
    {
        segmentStartPosition += Vector3.up * f;
    }
}
