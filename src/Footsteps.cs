/*
 * Plays a random footstep clip on the assigned AudioSource whenever Footstep is called.
 */
using System.Collections.Generic;
using UnityEngine;

public class Footsteps : MonoBehaviour
{
    public CharacterController cCon;
    public AudioSource aud;
    public List<AudioClip> footsteps = new List<AudioClip>();
    public List<AudioClip> jumps = new List<AudioClip>();
    public float velocityCutoff = .5f;

    public float footstepRate = .5f;
    public float footstepRateMult = 1;

    private float stepTime;

    private Vector3 lastPos;


    public void Footstep()
    {
        // Integer Random.Range excludes its upper bound, so any index from 0 to Count-1 can be
        // chosen; an empty list throws here.
        aud.clip = footsteps[Random.Range(0, footsteps.Count)];
        aud.Play();
    }
}
