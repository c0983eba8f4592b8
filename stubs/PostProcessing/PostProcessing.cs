// Stand-in for Unity's Post Processing Stack v2 (UnityEngine.Rendering.PostProcessing); the package can't be had here. Effects keep their settings; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering.PostProcessing
{
    public enum PostProcessEvent { BeforeTransparent, BeforeStack, AfterStack }

    public sealed partial class PostProcessAttribute : Attribute
    {
        public readonly Type renderer;
        public readonly PostProcessEvent eventType;
        public readonly string menuItem;

        public PostProcessAttribute(Type renderer, PostProcessEvent eventType, string menuItem, bool allowInSceneView = true)
        {
            this.renderer = renderer;
            this.eventType = eventType;
            this.menuItem = menuItem;
        }
    }

    [Serializable]
    public partial class ParameterOverride<T>
    {
        public bool overrideState;
        public T value;

        public static implicit operator T(ParameterOverride<T> prop) => prop.value;
    }

    [Serializable]
    public sealed partial class FloatParameter : ParameterOverride<float> { }

    [Serializable]
    public partial class PostProcessEffectSettings : ScriptableObject
    {
        public bool active = true;
    }

    public abstract partial class PostProcessEffectRenderer<T> where T : PostProcessEffectSettings
    {
        /// <summary>Set by whoever runs the effect (the stack isn't run here).</summary>
        public T settings { get; set; }

        public abstract void Render(PostProcessRenderContext context);
    }

    public sealed partial class PropertySheet
    {
        public MaterialPropertyBlock properties { get; } = new MaterialPropertyBlock();
    }

    public sealed partial class PropertySheetFactory
    {
        readonly Dictionary<Shader, PropertySheet> sheets = new Dictionary<Shader, PropertySheet>();

        public PropertySheet Get(Shader shader)
        {
            if (!sheets.TryGetValue(shader, out PropertySheet s))
            {
                s = new PropertySheet();
                sheets[shader] = s;
            }
            return s;
        }
    }

    public sealed partial class PostProcessRenderContext
    {
        public Camera camera { get; set; }
        public CommandBuffer command { get; set; } = new CommandBuffer();
        public RenderTargetIdentifier source { get; set; }
        public RenderTargetIdentifier destination { get; set; }
        public PropertySheetFactory propertySheets { get; } = new PropertySheetFactory();
    }

    public static partial class RuntimeUtilities
    {
        /// <summary>
        /// Records nothing in this stub; the package adds a full-screen triangle draw of the
        /// sheet's pass, from source to destination, to the command buffer.
        /// </summary>
        public static void BlitFullscreenTriangle(this CommandBuffer cmd, RenderTargetIdentifier source, RenderTargetIdentifier destination, PropertySheet propertySheet, int pass, bool clear = false) { }
    }
}
