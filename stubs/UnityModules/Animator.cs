// Stand-in for UnityEngine's Animator: no animation is played; it keeps the parameters, layer
// weights and speed the game sets. Its layers are named by the controller (m_LayerNames, which
// an asset may set); a blank animator has only the base layer.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Animator : Behaviour
    {
        [SerializeField] string[] m_LayerNames = { "Base Layer" };
        [NonSerialized] float[] _layerWeights;
        [NonSerialized] readonly Dictionary<string, object> _parameters = new Dictionary<string, object>();
        [NonSerialized] readonly HashSet<string> _triggers = new HashSet<string>();

        public float speed { get; set; } = 1f;

        public int layerCount => m_LayerNames.Length;

        public int GetLayerIndex(string layerName) => Array.IndexOf(m_LayerNames, layerName);

        public void SetLayerWeight(int layerIndex, float weight)
        {
            if (layerIndex < 0 || layerIndex >= m_LayerNames.Length) return;
            if (_layerWeights == null || _layerWeights.Length != m_LayerNames.Length)
            {
                _layerWeights = new float[m_LayerNames.Length];
                if (_layerWeights.Length > 0) _layerWeights[0] = 1f;
            }
            _layerWeights[layerIndex] = weight;
        }

        public void SetTrigger(string name) => _triggers.Add(name);
        public void SetBool(string name, bool value) => _parameters[name] = value;
        public void SetInteger(string name, int value) => _parameters[name] = value;
    }
}
