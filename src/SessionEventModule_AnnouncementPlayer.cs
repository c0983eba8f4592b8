/*
 * Plays one randomly chosen announcement clip with its tone as soon as the module is initialized.
 * audioClips needs at least one entry.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class SessionEventModule_AnnouncementPlayer : SessionEventModule
{
    public AudioClip tone;
    public List<AudioClip> audioClips;

    public override void Initialize(SessionEvent s)
    {
        base.Initialize(s);
        Activate();
    }

    public override void Activate()
    {
        AnnouncementController.instance.StartAnnouncement(audioClips[Random.Range(0, audioClips.Count)], tone, false);
        base.Activate();
    }
}
