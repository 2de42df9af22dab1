// Stand-in for what Object.Instantiate does to the data: a GameObject is cloned with its children
// and components, their serialized fields copied and references into the cloned hierarchy pointed
// at the clones; a ScriptableObject gets its serialized fields copied; other objects are copied.
// Serialized fields are Unity's: public or [SerializeField]/[SerializeReference], not readonly or
// [NonSerialized]; for the stand-in's own types every field not marked [NonSerialized] counts.
// Lists, arrays and [Serializable] classes are copied; other values (dictionaries, delegates in
// game types) are not serialized, so the clone keeps its own initial value.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.StandIn;

namespace UnityEngine
{
    internal static class Cloner
    {
        static readonly Assembly StubsAssembly = typeof(Object).Assembly;

        public static T Clone<T>(T original, Transform parent, bool worldPositionStays, (Vector3 position, Quaternion rotation)? placement) where T : Object
        {
            if (original is null || original.destroyed) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            switch (original)
            {
                case GameObject go:
                    return (T)(Object)CloneHierarchy(go, parent, worldPositionStays, placement, map);
                case Component c:
                    CloneHierarchy(c.gameObject, parent, worldPositionStays, placement, map);
                    return (T)map[c];
                case ScriptableObject so:
                {
                    var copy = (Object)Player.CreateInstance(so.GetType());
                    CopyFields(so, copy, so.GetType(), map, 0);
                    copy.name = so.name + "(Clone)";
                    return (T)copy;
                }
                default:
                {
                    var type = original.GetType();
                    var copyCtor = type.GetConstructor(new[] { type });
                    var copy = copyCtor != null
                        ? (Object)copyCtor.Invoke(new object[] { original })
                        : (Object)typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(original, null);
                    copy.destroyed = false;
                    copy.name = original.name + "(Clone)";
                    return (T)copy;
                }
            }
        }

        static GameObject CloneHierarchy(GameObject original, Transform parent, bool worldPositionStays,
            (Vector3 position, Quaternion rotation)? placement, Dictionary<object, object> map)
        {
            Vector3 worldPos = original.transform.position;
            Quaternion worldRot = original.transform.rotation;
            var built = new List<GameObject>();
            var pairs = new List<(Component from, Component to)>();
            var root = Build(original, map, built, pairs);
            root.name = original.name + "(Clone)";
            foreach (var (from, to) in pairs) CopyFields(from, to, from.GetType(), map, 0);

            var t = root.transform;
            if (parent != null) { t.parentValue = parent; parent.children.Add(t); }
            if (placement.HasValue) { t.rotation = placement.Value.rotation; t.position = placement.Value.position; }
            else if (parent == null || worldPositionStays) { t.rotation = worldRot; t.position = worldPos; }

            if (!Player.SceneLoading)
            {
                foreach (var g in built) g.building = false;
                Player.RefreshActivation(root);
            }
            return root;
        }

        static GameObject Build(GameObject o, Dictionary<object, object> map, List<GameObject> built, List<(Component, Component)> pairs)
        {
            var g = new GameObject(o.name, o.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
            g.building = true;
            built.Add(g);
            g.activeSelfValue = o.activeSelfValue;
            g.tag = o.tag;
            g.layer = o.layer;
            map[o] = g;
            map[o.transform] = g.transform;
            g.transform.CopyPlacementFrom(o.transform);
            foreach (var c in o.components)
            {
                if (c is Transform || c.destroyed) continue;
                var nc = (Component)Player.CreateInstance(c.GetType());
                nc.gameObject = g;
                if (c is Behaviour b) ((Behaviour)nc).enabledValue = b.enabledValue;
                g.components.Add(nc);
                map[c] = nc;
                pairs.Add((c, nc));
                Player.ComponentAdded(nc);
            }
            foreach (var child in o.transform.children)
            {
                var cg = Build(child.gameObject, map, built, pairs);
                cg.transform.parentValue = g.transform;
                g.transform.children.Add(cg.transform);
            }
            return g;
        }

        static bool IsCoreBase(Type t) =>
            t == typeof(object) || t == typeof(ValueType) || t == typeof(Object) || t == typeof(Component)
            || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject);

        static void CopyFields(object src, object dst, Type type, Dictionary<object, object> map, int depth)
        {
            for (var t = type; t != null && !IsCoreBase(t); t = t.BaseType)
            {
                bool stubOwned = t.Assembly == StubsAssembly;
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                    if (!stubOwned && (f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField), true) || f.IsDefined(typeof(SerializeReference), true))))
                        continue;
                    if (TryCopyValue(f.GetValue(src), stubOwned, map, depth, out var copy)) f.SetValue(dst, copy);
                }
            }
        }

        static bool IsSystemType(Type t)
        {
            var n = t.Assembly.GetName().Name;
            return n == "System.Private.CoreLib" || n.StartsWith("System.", StringComparison.Ordinal) || n == "netstandard";
        }

        static bool TryCopyValue(object v, bool stubOwned, Dictionary<object, object> map, int depth, out object copy)
        {
            copy = v;
            // A null stays null here, but Unity's serialization gives a null [Serializable] class
            // field a new default instance in the clone.
            if (v == null) return true;
            if (v is Object o) { if (map.TryGetValue(o, out var m)) copy = m; return true; }
            var vt = v.GetType();
            if (vt.IsPrimitive || vt.IsEnum || v is string || v is decimal) return true;
            if (v is Delegate) return stubOwned;
            // Here a reference-type instance that several fields share becomes one shared copy.
            // Unity stores a plain [Serializable] field inline, so each of those fields gets its
            // own copy; only [SerializeReference] keeps the sharing in Unity.
            if (!vt.IsValueType && map.TryGetValue(v, out var seen)) { copy = seen; return true; }
            if (depth > 10) return true;
            if (v is Array a)
            {
                // Unity does not serialize arrays with more than one dimension, so there the clone
                // keeps its own initial value. This stub gives it a shallow copy of the original
                // array instead.
                if (a.Rank != 1) { copy = a.Clone(); return true; }
                var na = Array.CreateInstance(vt.GetElementType(), a.Length);
                map[v] = na;
                for (int i = 0; i < a.Length; i++)
                    if (TryCopyValue(a.GetValue(i), stubOwned, map, depth + 1, out var e)) na.SetValue(e, i);
                copy = na;
                return true;
            }
            if (vt.IsGenericType && vt.GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(vt);
                map[v] = nl;
                foreach (var item in (IList)v)
                    nl.Add(TryCopyValue(item, stubOwned, map, depth + 1, out var e) ? e : item);
                copy = nl;
                return true;
            }
            if (!IsSystemType(vt) && (vt.IsDefined(typeof(SerializableAttribute), false) || vt.Assembly == StubsAssembly))
            {
                if (vt.IsValueType) { CopyFields(v, v, vt, map, depth + 1); return true; }
                var nv = Player.CreateInstance(vt);
                map[v] = nv;
                CopyFields(v, nv, vt, map, depth + 1);
                copy = nv;
                return true;
            }
            return vt.IsValueType;
        }
    }
}
