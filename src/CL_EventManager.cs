/*
 * Runs session events for the current level, subregion and region. Candidates come from those
 * three objects' event lists and are filtered by when each may start. A candidate that passes its
 * random spawn check and is not already running is copied, started, and ticked every Update and
 * LateUpdate. Candidates are checked once per second and again on each EnterLevel call. All state
 * is static, so Start resets it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CL_EventManager : MonoBehaviour
{
    /// <summary>
    /// Running copies, kept in the order they started so Update ticks them in that order.
    /// </summary>
    private static List<SessionEvent> currentEvents = new List<SessionEvent>();
    /// <summary>
    /// Running copies keyed by the source event's id; used to keep one copy per id.
    /// </summary>
    private static Dictionary<string, SessionEvent> currentEventDict = new Dictionary<string, SessionEvent>();
    /// <summary>
    /// Every id started since the last reset; playOnce events consult it so they never repeat until
    /// StopAllEvents clears it.
    /// </summary>
    private static Dictionary<string, SessionEvent> previousEventDict = new Dictionary<string, SessionEvent>();

    public static M_Level currentLevel;
    public static M_Region currentRegion;
    public static M_Subregion currentSubregion;
    
    /// <summary>
    /// Starts at 0, so the first Update runs a check at once.
    /// </summary>
    private float checkTime;
    private void Start()
    {
        currentEvents = new List<SessionEvent>();
        currentEventDict = new Dictionary<string, SessionEvent>();
        previousEventDict = new Dictionary<string, SessionEvent>();
        currentRegion = null;
        currentLevel = null;
        currentSubregion = null;
        CommandConsole.AddCommand("startevent", StartEventCommand, true);
        CommandConsole.AddCommand("listevents", ListSessionEvents, true);
    }

    private void Update()
    {
        checkTime -= Time.deltaTime;
        if (checkTime <= 0)
        {
            checkTime = 1;
            // Only the update flag is set, so events that start with a region, subregion or level
            // are filtered out here.
            CheckEventList(GetPossibleEvents(update:true));
        }
        for (int i = 0; i < currentEvents.Count; i++)
        {
            currentEvents[i].UpdateEvent();
        }
    }

    private void LateUpdate()
    {
        for (int i = 0; i < currentEvents.Count; i++)
        {
            currentEvents[i].LateUpdateEvent();
        }
    }
    
    public static void EnterLevel(M_Level level)
    {
        currentLevel = level;
        // Reference comparison: moving between two levels of the same region but a new subregion
        // gives enteredRegion false and enteredSubregion true.
        bool enteredRegion = currentRegion != level.region;
        bool enteredSubregion = currentSubregion != level.subRegion;
        currentRegion = level.region;
        currentSubregion = level.subRegion;
        // enteredLevel is always true, so every startOfLevel event gets a roll.
        CheckEventList(GetPossibleEvents(true, enteredRegion, enteredSubregion));
    }

    /// <summary>
    /// Ends and stops ticking the running copy. The id stays in previousEventDict, so a playOnce
    /// event will not start again.
    /// </summary>
    public static void RemoveEvent(string id)
    {
        if (currentEventDict.ContainsKey(id))
        {
            currentEventDict[id].EndEvent();
            currentEvents.Remove(currentEventDict[id]);
            currentEventDict.Remove(id);
        }
    }

    /// <summary>
    /// Checks Event List with random possibilities for spawning and returns a list of spawned events.
    /// </summary>
    /// <param name="eventList"></param>
    /// <returns></returns>
    public static List<SessionEvent> CheckEventList(List<SessionEvent> eventList)
    {
        // GetPossibleEvents returns null when the level disallows events.
        if (eventList == null)
        {
            return null;
        }

        List<SessionEvent> spawnQueue = new List<SessionEvent>();
        foreach (SessionEvent spawnEvent in eventList)
        {
            // RandomCheck runs first for every candidate, even one whose id is already running.
            if (spawnEvent.spawnSettings.RandomCheck() && !currentEventDict.ContainsKey(spawnEvent.id))
            {
                if (spawnEvent.playOnce)
                {
                    if (!previousEventDict.ContainsKey(spawnEvent.id))
                    {
                        spawnQueue.Add(spawnEvent);
                    }
                }
                else
                {
                    spawnQueue.Add(spawnEvent);
                }
            }
        }

        foreach (SessionEvent newEvent in spawnQueue)
        {
            // Guards against the same id queued twice, such as an event in both the region and
            // level lists; the first copy wins.
            if (!currentEventDict.ContainsKey(newEvent.id))
            {
                // The asset is copied so per-run state stays off the shared asset; both
                // dictionaries are keyed by the asset's id.
                SessionEvent sessionEvent = Instantiate(newEvent);
                currentEvents.Add(sessionEvent);
                currentEventDict.Add(newEvent.id, sessionEvent);
                sessionEvent.StartEvent(currentLevel, currentSubregion, currentRegion);
                if (!previousEventDict.ContainsKey(newEvent.id))
                {
                    previousEventDict.Add(newEvent.id, sessionEvent);
                }
            }
        }

        // Returns the queued assets, not the started copies.
        return spawnQueue;
    }
    
    /// <summary>
    /// Gets Possible Events Based on additional parameters.
    /// </summary>
    /// <param name="enteredLevel"></param>
    /// <param name="enteredRegion"></param>
    /// <param name="enteredSubregion"></param>
    /// <returns></returns>
    public static List<SessionEvent> GetPossibleEvents(bool enteredLevel = false, bool enteredRegion = false, bool enteredSubregion = false, bool update = false)
    {
        if (currentLevel != null)
        {
            // Returns null, which CheckEventList passes straight through.
            if (!currentLevel.allowEvents)return null;
        }
        
        List<SessionEvent> filteredSessionEvents = new List<SessionEvent>();
        
        // Candidates are gathered as region, then subregion, then level, which sets the order in
        // which they are rolled.
        if (currentRegion != null)
        {
            foreach (SessionEventList l in currentRegion.sessionEventLists)
            {
                foreach (SessionEvent e in l.events)
                {
                    filteredSessionEvents.Add(e);
                }
            }
        }

        if (currentSubregion != null)
        {
            foreach (SessionEventList l in currentSubregion.sessionEventLists)
            {
                foreach (SessionEvent e in l.events)
                {
                    filteredSessionEvents.Add(e);
                }
            }
        }
        
        if (currentLevel != null)
        {
            foreach (SessionEventList l in currentLevel.sessionEventLists)
            {
                foreach (SessionEvent e in l.events)
                {
                    filteredSessionEvents.Add(e);
                }
            }
        }
        
        List<SessionEvent> returnList = new List<SessionEvent>();
        foreach (SessionEvent e in filteredSessionEvents)
        {
            // Null entries in event lists are skipped.
            if(e == null)continue;
            // Each start type passes only with its matching flag; a type not listed here always
            // passes.
            if (e.startCheck == SessionEvent.EventStart.startOfRegion && !enteredRegion)continue;
            if (e.startCheck == SessionEvent.EventStart.startOfSubregion && !enteredSubregion)continue;
            if (e.startCheck == SessionEvent.EventStart.startOfLevel && !enteredLevel)continue;
            if (e.startCheck == SessionEvent.EventStart.checkEverySecond && !update)continue;
            returnList.Add(e);
        }

        return  returnList;
    }
    
    /// <summary>
    /// Used to stop all session events and clear the event memory.
    /// </summary>
    public static void StopAllEvents()
    {
        // Only forgets the copies and the playOnce memory; unlike RemoveEvent, EndEvent is not
        // called.
        currentEvents.Clear();
        currentEventDict.Clear();
        previousEventDict.Clear();
    }

    /// <summary>
    /// Skips the random check, playOnce and allowEvents; Dictionary.Add throws if an event with
    /// this id is already running.
    /// </summary>
    public static void StartEvent(SessionEvent sessionEvent){
        var newEvent = Instantiate(sessionEvent);
        currentEvents.Add(newEvent);
        currentEventDict.Add(sessionEvent.id, newEvent);
        newEvent.StartEvent(currentLevel, currentSubregion, currentRegion);
        
        if(!previousEventDict.ContainsKey(sessionEvent.id))previousEventDict.Add(sessionEvent.id, newEvent);
    }
    
    /// <summary>
    /// Starts the first event whose asset name contains args[0], ignoring case, so "fog" picks the
    /// first name containing "fog"; other arguments are ignored.
    /// </summary>
    public void StartEventCommand(string[] args)
    {
        if (args.Length != 0)
        {
            SessionEvent newEvent = null;
            foreach (SessionEvent gm in CL_AssetManager.GetFullCombinedAssetDatabase().sessionEvents)
            {
                if(gm.name.ToLower().Contains(args[0].ToLower()))
                {
                    newEvent = gm;
                    StartEvent(newEvent);
                    CommandConsole.Log("Starting Event: " + newEvent.name);
                    return;
                }
            }
            CommandConsole.LogError("Event Not Found.");
        }
        else
        {
            CommandConsole.LogError("Error: Missing Argument. Provide Event Name.");
        }
    }

    /// <summary>
    /// Prints each listed event's start type and effective spawn chance.
    /// </summary>
    public void ListSessionEvents(string[] args)
    {
        foreach (SessionEvent sessionEvent in CL_AssetManager.GetFullCombinedAssetDatabase().sessionEvents)
        {
            if (sessionEvent.showInList)
            {
                CommandConsole.Log(sessionEvent.name + "\n-- Spawn Type: " + sessionEvent.startCheck + "\n-- Spawn Chance: " + sessionEvent.spawnSettings.GetEffectiveSpawnChance());
            }
        }
    }
}
