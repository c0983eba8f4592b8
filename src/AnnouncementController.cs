/*
 * Schedules and plays announcements. Update counts a random timer down, and StartAnnouncement
 * resets it, scaled by the current subregion's multiplier, and starts PlayAnnouncement. That
 * coroutine picks a clip, given or drawn from a subregion group or the default categories, and
 * runs its events. It then plays the category tone and the clip on the announcer nearest the local
 * player, and finally runs events queued after an "after" marker.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DarkTonic.MasterAudio;

public class AnnouncementController : MonoBehaviour
{

    public static AnnouncementController instance;

    public bool active = true;

    [System.Serializable]
    public class AnnouncementClip
    {
        public AudioClip clip;
        public string subtitle;

        public List<string> onPlayEvents;

        /// <summary>
        /// Compared against Random.value on each draw; 0.25 admits the clip to the candidate pool
        /// in about a quarter of draws.
        /// </summary>
        public float chance = 1f;
    }

    [System.Serializable]
    public class AnnouncementCategory
    {
        public string name;
        public AudioClip tone;
        public List<AudioClip> clips;
        public List<AnnouncementClip> announcements;

        /// <summary>
        /// Replaces announcements with one entry per clip in clips, using chance 1 and the asset
        /// name as subtitle.
        /// </summary>
        public void CreateAnnouncementListFromClips()
        {
            announcements = new List<AnnouncementClip>();
            foreach (AudioClip clip in clips)
            {
                AnnouncementClip ac = new AnnouncementClip();
                ac.clip = clip;
                ac.subtitle = clip.name;
                ac.chance = 1f;
                announcements.Add(ac);
            }
        }

    }

    public List<AnnouncementCategory> announcementCategories = new List<AnnouncementCategory>();



    float announcementTimer;
    public float announcementTimeMin = 60;
    public float announcementTimeMax = 200;

    public float announcementVolume = 1.0f;

    public List<AnnouncementSource> announcers;

    public List<AudioClip> eventClips;
    Dictionary<string, AudioClip> eventClipDict;




    void Awake()
    {
        // The first wait is a plain roll between min and max; the subregion multiplier is applied
        // only on later resets.
        announcementTimer = Random.Range(announcementTimeMin, announcementTimeMax);

        instance = this;

        eventClipDict = new Dictionary<string, AudioClip>();
        foreach (AudioClip clip in eventClips)
        {
            // Clip names become the keys for "sound" events; Dictionary.Add throws if two clips
            // share a name.
            eventClipDict.Add(clip.name, clip);
        }
    }

    // Update is called once per frame
    void Update()
    {


        if (!active)
            return;

        announcementTimer -= Time.deltaTime;
        if (announcementTimer <= 0)
        {
            StartAnnouncement();
        }
    }

    public void StartAnnouncement(AudioClip announcementClip = null, AudioClip toneClip = null, bool force = false)
    {
        // With no announcers this returns before resetting the timer, so Update retries each frame
        // while the timer stays at or below zero.
        if (announcers.Count == 0)
            return;

        float levelMulti = 1;

        // Modify by currentlevels subregion
        if (WorldLoader.initialized &&
        WorldLoader.instance.GetCurrentLevel() != null &&
        WorldLoader.instance.GetCurrentLevel().level.subRegion != null)
        {
            levelMulti *= WorldLoader.instance.GetCurrentLevel().level.subRegion.announcementTimerMult;
        }

        // Example: min 60, max 200, a roll of 100 and a multiplier of 0.5 give 50 seconds until
        // the next announcement.
        announcementTimer = Random.Range(announcementTimeMin, announcementTimeMax) * levelMulti;
        StartCoroutine(PlayAnnouncement(announcementClip, toneClip, force));
    }

    /// <summary>
    /// Rolls every clip of every category against its chance and picks one survivor uniformly. It
    /// returns that clip with the first category it was found in. At least one clip must pass its
    /// roll for the index to exist.
    /// </summary>
    public void GetClipAndCategoryFromCategoryList(List<AnnouncementCategory> categories, out AnnouncementClip outClip, out AnnouncementCategory outCat)
    {
        List<AnnouncementClip> possibleClips = new List<AnnouncementClip>();
        Dictionary<AnnouncementClip, AnnouncementCategory> possibleCategories = new Dictionary<AnnouncementClip, AnnouncementCategory>();

        // Determine a possible list of clips from the categories
        foreach (AnnouncementCategory anncCat in categories)
        {
            foreach (AnnouncementClip clip in anncCat.announcements)
            {
                if (Random.value < clip.chance)
                {
                    possibleClips.Add(clip);
                    // A clip listed twice can enter the pool twice and so be weighted double, but
                    // it maps only to its first category.
                    if (!possibleCategories.ContainsKey(clip))
                        possibleCategories.Add(clip, anncCat);
                }
            }
        }

        AnnouncementClip c = possibleClips[Random.Range(0, possibleClips.Count)];
        outClip = c;
        outCat = possibleCategories[c];
    }

    public IEnumerator PlayAnnouncement(AudioClip announcementClip = null, AudioClip toneClip = null, bool force = false)
    {
        if (CL_GameManager.gMan.localPlayer == null)
            yield break;


        // Start generating the announcement
        AudioClip net = null;
        AudioClip tone = null;
        AnnouncementClip possibleEvents = null;

        // A drawn clip brings its category's tone and its events; a given clip plays with the
        // given tone, which may be null to skip it, and runs no events.
        if (announcementClip == null)
        {
            
            AnnouncementCategory cat = null;
            if (WorldLoader.initialized)
            {
                // Determine if the Subregion has an exclusive category.
                //      If so, get clip from that category. 
                AnnouncementGroup announcementGroup = null;
                // When the subregion yields a group, that group's categories replace the defaults
                // entirely.
                if(WorldLoader.instance.GetCurrentLevel().level.subRegion != null)
                    announcementGroup = WorldLoader.instance.GetCurrentLevel().level.subRegion.GetRandomAnnouncementGroup();

                // Otherwise, get clip from default categories
                if (announcementGroup != null)
                {
                    List<AnnouncementCategory> categories = announcementGroup.announcements;
                    GetClipAndCategoryFromCategoryList(categories, out possibleEvents, out cat);
                }
                else
                {
                    GetClipAndCategoryFromCategoryList(announcementCategories, out possibleEvents, out cat);

                }
            }
            else
            {
                GetClipAndCategoryFromCategoryList(announcementCategories, out possibleEvents, out cat);
            }

            net = possibleEvents.clip;
            tone = cat.tone;
        }
        else
        {
            net = announcementClip;
            tone = toneClip;
        }


        List<StringVariableExtractor.StringVariable> postPlayEvents = new List<StringVariableExtractor.StringVariable>();
        // Set by an "after" event; from then on the clip's remaining events are collected and run
        // once the clip starts, not before the tone.
        bool startFillingPostEvents = false;
        // Get event list


        // OnPlayEvents
        if (possibleEvents != null && possibleEvents.onPlayEvents != null && possibleEvents.onPlayEvents.Count > 0)
        {
            foreach (string onPlayEvent in possibleEvents.onPlayEvents)
            {
                List<StringVariableExtractor.StringVariable> list = StringVariableExtractor.ExtractVariables(onPlayEvent);
                if (list == null) continue;

                foreach (StringVariableExtractor.StringVariable extractedVar in list)
                {
                    if (startFillingPostEvents)
                    {
                        postPlayEvents.Add(extractedVar);
                    }
                    else
                    {
                        // Yielding the nested iterator makes the coroutine run it to the end, so a
                        // "wait" event delays everything that follows.
                        yield return ExecuteEvent(extractedVar);
                    }
                }
            }
        }


        // Play tone
        AnnouncementSource announcer = FindClosestAnnouncer(CL_GameManager.gMan.localPlayer.transform.position);
        if (announcer == null)
            yield break;
        if (tone != null)
        {

            announcer.PlayAnnouncement(tone, announcementVolume, false, force);
            // The extra 0.5 s leaves a gap, so a 1.5 s tone holds the clip back for 2 seconds.
            yield return new WaitForSeconds(tone.length + 0.5f);
        }


        // Play clip
        announcer.PlayAnnouncement(net, announcementVolume, true, force);


        // Do OnPostPlay Events
        foreach (StringVariableExtractor.StringVariable extractedVar in postPlayEvents)
        {
            // These begin as soon as the clip starts, without waiting for it to end; a leading
            // "wait" event spaces them out.
            yield return ExecuteEvent(extractedVar);
        }



        // Handles one event by name. "wait" and "shake" parse the value as a float, "sound" passes
        // the eventClips entry of that name to AudioManager.PlaySound, and "after" redirects later
        // events; other names do nothing.
        IEnumerator ExecuteEvent(StringVariableExtractor.StringVariable extractedVar)
        {
            if (extractedVar.name == "wait")
            {
                yield return new WaitForSeconds(float.Parse(extractedVar.value));
            }

            else if (extractedVar.name == "shake")
            {
                CL_CameraControl.Shake(float.Parse(extractedVar.value));
            }

            else if (extractedVar.name == "sound")
            {
                AudioManager.PlaySound(eventClipDict[extractedVar.value], Vector3.zero, 0.6f, 1.0f, 0);
            }

            else if (extractedVar.name == "after")
            {
                startFillingPostEvents = true;
            }
        }
    }



    public void AddAnnouncer(AnnouncementSource ann)
    {
        announcers.Add(ann);
    }

    public void RemoveAnnouncer(AnnouncementSource ann)
    {
        if (announcers.Contains(ann)) announcers.Remove(ann);
    }

    public AnnouncementSource FindClosestAnnouncer(Vector3 pos)
    {
        // Destroyed or inactive announcers are skipped; strict less-than keeps the earlier one on
        // a tie, and null returns when none qualifies.
        float minDist = Mathf.Infinity;
        AnnouncementSource closest = null;
        foreach (AnnouncementSource ann in announcers)
        {
            if (ann == null) continue;
            if (!ann.gameObject.activeInHierarchy) continue;

            float dist = Vector3.Distance(ann.transform.position, pos);
            if (dist < minDist)
            {
                minDist = dist;
                closest = ann;
            }
        }

        return closest;
    }

    /// <summary>
    /// Same roll as StartAnnouncement without playing anything, which postpones the next scheduled
    /// announcement.
    /// </summary>
    public void ResetAnnouncementTimer()
    {
        float levelMulti = 1;

        // Modify by currentlevels subregion
        if (WorldLoader.initialized &&
        WorldLoader.instance.GetCurrentLevel() != null &&
        WorldLoader.instance.GetCurrentLevel().level.subRegion != null)
        {
            levelMulti *= WorldLoader.instance.GetCurrentLevel().level.subRegion.announcementTimerMult;
        }

        announcementTimer = Random.Range(announcementTimeMin, announcementTimeMax) * levelMulti;
    }
}
