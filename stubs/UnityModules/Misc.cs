// Stand-in for small Unity modules the game imports: UnityEngine.U2D.Animation's SpriteResolver
// (keeps the category and label set on it; there are no sprite libraries here to swap sprites
// from), and namespaces the game imports without using anything in them
// (UnityEngine.Rendering, UnityEngine.Animations), each with one blank type, and GraphicsBuffer,
// which two files import with `using static` and use nothing of.
namespace UnityEngine
{
    public sealed class GraphicsBuffer { }
}

namespace UnityEngine.U2D.Animation
{
    public sealed class SpriteResolver : MonoBehaviour
    {
        [SerializeField] string m_Category = "";
        [SerializeField] string m_Label = "";

        public bool SetCategoryAndLabel(string category, string label)
        {
            m_Category = category ?? "";
            m_Label = label ?? "";
            return true;
        }

        public string GetCategory() => m_Category;
        public string GetLabel() => m_Label;
    }
}

namespace UnityEngine.Rendering
{
    public sealed class SortingGroup : Behaviour { }
}

namespace UnityEngine.Animations
{
    [System.Flags]
    public enum Axis { None = 0, X = 1, Y = 2, Z = 4 }
}
