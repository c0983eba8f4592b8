/*
 * Adds torque about a single world axis to this object's Rigidbody. The Rigidbody is cached in
 * Start, so the Spin calls need Start to have run first.
 */
using UnityEngine;

public class UT_RigidbodyController : MonoBehaviour
{
    Rigidbody rigid;

    void Start()
    {
        rigid = GetComponent<Rigidbody>();
    }

    public void AddForce(Vector3 v)
    {

    }

    public void SpinX(float v)
    {
        rigid.AddTorque(new Vector3(v, 0, 0));
    }

    public void SpinY(float v)
    {
        rigid.AddTorque(new Vector3(0, v, 0));
    }

    public void SpinZ(float v)
    {
        rigid.AddTorque(new Vector3(0, 0, v));
    }
}
