/*
 * Drives a hazard door that acts on the local player by distance and line of sight. Enabling it
 * adds two per-door buff containers to the player with multiplier 0; disabling it removes them.
 * Each frame Update sets their multipliers from a proximity blend and a smoothed look blend, and
 * queues matching screen effects. In range and in sight, the door drags the player's view and body
 * toward the look target. It damages the player while they look at the target, swings open as they
 * approach, and kills them within one unit.
 */
using System.Collections.Generic;
using DarkMachine.AI;
using UnityEngine;

public class DEN_EngravedDoor : MonoBehaviour
{
    public Transform lookTarget;

    public float lookForce;
    public AnimationCurve lookForceCurve;

    public float damage;
    private float damageTime = 0f;

    public FXManager.FXData lookAtFX;
    public FXManager.FXData proximityFX;

    private float lookBlend;
    private float proximityBlend;

    private BuffContainer proximityDebuff;
    public BuffContainer proximityEffects;

    private BuffContainer lookDebuff;
    public BuffContainer lookEffects;

    private ENT_Player player;
    private AudioSource aud;

    public AISightComponent vision;

    private bool canSeeTarget;

    public float lookFreq = 3;
    public float lookCamShake = 0.03f;
    public float pullForce = 1f;

    public float audioVolume = 1f;

    public Transform door;
    public AnimationCurve doorSwingCurve;
    public float doorSwingAmount = 90;
    public float doorSwingDist = 2;

    public List<string> headerStrings;
    public float headerFrequency;
    private float headerTimer;
    public AudioSource speakSource;
    public List<AudioClip> speakClips;
    private static int doorIDCounter;
    private int doorID;
    /// <summary>
    /// A static counter gives each door a distinct number, which is added to its buff container
    /// ids.
    /// </summary>
    private void Awake()
    {
        doorID = doorIDCounter;
        doorIDCounter++;
        player = CL_GameManager.gMan.localPlayer;
        aud = GetComponent<AudioSource>();
        aud.volume = 0;
    }

    /// <summary>
    /// Both containers start at multiplier 0, so they have no effect until Update raises them.
    /// </summary>
    private void OnEnable()
    {
        AddDebuffToPlayer(ref proximityDebuff, proximityEffects);
        AddDebuffToPlayer(ref lookDebuff, lookEffects);
    }

    private void OnDisable()
    {
        player.curBuffs.RemoveBuffContainer(proximityDebuff.id);
        player.curBuffs.RemoveBuffContainer(lookDebuff.id);
    }
    private void Update()
    {
        float dist = Vector3.Distance(player.transform.position, lookTarget.transform.position);
        // The value is 1 − (dist + 4) / sightDistance, clamped. With sightDistance 20 and dist 6
        // it is 0.5; it reaches 0 from dist 16 and never exceeds 1 − 4/sightDistance.
        proximityBlend = 1 - Mathf.Clamp01((dist + 4f) / vision.sightDistance);
        proximityDebuff.SetMultiplier(proximityBlend);
        // Beyond 1.5 × sight distance, only the look effects fade out. Sight checks, pulling,
        // damage and the door swing are skipped.
        if (dist > vision.sightDistance * 1.5f)
        {
            lookBlend = Mathf.Lerp(lookBlend, 0, Time.deltaTime * 1f);
            lookDebuff.SetMultiplier(lookBlend);
            aud.volume = Mathf.Lerp(0, audioVolume, lookBlend);
            DataLerp();
            return;
        }

        canSeeTarget = vision.CanSeeTarget(player.transform);
        RotatePlayerCamTowardsLookTarget();
        LookCheck();

        // The closer the player, the larger the input to the curve. With doorSwingDist 2 and dist
        // 1, the angle is curve(0.5) × doorSwingAmount degrees about the y axis.
        float s = doorSwingCurve.Evaluate(1- Mathf.Clamp(dist / doorSwingDist, 0f, 1f));
        s *= doorSwingAmount;
        door.localRotation = Quaternion.Euler(0f, s, 0f);

        if(dist < 1f)
        {
            player.Kill("engraveddoor");
        }

        // While seen, a red header and a random voice clip repeat at random intervals of
        // headerFrequency to twice that.
        if (canSeeTarget)
        {
            headerTimer -= Time.deltaTime;
            if(headerTimer <= 0)
            {
                var header = "<color=red>" + headerStrings[Random.Range(0, headerStrings.Count)] + "</color>";
                CL_UIManager.instance.tipHeader.ShowText(header);
                speakSource.clip = speakClips[Random.Range(0, speakClips.Count)];
                speakSource.Play();
                headerTimer = Random.Range(headerFrequency, headerFrequency * 2);
            }


            
        }
    }
    
    public void RotatePlayerCamTowardsLookTarget()
    {
        if (!canSeeTarget)
        {
            return;
        }
        // The direction is measured from a point one unit ahead of the camera. The offset from
        // forward is turned into camera space, and its x and y are swapped into a rotation push.
        var dir = (lookTarget.transform.position - (Camera.main.transform.forward + Camera.main.transform.position)).normalized;
        var diff = (Camera.main.transform.forward - dir).normalized;

        diff = Camera.main.transform.InverseTransformVector(diff);
        // The push pulses with a sine at lookFreq, mapped to 0..1 and shaped by the curve. Gamepad
        // players get half the strength.
        var ri = new Vector3(diff.y, -diff.x, 0).normalized * lookForceCurve.Evaluate(Mathf.Sin(Time.time * lookFreq) * 0.5f + 0.5f);
        float mul = (InputManager.IsGamepad()) ? 0.5f : 1f;
        ENT_Player.playerObject.AddRotationVelocity(ri * lookForce * Time.deltaTime * mul);
        player.AddForce((lookTarget.transform.position - player.transform.position).normalized * pullForce * Time.deltaTime);
    }

    public void LookCheck()
    {
        var val = 0f;
       

        if (canSeeTarget && ENT_Player.playerObject.camRoot.CanSeeTarget(lookTarget))
        {
            // Looking away resets the timer to 1. The first hit therefore comes after about a
            // second of steady looking, then every 0.5 s.
            if (damageTime <= 0)
            {
                ENT_Player.playerObject.Damage(damage, "engraveddoor");
                damageTime = 0.5f;
            }
            damageTime -= Time.deltaTime;
            val = 1;
        }
        else
        {
            damageTime = 1f;
        }

        // lookBlend eases toward 1 while looking and toward 0 otherwise. It scales the debuff, the
        // hum volume and a camera shake that pulses between 0 and 2 × lookCamShake.
        lookBlend = Mathf.Lerp(lookBlend, val, Time.deltaTime);
        lookDebuff.SetMultiplier(lookBlend);
        aud.volume = Mathf.Lerp(0, audioVolume, lookBlend);

        ENT_Player.playerObject.camRoot.ShakeCamera(lookCamShake * lookBlend * (Mathf.Sin(Time.time * lookFreq) + 1f) * Time.deltaTime);

        DataLerp();
    }

    /// <summary>
    /// New records are queued every frame they are needed, with the look effect at a higher
    /// priority (15) than proximity (14).
    /// </summary>
    private void DataLerp()
    {
        var f = new FXManager.FXZoneStore();
        f.blend = lookBlend;
        f.priority = 15;
        f.data = lookAtFX;

        FXManager.fxZones.Enqueue(f, 15);

        var fx = new FXManager.FXZoneStore();
        fx.blend = proximityBlend;
        fx.priority = 14;
        fx.data = proximityFX;

        FXManager.fxZones.Enqueue(fx, 14);
    }
    /// <summary>
    /// The new container copies the template's buff list and never decays. Its id is the template
    /// id plus the door number.
    /// </summary>
    private void AddDebuffToPlayer(ref BuffContainer debuff, BuffContainer effects)
    {
        debuff = new BuffContainer();
        debuff.id = effects.id + doorID.ToString();
        debuff.buffs = new List<BuffContainer.Buff>();
        debuff.buffs.AddRange(effects.buffs);
        debuff.loseOverTime = false;
        debuff.SetMultiplier(0);

        // The presence check uses the template's base id, not the per-door id added below.
        if (!player.curBuffs.HasBuffContainer(effects.id))
        {
            player.curBuffs.AddBuff(debuff);
        }
    }
}
