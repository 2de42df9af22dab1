// The start: plays the Unity player's part. It points Application.persistentDataPath at the save
// folder, builds each scene the game loads (Scenes.Build), runs frames of game time and stands in
// for the mouse and keyboard with the inputs given on the command line, taken in order as soon as
// their object is active:
//   Type.Method / Type.Method:arg / Type#N.Method   a click on a handler, as a bound button calls it, or a
//                                                   pointer or mouse message (OnPointerClick, OnMouseEnter);
//                                                   on the first active object of that type (#N: the Nth,
//                                                   from 0; #*: each one there is, as a mouse sweeping over them)
//   Type.Field=text                                 text typed into the TMP_InputField in that field
//   key:Escape                                      a key press (a UnityEngine.KeyCode name)
//   --seconds N                                     N seconds of game time
// Options: --save DIR (the save folder), --seed N (UnityEngine.Random's seed).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;

public static class Program
{
    public const float FrameTime = 1f / 30f;
    // An input whose object is not active after this much game time is given up.
    const float WaitLimit = 120f;

    public static int Main(string[] args) => Run(args);

    /// <summary>Starts the game, takes the inputs, prints the texts on screen; quits unless quit is false.</summary>
    public static int Run(string[] args, bool quit = true)
    {
        var inputs = new Queue<string>();
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--save") Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", args[++i]);
            else if (args[i] == "--seed") UnityEngine.Random.InitState(int.Parse(args[++i]));
            else if (args[i] == "--seconds") inputs.Enqueue("--seconds " + args[++i]);
            else inputs.Enqueue(args[i]);
        }

        Player.Reset();
        int framesSinceLoad = 0;
        SceneManager.sceneLoaded += (scene, mode) => { framesSinceLoad = -1; Log("scene " + scene.name + " loaded"); };
        Player.SceneBuilder = Scenes.Build;
        SceneManager.LoadScene("StartScene");
        void Frame() { Player.Frame(FrameTime); framesSinceLoad++; }

        int result = 0;
        float waited = 0f;
        Frame();
        while (inputs.Count > 0 && !Player.HasQuit)
        {
            string input = inputs.Peek();
            if (input.StartsWith("--seconds "))
            {
                inputs.Dequeue();
                Log("wait " + input.Substring(10) + " s");
                float seconds = float.Parse(input.Substring(10), CultureInfo.InvariantCulture);
                for (float t = 0f; t < seconds - 1e-4f && !Player.HasQuit; t += FrameTime) Frame();
                continue;
            }
            // Taken once the scene has run a frame (its Start calls have run) and the object is active.
            if (framesSinceLoad >= 1 && Take(input))
            {
                inputs.Dequeue();
                waited = 0f;
            }
            else if ((waited += FrameTime) > WaitLimit)
            {
                Log("gave up on " + input + ": its object was not active within " + WaitLimit + " s");
                result = 1;
                break;
            }
            Frame();
        }

        Log("screen:");
        foreach (var text in UnityEngine.Object.FindObjectsByType<TMP_Text>(FindObjectsSortMode.None))
            if (!string.IsNullOrEmpty(text.text)) Console.WriteLine("  " + Path(text.transform) + ": " + text.text);
        if (quit) Player.Quit();
        return result;
    }

    static void Log(string line) => Console.WriteLine("[player " + Time.time.ToString("F2", CultureInfo.InvariantCulture) + "s] " + line);

    static string Path(Transform t) => t.parent == null ? t.name : Path(t.parent) + "/" + t.name;

    // Performs the input if its object is active; false while it is not.
    static bool Take(string input)
    {
        if (input.StartsWith("key:"))
        {
            Input.Press(Enum.Parse<KeyCode>(input.Substring(4)));
            Log("press " + input.Substring(4));
            return true;
        }
        int eq = input.IndexOf('=');
        string target = eq >= 0 ? input.Substring(0, eq) : input;
        int colon = target.IndexOf(':');
        string arg = colon >= 0 ? target.Substring(colon + 1) : null;
        if (colon >= 0) target = target.Substring(0, colon);
        int dot = target.IndexOf('.');
        string typeName = target.Substring(0, dot), member = target.Substring(dot + 1);
        int index = 0, hash = typeName.IndexOf('#');
        if (hash >= 0) { string n = typeName.Substring(hash + 1); index = n == "*" ? -1 : int.Parse(n); typeName = typeName.Substring(0, hash); }

        var type = FindType(typeName) ?? throw new ArgumentException("no type " + typeName + " in " + input);
        var active = UnityEngine.Object.FindObjectsByType<MonoBehaviour>(FindObjectsSortMode.None)
            .Where(c => type.IsInstanceOfType(c) && c.isActiveAndEnabled).ToArray();
        // #* acts on each active one, none included (a sweep over no loot); the others wait for theirs.
        if (index >= 0 && active.Length <= index) return false;
        var obj = active.Length > 0 ? active[Math.Max(index, 0)] : null;

        if (eq >= 0)
        {
            var field = type.GetField(member, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            var inputField = (TMP_InputField)field.GetValue(obj);
            if (!inputField.gameObject.activeInHierarchy) return false;
            string text = input.Substring(eq + 1);
            // As the keyboard does: select the field, type each character, then end the edit.
            var events = EventSystem.current;
            if (events != null) events.SetSelectedGameObject(inputField.gameObject); else inputField.ActivateInputField();
            inputField.Append(text);
            if (events != null) events.SetSelectedGameObject(null); else inputField.DeactivateInputField();
            Log("type \"" + text + "\" into " + target);
            return true;
        }

        // A handler a button binds (with its argument), or a pointer or mouse message (OnPointerClick, OnMouseEnter).
        var method = type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
            .Where(m => m.Name == member && m.GetParameters().Length <= 1)
            .OrderBy(m => m.GetParameters().Length == (arg == null ? 0 : 1) ? 0 : 1).FirstOrDefault()
            ?? throw new ArgumentException("no handler " + member + " on " + typeName);
        var parameter = method.GetParameters().FirstOrDefault();
        object[] call = parameter == null ? Array.Empty<object>()
            : arg == null && parameter.ParameterType.IsAssignableFrom(typeof(PointerEventData))
                ? new object[] { new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left, clickCount = 1 } }
                : new[] { Convert(arg, parameter.ParameterType) };
        Log("click " + input);
        foreach (var each in index < 0 ? active : new[] { obj })
        {
            try { method.Invoke(each, BindingFlags.DoNotWrapExceptions, null, call, null); }
            catch (Exception e) { Debug.LogException(e); }
        }
        return true;
    }

    static object Convert(string arg, Type type) =>
        type.IsEnum ? Enum.Parse(type, arg) : System.Convert.ChangeType(arg, type, CultureInfo.InvariantCulture);

    static Type FindType(string name) =>
        new[] { typeof(GameCore).Assembly, typeof(MonoBehaviour).Assembly }
            .SelectMany(a => a.GetTypes()).FirstOrDefault(t => t.Name == name && typeof(MonoBehaviour).IsAssignableFrom(t));
}
