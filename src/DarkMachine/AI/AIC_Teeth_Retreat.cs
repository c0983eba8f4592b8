/*
 * Moves the entity vertically away from its target for retreatLength seconds, then switches it to
 * burrow. Each frame it aims 20 units below itself when the target is above, and 20 units above
 * otherwise.
 */
using GameplayIngredients.Actions;
using Unity.VisualScripting.FullSerializer;
using UnityEngine;

namespace DarkMachine.AI
{
    public class AIC_Teeth_Retreat : AIStateComponent
    {
        private DEN_Teeth teeth;
        public override string name { get { return "retreat"; } }

        public float retreatLength = 9f;

        float retreatTimer = 5f;

        public override void Enter(AIGameEntity e, string[] args = null)
        {
            base.Enter(e, args);
            e.clipHandler.PlaySound("teeth:retreat");
			// Reset on every entry, so each retreat lasts the full length.
			retreatTimer = retreatLength;
			teeth = e.GetComponent<DEN_Teeth>();
        }

        public override void Execute(AIGameEntity e, string[] args = null)
        {
            base.Execute(e, args);

            teeth.SetCohesionEffect(0.6f);


            bool depthChaseMode = e.target.position.y > e.transform.position.y;
			e.targetPosition = e.transform.position - Vector3.up * (depthChaseMode ? 20 : -20);

            retreatTimer -= Time.deltaTime;
            if (retreatTimer <= 0f)
            {
                e.ChangeState("burrow");
            }
        }
    }
}
