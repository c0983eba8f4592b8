/*
 * Drives a DEN_Teeth entity's pursuit each frame: it tracks the target by sight or memory, builds
 * fear from nearby lamp effectors, and attacks at close range. Fear is sampled about once per
 * second. Enough of it sends the entity to retreat, while a strong light seen after four quiet
 * seconds stuns it for two. Losing both sight and memory returns it to wander. A lethal hit starts
 * a coroutine that takes over the player camera and kills the player.
 */
using Drawing;
using GameplayIngredients.Actions;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace DarkMachine.AI
{
    public class AIC_Teeth_Chase : AIStateComponent
    {
        public DEN_Teeth teeth;
        private bool canAttackTarget;

        /// <summary>
        /// Countdown between attacks. It is reset to 1 second when the target first comes within
        /// 3.75 units, and to 0.5 seconds after each hit.
        /// </summary>
        private float attackTime = 1f;
        /// <summary>
        /// Fear threshold: exceeding it at a fear sample triggers retreat. It also scales chase
        /// speed down by up to a quarter.
        /// </summary>
        private float maxFear = 4.5f;

        private float timeSinceLastSawTarget = 0f;

        private float fearCheckTick = 0f;

        private float currentFear = 0f;

        /// <summary>
        /// Set by a lethal hit; afterwards Execute returns at once so the kill coroutine runs
        /// undisturbed.
        /// </summary>
        private bool hasKilledPlayer = false;

        /// <summary>
        /// Seconds left in a light stun. While positive, Execute halts movement and skips sight,
        /// chasing and attacks.
        /// </summary>
        private float stunTime = 0f;

        /// <summary>
        /// Seconds since a fear rating above 0.5 was last seen. A new stun starts only when this
        /// exceeds 4.
        /// </summary>
        private float timeSinceSeenLight = 0f;

        public override string name { get { return "chase"; } }

        public override void Initialize(AIGameEntity e, AIStateVariable[] variables, string[] args = null)
        {
            base.Initialize(e, variables, args);

            teeth = e.GetComponent<DEN_Teeth>();
        }

        public override void Enter(AIGameEntity e, string[] args = null)
        {
            base.Enter(e, args);

            Debug.Log("Entered chase state for " + e.name);
            e.clipHandler.PlaySound("teeth:startChase");

            currentFear = 0f;

            teeth.locked = false;

            // Randomises the first bark delay between half and double barkTime, e.g. 1 to 4
            // seconds for a barkTime of 2.
            teeth.curBarkTime = UnityEngine.Random.Range(teeth.barkTime / 2f, teeth.barkTime * 2f);
        }

        public override void Execute(AIGameEntity e, string[] args = null)
        {
            base.Execute(e, args);

            if (hasKilledPlayer == true)
            {
                return;
            }

            if (e.target == null)
            {
                e.ChangeState("wander");
                return;
            }


            teeth.anim.SetBool("afraid", false);

            teeth.curBarkTime -= Time.deltaTime;
            timeSinceSeenLight += Time.deltaTime;
            if (teeth.curBarkTime <= 0f)
            {
                teeth.curBarkTime = UnityEngine.Random.Range(teeth.barkTime / 2f, teeth.barkTime * 2f);
                e.clipHandler.PlaySound("teeth:bark");
            }

            // Cohesion rises with both fear and aggression, e.g. fear 2 and aggression 1 give 0.3.
            // The burn effect turns positive only once fear passes 1.
            teeth.SetCohesionEffect((currentFear * 0.1f) + (teeth.aggression * 0.1f));
            teeth.SetBurnEffect(currentFear-1f);

            // check for fears in the scene
            if (fearCheckTick <= 0f)
            {
                float highestFearRating = CL_Lamp.GetHighestEffectorFearRating(teeth.geoRoot.position);

                if (highestFearRating > 0f)
                {
                    // Higher aggression makes each sample add less fear. A rating of 1 with
                    // aggression 2 adds 0.5, so the tenth such sample (about ten seconds) reaches
                    // 5 and exceeds maxFear 4.5.
                    currentFear += (highestFearRating / teeth.aggression);

                    if (highestFearRating > 0.5f)
                    {
                        if (timeSinceSeenLight > 4f)
                        {
                            stunTime = 2f;
                            e.clipHandler.PlaySound("teeth:reacttolight");
                            CL_CameraControl.ShakeAtPosition.Invoke(e.transform.position, 20f, .18f);
                        }

                        timeSinceSeenLight = 0f;
                    }

                    if (currentFear > maxFear)
                    {
                        Debug.Log("Feared!");
                        e.clipHandler.PlaySound("teeth:bark");
                        currentFear = 0f;
                        // Retreat speed shrinks as aggression grows, e.g. 2.3 at aggression 1 and
                        // 1.15 at aggression 2.
                        teeth.speedMult = 2.3f / teeth.aggression;
                        teeth.locked = false;
                        teeth.anim.SetBool("afraid", false);
                        e.ChangeState("retreat");
                        return;
                    }
                }
                else
                {
                    currentFear = Mathf.Max(currentFear - 1f, 0f);
                }
                fearCheckTick = 1f;
            }
            else
            {
                fearCheckTick -= Time.deltaTime;
            }

            if (stunTime > 0f)
            {
                stunTime -= Time.deltaTime;
                teeth.anim.SetBool("afraid", true);
                teeth.locked = true;
                // The early return keeps the entity frozen for the rest of the stun.
                teeth.speedMult = 0f;
                return;
            }
            else
            {
                teeth.locked = false;
                teeth.anim.SetBool("afraid", false);
            }

            if (CL_UIManager.debug == true)
            {
                CL_DebugView.draw.Label2D((Vector3)e.transform.position + Vector3.up * 0.6f, $"Fear: {currentFear.ToString()}", 8f, LabelAlignment.Center, Color.white);
            }

            // Fear slows the chase by up to 25%; at fear 2.25 of 4.5 the multiplier is 0.875. The
            // checks below double it when the target is more than 5 units below or 15 units above.
            teeth.speedMult = 1f - ((currentFear / maxFear) * 0.25f);
            bool visible = e.sight.CanSeeTarget(e.target);
            if (visible == true)
            {
                if (timeSinceLastSawTarget > 4f)
                    e.clipHandler.PlaySound("teeth:locateTarget");

                timeSinceLastSawTarget = 0f;
                if(e.targetPosition.y < teeth.transform.position.y - 5f)
                {
                    teeth.speedMult *= 2f;
                }
                else if(e.targetPosition.y > teeth.transform.position.y + 15f)
                {
                    teeth.speedMult *= 2f;
                }
            }
            else
                timeSinceLastSawTarget += Time.deltaTime;

            if (visible == false)
            {
                if (!e.sight.CanRemember())
                {
                    e.clipHandler.PlaySound("teeth:endChase");
                    teeth.charging = false;
                    e.ChangeState("wander");
                    return;
                }
                else
                {
                    // While the target is hidden but still remembered, the entity heads for the
                    // last sighted hit point and skips all attack checks this frame.
                    e.targetPosition = e.sight.GetLastSeenPosition();
                    if (CL_UIManager.debug == true)
                    {
                        CL_DebugView.draw.Cross(e.sight.GetLastSeenPosition(), 0.3f, new Color(0, 1, 0, 1));
                        CL_DebugView.draw.Label2D(e.sight.GetLastSeenPosition() + (Vector3.up * 0.3f), "Investigate Target", 8f, LabelAlignment.Center, Color.white);
                    }

                    teeth.charging = false;

                    return;
                }
            }

            e.targetPosition = e.target.position;

            float dist = Vector3.Distance(e.target.position, e.transform.position);
            // Under 3 units the entity locks and charges. From 3 to 10 units it moves at normal
            // speed. Attacks need under 3.75 units and a GameEntity on the target.
            if (dist < 10f)
            {
                if (dist < 3f)
                {
                    teeth.locked = true;
                    teeth.charging = true;
                }
                else
                {
                    teeth.locked = false;
                    teeth.speedMult = 1f;
                    teeth.charging = false;
                }

                var attackTarget = e.target.gameObject.GetComponent<GameEntity>();
                if (dist < 3.75f)
                {
                    if (canAttackTarget == false)
                    {
                        // The first frame inside attack range restarts a one-second windup, so a
                        // hit never lands the instant the entity arrives.
                        canAttackTarget = true;
                        attackTime = 1f;
                    }

                    if (attackTarget != null)
                    {
                        if (attackTime <= 0f)
                        {

                            teeth.anim.SetTrigger("attack");

                            float dmgAmnt = teeth.attackDamage;
                            if (SettingsManager.settings.g_hard == true)
                            {
                                dmgAmnt *= 2f;
                            }

                            // A true result is treated as a kill: the kill sequence starts and
                            // later Execute calls stop early. On the hard setting the damage is
                            // doubled, e.g. 10 becomes 20.
                            if (attackTarget.Damage(dmgAmnt, "teeth") == true)
                            {
                                hasKilledPlayer = true;
                                e.StartCoroutine(KillPlayerAnimation());
                            }
                            attackTime = 0.5f;

                            // Each hit pushes the target half a unit of force away from the
                            // entity. The line below pulls it slightly toward the entity on every
                            // frame spent in range.
                            attackTarget.AddForce(-(e.transform.position - attackTarget.transform.position).normalized * 0.5f);
                        }
                    }

                    attackTarget.AddForce(((e.transform.position - attackTarget.transform.position).normalized) * Time.deltaTime * 0.3f);
                }
            }
            else
            {
                canAttackTarget = false;
            }

            // Counts down on every frame that reaches this point. A target that leaves the 3.75
            // range but stays within 10 keeps the countdown running without a reset.
            if (attackTime > 0f)
            {
                attackTime -= Time.deltaTime;
            }
        }

        IEnumerator KillPlayerAnimation()
        {
            teeth.clipHandler.PlaySound("teeth:killplayer");

            teeth.speedMult = 0f;
            // True when the teeth are in front of the player camera (positive dot product with its
            // forward). This selects the kill animation variant.
            bool playerFacing = Vector3.Dot((teeth.transform.position - ENT_Player.playerObject.cam.transform.position).normalized, ENT_Player.playerObject.cam.transform.forward) > 0f;

            teeth.anim.SetBool("playerfacing", playerFacing);
            teeth.anim.SetTrigger("killplayer");

            ENT_Player.playerObject.DropEverything();
            ENT_Player.playerObject.Lock();
            CL_GameManager.gMan.lockPlayer = true;
            teeth.locked = true;
            var playerCam = ENT_Player.playerObject.cam;

            ENT_Player.playerObject.DropEverything();

            float anim = 0f;

            var sh = teeth.screenHandEffect.emission;
            sh.rateOverTimeMultiplier = 15f;

            Vector3 camStartPos = playerCam.transform.position;
            Quaternion camStartRot = playerCam.transform.rotation;

            // move the player into position
            while (anim < 1f)
            {
                ENT_Player.playerObject.Lock();
                // Halving the frame time makes the camera blend into cameraTakeover take about two
                // seconds. Lock is re-applied every frame while the camera is held.
                anim += Time.deltaTime / 2f;

                playerCam.transform.position = Vector3.Lerp(camStartPos, teeth.cameraTakeover.position, anim);
                playerCam.transform.rotation = Quaternion.Lerp(camStartRot, teeth.cameraTakeover.rotation, anim);

                yield return null;
            }

            anim = 0f;
            CL_CameraControl.Shake.Invoke(0.1f);
            // snap the player in place
            while(anim < 2.8f)
            {
                ENT_Player.playerObject.Lock();
                anim += Time.deltaTime;

                playerCam.transform.position = teeth.cameraTakeover.position;
                playerCam.transform.rotation = teeth.cameraTakeover.rotation;

                yield return null;
            }

            teeth.clipHandler.PlaySound("teeth:killchomp");
            ENT_Player.playerObject.Kill("teeth");
        }

        public override void Exit(AIGameEntity e, string[] args = null)
        {
            base.Exit(e, args);
        }
    }
}
