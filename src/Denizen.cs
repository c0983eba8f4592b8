using Unity;
using UnityEngine;

//More highly specialised AIGameEntity that creates the Denizen class.

/*
    Denizens seem to use animation that requires it to be tick based.
    A class that contains unique properties for Denizen game entities
*/

public class Denizen : AIGameEntity
{
    #region Declarations
    private int tickCounter;
    private bool tickFrame;
    [Header("Tick Rate")]
    public int tickReset = 5;
    #endregion

    #region Main
    public override void Start()
    {
        // The start value is an int in -10..-1 (upper bound exclusive), which staggers ticks
        // across denizens.
        tickCounter = Random.Range(-10, 0);
        base.Start();
    }

    public virtual void FixedUpdate()
    {
        tickCounter += 1;

        // tickFrame is true on one physics step in every tickReset. With the default 5, the first
        // tick lands 6 to 15 steps after Start.
        if (tickCounter == tickReset)
        {
            tickFrame = true;
            tickCounter = 0;
        }
        else tickFrame = false;
    }
       
    public bool CanSeeTarget(Transform t, float dist = 10)
    {
        return sight.CanSeeTarget(transform.position, t, dist, null);
    }
    #endregion

    #region Override
    public override void Kill(string type = "")
    {
        // The type argument is not passed on; base always receives an empty string.
        base.Kill("");

        CL_GameTracker.AddEventToSession(
            CL_GameTracker.CreateEvent(this.name, gameObject.GetInstanceID().ToString(), objectType, CL_GameTracker.Session.Tick.Event.EventType.kill, this.transform.position)
        );

        // After the kill is logged the object is deactivated, not destroyed.
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Reflects the last FixedUpdate, not the current render frame.
    /// </summary>
    public bool IsTickFrame() { return tickFrame; }

    public override void SessionUpdate()
    {
        base.SessionUpdate();
    }
    
    #endregion
}
