using System.Collections.Generic;
using UnityEngine;


#if UNITY_EDITOR
using Sirenix.OdinInspector;
using Sirenix.OdinInspector.Editor;
using UnityEditor;
#endif

[CreateAssetMenu(fileName = "New Event", menuName = "White Knuckle/Events/Base Event")]
public class SessionEvent : ScriptableObject
{
    public enum EventStart { startOfRegion, startOfSubregion, startOfLevel, checkEverySecond};
    public string id;
    public EventStart startCheck;
    public bool showInList = true;
    public SpawnTable.SpawnSettings spawnSettings;
    [SerializeReference]
    public List<SessionEventModule> modules;
    internal M_Level startLevel;
    internal M_Subregion startSubregion;
    internal M_Region startRegion;
    public bool playOnce;

    public virtual void StartEvent(M_Level curLevel = null, M_Subregion curSubregion = null, M_Region curRegion = null)
    {
        startLevel = curLevel;
        startSubregion = curSubregion;
        startRegion = curRegion;
        
        foreach (SessionEventModule module in modules) {
            module.Initialize(this);
            module.OnModuleStart();
        }
        
    }

    /// <summary>
    /// Ends the event in a fluid way
    /// </summary>
    public virtual void EndEvent() { }

    /// <summary>
    /// Ends the event forcefully
    /// </summary>
    public virtual void StopEvent() {
        foreach (SessionEventModule module in modules) {
            module.OnModuleDestroy();
        }

        CL_EventManager.RemoveEvent(id);
    }

    public virtual void UpdateEvent() {
        for (int i = 0; i < modules.Count; i++) {
            modules[i].Update();
        }
    }

    public virtual void LateUpdateEvent() {
        for (int i = 0; i < modules.Count; i++) {
            modules[i].LateUpdate();
        }
    }

    /// <summary>
    /// Adds the module's effects to the pool
    /// </summary>
    public virtual void AddModule(SessionEventModule m)
    {
        m.Initialize(this);
        m.OnModuleStart();
        modules.Add(m);
    }

    public virtual void EnterRegion(M_Region r)
    {

    }

    public virtual void LeaveRegion(M_Region r)
    {

    }

    public virtual void EnterSubregion(M_Subregion sR)
    {

    }

    public virtual void LeaveSubregion(M_Subregion sR)
    {

    }

    public virtual void EnterLevel(M_Level l)
    {

    }

    public virtual void LeaveLevel(M_Level l)
    {

    }

    public virtual void SendMessageToModule(string moduleID, string message) {
        for (int i = 0; i < modules.Count; i++) {
            if (modules[i].name == moduleID) {
                modules[i].SendMessage(message);
            }
        }
    }
}
