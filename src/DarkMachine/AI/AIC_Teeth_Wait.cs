/*
 * Declares a wait state that adds nothing to the base no-op hooks.
 */
using GameplayIngredients.Actions;

namespace DarkMachine.AI
{
    public class AIC_Teeth_Wait : AIStateComponent
    {
        public override string name { get { return "wait"; } }
    }
}
