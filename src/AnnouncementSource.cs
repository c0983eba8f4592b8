/*
 * Plays announcement clips through the AudioSource on the same object and shows a localized
 * subtitle looked up by the clip's name. While enabled, the source is registered with
 * AnnouncementController.instance, and it can switch that controller's shared active flag on or
 * off.
 */
using UnityEngine;

public class AnnouncementSource : MonoBehaviour
{
    AudioSource aud;

    public bool blockAnnouncements = false;

    /// <summary>
    /// The source is added only if the controller instance already exists when this object is
    /// enabled; otherwise it is not added.
    /// </summary>
    private void OnEnable()
    {
        if (AnnouncementController.instance != null)
        {
            AnnouncementController.instance.AddAnnouncer(this);
        }
    }

    private void OnDisable()
    {
        if (AnnouncementController.instance != null)
        {
            AnnouncementController.instance.RemoveAnnouncer(this);
        }
    }

    // Start is called before the first frame update
    void Start()
    {
        aud = GetComponent<AudioSource>();
    }

    /// <summary>
    /// When announcements are blocked or a clip is already playing, the call is skipped unless
    /// force is set; with force set, the current clip is cut off.
    /// </summary>
    public void PlayAnnouncement(AudioClip clip, float volume = 1, bool showSubtitle = true, bool force = false)
    {
        if (blockAnnouncements && !force)
        {
            return;
        }

        if (aud.isPlaying && !force)
        {
            return;
        }

        aud.clip = clip;
        aud.Play();

        if (showSubtitle)
        {
            CL_UIManager.ShowSubtitle(CL_LocalizationManager.currentLocalization.GetAnnouncementLine(clip.name));
        }
    }

    public void ForceAnnouncementIfNotPlaying(AudioClip clip)
    {
        if (aud.isPlaying)
        {
            return;
        }

        ForceAnnouncement(clip);
    }

    /// <summary>
    /// Ignores blockAnnouncements and always shows the subtitle.
    /// </summary>
    public void ForceAnnouncement(AudioClip clip)
    {
        aud.clip = clip;
        aud.Play();

        CL_UIManager.ShowSubtitle(CL_LocalizationManager.currentLocalization.GetAnnouncementLine(clip.name));
    }

    /// <summary>
    /// This changes the shared controller, so it stops announcements for every source, not only
    /// this one.
    /// </summary>
    public void StopAnnouncementSystem()
    {
        AnnouncementController.instance.active = false;
    }

    public void ResumeAnnouncementSystem()
    {
        AnnouncementController.instance.active = true;
    }
}
