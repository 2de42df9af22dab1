// Stand-in for the Input System package (UnityEngine.InputSystem) as the game's input actions use
// it: an InputAction bound to a keyboard key or mouse button ("<Keyboard>/alt", "<Mouse>/leftButton")
// reads the stand-in's keys (UnityEngine.Input, which the host presses). While enabled, the press
// of a bound control raises started and then performed, and its release raises canceled. The
// enabled actions are checked each frame by a hidden "[InputSystem]" object kept across scenes.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public enum InputActionType { Value, Button, PassThrough }

    public enum InputActionPhase { Disabled, Waiting, Started, Performed, Canceled }

    public sealed class InputAction : IDisposable
    {
        public struct CallbackContext
        {
            public InputAction action { get; internal set; }
            public InputActionPhase phase { get; internal set; }
        }

        static readonly List<InputAction> enabledActions = new List<InputAction>();
        static InputSystemUpdater updater;

        readonly KeyCode[] _keys;
        bool _pressed;

        public event Action<CallbackContext> started;
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        public InputAction(string name = null, InputActionType type = InputActionType.Value, string binding = null)
        {
            this.name = name ?? "";
            this.type = type;
            _keys = KeysOf(binding);
        }

        public string name { get; }
        public InputActionType type { get; }
        public bool enabled { get; private set; }

        public void Enable()
        {
            if (enabled) return;
            enabled = true;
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
            if (!enabled) return;
            enabled = false;
            enabledActions.Remove(this);
            if (_pressed) { _pressed = false; Raise(canceled, InputActionPhase.Canceled); }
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
            if (held)
            {
                Raise(started, InputActionPhase.Started);
                if (enabled) Raise(performed, InputActionPhase.Performed);
            }
            else Raise(canceled, InputActionPhase.Canceled);
        }

        void Raise(Action<CallbackContext> handler, InputActionPhase phase)
        {
            try { handler?.Invoke(new CallbackContext { action = this, phase = phase }); }
            catch (Exception e) { Debug.LogException(e); }
        }

        internal static void PollAll()
        {
            foreach (var a in enabledActions.ToArray()) if (a.enabled) a.Poll();
        }

        // "<Device>/control" to the stand-in's key codes.
        static KeyCode[] KeysOf(string binding)
        {
            if (string.IsNullOrEmpty(binding)) return new KeyCode[0];
            int slash = binding.IndexOf('/');
            string device = slash > 0 ? binding.Substring(0, slash) : "";
            string control = (slash >= 0 ? binding.Substring(slash + 1) : binding).ToLowerInvariant();
            if (device == "<Mouse>")
            {
                switch (control)
                {
                    case "leftbutton": return new[] { KeyCode.Mouse0 };
                    case "rightbutton": return new[] { KeyCode.Mouse1 };
                    case "middlebutton": return new[] { KeyCode.Mouse2 };
                }
            }
            else
            {
                switch (control)
                {
                    case "alt": return new[] { KeyCode.LeftAlt, KeyCode.RightAlt };
                    case "leftalt": return new[] { KeyCode.LeftAlt };
                    case "rightalt": return new[] { KeyCode.RightAlt };
                    case "shift": return new[] { KeyCode.LeftShift, KeyCode.RightShift };
                    case "leftshift": return new[] { KeyCode.LeftShift };
                    case "rightshift": return new[] { KeyCode.RightShift };
                    case "ctrl": return new[] { KeyCode.LeftControl, KeyCode.RightControl };
                    case "leftctrl": return new[] { KeyCode.LeftControl };
                    case "rightctrl": return new[] { KeyCode.RightControl };
                    case "space": return new[] { KeyCode.Space };
                    case "enter": return new[] { KeyCode.Return };
                    case "escape": return new[] { KeyCode.Escape };
                    case "tab": return new[] { KeyCode.Tab };
                    case "backspace": return new[] { KeyCode.Backspace };
                    case "delete": return new[] { KeyCode.Delete };
                    case "uparrow": return new[] { KeyCode.UpArrow };
                    case "downarrow": return new[] { KeyCode.DownArrow };
                    case "leftarrow": return new[] { KeyCode.LeftArrow };
                    case "rightarrow": return new[] { KeyCode.RightArrow };
                }
                if (control.Length == 1 && control[0] >= 'a' && control[0] <= 'z') return new[] { KeyCode.A + (control[0] - 'a') };
                if (control.Length == 1 && control[0] >= '0' && control[0] <= '9') return new[] { KeyCode.Alpha0 + (control[0] - '0') };
                if (control.Length >= 2 && control[0] == 'f' && int.TryParse(control.Substring(1), out int f) && f >= 1 && f <= 12)
                    return new[] { KeyCode.F1 + (f - 1) };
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
