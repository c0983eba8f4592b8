/*
 * Controls a companion drone's voice lines, its idle "hangout" spot and occasional scripted
 * events. Update reacts once to the drone's death. While no event runs, it also tracks whether the
 * drone's target is visible and counts down the bark timer. RunEvents picks a weighted random
 * BuddyEvent once its timer expires, while the target is seen. That event's BuddyModule runs
 * coroutines on this component and calls ClearEvent when it finishes. Hangout keeps the drone near
 * a chosen position until it drifts too far.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DEN_Buddy : MonoBehaviour
{

    private UT_AudioClipHandler clipHandler;

    private DEN_Drone drone;

    public float barkFrequency = 4;
    private float barkTime;

    public float eventFrequency = 60;
    private float eventTimer;

    private bool canSeeTarget;
    private float lastSightedTimer;
    private bool hasFoundPlayer;

    [System.Serializable]
    public class BuddyEvent
    {
        public string id;
        [SerializeReference]
        public BuddyModule module;
        public float chance = 1;
    }

    public List<BuddyEvent> buddyEvents;
    private BuddyEvent currentEvent;

    private bool hasDied;

    /// <summary>
    /// Each timer is seeded in [0.5, 1.5] × its frequency. For example, barkFrequency 4 gives 2 to
    /// 6 s, and eventFrequency 60 gives 30 to 90 s.
    /// </summary>
    private void Start()
    {
        clipHandler = GetComponent<UT_AudioClipHandler>();
        drone = GetComponent<DEN_Drone>();
        barkTime = (barkFrequency * 0.5f) + Random.Range(0, barkFrequency);
        eventTimer = (eventFrequency * 0.5f) + Random.Range(0, eventFrequency);
    }
    private void Update()
    {
        // hasDied makes this branch run exactly once: it clears the game flag and cancels any
        // running event's coroutines. Every later frame returns at the next check.
        if(drone.dead && !hasDied)
        {
            hasDied = true;
            CL_GameManager.SetGameFlag("buddy-i1", false, "");
            if(currentEvent != null)
            {
                currentEvent = null;
                StopAllCoroutines();
            }

            return;
        }
        else if (drone.dead)
        {
            return;
        }
        // Sight tracking pauses during an event, so canSeeTarget keeps its value from before the
        // event.
        if(currentEvent == null)
        {
            if (canSeeTarget || hangingOut)
            {
                barkTime -= Time.deltaTime;
                // The countdown keeps running before the player is found. The first bark can
                // therefore come right after discovery.
                if (barkTime <= 0 && hasFoundPlayer)
                {
                    barkTime = (barkFrequency * 0.5f) + Random.Range(0, barkFrequency);
                    clipHandler.PlaySound("buddy:bark");
                }
            }
            if (drone.GetTarget().isVisible)
            {
                if (!canSeeTarget)
                {
                    canSeeTarget = true;
                    SightTarget();
                }
                lastSightedTimer = 0;
            }
            else
            {
                // LoseTarget runs every unseen frame, but it clears canSeeTarget only after more
                // than 5 s without sight.
                if (canSeeTarget)
                {
                    LoseTarget();
                }
                lastSightedTimer += Time.deltaTime;
            }
        }
       

        RunEvents();
        Hangout();
    }

    private bool hangingOut;
    private Vector3 hangoutPos;
    private Vector3 hangoutWanderTarget;

    /// <summary>
    /// Beyond 18 units the hangout ends and the drone resumes searching. Between 10 and 18 it is
    /// re-aimed each frame at a point within one unit of the spot. Within 10 units its target is
    /// left alone.
    /// </summary>
    private void Hangout()
    {
        if (!hangingOut) return;
        var d = Vector3.Distance(transform.position, hangoutPos);
        if (d> 18)
        {
            hangingOut = false;
            drone.lookForTarget = true;
        }
        else if (d > 10)
        {
            drone.targetPosition = hangoutPos + Random.insideUnitSphere;
        }
    }
    private void SightTarget()
    {
        if (!hasFoundPlayer)
        {
            hasFoundPlayer = true;
            clipHandler.PlaySound("buddy:foundplayer");
        }
        else
        {
            // The check reads the target object's own lastSightedTimer, not this component's
            // field.
            if (drone.GetTarget().lastSightedTimer > 5)
            {
                clipHandler.PlaySound("buddy:relocateplayer");
            }
        }
    }
    private void LoseTarget()
    {
        if (lastSightedTimer > 5)
        {
            canSeeTarget = false;
            clipHandler.PlaySound("buddy:lostplayer");
        }
    }
    /// <summary>
    /// The event countdown runs only while idle and seeing the target. A failed chance roll retries
    /// one second later instead of waiting a full interval.
    /// </summary>
    private void RunEvents()
    {
        
        if(currentEvent == null && canSeeTarget)
        {
            eventTimer -= Time.deltaTime;
            if(eventTimer <= 0)
            {
                // Each event is equally likely to be picked, and its chance then filters it. For
                // example, chance 0.25 plays on about a quarter of picks.
                var bE = buddyEvents[Random.Range(0, buddyEvents.Count)];
                if (Random.value < bE.chance)
                {
                    PlayEvent(bE);
                }
                else
                {
                    eventTimer = 1f;
                }
            }
        }
            
    }
    public void StopEvents()
    {
        StopAllCoroutines();
        currentEvent = null;
    }
    /// <summary>
    /// currentEvent is set before Initialize, so a module that finishes at once can still clear it.
    /// The BuddyEvent object, and its module, is reused on every play.
    /// </summary>
    public void PlayEvent(BuddyEvent bE)
    {
        
        currentEvent = bE;
        currentEvent.module.Initialize(this);
        eventTimer = (eventFrequency * 0.5f) + Random.Range(0, eventFrequency);
    }
    public void ClearEvent()
    {
        currentEvent = null;
    }

    public void PlaySound(AudioClip c)
    {
        clipHandler.GetGroup("buddy").GetSet("event").PlaySound(1, c);
    }
    public void SetTarget(Transform t)
    {
        drone.target = t ;
        drone.targetPosition = t.position;
    }
    public void SetLookForTarget(bool b)
    {
        drone.lookForTarget = b;
    }
    /// <summary>
    /// Records the spot and flags hanging out but leaves the drone's target unchanged.
    /// SetHangoutState(true) is the call that moves the drone there.
    /// </summary>
    public void SetHangoutSpot(Vector3 pos)
    {
        hangingOut = true;
        hangoutPos = pos;
    }
    public void SetHangoutState(bool b)
    {
        hangingOut = b;
        if (hangingOut)
        {
            drone.targetPosition = hangoutPos;
            drone.lookForTarget = false;
        }
    }
    public bool IsHanging()
    {
        return hangingOut;
    }
}
/// <summary>
/// Base for event behaviours. Initialize stores the buddy, and subclasses start their coroutines
/// through it so StopEvents can cancel them.
/// </summary>
public class BuddyModule
{
    internal DEN_Buddy buddy;

    public virtual void Initialize(DEN_Buddy b)
    {
        buddy = b;
    }

    public virtual void Update()
    {

    }
}

public class BuddyModule_RadioEvent : BuddyModule
{
    public ENV_RadioStation station;
    public List<AudioClip> startClips;
    public List<AudioClip> endClips;

    public override void Initialize(DEN_Buddy b)
    {
        base.Initialize(b);
        buddy.StartCoroutine(Event());
    }

    /// <summary>
    /// Plays a random opener, a random station track and a random closer in order. Each waits for
    /// its clip length plus 0.5, 1 and 1 s, then releases the buddy.
    /// </summary>
    IEnumerator Event()
    {
        AudioClip c = startClips[Random.Range(0, startClips.Count)];
        buddy.PlaySound(c);
        yield return new WaitForSeconds(c.length + 0.5f);
        c = station.GetRandomTrack().trackClip;
        buddy.PlaySound(c);
        yield return new WaitForSeconds(c.length + 1f);
        c = endClips[Random.Range(0, endClips.Count)];
        buddy.PlaySound(c);
        yield return new WaitForSeconds(c.length + 1f);
        buddy.ClearEvent();
    }
}

public class BuddyModule_SpeakToPlayer : BuddyModule
{
    public List<AudioClip> speakClips;

    public override void Initialize(DEN_Buddy b)
    {
        base.Initialize(b);
        b.StartCoroutine(MoveToPlayer());
    }

    /// <summary>
    /// Remembers whether the buddy was hanging out and sends it to the player for 5 s. It then
    /// speaks a random clip and restores the earlier hangout state, which sends it back to the spot
    /// if it was hanging out.
    /// </summary>
    IEnumerator MoveToPlayer()
    {
        var wasHanging = buddy.IsHanging();
        buddy.SetHangoutState(false);
        buddy.SetTarget(ENT_Player.playerObject.transform);
        buddy.SetLookForTarget(true);
        yield return new WaitForSeconds(5);
        var c = speakClips[Random.Range(0, speakClips.Count)];
        buddy.PlaySound(c);
        yield return new WaitForSeconds(c.length);
        buddy.SetHangoutState(wasHanging);
        buddy.ClearEvent();
    }

    public override void Update()
    {
        base.Update();
    }
}
