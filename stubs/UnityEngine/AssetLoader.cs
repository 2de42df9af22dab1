// Stand-in for Unity's asset loading (used by Resources.Load and Addressables): an asset is the
// JSON file Data/<key>.json next to the running program, read with Newtonsoft.Json into a new T
// ("$type" names the class of a [SerializeReference] value); private [SerializeField] fields are
// read as well as public members. GameObjects it creates are assets.
// A GameObject value (a prefab) is written {"name", "tag", "layer", "active", "components":
// [{"$type": "SkillEffectView, Game", ...its fields}], "children": [...]}; listing a
// "UnityEngine.Transform, Stubs" component names the object's own transform. A GameObject or
// component may carry "$id", and a field inside the same prefab points at it with {"$ref": id}:
// ids are looked up in the prefab being read first, then in the prefabs around it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using UnityEngine.StandIn;

namespace UnityEngine
{
    internal static class AssetLoader
    {
        static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto,
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ContractResolver = new SerializedFieldResolver(),
            Converters = { new PrefabConverter() },
            ReferenceResolverProvider = () => new ScopedReferences(),
        };

        // "$id"/"$ref" names, one scope per prefab being read.
        sealed class ScopedReferences : IReferenceResolver
        {
            readonly List<Dictionary<string, object>> _scopes = new List<Dictionary<string, object>> { new Dictionary<string, object>() };

            public void Push() => _scopes.Add(new Dictionary<string, object>());
            public void Pop() => _scopes.RemoveAt(_scopes.Count - 1);

            public object ResolveReference(object context, string reference)
            {
                for (int i = _scopes.Count - 1; i >= 0; i--)
                    if (_scopes[i].TryGetValue(reference, out var value)) return value;
                throw new JsonSerializationException("No \"$id\": \"" + reference + "\" in the prefab.");
            }

            public void AddReference(object context, string reference, object value) => _scopes[_scopes.Count - 1][reference] = value;
            public string GetReference(object context, object value) => null;
            public bool IsReferenced(object context, object value) => false;
        }

        // Builds a prefab: every object and component first, then the components' fields, so a
        // field can point at any part of the prefab.
        sealed class PrefabConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType) => objectType == typeof(GameObject);
            public override bool CanWrite => false;
            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => throw new NotSupportedException();

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                var token = JToken.ReadFrom(reader);
                if (token.Type == JTokenType.Null) return null;
                var refs = (ScopedReferences)serializer.ReferenceResolver;
                var json = (JObject)token;
                if (json.TryGetValue("$ref", out var r)) return refs.ResolveReference(serializer, (string)r);

                refs.Push();
                try
                {
                    var fields = new List<(Component, JObject)>();
                    var root = Build(json, null, serializer, refs, fields);
                    foreach (var (component, body) in fields)
                        using (var bodyReader = body.CreateReader()) serializer.Populate(bodyReader, component);
                    return root;
                }
                finally { refs.Pop(); }
            }

            static GameObject Build(JObject json, Transform parent, JsonSerializer serializer, ScopedReferences refs, List<(Component, JObject)> fields)
            {
                var go = new GameObject((string)json["name"] ?? "GameObject");
                if (json["tag"] != null) go.tag = (string)json["tag"];
                if (json["layer"] != null) go.layer = (int)json["layer"];
                if (json["active"] != null) go.activeSelfValue = (bool)json["active"];
                if (json["$id"] != null) refs.AddReference(serializer, (string)json["$id"], go);
                if (parent != null) { go.transform.parentValue = parent; parent.children.Add(go.transform); }
                if (json["components"] is JArray components)
                    foreach (JObject c in components)
                    {
                        string typeName = (string)c["$type"] ?? throw new JsonSerializationException("A component needs \"$type\".");
                        int comma = typeName.IndexOf(',');
                        var type = comma < 0 ? serializer.SerializationBinder.BindToType(null, typeName)
                            : serializer.SerializationBinder.BindToType(typeName.Substring(comma + 1).Trim(), typeName.Substring(0, comma).Trim());
                        var component = go.AddComponent(type);
                        if (c["$id"] != null) refs.AddReference(serializer, (string)c["$id"], component);
                        var body = (JObject)c.DeepClone();
                        body.Remove("$type");
                        body.Remove("$id");
                        fields.Add((component, body));
                    }
                if (json["children"] is JArray children)
                    foreach (JObject child in children) Build(child, go.transform, serializer, refs, fields);
                return go;
            }
        }

        sealed class SerializedFieldResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                var members = base.GetSerializableMembers(objectType);
                var names = new HashSet<string>();
                foreach (var m in members) names.Add(m.Name);
                for (var t = objectType; t != null && t != typeof(object); t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if ((f.IsDefined(typeof(SerializeField), true) || f.IsDefined(typeof(SerializeReference), true)) && names.Add(f.Name))
                            members.Add(f);
                return members;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var p = base.CreateProperty(member, memberSerialization);
                if (member is FieldInfo f && !f.IsPublic) { p.Readable = true; p.Writable = true; }
                return p;
            }
        }

        /// <summary>The asset under key, or null when there is none.</summary>
        internal static T Load<T>(string key)
        {
            string path = Path.Combine(AppContext.BaseDirectory, "Data", key + ".json");
            if (!File.Exists(path)) return default;
            var asset = Player.Asset(() => JsonConvert.DeserializeObject<T>(File.ReadAllText(path), Settings));
            if (asset is Object o && string.IsNullOrEmpty(o.name)) o.name = Path.GetFileName(key);
            return asset;
        }
    }
}
