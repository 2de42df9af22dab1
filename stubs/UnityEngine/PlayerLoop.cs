// Stand-in for the Unity player loop. UnityEngine.StandIn.Player is the stand-in's own API, which
// the host (and tests) drive: Frame(deltaTime) runs one frame (Start, FixedUpdate, Update,
// coroutines, LateUpdate, then the Destroys due and a pending scene load); SceneBuilder builds a
// scene's objects when SceneManager.LoadScene asks for it; RunStarts; Quit; Asset; Reset.
// UnityEngine.PlayerLoop holds the phase marker types the game imports.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine.PlayerLoop
{
    /// <summary>
    /// Empty here; Unity's Update marker nests the phase types of the update step, such as
    /// ScriptRunBehaviourUpdate.
    /// </summary>
    public struct Update { }
}

namespace UnityEngine.StandIn
{
    public static class Player
    {
        /// <summary>Builds the objects of the named scene; set by the host. As in a Unity scene
        /// load, the objects it creates get Awake/OnEnable once it returns, so their fields can
        /// be set first.</summary>
        public static Action<string> SceneBuilder;
        /// <summary>True once the application has quit (Application.Quit or Quit()).</summary>
        public static bool HasQuit { get; private set; }

        /// <summary>
        /// The fixed step is always 0.02 seconds here; in Unity it follows Time.fixedDeltaTime,
        /// whose default is 0.02.
        /// </summary>
        const float FixedDelta = 0.02f;
        static readonly List<GameObject> sceneObjects = new List<GameObject>();
        static readonly List<Component> scripts = new List<Component>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<(Object obj, float due)> destroys = new List<(Object, float)>();
        static readonly Dictionary<Type, Hooks> hooks = new Dictionary<Type, Hooks>();
        static long updateStamp;
        static float fixedTime;
        static string pendingScene;
        static bool quitRequested;
        internal static bool AssetMode;
        // While SceneBuilder runs, new objects wait for the whole scene before their Awake.
        internal static bool SceneLoading;

        /// <summary>Runs build with every GameObject it creates made an asset (a prefab): outside
        /// the scene, never awoken or updated, only cloned by Instantiate.</summary>
        public static T Asset<T>(Func<T> build)
        {
            bool previous = AssetMode;
            AssetMode = true;
            try { return build(); }
            finally { AssetMode = previous; }
        }

        /// <summary>Runs one frame of deltaTime seconds (unscaled).</summary>
        public static void Frame(float deltaTime)
        {
            if (HasQuit) return;
            LoadPendingScene();
            Time.Advance(deltaTime);

            RunStarts();
            var fixedScripts = scripts.Where(c => HooksOf(c).FixedUpdate != null).ToArray();
            while (fixedScripts.Length > 0 && fixedTime + FixedDelta <= Time.time)
            {
                fixedTime += FixedDelta;
                float saved = Time.deltaTime;
                Time.deltaTime = FixedDelta;
                foreach (var c in fixedScripts) if (Running(c)) Call(HooksOf(c).FixedUpdate, c);
                Time.deltaTime = saved;
            }
            if (fixedScripts.Length == 0) fixedTime = Time.time;

            updateStamp++;
            foreach (var c in scripts.ToArray()) if (Running(c)) Call(HooksOf(c).Update, c);
            foreach (var co in coroutines.ToArray()) if (ReadyToResume(co)) Step(co);
            foreach (var c in scripts.ToArray()) if (Running(c)) Call(HooksOf(c).LateUpdate, c);
            Input.EndFrame();

            foreach (var d in destroys.ToArray())
                if (d.due <= Time.time) { destroys.Remove(d); DestroyNow(d.obj); }
            Compact();
            LoadPendingScene();
            if (quitRequested) Quit();
        }

        /// <summary>Quits: OnApplicationQuit on every awoken component, then the scene is destroyed.</summary>
        public static void Quit()
        {
            if (HasQuit) return;
            HasQuit = true;
            foreach (var c in scripts.ToArray())
                if (c.awoken && !c.destroyed && IsLive(c.gameObjectValue)) Call(HooksOf(c).OnApplicationQuit, c);
            DestroyRoots(false);
            Compact();
        }

        /// <summary>Destroys every object (OnDisable/OnDestroy run), then forgets them, coroutines, pending calls, preferences and the clock.</summary>
        public static void Reset()
        {
            DestroyRoots(false);
            foreach (var go in sceneObjects) { go.destroyed = true; foreach (var c in go.components) c.destroyed = true; }
            sceneObjects.Clear(); scripts.Clear(); destroys.Clear();
            foreach (var co in coroutines) co.Stop();
            coroutines.Clear();
            updateStamp = 0; fixedTime = 0f; pendingScene = null; quitRequested = false; HasQuit = false;
            AssetMode = false; SceneLoading = false;
            Time.ResetClock();
            PlayerPrefs.DeleteAll();
            SceneManager.ClearHandlers();
        }

        // ---- registration and activation ----
        internal static void Register(GameObject go) { if (!go.isAsset) sceneObjects.Add(go); }

        internal static IEnumerable<GameObject> SceneObjects() =>
            sceneObjects.Where(g => !g.destroyed && !g.building).ToArray();

        static bool IsLive(GameObject go) => go != null && !go.isAsset && !go.building && !go.destroyed;

        internal static void ComponentAdded(Component c)
        {
            if (c.gameObjectValue.isAsset) return;
            if (HooksOf(c).Any) scripts.Add(c);
            Activate(c);
        }

        // Awake (once) and OnEnable, when the component's object is live and active.
        internal static void Activate(Component c)
        {
            var go = c.gameObjectValue;
            if (c.destroyed || !IsLive(go) || !go.activeInHierarchy) return;
            if (!c.awoken)
            {
                c.awoken = true;
                Call(HooksOf(c).Awake, c);
                if (c.destroyed || !go.activeInHierarchy) return;
            }
            if (c is Behaviour b && b.enabledValue && !b.enabledCalled)
            {
                b.enabledCalled = true;
                Call(HooksOf(c).OnEnable, c);
            }
        }

        internal static void Deactivate(Component c, bool objectDeactivated)
        {
            if (c is Behaviour b && b.enabledCalled)
            {
                b.enabledCalled = false;
                Call(HooksOf(c).OnDisable, c);
            }
            if (objectDeactivated && c is MonoBehaviour m) StopCoroutines(m);
        }

        // Brings every component under root in line with its object's activeInHierarchy.
        internal static void RefreshActivation(GameObject root)
        {
            if (!IsLive(root)) return;
            foreach (var go in GameObject.Walk(root))
            {
                if (go.destroyed) continue;
                foreach (var c in go.components.ToArray())
                    if (go.activeInHierarchy) Activate(c); else Deactivate(c, true);
            }
        }

        static bool Running(Component c) => c.started && !c.destroyed && c is Behaviour b && b.enabledCalled;

        /// <summary>Runs Start on each enabled component that has not run it yet, as each frame
        /// does first; the host calls it before an input, as Unity runs Start before the Update
        /// that takes the input.</summary>
        public static void RunStarts()
        {
            for (int pass = 0; pass < 16; pass++)
            {
                bool any = false;
                foreach (var c in scripts.ToArray())
                {
                    if (c.started || c.destroyed || !(c is Behaviour b) || !b.enabledCalled || c.gameObjectValue.pendingDestroy) continue;
                    c.started = true;
                    any = true;
                    Call(HooksOf(c).Start, c);
                }
                if (!any) break;
            }
        }

        // ---- destruction ----
        internal static void ScheduleDestroy(Object obj, float t)
        {
            if (obj is null || obj.destroyed) return;
            if (t <= 0f && obj is GameObject go)
                foreach (var g in GameObject.Walk(go)) g.pendingDestroy = true;
            destroys.Add((obj, Time.time + Math.Max(0f, t)));
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is null || obj.destroyed) return;
            if (obj is GameObject go)
            {
                var all = GameObject.Walk(go).ToList();
                foreach (var g in all)
                    if (IsLive(g)) foreach (var c in g.components.ToArray()) Deactivate(c, true);
                foreach (var g in all)
                    if (IsLive(g)) foreach (var c in g.components.ToArray()) if (c.awoken && !c.destroyed) Call(HooksOf(c).OnDestroy, c);
                var t = go.transform;
                t.parentValue?.children.Remove(t);
                t.parentValue = null;
                foreach (var g in all)
                {
                    g.destroyed = true;
                    foreach (var c in g.components) c.destroyed = true;
                }
            }
            else if (obj is Component comp)
            {
                if (comp is Transform) { Debug.LogError("Destroy: '" + comp.name + "' keeps its Transform; destroy the GameObject instead."); return; }
                bool live = IsLive(comp.gameObjectValue);
                Deactivate(comp, true);
                if (live && comp.awoken) Call(HooksOf(comp).OnDestroy, comp);
                comp.gameObjectValue?.components.Remove(comp);
                comp.destroyed = true;
            }
            else obj.destroyed = true;
        }

        // Destroys the scene's root objects (with their children), but for the DontDestroyOnLoad
        // ones when keepDontDestroyOnLoad.
        static void DestroyRoots(bool keepDontDestroyOnLoad)
        {
            foreach (var go in sceneObjects.ToArray())
                if (!go.destroyed && go.transform.parentValue == null && !(keepDontDestroyOnLoad && go.dontDestroyOnLoad))
                    DestroyNow(go);
        }

        static void Compact()
        {
            sceneObjects.RemoveAll(g => g.destroyed);
            scripts.RemoveAll(c => c.destroyed);
            coroutines.RemoveAll(c => c.finished);
        }

        // ---- scenes and quitting ----
        internal static void RequestSceneLoad(string name) => pendingScene = name;
        internal static void RequestQuit() => quitRequested = true;

        static void LoadPendingScene()
        {
            while (pendingScene != null && !HasQuit)
            {
                string name = pendingScene;
                pendingScene = null;
                // Each load replaces the scene, keeping only the DontDestroyOnLoad roots, and
                // reports LoadSceneMode.Single. Unity's additive loading, which keeps the current
                // scene, has no counterpart here.
                DestroyRoots(true);
                Compact();
                // As when Unity loads a scene: every object is built, then Awake/OnEnable run.
                int first = sceneObjects.Count;
                SceneLoading = true;
                try { SceneBuilder?.Invoke(name); }
                finally { SceneLoading = false; }
                var built = sceneObjects.GetRange(first, sceneObjects.Count - first);
                foreach (var go in built) go.building = false;
                foreach (var go in built)
                    if (!go.destroyed && (go.transform.parentValue == null || !built.Contains(go.transform.parentValue.gameObject)))
                        RefreshActivation(go);
                SceneManager.RaiseSceneLoaded(new Scene(name), LoadSceneMode.Single);
            }
        }

        // ---- coroutines ----
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine(owner, routine);
            coroutines.Add(co);
            Step(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (var co in coroutines) if (co.owner == owner && !co.finished) co.Stop();
        }

        static bool ReadyToResume(Coroutine co)
        {
            if (co.finished) return false;
            if (co.owner.destroyed || !co.owner.gameObject.activeInHierarchy) { co.Stop(); return false; }
            if (co.waitFor != null) return co.waitFor.finished;
            return co.yieldStamp < updateStamp && Time.time >= co.resumeAt;
        }

        // Runs the coroutine up to its next wait; nested enumerators run as part of it.
        static void Step(Coroutine co)
        {
            while (!co.finished)
            {
                if (co.stack.Count == 0) { Finish(co); return; }
                var top = co.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); co.Stop(); return; }
                if (co.finished) return;
                if (!moved) { co.stack.Pop(); continue; }
                object y = top.Current;
                co.yieldStamp = updateStamp;
                co.resumeAt = float.NegativeInfinity;
                co.waitFor = null;
                if (y is WaitForSeconds w) { co.resumeAt = Time.time + w.seconds; return; }
                if (y is Coroutine other) { if (other.finished) continue; co.waitFor = other; return; }
                if (y is IEnumerator nested && !co.stack.Contains(nested)) { co.stack.Push(nested); continue; }
                return;
            }
        }

        static void Finish(Coroutine co)
        {
            co.finished = true;
            foreach (var waiting in coroutines.ToArray())
                if (waiting.waitFor == co && !waiting.finished) { waiting.waitFor = null; Step(waiting); }
        }

        // ---- lifecycle methods, found by reflection ----
        sealed class Hooks
        {
            public MethodInfo Awake, OnEnable, Start, Update, LateUpdate, FixedUpdate, OnDisable, OnDestroy, OnApplicationQuit;
            public bool Any;
        }

        static Hooks HooksOf(Component c)
        {
            var type = c.GetType();
            if (hooks.TryGetValue(type, out var h)) return h;
            h = new Hooks
            {
                Awake = Find(type, "Awake"), OnEnable = Find(type, "OnEnable"), Start = Find(type, "Start"),
                Update = Find(type, "Update"), LateUpdate = Find(type, "LateUpdate"), FixedUpdate = Find(type, "FixedUpdate"),
                OnDisable = Find(type, "OnDisable"), OnDestroy = Find(type, "OnDestroy"), OnApplicationQuit = Find(type, "OnApplicationQuit"),
            };
            h.Any = h.Awake != null || h.OnEnable != null || h.Start != null || h.Update != null || h.LateUpdate != null
                || h.FixedUpdate != null || h.OnDisable != null || h.OnDestroy != null || h.OnApplicationQuit != null;
            return hooks[type] = h;
        }

        static MethodInfo Find(Type type, string name)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var t = type; t != null && t != typeof(Component); t = t.BaseType)
            {
                var m = t.GetMethod(name, flags, null, Type.EmptyTypes, null);
                if (m != null && !m.IsAbstract && !m.ContainsGenericParameters) return m;
            }
            return null;
        }

        static void Call(MethodInfo m, Component c)
        {
            if (m == null) return;
            try
            {
                object result = m.Invoke(c, BindingFlags.DoNotWrapExceptions, null, null, null);
                if (result is IEnumerator routine && c is MonoBehaviour mb && m.Name == "Start" && mb.gameObject.activeInHierarchy)
                    StartCoroutine(mb, routine);
            }
            catch (Exception e) { Debug.LogException(e); }
        }

        internal static object CreateInstance(Type type)
        {
            if (type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                return Activator.CreateInstance(type, true);
            return System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
        }
    }
}
