/*
 * Drives a creature that only exists in the "Ladder" game mode and hovers above the player. Each
 * frame it may play a breathing sound, works out a height offset from a hide-and-peek cycle, and
 * eases toward that point above the player, pulled partway back toward its spawn x/z. Once attacks
 * are enabled and the player falls more than 25 units, it switches for good into a dive that kills
 * the player on contact. Static setters let other code change the behaviour of the most recently
 * started instance.
 */
using UnityEngine;

public class DEN_LadderNightmare : MonoBehaviour
{
    /// <summary>
    /// Height above the player the creature aims for; multiplied by 1.25 while hiding and set to 0
    /// once an attack begins.
    /// </summary>
    public float playerOffset = 15;
    public float spinSpeed = 1;
    /// <summary>
    /// Captured after unparenting, so it is a world-space spawn point; the hover target's x and z
    /// are pulled 20% toward it.
    /// </summary>
    private Vector3 startPos;
    public bool canAttack;
    private bool attacking;
    public bool canPeek;
    private bool peeking;
    private float peekTime;
    private float hideTime;
    public bool breathing;
    /// <summary>
    /// Upper bound for the random breath gap: Random.Range(0, breathTimer) * 2 + 5, so with 10 the
    /// next breath comes 5 to 25 seconds later.
    /// </summary>
    public float breathTimer = 10;
    private float breathTime = 10;

    /// <summary>
    /// Holds the last instance whose Start ran; the static setters do nothing until one has
    /// started.
    /// </summary>
    static DEN_LadderNightmare instance;
    UT_AudioClipHandler clipHandler;

    void Start()
    {
        transform.parent = null;
        startPos = transform.position;
        clipHandler = GetComponent<UT_AudioClipHandler>();
        instance = this;
    }

    void Update()
    {
        // Destroy only takes effect at the end of the frame, so the rest of this Update still runs
        // once.
        if (CL_GameManager.GetGamemodeName() != "Ladder")
        {
            Destroy(gameObject);
        }

        Breathing();

        float target = Peek(playerOffset);

        // Example: player at (10, 50, 0), start at (0, 0, 0), offset 15 gives a target of (8, 65,
        // 0) after the 0.2 lerp on x.
        Vector3 p = ENT_Player.playerObject.transform.position + (Vector3.up * target);
        p.x = Mathf.Lerp(p.x, startPos.x, 0.2f);
        p.z = Mathf.Lerp(p.z, startPos.z, 0.2f);

        // While attacking, Attack moves the creature itself and this frame's drift, spin and fall
        // check are skipped.
        if (Attack()) { return; }

        // Covers 2 * deltaTime of the remaining gap each frame, so it slows as it nears the
        // target.
        transform.position = Vector3.Lerp(transform.position, p, Time.deltaTime * 2);
        transform.rotation *= Quaternion.Euler(0, Time.deltaTime * spinSpeed, 0);

        if (canAttack && ENT_Player.playerObject.GetCurrentFallDistance() > 25)
        {
            attacking = true;
            clipHandler.PlaySound("nightmare:attack");
        }
    }

    bool Attack()
    {
        if (!attacking)
        {
            return false;
        }

        playerOffset = 0;

        // Flies straight at the player at 20 units per second and spins three times as fast as
        // normal.
        transform.position += (ENT_Player.playerObject.transform.position - transform.position).normalized * 20f * Time.deltaTime;
        transform.rotation *= Quaternion.Euler(0, Time.deltaTime * spinSpeed * 3, 0);

        // Kill is called on every frame the player stays within 3 units.
        if (Vector3.Distance(transform.position, ENT_Player.playerObject.transform.position) < 3)
        {
            ENT_Player.playerObject.Kill("laddernightmare");
        }

        CL_CameraControl.Shake.Invoke(0.3f * Time.deltaTime);

        return true;
    }

    /// <summary>
    /// Alternates between hiding (hideTime counting down, offset 15 becomes 18.75) and peeking at
    /// the plain offset. The integer Random.Range gives peeks of 2 to 5 seconds and hides of 5 to
    /// 19 seconds. hideTime starts at 0, so the first frame begins a peek.
    /// </summary>
    float Peek(float curOffset)
    {
        if (!peeking)
        {
            if (hideTime > 0)
            {
                hideTime -= Time.deltaTime;

                curOffset *= 1.25f;
            }
            else
            {
                peeking = true;
                peekTime = Random.Range(2, 6);
            }
        }
        else
        {
            if (peekTime > 0)
            {
                peekTime -= Time.deltaTime;
            }
            else
            {
                peeking = false;
                hideTime = Random.Range(5, 20);

                // The hide sound only plays if the player's camera root reports it can see the
                // creature as it withdraws.
                if (ENT_Player.playerObject.camRoot.CanSeeTarget(transform, 90))
                {
                    clipHandler.PlaySound("nightmare:hide");
                }
            }
        }

        return curOffset;
    }

    void Breathing()
    {
        if (!breathing)
        {
            return;
        }

        breathTime -= Time.deltaTime;

        if (breathTime <= 0)
        {
            breathTime = Random.Range(0, breathTimer) * 2 + 5;

            clipHandler.PlaySound("nightmare:breath", ENT_Player.playerObject.transform.position + (Random.onUnitSphere * 6));
        }
    }

    public static void SetPlayerOffset(float f)
    {
        // Each static setter writes to the tracked instance and ignores the call when there is
        // none.
        if (instance == null) { return; }

        instance.playerOffset = f;
    }

    public static void SetCanPeek(bool b)
    {
        if (instance == null) { return; }

        instance.canPeek = b;
    }

    public static void SetBreathing(bool b)
    {
        if (instance == null) { return; }

        instance.breathing = b;
    }

    public static void SetCanAttack(bool b)
    {
        if (instance == null) { return; }

        instance.canAttack = b;
    }
}
