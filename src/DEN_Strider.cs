/*
 * Moves a large walker around a closed loop of nodes taken from nodeParent's children. It switches
 * between walking and standing every 10 to 19 seconds, ramping its speed up or down by
 * acceleration. While walking it steers toward the current node and moves to the next within 3
 * units. Footstep plays a sound and splash at the given foot and shakes nearby cameras. A call
 * sound repeats on a random timer.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Animator))]
[RequireComponent(typeof(UT_AudioClipHandler))]
public class DEN_Strider : Denizen
{
    Animator animator;
    public float speed = 1;
    private float curSpeed;
    public float acceleration = 1;
    private bool walking;
    List<Transform> nodes;
    private int currentNode;
    public Transform nodeParent;
    public float turnSpeed = 1;

    private int direction = 1;

    public Transform[] feet;
    public LayerMask playerMask;
    public float shakeRadius = 10;
    public float shakeIntensity = 0.2f;
    /// <summary>
    /// The first toggle comes after 5 seconds, and walking starts false, so that first toggle
    /// begins a walk.
    /// </summary>
    private float stateTime = 5;

    public float callFrequency = 10;
    private float callTime = 10;

    public ParticleSystem splashEffect;

    public override void Start()
    {
        // The first call comes between half and double callFrequency; later ones between one and
        // two times it.
        callTime = Random.Range(callFrequency / 2, callFrequency * 2);

        animator = GetComponent<Animator>();
        base.Start();

        clipHandler = GetComponent<UT_AudioClipHandler>();

        RefreshNodes();
    }

    public override void FixedUpdate()
    {
        if (walking)
        {
            if (curSpeed <= speed)
            {
                // Clamped so the speed rises to speed and never past it.
                curSpeed = Mathf.Clamp(curSpeed + (Time.fixedDeltaTime * acceleration), 0, speed);
            }

            animator.SetBool("walking", walking);

            transform.position += transform.forward * curSpeed * Time.deltaTime;

            // Aims at the current node plus a vertical sine bob of up to 0.15, giving a slight
            // head sway.
            Quaternion lookAtRotation = Quaternion.LookRotation(((nodes[currentNode].position - transform.position).normalized) + (Vector3.up * Mathf.Sin(Time.time * 1) * 0.15f));
            transform.rotation = Quaternion.Lerp(transform.rotation, lookAtRotation, Time.deltaTime * turnSpeed);

            // Wraps to node 0 after the last one, so the path loops; at least one node is needed.
            if (Vector3.Distance(transform.position, nodes[currentNode].position) < 3)
            {
                currentNode++;
                if (currentNode >= nodes.Count)
                {
                    currentNode = 0;
                }
            }
        }
        else
        {
            if (curSpeed >= 0)
            {
                curSpeed = Mathf.Clamp(curSpeed - (Time.fixedDeltaTime * acceleration), 0, speed);
            }
        }

        if (stateTime <= 0)
        {
            // Integer overload, so each walking or standing span lasts 10 to 19 seconds.
            stateTime = Random.Range(10, 20);
            walking = !walking;

            animator.SetBool("walking", walking);
        }

        // Drives the walk animation with the speed as a fraction of the maximum.
        animator.SetFloat("walkspeed", curSpeed / speed);

        stateTime -= Time.fixedDeltaTime;

        callTime -= Time.fixedDeltaTime;

        if (callTime <= 0)
        {
            clipHandler.PlaySound("strider:call");
            callTime = Random.Range(callFrequency, callFrequency * 2);
        }

        base.FixedUpdate();
    }

    [EditorCools.Button]
    public void RefreshNodes()
    {
        // Rebuilds from nodeParent's current children, and their order sets the route order; this
        // can also be run from an editor button.
        nodes = new List<Transform>();

        for (int i = 0; i < nodeParent.childCount; i++)
        {
            nodes.Add(nodeParent.GetChild(i));
        }
    }

    public override void DrawGizmos()
    {
        if (nodes == null) { return; }

        for (int i = 0; i < nodes.Count; i++)
        {
            if (nodes[i] == null) { continue; }

            int nextNode = i + 1;
            // Links the last node back to the first so the gizmo shows the closed loop.
            if (i + 1 >= nodes.Count)
            {
                nextNode = 0;
            }

            Drawing.Draw.Arrow(nodes[i].position, nodes[nextNode].position, Vector3.up, 0.5f, Color.red);
        }
    }

    public void Footstep(int i)
    {
        clipHandler.PlaySound("strider:footstep", feet[i].position);

        splashEffect.transform.position = feet[i].position;
        splashEffect.Play();

        ShakeScreen();
    }

    public void ShakeScreen()
    {
        Collider[] players = Physics.OverlapSphere(transform.position, shakeRadius, playerMask);
        foreach(Collider c in players)
        {
            // Intensity falls off linearly with distance: radius 10 and intensity 0.2 give 0.1 at
            // 5 units. The message also reaches the collider's children.
            c.BroadcastMessage("ShakeCamera", shakeIntensity * (1 - (Vector3.Distance(transform.position, c.transform.position) / shakeRadius)));
        }
    }
}
