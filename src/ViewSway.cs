/*
 * Moves a held view object with walking bob, decaying shake and a slight roll. Each unpaused
 * frame, unless its hand is locked, the local position eases toward the start position plus bob,
 * targetOffset and offset, with random jitter sized by the shake added on top. Shake and Rock add
 * impulses that decay over time.
 */
using UnityEngine;

public class ViewSway : MonoBehaviour
{
    public float bobFrequency = 2.0f;
    public float bobHorizontalAmplitude = 0.005f;
    public float bobVerticalAmplitude = 0.01f;
    public float bobSmoothing = 5.0f;
    public float bobOffset;
    private float shakeAmount;
    private float rockAmount;
    [HideInInspector] public Vector3 targetOffset = Vector3.down * 0.4f;
    private Vector3 initialPosition;

    public Vector3 offset;

    private float bobTimer;
    private ENT_Player.Hand hand;

    void Start()
    {
        initialPosition = transform.localPosition;
    }

    public void Initialize(ENT_Player.Hand h)
    {
        hand = h;
    }

    void Update()
    {
        if (CL_GameManager.gMan.isPaused)
        {
            return;
        }

        if(hand != null)
        {
            if(hand.IsLocked())
            {
                return;
            }
        }

        // Shake decays at twice the rate of rock.
        shakeAmount = Mathf.Lerp(shakeAmount, 0, Time.deltaTime * 8f);
        rockAmount = Mathf.Lerp(rockAmount, 0, Time.deltaTime * 4f);
        float speed = ENT_Player.playerObject.cCon.velocity.magnitude;

        if (speed > 0.1f)
        {
            // The horizontal sway is a sine at bobFrequency, and the vertical bob is an absolute
            // sine at double frequency, giving two dips per sway. Both scale with speed, so speed
            // 4 gives a horizontal swing of ±0.02.
            float horizontalBobAmount = Mathf.Sin(bobTimer * bobFrequency) * bobHorizontalAmplitude * speed;
            float verticalBobAmount = Mathf.Abs(Mathf.Sin(bobTimer * bobFrequency * 2 + bobOffset)) * bobVerticalAmplitude * speed;

            Vector3 targetPosition = new Vector3(initialPosition.x + horizontalBobAmount, initialPosition.y + verticalBobAmount, initialPosition.z);



            // Jitter is added after the lerp and clamped to a radius of 0.5.
            transform.localPosition = Vector3.Lerp(transform.localPosition, targetPosition + targetOffset + offset, Time.deltaTime * bobSmoothing) + Vector3.ClampMagnitude(UnityEngine.Random.insideUnitSphere * shakeAmount, 0.5f);

            bobTimer += Time.deltaTime;
        }
        else
        {
            // Tying the timer to the clock while standing still sets where the bob phase resumes
            // once the player moves.
            bobTimer = Time.time;

            transform.localPosition = Vector3.Lerp(transform.localPosition, initialPosition + targetOffset + offset, Time.deltaTime * bobSmoothing) + Vector3.ClampMagnitude(UnityEngine.Random.insideUnitSphere * shakeAmount, 0.5f);
        }

        // The rotation is rebuilt every frame from shake jitter (30 times the shake, clamped to
        // 20.5 degrees) and a roll of sin(rockAmount + Time.time) degrees, which never exceeds one
        // degree.
        transform.localRotation = Quaternion.Euler(Vector3.ClampMagnitude(UnityEngine.Random.insideUnitSphere * shakeAmount * 30f, 20.5f)) * Quaternion.Euler(0, 0, Mathf.Sin(rockAmount + Time.time));
    }

    public void Shake(float amount)
    {
        shakeAmount += amount;
    }

    public void Rock(float amount)
    {
        rockAmount += amount;
    }

    public float GetShake()
    {
        return shakeAmount;
    }

    public void OffsetInitialPosition(Vector3 offset)
    {
        initialPosition += offset;
    }
}
