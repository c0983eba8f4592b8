/*
 * Plays an announcement clip through the shared announcement controller, always with this
 * component's tone clip.
 */
using UnityEngine;

public class UT_AnnouncementPlayer : MonoBehaviour
{
    public AudioClip tone;

    public void ForceAnnouncement(AudioClip a)
    {
        AnnouncementController.instance.StartAnnouncement(a, tone, true);
    }
}
