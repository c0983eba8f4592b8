/*
 * Plays named intensity curves over every CL_Lamp under this object. Start gathers the lamps once,
 * and each PlayAnimation call runs a coroutine that turns them on, scales their intensity along a
 * curve and can switch them off at the end.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UT_LightGroupController : MonoBehaviour
{
    public List<LightGroupAnimation> lightGroupAnimations;
    CL_Lamp[] lamps;

    public bool setOffAtStart = false;
    // Start is called before the first frame update
    void Start()
    {
        // Collected once at Start, so lamps added later are not animated.
        lamps = gameObject.GetComponentsInChildren<CL_Lamp>();

        if (setOffAtStart)
        {
            foreach (CL_Lamp lamp in lamps)
            {
                lamp.lampActive = false;
            }
        }
    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// Plays the first animation whose name matches. If none match, nothing happens. Earlier runs
    /// are not stopped, so overlapping plays write intensities in turn.
    /// </summary>
    public void PlayAnimation(string anim)
    {
        foreach (LightGroupAnimation animation in lightGroupAnimations)
        {

            if (animation.name == anim)
            {
                StartCoroutine(AnimationPlayer(animation));
                return;
            }
        }

    }


    IEnumerator AnimationPlayer(LightGroupAnimation animation)
    {
        float playbackTime = 0;

        foreach (CL_Lamp lamp in lamps)
        {
            lamp.lampActive = true;
        }


        while (playbackTime < 1)
        {
            // Normalized time. With animationTime 2, each second adds 0.5, so the curve is run
            // from 0 to 1 over two seconds.
            playbackTime += Time.deltaTime / animation.animationTime;

            foreach (CL_Lamp lamp in lamps)
            {
                float animationIntensity = animation.animation.Evaluate(playbackTime);

                lamp.SetIntensityMultiplier(animationIntensity);
            }


            yield return null;
        }


        // Only the deactivate end event turns the lamps off. With none, they stay on at the
        // curve's last value.
        if (animation.endEvent == LightGroupAnimation.EndEvent.deactivate)
        {
            foreach (CL_Lamp lamp in lamps)
            {
                lamp.lampActive = false;

            }
        }


    }

    /// <summary>
    /// Serializable so that lightGroupAnimations can be edited in the inspector.
    /// </summary>
    [System.Serializable]
    public class LightGroupAnimation
    {
        public string name;
        public AnimationCurve animation;
        public float animationTime = 1;

        public enum EndEvent { none, deactivate}
        public EndEvent endEvent = EndEvent.none;
    }
}
