// Stand-in for UnityEngine.GameObject: a named object holding components (a Transform first),
// active or not, placed in the Transform hierarchy.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public sealed partial class GameObject
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfValue = true;
        internal bool dontDestroyOnLoad;
        // A prefab or other asset: not part of the scene, no lifecycle calls, only cloned.
        internal bool isAsset;
        // Being put together by Instantiate: no lifecycle calls until it is complete.
        internal bool building;
        internal bool pendingDestroy;
        Transform _transform;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, Type.EmptyTypes) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            isAsset = Player.AssetMode;
            building = Player.SceneLoading && !isAsset;
            bool rect = Array.IndexOf(components, typeof(RectTransform)) >= 0;
            _transform = rect ? new RectTransform() : new Transform();
            _transform.gameObject = this;
            this.components.Add(_transform);
            Player.Register(this);
            foreach (var t in components)
                if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        public Transform transform => _transform;
        public GameObject gameObject => this;
        /// <summary>
        /// Any string is taken as a tag here, and CompareTag is a plain string comparison. Unity
        /// throws when a tag that is not defined in the project's tag list is set, and logs an
        /// error when one is compared.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }
        public bool CompareTag(string tag) => this.tag == tag;

        public bool activeSelf => activeSelfValue;
        public bool activeInHierarchy => activeSelfValue && (_transform.parent is null || _transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (activeSelfValue == value) return;
            activeSelfValue = value;
            Player.RefreshActivation(this);
        }

        // ---- components ----
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            if (type == typeof(RectTransform))
            {
                if (!(_transform is RectTransform)) ReplaceTransform(new RectTransform());
                return _transform;
            }
            if (typeof(Transform).IsAssignableFrom(type)) return _transform;
            // Only the first type of each RequireComponent is added here; Unity also adds the
            // second and third types the attribute can name.
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(req.m_Type0) == null) AddComponent(req.m_Type0);
            var c = (Component)Player.CreateInstance(type);
            c.gameObject = this;
            components.Add(c);
            Player.ComponentAdded(c);
            return c;
        }

        internal void ReplaceTransform(Transform replacement)
        {
            var old = _transform;
            replacement.gameObject = this;
            replacement.parentValue = old.parentValue;
            replacement.CopyPlacementFrom(old);
            if (old.parentValue != null) old.parentValue.children[old.parentValue.children.IndexOf(old)] = replacement;
            replacement.children.AddRange(old.children);
            foreach (var child in old.children) child.parentValue = replacement;
            old.children.Clear();
            old.destroyed = true;
            components[components.IndexOf(old)] = replacement;
            _transform = replacement;
        }

        public T GetComponent<T>()
        {
            foreach (var c in components) if (c is T t && !c.destroyed) return t;
            return default;
        }

        public Component GetComponent(Type type)
        {
            foreach (var c in components) if (type.IsInstanceOfType(c) && !c.destroyed) return c;
            return null;
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (var c in components) if (c is T t && !c.destroyed) list.Add(t);
            return list.ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            foreach (var go in Walk(this))
            {
                if (!includeInactive && !go.activeInHierarchy) continue;
                var t = go.GetComponent<T>();
                if (t != null) return t;
            }
            return default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            foreach (var go in Walk(this))
                if (includeInactive || go.activeInHierarchy) list.AddRange(go.GetComponents<T>());
            return list.ToArray();
        }

        // From this object up through its parents; inactive objects are skipped.
        public T GetComponentInParent<T>()
        {
            for (var t = _transform; t != null; t = t.parent)
            {
                if (!t.gameObject.activeInHierarchy) continue;
                var c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }

        public T[] GetComponentsInParent<T>()
        {
            var list = new List<T>();
            for (var t = _transform; t != null; t = t.parent)
                if (t.gameObject.activeInHierarchy) list.AddRange(t.gameObject.GetComponents<T>());
            return list.ToArray();
        }

        // This object and its descendants, depth first, parents before children.
        internal static IEnumerable<GameObject> Walk(GameObject root)
        {
            yield return root;
            foreach (var child in root._transform.children.ToArray())
                foreach (var go in Walk(child.gameObject)) yield return go;
        }
    }
}
