using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;
using UnityEngine.Rendering.PostProcessing;
#if UNITY_EDITOR
using UnityEditor;
#endif

[RequireComponent(typeof(ObjectTagger))]
public class CL_Prop : GameEntity, Clickable
{
    public float loadInTime = 0;
    private List<Collider> colliders;

    private bool colliding;
    private Vector3 calculatedVelocity = Vector3.zero;

    private Rigidbody rigid;

    public List<PropAudioEffect> hitSounds;

    public List<PropAudioEffect> dragSounds;

    public List<PropAudioEffect> breakSounds;
    public List<PropAudioEffect> unstickSounds;

    private AudioSource hitAud;
    private AudioSource dragAud;
    private AudioSource thirdAud;

    [Range(0f, 2f)] public float volume = 0.5f;
    [Range(0f, 2f)] public float dragVolume = 0.5f;

    [System.Serializable]
    public class PropAudioEffect
    {
        public string name;
        public List<AudioClip> clip;
        public float minVelocity = 0.5f;
        public float maxVelocity = 1f;
        public float minPitch = 1f;
        public float maxPitch = 1f;
        public float maxVolume = 1f;
    }

    public bool canInteract = true;
    public float holdDistance = 2f;
    public bool stuck;
    public float stuckHealth; //custom per-prop HP, for props stuck in things that can break free
    public float stuckStrength = 1f;
    public float addForceMult = 1f;
    public Vector3 anchorPoint;

    public UnityEvent unstickEvent;

    public bool usePhysicsHitEffect = false;
    public GameObject physHitEffect;
    public float minPhysHitImpulse = 1f;

    private float timeSinceCollision = 0f;
    private Vector3 lastPos;
    private float velMag;
    private bool initialized;

    public Vector3 holdOffset = Vector3.zero;

    private List<Collision> collisionsInfo = new List<Collision>();

    public override void Start()
    {
        base.Start();
        Initialize();
    }

    void FixedUpdate()
    {
        calculatedVelocity = transform.position- lastPos;
        velMag = calculatedVelocity.magnitude / Time.fixedDeltaTime;
        lastPos = transform.position;
        
        if (loadInTime >= 0)
        {
            loadInTime -= Time.fixedDeltaTime;
        }
        
        if (colliding && !stuck)
        {
            if (dragAud != null)
            {
                PropAudioEffect effect = GetSoundFromVelocity(dragSounds, rigid.velocity.magnitude);
                dragAud.volume = (dragVolume * (effect.maxVolume * (velMag / effect.maxVelocity)));
                dragAud.pitch = Mathf.Lerp(effect.minPitch, effect.maxPitch, velMag / effect.maxVelocity);
            }
        }
        else
        {
            if (dragAud != null)
            {
                if (dragAud.volume > 0 && dragAud.isPlaying == true && stuck == false)
                {
                    dragAud.volume = Mathf.Lerp(dragAud.volume, 0, Time.fixedDeltaTime * 30);
                }
                else
                {
                    dragAud.Pause();
                }
            }
        }

        if (stuck)
        {
            if (breakStuckMagnitude > stuckStrength)
            {
                Unstick();
            }
            else
            {
                if(dragAud)
                {
                    dragAud.volume = Mathf.Lerp(dragAud.volume, (breakStuckMagnitude / stuckStrength) * dragVolume * 0.25f, Time.fixedDeltaTime * 4);
                    dragAud.pitch = Mathf.Clamp(Mathf.Lerp(dragAud.pitch, (breakStuckMagnitude / stuckStrength), Time.deltaTime * 3), 0.8f, 1f);
                    if (breakStuckMagnitude > 0.1f && !dragAud.isPlaying)
                        dragAud.Play();
                }
            }

            breakStuckMagnitude = Mathf.Lerp(breakStuckMagnitude, 0f, Time.fixedDeltaTime*10);
        }
    }

    private void OnCollisionEnter(Collision other)
    {
        if (Time.timeSinceLevelLoad < 1.0f)
            return;
        
        if(loadInTime >= 0) return;
        
        if (dragAud != null)
            if (dragAud.isPlaying == false)
                dragAud.Play();
        
        if(hitSounds.Count > 0)
        {
            PropAudioEffect effect = GetSoundFromVelocity(hitSounds, rigid.velocity.magnitude);
            hitAud.clip = effect.clip[UnityEngine.Random.Range(0, effect.clip.Count)];
            hitAud.volume = (volume * (effect.maxVolume * (velMag / effect.maxVelocity)));
            hitAud.Play();
        }
        
        if(usePhysicsHitEffect)
        {
            if(other.impulse.magnitude >= minPhysHitImpulse)
            {
                Instantiate(physHitEffect, other.GetContact(0).point, Quaternion.identity);
            }
        }
    }

    private void OnCollisionExit(Collision other)
    {
        colliding = false;
    }

    private void OnCollisionStay(Collision other)
    {
        if (Time.timeSinceLevelLoad < 1.0f)
            return;

        if(loadInTime >= 0) return;
        
        if (dragAud != null)
            if (dragAud.isPlaying == false)
                dragAud.Play();
        
        colliding = true;
    }
    
    private int GetSoundEffectLevel(List<PropAudioEffect> effects, float vel)
    {
        int level = 0;

        for (int i = 0; i < effects.Count; i++)
        {
            if(rigid.velocity.magnitude > effects[i].minVelocity)
                level = i;
        }

        return level;
    }

    private PropAudioEffect GetSoundFromVelocity(List<PropAudioEffect> effects, float vel)
    {
        int index = 0;
        
        for (var i = 0; i < effects.Count; i++)
        {
            if (rigid.velocity.magnitude > effects[i].minVelocity)
                index = i;
        }
        return effects[index];
    }

    public Rigidbody GetRigidbody()
    {
        return rigid;
    }
    
    public void Pickup() {
        Unstick();
        rigid.collisionDetectionMode = CollisionDetectionMode.Continuous;
    }

    public override void Kill(string type = "")
    {
        if(breakSounds.Count > 0)
        {
            var sound = breakSounds[0];
            AudioManager.PlaySound(sound.clip[UnityEngine.Random.Range(0, sound.clip.Count)], transform.position, sound.maxVolume);
        }
        base.Kill();
        gameObject.SetActive(false);
    }

    public void Drop()
    {
        Initialize();
        
        if (dragAud != null)
        {
            dragAud.volume = 0f;
            dragAud.Play();
            dragAud.Pause();
        }

        rigid.collisionDetectionMode = CollisionDetectionMode.ContinuousSpeculative;
    }

    public void Unstick()
    {
        if (stuck == false)
            return;
        unstickEvent.Invoke();
        rigid.isKinematic = false;
        stuck = false;
        if(unstickSounds.Count > 0)
        {
            thirdAud.clip = unstickSounds[0].clip[UnityEngine.Random.Range(0, unstickSounds[0].clip.Count)];
            thirdAud.volume = Mathf.Clamp(rigid.velocity.magnitude * 0.8f, 0.2f, 1f);
            thirdAud.Play();
        }
    }
    public void Stick()
    {
        rigid.isKinematic = true;
        stuck = true;
    }

    public void Initialize()
    {
        if(initialized == true)
            return;
        colliders = new List<Collider>();
        colliders.AddRange(GetComponentsInChildren<Collider>());
        rigid = GetComponent<Rigidbody>();
        
        if (stuck)
            rigid.isKinematic = true;

        hitAud = GetComponent<AudioSource>();
        if (hitAud == null)
        {
            hitAud = gameObject.AddComponent<AudioSource>();
            hitAud.spatialBlend = 1;
            hitAud.playOnAwake = false;
            hitAud.volume = volume;
        }

        if(dragSounds.Count > 0)
        {
            dragAud = gameObject.AddComponent<AudioSource>();
            dragAud.loop = true;
            dragAud.clip = dragSounds[0].clip[UnityEngine.Random.Range(0, dragSounds[0].clip.Count)];
            dragAud.spatialBlend = 1;
            dragAud.playOnAwake = false;
            dragAud.volume = 0f;
        }

        if(unstickSounds.Count > 0)
        {
            thirdAud = gameObject.AddComponent<AudioSource>();
            thirdAud.clip = unstickSounds[0].clip[UnityEngine.Random.Range(0, unstickSounds[0].clip.Count)];
            thirdAud.spatialBlend = 1;
            thirdAud.playOnAwake = false;
        }

        lastPos = transform.position;
        initialized = true;
    }

    public GameObject GetGameObject() {
        return gameObject;
    }

    public override void AddForce(Vector3 v)
    {
        v *= 10 * addForceMult;
        rigid.AddForce(v);
    }

    public override void AddForceAtPosition(Vector3 v, Vector3 p)
    {
        v *= 10 * addForceMult;
        rigid.AddForceAtPosition(v, p);
    }

    public override void TonguePull(Vector3 v) {
        base.TonguePull(v);
        AddForce(v * 1000);
    }

    public override void AddForce(Vector3 v, float maxVel)
    {
        rigid.AddForce(v * 5, ForceMode.Acceleration);
    }

    float breakStuckMagnitude = 0;
    public void AddBreakingVelocity(Vector3 v)
    {
        breakStuckMagnitude = v.magnitude;
    }

    public void Interact(ENT_Player p, ENT_Player.Hand hand) {
        
        if (rigid.isKinematic && stuck == false)
        {
            rigid.isKinematic = false;
        }
        rigid.collisionDetectionMode = CollisionDetectionMode.ContinuousSpeculative;
    }

    public override bool Damage(float amount, string type)
    {
        if (hitSounds.Count > 0)
        {
            var hitSound = GetSoundFromVelocity(hitSounds, amount);
            hitAud.clip = hitSound.clip[UnityEngine.Random.Range(0, hitSound.clip.Count)];
            hitAud.volume = volume * hitSound.maxVolume;
            hitAud.Play();
        }
        
        if (type == "drone")
            amount *= 0.25f;
        if (stuckHealth > 0)
        {
            stuckHealth -= amount;
            if (stuckHealth <= 0)
            {
                Unstick();
            }
        }

        return (maxHealth > 0 && base.Damage(amount, type));
    }

    public bool CanInteract(ENT_Player p, ENT_Player.Hand hand) {
        return canInteract;
    }
    
    public List<Collider> GetColliders()
    {
        return colliders;
    }
}
