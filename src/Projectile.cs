/*
 * Moves a projectile each frame under gravity and speed-squared air drag, then sphere-casts along
 * the path covered since the previous frame to find what it struck. A hit can push an entity or
 * prop, damage a Damageable target or press a button. It then either reflects the projectile, when
 * the angle from the surface normal exceeds bounceAngle, or spawns a hit effect and by default
 * destroys it. Initialize must be called after spawning to give it a velocity. Start seeds
 * lastPos, and each Update ends by storing the new position for the next cast.
 */
using System.Collections.Generic;
using UnityEngine;
using Drawing;

public class Projectile : MonoBehaviourGizmos
{
    public enum HitType
    {
        parent, locationParent, none
    }
    [System.Serializable]
    public class HitEffect
    {
        public string name;
        public List<string> tags;
        public GameObject hitEffect;
        public HitType hitType = HitType.none;
    }
    public string damageType;
    public float damage = 1;
    public float speed = 1;
    public float lifetime = 10;
    public float airResistance = 0.1f;
    Vector3 velocity;

    public LayerMask hitMask;
    public float hitRadius = 0.1f;
    public float hitForceMultiplier = 1;

    public float gravity;
    public bool faceVelocity = true;

    public float bounceAngle = 30;
    public float bounceDampen = 1;
    public int maxBounces;

    public bool pierceOnKill;

    public Vector3 lastPos;
    public GameObject hitEffect;
    public bool useHitEffects = true;
    public bool destroyOnHit = true;
    public HitType hitType = HitType.none;
    public List<HitEffect> customHitEffects;

    /// <summary>
    /// Once set, Update stops moving and hit-testing the projectile, but its lifetime still runs
    /// out.
    /// </summary>
    bool stopped;

    public AudioClip spawnSound, reflectSound, hitSound;

    // Start is called once before the first execution of Update after the MonoBehaviour is created
    void Start()
    {
        startScale = transform.localScale;
        lastPos = transform.position;
        if (spawnSound != null)
        {
            AudioManager.PlaySound(spawnSound, transform.position);
        }
    }
    int bounces;
    float timer;
    Vector3 startScale;
    Vector3 fakeStartPos = Vector3.zero;
    // Update is called once per frame
    void Update()
    {
        // Grows from a quarter to full scale over the first 0.125 seconds: timer * 8 reaches 1
        // then, and Lerp clamps any larger value.
        transform.localScale = Vector3.Lerp(startScale * 0.25f, startScale, timer * 8);
        // The countdown runs before the stopped and pause checks, so frozen projectiles still
        // expire.
        lifetime -= Time.deltaTime;
        timer += Time.deltaTime;
        if (lifetime <= 0)
        {
            Destroy(gameObject);
        }
        if (stopped)
            return;
        if (CL_GameManager.gMan.isPaused)
            return;
        velocity += Vector3.down * gravity * Time.deltaTime;
        // Drag points against the motion and scales with speed squared: at speed 10 with
        // airResistance 0.1, speed drops by about 10 units per second each second.
        Vector3 air = -velocity.normalized * airResistance * velocity.sqrMagnitude;
        velocity += air * Time.deltaTime;
        transform.position += velocity * Time.deltaTime;
        if (faceVelocity)
            transform.rotation = Quaternion.LookRotation(velocity);


        RaycastHit hit;
        // The cast runs from last frame's position toward the current one over exactly the
        // distance moved, so a hit anywhere along the step is found, not only at its end point.
        if (Physics.SphereCast(lastPos, hitRadius, (transform.position - lastPos).normalized, out hit, Vector3.Distance(transform.position, lastPos), hitMask))
        {
            // Apply force onto entity
            ObjectTagger tagger = hit.collider.GetComponent<ObjectTagger>();
            if (tagger != null)
            {
                GameObject recObj = hit.collider.gameObject;
                // A Hitbox collider hands off to the entity returned by its ENT_Hitbox, so the
                // force, damage, button and hit-effect tag checks use that entity's tagger and
                // object.
                if (tagger.HasTag("Hitbox"))
                {
                    tagger = hit.collider.GetComponent<ENT_Hitbox>().GetEntity().GetTagger();
                    recObj = tagger.gameObject;
                }
                if (tagger.HasTag("Entity") || tagger.HasTag("Prop"))
                {
                    GameEntity ent = recObj.GetComponent<GameEntity>();
                    if (tagger.HasTag("Prop"))
                    {
                        ent.AddForceAtPosition(velocity * hitForceMultiplier, hit.point);
                        Debug.Log("Hit Prop: " + velocity);
                    }
                    else
                        ent.AddForce(velocity * hitForceMultiplier);
                }
                if (tagger.HasTag("Damageable"))
                {
                    // When Damage returns true and pierceOnKill is set, the frame ends here, so
                    // the projectile keeps flying with no bounce, effect, sound or destroy.
                    if (recObj.GetComponent<Damageable>().Damage(damage, damageType))
                    {
                        if (pierceOnKill)
                            return;
                    }

                }
                else if (tagger.HasTag("Button"))
                {
                    var b = recObj.GetComponent<CL_Button>();
                    if (b.projectilesCanPress)
                        b.Interact();
                }
            }



            // The angle is measured from the inverse normal, so a head-on hit is 0 and a grazing
            // one nears 90; with the default bounceAngle of 30, a 45-degree hit bounces and a
            // 20-degree hit takes the impact branch.
            if (Vector3.Angle(velocity, -hit.normal) > bounceAngle)
            {
                // Reflecting about -normal gives the same result as reflecting about normal, and
                // each bounce keeps 0.8 times bounceDampen of the speed.
                velocity = Vector3.Reflect(velocity, -hit.normal) * 0.8f * bounceDampen;
                if (reflectSound != null)
                {
                    AudioSource.PlayClipAtPoint(reflectSound, hit.point);
                }
                bounces++;
                // With maxBounces 2, the second bounce freezes the projectile in place, but only
                // when neither useHitEffects nor destroyOnHit is set.
                if ((maxBounces != 0) && (maxBounces <= bounces) && !useHitEffects && !destroyOnHit)
                {
                    velocity = Vector3.zero;
                    stopped = true;
                }
            }
            else
            {
                if (hit.collider != null)
                {
                    bool applied = false;
                    if (tagger != null)
                    {
                        // The first custom entry whose tags match wins, and it marks the hit
                        // handled even without a prefab, which suppresses the default effect
                        // below.
                        foreach (var c in customHitEffects)
                        {
                            if (tagger.HasTagInList(c.tags.ToArray()))
                            {
                                if (c.hitEffect != null)
                                {
                                    GameObject hitEffect = Instantiate(c.hitEffect, hit.point, transform.rotation);
                                    // Effects go under the current level root first, then under
                                    // the struck collider or with a UT_SoftParent initialised with
                                    // the struck transform.
                                    hitEffect.transform.parent = WorldLoader.GetCurrentLevelParentRoot();
                                    if (c.hitType == HitType.parent)
                                        hitEffect.transform.parent = hit.collider.transform;
                                    else if (c.hitType == HitType.locationParent)
                                    {
                                        var softParenter = hitEffect.AddComponent<UT_SoftParent>();
                                        softParenter.Initialize(hit.transform);
                                    }
                                    if (WorldLoader.initialized)
                                        WorldLoader.GetCurrentLevelFromBounds().level.AddPlacedObject(hitEffect);
                                }
                                applied = true;
                                break;

                            }
                        }
                    }
                    if (!applied && useHitEffects && this.hitEffect != null)
                    {
                        GameObject hitEffect = Instantiate(this.hitEffect, hit.point, transform.rotation);
                        hitEffect.transform.parent = WorldLoader.GetCurrentLevelParentRoot();
                        if (hitType == HitType.parent)
                            hitEffect.transform.parent = hit.collider.transform;
                        else if (hitType == HitType.locationParent)
                        {
                            var softParenter = hitEffect.AddComponent<UT_SoftParent>();
                            softParenter.Initialize(hit.transform);
                        }
                        if (WorldLoader.initialized)
                            WorldLoader.GetCurrentLevelFromBounds().level.AddPlacedObject(hitEffect);
                    }
                    // Only the impact branch plays the hit sound and destroys the projectile;
                    // bounces play reflectSound instead.
                    if (hitSound != null)
                    {
                        AudioManager.PlaySound(hitSound, transform.position);
                    }
                    if (destroyOnHit)
                        Destroy(gameObject);
                }
            }
        }
        // Stored so the next frame's cast starts where this one ended.
        lastPos = transform.position;
    }
    public void Initialize(Vector3 direction)
    {
        // The velocity's length is speed times the direction's length, so pass a unit vector for
        // the speed to match.
        velocity = direction * speed;
    }
    public override void DrawGizmos()
    {
        if (GizmoContext.InSelection(this))
        {
            Draw.SphereOutline(transform.position, hitRadius, new Color(1, 0.561f, 0.0f, 0.25f));
        }
    }
}
