// Stand-in for UnityEngine's legacy input (Input, KeyCode), GUIUtility.systemCopyBuffer and Screen.
// Keys and mouse buttons are fed by the host through Press (one frame) or Hold and Release; the
// player loop calls EndFrame after each frame.
using System.Collections.Generic;

namespace UnityEngine
{
    // The keys the game reads (the host presses them by name); Mouse0..Mouse2 stand in a row, as
    // GetMouseButton(n) reads Mouse0 + n.
    public enum KeyCode
    {
        Escape, C, E, G, I, P, Q, S, T, Z,
        LeftShift, RightShift, LeftControl, RightControl, LeftAlt, RightAlt,
        Mouse0, Mouse1, Mouse2,
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> _down = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> _held = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> _kept = new HashSet<KeyCode>();

        public static Vector3 mousePosition { get; set; }
        public static string compositionString => "";

        public static bool GetKeyDown(KeyCode key) => _down.Contains(key);
        public static bool GetKey(KeyCode key) => _held.Contains(key);
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);

        // Stand-in only: the key (or KeyCode.Mouse0..2) reads as pressed and held during the next frame.
        public static void Press(KeyCode key) { _down.Add(key); _held.Add(key); }
        // Stand-in only: the key reads as pressed during the next frame and held until Release.
        public static void Hold(KeyCode key) { Press(key); _kept.Add(key); }
        public static void Release(KeyCode key) { _kept.Remove(key); _held.Remove(key); }
        // Stand-in only: called by the player loop after each frame; releases what Press set.
        public static void EndFrame() { _down.Clear(); _held.Clear(); _held.UnionWith(_kept); }
    }

    public static class GUIUtility
    {
        public static string systemCopyBuffer { get; set; } = "";
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static bool fullScreen { get; set; } = true;

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width; Screen.height = height; fullScreen = fullscreen;
        }
    }
}
