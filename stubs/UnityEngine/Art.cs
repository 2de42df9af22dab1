// Stand-in for UnityEngine's art assets (Sprite, Texture, RenderTexture, Material, AudioClip) and
// Gizmos: blank placeholders holding only what the game reads.
namespace UnityEngine
{
    public sealed partial class Sprite
    {
        public Bounds bounds = new Bounds(Vector3.zero, Vector3.one);
        public Vector4 border;
    }

    public class Texture : Object { }
    public class RenderTexture : Texture { }

    // Nothing is drawn and nothing reads a shader property back, so setting one keeps nothing.
    public class Material : Object
    {
        public Material() { }
        public Material(Material source) { if (source != null) name = source.name; }
        public void SetFloat(string name, float value) { }
        public void SetColor(string name, Color value) { }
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
