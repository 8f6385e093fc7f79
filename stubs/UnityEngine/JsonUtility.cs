// Stand-in for the Unity engine: JsonUtility handed on to Newtonsoft.Json with Unity's field rules.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    /// <summary>
    /// Fields only: public ones and [SerializeField] private ones (base classes included), no
    /// properties. ISerializationCallbackReceiver is called. A field holding an engine object
    /// (Sprite, GameObject, a component...) reads a string as a Resources path (art comes back as
    /// a placeholder); a ScriptableObject field may also be an inline JSON object.
    /// </summary>
    public static class JsonUtility
    {
        static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            ContractResolver = new UnityContractResolver(),
            Converters = { new UnityObjectConverter() },
            ObjectCreationHandling = ObjectCreationHandling.Replace
        };

        public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return type.IsValueType ? Activator.CreateInstance(type) : null;
            // Unity's FromJson rejects ScriptableObject types like other engine objects and points
            // to FromJsonOverwrite; here a new instance is created and filled instead.
            if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                ScriptableObject so = ScriptableObject.CreateInstance(type);
                FromJsonOverwrite(json, so);
                return so;
            }
            if (typeof(Object).IsAssignableFrom(type))
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            return JsonConvert.DeserializeObject(json, type, Settings);
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            using (var reader = new JsonTextReader(new StringReader(json)))
                JsonSerializer.Create(Settings).Populate(reader, objectToOverwrite);
        }

        sealed class UnityContractResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                var members = new List<MemberInfo>();
                for (Type t = objectType; t != null && t != typeof(object); t = t.BaseType)
                {
                    var own = new List<MemberInfo>();
                    // Fields are picked by access and attributes only, not by type, so a public
                    // Dictionary field is read and written here although Unity's serializer skips
                    // dictionaries.
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (Cloner.IsUnitySerialized(f)) own.Add(f);
                    members.InsertRange(0, own);
                }
                return members;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty p = base.CreateProperty(member, memberSerialization);
                p.Readable = true;
                p.Writable = true;
                return p;
            }

            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                JsonObjectContract c = base.CreateObjectContract(objectType);
                // Like the engine, a class with only parameterized constructors is made without calling one.
                if (c.DefaultCreator == null && !objectType.IsAbstract && !objectType.IsInterface)
                    c.DefaultCreator = () => System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(objectType);
                if (typeof(ISerializationCallbackReceiver).IsAssignableFrom(objectType))
                {
                    c.OnSerializingCallbacks.Add((o, ctx) => ((ISerializationCallbackReceiver)o).OnBeforeSerialize());
                    c.OnDeserializedCallbacks.Add((o, ctx) => ((ISerializationCallbackReceiver)o).OnAfterDeserialize());
                }
                return c;
            }
        }

        sealed class UnityObjectConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType) { return typeof(Object).IsAssignableFrom(objectType); }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                JToken token = JToken.Load(reader);
                if (token.Type == JTokenType.String)
                {
                    string path = (string)token;
                    if (typeof(Component).IsAssignableFrom(objectType))
                    {
                        GameObject go = Resources.Load<GameObject>(path);
                        if (go == null) return null;
                        return go.GetComponent(objectType) ?? go.AddComponent(objectType);
                    }
                    return Resources.Load(path, objectType);
                }
                if (token.Type == JTokenType.Object && typeof(ScriptableObject).IsAssignableFrom(objectType) && !objectType.IsAbstract)
                {
                    ScriptableObject so = ScriptableObject.CreateInstance(objectType);
                    using (JsonReader r = token.CreateReader()) serializer.Populate(r, so);
                    return so;
                }
                // Any other token, including the {"instanceID": n} object Unity itself writes for
                // a reference, reads as null.
                return null;
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                Object o = (Object)value;
                if (writer.Path.Length > 0)
                {
                    // A nested engine object is written as its name, where Unity writes an
                    // {"instanceID": n} object.
                    if (o == null) writer.WriteNull(); else writer.WriteValue(o.name);
                    return;
                }
                // The root object itself: write its fields.
                var contract = (JsonObjectContract)serializer.ContractResolver.ResolveContract(value.GetType());
                ISerializationCallbackReceiver receiver = value as ISerializationCallbackReceiver;
                if (receiver != null) receiver.OnBeforeSerialize();
                writer.WriteStartObject();
                foreach (JsonProperty p in contract.Properties)
                {
                    writer.WritePropertyName(p.PropertyName);
                    serializer.Serialize(writer, p.ValueProvider.GetValue(value));
                }
                writer.WriteEndObject();
            }
        }
    }
}
