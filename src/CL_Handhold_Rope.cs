/*
 * Lets the player hang on a rope and either climb it or swing it. While a hand holds it,
 * FixedUpdate picks swing or climb mode on every physics step, sets hand drag and rope collision
 * to match, and in swing mode pushes the rope using movement input. Interact blends the player's
 * velocity into the rope on grab. StopInteract with "jump" passes some rope speed to the player.
 * GetClimbMult returns swingClimb while swinging.
 */
using UnityEngine;
using UnityEngine.Events;

public class CL_Handhold_Rope : CL_Handhold
{
    ENV_Rope rope;
    ENV_Rope_Node node;

    public float swingSpeed = 4, swingDrag = 20;
    public float swingClimb = 0;
    bool swinging;

    /// <summary>
    /// Must be called before the handhold is grabbed, because FixedUpdate, Interact and
    /// StopInteract all dereference rope.
    /// </summary>
    public void InitializeRope(ENV_Rope r, ENV_Rope_Node n)
    {
        rope = r;
        node = n;
    }

    private void FixedUpdate()
    {
        if (!GetHolding())
            return;

        Vector3 vel = Vector3.zero;

        bool swing = false;

        // Swinging means sprint held, or sprint released when inverseRopeSwing is set, so that
        // setting flips which button state means swing.
        if ((InputManager.GetButton("Sprint").Pressed && !SettingsManager.settings.inverseRopeSwing) || (SettingsManager.settings.inverseRopeSwing && !InputManager.GetButton("Sprint").Pressed))
            swing = true;

        // With directionalSwing on, the button result is discarded and the player swings only
        // while the camera is within 30 degrees of horizontal (absolute dot with up below 0.5).
        if (SettingsManager.settings.directionalSwing)
        {
            swing = false;

            if (Mathf.Abs(Vector3.Dot(GetPlayer().cam.transform.forward, Vector3.up)) < 0.5f)
            {
                swing = true;
            }
        }

        //Climb mode
        if (!swing)
        {
            // Climb mode restores the normal hand drag and turns rope collision on; swing mode
            // swaps in swingDrag and turns collision off.
            swinging = false;
            foreach (ENT_Player.Hand h in hands)
            {
                h.dragMult = dragMult;
            }
            rope.SetCollision(true);
        }

        //Swing mode
        else
        {
            swinging = true;

            // Move input is mapped onto the player's forward and right axes, so full input on both
            // axes gives a push of swingSpeed*2.5*√2, about 14.1 with the default 4.
            vel += GetPlayer().transform.forward * InputManager.GetVector("Move").vector.y * swingSpeed * 2.5f;
            vel += GetPlayer().transform.right * InputManager.GetVector("Move").vector.x * swingSpeed * 2.5f;

            foreach (ENT_Player.Hand h in hands)
            {
                h.dragMult = swingDrag;
            }
            rope.SetCollision(false);
        }

        CalculateFacingValue(transform.position, vel.normalized, rope.transform.position);

        // In climb mode vel is still zero here, so only swing mode moves the rope.
        rope.AddVelocity(vel);
    }

    /// <summary>
    /// Measures how directly the flattened forward points at the target on the horizontal plane: 1
    /// when facing it, 0 when perpendicular or facing away, because the dot is clamped to 0..1.
    /// </summary>
    private float CalculateFacingValue(Vector3 sourcePosition, Vector3 sourceForward, Vector3 targetPosition)
    {
        sourcePosition.y = 0;
        targetPosition.y = 0;
        sourceForward.y = 0;

        Vector3 heading = targetPosition - sourcePosition;
        Vector3 direction = heading.normalized;

        float dirNum = Vector3.Dot(sourceForward.normalized, direction);

        return Mathf.Clamp01(dirNum);
    }

    public override void StopInteract(ENT_Player p, ENT_Player.Hand dropHand, string s = "")
    {
        if (s == "jump")
        {
            // Before the rope is released, 2% of the rope body's velocity goes to the player, e.g.
            // a rope moving at 10 adds 0.2.
            p.AddForce(rope.GetTargetRigidbody().velocity * 0.02f);
            rope.DropRope();
        }

        base.StopInteract(p, dropHand, s);
    }

    public override void Interact(ENT_Player p, ENT_Player.Hand h)
    {

        Vector3 playerSpeed = h.GetPlayer().cCon.velocity * rope.grabVelocityMult;
        Vector3 playerRopeSpeed = rope.GetTargetRigidbody().velocity;
        Vector3 newVel = AddVectorsWithLimit(playerSpeed, playerRopeSpeed);

        Debug.Log("Is Rope in Use: " + GetInUse().ToString());

        // Momentum is transferred only while GetInUse reports false, so a grab while the rope is
        // already in use adds nothing.
        if (GetInUse() == false)
            rope.AddVelocity(newVel * rope.grabVelocityTransfer);

        rope.GrabRope();
        base.Interact(p, h);
    }

    /// <summary>
    /// Splits vector2 into its part along vector1 and the rest, keeps the rest, and replaces the
    /// along-part with a sum capped at vector1's length. Example: vector1 (5,0,0), vector2 (3,2,0):
    /// along 3, sum 8 is capped to 5, result (5,2,0). If vector2's along-part alone is 7 in the
    /// same direction, it is kept, giving (7,2,0). A zero vector1 returns vector2 unchanged.
    /// </summary>
    Vector3 AddVectorsWithLimit(Vector3 vector1, Vector3 vector2)
    {
        Vector3 vectorNormal = vector1.normalized;
        float vector1Magnitude = vector1.magnitude;
        float vector2Magnitude = Vector3.Dot(vector2, vectorNormal);

        float vector3Magnitude = vector1Magnitude;

        float sumMagnitude = vector2Magnitude + vector3Magnitude;

        if (Mathf.Sign(vector2Magnitude) == Mathf.Sign(vector3Magnitude) && vector2Magnitude != 0)
        {
            if (Mathf.Abs(vector2Magnitude) >= vector1Magnitude)
            {
                sumMagnitude = vector2Magnitude;
            }
            else if (Mathf.Abs(sumMagnitude) > vector1Magnitude)
            {
                sumMagnitude = vector1Magnitude * Mathf.Sign(sumMagnitude);
            }
        }
        else
        {
            if (Mathf.Abs(sumMagnitude) > vector1Magnitude)
            {
                sumMagnitude = vector1Magnitude * Mathf.Sign(sumMagnitude);
            }
        }

        Vector3 subtract = vectorNormal * vector2Magnitude;

        return vector2 - subtract + vectorNormal * sumMagnitude;
    }

    public override float GetClimbMult()
    {
        if(swinging)
            return swingClimb;

        return climbMult;
    }
}
