/*
 * Pushes child rigidbodies outward from this object's center, shrinks them over lifeTime seconds,
 * then destroys the whole object.
 */
using UnityEngine;

public class UT_ShatterProp : MonoBehaviour
{
    public float shatterStrength = 1f;
    public float lifeTime = 5f;

    float curLifetime;

    Rigidbody[] childRigidbodies;

    void Start()
    {
        childRigidbodies = GetComponentsInChildren<Rigidbody>();
        foreach (Rigidbody r in childRigidbodies)
        {
            // A rigidbody on this object itself gets a zero direction, so it receives no push.
            Vector3 direction = (r.transform.position - transform.position).normalized;

            r.AddForce(direction * shatterStrength);
        }
    }

    void Update()
    {
        curLifetime += Time.deltaTime;

        foreach (Rigidbody r in childRigidbodies)
        {
            // Lerp clamps its factor, so the scale runs from 1 down to 0.1; at 2.5 s of a 5 s
            // lifetime it is 0.55.
            r.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.one * 0.1f, curLifetime / lifeTime);
        }
        if (curLifetime > lifeTime)
        {
            Destroy(gameObject);
        }
    }

}
