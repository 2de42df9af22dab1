// Stand-in for the Unity engine (UnityEngine): the class declarations that the other stand-in
// files extend (all partial). Members live in the files beside this one.
namespace UnityEngine
{
    public partial class Object { }
    public partial class Component : Object { }
    public partial class Behaviour : Component { }
    public partial class MonoBehaviour : Behaviour { }
    public sealed partial class GameObject : Object { }
    public partial class Transform : Component { }
    public sealed partial class RectTransform : Transform { }
    public partial class ScriptableObject : Object { }
    public partial struct Vector2 { }
    public partial struct Vector3 { }
    public partial struct Color { }
    public sealed partial class Sprite : Object { }
}
