// Stand-in for Unity's serialization as used by Instantiate and new components: field defaults and deep clones.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace UnityEngine
{
    internal static class Clone
    {
        sealed class RefEq : IEqualityComparer<Object>
        {
            public bool Equals(Object a, Object b) => ReferenceEquals(a, b);
            public int GetHashCode(Object o) => RuntimeHelpers.GetHashCode(o);
        }

        const int MaxDepth = 10;
        static readonly object Skip = new object();
        static readonly Assembly stubs = typeof(Object).Assembly;
        static readonly Dictionary<Type, FieldInfo[]> copyCache = new Dictionary<Type, FieldInfo[]>();
        static readonly Dictionary<Type, FieldInfo[]> initCache = new Dictionary<Type, FieldInfo[]>();
        static readonly HashSet<Type> coreTypes = new HashSet<Type>
        {
            typeof(object), typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform), typeof(ScriptableObject), typeof(ValueType)
        };

        static bool IsSystem(Type t) => t.Assembly == typeof(object).Assembly || (t.Namespace ?? "").StartsWith("System") || (t.Namespace ?? "").StartsWith("Newtonsoft");

        static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

        static bool IsSerializableClassOrStruct(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || typeof(Delegate).IsAssignableFrom(t))
            {
                return false;
            }
            if (t.IsInterface || t.IsAbstract || IsSystem(t) || t.IsArray || t.IsPointer)
            {
                return false;
            }
            return t.IsDefined(typeof(SerializableAttribute), false) || typeof(Events.UnityEventBase).IsAssignableFrom(t)
                || (t.Assembly == stubs && (t.IsValueType || t.Name == "AnimationCurve" || t.Name == "Gradient"));
        }

        // Whether Unity would serialize a field of this type.
        static bool SerializableType(Type t, bool element = false)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal) || typeof(Object).IsAssignableFrom(t))
            {
                return true;
            }
            if (t.IsArray || IsList(t))
            {
                return !element && (!t.IsArray || t.GetArrayRank() == 1) && SerializableType(t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0], true);
            }
            return IsSerializableClassOrStruct(t);
        }

        static bool IsSerialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsNotSerialized)
            {
                return false;
            }
            if (f.IsDefined(typeof(SerializeReference), true))
            {
                return true;
            }
            return (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && SerializableType(f.FieldType);
        }

        static FieldInfo[] Fields(Type type, bool forCopy)
        {
            Dictionary<Type, FieldInfo[]> cache = forCopy ? copyCache : initCache;
            if (cache.TryGetValue(type, out FieldInfo[] r))
            {
                return r;
            }
            List<FieldInfo> l = new List<FieldInfo>();
            for (Type t = type; t != null && !coreTypes.Contains(t); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (t.Assembly == stubs ? forCopy && !f.IsLiteral && !f.IsInitOnly : IsSerialized(f))
                    {
                        l.Add(f);
                    }
                }
            }
            return cache[type] = l.ToArray();
        }

        static object New(Type t)
        {
            try
            {
                return Activator.CreateInstance(t, true);
            }
            catch (MissingMethodException)
            {
                return FormatterServices.GetUninitializedObject(t);
            }
        }

        static readonly Dictionary<Type, bool> plainStructs = new Dictionary<Type, bool>();

        // A struct of primitives only is copied by boxing alone.
        static bool Plain(Type t)
        {
            if (!plainStructs.TryGetValue(t, out bool p))
            {
                p = Array.TrueForAll(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic), f => f.FieldType.IsPrimitive || f.FieldType.IsEnum);
                plainStructs[t] = p;
            }
            return p;
        }

        internal static void InitFields(object obj) => InitFields(obj, 0, new List<Type>());

        // Leaves new serialized fields as Unity's loader does: "" strings, empty lists/arrays, new [Serializable] instances.
        static void InitFields(object obj, int depth, List<Type> stack)
        {
            foreach (FieldInfo f in Fields(obj.GetType(), false))
            {
                Type ft = f.FieldType;
                if (f.IsDefined(typeof(SerializeReference), true) || typeof(Object).IsAssignableFrom(ft))
                {
                    continue;
                }
                object v = f.GetValue(obj);
                if (v == null)
                {
                    if (ft == typeof(string))
                    {
                        v = "";
                    }
                    else if (ft.IsArray)
                    {
                        v = Array.CreateInstance(ft.GetElementType(), 0);
                    }
                    else if (IsList(ft))
                    {
                        v = Activator.CreateInstance(ft);
                    }
                    else if (!ft.IsValueType && depth < MaxDepth && !stack.Contains(ft))
                    {
                        try
                        {
                            v = New(ft);
                        }
                        catch (Exception e)
                        {
                            Debug.LogException(e);
                            continue;
                        }
                        // Pushing the type stops recursion the first time a type repeats, so a
                        // field of a class's own type stays null. Unity's loader instead keeps
                        // creating nested instances down to its depth limit of 10 and warns that
                        // the limit was exceeded.
                        stack.Add(ft);
                        InitFields(v, depth + 1, stack);
                        stack.RemoveAt(stack.Count - 1);
                    }
                    f.SetValue(obj, v);
                }
                else if (!(v is string) && !(v is IList) && !ft.IsPrimitive && !ft.IsEnum && ft.Assembly != stubs && depth < MaxDepth && !stack.Contains(ft))
                {
                    stack.Add(ft);
                    InitFields(v, depth + 1, stack);
                    stack.RemoveAt(stack.Count - 1);
                    if (ft.IsValueType)
                    {
                        f.SetValue(obj, v);
                    }
                }
            }
        }

        internal static void CopyObject(object src, object dst, Dictionary<Object, Object> map) => CopyFields(src, dst, map, 0);

        static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth)
        {
            foreach (FieldInfo f in Fields(src.GetType(), true))
            {
                object v = f.GetValue(src);
                bool stub = f.DeclaringType.Assembly == stubs;
                bool byRef = f.IsDefined(typeof(SerializeReference), true);
                if (v == null)
                {
                    if (stub || byRef || typeof(Object).IsAssignableFrom(f.FieldType))
                    {
                        f.SetValue(dst, null);
                    }
                    continue;
                }
                // Each [SerializeReference] value is deep-cloned on its own, so two such fields
                // that share one object in the source get two separate copies in the clone; Unity
                // keeps shared managed references shared within the same host object.
                object c = CloneValue(v, map, depth, byRef);
                if (!ReferenceEquals(c, Skip))
                {
                    f.SetValue(dst, c);
                }
            }
        }

        static object CloneValue(object v, Dictionary<Object, Object> map, int depth, bool deep)
        {
            if (v == null)
            {
                return null;
            }
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || v is decimal)
            {
                return v;
            }
            if (v is Object o)
            {
                return map != null && map.TryGetValue(o, out Object n) ? n : o;
            }
            if (v is Delegate d)
            {
                return Remap(d, map);
            }
            if (depth > MaxDepth)
            {
                return Skip;
            }
            if (v is Array a && t.GetArrayRank() == 1)
            {
                Array r = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++)
                {
                    object e = CloneValue(a.GetValue(i), map, depth + 1, deep);
                    r.SetValue(ReferenceEquals(e, Skip) ? a.GetValue(i) : e, i);
                }
                return r;
            }
            if (IsList(t))
            {
                IList src = (IList)v, r = (IList)Activator.CreateInstance(t);
                foreach (object e in src)
                {
                    object c = CloneValue(e, map, depth + 1, deep);
                    r.Add(ReferenceEquals(c, Skip) ? e : c);
                }
                return r;
            }
            if (t.IsValueType)
            {
                if (Plain(t))
                {
                    return v;
                }
                CopyFields(v, v, map, depth + 1);
                return v;
            }
            if (deep || IsSerializableClassOrStruct(t) || typeof(Events.UnityEventBase).IsAssignableFrom(t))
            {
                object n = New(t);
                CopyFields(v, n, map, depth + 1);
                return n;
            }
            return Skip;
        }

        static Delegate Remap(Delegate d, Dictionary<Object, Object> map)
        {
            if (map == null)
            {
                return d;
            }
            Delegate r = null;
            foreach (Delegate part in d.GetInvocationList())
            {
                Delegate p = part;
                if (part.Target is Object o && map.TryGetValue(o, out Object n))
                {
                    try
                    {
                        p = Delegate.CreateDelegate(part.GetType(), n, part.Method);
                    }
                    catch (ArgumentException)
                    {
                    }
                }
                r = Delegate.Combine(r, p);
            }
            return r;
        }

        // Instantiate
        internal static Object Instantiate(Object original, Transform parent, bool worldSpace, Vector3? pos, Quaternion? rot)
        {
            if (!Object.Alive(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            if (original is ScriptableObject so)
            {
                return Runtime.CreateScriptable(so.GetType(), so);
            }
            GameObject src = original as GameObject ?? (original as Component)?.go;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>(new RefEq());
            if (src is null)
            {
                Object n = (Object)New(original.GetType());
                map[original] = n;
                CopyObject(original, n, map);
                n.name = original.name + "(Clone)";
                return n;
            }
            Runtime.BeginBuild();
            try
            {
                GameObject root = CloneTree(src, null, map);
                foreach (KeyValuePair<Object, Object> kv in new List<KeyValuePair<Object, Object>>(map))
                {
                    if (kv.Key is Component)
                    {
                        CopyObject(kv.Key, kv.Value, map);
                    }
                }
                root.name = src.name + "(Clone)";
                Transform rt = root.transform, st = src.transform;
                if (pos.HasValue)
                {
                    if (!(parent is null))
                    {
                        rt.SetParent(parent, false);
                    }
                    rt.position = pos.Value;
                    rt.rotation = rot.Value;
                }
                else if (!(parent is null) && !worldSpace)
                {
                    rt.SetParent(parent, false);
                }
                else
                {
                    rt.localPosition = st.position;
                    rt.localRotation = st.rotation;
                    if (!(parent is null))
                    {
                        rt.SetParent(parent, true);
                    }
                }
                return map[original];
            }
            finally
            {
                Runtime.EndBuild();
            }
        }

        static GameObject CloneTree(GameObject src, Transform parent, Dictionary<Object, Object> map)
        {
            GameObject g = new GameObject(src.name);
            g.selfActive = src.selfActive;
            g.tag = src.tag;
            g.layer = src.layer;
            g.isStatic = src.isStatic;
            g.hideFlags = src.hideFlags;
            map[src] = g;
            Transform st = src.transform;
            Transform t = st.GetType() == typeof(Transform) ? g.transform : (Transform)Runtime.AddComponent(g, st.GetType());
            map[st] = t;
            t.localPosition = st.localPosition;
            t.localRotation = st.localRotation;
            t.localScale = st.localScale;
            if (!(parent is null))
            {
                t.parentT = parent;
                parent.children.Add(t);
            }
            foreach (Component c in src.comps.ToArray())
            {
                if (!(c is Transform) && !c.destroyed)
                {
                    map[c] = Runtime.CreateComponent(g, c.GetType(), (c as Behaviour)?.enabledFlag ?? true);
                }
            }
            foreach (Transform ch in st.children)
            {
                CloneTree(ch.go, t, map);
            }
            return g;
        }
    }
}
