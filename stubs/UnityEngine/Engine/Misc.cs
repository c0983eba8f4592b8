// Stand-in for Unity's Animator, TextAsset and WindZone (the Unity engine can't be had here). Nothing is animated; values are stored.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Parameters and layer weights are stored; no clips run and no events are raised.</summary>
    public partial class Animator : Behaviour
    {
        readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        readonly Dictionary<int, float> layerWeights = new Dictionary<int, float>();

        public bool keepAnimatorStateOnDisable { get; set; }

        public void SetBool(string name, bool value) => parameters[name] = value;
        public void SetFloat(string name, float value) => parameters[name] = value;
        public void SetInteger(string name, int value) => parameters[name] = value;
        public void SetTrigger(string name) => parameters[name] = true;
        public void SetLayerWeight(int layerIndex, float weight) => layerWeights[layerIndex] = weight;
    }

    public partial class TextAsset : Object
    {
        public TextAsset() : this("") { }

        /// <summary>Host-facing: a text asset with this content.</summary>
        public TextAsset(string text) { this.text = text ?? ""; }

        public string text { get; }
        public override string ToString() => text;
    }

    public partial class WindZone : Component
    {
        public float windMain { get; set; } = 1f;
    }
}
