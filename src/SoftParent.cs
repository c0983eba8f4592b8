using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

/// <summary>
/// Follows a parent without Unity parenting. It stores the object's position and rotation in the
/// parent's local space and derives velocities from the parent's motion.
/// </summary>
public class SoftParent
{
    //the parent of this object, usually it would be a moving platform or gravity subject
    public Transform parent;

    // the object we want to make a child to the parent
    public Transform transform;

    //save the position relative to the parent
    private Vector3 parentPosition;

    private Vector3 parentLookVector;

    //the rotation offset
    private Vector3 rotationOffset;

    private Vector3 lastParentPosition;

    private Vector3 parentWorldPosition;

    //the rotation lock for this object
    public Vector3 lockAngles = Vector3.one;

    //the previous frame of this object's rotation
    private Vector3 lastRotation;

    private Vector3 velocity;

    private Vector3 worldVelocity;

    public GameObject destroyEffect;

    private bool initialized = false;

    //keep track of the last position when parent moves
    private Vector3 lastPosition;

    private Matrix4x4 lastParentWorldMatrix;

    //a matrix of the parent's movement
    private Matrix4x4 currentParentWorldMatrix;

    /// <summary>
    /// transform must be set before Parent, because Parent reads its position.
    /// </summary>
    public void Initialize(Transform target, Transform parentTarget = null)
    {
        transform = target;
        Parent(parentTarget);
    }

    public Vector3 GetUpdatedPosition()
    {
        return parent.TransformPoint(parentPosition);
    }

    public Vector3 GetParentPosition()
    {
        return this.parentPosition;
    }

    /// <summary>
    /// Adding this offset to the object's position moves it along with the parent. It is zero when
    /// there is no parent.
    /// </summary>
    public Vector3 GetPositionDifference()
    {
        if (parent == null)
            return Vector3.zero;

        lastParentPosition = this.parentPosition;

        return parent.TransformPoint(parentPosition) - transform.position;
    }

    /// <summary>
    /// lockAngles multiplies each Euler axis: 0 drops that axis and 1 keeps it. For example,
    /// (0,1,0) keeps yaw only. This needs a parent.
    /// </summary>
    public Quaternion GetRotationalDifference()
    {
        //Converts the rotation difference between the parent and this object from a quaternion to euler angles,
        //applies an axis locking to it, then converts it back to quaternion.
        //The axis locking stops yaw/pitch/roll, preventing unwanted rotations
        return Quaternion.Euler(Vector3.Scale((parent.rotation * Quaternion.Euler(rotationOffset) *
                                               Quaternion.Inverse(transform.rotation)).eulerAngles, lockAngles));
    }

    /// <summary>
    /// Change in the parent-local position between the last two UpdatePositionInfo calls.
    /// </summary>
    public Vector3 GetDeltaVelocity()
    {
        return parentPosition - lastPosition;
    }

    public Vector3 GetDeltaWorldVelocity()
    {
        return worldVelocity;
    }

    public Vector3 GetPositionDeltaWorldDifference()
    {
        return parent.TransformPoint(parentPosition) - parentWorldPosition;
    }

    public void UpdateInfo()
    {
        if (parent == null)
            return;

        UpdatePositionInfo();
        UpdateRotationInfo();
    }

    /// <summary>
    /// Call once per frame. Both velocities are per second because they divide by Time.deltaTime.
    /// </summary>
    public void UpdatePositionInfo()
    {
        if (parent == null)
            return;

        lastPosition = this.parentPosition;

        parentWorldPosition = transform.position;

        lastParentWorldMatrix = transform.worldToLocalMatrix;

        parentPosition =
            parent.InverseTransformPoint(
                transform.position); //local coordinate inside the parent

        //make this the most update matrix with the local transform
        lastParentWorldMatrix = currentParentWorldMatrix;
        // The old matrix must be copied out before this line replaces it, or start and new
        // positions would be identical.
        currentParentWorldMatrix = parent.localToWorldMatrix;

        //get the position with the previous parent matrix
        Vector3 startPosition = lastParentWorldMatrix.MultiplyPoint3x4(parentPosition);

        //get the position with the current parent matrix
        Vector3 newPosition = currentParentWorldMatrix.MultiplyPoint3x4(parentPosition);

        //get the diffs
        velocity = GetDeltaVelocity() / Time.deltaTime;
        // Maps the same parent-local point through last and current parent matrices, so this
        // measures only the parent's motion. Example: moving 0.1 units in a 0.02 s frame gives 5
        // units per second.
        worldVelocity = (newPosition - startPosition) / Time.deltaTime;
    }

    public void UpdateRotationInfo()
    {
        if (parent == null)
            return;

        //get the rotation between the change in parent and transform.
        Quaternion rotationalDifference = Quaternion.Inverse(parent.rotation) * transform.rotation;

        //the rotational offset applies pitch/roll/yaw.  This is the rotation needed to adjust the parent to match the transform.

        rotationOffset = rotationalDifference.eulerAngles;
    }

    /// <summary>
    /// Snaps the object to its stored parent-local point and activates it, but only while the
    /// parent is active in the hierarchy.
    /// </summary>
    public void UpdatePosition()
    {
        if (parent == null)
            return;

        if (parent != null)
        {
            if (parent.gameObject.activeInHierarchy)
            {
                transform.gameObject.SetActive(true);

                transform.position = parent.TransformPoint(parentPosition);

                Debug.Log("Moving " + transform);
            }
        }
    }

    /// <summary>
    /// Null or the current parent is ignored, so the stored offset survives repeated calls. Both
    /// matrices start equal, so the next UpdatePositionInfo measures parent motion since this call.
    /// </summary>
    public void Parent(Transform parentTarget)
    {
        if (parentTarget == null)
            return;

        if (parentTarget == parent)
            return;

        parent = parentTarget;

        parentPosition = parent.InverseTransformPoint(transform.position);

        lastPosition = parentPosition;

        parentWorldPosition = transform.position;

        Quaternion rotationalDifference = Quaternion.Inverse(parent.rotation) * transform.rotation;
        rotationOffset = rotationalDifference.eulerAngles;

        currentParentWorldMatrix = parent.localToWorldMatrix;
        lastParentWorldMatrix = currentParentWorldMatrix;
    }

    public Vector3 GetVelocity()
    {
        return velocity;
    }

    /// <summary>
    /// Stored offsets stay until the next Parent call.
    /// </summary>
    public void Unparent()
    {
        parent = null;
    }

    public bool IsParented()
    {
        return parent != null;
    }

    public Transform GetParent()
    {
        return parent;
    }
}
/// <summary>
/// Reads tags of the form &lt;name=value&gt; from text.
/// </summary>
public static class StringVariableExtractor
{
    public class StringVariable
    {
        public string name;
        public string value;
    }

    public static List<StringVariable> ExtractVariables(string text)
    {
        List<StringVariable> variables = new List<StringVariable>();
        // Names are word characters only. The value is lazy and stops at the first '>', so
        // "<hp=5><tag=a>" yields hp=5 and tag=a. Duplicate names are all returned in order, and
        // text without tags gives an empty list.
        Regex regex = new Regex(@"<(\w+)=(.*?)>");
        MatchCollection matches = regex.Matches(text);

        foreach (Match match in matches)
        {
            StringVariable variable = new StringVariable();
            variable.name = match.Groups[1].Value;
            variable.value = match.Groups[2].Value;
            variables.Add(variable);
        }

        return variables;
    }
}
