using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/*
    Another true ai entity that a scientist can escape from. The entity will follow the player
    creating waypoints based on the positions where the player was.
*/

public class DEN_SimpleChaseKiller : AIGameEntity
{
    #region Declarations
    public float speed = 1;
    private float curSpeed = 1f;
    public float speedIncreaseRate = 0.1f;
    public float trackPositionDistance = 0.5f;
    public float contactPushForce = 1f;

    private Queue<Vector3> playerTrackPositions; // a queue of player track positions that the DenChaser will follow
    private Vector3 lastPlayerTrackPosition; // the queues last position

    private Rigidbody rigid;
    private Vector3 contactDir; // determines how the den chaser navigates obstacles
    private bool targetVisible; // if the target is visible, skip tracking.
    #endregion

    #region Main
    public override void Start()
    {
        base.Start();

        playerTrackPositions = new Queue<Vector3>();
        curSpeed = speed;

        // Detached from any parent so that world-space movement and the rigidbody are not carried
        // along by whatever spawned it.
        transform.parent = null;

        rigid = GetComponent<Rigidbody>();

        target = ENT_Player.playerObject.transform;
    }

    public bool ignoreCollisions;
    public override void Update()
    {
        base.Update();

        TrackPlayerPosition();
        Movement();

        // The obstacle push fades toward zero at a lerp factor of deltaTime*2, so it dies out
        // shortly after OnCollisionStay stops refreshing it. At 60 fps each frame keeps about 97%
        // of it.
        contactDir = Vector3.Lerp(contactDir, Vector3.zero, Time.deltaTime * 2f);

        // This runs after this frame's movement. Once the player is dead the chaser removes
        // itself.
        if (ENT_Player.playerObject.IsDead())
        {
            Destroy(gameObject);
            return;
        }

        if (CL_UIManager.debug)
        {
            CL_DebugView.draw.Cross(transform.position, 0.3f, new Color(1, 0, 0, 0.5f));
            CL_DebugView.draw.Label2D(transform.position + Vector3.up, "Using F5 to spy is cringe.", 16, Drawing.LabelAlignment.Center);
            CL_DebugView.draw.Label2D(transform.position + (Vector3.up * 2), "Mood: Pissed Off.", 14, Drawing.LabelAlignment.Center);
            CL_DebugView.draw.Label2D(transform.position + (Vector3.up * -1), "Speed: " + curSpeed.ToString(), 14, Drawing.LabelAlignment.Center);
        }
    }

    private void Movement()
    {
        // With an empty trail the chaser stands still and its speed stops growing.
        if (playerTrackPositions.Count > 0)
        {
            // Speed rises linearly while chasing and is reset only in Start. With a rate of 0.1,
            // after 30 s of chasing curSpeed is speed + 3.
            curSpeed += Time.deltaTime * speedIncreaseRate;

            Vector3 nextPoint = playerTrackPositions.Peek(); // track position
            Vector3 dir = (nextPoint - transform.position).normalized;
            // This is the distance to the target itself, not to the next trail point. It drives
            // both the movement mode and the kill range.
            float dist = Vector3.Distance(target.position, transform.position);

            // When it is more than 10 units away and unseen, or when ignoreCollisions is set, it
            // moves kinematically through geometry. Otherwise physics velocity plus the contact
            // push lets it slide off obstacles.
            if ((dist > 10f && !targetVisible) || ignoreCollisions)
            {
                rigid.isKinematic = true; // set rigidbody position
                transform.position += dir * Time.deltaTime * curSpeed;
            }
            else
            {
                rigid.isKinematic = false;
                rigid.velocity = dir * curSpeed + (contactDir * contactPushForce); // set rigidbody velocity
            }

            // A point is consumed once the chaser is within trackPositionDistance of it, which
            // exposes the next one to Peek.
            if (Vector3.Distance(transform.position, nextPoint) < trackPositionDistance) playerTrackPositions.Dequeue();

            // Contact within 2 units kills the player whether or not the target is visible.
            if (dist < 2f)
            {
                ENT_Player.playerObject.Kill(objectType);
            }
        }
    }

    private void TrackPlayerPosition()
    {
        targetVisible = sight.CanSeeTarget(target);

        // a "priority system" that clears all track position because the den chaser SAW the player and will want to head straight for the player
        if (targetVisible)
        {
            playerTrackPositions.Clear();
            playerTrackPositions.Enqueue(target.position);
        }

        // check if the distance between the last track position and the players position is more than trackPositionDistance
        if (Vector3.Distance(lastPlayerTrackPosition, ENT_Player.playerObject.transform.position) > trackPositionDistance)
        {
            playerTrackPositions.Enqueue(ENT_Player.playerObject.transform.position);
            lastPlayerTrackPosition = ENT_Player.playerObject.transform.position;
        }
    }

    void OnCollisionStay(Collision collision)
    {
        // The contact normals are summed without normalising, so several contacts push harder than
        // one.
        contactDir = Vector3.zero;

        foreach (ContactPoint p in collision.contacts)
        {
            contactDir += p.normal;
        }
    }

    #endregion
}
