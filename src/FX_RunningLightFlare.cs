/*
 * Blinks a sprite by flipping between on and off states on timers and easing its colour toward the
 * stored colour or toward transparent, and optionally turns it to face each camera just before
 * that camera renders.
 */
using UnityEngine;

public class FX_RunningLightFlare : MonoBehaviour
{
    #region Declarations
    public float onTime = 1f,offTime = 1f; // determines how long until the FX_RunningLightFlare switches state in seconds
    public float blinkOffset;
    private float blinkTime;
    private bool blinkState;

    public float changeRate = 3f; 

    public bool faceCamera = true;

    private SpriteRenderer sprite;
    private Color color;
    #endregion

    #region Main
    private void Start()
    {
        sprite = GetComponent<SpriteRenderer>();
        color = sprite.color;
    }

    private void OnEnable()
    {
        Camera.onPreRender += OnPreRenderCallback;
        // Starting the timer at blinkOffset staggers flares that share the same on and off times.
        blinkTime = blinkOffset;
    }

    private void OnPreRenderCallback(Camera cam)
    {
        if(faceCamera)
        {
            transform.rotation = Quaternion.LookRotation(cam.transform.position - transform.position);
        }
    }

    private void OnDisable()
    {
        Camera.onPreRender -= OnPreRenderCallback;
    }


    private void Update()
    {
        blinkTime -= Time.deltaTime;

        //Flip the blink state and reset blink timer
        if(blinkTime <= 0f)
        {
            blinkState = !blinkState;

            if (blinkState)
            {
                blinkTime = onTime;
            }
            else blinkTime = offTime;
        }

        // Exponential easing: with changeRate 3 at 60 frames per second, each frame covers 5% of
        // the remaining gap, so state and colour changes blend in rather than snap.
        sprite.color = Color.Lerp(sprite.color, blinkState ? color : Color.clear, Time.deltaTime * changeRate );
    }

    public void SetColor(Color c)
    {
        color = c;
    }
    #endregion
}
