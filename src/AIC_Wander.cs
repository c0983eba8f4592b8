using DarkMachine.AI;
using Unity.Mathematics;
using UnityEngine;

/// <summary>
/// Adds no behaviour beyond AIStateComponent; both message methods are empty.
/// </summary>
public class AIC_Wander : AIStateComponent
{


    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }



}
