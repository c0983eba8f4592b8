/*
 * Moves a small surface-crawling creature by setting its transform directly each physics step. AI
 * probes with short raycasts to stick to, climb or bounce off surfaces, eases velocity toward
 * targetVelocity, and flees from colliders on playerMask within fearDistance. Wander picks a new
 * targetVelocity every 0 to 3 seconds unless the player has been sighted. Coming within 0.45 units
 * of the feared collider spawns deathEffect and destroys the creature.
 */
using UnityEngine;

public class DEN_Critter : Denizen
{
    public float floorOffset = 0.01f;
    public float speed = 0.5f;
    float hissTimer = 1;
    public bool canClimb = true;
    
    public LayerMask worldMask;
    public LayerMask playerMask;
    RaycastHit hit;
    
    Vector3 velocity;
    Vector3 targetVelocity;
    float wanderTime;
    bool onFloor;

    public bool flock = true;

    public bool fearPlayer = true;
    public float fearDistance = 4f;

    public float runSpeed = 2f;
    
    public GameObject deathEffect;

    bool sightedPlayer;

    public enum CritterState
    {
        idle,
        hungry,
        wandering
    }

    public CritterState state;
    
    /// <summary>
    /// Starts any audio at a random point in its clip and staggers the first hiss by up to 5
    /// seconds, so a group does not sound in unison.
    /// </summary>
    public override void Start()
    {
        velocity = Vector3.zero;
        targetVelocity = Vector3.zero;
        clipHandler = GetComponent<UT_AudioClipHandler>();
        if (GetComponent<AudioSource>() != null)
        {
            GetComponent<AudioSource>().Play();
            GetComponent<AudioSource>().time = UnityEngine.Random.value * GetComponent<AudioSource>().clip.length;
        }

        hissTimer = UnityEngine.Random.value * 5;
        base.Start();
    }


    public override void FixedUpdate()
    {
        base.FixedUpdate();
        // A paused game freezes the critter, though the base step still runs.
        if (CL_GameManager.gMan.isPaused)
            return;

        AI();
    }

    private void AI()
    {
        // The body's forward axis points away from the surface and up is its travel direction, so
        // this ray looks ahead for a wall within this step's travel. Climbers step onto the wall
        // and turn to it; the others reflect both velocities off it.
        if (Physics.Raycast(transform.position + transform.forward * floorOffset, transform.up, out hit,
                velocity.magnitude * Time.fixedDeltaTime, worldMask))
        {
            if (!canClimb)
            {
                velocity = Vector3.Reflect(velocity, hit.normal);
                targetVelocity = Vector3.Reflect(targetVelocity, hit.normal);
                Debug.Log("reflecting");
            }
            else
            {
                transform.position = hit.point + hit.normal * floorOffset;
                transform.rotation = Quaternion.Lerp(transform.rotation,
                    Quaternion.LookRotation(hit.normal, transform.up), Time.deltaTime * 40);

                // Update velocity to match the surface normal for smooth transition along the surface
                velocity = transform.up;
            }

            onFloor = true;
        }
        else if (Physics.Raycast(transform.position + transform.forward * floorOffset, -transform.forward, out hit,
                     0.15f, worldMask))
        {
            transform.position = hit.point + hit.normal * floorOffset;
            transform.rotation = Quaternion.Lerp(transform.rotation,
                Quaternion.LookRotation(hit.normal, transform.up + velocity.normalized), Time.deltaTime * 40);
            onFloor = true;
        }
        else if (Physics.Raycast(transform.position + transform.up * floorOffset, -transform.forward-transform.up, out hit, .02f,
                     worldMask))
        {
            if (canClimb)
            {
                transform.position = hit.point + hit.normal * floorOffset;
                transform.rotation = Quaternion.Lerp(transform.rotation,
                    Quaternion.LookRotation(hit.normal, transform.up), Time.deltaTime * 40);

                // Update velocity to match the surface normal for smooth transition along the surface
                velocity = transform.up;

                onFloor = true;
            }
            else
            {
                velocity = -velocity;
                targetVelocity = velocity;
            }
        }
        else if (onFloor)
        {
            targetVelocity = -targetVelocity;
            velocity = -velocity;
            onFloor = false;
            wanderTime = .5f;
        }
        else
        {
            // Airborne, it falls at 2 units per second.
            transform.position += Vector3.down * Time.deltaTime * 2;
        }


        transform.position += velocity * Time.deltaTime;
        velocity = Vector3.Lerp(velocity, targetVelocity, Time.deltaTime * 5);

        if (wanderTime <= 0 && !sightedPlayer)
        {
            Wander();
            wanderTime = UnityEngine.Random.Range(0f, 3f);
        }
        else
        {
            wanderTime -= Time.deltaTime;
        }

        hissTimer -= Time.deltaTime;
        if (hissTimer <= 0)
        {
            hissTimer = UnityEngine.Random.value * 20;
            clipHandler.PlaySound("critter:hiss");
        }

        var player = Physics.OverlapSphere(transform.position, fearDistance, playerMask); 
        if (player.Length != 0 && fearPlayer) //WHAT TO DO IN FEAR
        {
            if (!sightedPlayer)
            {
                clipHandler.PlaySound("critter:fear"); //First sighted
                sightedPlayer = true;
            }
            
            if (CL_UIManager.debug)
                CL_DebugView.draw.SphereOutline(transform.position, .45f,Color.yellow);
            // Flee velocity is the current heading at runSpeed plus a small push away from the
            // first collider found.
            targetVelocity = targetVelocity.normalized * runSpeed + (transform.position - player[0].transform.position).normalized * Time.fixedDeltaTime;
            // Closer than 0.45 units to that collider's surface, the critter dies in place.
            if (Vector3.Distance(player[0].ClosestPoint(transform.position), transform.position) < .45f) //finish them
            {
                if (CL_UIManager.debug)
                    CL_DebugView.draw.SphereOutline(transform.position, .45f,Color.red);
                Instantiate(deathEffect, transform.position, Quaternion.identity);
                Destroy(gameObject);
            }
            wanderTime = 0.5f;
        }
        else
            sightedPlayer = false;
    }

    void Wander()
    {
        // 30 percent chance to stop; otherwise a random direction in the surface plane, scaled by
        // speed.
        if (UnityEngine.Random.value > 0.7f)
        {
            state = CritterState.idle;
            targetVelocity = Vector3.zero;
        }
        else
        {
            state = CritterState.wandering;
            Vector2 v = UnityEngine.Random.insideUnitCircle;
            targetVelocity = (transform.up * v.x + transform.right * v.y + GetFlockVector()) * speed;
        }
    }

    Vector3 GetFlockVector()
    {
        return Vector3.zero;
    }
}
