// Stand-in for ALINE's Drawing (debug line drawing): everything draws nothing (ALINE can't be had here).
using System;
using Unity.Mathematics;
using UnityEngine;

namespace Drawing
{
    public enum LabelAlignment
    {
        Center, BottomLeft
    }

    // Unity calls DrawGizmos only in the editor, so it is never called here.
    public abstract partial class MonoBehaviourGizmos : MonoBehaviour
    {
        public virtual void DrawGizmos()
        {
        }
    }

    public static partial class GizmoContext
    {
        // Nothing is ever selected outside the editor.
        public static bool InSelection(Component c) => false;
    }

    public static partial class DrawingManager
    {
        /// <summary>
        /// The renderInGame argument is ignored here and each call gives a new, empty builder; in
        /// ALINE the builder gathers drawing commands for rendering, in game too when renderInGame
        /// is true.
        /// </summary>
        public static CommandBuilder GetBuilder(bool renderInGame = false) => new CommandBuilder();
    }

    public partial struct CommandBuilder : IDisposable
    {
        public Camera[] cameraTargets;

        /// <summary>
        /// Empty here, so nothing is sent anywhere; in ALINE, disposing a builder hands its
        /// gathered commands on to be rendered.
        /// </summary>
        public void Dispose()
        {
        }

        public void Line(float3 a, float3 b) { }
        public void Line(float3 a, float3 b, Color color) { }
        public void Arrow(float3 from, float3 to) { }
        public void Arrow(float3 from, float3 to, Color color) { }
        public void Arrow(float3 from, float3 to, float3 up, float headSize, Color color) { }
        public void Arrowhead(float3 center, float3 direction, float radius, Color color) { }
        public void Cross(float3 position, float size = 1) { }
        public void Cross(float3 position, Color color) { }
        public void Cross(float3 position, float size, Color color) { }
        public void DashedLine(float3 a, float3 b, float dash, float gap, Color color) { }
        public void Circle(float3 center, float3 normal, float radius) { }
        public void SphereOutline(float3 center, float radius) { }
        public void SphereOutline(float3 center, float radius, Color color) { }
        public void WireSphere(float3 center, float radius, Color color) { }
        public void WireBox(Bounds bounds, Color color) { }
        public void WireBox(float3 center, float3 size, Color color) { }
        public void WireCapsule(float3 start, float3 end, float radius, Color color) { }
        public void WireHexagon(float3 center, Quaternion rotation, float radius, Color color) { }
        public void Label2D(float3 position, string text, float sizeInPixels = 14) { }
        public void Label2D(float3 position, string text, Color color) { }
        public void Label2D(float3 position, string text, float sizeInPixels, Color color) { }
        public void Label2D(float3 position, string text, float sizeInPixels, LabelAlignment alignment) { }
        public void Label2D(float3 position, string text, float sizeInPixels, LabelAlignment alignment, Color color) { }
    }

    public static partial class Draw
    {
        public static void Line(float3 a, float3 b) { }
        public static void Line(float3 a, float3 b, Color color) { }
        public static void Arrow(float3 from, float3 to) { }
        public static void Arrow(float3 from, float3 to, Color color) { }
        public static void Arrow(float3 from, float3 to, float3 up, float headSize, Color color) { }
        public static void Arrowhead(float3 center, float3 direction, float radius, Color color) { }
        public static void Cross(float3 position, float size = 1) { }
        public static void Cross(float3 position, Color color) { }
        public static void Cross(float3 position, float size, Color color) { }
        public static void DashedLine(float3 a, float3 b, float dash, float gap, Color color) { }
        public static void Circle(float3 center, float3 normal, float radius) { }
        public static void SphereOutline(float3 center, float radius) { }
        public static void SphereOutline(float3 center, float radius, Color color) { }
        public static void WireSphere(float3 center, float radius, Color color) { }
        public static void WireBox(Bounds bounds, Color color) { }
        public static void WireBox(float3 center, float3 size, Color color) { }
        public static void WireCapsule(float3 start, float3 end, float radius, Color color) { }
        public static void WireHexagon(float3 center, Quaternion rotation, float radius, Color color) { }
        public static void Label2D(float3 position, string text, float sizeInPixels = 14) { }
        public static void Label2D(float3 position, string text, Color color) { }
        public static void Label2D(float3 position, string text, float sizeInPixels, Color color) { }
        public static void Label2D(float3 position, string text, float sizeInPixels, LabelAlignment alignment) { }
        public static void Label2D(float3 position, string text, float sizeInPixels, LabelAlignment alignment, Color color) { }
    }
}
