#if UNITY_EDITOR
using Sirenix.OdinInspector;
using Sirenix.OdinInspector.Editor;
using UnityEditor;
#endif

using System.Collections.Generic;
using UnityEngine;


[System.Serializable]
public class SessionEventModule_AnnouncementSequence : SessionEventModule
{
    [System.Serializable]
    public class AnnouncerEvent
    {
        public string name;
        public float time;
        public AudioClip tone;
        public List<AudioClip> audioClips;

        internal bool hasBeenPlayed;
    }
    public List<AnnouncerEvent> announcements;
    float timer;

    public override void Initialize(SessionEvent s)
    {
        timer = 0;
        base.Initialize(s);
    }

    public override void Update()
    {
        timer += Time.deltaTime;
        base.Update();
        foreach (AnnouncerEvent a in announcements) {
            if (!a.hasBeenPlayed) {
                if(timer > a.time) {
                    a.hasBeenPlayed = true;
                    AnnouncementController.instance.StartAnnouncement(a.audioClips[Random.Range(0, a.audioClips.Count)], a.tone, false);
                }
            }
        }
    }
}
