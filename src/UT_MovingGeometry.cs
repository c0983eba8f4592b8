/*
 * Pushes bodies it touches with the velocity its own motion gives the contact point. Update keeps
 * this and last frame's world matrices, and GetVelocityAtPosition maps one local point through
 * both.
 */
using Unity.VisualScripting;
using UnityEngine;

public class UT_MovingGeometry : MonoBehaviour
{
    Matrix4x4 lastParentWorldMatrix;
    Matrix4x4 currentParentWorldMatrix;
    public float hitForceMult = 1f;

    // Start is called before the first frame update
    void Start()
    {
        currentParentWorldMatrix = transform.localToWorldMatrix;
        // Seeding both with the same matrix makes velocity zero until the object moves.
        lastParentWorldMatrix = currentParentWorldMatrix;
    }

    // Update is called once per frame
    void Update()
    {
        lastParentWorldMatrix = currentParentWorldMatrix;
        currentParentWorldMatrix = transform.localToWorldMatrix;
    }

    private Vector3 GetVelocityAtPosition(Vector3 p)
    {
        Vector3 localPos = transform.InverseTransformPoint(p);

        Vector3 prevPos = lastParentWorldMatrix.MultiplyPoint3x4(localPos);
        Vector3 currPos = currentParentWorldMatrix.MultiplyPoint3x4(localPos);

        // For example a point that moved 0.1 units over a 0.02 second frame gives 5 units per
        // second.
        Vector3 velocity = (currPos - prevPos) / Time.deltaTime;
        return velocity;

    }

    void OnCollisionEnter(Collision collision)
    {
        ContactPoint contact = collision.GetContact(0);
        Vector3 normal = contact.normal; // this is in world-space
        Vector3 v = GetVelocityAtPosition(contact.point);
        // Scaling by the impulse along the normal, clamped to 0..1, removes the push when that
        // impulse is zero or negative.
        v *= Mathf.Clamp01(Vector3.Dot(contact.impulse, normal)); // fix glitch
        Rigidbody rb = contact.otherCollider.GetComponent<Rigidbody>();
        Debug.Log("Contact: " + contact.impulse);
        CL_DebugView.draw.Arrow(contact.point, contact.impulse + contact.point, Color.red * 50f);
        if (rb != null)
        {
           
            rb.AddForceAtPosition(v * hitForceMult, contact.point);
        }
        else {
            GameEntity gE = contact.otherCollider.GetComponent<GameEntity>();
            if(gE != null){
                gE.AddForceAtPosition(v * hitForceMult, contact.point);
            }
        }
    }

    public void OnContactCharacterController(ControllerColliderHit hit, GameEntity gE)
    {
        Vector3 normal = hit.normal; // this is in world-space
        Vector3 v = GetVelocityAtPosition(gE.transform.position);
        // Only velocity more than 0.3 along the hit normal pushes: speed 2 straight along the
        // normal gives 1.7, clamped to full force; motion along the surface gives none.
        v *= Mathf.Clamp01(Vector3.Dot(v, hit.normal) - 0.3f); // fix glitch
        gE.AddForce(v);
        Debug.Log("Contact: " + v);
        CL_DebugView.draw.Arrow(gE.transform.position + Vector3.down, gE.transform.position + v + Vector3.down, Color.red * 400f);
        
    }
}
