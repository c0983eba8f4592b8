// Stand-in for Odin Inspector (Sirenix.OdinInspector, Sirenix.Utilities): inspector attributes and the list helper src uses (Odin can't be had here).
using System;
using System.Collections.Generic;

// src/Event_Cold.cs names [MinMaxSlider] without importing Sirenix.OdinInspector (that using is
// editor-only), so the attribute it compiles against is a global one. It only marks a Vector2 field.
public partial class MinMaxSliderAttribute : Attribute
{
    public float MinValue;
    public float MaxValue;

    public MinMaxSliderAttribute(float minValue, float maxValue, bool showFields = false)
    {
        MinValue = minValue;
        MaxValue = maxValue;
    }
}

namespace Sirenix.OdinInspector
{
    internal static class NamespaceMarker
    {
    }
}

namespace Sirenix.Utilities
{
    public static partial class ListExtensions
    {
        // Cuts the list to `length` items from the end, or pads it with default values.
        public static void SetLength<T>(this IList<T> list, int length)
        {
            while (list.Count > length)
            {
                list.RemoveAt(list.Count - 1);
            }
            while (list.Count < length)
            {
                list.Add(default);
            }
        }
    }
}
