#if UNITY_EDITOR
using Sirenix.OdinInspector;
using Sirenix.OdinInspector.Editor;
using UnityEditor;
#endif

using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class SessionEventModule_CameraDirectionCheck : SessionEventModule
{
    public bool relativeToCameraAtInitialize = true;
    public Vector3 direction;

    public float maxAngle;

    Vector3 startDirection;
    Vector3 targetDirection;

    [SerializeReference]
    public List<SessionEventModule> modulesOnCheck;

    bool hasTriggered;

    public override void Initialize(SessionEvent s)
    {
        base.Initialize(s);
        hasTriggered = false;
        Transform camera = ENT_Player.playerObject.cam.transform;
        startDirection = camera.forward;
        if (relativeToCameraAtInitialize)
            targetDirection = camera.TransformVector(direction);
        else
            targetDirection = direction;
    }

    public override void Update()
    {
        base.Update();
        if (hasTriggered)
            return;
        if (Vector3.Angle(ENT_Player.playerObject.cam.transform.forward, targetDirection) < maxAngle) {
            hasTriggered = true;
            foreach (SessionEventModule module in modulesOnCheck)
                sessionEvent.AddModule(module);
        }
    }
}
