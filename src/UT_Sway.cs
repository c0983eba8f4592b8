/*
 * A component whose Start and Update methods have empty bodies.
 */
using UnityEngine;

public class UT_Sway : MonoBehaviour
{
    void Start()
    {
        
    }

    void Update()
    {
        
    }
}
