/*
 * Drives a single particle system through static calls, with the emission rate scaled by the
 * effect quality setting.
 */
using UnityEngine;

public class FX_PlayerDust : MonoBehaviour
{
    static FX_PlayerDust instance;

    ParticleSystem particles;

    private void OnEnable()
    {
        // The first enabled instance wins; others stay idle until it is disabled and they are
        // enabled again.
        if (instance == null)
        {
            instance = this;
            particles = GetComponent<ParticleSystem>();
        }
    }

    private void OnDisable()
    {
        if (instance == this)
            instance = null;
    }

    public static void SetDustAmount(float rate = 1)
    {
        if (instance != null)
        {
            var emission = instance.particles.emission;

            // A rate of 1 becomes 100 particles per second and 10 per unit of distance. At quality
            // 1 that halves to 50 and is clamped to 0–100, at quality 0 it is zero, and above that
            // no clamp applies.
            rate *= 100;

            if (SettingsManager.settings.effectQuality == 1)
            {
                rate *= 0.5f;
                rate = Mathf.Clamp(rate, 0, 100);
            }
            else if (SettingsManager.settings.effectQuality == 0)
            {
                rate = 0;
            }

            emission.rateOverTime = rate;
            emission.rateOverDistance = rate * 0.1f;
        }
    }

    public static void SetDustColor(Color c)
    {
        if (instance != null)
        {
            var main = instance.particles.main;

            main.startColor = c;
        }
    }

    public static void SetDustWind(Vector3 w, float n)
    {
        if (instance != null)
        {
            var velo = instance.particles.velocityOverLifetime;
            velo.x = w.x;
            velo.y = w.y;
            velo.z = w.z;
            var noise = instance.particles.noise;
            noise.strengthMultiplier = n * 0.1f;
        }
    }
}
