/*
 * Turns a crane about its local Z axis and reels a spring-joint tether, both driven by input
 * values that SetTurn and SetReel add to. Start locks the tether at its current length. Update
 * then eases the turn, optionally clamps the angle, moves the target length within its limits and
 * fades the motor sounds with the input.
 */
using UnityEngine;
using Drawing;

public class VEH_Crane : MonoBehaviourGizmos
{
    public float turnSpeed = 1, reelSpeed = 2;

    private float curTurn, turnVelocity;

    public SpringJoint tether;
    public float minDistance, maxDistance;
    private float curReel;
    float tetherDistanceTarget;

    public AudioSource reelAudio, turnAudio;

    public bool limitTurn;
    public float minTurn, maxTurn;
    float startAngle, curAngle;
    Quaternion startRot;
    void Start()
    {
        float dist = Vector3.Distance(tether.transform.position, tether.connectedBody.transform.position);
        // Equal minimum and maximum distances hold the tether at one fixed length.
        tether.minDistance = dist;
        tether.maxDistance = dist;

        tetherDistanceTarget = dist;

        startAngle = transform.localRotation.eulerAngles.z;
        startRot = transform.localRotation;
        curAngle = 0;
    }

    // Update is called once per frame
    void Update()
    {
        // Turning ramps smoothly up and down instead of snapping to the input.
        turnVelocity = Mathf.Lerp(turnVelocity, curTurn, Time.deltaTime * 2);

        curAngle += turnVelocity * turnSpeed * Time.deltaTime;

        if (limitTurn)
        {
            curAngle = Mathf.Clamp(curAngle, minTurn, maxTurn);
        }

        Quaternion targetRot = Quaternion.Euler(0,0, curAngle);

        // Applied on top of the starting rotation, so a curAngle of 0 is the placed pose.
        transform.localRotation = startRot * targetRot;

        tetherDistanceTarget += curReel * Time.deltaTime * reelSpeed;

        // Clamping also snaps a starting length that lies outside the limits onto the nearest
        // limit on the first frame.
        tetherDistanceTarget = Mathf.Clamp(tetherDistanceTarget, minDistance, maxDistance);

        tether.minDistance = tetherDistanceTarget;
        tether.maxDistance = tetherDistanceTarget;

        reelAudio.volume = Mathf.Lerp(reelAudio.volume, Mathf.Abs(curReel), Time.deltaTime);
        turnAudio.volume = Mathf.Lerp(turnAudio.volume, Mathf.Abs(curTurn), Time.deltaTime);
    }
    public void SetTurn(float f)
    {
        // Adds rather than sets, so a call with 1 followed by a call with -1 returns the input to
        // 0.
        curTurn = curTurn + f;
    }
    public void SetReel(float f)
    {
        curReel = curReel + f;
    }
    public override void DrawGizmos()
    {
        if (GizmoContext.InSelection(this) && limitTurn)
        {
            // minTurn * 2 * Deg2Rad * 0.5 is minTurn in radians; 0 points along -up and 90 along
            // right.
            float minX = Mathf.Cos(minTurn * 2 * (Mathf.Deg2Rad * 0.5f));
            float minZ = Mathf.Sin(minTurn * 2 * (Mathf.Deg2Rad * 0.5f));

            float maxX = Mathf.Cos(maxTurn * 2 * (Mathf.Deg2Rad * 0.5f));
            float maxZ = Mathf.Sin(maxTurn * 2 * (Mathf.Deg2Rad * 0.5f));

            Draw.Line(transform.position, transform.position + transform.forward * 10, Color.green);

            float dashSize = 0.25f;
            Draw.DashedLine(transform.position, transform.position + ((-transform.up * minX) + (transform.right * minZ)).normalized * 10, dashSize, dashSize, Color.yellow);
            Draw.DashedLine(transform.position, transform.position + ((-transform.up * maxX) + (transform.right * maxZ)).normalized * 10, dashSize, dashSize, Color.yellow);
        }
    }
}
