// Stand-in for Unity's UnityEngine.JsonUtility (the Unity engine can't be had here), built on Newtonsoft.Json with Unity's field rules.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static partial class JsonUtility
    {
        static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            ContractResolver = new UnityFieldContractResolver(),
            DateParseHandling = DateParseHandling.None,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            NullValueHandling = NullValueHandling.Include,
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            MissingMemberHandling = MissingMemberHandling.Ignore,
            TypeNameHandling = TypeNameHandling.None,
            MetadataPropertyHandling = MetadataPropertyHandling.Ignore,
        };

        static readonly JsonSerializerSettings readSettings = new JsonSerializerSettings
        {
            ContractResolver = settings.ContractResolver,
            DateParseHandling = DateParseHandling.None,
            NullValueHandling = NullValueHandling.Ignore,
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            MissingMemberHandling = MissingMemberHandling.Ignore,
            TypeNameHandling = TypeNameHandling.None,
            MetadataPropertyHandling = MetadataPropertyHandling.Ignore,
        };

        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            Type t = obj.GetType();
            if (t.IsPrimitive || t == typeof(string) || t.IsEnum || typeof(IEnumerable).IsAssignableFrom(t)) return "{}";
            var s = JsonSerializer.Create(settings);
            s.Formatting = prettyPrint ? Formatting.Indented : Formatting.None;
            var sw = new System.IO.StringWriter(System.Globalization.CultureInfo.InvariantCulture);
            using (var w = new JsonTextWriter(sw) { IndentChar = ' ', Indentation = 4 })
            {
                s.Serialize(w, obj, t);
            }
            return sw.ToString();
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        public static object FromJson(string json, Type type)
        {
            if (type == null) throw new ArgumentNullException(nameof(type));
            if (string.IsNullOrEmpty(json)) return null;
            if (typeof(Object).IsAssignableFrom(type))
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + "'.");
            object o = UnityFieldContractResolver.Create(type);
            Overwrite(json, o);
            return o;
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (objectToOverwrite == null) throw new ArgumentNullException(nameof(objectToOverwrite));
            if (string.IsNullOrEmpty(json)) return;
            Overwrite(json, objectToOverwrite);
        }

        static void Overwrite(string json, object o)
        {
            try
            {
                using (var r = new JsonTextReader(new System.IO.StringReader(json)))
                {
                    JsonSerializer.Create(readSettings).Populate(r, o);
                    while (r.Read()) { }
                }
            }
            catch (JsonException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message, e);
            }
            UnityFieldContractResolver.FillNulls(o);
        }
    }

    /// <summary>Unity's serialization rules for Newtonsoft: public or [SerializeField] fields only.</summary>
    internal sealed class UnityFieldContractResolver : DefaultContractResolver
    {
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();
        static readonly Dictionary<Type, bool> recursiveCache = new Dictionary<Type, bool>();

        static bool IsListType(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

        static bool IsUnityStruct(Type t) => t.IsValueType && !t.IsPrimitive && !t.IsEnum && t.Namespace == "UnityEngine";

        static bool IsCustomSerializable(Type t)
        {
            if (t.IsPrimitive || t == typeof(string) || t.IsEnum || t.IsArray || IsListType(t)) return false;
            if (typeof(Object).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract || t.ContainsGenericParameters) return false;
            if (typeof(Delegate).IsAssignableFrom(t) || typeof(IEnumerable).IsAssignableFrom(t) || t.IsPointer) return false;
            if (t.Namespace != null && t.Namespace.StartsWith("System")) return false;
            return IsUnityStruct(t) || t.IsDefined(typeof(SerializableAttribute), false);
        }

        internal static bool IsFieldType(Type t, bool allowCollection = true)
        {
            if (t == typeof(string) || t.IsEnum) return true;
            if (t.IsPrimitive) return t != typeof(IntPtr) && t != typeof(UIntPtr);
            if (allowCollection && t.IsArray && t.GetArrayRank() == 1) return IsFieldType(t.GetElementType(), false);
            if (allowCollection && IsListType(t)) return IsFieldType(t.GetGenericArguments()[0], false);
            return IsCustomSerializable(t);
        }

        /// <summary>The serialized fields of t, base classes first.</summary>
        internal static FieldInfo[] Fields(Type t)
        {
            lock (fieldCache)
            {
                if (fieldCache.TryGetValue(t, out var cached)) return cached;
            }
            var chain = new List<Type>();
            for (Type c = t; c != null && c != typeof(object) && c != typeof(ValueType); c = c.BaseType)
            {
                if (typeof(Object).IsAssignableFrom(c) && c.Namespace != null && c.Namespace.StartsWith("UnityEngine")) break;
                chain.Insert(0, c);
            }
            var list = new List<FieldInfo>();
            bool unityStruct = IsUnityStruct(t);
            foreach (Type c in chain)
            {
                foreach (FieldInfo f in c.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || (f.Attributes & FieldAttributes.NotSerialized) != 0) continue;
                    if (f.IsDefined(typeof(SerializeReference), true)) continue;
                    if (!unityStruct && !f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) continue;
                    // Auto-property backing fields are skipped here even when marked [field:
                    // SerializeField]; Unity serializes those.
                    if (f.Name.Contains("<")) continue;
                    if (!IsFieldType(f.FieldType)) continue;
                    if (list.Any(x => x.Name == f.Name)) continue;
                    list.Add(f);
                }
            }
            var result = list.ToArray();
            lock (fieldCache)
            {
                fieldCache[t] = result;
            }
            return result;
        }

        /// <summary>True when a class field chain of t leads back to t (so nulls there can't be filled).</summary>
        static bool IsRecursive(Type t)
        {
            lock (recursiveCache)
            {
                if (recursiveCache.TryGetValue(t, out bool r)) return r;
                r = Reaches(t, t, new HashSet<Type>());
                recursiveCache[t] = r;
                return r;
            }
        }

        static bool Reaches(Type from, Type target, HashSet<Type> seen)
        {
            foreach (FieldInfo f in Fields(from))
            {
                Type ft = f.FieldType;
                if (ft.IsValueType || ft == typeof(string) || ft.IsArray || IsListType(ft)) continue;
                if (ft == target) return true;
                if (seen.Add(ft) && Reaches(ft, target, seen)) return true;
            }
            return false;
        }

        internal static object Create(Type t)
        {
            if (t.IsValueType) return Activator.CreateInstance(t);
            if (t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                return Activator.CreateInstance(t, true);
            return System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
        }

        /// <summary>What Unity puts in a null serialized field: "", an empty list or array, or a new instance.</summary>
        internal static object DefaultFor(Type t)
        {
            if (t == typeof(string)) return "";
            if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
            if (IsListType(t)) return Activator.CreateInstance(t);
            if (!t.IsValueType && IsCustomSerializable(t) && !IsRecursive(t)) return Create(t);
            return null;
        }

        internal static void FillNulls(object o)
        {
            if (o == null) return;
            foreach (FieldInfo f in Fields(o.GetType()))
            {
                if (f.FieldType.IsValueType || f.GetValue(o) != null) continue;
                object d = DefaultFor(f.FieldType);
                if (d == null) continue;
                f.SetValue(o, d);
                if (!(d is string) && !(d is IEnumerable)) FillNulls(d);
            }
        }

        protected override JsonContract CreateContract(Type objectType)
        {
            if (IsCustomSerializable(objectType) || (!objectType.IsPrimitive && objectType != typeof(string)
                && !objectType.IsArray && !objectType.IsEnum && !typeof(IEnumerable).IsAssignableFrom(objectType)
                && Nullable.GetUnderlyingType(objectType) == null))
            {
                JsonObjectContract c = CreateObjectContract(objectType);
                if (!objectType.IsAbstract && !objectType.IsInterface)
                {
                    c.DefaultCreator = () => Create(objectType);
                    c.DefaultCreatorNonPublic = false;
                }
                c.OnDeserializedCallbacks.Add((obj, ctx) => FillNulls(obj));
                return c;
            }
            return base.CreateContract(objectType);
        }

        protected override List<MemberInfo> GetSerializableMembers(Type objectType)
        {
            return Fields(objectType).Cast<MemberInfo>().ToList();
        }

        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            JsonProperty p = base.CreateProperty(member, memberSerialization);
            var f = (FieldInfo)member;
            p.PropertyName = f.Name;
            p.Ignored = false;
            p.Readable = true;
            p.Writable = true;
            p.ObjectCreationHandling = ObjectCreationHandling.Replace;
            p.ValueProvider = new NullFillingProvider(f);
            return p;
        }

        sealed class NullFillingProvider : IValueProvider
        {
            readonly FieldInfo field;

            public NullFillingProvider(FieldInfo field) { this.field = field; }

            public object GetValue(object target) => field.GetValue(target) ?? DefaultFor(field.FieldType);

            public void SetValue(object target, object value) => field.SetValue(target, value);
        }
    }
}
