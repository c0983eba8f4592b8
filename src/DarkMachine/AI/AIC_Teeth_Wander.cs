/*
 * Moves a DEN_Teeth entity around the midpoint between itself and its target, alternating wander
 * and wait phases until it sees the target or burrows. Each phase flip picks a random point within
 * wanderDistance of that midpoint. Wander phases head for that point, and wait phases head for the
 * midpoint itself. The entity burrows in three cases: stuck for over a second while more than 15
 * units from the target, after 15 seconds of wandering beyond 15 units, or whenever it is beyond
 * burrowDistance.
 */
using Drawing;
using UnityEngine;
using UnityEngine.Rendering;

namespace DarkMachine.AI
{
    public class AIC_Teeth_Wander : AIStateComponent
    {
        public override string name { get { return "wander"; } }

        public float wanderTime = 5f;
        public float wanderWaitTime = 2f;
        public float wanderDistance = 5f;
        private bool isWaiting = false;
        private Vector3 wanderTarget;
        private float timeSinceWanderStarted = 0f;
        /// <summary>
        /// Starts at 1, so the first phase flip happens about a second in. Because isWaiting starts
        /// false, that first flip begins a wait phase.
        /// </summary>
        private float currentTimer = 1f;

        public DEN_Teeth teeth;

        public float burrowDistance = 50f;

        public override void Enter(AIGameEntity e, string[] args)
        {
            base.Enter(e, args);

            timeSinceWanderStarted = 0f;

            if (teeth == null)
            {
                teeth = e.GetComponent<DEN_Teeth>();
            }

            teeth.locked = false;

            teeth.curBarkTime = UnityEngine.Random.Range(teeth.barkTime / 2f, teeth.barkTime * 2f);


            stuckDetection = 0f;
            Debug.Log("Entered wander state for " + e.name);
        }

        private Vector3 lastWanderPosition;
        private float stuckDetection;
        public override void Execute(AIGameEntity e, string[] args = null)
        {
            base.Execute(e, args);
            timeSinceWanderStarted += Time.deltaTime;

            float tDist = Vector3.Distance(lastWanderPosition, e.transform.position);

            teeth.curBarkTime -= Time.deltaTime;
            if (teeth.curBarkTime <= 0f)
            {
                teeth.curBarkTime = UnityEngine.Random.Range(teeth.barkTime / 2f, teeth.barkTime * 2f);
                e.clipHandler.PlaySound("teeth:bark");
            }

            float dist = Vector3.Distance(e.target.position, e.transform.position);

            // if it's stuck for too long, burrow away so that it doesn't just mindlessly witter on
            if (tDist < 0.3f*Time.deltaTime && dist > 15f)
            {
                stuckDetection += Time.deltaTime;

                if (stuckDetection > 1f) 
                {
                    e.ChangeState("burrow");
                    return;
                }
            }
            else
            {
                stuckDetection = 0f;
            }

            lastWanderPosition = e.transform.position;

            float c = currentTimer;
            if (c <= 0f)
            {
                isWaiting = !isWaiting;
                currentTimer = isWaiting ? wanderWaitTime : wanderTime;
                wanderTarget = Vector3.Lerp(e.transform.position, e.target.position, 0.5f) + (UnityEngine.Random.insideUnitSphere * wanderDistance);

                e.targetPosition = isWaiting ? Vector3.Lerp(e.transform.position, e.target.position, 0.5f) : wanderTarget;
            }

            currentTimer -= Time.deltaTime;

            if (CL_UIManager.debug == true)
            {
                CL_DebugView.draw.Cross(wanderTarget, 0.3f, new Color(0, 1, 0, 1));
                CL_DebugView.draw.Label2D(wanderTarget + (Vector3.up * 0.3f), "Wandertarget", 8f, LabelAlignment.Center, Color.white);
            }

            if(e.sight.CanSeeTarget(e.target))
            {
                e.ChangeState("chase");
            }

            if ((dist > 15f) && timeSinceWanderStarted > 15f)
            {
                e.ChangeState("burrow");
                return;
            }

            if (dist > burrowDistance)
            {
                e.ChangeState("burrow");
            }
        }
    }
}
