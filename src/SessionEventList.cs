using System.Collections.Generic;
using UnityEngine;

#if UNITY_EDITOR
using Sirenix.OdinInspector;
using Sirenix.OdinInspector.Editor;
using UnityEditor;
#endif

[CreateAssetMenu(fileName = "New Event List", menuName = "White Knuckle/Events/Event List")]
public class SessionEventList : ScriptableObject
{
    public string id;
    public List<SessionEvent> events;
}
