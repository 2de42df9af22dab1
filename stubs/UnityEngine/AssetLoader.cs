// Stand-in for Unity's asset loading (used by Resources.Load and Addressables): an asset is the
// JSON file Data/<key>.json next to the running program, read with Newtonsoft.Json into a new T
// ("$type" names the class of a [SerializeReference] value); private [SerializeField] fields are
// read as well as public members. GameObjects it creates are assets.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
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
        };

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
