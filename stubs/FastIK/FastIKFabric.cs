// Stand-in for DitzelGames FastIK (FastIKFabric chain solver): keeps its settings; bones aren't moved (FastIK can't be had here).
using UnityEngine;

namespace DitzelGames.FastIK
{
    public partial class FastIKFabric : MonoBehaviour
    {
        public int ChainLength = 2;
        public Transform Target;
        public Transform Pole;
        public float blend = 1f;

        // Puts the chain back in its start pose; the pose never changes here.
        public void ResetTransform()
        {
        }
    }
}
