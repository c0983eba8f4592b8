/*
 * A session-event module that plays timed announcer clips from a list of periods and, on an "end"
 * command, spawns a chaser and stops its event. Update adds frame time to an elapsed timer, moves
 * to the next period once that period's start time has passed, and counts down a separate
 * announcement timer. Each time that timer runs out, the period's event index steps forward and
 * wraps to zero, a random clip from that event is played, and a new random delay is drawn. The end
 * step runs as a coroutine hosted on the world loader's MonoBehaviour.
 */
using Febucci.UI;
using Febucci.UI.Core;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class SessionEventModule_Cheatrooms_Jack : SessionEventModule
{
    [System.Serializable]
    public class Jack_AnnouncerEvent
    {
        public string name;
        public AudioClip tone;
        public List<AudioClip> audioClips;
        internal bool hasBeenPlayed;
        public string eventCommand;
    }

    [System.Serializable]
    public class Jack_AnnouncementPeriod
    {
        public int currentEvent;
        public List<Jack_AnnouncerEvent> announcements;
        public float startTime;
        public float announcementTimeMin = 20f;
        public float announcementTimeMax = 20f;
    }

    public List<Jack_AnnouncementPeriod> announcements;
    int currentAnnouncementSet;
    float timer;
    public GameObject chaserAsset;
    public float startTimer = 60f;
    float announcementTimer = 20f;

    public override void Initialize(SessionEvent s)
    {
        timer = 0;
        currentAnnouncementSet = 0;
        // The first announcement waits startTimer seconds. Later gaps come from the current
        // period's min/max range.
        announcementTimer = startTimer;
        base.Initialize(s);

        Debug.Log("Jack has entered the building.");
    }

    public override void Update()
    {
        timer += Time.deltaTime;
        base.Update();

        // Only the next period is tested, so the period advances by at most one per frame.
        // startTime is measured in seconds since Initialize.
        if(announcements.Count > currentAnnouncementSet + 1 && announcements[currentAnnouncementSet + 1].startTime < timer)
        {
            currentAnnouncementSet++;
        }

        announcementTimer -= Time.deltaTime;

        if (announcementTimer <= 0)
        {
            // The index is stepped before the lookup, so a period of three events that starts at 0
            // plays 1, 2, 0, 1, and so on.
            announcements[currentAnnouncementSet].currentEvent += 1;
            if (announcements[currentAnnouncementSet].currentEvent >= announcements[currentAnnouncementSet].announcements.Count)
            {
                announcements[currentAnnouncementSet].currentEvent = 0;
            }

            var announcement = announcements[currentAnnouncementSet].announcements[announcements[currentAnnouncementSet].currentEvent];

            AnnouncementController.instance.StartAnnouncement(announcement.audioClips[Random.Range(0, announcement.audioClips.Count)]);
            // With the default min and max of 20, the delay between announcements is always 20
            // seconds.
            announcementTimer = Random.Range(announcements[currentAnnouncementSet].announcementTimeMin, announcements[currentAnnouncementSet].announcementTimeMax);

            if(announcement.eventCommand == "end") //kill
            {
                WorldLoader.instance.StartCoroutine(KillJack());
            }
        }
    }

    IEnumerator KillJack()
    {
        // The chaser appears 15 seconds after the end announcement begins. It is placed 40 units
        // below the player's position at that moment.
        yield return new WaitForSeconds(15f);
        MonoBehaviour.Instantiate(chaserAsset, ENT_Player.playerObject.transform.position + Vector3.up * -40, Quaternion.identity);
        CL_GameManager.SetGameFlag("jackkill", true);
        sessionEvent.StopEvent();
    }

    public override void OnModuleDestroy()
    {
        base.OnModuleDestroy();
        Debug.Log("Jack has left the room");
    }
}
