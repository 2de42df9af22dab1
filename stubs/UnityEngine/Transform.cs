// Stand-in for UnityEngine.Transform and RectTransform: the parent/child hierarchy with sibling
// order, local position/rotation/scale composed into world values, and a RectTransform's anchors,
// pivot and size giving its rect (no layout system).
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public partial class Transform
    {
        internal Transform parentValue;
        internal readonly List<Transform> children = new List<Transform>();
        internal Vector3 localPositionValue = Vector3.zero;
        Quaternion _localRotation = Quaternion.identity;
        Vector3 _localScale = Vector3.one;

        public Transform parent { get => parentValue; set => SetParent(value, true); }
        public Transform root { get { var t = this; while (t.parentValue != null) t = t.parentValue; return t; } }
        public int childCount => children.Count;

        public Transform GetChild(int index)
        {
            // An index out of range throws ArgumentOutOfRangeException from the list in this stub.
            // Unity throws a UnityException ("Transform child out of bounds").
            return children[index];
        }

        public void SetAsLastSibling()
        {
            // A root transform stays where it is in this stub. Unity moves a root object to the
            // end of its scene's root order.
            if (parentValue == null) return;
            parentValue.children.Remove(this);
            parentValue.children.Add(this);
        }

        public bool IsChildOf(Transform parent)
        {
            for (var t = this; t != null; t = t.parentValue) if (t == parent) return true;
            return false;
        }

        // Finds a descendant by a path of child names separated by '/'.
        public Transform Find(string n)
        {
            var t = this;
            foreach (var part in n.Split('/'))
            {
                Transform next = null;
                foreach (var child in t.children) if (child.name == part) { next = child; break; }
                if (next == null) return null;
                t = next;
            }
            return t;
        }

        public void SetParent(Transform p) => SetParent(p, true);

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (ReferenceEquals(p, parentValue)) return;
            if (p != null && p.IsChildOf(this)) { Debug.LogError("Cannot make a Transform a child of itself or of its descendants."); return; }
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            parentValue?.children.Remove(this);
            parentValue = p;
            p?.children.Add(this);
            if (worldPositionStays)
            {
                rotation = rot;
                var ps = p != null ? p.lossyScale : Vector3.one;
                localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
                position = pos;
            }
            Player.RefreshActivation(gameObject);
        }

        // ---- placement ----
        public virtual Vector3 localPosition { get => localPositionValue; set => localPositionValue = value; }
        public Quaternion localRotation { get => _localRotation; set => _localRotation = value; }
        public Vector3 localScale { get => _localScale; set => _localScale = value; }

        public Vector3 position
        {
            get => parentValue == null ? localPosition : parentValue.TransformPoint(localPosition);
            set => localPosition = parentValue == null ? value : parentValue.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parentValue == null ? _localRotation : parentValue.rotation * _localRotation;
            set => _localRotation = parentValue == null ? value : Quaternion.Inverse(parentValue.rotation) * value;
        }

        internal Vector3 lossyScale
        {
            get
            {
                var s = _localScale;
                for (var t = parentValue; t != null; t = t.parentValue) s = Mul(s, t._localScale);
                return s;
            }
        }

        public Vector3 right => rotation * Vector3.right;

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            this.rotation = rotation;
            this.position = position;
        }

        public void Rotate(Vector3 eulers) => _localRotation = _localRotation * Quaternion.Euler(eulers);
        public void Translate(Vector3 translation) => position = position + rotation * translation;

        public Vector3 TransformPoint(Vector3 p)
        {
            var q = localPosition + _localRotation * Mul(_localScale, p);
            return parentValue == null ? q : parentValue.TransformPoint(q);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var q = parentValue == null ? p : parentValue.InverseTransformPoint(p);
            return DivScale(Quaternion.Inverse(_localRotation) * (q - localPosition));
        }

        public Vector3 TransformVector(float x, float y, float z) => TransformVector(new Vector3(x, y, z));
        public Vector3 TransformVector(Vector3 v)
        {
            var q = _localRotation * Mul(_localScale, v);
            return parentValue == null ? q : parentValue.TransformVector(q);
        }

        public Vector3 InverseTransformVector(Vector3 v)
        {
            var q = parentValue == null ? v : parentValue.InverseTransformVector(v);
            return DivScale(Quaternion.Inverse(_localRotation) * q);
        }

        internal virtual void CopyPlacementFrom(Transform other)
        {
            localPositionValue = other.localPositionValue;
            _localRotation = other._localRotation;
            _localScale = other._localScale;
        }

        Vector3 DivScale(Vector3 v) => new Vector3(Div(v.x, _localScale.x), Div(v.y, _localScale.y), Div(v.z, _localScale.z));
        static Vector3 Mul(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        static float Div(float a, float b) => b == 0f ? 0f : a / b;
    }

    public sealed partial class RectTransform
    {
        public enum Axis { Horizontal, Vertical }

        Vector2 _anchorMin = new Vector2(0.5f, 0.5f), _anchorMax = new Vector2(0.5f, 0.5f), _pivot = new Vector2(0.5f, 0.5f);
        Vector2 _anchoredPosition = Vector2.zero;

        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);
        public Vector2 anchoredPosition { get => _anchoredPosition; set => _anchoredPosition = value; }

        // Changing anchors or pivot keeps anchoredPosition, as the inspector fields do.
        public Vector2 anchorMin { get => _anchorMin; set => _anchorMin = value; }
        public Vector2 anchorMax { get => _anchorMax; set => _anchorMax = value; }
        public Vector2 pivot { get => _pivot; set => _pivot = value; }

        Vector2 ParentSize => parentValue is RectTransform p ? p.rect.size : Vector2.zero;

        // The point of the parent's rect the anchors and pivot refer to, in the parent's space.
        Vector2 AnchorReference
        {
            get
            {
                if (!(parentValue is RectTransform p)) return Vector2.zero;
                var r = p.rect;
                float ax = _anchorMin.x + (_anchorMax.x - _anchorMin.x) * _pivot.x;
                float ay = _anchorMin.y + (_anchorMax.y - _anchorMin.y) * _pivot.y;
                return new Vector2(r.x + r.width * ax, r.y + r.height * ay);
            }
        }

        public override Vector3 localPosition
        {
            get { var a = AnchorReference; return new Vector3(a.x + _anchoredPosition.x, a.y + _anchoredPosition.y, localPositionValue.z); }
            set { var a = AnchorReference; _anchoredPosition = new Vector2(value.x - a.x, value.y - a.y); localPositionValue = new Vector3(0f, 0f, value.z); }
        }

        public Rect rect
        {
            get
            {
                var ps = ParentSize;
                float w = sizeDelta.x + ps.x * (_anchorMax.x - _anchorMin.x);
                float h = sizeDelta.y + ps.y * (_anchorMax.y - _anchorMin.y);
                return new Rect(-_pivot.x * w, -_pivot.y * h, w, h);
            }
        }

        public Vector2 offsetMin
        {
            get => new Vector2(_anchoredPosition.x - sizeDelta.x * _pivot.x, _anchoredPosition.y - sizeDelta.y * _pivot.y);
            set
            {
                var cur = offsetMin;
                var d = new Vector2(value.x - cur.x, value.y - cur.y);
                sizeDelta = new Vector2(sizeDelta.x - d.x, sizeDelta.y - d.y);
                _anchoredPosition = new Vector2(_anchoredPosition.x + d.x * (1f - _pivot.x), _anchoredPosition.y + d.y * (1f - _pivot.y));
            }
        }

        public Vector2 offsetMax
        {
            get => new Vector2(_anchoredPosition.x + sizeDelta.x * (1f - _pivot.x), _anchoredPosition.y + sizeDelta.y * (1f - _pivot.y));
            set
            {
                var cur = offsetMax;
                var d = new Vector2(value.x - cur.x, value.y - cur.y);
                sizeDelta = new Vector2(sizeDelta.x + d.x, sizeDelta.y + d.y);
                _anchoredPosition = new Vector2(_anchoredPosition.x + d.x * _pivot.x, _anchoredPosition.y + d.y * _pivot.y);
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            var ps = ParentSize;
            if (axis == Axis.Horizontal) sizeDelta = new Vector2(size - ps.x * (_anchorMax.x - _anchorMin.x), sizeDelta.y);
            else sizeDelta = new Vector2(sizeDelta.x, size - ps.y * (_anchorMax.y - _anchorMin.y));
        }

        // Bottom-left, top-left, top-right, bottom-right, in world space.
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            // A null array or one with fewer than four elements throws here. Unity logs an error
            // and returns without writing any corners.
            var r = rect;
            fourCornersArray[0] = TransformPoint(new Vector3(r.xMin, r.yMin, 0f));
            fourCornersArray[1] = TransformPoint(new Vector3(r.xMin, r.yMax, 0f));
            fourCornersArray[2] = TransformPoint(new Vector3(r.xMax, r.yMax, 0f));
            fourCornersArray[3] = TransformPoint(new Vector3(r.xMax, r.yMin, 0f));
        }

        internal override void CopyPlacementFrom(Transform other)
        {
            var local = other.localPosition;
            base.CopyPlacementFrom(other);
            if (other is RectTransform o)
            {
                _anchorMin = o._anchorMin; _anchorMax = o._anchorMax; _pivot = o._pivot;
                sizeDelta = o.sizeDelta; _anchoredPosition = o._anchoredPosition;
            }
            else localPosition = local;
        }
    }
}
