#if UNITY_EDITOR
using Sirenix.OdinInspector;
using Sirenix.OdinInspector.Editor;
using UnityEditor;
#endif

using UnityEngine;

[System.Serializable]
public class SessionEventModule_FXZone : SessionEventModule
{
    public FXManager.FXData fxData;
    public byte priority = 10;
    public float blendTarget;
    float blend;

    public override void Update()
    {
        base.Update();
        blend = Mathf.Lerp(blend, blendTarget, 0.5f * Time.deltaTime);
        DataLerp();
    }

    void DataLerp()
    {
        FXManager.FXZoneStore store = new FXManager.FXZoneStore();
        store.blend = blend;
        store.priority = priority;
        store.data = fxData;
        FXManager.fxZones.Enqueue(store, priority);
    }

    public override void SendMessage(string m)
    {
        base.SendMessage(m);
        if(m == "fadein") {
            blendTarget = 1;
            return;
        }
        if (m == "fadeout") {
            blendTarget = 0;
        }
    }
}
