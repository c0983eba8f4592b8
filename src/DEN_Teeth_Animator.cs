/*
 * Component holding a DEN_Teeth reference, with an empty LeapStart method.
 */
using UnityEngine;

public class DEN_Teeth_Animator : MonoBehaviour
{
    public DEN_Teeth teeth;

    public void LeapStart()
    {

    }
}
