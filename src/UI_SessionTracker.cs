/*
 * Replays a recorded game session as moving markers on a UI panel. StartShowcase loads a session
 * from CL_GameTracker and queues its ticks. Each frame, UpdateShowcase advances a playback clock
 * and plays at most one due tick, whose events spawn a marker, move it or mark it destroyed.
 * Markers are kept in a list for per-frame movement and in a dictionary keyed by id for event
 * lookup.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UI_SessionTracker : MonoBehaviour
{
    public GameObject trackerObject;
    public Transform startPosition;
    public Transform endPosition;

    [System.Serializable]
    public class EventIcons{
        public string name;
        public Sprite icon;
        public Sprite destroyIcon;
    }

    public List<EventIcons> eventIcons;
    public Dictionary<string, EventIcons> eventIconDict;

    public class SpecialObjectType{
        public string objectType;
        public GameObject specialGameObject;
    }

    public class ObjectTracker{
        public string name;
        public string id;
        public string objectType;
        public EventIcons curIcon;
        public GameObject trackerGameObject;
        private Vector3 targetPosition;
        private Image spriteRenderer;


        /// <summary>
        /// Needs curIcon and trackerGameObject set first. A null icon hides the Image rather than
        /// showing an empty sprite.
        /// </summary>
        public void Initialize()
        {
            spriteRenderer = trackerGameObject.GetComponent<Image>();
            spriteRenderer.sprite = curIcon.icon;
            if(curIcon.icon == null)
            {
                spriteRenderer.enabled = false;
            }
        }

        public void Update()
        {
            // Uses unscaled time, so markers still move while timeScale is zero.
            trackerGameObject.transform.localPosition = Vector3.Lerp(trackerGameObject.transform.localPosition, targetPosition, Time.unscaledDeltaTime * 3);
        }

        public void SetTargetPosition(Vector3 pos){
            targetPosition = pos;
        }

        public void SetIcon(Sprite sprite){
            spriteRenderer.sprite = sprite;
            if (spriteRenderer.sprite == null)
            {
                spriteRenderer.enabled = false;
            } else
            {
                spriteRenderer.enabled = true;
            }
        }
    }

    public Dictionary<string, ObjectTracker> trackedObjectsDict;
    public List<ObjectTracker> trackedObjects;
    private CL_GameTracker.Session loadedSession;
    private float readTime = 0;
    public float playbackSpeed = 1f;
    private Queue<CL_GameTracker.Session.Tick> sessionTickQueue;

    // Start is called before the first frame update
    void Start()
    {
        // Names in eventIcons must be unique, because Add throws on a repeated key.
        eventIconDict = new Dictionary<string, EventIcons>();
        foreach(EventIcons icon in eventIcons){
            eventIconDict.Add(icon.name, icon);
        }
        trackedObjectsDict = new Dictionary<string, ObjectTracker>();
        trackedObjects = new List<ObjectTracker>();
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Quote))
        {
            StartShowcase();
        }
        if(loadedSession != null)
        {
            UpdateShowcase();
        }
    }

    void UpdateShowcase(){
        // The clock runs in unscaled time multiplied by playbackSpeed, so a speed of 2 plays the
        // session twice as fast.
        readTime += Time.unscaledDeltaTime * playbackSpeed;

        // Once the queue is empty, this return also skips the tracker updates below, so markers
        // stay where they are.
        if(sessionTickQueue.Count == 0){
            return;
        }

        // read the next tick
        CL_GameTracker.Session.Tick nextTick = sessionTickQueue.Peek();

        // At most one tick plays per frame. When several timestamps have already passed, they are
        // caught up one frame at a time.
        if(nextTick.timeStamp < readTime){
            ShowcaseTick(nextTick);
            sessionTickQueue.Dequeue();
        }

        foreach(ObjectTracker tracker in trackedObjects){
            tracker.Update();
        }
    }

    void ShowcaseTick(CL_GameTracker.Session.Tick tick){
        if(tick.events.Count > 0){
            for(int i = 0; i < tick.events.Count; i++){
                ShowcaseEvent(tick.events[i]);
            }
        }
    }

    void ShowcaseEvent(CL_GameTracker.Session.Tick.Event curEvent){

        // The text before the colon becomes the tracker's name, and the text after it becomes the
        // dictionary key.
        string[] idSplit = curEvent.id.Split(":");



        if(curEvent.type == CL_GameTracker.Session.Tick.Event.EventType.spawn){

            // create a new object tracker in scene
            ObjectTracker newTracker = new ObjectTracker();
            newTracker.id = idSplit[1];
            newTracker.name = idSplit[0];
            newTracker.objectType = curEvent.objectType;
            
            // Set base icon
            if(eventIconDict.ContainsKey(curEvent.objectType)){
                newTracker.curIcon = eventIconDict[curEvent.objectType];
            } else
            {
                // Object types with no entry fall back to the first icon set, so eventIcons needs
                // at least one item.
                newTracker.curIcon = eventIcons[0];
            }

            // Get position
            Vector3 ePos = ConvertPositionVector((Vector3)CL_GameTracker.DecomposeData(curEvent));
            newTracker.trackerGameObject = GameObject.Instantiate(trackerObject, transform);
            newTracker.trackerGameObject.name = newTracker.objectType + " " + newTracker.name + " " + newTracker.id;
            newTracker.trackerGameObject.transform.localPosition = ePos;
            newTracker.SetTargetPosition(ePos);
            newTracker.Initialize();
            // Ids must be unique across spawns, because Add throws on a repeated key.
            trackedObjectsDict.Add(newTracker.id, newTracker);
            trackedObjects.Add(newTracker);

        } else{
            // Handle all other events

            // fetch tracker
            ObjectTracker targetTracker = trackedObjectsDict[idSplit[1]];

            // Destroy and kill keep the marker, swap in the destroy icon and move it to where the
            // event happened. Event types other than these, spawn and move change nothing. The
            // lookup above throws for an id that was never spawned.
            if(curEvent.type == CL_GameTracker.Session.Tick.Event.EventType.destroy || curEvent.type == CL_GameTracker.Session.Tick.Event.EventType.kill){
                // Destroy
                Vector3 ePos = ConvertPositionVector((Vector3)CL_GameTracker.DecomposeData(curEvent));
                targetTracker.SetIcon(targetTracker.curIcon.destroyIcon);
                targetTracker.SetTargetPosition(ePos);
            } else if(curEvent.type == CL_GameTracker.Session.Tick.Event.EventType.move){
                // move to position
                Vector3 ePos = ConvertPositionVector((Vector3)CL_GameTracker.DecomposeData(curEvent));
                targetTracker.SetTargetPosition(ePos);
            }
        }
    }

    Vector3 ConvertPositionVector(Vector3 input){
        float stepDistance = Mathf.Abs(startPosition.localPosition.y - endPosition.localPosition.y);
        // Scales the recorded position so that maxHeight maps onto the start-to-end distance, then
        // offsets it by the start point.
        Vector3 position = (input / loadedSession.maxHeight) * stepDistance + startPosition.localPosition;
        // Folds depth into x for a flat view. With the start at the origin, the end 200 above it
        // and maxHeight 100, the input (10, 50, 20) becomes (20, 100, 40) and then (42, 100, 0).
        position.x = (position.z + position.x) * 0.7f;
        position.z = 0;
        return position;
    }

    /// <summary>
    /// Resets the clock and tick queue, and removes trackers from an earlier run.
    /// </summary>
    public void StartShowcase(){
        foreach(ObjectTracker tracker in trackedObjects){
            Destroy(tracker.trackerGameObject);
        }
        trackedObjects.Clear();
        trackedObjectsDict.Clear();
        readTime = 0;
        loadedSession = CL_GameTracker.LoadData();
        sessionTickQueue = new Queue<CL_GameTracker.Session.Tick>(loadedSession.ticks);
    }
}
