/*
 * Simulates a hanging rope as a chain of point nodes between this object and an optional target,
 * and draws each segment with a child mesh of meshRoot. Each FixedUpdate pins the first node to
 * this transform and the last to the target, integrates drag and gravity, runs repeated pairwise
 * distance corrections, and then places the meshes. When the target is farther away than the
 * rope's full length, a spring force on its Rigidbody pulls it back, and a hard cap keeps it
 * within one extra unit. Handhold components on the segment meshes receive the rope and their node
 * at start.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One simulated rope point: the solver moves position and the segment mesh is drawn from it, while
/// previousPosition is recorded each physics step and read by AddVelocityToClosestNode.
/// </summary>
[System.Serializable]
public class ENV_Rope_Node
{
    public Vector3 position;        // Current position
    public Vector3 previousPosition;// Position in the previous frame
    public Transform mesh;          // The mesh that represents the node
    public bool locked;             // If the point can move or not
    /// <summary>
    /// While true, ApplyPhysics skips drag, velocity and gravity integration for this node.
    /// </summary>
    public bool colliding;
    public Vector3 velocity;        // The velocity of the node

    /// <summary>
    /// Both positions start equal, so the node begins with no implied motion.
    /// </summary>
    public ENV_Rope_Node(Vector3 initialPosition)
    {
        position = initialPosition;
        previousPosition = initialPosition;
    }
}

public class ENV_Rope : MonoBehaviour
{
    /// <summary>
    /// Start fills this with one node per meshRoot child plus one extra end node that has no mesh.
    /// </summary>
    public List<ENV_Rope_Node> nodes = new List<ENV_Rope_Node>();
    public Transform target;    // The target the rope should follow
    private Rigidbody targetRigidbody;
    /// <summary>
    /// This is the rest length of each segment, and nodeDistance * nodes.Count is used as the
    /// rope's full length: 0.5 with 9 nodes gives 4.5.
    /// </summary>
    public float nodeDistance = 0.5f;

    public float gravity = -9.81f;
    /// <summary>
    /// This is a quadratic drag coefficient: each step removes drag times speed squared along the
    /// velocity direction.
    /// </summary>
    public float drag = 0.99f;
    /// <summary>
    /// This scales the pull toward the full-length sphere around the anchor, and tightMult scales
    /// the pull toward the point one full length straight below it.
    /// </summary>
    public float tightness = 10f;
    public float tightMult = 1f;
    public int constraintIterations = 5;
    public GameObject meshRoot;
    public LayerMask layerMask;
    /// <summary>
    /// This is applied upward as an acceleration on every physics step, so negative values pull
    /// down.
    /// </summary>
    public float targetRigidbodyGravity = -9.81f;

    public float grabVelocityTransfer = 20f;

    public float grabVelocityMult = 5f;


    [Header("Audio")]
    public AudioSource swingAudio01;
    public AudioSource swingAudio02;
    public float swingAudioVolume;
    public float swingAudioVelocityMagnitude;
    public float swingAudioPitchMin;
    public float swingAudioPitchMax;

    void Start()
    {
        Vector3 basePos = transform.position;

        targetRigidbody = target ? target.GetComponent<Rigidbody>() : null;
        // The loop runs childCount + 1 times, so the last node has no mesh and stands for the
        // target end. All nodes start at the anchor, and the solver spreads them out.
        for (int i = 0; i < meshRoot.transform.childCount + 1; i++)
        {
            nodes.Add(new ENV_Rope_Node(basePos));
            if(i < meshRoot.transform.childCount)
            {
                nodes[i].mesh = meshRoot.transform.GetChild(i);
                // Every segment mesh needs a CL_Handhold_Rope, which is given this rope and its
                // own node.
                nodes[i].mesh.GetComponent<CL_Handhold_Rope>().InitializeRope(this, nodes[i]);
            }
        }

        // A small random push starts the target swinging.
        if (targetRigidbody != null) targetRigidbody.AddForce(UnityEngine.Random.insideUnitSphere * 3f);
    }

    private void OnEnable()
    {
        // This subscription is paired with the unsubscribe in OnDisable, so a disabled rope
        // receives no world offsets.
        DarkMachineFunctions.offsetAction += WorldOffset;
    }

    private void OnDisable()
    {
        DarkMachineFunctions.offsetAction -= WorldOffset;
    }

    private void FixedUpdate()
    {
        if(CL_GameManager.gMan.isPaused)
        {
            return;
        }

        // The ends are re-pinned before integration on every step, so the rope follows the anchor
        // and target even if they move.
        nodes[0].position = transform.position;
        nodes[0].locked = false;
        if (target)
        {

            nodes[nodes.Count - 1].position = target.position;
            nodes[nodes.Count - 1].locked = false;
        }
        ApplyPhysics();
        SolveConstraints();
        RenderRope();

        if (targetRigidbody != null)
        {
            targetRigidbody.AddForce(Vector3.up * targetRigidbodyGravity, ForceMode.Acceleration);

            if (swingAudio01 != null)
            {
                // Volume is clamp01(speed * swingAudioVelocityMagnitude) * swingAudioVolume. For
                // example, speed 2, factor 0.25 and volume 0.8 give 0.4, and the pitch uses the
                // same 0.5 clamped to the min/max range.
                swingAudio01.volume = (Mathf.Clamp01(targetRigidbody.velocity.magnitude * swingAudioVelocityMagnitude) * swingAudioVolume);
                swingAudio01.pitch = Mathf.Clamp(targetRigidbody.velocity.magnitude * swingAudioVelocityMagnitude, swingAudioPitchMin, swingAudioPitchMax);
            }
            
            if(swingAudio02 != null)
            {
                swingAudio02.volume = (Mathf.Clamp01(targetRigidbody.velocity.magnitude * swingAudioVelocityMagnitude) * swingAudioVolume);
            }
        }

        if (!target)
        {
            return;
        }


        // The rope acts on the target only when it is beyond the full length, so slack rope exerts
        // no force.
        if (Vector3.Distance(target.position, transform.position) > nodeDistance * nodes.Count)
        {
            // The first term points from the target to its nearest point on the full-length sphere
            // and is scaled by tightness. The second term points toward the spot one full length
            // below the anchor. For example, with anchor at the origin, length 4.5, target at
            // (0,-5,0) and the default multipliers, the result is (0,5,0)+(0,0.5,0)=(0,5.5,0).
            Vector3 resultant = (LimitDistanceFromTarget(target.position, transform.position, nodeDistance * nodes.Count) - target.position) * tightness + ((transform.position + Vector3.down * (nodeDistance * nodes.Count)) - target.position) * tightMult;

            float maxDistance = (nodeDistance * nodes.Count) + 1f;

            float distanceFromHandhold = Vector3.Distance(target.position, transform.position);

            if (distanceFromHandhold > maxDistance)
            {
                // The target is moved back onto the maxDistance sphere along its current
                // direction. The force was already computed from the old position.
                target.position = transform.position + (target.position - transform.position).normalized * maxDistance;
            }


            targetRigidbody.AddForce(resultant);
        }

    }

    /// <summary>
    /// Each unlocked, non-colliding node first loses quadratic drag from its velocity. It then
    /// moves by velocity times dt, and gravity is added straight to its position rather than to its
    /// velocity.
    /// </summary>
    private void ApplyPhysics()
    {
        for (int i = 0; i < nodes.Count; i++)
        {
            ENV_Rope_Node node = nodes[i];

            if (!node.locked)
            {
                Vector3 temporaryPosition = node.position;

                if (!node.colliding)
                {
                    float dragMagnitude = drag * node.velocity.sqrMagnitude;
                    // Unity returns a zero vector for the normalized form of a near-zero vector,
                    // so a node at rest gets no drag.
                    Vector3 dragForce = -node.velocity.normalized * dragMagnitude;


                    node.velocity += dragForce * Time.fixedDeltaTime;
                    node.position += node.velocity * Time.fixedDeltaTime;






                    node.position += new Vector3(0, gravity, 0) * Time.fixedDeltaTime;
                }
                

                // previousPosition holds the position from before this step's moves.
                node.previousPosition = temporaryPosition;
            }
        }
    }

    /// <summary>
    /// Each pass moves every neighbouring pair toward nodeDistance apart. Corrections apply at
    /// once, so later pairs see them, and more iterations make the rope stiffer.
    /// </summary>
    private void SolveConstraints()
    {
        for (int t = 0; t < constraintIterations; t++)
        {
            for (int i = 0; i < nodes.Count - 1; i++)
            {
                ENV_Rope_Node n1 = nodes[i];
                ENV_Rope_Node n2 = nodes[i + 1];

                // This is the stretch beyond rest length: positive when too far apart, negative
                // when compressed. For example, nodes 0.8 apart with nodeDistance 0.5 give 0.3,
                // and each node moves 0.15 toward the other.
                float rest_distance = (n1.position - n2.position).magnitude - nodeDistance;


                Vector3 correctionVector = (n1.position - n2.position).normalized * rest_distance * 0.5f;

                if (i != 0)
                {
                    n1.position -= correctionVector;
                    // The correction is also added to velocity, so constraint fixes carry into the
                    // next ApplyPhysics.
                    n1.velocity -= correctionVector;
                }
                else
                {
                    // The first node is pinned to the anchor instead of being moved, and n2 still
                    // takes only its half of the correction.
                    n1.position = transform.position;
                }

                n2.position += correctionVector;
                n2.velocity += correctionVector;

                if (target && i == nodes.Count - 2)
                {
                    // The last node is snapped back to the target at the end of every pass.
                    n2.position = target.position;
                }
            }
        }
    }

    /// <summary>
    /// Each segment mesh is placed at node i, turned to face node i+1 using this transform's up,
    /// and given a local z scale equal to the segment's world length. The end node has no segment.
    /// </summary>
    private void RenderRope()
    {
        for (int i = 0; i < nodes.Count - 1; i++)
        {
            if (float.IsNaN(nodes[i].mesh.position.x) || float.IsNaN(nodes[i].mesh.position.y) || float.IsNaN(nodes[i].mesh.position.z))
            {
                nodes[i].mesh.position = transform.position;
            }

            Debug.DrawLine(nodes[i].position, nodes[i + 1].position, Color.red);
            nodes[i].mesh.position = nodes[i].position;
            nodes[i].mesh.rotation = Quaternion.LookRotation(nodes[i + 1].position - nodes[i].position, transform.up);
            nodes[i].mesh.localScale = new Vector3(1f, 1f, Vector3.Distance(nodes[i + 1].position, nodes[i].position));
        }
    }


    /// <summary>
    /// For each segment, a linecast that hits pushes the far node 0.1 along the hit normal and
    /// marks it as colliding. Otherwise, a 0.1-radius overlap check sets the flag.
    /// </summary>
    private void HandleCollisions()
    {
        for (int i = 0; i < nodes.Count - 1; i++)
        {
            ENV_Rope_Node n1 = nodes[i];
            ENV_Rope_Node n2 = nodes[i + 1];

            if (Vector3.Distance(n1.position, n2.position) < 0.001f)
            {
                continue; // Skip if nodes are too close to each other
            }

            if (Physics.Linecast(n1.position, n2.position, out RaycastHit hit, layerMask))
            {
                // Move the node to the collision point, offset by a small distance to prevent clipping
                Vector3 colPos = hit.point + hit.normal * 0.1f;
                n2.colliding = true;

                Vector3 deltaPosition = colPos - n2.position;

                n2.position = colPos;
            }
            else if(Physics.CheckSphere(n2.position, 0.1f, layerMask))
            {
                n2.colliding = true;
            }
            else
            {
                n2.colliding = false;
            }
        }
    }

    /// <summary>
    /// This returns originPosition moved onto the sphere of radius maxDistance around
    /// targetPosition when it lies outside, and unchanged otherwise.
    /// </summary>
    Vector3 LimitDistanceFromTarget(Vector3 originPosition, Vector3 targetPosition, float maxDistance)
    {
        Vector3 difference = originPosition - targetPosition;

        if (difference.magnitude > maxDistance)
        {
            originPosition = targetPosition + difference.normalized * maxDistance;
        }

        return originPosition;
    }

    /// <summary>
    /// A linear search picks the nearest node, keeping the first one on ties. The added velocity is
    /// stored in position-delta form by moving previousPosition back.
    /// </summary>
    public void AddVelocityToClosestNode(Vector3 position, Vector3 addedVelocity)
    {
        float distance = float.MaxValue;
        ENV_Rope_Node mostClose = null;

        foreach (var node in nodes)
        {
            var newDistance = Vector3.Distance(position, node.position);
            if (newDistance < distance)
            {
                distance = newDistance;
                mostClose = node;
            }
        }

        if (mostClose != null)
        {
            var physicsVelocity = mostClose.position - mostClose.previousPosition;
            physicsVelocity += addedVelocity;

            mostClose.previousPosition = mostClose.position - physicsVelocity;
        }
    }

    public void DropRope()
    {
        SetCollision(false);
    }

    public void GrabRope()
    {
        SetCollision ( true );
    }

    public Rigidbody GetTargetRigidbody()
    {
        return targetRigidbody;
    }

    /// <summary>
    /// GrabRope passes true and DropRope passes false, which switches every segment mesh between
    /// the two named layers.
    /// </summary>
    public void SetCollision(bool b)
    {
        foreach (var node in nodes)
        {
            if (b)
            {
                if (node.mesh)
                {
                    node.mesh.gameObject.layer = LayerMask.NameToLayer("Interactable");
                }
            }
            else
            {
                if (node.mesh)
                {
                    node.mesh.gameObject.layer = LayerMask.NameToLayer("Interactable No Collide");
                }
            }
        }
    }

    /// <summary>
    /// The force is projected onto the plane perpendicular to the target-to-anchor line, so it
    /// swings the target sideways. For example, a straight-down push on a target hanging directly
    /// below gives zero.
    /// </summary>
    public void AddVelocity(Vector3 v)
    {
        Vector3 v1 = Vector3.ProjectOnPlane(v, transform.position - targetRigidbody.position);

        targetRigidbody.AddForce(v1);
    }

    public Vector3 GetVelocity()
    {
        return targetRigidbody.velocity;
    }

    /// <summary>
    /// Position and previousPosition shift together, so the implied motion of each node is
    /// unchanged.
    /// </summary>
    public void WorldOffset(float y)
    {
        for (int i = 0; i < nodes.Count - 1; i++)
        {
            nodes[i].position = nodes[i].position + (Vector3.up * y);
            nodes[i].previousPosition = nodes[i].previousPosition + (Vector3.up * y);
        }
    }
}
