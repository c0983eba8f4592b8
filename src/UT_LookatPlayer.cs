using UnityEngine;

/// <summary>
/// Turns this object toward the player each frame, optionally only while the player is inside a
/// cone around its starting facing. It must have a parent transform, because Start and Update read
/// transform.parent.
/// </summary>
public class UT_LookatPlayer : Drawing.MonoBehaviourGizmos, Activatable
{
    public bool active = true;
    public bool limitAngle;
    public float lookSpeed = 1f;
    public float maxAngle = 90f;
    public float maxRange = 15f;
    private Vector3 forwardStart;

    /// <summary>
    /// The facing is stored in parent space, so the cone follows the parent when the parent moves
    /// or turns.
    /// </summary>
    private void Start()
    {
        // Save the starting forward direction
        forwardStart = transform.parent.InverseTransformDirection(transform.forward);
    }

    // Update is called once per frame
    private void Update()
    {
        if (!active)
        {
            return;
        }

        // Stop if there is no player
        if (ENT_Player.playerObject == null)
        {
            return;
        }

        // Lerp with deltaTime * lookSpeed covers a fraction of the remaining angle each frame.
        // Quaternion.Lerp clamps t at 1, so a large step snaps to the target rather than
        // overshooting.
        Quaternion targetRotation = Quaternion.LookRotation(ENT_Player.playerObject.transform.position - transform.position);

        if (limitAngle)
        {
            // Starting forward direction in world space
            Vector3 startingForwardDirection = transform.parent.TransformDirection(forwardStart);

            // Calculate the direction to the player
            Vector3 directionToPlayer = (ENT_Player.playerObject.transform.position - transform.position).normalized;

            // Check the angle between the object's facing direction and the direction to the player
            if (Vector3.Angle(directionToPlayer, startingForwardDirection) < maxAngle)
            {
                // Rotate towards the player if within the allowed angle
                transform.rotation = Quaternion.Lerp(transform.rotation, targetRotation, Time.deltaTime * lookSpeed);
            }
            else
            {
                // Rotate back to the original direction if outside the allowed angle
                transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.LookRotation(startingForwardDirection), Time.deltaTime * lookSpeed);
            }
        }
        else
        {
            // Rotate towards the player without limiting the rotation
            transform.rotation = Quaternion.Lerp(transform.rotation, targetRotation, Time.deltaTime * lookSpeed);
        }
    }

    public override void DrawGizmos()
    {
        if (Drawing.GizmoContext.InSelection(this))
        {
            // Convert half the angle from degrees to radians
            float maxAngleRadian = maxAngle * 0.5f * Mathf.Deg2Rad;

            float cosine = Mathf.Cos(maxAngleRadian);
            float sine = Mathf.Sin(maxAngleRadian);

            // Draw a line from the object in the direction it is facing to indicate forward direction
            Drawing.Draw.Line(transform.position, transform.position + transform.forward * maxRange, Color.red);

            // Draw the detection cone edges
            float dashLength = 0.25f;
            // Local axes: cosine for forward-facing, sine for up/right directions
            Drawing.Draw.DashedLine(transform.position, transform.position + (transform.forward * cosine + transform.up * sine).normalized * maxRange, dashLength, dashLength, Color.white); // Top limit
            Drawing.Draw.DashedLine(transform.position, transform.position + (transform.forward * cosine + -transform.up * sine).normalized * maxRange, dashLength, dashLength, Color.white); // Bottom limit
            Drawing.Draw.DashedLine(transform.position, transform.position + (transform.forward * cosine + -transform.right * sine).normalized * maxRange, dashLength, dashLength, Color.white); // Left limit
            Drawing.Draw.DashedLine(transform.position, transform.position + (transform.forward * cosine + transform.right * sine).normalized * maxRange, dashLength, dashLength, Color.white); // Right limit
        }
    }

    public void Deactivate()
    {
        active = false;
    }

    public void Activate()
    {
        active = true;
    }

    public void ToggleActivated()
    {
        active = !active;
    }

    public GameObject GetGameObject()
    {
        return gameObject;
    }
}
