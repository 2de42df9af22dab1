// Stand-in for UnityEngine's art assets (Sprite, Texture, RenderTexture, Material, AudioClip) and
// Gizmos: blank placeholders holding only what the game reads.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed partial class Sprite
    {
        public Bounds bounds = new Bounds(Vector3.zero, Vector3.one);
        public Vector4 border;
    }

    public class Texture : Object { }
    public class RenderTexture : Texture { }

    public class Material : Object
    {
        // Shader properties set by name; a copy made from another material starts with its values.
        readonly Dictionary<string, object> _properties = new Dictionary<string, object>();
        public Material() { }
        public Material(Material source) { if (source != null) { name = source.name; foreach (var kv in source._properties) _properties[kv.Key] = kv.Value; } }
        public void SetFloat(string name, float value) => _properties[name] = value;
        public void SetColor(string name, Color value) => _properties[name] = value;
    }

    public sealed class AudioClip : Object
    {
        public float length;
        public bool LoadAudioData() => true;
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }
}
