#if UNITY_EDITOR
using Sirenix.OdinInspector;
using Sirenix.OdinInspector.Editor;
using UnityEditor;
#endif

using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class SessionEventModule_AddModuleAfterTrigger : SessionEventModule
{
    public enum TriggerEvent { afterRegion, afterSubregion, afterLevel};
    public TriggerEvent triggerEvent;
    [SerializeReference]
    public List<SessionEventModule> modules;

    bool hasTriggered;

    public override void Initialize(SessionEvent s)
    {
        hasTriggered = false;
        base.Initialize(s);
    }

    public override void Update()
    {
        base.Update();
        if (hasTriggered)
            return;
        switch (triggerEvent) {
            case TriggerEvent.afterRegion:
                if (sessionEvent.startRegion != CL_EventManager.currentRegion) {
                    AddModules();
                }
                break;
            case TriggerEvent.afterSubregion:
                if (sessionEvent.startSubregion == null) {
                    if (sessionEvent.startSubregion != CL_EventManager.currentSubregion) {
                        AddModules();
                    }
                } else {
                    if (CL_EventManager.currentSubregion == null || sessionEvent.startSubregion.subregionName != CL_EventManager.currentSubregion.subregionName) {
                        AddModules();
                    }
                }
                break;
            case TriggerEvent.afterLevel:
                if (sessionEvent.startLevel != CL_EventManager.currentLevel) {
                    AddModules();
                }
                break;
        }
    }

    void AddModules()
    {
        hasTriggered = true;
        foreach (SessionEventModule module in modules)
            sessionEvent.AddModule(module);
    }
}
