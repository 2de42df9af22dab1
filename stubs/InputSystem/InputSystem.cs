// Stand-in for the Input System package (UnityEngine.InputSystem) as the game's input actions use
// it: an InputAction bound to a keyboard key ("<Keyboard>/alt", "<Keyboard>/shift") reads the
// stand-in's keys (UnityEngine.Input, which the host presses). While enabled, the press of a bound
// control raises started, and its release raises canceled. The enabled actions are checked each
// frame by a hidden "[InputSystem]" object kept across scenes.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public enum InputActionType { Button }

    public sealed class InputAction : IDisposable
    {
        // The game's handlers read nothing from it.
        public struct CallbackContext { }

        static readonly List<InputAction> enabledActions = new List<InputAction>();
        static InputSystemUpdater updater;

        readonly KeyCode[] _keys;
        bool _enabled;
        bool _pressed;

        public event Action<CallbackContext> started;
        public event Action<CallbackContext> canceled;

        public InputAction(string name, InputActionType type, string binding)
        {
            _keys = KeysOf(binding);
        }

        public void Enable()
        {
            if (_enabled) return;
            _enabled = true;
            _pressed = IsHeld();
            enabledActions.Add(this);
            if (updater == null)
            {
                var go = new GameObject("[InputSystem]");
                Object.DontDestroyOnLoad(go);
                updater = go.AddComponent<InputSystemUpdater>();
            }
        }

        public void Disable()
        {
            if (!_enabled) return;
            _enabled = false;
            enabledActions.Remove(this);
            if (_pressed) { _pressed = false; Raise(canceled); }
        }

        public void Dispose() => Disable();

        bool IsHeld()
        {
            foreach (var k in _keys) if (Input.GetKey(k)) return true;
            return false;
        }

        void Poll()
        {
            bool held = IsHeld();
            if (held == _pressed) return;
            _pressed = held;
            Raise(held ? started : canceled);
        }

        void Raise(Action<CallbackContext> handler)
        {
            try { handler?.Invoke(new CallbackContext()); }
            catch (Exception e) { Debug.LogException(e); }
        }

        internal static void PollAll()
        {
            foreach (var a in enabledActions.ToArray()) if (a._enabled) a.Poll();
        }

        // The two bindings the game's actions use.
        static KeyCode[] KeysOf(string binding)
        {
            switch (binding)
            {
                case "<Keyboard>/alt": return new[] { KeyCode.LeftAlt, KeyCode.RightAlt };
                case "<Keyboard>/shift": return new[] { KeyCode.LeftShift, KeyCode.RightShift };
            }
            Debug.LogWarning("InputAction: no control for binding '" + binding + "'.");
            return new KeyCode[0];
        }
    }

    // The hidden object whose Update checks the enabled actions each frame.
    sealed class InputSystemUpdater : MonoBehaviour
    {
        void Update() => InputAction.PollAll();
    }
}
