/*
 * Records a timeline of gameplay events into one static Session, which lives as long as the static
 * field does, even if the tracker object is replaced. Each Update counts down a half-second timer.
 * When it runs out, a new Tick is appended, EventUpdate subscribers are notified and the local
 * player's highest y position is kept. Callers build events with CreateEvent and file them with
 * AddEventToSession, which puts them in the newest tick. SaveSession and LoadData go through the
 * static instance, so a tracker's Awake must have run first; they write and read the session as
 * JSON in the persistent data folder.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using TMPro;
using UnityEngine;
using static Febucci.UI.Core.TAnimCore;

public class CL_GameTracker : MonoBehaviour
{
    // For starting and storing current session
    public static CL_GameTracker.Session session;

    public static Action EventUpdate;

    // For managing file saving
    private string filePath;
    public CL_GameTracker.Session testSession;
    public static CL_GameTracker instance;

    // Track data
    private float tickRate = 0.5f;
    /// <summary>
    /// Starting at zero makes the first Update add a tick at once, on top of the tick
    /// Session.Initialize already created.
    /// </summary>
    private float tickCounter = 0;

    private void Awake()
    {
        // InitializeSession does nothing when a session already exists, so a second tracker keeps
        // the running session while taking over instance and filePath.
        InitializeSession();
        instance = this;
        filePath = Application.persistentDataPath + "/gameData.dat";
    }

    private static void InitializeSession()
    {
        if (session != null) { return; }
        session = new Session(); 
        session.Initialize();
    }

    private void Update()
    {
        if (tickCounter <= 0)
        {
            session.AddNewTick();
            tickCounter = tickRate;
            EventUpdate.Invoke();

            if (CL_GameManager.gMan.localPlayer != null)
            {
                // Only the largest y seen is kept, sampled once per tick rather than every frame.
                session.maxHeight = Mathf.Max(session.maxHeight, CL_GameManager.gMan.localPlayer.transform.position.y);
            }

        }
        tickCounter -= Time.deltaTime;
    }

    public static void AddEventToSession(CL_GameTracker.Session.Tick.Event e)
    {
        // Ensure session is started
        if (session == null) { InitializeSession(); }
        session.AddEventToCurrentTick(e);
    }

    public static Session.Tick.Event CreateEvent(string name, string id, string objectType, CL_GameTracker.Session.Tick.Event.EventType type, string data)
    {
        // The stored id joins name and id with a colon, e.g. name "door" and id "12" give
        // "door:12". Together with type, this is the key AddEventToCurrentTick uses to replace
        // events.
        return new Session.Tick.Event() { id = name + ":" + id, type = type, data = data, objectType = objectType };
    }

    public static Session.Tick.Event CreateEvent(string name, string id, string objectType, Session.Tick.Event.EventType type, Vector3 data)
    {
        return CreateEvent(name, id, objectType, type, ConvertVector3ToString(data));
    }

    public static string ConvertVector3ToString(Vector3 vector)
    {
        // Invariant culture fixes the decimal point, e.g. (1.5, 2, -3) becomes "1.5,2,-3" under
        // any system locale, so a comma decimal separator cannot split one number in two.
        return vector.x.ToString(CultureInfo.InvariantCulture) + "," + vector.y.ToString(CultureInfo.InvariantCulture) + "," + vector.z.ToString(CultureInfo.InvariantCulture);
    }

    public static object DecomposeData(Session.Tick.Event e)
    {
        // Only these five types carry a position; every other type returns its data string
        // unchanged.
        if (e.type != Session.Tick.Event.EventType.move &&
            e.type != Session.Tick.Event.EventType.teleport &&
            e.type != Session.Tick.Event.EventType.spawn &&
            e.type != Session.Tick.Event.EventType.destroy &&
            e.type != Session.Tick.Event.EventType.kill) { return e.data; }

        var s = e.data.Split(",");

        // Fewer than three comma-separated parts logs an error and yields null instead of a
        // vector.
        if (s.Length < 3) { CommandConsole.LogError("WARNING: Tried to decompose data of insufficient type. Vector is not assigned correctly."); return null; }

        return new Vector3(float.Parse(s[0], CultureInfo.InvariantCulture), float.Parse(s[1], CultureInfo.InvariantCulture), float.Parse(s[2], CultureInfo.InvariantCulture));
    }

    public static string ComposeData(Session.Tick.Event.EventType type, object data)
    {
        if (type == Session.Tick.Event.EventType.move ||
            type == Session.Tick.Event.EventType.teleport ||
            type == Session.Tick.Event.EventType.spawn ||
            type == Session.Tick.Event.EventType.destroy ||
            type == Session.Tick.Event.EventType.kill)
        {
            // Casts data to Vector3, so these types must be given a Vector3; any other type must
            // be given a string.
            return ConvertVector3ToString((Vector3)data);
        }

        return (string)data;
    }

    public static void SaveSession()
    {
        instance.SerializeData(session);
    }

    public static Session LoadData()
    {
        return instance.DeserializeData();
    }

    // Method to serialize the data
    private void SerializeData(Session data)
    {
        string json = JsonUtility.ToJson(data);
        System.IO.File.WriteAllText(filePath, json);
        Debug.Log("Data serialized to " + filePath);
    }

    // Method to deserialize the data
    private Session DeserializeData()
    {
        if (System.IO.File.Exists(filePath))
        {
            // startTime is restored along with the ticks because it is marked SerializeField.
            Session data = JsonUtility.FromJson<Session>(System.IO.File.ReadAllText(filePath));

            Debug.Log("Data deserialized from " + filePath);
            return data;
        }
        else
        {
            Debug.LogError("File not found at " + filePath);
            return null;
        }
    }


    #region StorageClasses

    [Serializable]
    public class Session
    {
        [Serializable]
        public class Tick
        {
            [Serializable]
            public class Event
            {
                [Serializable]
                public enum EventType
                { none, move, teleport, destroy, kill, use, spawn, special }
                public string id;
                public string objectType;
                public EventType type;
                public string data;
            }

            public float timeStamp;
            public List<Event> events = new List<Event>();

        }

        // Timetracker
        [SerializeField]
        private float startTime;
        public List<Tick> ticks;
        public float maxHeight;

        public void Initialize()
        {
            startTime = Time.time;
            ticks = new List<Tick>();
            AddNewTick();
        }

        public float GetSessionTime()
        {
            // Seconds since Initialize, measured on Time.time.
            return Time.time - startTime;
        }

        public void AddNewTick()
        {
            Tick newTick = new Tick();
            newTick.timeStamp = GetSessionTime();
            newTick.events = new List<Tick.Event>();
            ticks.Add(newTick);
        }

        public void AddEventToCurrentTick(Tick.Event newEvent)
        {
            // Within the newest tick, an event with the same id and type overwrites the earlier
            // one in place. A tick therefore keeps only the latest event per id and type, e.g. two
            // move events for "door:12" leave one.
            var lastTick = GetLastTick();
            for (int i = 0; i < lastTick.events.Count; i++)
            {
                Tick.Event evt = lastTick.events[i];
                if (CompareEvents(newEvent, evt))
                {
                    lastTick.events[i] = newEvent;
                    return;
                }
            }
            lastTick.events.Add(newEvent);
        }

        public Tick GetLastTick()
        {
            // Relies on ticks being non-empty, which Initialize ensures by adding a first tick.
            return ticks[ticks.Count - 1];
        }

        public bool CompareEvents(Tick.Event e1, Tick.Event e2)
        {
            if (e1.id == e2.id && e1.type == e2.type) { return true; }

            return false;
        }
    }

    #endregion
}
