/*
 * Contributes fxData to FXManager for each camera rendered near it, weighted by distance and
 * blend. FXManager calls RenderFX before rendering a camera; the zone measures that camera's
 * distance and, when within maxRange, enqueues an FXZoneStore into FXManager.fxZones at its
 * priority. The inRange dictionary remembers per camera whether it was inside, so a camera that
 * leaves gets one more entry, with weight zero, and then none.
 */
using System.Collections.Generic;
using System.Collections;
using System;
using System.Linq;
using UnityEngine;
using Drawing;

/*
    A FX zone that affects the camera fx dependant on the distance from the zone.
*/

[ExecuteInEditMode]
public class FX_Zone : MonoBehaviourGizmos
{
    #region Declarations 
    [Range(0, 1)]
    public float blend = 1f;
    public byte priority = 1;

    public float resetBlend = 1f;
    public float maxRange, minRange;
    public bool resetBlendOnStart;

    private float tickRate = 0.1f, tickTime;
    private float lerpAmount;
    private bool tick;

    public FXManager.FXData fxData = new FXManager.FXData();
    private FXManager.FXData lerpData = new FXManager.FXData();
    private Dictionary<Camera, bool> inRange = new Dictionary<Camera, bool>();
    #endregion

    #region Main
    void Start()
    {
        tickTime = UnityEngine.Random.value;

        lerpData = new FXManager.FXData();

        // resetBlendOnStart restores blend to resetBlend only in play mode, leaving the edit-mode
        // value untouched.
        if (resetBlendOnStart && Application.isPlaying)
            blend = resetBlend;
    }

    private void OnEnable()
    {
        FXManager.OnPreRenderFX += RenderFX;
    }

    private void OnDisable()
    {
        FXManager.OnPreRenderFX -= RenderFX;
    }

    [ExecuteAlways]
    void LateUpdate()
    {
        if(tickTime <= 0)
        {
            tickTime = tickRate;
            tick = true;
        }
        else
            tick = false;
    }

    void RenderFX(Camera camera)
    {
        float dist = Mathf.Infinity;

        //Add camera if not in list
        if (!inRange.ContainsKey(camera))
            inRange.Add(camera, false);

        dist = Vector3.Distance(camera.transform.position, transform.position);

        if (dist < maxRange)
        {
            inRange[camera] = true;
            
            DataLerp(dist);
        }

        else
        {
            if(inRange[camera])
            {
                inRange[camera] = false;

                DataLerp(dist);
            }
        }

    }

    void DataLerp(float distance)
    {
        // Weight falls linearly from blend at minRange to 0 at maxRange: minRange 5, maxRange 15,
        // distance 10 and blend 1 give 1 - 0.5 = 0.5. It is stored before the enabled check so the
        // gizmo label still updates.
        lerpAmount = (1f - Mathf.Clamp((distance - minRange) / (maxRange - minRange), 0f, 1f)) * blend;


        if (!enabled) return;

        FXManager.FXZoneStore storeData = new FXManager.FXZoneStore();
        storeData.blend = lerpAmount;
        storeData.priority = priority;
        storeData.data = fxData;

        FXManager.fxZones.Enqueue(storeData, priority);
    }

    public override void DrawGizmos()
    {
        if (GizmoContext.InSelection(this))
        {
            Draw.SphereOutline(transform.position, maxRange, fxData.fog * new Color(1, 1, 1, 0.5f));
            Draw.SphereOutline(transform.position, maxRange + 0.5f, new Color(1, 1, 1, 0.02f));
            Draw.SphereOutline(transform.position, minRange, fxData.fog * 2f * new Color(1, 1, 1, 1f));
        }
        else
        {
            Draw.SphereOutline(transform.position, maxRange, fxData.fog * new Color(1, 1, 1, 0.005f));
            Draw.SphereOutline(transform.position, minRange, fxData.fog * new Color(1, 1, 1, 0.01f));
        }

        Draw.Label2D(transform.position, "Lerp: " + lerpAmount, 14);
    }

    public void FadeTo(float fadeTarget)
    {
        StartCoroutine(FadeOverTime(fadeTarget));
    }

    /// <summary>
    /// fade grows by half the frame time, so blend reaches fadeTarget after about two seconds; Lerp
    /// clamps fade, so the last step lands exactly on the target. Each FadeTo starts its own
    /// coroutine.
    /// </summary>
    IEnumerator FadeOverTime(float fadeTarget)
    {
        float fade = 0;
        float startBlend = blend;
        float endBlend = fadeTarget;

        while(fade < 1)
        {
            fade += Time.deltaTime * 0.5f;

            blend = Mathf.Lerp(startBlend, endBlend, fade);
            yield return null;
        }
    }
    #endregion
}
