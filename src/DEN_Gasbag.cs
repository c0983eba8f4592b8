/*
 * Floats a gas creature that drifts on Perlin-driven wander, pulls toward neighbours found at
 * spawn, and homes in on objects tagged with explodeTags. It explodes when one of them comes
 * within explodeDetectRadius. Each physics step builds a heading from noise, flocking, and either
 * the target or a pull back to the spawn height, then applies that heading as a force. Tick frames
 * run the explode check before the target scan. An explosion kills the bag, then pushes and
 * damages a tagged entity, launching it straight up when the entity is mostly above.
 */
using System.Collections.Generic;
using System.Transactions;
using UnityEngine;

public class DEN_Gasbag : Denizen {
    [Header("Movement")]
    public float speed = 1f;
    public float wanderDrift = 100f;
    public float flockCohesion = 0.5f;

    private Rigidbody rigid;

    private Vector3 wanderDirection;

    private List<DEN_Gasbag> flock;
    public LayerMask flockLayermask;

    //Visuals
    [Header("Visuals")]
    public float minSize = 1f;
    [Header("Visuals")]
    public float maxSize = 1f;

    private MeshFilter meshFilter;
    public List<Mesh> meshOptions;

    [Header("Explosion")] 
    public string[] explodeTags;
    public float explodeDamage = 1f;
    public float explodeDetectRadius = 3f;
    public float explodeForce = 2f;
    
    
    //ai
    [Header("AI")]
    public float sightDistance = 6f;

    
    [Header("Audio")]
    public float barkRate = 5f;
    private float barkTime = 10f;

    private float wanderOffset;

    private float startHeight;

    public override void Start() {
        base.Start();
        barkTime = Random.Range(barkRate, barkRate * 2f);
        rigid = GetComponent<Rigidbody>();
        rigid.useGravity = false;
        meshFilter = GetComponent<MeshFilter>();
        meshFilter.mesh = meshOptions[Random.Range(0, meshOptions.Count)];
        flock = new List<DEN_Gasbag>();
        transform.localScale *= Random.Range(minSize, maxSize);
        this.wanderOffset = Random.Range(0f, 100f);
        // The flock is gathered once, within 10 units at spawn. Later arrivals are never added.
        Collider[] flockGet = Physics.OverlapSphere(transform.position, 10f, flockLayermask.value);
        this.startHeight = transform.position.y;
        if (flockGet.Length != 0) {
            foreach (var flockSquad in flockGet) {
                DEN_Gasbag gas = flockSquad.GetComponent<DEN_Gasbag>();
                if (gas != null && gas != this) {
                    flock.Add(gas);
                }
            }
        }


        clipHandler = GetComponent<UT_AudioClipHandler>();
    }

    public override void FixedUpdate() {
        base.FixedUpdate();
        
        
        // Each axis adds noise sampled from time, position and this bag's offset, then the heading
        // is renormalized, so it turns gradually instead of jumping.
        wanderDirection.x += (Mathf.PerlinNoise(Time.time - transform.position.x + wanderOffset, Time.time + transform.position.x + wanderOffset) - 0.5f) * Time.fixedDeltaTime * wanderDrift;
        wanderDirection.y += (Mathf.PerlinNoise(Time.time - transform.position.y + wanderOffset, Time.time + transform.position.y + wanderOffset) - 0.5f) * Time.fixedDeltaTime * wanderDrift;
        wanderDirection.z += (Mathf.PerlinNoise(Time.time - transform.position.z + wanderOffset, Time.time + transform.position.z + wanderOffset) - 0.5f) * Time.fixedDeltaTime * wanderDrift;
        wanderDirection = wanderDirection.normalized;

        // Flocking adds a length of at most 0.5 × flockCohesion, because GetFlockingVector
        // averages unit vectors.
        wanderDirection += GetFlockingVector() * 0.5f * flockCohesion;

        if (CL_UIManager.debug) {
            CL_DebugView.draw.Arrow(transform.position, (transform.position + (wanderDirection * 2f)));
        }

        if (target != null && !CL_GameManager.noTarget) {
            wanderDirection += (target.position - transform.position).normalized;
        } else {
            // Without a target, the heading is pulled back toward startHeight by 10% of the height
            // gap. Being 2 units low adds 0.2 upward.
            wanderDirection.y += (startHeight - transform.position.y) * 0.1f;
        }
        
        rigid.AddForce(wanderDirection * Time.fixedDeltaTime * speed);

        // Faces along the velocity, with its vertical part flattened to 1%.
        transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.LookRotation(Vector3.Scale(rigid.velocity.normalized, new Vector3(1, 0.01f, 1))), Time.fixedDeltaTime * 1.2f);

        if (IsTickFrame()) {
            ExplodeScan();
            ScanForTarget();
        }

        barkTime -= Time.fixedDeltaTime;
        if (barkTime < 0f) {
            barkTime = Random.Range(barkRate, barkRate * 2f);
            clipHandler.PlaySound("gasbag:grunt");
        }
    }

    /// <summary>
    /// Averages the unit directions to each flock member. With an empty flock the loop never runs
    /// and zero is returned.
    /// </summary>
    public Vector3 GetFlockingVector() {
        Vector3 result = Vector3.zero;
        foreach (DEN_Gasbag gas in flock) {
            result += (gas.transform.position - transform.position).normalized / flock.Count;
        }
        return result;
    }

    /// <summary>
    /// Keeps a target until it is more than 1.5 × sightDistance away. With sightDistance 6, a
    /// target is picked up within 6 and dropped beyond 9. Pickup takes the first tagged collider,
    /// with no line-of-sight check.
    /// </summary>
    public void ScanForTarget() {
        if (CL_GameManager.noTarget) return;
        if (target != null) {
            if (Vector3.Distance(transform.position, target.position) > sightDistance * 1.5f) {
                target = null;
            }
            return;
        }

        Collider[] colliders = Physics.OverlapSphere(transform.position, sightDistance);

        foreach (Collider collider in colliders) {
            ObjectTagger tagger = collider.gameObject.GetComponent<ObjectTagger>();
            if (tagger != null) {
                if (tagger.HasTagInList(this.explodeTags)) {
                    target = collider.transform;
                    clipHandler.PlaySound("gasbag:alert");
                    return;
                }
            }
        }

        return;
    }

    public void ExplodeScan() {
        if (dead) return;
        Collider[] colliders = Physics.OverlapSphere(transform.position, explodeDetectRadius);

        foreach (Collider collider in colliders) {
            ObjectTagger tagger = collider.gameObject.GetComponent<ObjectTagger>();
            if (tagger != null) {
                if (tagger.HasTagInList(this.explodeTags)) {
                    // This is the angle between straight up and the direction to the victim. Under
                    // 70° means the victim is mostly above, and then the launch goes straight up
                    // at 1.4 × explodeForce instead of outward.
                    float detectAngle = Vector3.Angle(collider.transform.position - this.transform.position, Vector3.up);
                    Kill();
                    if (tagger.HasTag("Entity")) {
                        GameEntity e = collider.GetComponent<GameEntity>();
                        Vector3 effectDirection = (collider.transform.position - transform.position).normalized;
                        
                        if (detectAngle < 70f) {
                            effectDirection = Vector3.up * 1.4f;
                            if (tagger.HasTag("Player")) {
                                CL_AchievementManager.SetAchievementValue("ACH_GASBAGJUMP", true);
                                e.ClampVelocityToAxis(Vector3.up);
                            }
                        }
                        
                        e.AddForce(effectDirection * explodeForce);
                        e.Damage(this.explodeDamage, objectType);
                    }
                    this.dead = true;
                    return;
                }
            }
        }

        return;
    }

    /// <summary>
    /// A bump turns the wander heading to the contact normal, steering away from the surface.
    /// </summary>
    private void OnCollisionEnter(Collision other) {
        wanderDirection = other.contacts[0].normal;
    }

    public override void Kill(string type = "") {
        clipHandler.PlaySound("gasbag:death");
        base.Kill();
    }

    public override void AddForce(Vector3 v) {
        rigid.AddForce(v);
        base.AddForce(v);
    }

    public override bool Damage(float amount, string type) {
        clipHandler.PlaySound("gasbag:hurt");
        return base.Damage(amount, type);
    }

    /// <summary>
    /// startHeight moves by the same amount, so the height pull follows the shift.
    /// </summary>
    public override void OffsetEntity(float amount) {
        base.OffsetEntity(amount);
        this.startHeight += amount;
    }
}
