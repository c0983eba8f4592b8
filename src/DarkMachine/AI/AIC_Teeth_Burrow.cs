/*
 * Runs a scripted sink-and-resurface sequence for an entity that carries a DEN_Teeth component.
 * Initialize caches that component. Enter starts a coroutine on the entity that locks it, hides
 * its geometry, waits for a burrow near the target, moves there and resurfaces. The coroutine
 * itself switches the entity to wander at the end, so Execute and Exit add nothing beyond the base
 * hooks.
 */
using GameplayIngredients.Actions;
using System.Collections;
using System.Collections.Generic;
using Unity.VisualScripting;
using UnityEngine;

namespace DarkMachine.AI
{
    public class AIC_Teeth_Burrow : AIStateComponent
    {
        private DEN_Teeth teeth;
        public override string name { get { return "burrow"; } }

        public override void Initialize(AIGameEntity e, AIStateVariable[] variables, string[] args = null)
        {
            base.Initialize(e, variables, args);

            // Cached here because the coroutine started in Enter dereferences teeth, so Initialize
            // must run before Enter.
            teeth = e.GetComponent<DEN_Teeth>();
        }


        public override void Enter(AIGameEntity e, string[] args = null)
        {
            base.Enter(e, args);

            e.StartCoroutine(BurrowAnimation(e));
        }

        IEnumerator BurrowAnimation(AIGameEntity e)
        {
            teeth.locked = true;

            teeth.anim.SetTrigger("burrowstart");
            teeth.clipHandler.PlaySound("teeth:burrowstart");
            teeth.handParticle.Stop();
            teeth.screenHandEffect.Stop();

            CL_CameraControl.ShakeAtPosition.Invoke(teeth.transform.position, 0.2f, 15f);

            yield return new WaitForSeconds(5f);

            teeth.geoRoot.gameObject.SetActive(false);

            yield return new WaitForSeconds(4f);

            // Starts at infinity so the first burrow found always counts as the closest so far.
            // The loop polls once a second until some burrow lies within 15 units of the target,
            // and skips polling while no burrow manager exists.
            float closestBurrowDistance = Mathf.Infinity;
            while(closestBurrowDistance > 15f)
            {
                if (AI_NavigationManager.burrowManager != null)
                {
                    AI_Burrow b = AI_NavigationManager.burrowManager.GetClosestBurrowToPosition(e.target.transform.position);
                    float burrowDist = Vector3.Distance(e.target.transform.position, b.transform.position);
                    if (burrowDist < closestBurrowDistance)
                    {
                        closestBurrowDistance = burrowDist;
                        if (burrowDist < 15f)
                        {
                            // Places the entity half a unit behind the burrow's facing direction,
                            // e.g. a burrow at (0,0,0) facing +Z puts it at (0,0,-0.5). The
                            // geometry root gets the same spot plus the burrow's rotation.
                            e.transform.position = b.transform.position + (-b.transform.forward * 0.5f);
                            teeth.geoRoot.transform.position = b.transform.position + (-b.transform.forward * 0.5f);
                            teeth.geoRoot.transform.rotation = b.transform.rotation;


                            teeth.fxZone.blend = 0f;

                            yield return new WaitForSeconds(5f);
                            break;
                        }
                    }
                }
                yield return new WaitForSeconds(1f);
            }

            teeth.geoRoot.gameObject.SetActive(true);
            teeth.anim.SetTrigger("burrowend");
            teeth.clipHandler.PlaySound("teeth:burrowend");
            CL_CameraControl.ShakeAtPosition.Invoke(teeth.transform.position, 0.2f, 15f);

            yield return new WaitForSeconds(4f);

            teeth.handParticle.Play();
            teeth.screenHandEffect.Play();
            teeth.locked = false;

            e.ChangeState("wander");
        }

        public override void Execute(AIGameEntity e, string[] args = null)
        {
            base.Execute(e, args);
        }

        public override void Exit(AIGameEntity e, string[] args = null)
        {
            base.Exit(e, args);
        }
    }
}
