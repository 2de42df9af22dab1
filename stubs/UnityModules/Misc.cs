// Stand-in for small Unity modules the game imports: UnityEngine.U2D.Animation's SpriteResolver
// (there are no sprite libraries here, so setting a category and label swaps nothing), and
// namespaces the game imports without using anything in them (UnityEngine.Rendering,
// UnityEngine.Animations), each with one blank type, and GraphicsBuffer, which two files import
// with `using static` and use nothing of.
namespace UnityEngine
{
    public sealed class GraphicsBuffer { }
}

namespace UnityEngine.U2D.Animation
{
    public sealed class SpriteResolver : MonoBehaviour
    {
        public void SetCategoryAndLabel(string category, string label) { }
    }
}

namespace UnityEngine.Rendering
{
    public sealed class SortingGroup : Behaviour { }
}

namespace UnityEngine.Animations
{
    public enum Axis { }
}
