// The start: plays the Unity player's part. It points Application.persistentDataPath at the save
// folder, builds each scene the game loads (Scenes.Build), runs frames of game time and stands in
// for the mouse and keyboard with the inputs given on the command line, taken in order as soon as
// their object is active (and, as in Unity, once the objects enabled before have run Start).
// An object is picked as (PICK below):
//   Type  Type#2  Type#*        the first active one of that type (a MonoBehaviour: the project's,
//                               or Button, Toggle, TMP_Dropdown, Slider, TMP_InputField); #N the Nth
//                               from 0; #* each one there is, as a mouse sweeping over them
//   Type@Bag  Type@Bag/Slot3#1  the first (#N: the Nth) whose object, or an object above it, is named
//                               Bag (a path of names: ends with Bag/Slot3); names have no dots
// The inputs:
//   PICK.Method  PICK.Method:arg   a call of a handler, as a bound button calls it, or of a pointer or
//                                  mouse message (OnPointerClick, OnMouseEnter); a pointer's arg is
//                                  left (the default), right, or double (two left clicks, the second
//                                  with clickCount 2): InventorySlotView#3.OnPointerClick:right
//   PICK  PICK:right  PICK:double  a click on that object (pointer down, up, click to its handlers, or
//                                  those of the first object above it that has some): Button@BagBtn
//   PICK.Field  PICK.Field[2]      a click on the widget (or object) a field holds, or an array's or
//                                  list's element: SwitchBtn@BagBtn.Button, Settings.NumTextToggles[1]
//   PICK.Field=text  PICK=text     into a widget: an input field's text replaced (all selected, typed,
//                                  the edit ended); a Dropdown's option picked (its index or text); a
//                                  Slider's value; a Toggle's isOn (clicked if it differs): Slider@MusicSlider=50
//   type:PICK=text                 an input field's text replaced as above, the edit left open (the
//                                  field keeps the focus): type:TMP_InputField@AffixInput=life
//   drag:PICK,PICK                 a drag from the first object onto the second: pointer down, begin
//                                  drag and drag on the first, then on a later frame (once the second is
//                                  active) enter the second, pointer up on the first,
//                                  drop on the second, end drag on the first, then exit the second:
//                                  drag:InventorySlotView@Inventory/Slot0,InventorySlotView@Inventory/Slot5
//   key:Escape                     a key press for one frame (a UnityEngine.KeyCode name)
//   hold:LeftControl ... release:LeftControl   a key held through the inputs between
//   --seconds N                    N seconds of game time
// A widget acts only while active and interactable, as a real click. At the end it prints the texts
// on screen (input fields' included), whether each toggle there is interactable, and each
// achievement Steam was given in the run. Options: --save DIR (the save folder), --seed N
// (UnityEngine.Random's seed).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using UnityEngine.UI;

public static class Program
{
    public const float FrameTime = 1f / 30f;
    // An input whose object is not active after this much game time is given up.
    const float WaitLimit = 120f;

    public static int Main(string[] args) => Run(args);

    /// <summary>Starts the game, takes the inputs, prints the texts on screen and the achievements; quits unless quit is false.</summary>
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
        SteamUserStats.ResetAllStats(true);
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
            // Taken once the scene has run a frame and the object is active; what was enabled since
            // the last frame runs Start first, as Unity runs it before the Update that takes input.
            bool taken = false;
            if (framesSinceLoad >= 1) { Player.RunStarts(); taken = Take(input); }
            if (taken)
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
        foreach (var field in UnityEngine.Object.FindObjectsByType<TMP_InputField>(FindObjectsSortMode.None))
            if (!string.IsNullOrEmpty(field.text)) Console.WriteLine("  " + Path(field.transform) + ": " + field.text);
        foreach (var toggle in UnityEngine.Object.FindObjectsByType<Toggle>(FindObjectsSortMode.None))
            Console.WriteLine("  " + Path(toggle.transform) + ": " + (toggle.interactable ? "interactable" : "not interactable"));
        foreach (var name in SteamUserStats.Achieved) Console.WriteLine("  achievement: " + name);
        if (quit) Player.Quit();
        return result;
    }

    static void Log(string line) => Console.WriteLine("[player " + Time.time.ToString("F2", CultureInfo.InvariantCulture) + "s] " + line);

    static string Path(Transform t) => t.parent == null ? t.name : Path(t.parent) + "/" + t.name;

    // Performs the input if its object is active; false while it is not.
    static bool Take(string input)
    {
        int colon = input.IndexOf(':');
        string verb = colon > 0 ? input.Substring(0, colon) : null, rest = input.Substring(colon + 1);
        if (verb == "key" || verb == "hold" || verb == "release")
        {
            var key = Enum.Parse<KeyCode>(rest);
            if (verb == "key") Input.Press(key); else if (verb == "hold") Input.Hold(key); else Input.Release(key);
            Log((verb == "key" ? "press" : verb) + " " + rest);
            return true;
        }
        if (verb == "drag") return Drag(rest);
        // type: is = into an input field with the edit left open.
        bool endEdit = verb != "type";
        if (!endEdit) input = rest;

        int eq = input.IndexOf('=');
        string value = eq >= 0 ? input.Substring(eq + 1) : null;
        string target = eq >= 0 ? input.Substring(0, eq) : input;
        colon = target.IndexOf(':');
        string arg = colon >= 0 ? target.Substring(colon + 1) : null;
        if (colon >= 0) target = target.Substring(0, colon);
        int dot = target.LastIndexOf('.');
        string member = dot >= 0 ? target.Substring(dot + 1) : null;
        var picked = Pick(dot >= 0 ? target.Substring(0, dot) : target, out var type);
        if (picked == null) return false;

        // A handler a button binds (with its argument), or a pointer or mouse message (OnPointerClick, OnMouseEnter).
        var method = member == null || value != null ? null : type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
            .Where(m => m.Name == member && m.GetParameters().Length <= 1)
            .OrderBy(m => m.GetParameters().Length == (arg == null ? 0 : 1) ? 0 : 1).FirstOrDefault();
        if (method != null)
        {
            var parameter = method.GetParameters().FirstOrDefault();
            bool pointer = parameter != null && parameter.ParameterType.IsAssignableFrom(typeof(PointerEventData));
            var (button, clicks) = pointer ? Button(arg) : (PointerEventData.InputButton.Left, 1);
            Log("click " + input);
            foreach (var each in picked)
                for (int n = 1; n <= clicks; n++)
                {
                    object[] call = parameter == null ? Array.Empty<object>()
                        : pointer ? new object[] { Pointer(button, n) } : new[] { Convert(arg, parameter.ParameterType) };
                    try { method.Invoke(each, BindingFlags.DoNotWrapExceptions, null, call, null); }
                    catch (Exception e) { Debug.LogException(e); }
                }
            return true;
        }

        // A widget: the picked object itself, or one its field holds.
        var widgets = picked.Select(c => member == null ? c : Held(c, member)).ToArray();
        if (widgets.Any(w => !w.gameObject.activeInHierarchy)) return false;
        Log((value == null ? "click " : endEdit ? "set " : "type ") + input);
        foreach (var w in widgets)
        {
            if (value == null) { var (button, clicks) = Button(arg); Click(w.gameObject, button, clicks); }
            else Set(w, value, endEdit);
        }
        return true;
    }

    // The active objects picked (one, or each for #*); null while there are not enough of them.
    static Component[] Pick(string pick, out Type type)
    {
        int index = 0, hash = pick.IndexOf('#');
        if (hash >= 0) { string n = pick.Substring(hash + 1); index = n == "*" ? -1 : int.Parse(n); pick = pick.Substring(0, hash); }
        int at = pick.IndexOf('@');
        string path = at >= 0 ? pick.Substring(at + 1) : null;
        if (at >= 0) pick = pick.Substring(0, at);
        var t = type = FindType(pick) ?? throw new ArgumentException("no type " + pick);
        var active = UnityEngine.Object.FindObjectsByType<MonoBehaviour>(FindObjectsSortMode.None)
            .Where(c => t.IsInstanceOfType(c) && c.isActiveAndEnabled && (path == null || Under(c.transform, path))).ToArray();
        // #* acts on each active one, none included (a sweep over no loot); the others wait for theirs.
        if (index < 0) return active;
        return active.Length > index ? new Component[] { active[index] } : null;
    }

    // Whether t or an object above it has that name, or a path of names ending so.
    static bool Under(Transform t, string path) => ("/" + Path(t) + "/").Contains("/" + path + "/");

    // The widget (or object) in c's field or property, or in an element of it: Field or Field[2].
    static Component Held(Component c, string member)
    {
        int bracket = member.IndexOf('[');
        string name = bracket >= 0 ? member.Substring(0, bracket) : member;
        const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        var field = c.GetType().GetField(name, flags);
        var property = field == null ? c.GetType().GetProperty(name, flags) : null;
        if (field == null && property == null) throw new ArgumentException("no handler or field " + name + " on " + c.GetType().Name);
        object held = field != null ? field.GetValue(c) : property.GetValue(c);
        if (bracket >= 0) held = ((System.Collections.IList)held)[int.Parse(member.Substring(bracket + 1).TrimEnd(']'))];
        return held as Component ?? (held as GameObject)?.transform
            ?? throw new ArgumentException(c.GetType().Name + "." + member + " holds no object");
    }

    // Left (the default), right or double (two left clicks).
    static (PointerEventData.InputButton, int) Button(string arg) => arg switch
    {
        null or "left" => (PointerEventData.InputButton.Left, 1),
        "right" => (PointerEventData.InputButton.Right, 1),
        "double" => (PointerEventData.InputButton.Left, 2),
        _ => throw new ArgumentException("no pointer button " + arg),
    };

    static PointerEventData Pointer(PointerEventData.InputButton button, int clickCount) =>
        new PointerEventData(EventSystem.current) { button = button, clickCount = clickCount, eligibleForClick = true };

    // Sends a pointer event to each active handler of T on the object, or (but for enter and exit)
    // on the first object above it that has one, as Unity's event system does.
    static void Send<T>(GameObject go, Action<T> call) where T : class, IEventSystemHandler
    {
        bool bubbles = typeof(T) != typeof(IPointerEnterHandler) && typeof(T) != typeof(IPointerExitHandler);
        for (var t = go.transform; t != null; t = bubbles ? t.parent : null)
        {
            var handlers = t.GetComponents<Component>().Where(c => c is T && (!(c is Behaviour b) || b.isActiveAndEnabled)).ToArray();
            foreach (var handler in handlers)
            {
                try { call((T)(object)handler); }
                catch (Exception e) { Debug.LogException(e); }
            }
            if (handlers.Length > 0) return;
        }
    }

    // A click as the mouse makes it on the object: pointer down, up and click, once a click.
    static void Click(GameObject go, PointerEventData.InputButton button, int clicks)
    {
        for (int n = 1; n <= clicks; n++)
        {
            var pointer = Pointer(button, n);
            pointer.pointerEnter = go;
            Send<IPointerDownHandler>(go, h => h.OnPointerDown(pointer));
            Send<IPointerUpHandler>(go, h => h.OnPointerUp(pointer));
            Send<IPointerClickHandler>(go, h => h.OnPointerClick(pointer));
        }
    }

    // A drag from one object onto another, with the left button: pressed on the first, moved onto
    // the second over the following frames (the input waits until the second is active, as a view
    // may show it only once the drag has begun) and released there.
    static PointerEventData dragPointer;

    static bool Drag(string ends)
    {
        int comma = ends.IndexOf(',');
        if (dragPointer == null)
        {
            var from = Pick(ends.Substring(0, comma), out _);
            if (from == null || from.Length == 0) return false;
            GameObject source = from[0].gameObject;
            Log("drag " + ends);
            dragPointer = Pointer(PointerEventData.InputButton.Left, 1);
            dragPointer.pointerDrag = source;
            Send<IPointerDownHandler>(source, h => h.OnPointerDown(dragPointer));
            dragPointer.dragging = true;
            Send<IBeginDragHandler>(source, h => h.OnBeginDrag(dragPointer));
            Send<IDragHandler>(source, h => h.OnDrag(dragPointer));
            return false;
        }
        var to = Pick(ends.Substring(comma + 1), out _);
        if (to == null || to.Length == 0) return false;
        GameObject target = to[0].gameObject, dragged = dragPointer.pointerDrag;
        var pointer = dragPointer;
        dragPointer = null;
        pointer.pointerEnter = target;
        pointer.pointerCurrentRaycast = new RaycastResult { gameObject = target };
        Send<IPointerEnterHandler>(target, h => h.OnPointerEnter(pointer));
        Send<IPointerUpHandler>(dragged, h => h.OnPointerUp(pointer));
        Send<IDropHandler>(target, h => h.OnDrop(pointer));
        Send<IEndDragHandler>(dragged, h => h.OnEndDrag(pointer));
        pointer.dragging = false;
        pointer.pointerDrag = null;
        Send<IPointerExitHandler>(target, h => h.OnPointerExit(pointer));
        return true;
    }

    // A value given to a widget as the player gives it (an input field's edit ended unless endEdit is false).
    static void Set(Component widget, string value, bool endEdit)
    {
        switch (widget)
        {
            case TMP_InputField field:
                TypeInto(field, value, endEdit);
                break;
            case TMP_Dropdown dropdown:
                int option = int.TryParse(value, out int i) ? i : dropdown.options.FindIndex(o => o.text == value);
                if (option < 0 || option >= dropdown.options.Count) throw new ArgumentException("no option " + value + " in " + widget.name);
                if (dropdown.IsActive() && dropdown.IsInteractable()) dropdown.value = option;
                break;
            case Slider slider:
                if (slider.IsActive() && slider.IsInteractable()) slider.value = float.Parse(value, CultureInfo.InvariantCulture);
                break;
            case Toggle toggle:
                if (toggle.isOn != bool.Parse(value)) Click(toggle.gameObject, PointerEventData.InputButton.Left, 1);
                break;
            default:
                throw new ArgumentException("no value to give " + widget.GetType().Name + " " + widget.name);
        }
    }

    // As the keyboard does: select the field (which selects its text) and type each character over
    // it; then end the edit, unless it is left open (the field keeps the focus).
    static void TypeInto(TMP_InputField field, string value, bool endEdit)
    {
        var events = EventSystem.current;
        if (events != null) events.SetSelectedGameObject(field.gameObject); else field.ActivateInputField();
        if (field.isFocused) field.Append(value);
        if (!endEdit) return;
        if (events != null) events.SetSelectedGameObject(null); else field.DeactivateInputField();
    }

    static object Convert(string arg, Type type) =>
        type.IsEnum ? Enum.Parse(type, arg) : System.Convert.ChangeType(arg, type, CultureInfo.InvariantCulture);

    static Type FindType(string name) =>
        new[] { typeof(GameCore).Assembly, typeof(MonoBehaviour).Assembly }
            .SelectMany(a => a.GetTypes()).FirstOrDefault(t => t.Name == name && typeof(MonoBehaviour).IsAssignableFrom(t));
}
