/*
 * Runs a timeline of named steps. Once a step's time since start has passed, it adds child
 * modules, sends a message to them, or destroys them. Steps are stored in a dictionary by name, so
 * message and delete steps can reach the modules listed on another step through sequenceIDTarget.
 * Each Update fires every due step once, in list order, and then updates every added submodule.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class SessionEventModule_ModuleSequencer : SessionEventModule
{
    [System.Serializable]
    public class SequenceEvent
    {
        public string name;
        public float time; //time since event start

        public enum SequenceEventType
        {
            addModule,
            messageModule,
            deleteModule,
        }
        public SequenceEventType type;

        [SerializeReference]
        public List<SessionEventModule> modules;

        //message
        public string sequenceIDTarget;
        public string message;

        internal bool hasBeenPlayed;
    }

    public List<SequenceEvent> sequenceEvents;
    Dictionary<string, SequenceEvent> eventDict;
    float timer;

    List<SessionEventModule> submodules;

    public override void Initialize(SessionEvent s)
    {
        submodules = new List<SessionEventModule>();

        eventDict = new Dictionary<string, SequenceEvent>();
        foreach (var se in sequenceEvents)
        {
            // Dictionary.Add throws on a repeated key, so every step name must be unique.
            eventDict.Add(se.name, se);
        }

        timer = 0;

        base.Initialize(s);
    }

    public override void Update()
    {
        timer += Time.deltaTime;
        base.Update();

        foreach(var e in sequenceEvents)
        {
            // The comparison is strict, but timer already includes this frame's delta, so a step
            // at time 0 fires on the first Update that has a nonzero deltaTime.
            if (e.hasBeenPlayed || timer <= e.time)
                continue;
            e.hasBeenPlayed = true;
            if (e.type == SequenceEvent.SequenceEventType.addModule)
            {
                foreach (var m in e.modules)
                {
                    // Each added module is initialized and started before its parent is set.
                    // Adding it to submodules is what makes it receive Update calls.
                    m.Initialize(sessionEvent);
                    m.OnModuleStart();
                    m.SetParentEvent(this);

                    submodules.Add(m);
                }
            }else if(e.type == SequenceEvent.SequenceEventType.messageModule)
            {
                // The target step's modules list is read directly, so the message reaches those
                // modules even if their add step has not fired yet. A name that is not in the
                // dictionary throws KeyNotFoundException.
                foreach(var m in eventDict[e.sequenceIDTarget].modules)
                {
                    m.SendMessage(e.message);
                }
            }
            else if (e.type == SequenceEvent.SequenceEventType.deleteModule)
            {
                foreach (var m in eventDict[e.sequenceIDTarget].modules)
                {
                    DestroyModule(m);
                }
            }
        }

        foreach(var m in submodules)
        {
            m.Update();
        }
    }

    public void DestroyModule(SessionEventModule m)
    {
        // Removing the module from submodules stops its Update calls before OnModuleDestroy runs.
        submodules.Remove(m);
        m.OnModuleDestroy();
    }
}
