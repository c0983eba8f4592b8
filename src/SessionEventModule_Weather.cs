/*
 * Applies a weather buff, optional cloud particles and materials, and an optional effects zone.
 * All of them are scaled by one fade value that eases toward 1 or 0. Initialize copies the
 * configured buff into a new container, spawns the cloud object, and records each particle
 * system's emission rate before setting it to zero. LateUpdate moves the fade toward its target
 * and pushes it into the buff, the zone queue and the clouds. The "fadeout" and "fadein" messages
 * change the target, and destroying the module removes the cloud object and the buff.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class SessionEventModule_Weather : SessionEventModule
{
    public bool active = true;
    ENT_Player player;
    BuffContainer weatherDebuff;

    //effects
    public BuffContainer weatherEffects;

    ParticleSystem[] particleEffect;
    public bool useCloudEffect;
    public List<Material> cloudMaterials;
    public float cloudMaterialOffsetMult = 1f;
    public GameObject weatherObjectAsset;
    GameObject weatherObject;

    public bool useFXZone;
    public FXManager.FXData fxZone;
    public byte fxZonePriority;

    float fadeTarget = 1;
    float fadeCur=0;

    Dictionary<ParticleSystem, float> particleRates;

    public override void Initialize(SessionEvent s)
    {
        base.Initialize(s);
        player = CL_GameManager.gMan.localPlayer;

        // The container is new, so SetMultiplier acts on this module's own container rather than
        // on the configured weatherEffects.
        weatherDebuff = new BuffContainer();
        weatherDebuff.id = weatherEffects.id;
        weatherDebuff.buffs = new List<BuffContainer.Buff>();
        weatherDebuff.buffs.AddRange(weatherEffects.buffs);
        weatherDebuff.loseOverTime = false;

        weatherDebuff.SetMultiplier(fadeCur);
        // If the player already has a container with this id, this copy is not added, and its
        // multiplier changes then have no effect on the player.
        if (!player.curBuffs.HasBuffContainer(weatherEffects.id))
        {
            player.curBuffs.AddBuff(weatherDebuff);
        }

        if (useCloudEffect)
        {
            weatherObject = MonoBehaviour.Instantiate(weatherObjectAsset);
            particleEffect = weatherObject.GetComponentsInChildren<ParticleSystem>();
        }

        fadeTarget = 1;
        fadeCur = 0;

        particleRates = new Dictionary<ParticleSystem, float>();
        if (particleEffect != null)
        {
            foreach (var pe in particleEffect)
            {
                pe.Play();

                //save rate
                var emis = pe.emission;
                // The authored rate is saved so BlendClouds can scale it. Emission is a module
                // handle, so writing to the local copy still changes the particle system.
                particleRates.Add(pe, emis.rateOverTimeMultiplier);
                emis.rateOverTimeMultiplier = 0f;
            }
        }
    }

    public override void LateUpdate()
    {
        base.Update();

        if (useCloudEffect && weatherObject != null)
        {
            // Keeps the cloud object centred on the main camera.
            weatherObject.transform.position = Camera.main.transform.position;
        }

        // Each frame closes deltaTime × 0.25 of the gap. Going up from 0, the fade reaches about
        // 63% after roughly four seconds and approaches 1 without ever quite reaching it.
        fadeCur = Mathf.Lerp(fadeCur, fadeTarget, Time.deltaTime * 0.25f);
        weatherDebuff.SetMultiplier(fadeCur);

        DataLerp();
        if (useCloudEffect)
        {
            BlendClouds();
        }
    }

    public override void OnModuleDestroy()
    {
        base.OnModuleDestroy();

        if (useCloudEffect)
        {
            GameObject.Destroy(weatherObject);
        }

        player.curBuffs.RemoveBuffContainer(weatherEffects.id);
    }

    void DataLerp()
    {
        if (!useFXZone)
            return;

        FXManager.FXZoneStore fxZoneStore = new FXManager.FXZoneStore();
        fxZoneStore.blend = fadeCur;
        fxZoneStore.priority = fxZonePriority;
        fxZoneStore.data = fxZone;

        // A new zone entry with the current blend is queued every frame while the zone is enabled.
        FXManager.fxZones.Enqueue(fxZoneStore, fxZonePriority);
    }

    void BlendClouds()
    {
        foreach (var pe in particleEffect)
        {
            if (!pe.isPlaying)
            {
                pe.Play();
            }
            var emis = pe.emission;
            // At fadeCur 0.5, a system authored at 40 particles per second emits 20.
            emis.rateOverTimeMultiplier = fadeCur * particleRates[pe];
        }

        foreach (var m in cloudMaterials)
        {
            m.SetFloat("_AlphaMult", fadeCur);
            // The texture scrolls vertically with camera height: with multiplier 1, a camera at y
            // 2.5 gives an offset of 2.5.
            m.SetTextureOffset("_MainTex", new Vector2(0, Camera.main.transform.position.y * cloudMaterialOffsetMult));
        }
    }

    public override void SendMessage(string m)
    {
        base.SendMessage(m);

        if(m == "fadeout")
        {
            // Fading out only lowers the target. The module keeps running until it is destroyed.
            fadeTarget = 0;
        }
        else if(m == "fadein")
        {
            fadeTarget = 1;
        }
    }
}
