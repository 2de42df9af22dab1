// Stand-in for UnityEngine.Camera: screen and world points map one to one.
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public static Camera main => FindObjectOfType<Camera>();

        public int cullingMask = -1;
        public RenderTexture targetTexture;

        public Vector3 ScreenToWorldPoint(Vector3 position) => position;
        public Vector3 WorldToScreenPoint(Vector3 position) => position;
    }
}
