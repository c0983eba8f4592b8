/*
 * Moves a small crawler that stays on walls and floors using short raycasts, wanders with a random
 * velocity nudged toward nearby flock-tagged colliders, runs from fear-tagged ones and dies when
 * one touches it. Nearby colliders and the distance to the main camera are only sampled on tick
 * frames, and AI reads those cached results every frame. If it loses its surface it turns back,
 * then falls, and it deactivates itself once it drifts more than 10 units from where it was
 * enabled. Kill records a statistic, spawns the death effect and destroys the object; any damage
 * calls it.
 */
using System.Collections.Generic;
using UnityEngine;

public class DEN_Roach : Denizen
{
    public bool active = true;
    /// <summary>
    /// Gap kept between the body and the surface along the hit normal; it also offsets the raycast
    /// origins.
    /// </summary>
    public float floorOffset = 0.01f;
    public float speed = 0.5f;

    public LayerMask worldMask;
    private float hissTimer = 1;
    RaycastHit hit;

    public string[] flockTags;
    public bool flock = true;
    public string[] fearTags;
    public bool fearPlayer = true;
    public float runSpeed = 2;
    /// <summary>
    /// Grace period after each enable during which a fear contact cannot kill; OnEnable resets it
    /// to 2 seconds.
    /// </summary>
    private float dropTime = 2;

    Vector3 velocity;
    Vector3 targetVelocity;
    float wanderTime;

    /// <summary>
    /// Set when a surface ray hits, so losing the surface reverses direction only on the first
    /// frame without one.
    /// </summary>
    bool onFloor;

    public GameObject deathEffect;

    bool sightedFear;

    public RoachState state;

    /// <summary>
    /// Anchor for the 10-unit leash in AI; reset on every enable.
    /// </summary>
    Vector3 startPos;

    /// <summary>
    /// Positions of flock-tagged colliders, rebuilt on each AI pass that has sighted colliders and
    /// read by GetFlockVector.
    /// </summary>
    List<Vector3> flockPositions = new List<Vector3>();

    public enum RoachState
    {
        idle,
        hungry,
        wandering
    }

    bool tooFarFromPlayer;
    /// <summary>
    /// Refreshed only on tick frames, so AI can reuse the same array across several frames.
    /// </summary>
    Collider[] sighted;

    public override void Start()
    {
        startPos = transform.position;
        velocity = Vector3.zero;
        targetVelocity = Vector3.zero;

        clipHandler = GetComponent<UT_AudioClipHandler>();

        GetComponent<AudioSource>().Play();
        // Starts playback at a random point in the clip so that several roaches are out of phase.
        GetComponent<AudioSource>().time = Random.value * GetComponent<AudioSource>().clip.length;

        // Spreads the first hiss over 0 to 5 seconds.
        hissTimer = Random.value * 5;
    }

    void Update()
    {
        if (IsTickFrame())
        {
            if (Vector3.Distance(Camera.main.transform.position, transform.position) > 30)
            {
                tooFarFromPlayer = true;
            }
            else
            {
                tooFarFromPlayer = false;
            }

            sighted = Physics.OverlapSphere(transform.position, 1.5f, sight.sightMask);
        }

        // When paused, inactive or more than 30 units from the camera, both AI and the dropTime
        // countdown stop. The tick-frame sampling above still runs.
        if (CL_GameManager.gMan.isPaused || !active || tooFarFromPlayer) { return; }

        AI();

        if (dropTime >= 0)
        {
            dropTime -= Time.deltaTime;
        }
    }

    void OnEnable()
    {
        dropTime = 2;

        startPos = transform.position;
    }
    void OnDisable()
    {

    }

    void OnDestroy()
    {
    }

    void AI()
    {
        // LookRotation(hit.normal, ...) points forward out of the surface, so -forward probes into
        // the surface and up is the crawl direction. This first ray checks for a wall straight
        // ahead and turns onto it. The second keeps it on the current surface, and the third
        // reaches diagonally back-and-down to wrap round an outside edge.
        if (Physics.Raycast(transform.position + transform.forward * floorOffset, transform.up, out hit, 0.03f, worldMask))
        {
            transform.position = hit.point + hit.normal * floorOffset;
            transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.LookRotation(hit.normal, transform.up), Time.deltaTime * 40);
            velocity = transform.up;

            onFloor = true;
        }
        else if (Physics.Raycast(transform.position + transform.forward * floorOffset, -transform.forward, out hit, 0.15f, worldMask))
        {
            transform.position = hit.point + hit.normal * floorOffset;
            transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.LookRotation(hit.normal, transform.up + velocity.normalized), Time.deltaTime * 40);
            onFloor = true;
        }
        else if (Physics.Raycast(transform.position + transform.up * floorOffset, -transform.forward + -transform.up, out hit, 0.02f, worldMask))
        {
            transform.position = hit.point + hit.normal * floorOffset;
            transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.LookRotation(hit.normal, transform.up), Time.deltaTime * 40);
            velocity = transform.up;

            onFloor = true;
        }
        else if (onFloor)
        {
            // Reversing both velocities sends it back the way it came. The 0.5 second wanderTime
            // holds off a new random heading meanwhile.
            targetVelocity = -targetVelocity;
            velocity = -velocity;
            onFloor = false;

            wanderTime = 0.5f;
        }
        else if (Vector3.Distance(startPos, transform.position) > 10)
        {
            gameObject.SetActive(false);
        }
        else if (Physics.Raycast(transform.position, Vector3.down, out hit, Time.deltaTime * 8, worldMask))
        {
            transform.position = hit.point + hit.normal * floorOffset;
            transform.rotation = Quaternion.LookRotation(hit.normal, transform.up);
        }
        else
        {
            transform.position += Vector3.down * Time.deltaTime * 8;
        }

        // Velocity is still applied after the surface handling, including while falling.
        transform.position += velocity * Time.deltaTime;

        // Eases the velocity toward the target at a rate of 5 per second.
        velocity = Vector3.Lerp(velocity, targetVelocity, Time.deltaTime * 5f);

        bool debug = CL_UIManager.debug;

        if (wanderTime <= 0)
        {
            Wander();
            wanderTime = Random.Range(0, 3f);
        }
        else
        {
            wanderTime -= Time.deltaTime;
        }

        hissTimer -= Time.deltaTime;
        if (hissTimer <= 0)
        {
            hissTimer = Random.value * 20;
            clipHandler.PlaySound("roach:hiss");
        }

        // With nothing nearby, fear is cleared and the flee and flock checks are skipped.
        if (sighted == null || sighted.Length <= 0)
        {
            sightedFear = false;
            return;
        }

        flockPositions.Clear();

        for (int i = 0; i < sighted.Length; i++)
        {
            if (sighted == null || sighted[i] == null)
            { continue; }

            ObjectTagger target = sighted[i].GetComponent<ObjectTagger>();
            if (target == null)
            {
                continue;
            }

            if (target.HasTagInList(fearTags))
            {
                if (debug) { CL_DebugView.draw.SphereOutline(transform.position, 0.45f, Color.yellow); }

                // With this perk the roach ignores fear-tagged colliders, though the yellow debug
                // sphere is still drawn.
                if (ENT_Player.playerObject.HasPerk("Perk_PheromoneGlands"))
                {
                    continue;
                }

                // Runs straight away at runSpeed; a later fear collider in the loop overwrites an
                // earlier one's heading.
                targetVelocity = (transform.position - sighted[i].transform.position).normalized * runSpeed;
                // Using the closest point on the collider lets a large collider trigger a kill
                // from its surface, not its centre.
                if (Vector3.Distance(sighted[i].ClosestPoint(transform.position), transform.position) < 0.45f && dropTime <= 0)
                {
                    if (debug) { CL_DebugView.draw.SphereOutline(transform.position, 0.45f, Color.red); }

                    Kill();
                    return;
                }
            }
            else if (target.HasTagInList(flockTags))
            {
                flockPositions.Add(sighted[i].transform.position);
            }
        }
    }

    void Wander()
    {
        // 30% of the time it idles with a zero target velocity.
        if (Random.value > 0.7f)
        {
            state = RoachState.idle;
            targetVelocity = Vector3.zero;
            return;
        }

        state = RoachState.wandering;

        Vector2 tar = Random.insideUnitCircle;

        // Picks a random direction in the surface plane plus the flock pull, times speed. Example:
        // tar (0.5, 0), no flock and speed 0.5 gives 0.25 along up.
        targetVelocity = (transform.up * tar.x + transform.right * tar.y + GetFlockVector()) * speed;
    }

    Vector3 GetFlockVector()
    {
        if (!flock)
        {
            return Vector3.zero;
        }

        Vector3 target = Vector3.zero;
        foreach (Vector3 v in flockPositions)
        {
            // Each neighbour adds 15% of its offset. Two neighbours 2 units away in the same
            // direction give 0.6, which stays under the clamp of 1.
            target += (v - transform.position) * 0.15f;
        }

        return Vector3.ClampMagnitude(target, 1);
    }

    public override void Kill(string type = "")
    {
        StatManager.sessionStats.UpdateStatistic("roach-killed", 1, StatManager.Statistic.DataType.Int, StatManager.Statistic.ModType.Add, StatManager.Statistic.DisplayType.Default);

        Instantiate(deathEffect, transform.position, Quaternion.identity);

        Destroy(gameObject);
    }

    /// <summary>
    /// The amount and type are ignored; any damage kills and reports success.
    /// </summary>
    public override bool Damage(float amount, string type)
    {
        Kill();
        return true;
    }
}
