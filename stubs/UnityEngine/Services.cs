// Stand-in for UnityEngine.Time (clocks advanced by the host's frames), Debug (to the console),
// Application, PlayerPrefs (kept in memory for the run) and Resources (JSON assets under Data/).
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static int frameCount { get; private set; }

        public static float timeScale { get; set; } = 1f;

        internal static void Advance(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt;
            deltaTime = dt * timeScale;
            time += deltaTime;
            unscaledTime += dt;
        }

        internal static void ResetClock()
        {
            timeScale = 1f; deltaTime = 0f; unscaledDeltaTime = 0f; time = 0f; unscaledTime = 0f; frameCount = 0;
        }
    }

    public static class Debug
    {
        public static void LogWarning(object message) => Console.Error.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
        public static void LogError(object message, Object context) => Console.Error.WriteLine("Error: " + message + (context is null ? "" : " (" + context.name + ")"));
        public static void LogException(Exception exception) => Console.Error.WriteLine("Exception: " + exception);
    }

    public static class Application
    {
        /// <summary>The folder UNITY_PERSISTENT_DATA_PATH names, else PersistentData under the
        /// current directory; created when missing.</summary>
        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(path)) path = Path.Combine(Directory.GetCurrentDirectory(), "PersistentData");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        /// <summary>The project's bundle version. The project settings are absent; it is the
        /// newest version the save migration in SaveUtils knows (1.2.6), unless
        /// UNITY_APP_VERSION says otherwise.</summary>
        public static string version
        {
            get
            {
                string v = Environment.GetEnvironmentVariable("UNITY_APP_VERSION");
                return string.IsNullOrEmpty(v) ? "1.2.6" : v;
            }
        }

        public static bool isPlaying => true;

        // Like the player, quits at the end of the current frame.
        public static void Quit() => Player.RequestQuit();
    }

    public static class PlayerPrefs
    {
        static readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public static void SetInt(string key, int value) => values[key] = value;
        public static int GetInt(string key, int defaultValue = 0) => values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static bool HasKey(string key) => values.ContainsKey(key);
        public static void Save() { }
        internal static void DeleteAll() => values.Clear();
    }

    public static class Resources
    {
        public static T Load<T>(string path) where T : Object => AssetLoader.Load<T>(path);
    }
}
