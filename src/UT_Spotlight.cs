/*
 * Start and Update have empty bodies, so this component has no runtime effect.
 */
using UnityEngine;

public class UT_Spotlight : MonoBehaviour
{
    void Start()
    {
        
    }

    void Update()
    {
        
    }
}
