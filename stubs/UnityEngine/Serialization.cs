// Stand-in for the engine's serializer: which fields it keeps, their non-null defaults, copies for Instantiate, and JsonUtility over Newtonsoft.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    internal static class Serializer
    {
        /// <summary>
        /// Nested plain classes stop at depth 7 here, while Unity's serializer allows a depth of
        /// 10.
        /// </summary>
        const int MaxDepth = 7;
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();
        static readonly Assembly stubs = typeof(Object).Assembly;

        /// <summary>The fields the engine serializes: public or [SerializeField], not static/readonly/[NonSerialized], of a serializable type.
        /// On the stand-ins' own components the auto-property backing fields count too, so a clone keeps what was set on them.</summary>
        internal static FieldInfo[] Fields(Type type)
        {
            lock (fieldCache)
            {
                if (fieldCache.TryGetValue(type, out FieldInfo[] cached))
                    return cached;
                var list = new List<FieldInfo>();
                for (Type t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component)
                     && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        bool marked = f.IsPublic || f.IsDefined(typeof(SerializeField), false)
                            || (t.Assembly == stubs && typeof(Object).IsAssignableFrom(t) && f.IsDefined(typeof(CompilerGeneratedAttribute), false));
                        if (marked && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && IsSerializable(f.FieldType))
                            list.Add(f);
                    }
                }
                return fieldCache[type] = list.ToArray();
            }
        }

        internal static bool IsSerializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
                return true;
            // Arrays of arrays pass this check, and so do lists of lists at the generic case
            // below; Unity's serializer keeps neither a jagged array nor a nested list.
            if (t.IsArray)
                return t.GetArrayRank() == 1 && IsSerializable(t.GetElementType());
            if (t.IsGenericType)
                return t.GetGenericTypeDefinition() == typeof(List<>) && IsSerializable(t.GetGenericArguments()[0]);
            return !t.IsAbstract && !t.IsInterface && !typeof(Delegate).IsAssignableFrom(t) && t.IsDefined(typeof(SerializableAttribute), false)
                && (t.Namespace == null || !t.Namespace.StartsWith("System"));
        }

        static bool IsPlainClass(Type t) => t.IsClass && t != typeof(string) && !t.IsArray && !t.IsGenericType && !typeof(Object).IsAssignableFrom(t);

        /// <summary>What the engine's serializer leaves in a new object: strings "", arrays and lists empty, [Serializable] classes made; engine object references stay null.</summary>
        internal static void FillNulls(object target) => FillNulls(target, 0);

        static void FillNulls(object target, int depth)
        {
            if (depth > MaxDepth)
                return;
            foreach (FieldInfo f in Fields(target.GetType()))
            {
                Type t = f.FieldType;
                object value = f.GetValue(target);
                if (value == null)
                {
                    if (t == typeof(string))
                        value = "";
                    else if (t.IsArray)
                        value = Array.CreateInstance(t.GetElementType(), 0);
                    else if (t.IsGenericType)
                        value = Activator.CreateInstance(t);
                    else if (IsPlainClass(t) && depth < MaxDepth)
                        value = New(t);
                    else
                        continue;
                    f.SetValue(target, value);
                }
                if (IsPlainClass(t))
                    FillNulls(value, depth + 1);
                else if (value is IList items && !(value is Array a && a.GetType().GetElementType().IsValueType))
                    foreach (object item in items)
                        if (item != null && IsPlainClass(item.GetType()))
                            FillNulls(item, depth + 1);
            }
        }

        static object New(Type t) => t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
            ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);

        /// <summary>Copies the serialized fields of a component to its clone; references into the cloned tree are pointed at the clones.</summary>
        internal static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            (from as ISerializationCallbackReceiver)?.OnBeforeSerialize();
            foreach (FieldInfo f in Fields(from.GetType()))
                f.SetValue(to, Copy(f.GetValue(from), map, 0));
            (to as ISerializationCallbackReceiver)?.OnAfterDeserialize();
        }

        static object Copy(object value, Dictionary<object, object> map, int depth)
        {
            if (value == null)
                return null;
            if (value is Object o)
                return map != null && map.TryGetValue(o, out object clone) ? clone : (Object.Alive(o) ? o : null);
            Type t = value.GetType();
            if (t.IsValueType || value is string)
                return value;
            if (value is Array a)
            {
                Array copy = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++)
                    copy.SetValue(Copy(a.GetValue(i), map, depth), i);
                return copy;
            }
            if (value is IList list)
            {
                var copy = (IList)Activator.CreateInstance(t);
                foreach (object item in list)
                    copy.Add(Copy(item, map, depth));
                return copy;
            }
            if (depth >= MaxDepth)
                return null;
            object obj = New(t);
            (value as ISerializationCallbackReceiver)?.OnBeforeSerialize();
            foreach (FieldInfo f in Fields(t))
                f.SetValue(obj, Copy(f.GetValue(value), map, depth + 1));
            (obj as ISerializationCallbackReceiver)?.OnAfterDeserialize();
            return obj;
        }

        /// <summary>Instantiate of an asset that is not a GameObject or component (a material, a ScriptableObject).</summary>
        internal static Object CloneAsset(Object original)
        {
            if (original is ScriptableObject)
            {
                var so = (ScriptableObject)Activator.CreateInstance(original.GetType(), true);
                CopyFields(original, so, null);
                Engine.SendScriptableObjectMessages(so);
                return so;
            }
            // Other assets get a shallow copy here, so their arrays, lists and class fields stay
            // shared with the original; Unity's Instantiate of such an asset gives an independent
            // copy.
            return (Object)typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(original, null);
        }
    }

    /// <summary>JSON of the engine's serializable fields (public or [SerializeField]; no properties, no dictionaries), through Newtonsoft.Json.</summary>
    public static class JsonUtility
    {
        sealed class FieldsOnly : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType) =>
                Serializer.Fields(objectType).Where(f => !f.IsDefined(typeof(CompilerGeneratedAttribute), false)).Cast<MemberInfo>().ToList();

            static bool HoldsObject(Type t) => typeof(Object).IsAssignableFrom(t) || (t.IsArray && HoldsObject(t.GetElementType()))
                || (t.IsGenericType && HoldsObject(t.GetGenericArguments()[0]));

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty p = base.CreateProperty(member, MemberSerialization.Fields);
                p.Required = Required.Default;
                p.PropertyName = member.Name;
                p.Readable = p.Writable = true;
                p.Ignored = false;
                p.Converter = null;
                p.DefaultValueHandling = DefaultValueHandling.Include;
                p.NullValueHandling = NullValueHandling.Include;
                // References to engine objects are read as asset paths and not written.
                if (HoldsObject(p.PropertyType))
                {
                    // Unity's JsonUtility has no asset-path form for object references. In this
                    // stub, a string is loaded through Resources as the field's type, and such
                    // fields are never written.
                    p.Converter = AssetPaths.Instance;
                    p.ShouldSerialize = _ => false;
                }
                return p;
            }

            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                JsonObjectContract c = base.CreateObjectContract(objectType);
                c.OnDeserializedCallbacks.Add((o, _) => (o as ISerializationCallbackReceiver)?.OnAfterDeserialize());
                c.OnSerializingCallbacks.Add((o, _) => (o as ISerializationCallbackReceiver)?.OnBeforeSerialize());
                return c;
            }
        }

        /// <summary>An engine-object field (or an array or list of them) given as a string is the Resources path of that asset, loaded as the
        /// field's type; a path that loads nothing gives null. Any other value leaves the field as it was.</summary>
        sealed class AssetPaths : JsonConverter
        {
            internal static readonly AssetPaths Instance = new AssetPaths();

            public override bool CanConvert(Type objectType) => true;

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                JToken token = JToken.Load(reader);
                if (token.Type == JTokenType.String)
                    return Resources.Load((string)token, objectType);
                if (!(token is JArray items) || typeof(Object).IsAssignableFrom(objectType))
                    return existingValue;
                Type element = objectType.IsArray ? objectType.GetElementType() : objectType.GetGenericArguments()[0];
                IList list = objectType.IsArray ? Array.CreateInstance(element, items.Count) : (IList)Activator.CreateInstance(objectType);
                for (int i = 0; i < items.Count; i++)
                {
                    Object asset = items[i].Type == JTokenType.String ? Resources.Load((string)items[i], element) : null;
                    if (objectType.IsArray)
                        list[i] = asset;
                    else
                        list.Add(asset);
                }
                return list;
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => throw new NotSupportedException();
        }

        static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            ContractResolver = new FieldsOnly(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            MissingMemberHandling = MissingMemberHandling.Ignore,
            ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
            TypeNameHandling = TypeNameHandling.None,
        };

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        /// <summary>
        /// Unity's FromJson rejects types derived from UnityEngine.Object, such as MonoBehaviour or
        /// ScriptableObject, and points to FromJsonOverwrite instead. This stub does not check the
        /// type, so Newtonsoft.Json builds the object directly.
        /// </summary>
        internal static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json))
                return null;
            object obj = JsonConvert.DeserializeObject(json, type, settings);
            if (obj != null)
                Serializer.FillNulls(obj);
            return obj;
        }

        /// <summary>
        /// This is internal here, while Unity's JsonUtility.FromJsonOverwrite is public, so game
        /// code cannot call it through this stub.
        /// </summary>
        internal static void FromJsonOverwrite(string json, object target)
        {
            JsonConvert.PopulateObject(json, target, settings);
            Serializer.FillNulls(target);
        }
    }
}
