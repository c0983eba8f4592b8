/*
 * Fades the attached lamp from its starting intensity along intensityDropoff over lifeTime
 * seconds, then destroys the object.
 */
using UnityEngine;

public class FX_FadeFlareHit : MonoBehaviour
{
    private CL_Lamp lamp;
    private float startIntensity = 1;
    private float curLifeTime;
    public float lifeTime = 15;

    public AnimationCurve intensityDropoff;

    private void Start()
    {
        lamp = GetComponent<CL_Lamp>();

        startIntensity = lamp.intensity;
    }

    private void Update()
    {
        //decrease intensity of lamp over the lifetime
        curLifeTime += Time.deltaTime;

        // The curve is read at the remaining fraction: with lifeTime 15, at 5 seconds it is read
        // at 0.667, and it reaches 0 at the end.
        lamp.intensity = startIntensity * intensityDropoff.Evaluate(Mathf.Lerp(1, 0, curLifeTime / lifeTime));

        if(curLifeTime >= lifeTime)
        {
            Destroy(this.gameObject);
        }
    }
}
