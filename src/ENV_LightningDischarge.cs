#if UNITY_EDITOR
using Sirenix.OdinInspector;
using Sirenix.OdinInspector.Editor;
using UnityEditor;
#endif

using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Drawing;

public class ENV_LightningDischarge : MonoBehaviourGizmos
{

    public float strikeLength = 1;
    public float strikeBuildupLength = 1;
    public float strikeWaitMin = 5;
    public float strikeWaitMax = 10;
    public GameObject dischargeRoot;
    public Transform endTransform;
    public float strikeDrift = 5;
    public List<CL_Lamp> lamps;
    public List<Renderer> lightningRenderers;
    public ParticleSystem lightningParticle;
    public ParticleSystem chargeParticle;
    private float strikeWaitTime;
    public AnimationCurve strikeCurve;
    public AudioSource loopAudio;
    private UT_AudioClipHandler clipHandler;
    public float strikeCamShake = 3;
    public float strikeCamShakeDistance = 20;
    public float loopAudioVolume = 1;
    public LayerMask damageMask;
    public float damageRadius;
    public float hitDamage = 1;

    void Start()
    {
        clipHandler = GetComponent<UT_AudioClipHandler>();
        strikeWaitTime = UnityEngine.Random.Range(strikeWaitMin, strikeWaitMax);
        DischargeEnd();
    }

    // Update is called once per frame
    void Update()
    {
        if(strikeWaitTime <= 0) {
            strikeWaitTime = UnityEngine.Random.Range(strikeWaitMin, strikeWaitMax);
            StartCoroutine(Discharge());
        }
        strikeWaitTime -= Time.deltaTime;
    }

    IEnumerator Discharge()
    {
        float strikeTime = strikeLength;
        float strikeValue = 1;
        float damageTime = 0;
        dischargeRoot.transform.localRotation = Quaternion.identity;
        lightningParticle.Play();
        yield return new WaitForSeconds(strikeBuildupLength);
        foreach (Renderer lightningRenderer in lightningRenderers) {
            lightningRenderer.gameObject.SetActive(true);
        }
        foreach(CL_Lamp lamp in lamps) {
            lamp.gameObject.SetActive(true);
        }
        loopAudio.Play();
        clipHandler.PlaySound("discharge:strike");
        CL_CameraControl.ShakeAtPosition(transform.position, strikeCamShake, strikeCamShakeDistance);
        Quaternion targetRotation = Quaternion.Euler(UnityEngine.Random.insideUnitSphere * strikeDrift);
        while (strikeTime >= 0) {
            strikeValue = strikeCurve.Evaluate(strikeTime / strikeLength);
            loopAudio.volume = strikeValue * loopAudioVolume;
            dischargeRoot.transform.localRotation = Quaternion.Lerp(Quaternion.identity, targetRotation, 1 - (strikeTime / strikeLength));
            
            foreach (Renderer lightningRenderer in lightningRenderers) {
                lightningRenderer.material.SetFloat("_AlphaMult", strikeValue);
            }
            foreach (CL_Lamp lamp in lamps) {
                lamp.SetIntensityMultiplier(strikeValue);
            }
            CL_CameraControl.ShakeAtPosition(transform.position, strikeCamShake * Time.deltaTime, strikeCamShakeDistance);
            strikeTime -= Time.deltaTime;

            //Damage
            if (damageTime <= 0) {
                DamageCheck();
                damageTime = 0.1f;
            }
            damageTime -= Time.deltaTime;

            yield return null;
        }
        DischargeEnd();
    }

    private void DamageCheck() {
        Collider[] colliders = Physics.OverlapCapsule(dischargeRoot.transform.position, endTransform.position, damageRadius, damageMask);
        foreach (Collider collider in colliders) {
            if (ObjectTagger.TagCheck(collider.gameObject, "Damageable")) {
                Damageable d = collider.GetComponent<Damageable>();
                if (d != null) {
                    d.Damage(hitDamage, "lightning");
                }
            }
        }
    }

    private void DischargeEnd() {
        lightningParticle.Stop();
        loopAudio.Stop();
        foreach (CL_Lamp lamp in lamps) {
            lamp.SetIntensityMultiplier(0);
            lamp.gameObject.SetActive(false);
        }
        dischargeRoot.transform.localRotation = Quaternion.identity;
        foreach (Renderer lightningRenderer in lightningRenderers) {
            lightningRenderer.gameObject.SetActive(false);
        }
    }

    public override void DrawGizmos() {
        if (GizmoContext.InSelection(this)) {
            Draw.WireCapsule(dischargeRoot.transform.position,
                endTransform.position, damageRadius, new Color(1, 1, 1, 0.1f));
        }
    }
}
