/*
 * Records spawn, move and destroy events for this object into the game tracker session. Events are
 * keyed by the object's name, instance ID and objectType, and updateType chooses which kinds are
 * recorded. Start subscribes SessionUpdate to the tracker's update event and OnDestroy
 * unsubscribes it, so move checks run on the tracker's schedule rather than every frame.
 */
using UnityEngine;

public class UT_TrackObject : MonoBehaviour
{
    public string objectType = "object";
    public bool active = true;
    public UpdateType updateType = UpdateType.onSpawn;
    public float movementRecordDelta = 0.5f;

    Vector3 lastPosition = Vector3.zero;

    // Start is called before the first frame update
    void Start()
    {
        // Subscribing happens before the active check, so an inactive tracker still records moves,
        // and its lastPosition stays at the origin.
        CL_GameTracker.EventUpdate += SessionUpdate;

        if (!active)
        {
            return;
        }

        
        // The everything mode records the spawn too, which the replay needs before any move.
        if (updateType == UpdateType.onSpawn || updateType == UpdateType.everything)
        {
            CL_GameTracker.AddEventToSession(CL_GameTracker.CreateEvent(this.name, this.gameObject.GetInstanceID().ToString(), objectType, CL_GameTracker.Session.Tick.Event.EventType.spawn, transform.position));
        }

        lastPosition = transform.position;
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    private void OnDestroy()
    {
        // The onDestroy and everything modes record removal.
        if (updateType == UpdateType.onDestroy || updateType == UpdateType.everything)
        {
            // Destroy events ignore the active flag, unlike the spawn event.
            CL_GameTracker.AddEventToSession(CL_GameTracker.CreateEvent(this.name, this.gameObject.GetInstanceID().ToString(), objectType, CL_GameTracker.Session.Tick.Event.EventType.destroy, transform.position));
        }
        CL_GameTracker.EventUpdate -= SessionUpdate;
    }

    /// <summary>
    /// Being virtual, this lets subclasses change what each tracker update records.
    /// </summary>
    public virtual void SessionUpdate()
    {
        if(updateType == UpdateType.everything || updateType == UpdateType.position)
        {
            // Distance is measured from the last recorded point, not the last update; with a delta
            // of 0.5, steps of 0.3 record on the second step, at 0.6.
            if(Vector3.Distance(transform.position, lastPosition) > movementRecordDelta)
            {
                lastPosition = transform.position;
                CL_GameTracker.AddEventToSession(CL_GameTracker.CreateEvent(this.name, this.gameObject.GetInstanceID().ToString(), objectType, CL_GameTracker.Session.Tick.Event.EventType.move, transform.position));
            }
        }
    }

    public enum UpdateType
    {
        everything,
        onDestroy,
        onSpawn,
        position
    }
}
