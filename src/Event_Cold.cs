using System;
using System.Collections.Generic;
using UnityEngine;

#if UNITY_EDITOR
using Sirenix.OdinInspector;
using Sirenix.OdinInspector.Editor;
using UnityEditor;
#endif


public class Event_Cold : MonoBehaviour
{
    public static bool active = true;
    private ENT_Player player;
    private BuffContainer coldDebuff;
    public float freezeRate = 1;
    public List<BuffContainer.Buff> coldEffects;
    private float coldAmount;
    public ParticleSystem snowEffect;

    [MinMaxSlider(5,200)]
    public Vector2 blizzardInbetweenTime;
    [MinMaxSlider(0, 400)]
    public Vector2 blizzardLength;
    private float nextBlizzardTime = 1;

    private bool hasBlizzard;
    private float blizzardTimeRemaining;
    private float blizzardValue;
    public BuffContainer blizzardDebuff;
    public Material blizzardMaterial;
    public ParticleSystem blizzardSnow;
    public WindZone blizzardParticleWindZone;
    public float blizzardParticleWindZoneForce = 1;
    public AudioSource blizzardAudio;
    public GameObject blizzardObject;
    public float blizzardCameraShake = 0.01f;

    Vector3 blizzardWindDirection = Vector3.forward;
    public float blizzardWindSpeed = 1;
    public float blizzardWindChangeRate = 1;
    public float blizzardAudioVolume = 1;
    internal static Event_Cold instance;

    // Start is called before the first frame update
    void Start()
    {
        player = CL_GameManager.gMan.localPlayer;
        coldDebuff = new BuffContainer();
        coldDebuff.id = "freezing";
        coldDebuff.buffs = new List<BuffContainer.Buff>();
        coldDebuff.buffs.AddRange(coldEffects);
        coldDebuff.loseOverTime = false;
        if (!player.curBuffs.HasBuffContainer("freezing")) {
            player.curBuffs.AddBuff(coldDebuff);
        }
        if (!player.curBuffs.HasBuffContainer(blizzardDebuff.id)) {
            player.curBuffs.AddBuff(blizzardDebuff);
        }
        nextBlizzardTime = UnityEngine.Random.Range(blizzardInbetweenTime.x, blizzardInbetweenTime.y) + CL_GameManager.gMan.GetGameTime();
        blizzardSnow.Play();
        ParticleSystem.EmissionModule em = blizzardSnow.emission;
        em.rateOverTimeMultiplier = 0;
        instance = this;
    }

    void LateUpdate()
    {
        coldAmount = Mathf.Clamp01(coldDebuff.GetMultiplier() + Time.deltaTime * freezeRate);
        if(player.curBuffs.GetBuff("warming") > 0.01f) {
            coldAmount = Mathf.Clamp01(coldDebuff.GetMultiplier() - Time.deltaTime * freezeRate * 4);
        }
        coldDebuff.SetMultiplier(coldAmount);
        if (nextBlizzardTime < CL_GameManager.gMan.GetGameTime() && active) {
            StartBlizzard();
        }
        BlizzardEffects();
        if (hasBlizzard) {
            if (blizzardTimeRemaining <= 0 && hasBlizzard) {
                hasBlizzard = false;
            }
            blizzardTimeRemaining -= Time.deltaTime;
        }
        
        if (active) {
            if (!snowEffect.isPlaying) {
                snowEffect.Play();
                nextBlizzardTime = UnityEngine.Random.Range(blizzardInbetweenTime.x, blizzardInbetweenTime.y) + CL_GameManager.gMan.GetGameTime() + blizzardTimeRemaining;
            }
        } else {
            if (snowEffect.isPlaying) {
                snowEffect.Stop();
                hasBlizzard = false;
            }
        }
    }

    public void StartBlizzard()
    {
        hasBlizzard = true;
        blizzardTimeRemaining = UnityEngine.Random.Range(blizzardLength.x, blizzardLength.y);
        nextBlizzardTime = UnityEngine.Random.Range(blizzardInbetweenTime.x, blizzardInbetweenTime.y) + CL_GameManager.gMan.GetGameTime() + blizzardTimeRemaining;
    }

    public void BlizzardEffects()
    {
        if(Camera.main == null) {
            return;
        }
        
        blizzardObject.transform.position = Camera.main.transform.position;
        blizzardMaterial.SetFloat("_AlphaMult", blizzardValue);
        blizzardParticleWindZone.transform.rotation = Quaternion.LookRotation(blizzardWindDirection);
        if (hasBlizzard) {
            blizzardValue = Mathf.Lerp(blizzardValue, 1, Time.deltaTime * 0.1f);
            Vector3 blizzardWind = new Vector3(Mathf.PerlinNoise(Time.time, 0), Mathf.PerlinNoise(Time.time, 5), Mathf.PerlinNoise(Time.time, 10)) - Vector3.one*0.5f;
            blizzardWindDirection = Vector3.Normalize(blizzardWindDirection + blizzardWind*blizzardWindChangeRate);
            player.AddForce(blizzardWindDirection * blizzardValue * blizzardWindSpeed * Time.deltaTime);
            CL_GameManager.gMan.ShakeCam(blizzardCameraShake * blizzardValue * Time.deltaTime);
        } else {
            blizzardValue = Mathf.Lerp(blizzardValue, 0, Time.deltaTime * 0.2f);
        }
        blizzardAudio.volume = Mathf.Lerp(blizzardAudio.volume, blizzardValue * blizzardAudioVolume, Time.deltaTime);
        blizzardParticleWindZone.windMain = blizzardValue * blizzardParticleWindZoneForce;
        blizzardDebuff.SetMultiplier(blizzardValue);
        ParticleSystem.EmissionModule em = blizzardSnow.emission;
        em.rateOverTimeMultiplier = blizzardValue * 1000;
    }

    public static void SetEventStatus(bool b)
    {
        active = b;
    }

    public static void ForceBlizzard() {
        if (instance == null) return;
        instance.StartBlizzard();
    }
}
