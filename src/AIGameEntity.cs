/*
 * Runs an AI entity on a fixed tick. Update counts tickTime down by frame time and calls
 * TickUpdate whenever it drops below zero. ChangeState swaps currentState for the aiStates entry
 * whose name matches.
 */
using System.Collections.Generic;
using DarkMachine.AI;
using Unity.VisualScripting;
using UnityEngine;

public class AIGameEntity : GameEntity
{

    public List<AIStateComponent> aiStates = new List<AIStateComponent>
{
    new AIC_Teeth_Wander(),
    new AIC_Teeth_Chase(),
};

    public Transform target;
    public AIStateVariable[] stateVariables;
    public AISightComponent sight;
    public UT_AudioClipHandler clipHandler;

    internal AIStateComponent currentState;
    internal Vector3 targetPosition;

    public float tickRate = 0.1f;
    float tickTime = 0;

    public interface Grappler
    {
        public void ReleaseGrapple();
    }


    public virtual void Update()
    {
        tickTime -= Time.deltaTime;
        // With tickRate 0.1 and frames of about 0.0167 s, TickUpdate runs roughly every seventh
        // frame; leftover negative time is dropped when tickTime resets.
        if (tickTime < 0)
        {
            tickTime = tickRate;
            TickUpdate();
        }
    }


    public virtual void TickUpdate()
    {

    }


    /// <summary>
    /// currentState must be set before a name matches, because Exit is called on it first; an
    /// unknown name leaves the state unchanged.
    /// </summary>
    public virtual void ChangeState(string state)
    {
        foreach (AIStateComponent s in aiStates)
        {
            if (state == s.name)
            {
                currentState.Exit(this, null);
                currentState = s;
                s.Enter(this, null);
                return;
            }
        }
    }
}
