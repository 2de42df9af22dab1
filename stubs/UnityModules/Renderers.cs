// Stand-in for UnityEngine's renderers (Renderer, SpriteRenderer, SpriteMask, LineRenderer,
// TrailRenderer): nothing is drawn; they hold the values the game sets and reads. A renderer's
// world bounds are its sprite's bounds carried through its transform.
using System;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class Renderer : Component
    {
        [SerializeField] bool m_Enabled = true;
        [SerializeField] Material m_SharedMaterial;
        [SerializeField] int m_SortingOrder;
        [NonSerialized] bool _ownMaterial;

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public int sortingOrder { get => m_SortingOrder; set => m_SortingOrder = value; }
        public Material sharedMaterial { get => m_SharedMaterial; set { m_SharedMaterial = value; _ownMaterial = false; } }

        // Reading material gives the renderer its own copy of the shared material, once.
        public Material material
        {
            get
            {
                if (!_ownMaterial)
                {
                    m_SharedMaterial = m_SharedMaterial != null ? new Material(m_SharedMaterial) : new Material();
                    _ownMaterial = true;
                }
                return m_SharedMaterial;
            }
            set { m_SharedMaterial = value; _ownMaterial = true; }
        }

        /// <summary>
        /// Only the two opposite corners are carried through the transform, so under rotation this
        /// box can be smaller than Unity's, whose world bounds enclose the whole rotated shape.
        /// </summary>
        public Bounds bounds => WorldBounds(LocalBounds);

        internal virtual Bounds LocalBounds => new Bounds(Vector3.zero, Vector3.zero);

        Bounds WorldBounds(Bounds local)
        {
            var t = transform;
            if (t == null) return local;
            Vector3 a = t.TransformPoint(local.min), b = t.TransformPoint(local.max);
            var min = new Vector3(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Min(a.z, b.z));
            var max = new Vector3(Math.Max(a.x, b.x), Math.Max(a.y, b.y), Math.Max(a.z, b.z));
            return new Bounds((min + max) * 0.5f, max - min);
        }
    }

    public sealed class SpriteRenderer : Renderer
    {
        [SerializeField] Sprite m_Sprite;
        [SerializeField] Color m_Color = Color.white;

        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
        public Color color { get => m_Color; set => m_Color = value; }

        internal override Bounds LocalBounds => m_Sprite != null ? m_Sprite.bounds : base.LocalBounds;
    }

    public sealed class SpriteMask : Renderer
    {
        [SerializeField] Sprite m_Sprite;
        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }

        internal override Bounds LocalBounds => m_Sprite != null ? m_Sprite.bounds : base.LocalBounds;
    }

    public sealed class LineRenderer : Renderer
    {
        [SerializeField] bool m_Loop;
        /// <summary>
        /// A blank line renderer here has no positions, unlike Unity's, which starts with two.
        /// </summary>
        [SerializeField] Vector3[] m_Positions = new Vector3[0];

        public bool loop { get => m_Loop; set => m_Loop = value; }

        public int positionCount
        {
            get => m_Positions.Length;
            set => Array.Resize(ref m_Positions, Math.Max(0, value));
        }

        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= m_Positions.Length)
            {
                Debug.LogError("LineRenderer.SetPosition: no position " + index + " among " + m_Positions.Length + ".");
                return;
            }
            m_Positions[index] = position;
        }
    }

    public sealed class TrailRenderer : Renderer
    {
        // The trail's points are not kept here, so clearing them has nothing to remove.
        public void Clear() { }
    }
}
