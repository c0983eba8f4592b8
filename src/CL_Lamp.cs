/*
 * Drives one scene light. Its color and range are animated each render and handed to FXManager,
 * which holds the set of lamps. Because of ExecuteInEditMode, the fade and the animation also run
 * in the editor. Lamps flagged as effectors join a static list on enable and leave it on disable.
 * The static query methods search that list to tell whether a world position is lit and how much
 * fear the lighting there adds. DrawGizmos outlines the range sphere and, for a positive angle,
 * the cone edges.
 */
using DarkTonic.MasterAudio;
using Drawing;
using System;
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;

using Color = UnityEngine.Color;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

[ExecuteInEditMode]
public class CL_Lamp : MonoBehaviourGizmos
{
    [Range(0, 240)]
    public float range = 1;
    [Range(0, 10)]
    public int attentuation = 1;
    public bool lampActive;
    [HideInInspector]
    public float curRange = 1;
    [HideInInspector]
    public Color color;  // color of lamp
    public Color startColor = Color.white;
    public float intensity = 1;
    /// <summary>
    /// Scales intensity in GetCurrentIntensity. Lightning decays it toward zero and a strike or
    /// OnEnable puts it back to one.
    /// </summary>
    private float intensityMultiplier = 1;
    public float emissiveMult = 1;
    /// <summary>
    /// Full cone width in degrees. Zero means the lamp shines in all directions, both in the gizmo
    /// and in the effector queries.
    /// </summary>
    [Range(0, 360)]
    public float angle;
    public float bypassLightmap = 0;

    // Animations
    public float animSpeed = 0.2f;
    public float animAmplitude = 0.2f;

    public float fadeTarget = 1;
    /// <summary>
    /// Moves toward fadeTarget in Update and is read by others through GetFade.
    /// </summary>
    private float fade = 1;

    public enum Animations
    {
        None,
        Pulse,
        Flicker,
        Lightning
    }

    public Animations anim = Animations.None;
    public float animOffset = 0;

    private Color flickerTarget = Color.black;
    /// <summary>
    /// Countdown shared by the animations: time until a new flicker target, or the cooldown after a
    /// lightning strike.
    /// </summary>
    private float flickerTime = 0;

    // AI-Related
    public static List<CL_Lamp> effectorLamps;
    /// <summary>
    /// Only lamps with this set at enable time enter effectorLamps, the list the fear and lit
    /// queries search.
    /// </summary>
    public bool isEffector = false; // only generates fear when true
    public float fearMultiplier = 1;
    public bool fearUsesIntensity = true;
    private void Awake()
    {
        intensityMultiplier = 1;
    }

    /// <summary>
    /// Lerps fade toward fadeTarget by deltaTime*2 per frame, which closes about 86% of the gap in
    /// one second without ever landing exactly on it.
    /// </summary>
    private void Update()
    {
        // Dithering effect
        fade = Mathf.Lerp(fade, fadeTarget, Time.deltaTime * 2);
    }

    void OnRenderObject()
    {
        if (!gameObject.activeInHierarchy) { return; }

        // Animation Logic

        switch (anim)
        {
            case Animations.Flicker:
                if (flickerTime <= 0)
                {
                    // With animSpeed 0.2 a new target is picked every 5 seconds. The target dims
                    // startColor by a random share up to half of animAmplitude, so amplitude 0.2
                    // gives 90% to 100% brightness.
                    flickerTime = 1 / animSpeed;
                    curRange = range;
                    flickerTarget = startColor * (1 - UnityEngine.Random.Range(0, animAmplitude * 0.5f));
                }
                // The color eases toward the target instead of jumping to it.
                color = Color.Lerp(color, flickerTarget, Time.deltaTime * 2); ;
                flickerTime -= Time.deltaTime;
                break;
            case Animations.Pulse:
                // Adjust color based on time and intensity
                float pulseFactor = 1 - (Mathf.Sin(Time.realtimeSinceStartup * animSpeed + animOffset) + 1) * animAmplitude * 0.1f;
                // (sin+1) runs from 0 to 2, so the factor swings between 1 and 1 -
                // 0.2*animAmplitude; amplitude 0.2 gives 96% to 100%. Max stops it going negative
                // for amplitudes above 5.
                color = startColor * Mathf.Max(pulseFactor, 0);
                curRange = range;
                flickerTime -= Time.deltaTime;
                break;
            case Animations.Lightning:
                // Between strikes, color and intensityMultiplier decay toward zero at a rate set
                // by animAmplitude.
                color = Color.Lerp(color, Color.black, Time.deltaTime * animAmplitude);
                curRange = range;
                intensityMultiplier = Mathf.Lerp(intensityMultiplier, 0, Time.deltaTime * animAmplitude);
                // Strike chance per frame is animSpeed*deltaTime/100, e.g. animSpeed 0.2 at 60 fps
                // is about 0.00003. A strike restores full color and intensity and starts a
                // one-second cooldown before the next can occur.
                if (UnityEngine.Random.value < animSpeed * Time.deltaTime / 100 && flickerTime <= 0)
                {
                    color = startColor;
                    curRange = range;
                    intensityMultiplier = 1;
                    flickerTime = 1;
                }
                flickerTime -= Time.deltaTime;
                break;
            default:
                // With no animation the rest values are restored. The frame that restores them
                // returns before FXManager is updated; later frames, with values already matching,
                // fall through to the update.
                if (color != startColor || curRange != range)
                {
                    color = startColor;
                    curRange = range;
                    return;
                }
                break;
        }

        if (FXManager.fxMan != null)
        {
            FXManager.fxMan.UpdateLamp(this);
        }
    }

    private void OnEnable()
    {
        // The list is shared by all lamps and is created by whichever lamp enables or disables
        // first.
        if (effectorLamps == null) { effectorLamps = new List<CL_Lamp>(); }

        if (isEffector)
        {
            effectorLamps.Add(this);
        }

        // Without an FXManager the lamp is not registered and its intensity multiplier is left
        // unchanged.
        if (FXManager.fxMan == null)
        {
            return;
        }
        FXManager.fxMan.AddLamp(this);
        SetIntensityMultiplier(1);
    }

    private void OnDisable()
    {
        if (effectorLamps == null) { effectorLamps = new List<CL_Lamp>(); }
        if (isEffector && effectorLamps.Contains(this))
        {
            effectorLamps.Remove(this);
        }

        if (FXManager.fxMan == null)
        {
            return;
        }

        FXManager.fxMan.DeleteLamp(this);
    }

    /// <summary>
    /// Removes the lamp from FXManager on destruction as well as in OnDisable.
    /// </summary>
    void OnDestroy()
    {
        if (FXManager.fxMan == null)
        {
            return;
        }
        FXManager.fxMan.DeleteLamp(this);
    }

    public override void DrawGizmos()
    {
        Draw.SphereOutline((float3)transform.position, 0.2f, Color.yellow);
        // Selected lamps draw the range sphere at alpha 0.1, others at a faint 0.005.
        if (Drawing.GizmoContext.InSelection(this))
        {
            Draw.SphereOutline((float3)transform.position, range, startColor * (new Color(1, 1, 1, 0.1f)));
        }
        else
        {
            Draw.SphereOutline((float3)transform.position, range, startColor * (new Color(1, 1, 1, 0.005f)));
        }

        if (angle > 0)
        {
            // The four dashed lines mark the cone edge above, below, left and right of forward,
            // each tilted by half the angle; angle 90 tilts them 45 degrees.
            float angleCos = Mathf.Cos(angle * 0.5f * Mathf.Deg2Rad);
            float angleSin = Mathf.Sin(angle * 0.5f * Mathf.Deg2Rad);

            // Directional, so draw cone shape
            Draw.Line(transform.position, transform.position + transform.forward * range, startColor);

            float dash = 0.25f;

            Draw.DashedLine((float3)transform.position, (float3)transform.position + ((transform.forward * angleCos + transform.up * angleSin).normalized * range), dash, dash, startColor);
            Draw.DashedLine((float3)transform.position, (float3)transform.position + ((transform.forward * angleCos + -transform.up * angleSin).normalized * range), dash, dash, startColor);
            Draw.DashedLine((float3)transform.position, (float3)transform.position + ((transform.forward * angleCos + -transform.right * angleSin).normalized * range), dash, dash, startColor);
            Draw.DashedLine((float3)transform.position, (float3)transform.position + ((transform.forward * angleCos + transform.right * angleSin).normalized * range), dash, dash, startColor);
        }

    }

    public void SetAnimation(string a)
    {
        // Enum.Parse needs an exact member name such as "Pulse"; a string that names no member
        // throws.
        anim = (Animations)System.Enum.Parse(typeof(Animations), a);
    }

    public void SetColor(Color c)
    {
        // On the next render the animation in OnRenderObject reads or replaces this value; with
        // None it is reset to startColor.
        color = c;
    }

    public void SetRange(float r)
    {
        range = r;
    }

    public void SetAngle(float a)
    {
        angle = a;
    }

    public void FadeOut()
    {
        fadeTarget = 0;
    }

    public void FadeIn()
    {
        fadeTarget = 1;
    }

    public void FadeTo(float f)
    {
        fadeTarget = f;
    }

    public float GetFade()
    {
        return fade;
    }


    /// <summary>
    /// Compares squared distance with squared range to skip a square root. For cone lamps the angle
    /// to the position is doubled because angle is the full width: with angle 90, a point 30
    /// degrees off forward is included and one 50 degrees off is not. Returns null, not an empty
    /// list, when there are no effectors or none reach the position.
    /// </summary>
    public static List<CL_Lamp> GetEffectorsOfPosition(Vector3 position)
    {
        List<CL_Lamp> lights = new List<CL_Lamp>();
        // Check all point lights that are effectors in the world, and return them if they light the target for fear calcualations
        if (effectorLamps == null || effectorLamps.Count == 0) { return null; }
        foreach (CL_Lamp l in CL_Lamp.effectorLamps)
        {
            // Destroyed lamps still in the list compare equal to null under Unity's object
            // equality and are skipped.
            if (l == null) { continue; }
            Vector3 lightRay = position - l.transform.position;
            float sqrMagnitude = Vector3.SqrMagnitude(lightRay);
            float sqrRange = l.range * l.range;

            if (sqrMagnitude < sqrRange)
            {
                // AI is inside range of this light, check angle-based limits now
                if (l.angle > 0)
                {
                    if (Vector3.Angle(l.transform.forward, lightRay) * 2 < l.angle)
                    {
                        lights.Add(l);
                    }
                }
                else
                {
                    lights.Add(l);
                }
            }
        }
        if (lights.Count == 0) { return null; }

        return lights;
    }

    public static bool IsLitByEffector(Vector3 position)
    {
        // Easy binary check for 'Is in light?'
        var effectors = GetEffectorsOfPosition(position);
        // Relies on GetEffectorsOfPosition returning null when no effector reaches the position.
        if (effectors != null) { return true; }
        return false;
    }
    /// <summary>
    /// Each effector reaching the position gets the ratio of its distance to its range. The ratio
    /// is scaled by angleStrength for cone lamps and by intensity when fearUsesIntensity is set.
    /// When the ratio exceeds the running value, the running value becomes that lamp's
    /// fearMultiplier, and the final running value is returned. Lamps with fearMultiplier zero or
    /// below the running value are skipped; no effectors gives 0.
    /// </summary>
    public static float GetHighestEffectorFearRating(Vector3 position)
    {
        var effectors = GetEffectorsOfPosition(position);

        if (effectors == null) { return 0; } // Return error / safe state

        float currentHighest = 0;

        foreach (CL_Lamp l in effectors)
        {
            if (l.fearMultiplier == 0 || l.fearMultiplier < currentHighest) { continue; }

            float distanceFromLight = Vector3.Distance(l.transform.position, position) / l.range;

            if (l.angle > 0)
            {
                // Adjust based on angle
                float angleStrength = 1 - (Vector3.Angle(l.transform.forward, position - l.transform.position) * 2) / l.angle;
                distanceFromLight *= angleStrength;

                // --- Draw a cone to parametrically represent fear in a specific area --- \\
                float angleCos = Mathf.Cos(l.angle * 0.5f * Mathf.Deg2Rad);
                float angleSin = Mathf.Sin(l.angle * 0.5f * Mathf.Deg2Rad);

                // Directional, so draw cone shape
                Draw.Line(l.transform.position, l.transform.position + l.transform.forward * l.range, Color.red * l.fearMultiplier);

                // Draw some surrounding sphere
                Draw.SphereOutline((float3)l.transform.position, 5, Color.red * l.fearMultiplier);

                Draw.Label2D((float3)l.transform.position, "Fear: " + (distanceFromLight * l.fearMultiplier) + " A: " + angleStrength, 14);

                float dash = 0.25f;

                Draw.DashedLine((float3)l.transform.position, (float3)l.transform.position + ((l.transform.forward * angleCos + l.transform.up * angleSin).normalized * l.range), dash, dash, Color.red * l.fearMultiplier);
                Draw.DashedLine((float3)l.transform.position, (float3)l.transform.position + ((l.transform.forward * angleCos + -l.transform.up * angleSin).normalized * l.range), dash, dash, Color.red * l.fearMultiplier);
                Draw.DashedLine((float3)l.transform.position, (float3)l.transform.position + ((l.transform.forward * angleCos + -l.transform.right * angleSin).normalized * l.range), dash, dash, Color.red * l.fearMultiplier);
                Draw.DashedLine((float3)l.transform.position, (float3)l.transform.position + ((l.transform.forward * angleCos + l.transform.right * angleSin).normalized * l.range), dash, dash, Color.red * l.fearMultiplier);

            }

            if (l.fearUsesIntensity)
            {
                distanceFromLight *= l.intensity;
            }


            if (distanceFromLight > currentHighest)
            {
                currentHighest = l.fearMultiplier;
            }
        }

        return currentHighest; // Returns the numerical "Fear Rating" of the most fearfully effective light affecting position
    }

    public float GetCurrentIntensity()
    {
        // With intensity 2 and a Lightning multiplier decayed to 0.5, this gives 1.
        return this.intensity * this.intensityMultiplier;
    }

    internal void SetIntensityMultiplier(float v)
    {
        this.intensityMultiplier = v;
    }

    public void MoveToFrontOfQueue()
    {
        FXManager.fxMan.MoveLampToFrontOfQueue(this);
    }
}
