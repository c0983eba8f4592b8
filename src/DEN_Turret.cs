/*
 * Drives a stationary turret that, while active, takes the player as its target on each physics
 * step. When the target is inside its turn cone and visible, it turns its gun toward a slightly
 * led aim point. It fires raycast shots once the gun lines up and a boot-up delay has passed.
 * Shoot resolves one hit per shot, emitting tracer, impact and muzzle particles and damaging
 * Damageable colliders. Tilting past knockOverAngle, or a Damage call above 4, puts it in a
 * knocked-over mode that wobbles and fires for one second, then deactivates it and marks it dead;
 * Activate and Deactivate are ignored once dead.
 */
using UnityEngine;
using UnityEngine.Events;
using Drawing;
using DarkMachine.AI;

public class DEN_Turret : GameEntity, Activatable
{
    public bool active = true;
    public float lookSpeed =1;
    public float maxTurnAngle = 90;
    public float maxShootAngle = 10;
    [Header("Aim")]
    public float bulletSpread = 0.1f;
    public float leadMult = 1;
    /// <summary>
    /// Scales bulletSpread. It eases toward 1 while the turret is engaging and toward 2 while no
    /// target is found, so shots tighten the longer it keeps firing.
    /// </summary>
    private float spreadMult=1;
    public float maxRange = 15;
    [Header("Damage")]
    public float damage = 0.5f;
    public float shootSpeed = 1;
    public float shootDelay = .5f;

    private Transform target;
    private float shootTime;
    private float shootDelayTime;
    public string damageType;
    public LayerMask shootMask;
    public float spinScanSpeed = 1;
    [Header("Idle Animations")]
    public float spinScanAmount;

    [Header("Other")]
    public bool canKnockOver=true;
    public float knockOverAngle = 30;
    [Header("Events")]
    public UnityEvent activateEvent;
    public UnityEvent deactivateEvent;
    public UnityEvent deathEvent;
    public Transform turretGun,turretBarrel;
    public AISightComponent vision;
    [Header("Effects")]
    public ParticleSystem shootParticles;
    public ParticleSystem hitParticles;
    public ParticleSystem flashParticles;
    [Header("Audio")]
    public UT_AudioClipHandler clipHandler;
    public float barkSoundFrequency =3;
    /// <summary>
    /// Seconds until the next idle bark. Start and each bark reset it to 2 plus up to
    /// barkSoundFrequency, so the default 3 gives 2 to 5 seconds.
    /// </summary>
    float barkSoundTime=10;
    /// <summary>
    /// The gun's initial aim, kept in the turret's local space so the turn cone follows the base
    /// when it moves or tips.
    /// </summary>
    Vector3 forwardStart;

    bool hasSightedTarget;

    bool knockedOver;
    /// <summary>
    /// Seconds spent in knocked-over mode; reaching 1 ends in death.
    /// </summary>
    float knockOverShootTime;

    Rigidbody rigid;

    public CL_Prop prop;
    public override void Start()
    {
        rigid =GetComponent<Rigidbody>();
        base.Start();

        forwardStart = transform.InverseTransformDirection(turretGun.forward);
        
        barkSoundTime = barkSoundFrequency*Random.value+2;
        // The first shot waits until the gun has been lined up for shootDelay seconds.
        shootDelayTime=shootDelay;
    }
    
    void FixedUpdate()
    {
       
       if (!active)
       {
        return;
       }

       if (target == null)
       {
        if (ENT_Player.playerObject == null)
        {
           
            return;
        }
        
        target = ENT_Player.playerObject.transform; 
       }

        if (canKnockOver)
        {
            if (knockedOver)
            {
                // For one second after tipping, the gun wobbles on cosine and sine paths and fires
                // at its normal rate, whether or not a target is in view.
                if (knockOverShootTime < 1 && !dead)
                {
                    turretGun.localRotation = Quaternion.Lerp(turretGun.localRotation, Quaternion.Euler( Mathf.Cos(Time.time*spinScanSpeed*3)*spinScanAmount,Mathf.Sin(Time.time*spinScanSpeed*5)*spinScanAmount,0),Time.deltaTime*5);

                    if (shootTime < shootSpeed)
                    {
                        shootTime+=Time.deltaTime;
                    }
                    else
                    {
                        Shoot();
                    }
                    knockOverShootTime+=Time.deltaTime;
                }
                else
                {
                    // Deactivate has to run before dead is set, because it returns early for a
                    // dead turret. Once active is false, the check at the top stops every later
                    // step.
                    if (knockOverShootTime >= 1 && !dead)
                    {
                    clipHandler.PlaySound("turret:pushover");
                        Deactivate();
                        
                        dead=true;
                        deathEvent.Invoke();

                    }
                }
                // A knocked-over turret never reaches the aiming code below.
                return;
            }
            // Compares the tilt of the base's up axis from world up; lying 45 degrees over exceeds
            // the default 30.
            if (Vector3.Angle(transform.up,Vector3.up)>knockOverAngle)
            {
                knockedOver = true;
            }
        }

       vision.Update();
       
       // Aims at the target's position plus its displacement since the previous step, scaled by
       // fixedDeltaTime and leadMult. targetLastPos is refreshed at the end of every step that
       // gets this far.
       Quaternion lookRotation = Quaternion.LookRotation( target.position+(target.position-targetLastPos)*Time.fixedDeltaTime*leadMult-turretGun.position  );

       

    


       Vector3 forwardDir = transform.TransformDirection(forwardStart);
       // The full angle from the base's forward is compared with maxTurnAngle, so the default 90
       // accepts targets up to 90 degrees off-axis.
       float angle = Vector3.Angle( (target.position-turretGun.position).normalized,forwardDir);
       bool foundTarget = false;
       if (angle < maxTurnAngle && vision.CanSeeTarget(target))
       {
        foundTarget = true;
        if (!hasSightedTarget)
        {
            hasSightedTarget = true;
             clipHandler.PlaySound("turret:targetfound");
        }
        turretGun.rotation = Quaternion.Lerp(turretGun.rotation, lookRotation, Time.deltaTime*lookSpeed);

        // Firing also needs the gun's own forward within maxShootAngle of the target, which the
        // Lerp above reaches over several steps.
        if (Vector3.Angle( (target.position-turretGun.position).normalized,turretGun.forward)<maxShootAngle)
        {

            //no shooting for this time. Gives you time to boot up
            if (shootDelayTime > 0)
            {
                shootDelayTime-=Time.deltaTime;
            }
            else
            {
                spreadMult = Mathf.Lerp(spreadMult, 1,Time.fixedDeltaTime);

                // shootSpeed is the interval in seconds between shots. shootTime counts up to it
                // and Shoot resets it.
                if (shootTime<shootSpeed)
                {
                    shootTime+=Time.deltaTime;
                    
                }
                else
                {
                    Shoot();
                }
            }

            
        }
       }

       if (!foundTarget)
       {
        spreadMult = Mathf.Lerp(spreadMult, 2,Time.fixedDeltaTime);
        // Losing sight re-arms the boot-up delay, so the next sighting again waits shootDelay
        // before firing.
        if (hasSightedTarget)
        {
            hasSightedTarget = false;
             clipHandler.PlaySound("turret:targetlost");
             shootDelayTime=shootDelay;
        }

        // The gun sweeps side to side by spinScanAmount only after vision's memory lapses; while
        // it still remembers, the gun holds its last aim.
        if (!vision.CanRemember())
        {
           
        turretGun.localRotation = Quaternion.Lerp(turretGun.localRotation, Quaternion.Euler( 0,Mathf.Sin(Time.time*spinScanSpeed)*spinScanAmount,0),Time.deltaTime*lookSpeed*0.5f);
        
        }

        barkSoundTime-=Time.fixedDeltaTime;
        if (barkSoundTime<0)
        {
            barkSoundTime = barkSoundFrequency*Random.value+2;
           clipHandler.PlaySound("turret:randombark");
        }

       }


       targetLastPos = target.position;
    }
    
    Vector3 targetLastPos;

    public void Shoot()
    {
        shootTime=0;

        //add random spread
        clipHandler.PlaySound("turret:shoot");
        // The spread is added to the barrel forward, so with bulletSpread 0.1 and spreadMult 2 a
        // shot can stray by up to roughly 11 degrees.
        Vector3 rDir = turretBarrel.forward+Random.insideUnitSphere*bulletSpread*spreadMult;
        
        ParticleSystem.EmitParams sEmiter = new ParticleSystem.EmitParams();

        if (Physics.Raycast(turretBarrel.position,rDir,out RaycastHit hit, maxRange,shootMask))
        {
            // Tracers move at about 100 units per second, so a lifetime of distance/100 ends them
            // near the hit point. A miss uses maxRange/100 instead.
            sEmiter.velocity = rDir*100;
            sEmiter.startLifetime = hit.distance/100;
            
            ParticleSystem.EmitParams params1 = new ParticleSystem.EmitParams();

           

            params1.position = hit.point;
            params1.applyShapeToPosition = true;
            hitParticles.Emit(params1,20);

            params1.position = turretBarrel.position;
            flashParticles.Emit(params1,15);

            // Damage needs both the tag and a Damageable component. A knocked-over turret deals no
            // damage but still pushes with a 0.1 force along the shot.
            if (ObjectTagger.TagCheck(hit.collider.gameObject,"Damageable"))
            {
                Damageable d=hit.collider.GetComponent<Damageable>();

                

                if (d != null)
                {
                    if (!knockedOver)
                    {
                        d.Damage(damage, damageType);
                    }
                    GameEntity g=hit.collider.GetComponent<GameEntity>();

                    if (g != null)
                    {
                        g.AddForce(rDir.normalized*0.1f);
                    }
                    
                }
                
            }
            
        }
        else
        {
            sEmiter.startLifetime = maxRange/100;
            sEmiter.velocity = rDir*100;
             ParticleSystem.EmitParams params1 = new ParticleSystem.EmitParams();
            params1.applyShapeToPosition = true;
            params1.position=turretBarrel.position;
            flashParticles.Emit(params1,15);
        }

        shootParticles.Emit(sEmiter,1);
    }

    public override void DrawGizmos()
    {
        if (GizmoContext.InSelection(this))
        {
            float cos = Mathf.Cos(maxTurnAngle*0.5f*Mathf.Deg2Rad);
            float sin = Mathf.Sin(maxTurnAngle*0.5f*Mathf.Deg2Rad);
            Draw.Line(transform.position,transform.position+transform.forward*maxRange,Color.red);
            Draw.DashedLine(transform.position,transform.position+(transform.forward*cos+transform.up*sin).normalized*maxRange,0.25f,0.25f,Color.white);
            Draw.DashedLine(transform.position,transform.position+(transform.forward*cos+-transform.up*sin).normalized*maxRange,0.25f,0.25f,Color.white);
            Draw.DashedLine(transform.position,transform.position+(transform.forward*cos+-transform.right*sin).normalized*maxRange,0.25f,0.25f,Color.white);
            Draw.DashedLine(transform.position,transform.position+(transform.forward*cos+transform.right*sin).normalized*maxRange,0.25f,0.25f,Color.white);
        }
    }

    public override void AddForce(Vector3 v)
    {
        prop.Unstick();
        // The push is tripled on this body's rigidbody and also passed unscaled to the base
        // entity, after the prop is unstuck.
        rigid.AddForce(v*3);
        base.AddForce(v);
    }
    public override void AddForceAtPosition(Vector3 v,Vector3 p)
    {
        prop.Unstick();
        // Triples the force, adds a 0.5 upward component, and passes it only to the base
        // implementation.
        base.AddForceAtPosition(v*3+Vector3.up*0.5f,p);
    }

    //Damageable
    public override bool Damage(float amount, string type) 
    {
        // No health is tracked. Only a hit above 4 has an effect: it knocks the turret over and
        // returns true, while smaller hits return false.
        if (amount > 4)
        {
            knockedOver=true;
            return true;
        }
        else
        {
            return false;
        }
        
    }
    public override void Kill(string type = "")
    {

    }

    //activatable
    
    public void Deactivate()
    {
        // A dead turret ignores activation changes, so these calls cannot revive it.
        if (dead)
        {
            return;
        }
        deactivateEvent.Invoke();

        clipHandler.PlaySound("turret:deactivate");
        
        active = false;
        
    }
    public void Activate()
    {
        if (dead)
        {
            return;
        }
        activateEvent.Invoke();
        clipHandler.PlaySound("turret:activate");
        active = true;
    }
    public void ToggleActivated()
    {
        if (active)
        {
            Deactivate();
        }
        else
        {
            Activate();
        }
    }
}
