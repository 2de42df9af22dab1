// Stand-in for UnityEngine's Animator: no animation is played, so the parameters and layer
// weights the game sets are read by nothing and not kept. Its layers are named by the controller
// (m_LayerNames, which an asset may set); a blank animator has only the base layer.
using System;

namespace UnityEngine
{
    public sealed class Animator : Behaviour
    {
        [SerializeField] string[] m_LayerNames = { "Base Layer" };

        public float speed { get; set; } = 1f;

        public int layerCount => m_LayerNames.Length;

        public int GetLayerIndex(string layerName) => Array.IndexOf(m_LayerNames, layerName);

        public void SetLayerWeight(int layerIndex, float weight) { }
        public void SetTrigger(string name) { }
        public void SetBool(string name, bool value) { }
        public void SetInteger(string name, int value) { }
    }
}
