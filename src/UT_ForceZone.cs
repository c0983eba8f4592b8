/*
 * Pushes entities inside a trigger volume with a force set in the zone's local space, and plays a
 * looping sound while the player is being pushed. OnTriggerEnter adds entities that carry a
 * matching tag to gameEntities, and to the inherited triggerObjects list at the same moment, so
 * both lists share indices. OnTriggerExit and FixedUpdate remove entries by that shared index.
 * Each physics step, curForce eases toward force times forceMult and is applied to every listed
 * entity that still has a matching tag.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using UnityEngine;
using UnityEngine.Rendering;

public class UT_ForceZone : UT_TriggerBase
{
    public Vector3 force;
    /// <summary>
    /// Smoothed force that is actually applied. SetForce and MultForce change only the target, so
    /// any change eases in over several steps instead of jumping.
    /// </summary>
    Vector3 curForce;
    /// <summary>
    /// Scales both the force target and the audio volume target. It is set by MultForce, not
    /// accumulated.
    /// </summary>
    float forceMult = 1;
    public float forceLerpAcceleration = 1;
    public bool fadeByDistance;
    public float distanceFadeAmount;
    public AnimationCurve fadeCurve;

    public bool preventPlayerGrab;
    public float preventPlayerGrabCooldown;

    public bool useAudio;
    public AudioSource audioSource;
    public float audioVolume;

    public bool active = true;
    public List<GameEntity> gameEntities = new List<GameEntity>();

    internal override void Start()
    {
        curForce = force;
        base.Start();
    }
    internal override void FixedUpdate()
    {
        // Returning here also skips base.FixedUpdate while the game is paused or the zone is
        // inactive.
        if(CL_GameManager.gMan.isPaused) { return; }
        if (!active) { return; }

        bool playedForceSound = false;

        // With forceLerpAcceleration 1 and a fixed step of 0.02, curForce closes 2% of the
        // remaining gap each step.
        curForce = Vector3.Lerp(curForce, force * forceMult, forceLerpAcceleration * Time.fixedDeltaTime);

        foreach (GameEntity e in gameEntities)
        {
            // A destroyed entity leaves a null entry. It is removed through the base method
            // directly, because the override logs the entry's name. The step then ends, since
            // removing from the list invalidates the running foreach, so at most one stale entry
            // is cleared per step.
            if(e == null)
            {
                int i = gameEntities.IndexOf(e);
                base.RemoveIndexFromTrigger(i);
                gameEntities.RemoveAt(i);
                return;
            }

            ObjectTagger tagger = e.GetTagger();

            if (tagger.HasTagInList(triggerTags))
            {
                float distance = Vector3.Distance(e.transform.position, transform.position);
                float mult = 1;

                if (fadeByDistance)
                {
                    // Linear falloff before the curve is applied. With distanceFadeAmount 10 and a
                    // distance of 4, this gives 0.6. Beyond distanceFadeAmount the value goes
                    // negative before the curve maps it.
                    mult = 1 - distance / distanceFadeAmount;
                    mult = fadeCurve.Evaluate(mult);
                }

                if (tagger.HasTag("Player"))
                {
                    // TransformVector rotates curForce into the zone's orientation and also
                    // applies its scale. Only the player's push is scaled by the distance fade.
                    e.AddForce(transform.TransformVector(curForce) * Time.fixedDeltaTime * mult);

                    if (preventPlayerGrab)
                    {
                        // Makes the player let go of any hang on every step spent in the zone,
                        // using preventPlayerGrabCooldown as the cooldown.
                        e.GetComponent<ENT_Player>().DropHang(preventPlayerGrabCooldown);
                    }

                    playedForceSound = true;
                }
                else if (tagger.HasTag("Entity") || tagger.HasTag("Prop"))
                {
                    // Entities and props ignore the distance fade and get a fixed 30x multiplier
                    // instead.
                    e.AddForce(transform.TransformVector(curForce) * Time.fixedDeltaTime * 30f);
                }

            }
        }

        // The sound fades in only on steps where a player was pushed. Otherwise it fades toward
        // zero and pauses once the volume has reached 0, so playback resumes from the same point.
        if (playedForceSound && audioSource)
        {
            audioSource.volume = Mathf.Lerp(audioSource.volume, audioVolume * forceMult, Time.deltaTime);

            if(!audioSource.isPlaying)
            {
                audioSource.Play();
            }
        }
        else if (audioSource)
        {
            audioSource.volume = Mathf.Lerp(audioSource.volume, 0, Time.deltaTime);

            if (audioSource.volume == 0 && audioSource.isPlaying)
            {
                audioSource.Pause();
            }
        }

        base.FixedUpdate();
    }

    private void OnTriggerEnter(Collider other)
    {
        ObjectTagger tagger;
        if (ObjectTagger.TagCheck(other.gameObject, triggerTags, out tagger))
        {
            GameEntity entity = other.GetComponent<GameEntity>();
            // The Contains check keeps an entity with several colliders from being listed twice,
            // which would break the index pairing with triggerObjects.
            if (entity != null && !gameEntities.Contains(entity))
            {
                gameEntities.Add(entity);
                Debug.Log("Added entity: " + entity.name);
                triggerObjects.Add(other.gameObject);
            }
        }
    }
    private void OnTriggerExit(Collider other)
    {
        GameEntity entity = other.GetComponent<GameEntity>();
        // An entity that was never added is not found by Contains, so nothing is removed for it.
        if (gameEntities.Contains(entity))
        {
            RemoveIndexFromTrigger(gameEntities.IndexOf(entity));
        }
    }
    public override void DrawGizmos()
    {
        if (Drawing.GizmoContext.InSelection(this))
        {
            // The arrow uses TransformDirection, which ignores scale, so it shows the direction
            // and base length of force rather than the applied vector.
            Drawing.Draw.Arrow(transform.position, transform.position + transform.TransformDirection(force), Vector3.up, .1f, new Color(1, .92f, .016f,1));

            if(fadeByDistance)
            {
                // Marks the point distanceFadeAmount away from the zone, on the side opposite the
                // force direction.
                Drawing.Draw.Cross(transform.position - transform.TransformDirection(force.normalized) * distanceFadeAmount, Color.yellow);
            }
        }
        else
        {
            Drawing.Draw.Arrow(transform.position, transform.position + transform.TransformDirection(force), Vector3.up, .1f, new Color(1, .92f, .016f, .1f));
        }
    }

    public void SetForce(Vector3 f)
    {
        force = f;
    }
    public void MultForce(float m)
    {
        forceMult = m;
    }

    /// <summary>
    /// Removes the entry from the base trigger list and from gameEntities at the same index,
    /// keeping the two lists aligned.
    /// </summary>
    internal override void RemoveIndexFromTrigger(int i)
    {
        Debug.Log("Removed entity: " + gameEntities[i].name);
        base.RemoveIndexFromTrigger(i);
        gameEntities.RemoveAt(i);
    }
}
