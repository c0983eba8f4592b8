using System.Collections.Generic;
using UnityEngine;

namespace DarkMachine.AI
{
    /// <summary>
    /// Scene component that keeps the enabled burrows. It sets itself as burrowManager in Awake;
    /// burrows enabled before that do not register.
    /// </summary>
    public class AI_NavigationManager : MonoBehaviour
    {
        public static AI_NavigationManager burrowManager;

        List<AI_Burrow> burrows = new List<AI_Burrow>();

        void Awake()
        {
            burrowManager = this;
        }

        public void AddBurrow(AI_Burrow burrow)
        {
            if (!burrows.Contains(burrow))
            {
                burrows.Add(burrow);
            }
        }

        public void RemoveBurrow(AI_Burrow burrow)
        {
            burrows.Remove(burrow);
        }

        /// <summary>
        /// Null when no burrow is registered.
        /// </summary>
        public AI_Burrow GetClosestBurrowToPosition(Vector3 position)
        {
            AI_Burrow closest = null;
            float closestDistance = Mathf.Infinity;
            foreach (AI_Burrow burrow in burrows)
            {
                float distance = Vector3.Distance(position, burrow.transform.position);
                if (distance < closestDistance)
                {
                    closest = burrow;
                    closestDistance = distance;
                }
            }
            return closest;
        }
    }
}
