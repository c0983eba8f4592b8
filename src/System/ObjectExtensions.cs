using System;
using System.ArrayExtensions;
using System.Collections.Generic;
using System.Reflection;

/// <summary>
/// Deep copy by reflection. Strings, primitives, enums, delegates and UnityEngine.Object references
/// (sprites, prefabs) are shared; every other object is cloned once with its runtime type, so
/// shared references and cycles keep their shape in the copy.
/// </summary>
public static class ObjectExtensions
{
    static readonly MethodInfo cloneMethod = typeof(object).GetMethod("MemberwiseClone", BindingFlags.NonPublic | BindingFlags.Instance);

    public static T Copy<T>(T original)
    {
        return (T)Copy(original, new Dictionary<object, object>(new System.ReferenceEqualityComparer()));
    }

    static object Copy(object original, Dictionary<object, object> visited)
    {
        if (original == null || IsShared(original.GetType()) || original is UnityEngine.Object || original is Delegate)
        {
            return original;
        }
        if (visited.TryGetValue(original, out object copy))
        {
            return copy;
        }
        copy = cloneMethod.Invoke(original, null);
        visited.Add(original, copy);

        Type type = original.GetType();
        if (type.IsArray && !IsShared(type.GetElementType()))
        {
            ((Array)copy).ForEach((array, indices) => array.SetValue(Copy(array.GetValue(indices), visited), indices));
        }
        // Private fields of a base class are listed only on the class that declares them.
        for (; type != null; type = type.BaseType)
        {
            foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (!IsShared(field.FieldType))
                {
                    field.SetValue(copy, Copy(field.GetValue(copy), visited));
                }
            }
        }
        return copy;
    }

    static bool IsShared(Type type)
    {
        return type.IsPrimitive || type.IsEnum || type == typeof(string);
    }
}
