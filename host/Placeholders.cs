// Blank placeholders for the inspector references no scene file sets here. As Unity does for a
// serialized field, a string is "", an array or list is empty, a [Serializable] class is a new one
// and a [Serializable] struct a default one (the project's with their fields filled the same way);
// a reference to a Unity object gets a blank one: a GameObject is a new inactive child, a
// component is on a new child (inactive for the project's own classes, so they wake only when the
// game shows them; a reference to a class an ancestor holds is that ancestor), any other asset is
// new; a reference hidden from the inspector ([HideInInspector]) stays null, for the code fills
// it. The project's placeholders get their own fields filled the same way.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class Placeholders
{
    const int MaxDepth = 4;
    static readonly Assembly Game = typeof(GameCore).Assembly, Stubs = typeof(GameObject).Assembly;

    // The lengths the code indexes of the arrays no scene here builds otherwise: every hero
    // outfit takes its hair colour from one palette, by the index the save keeps; a sprite per
    // item quality, by (int)QualityType; a quest's colours from the quality above Normal; a colour
    // per world difficulty.
    static readonly int Qualities = Enum.GetValues(typeof(QualityType)).Length;
    static readonly Dictionary<string, int> Lengths = new Dictionary<string, int>
    {
        ["PlayerOutfit.HairColors"] = 8,
        ["InventorySlotView.QualitySprites"] = Qualities, ["CraftSlotView.QualitySprites"] = Qualities,
        ["ItemTooltip.QualitySprites"] = Qualities, ["InventoryBuybackRow.QualitySprites"] = Qualities,
        ["CloakView.Quality"] = Qualities, ["TrinketView.Quality"] = Qualities,
        ["QuestEntryView.BorderQualityColors"] = Qualities - 1, ["QuestEntryView.TextQualityColors"] = Qualities - 1,
        ["WorldDifficulty.DifficultyColors"] = Enum.GetValues(typeof(Difficulty)).Length,
    };

    /// <summary>An array of count placeholders of T, made under home.</summary>
    public static T[] Array<T>(int count, string name, Component home) => (T[])Array(typeof(T), count, name, home, 0);

    static Array Array(Type type, int count, string name, Component home, int depth)
    {
        var all = System.Array.CreateInstance(type, count);
        for (int i = 0; i < count; i++)
            all.SetValue(type.IsValueType ? Struct(all.GetValue(i), home, depth) : Make(type, name + i, home, depth), i);
        return all;
    }

    /// <summary>Gives every null serialized field of target (one of the project's objects) a placeholder.</summary>
    public static void Fill(object target) => Fill(target, target as Component, 0);

    static void Fill(object target, Component home, int depth)
    {
        for (var t = target.GetType(); t != null && t.Assembly == Game; t = t.BaseType)
            foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (f.IsInitOnly || f.IsNotSerialized || !(f.IsPublic || f.IsDefined(typeof(SerializeField)))) continue;
                if (f.IsDefined(typeof(SerializeReference))) continue;
                // A hidden reference is one no inspector sets: the code fills it at run time.
                if (f.IsDefined(typeof(HideInInspector)) && typeof(UnityEngine.Object).IsAssignableFrom(f.FieldType)) continue;
                object value = f.GetValue(target);
                if (f.FieldType.IsValueType) { f.SetValue(target, Struct(value, home, depth)); continue; }
                if (value is UnityEngine.Object o ? o : value != null) continue;
                object made = f.FieldType.IsArray && Lengths.TryGetValue(t.Name + "." + f.Name, out int length)
                    ? Array(f.FieldType.GetElementType(), length, f.Name, home, depth)
                    : Make(f.FieldType, f.Name, home, depth);
                if (made != null) f.SetValue(target, made);
            }
    }

    // A serialized struct of the project's (a default one, as Unity gives it) with its own fields
    // filled as a class's; any other value as it is.
    static object Struct(object value, Component home, int depth)
    {
        var type = value.GetType();
        if (type.Assembly == Game && type.IsSerializable && !type.IsEnum && depth <= MaxDepth && home != null) Fill(value, home, depth + 1);
        return value;
    }

    static object Make(Type type, string name, Component home, int depth)
    {
        if (type == typeof(string)) return "";
        if (type.IsArray) return System.Array.CreateInstance(type.GetElementType(), 0);
        if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(type);
        if (depth > MaxDepth || home == null) return null;
        if (type == typeof(GameObject))
        {
            var go = new GameObject(name);
            go.transform.SetParent(home.transform, false);
            go.SetActive(false);
            return go;
        }
        if (typeof(Component).IsAssignableFrom(type))
        {
            if (type == typeof(TMP_Text)) type = typeof(TextMeshProUGUI);
            if (type == typeof(Graphic)) type = typeof(Image);
            if (type.IsAbstract || type == typeof(Component) || type == typeof(Behaviour) || type == typeof(MonoBehaviour)) return null;
            bool own = type.Assembly == Game;
            if (own)
            {
                for (var t = home.transform; t != null; t = t.parent)
                    if (t.GetComponent(type) is Component ancestor) return ancestor;
            }
            // A UI component's object has a RectTransform, as in Unity.
            var child = typeof(UnityEngine.EventSystems.UIBehaviour).IsAssignableFrom(type)
                ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
            child.transform.SetParent(home.transform, false);
            if (own) child.SetActive(false);
            if (type == typeof(Transform)) return child.transform;
            var c = child.AddComponent(type);
            // A sprite resolver sets the sprite of the renderer beside it.
            if (c is UnityEngine.U2D.Animation.SpriteResolver) child.AddComponent<SpriteRenderer>();
            if (own) Fill(c, c, depth + 1);
            return c;
        }
        if (type.IsAbstract || typeof(Delegate).IsAssignableFrom(type)) return null;
        if (typeof(UnityEngine.Object).IsAssignableFrom(type))
        {
            var asset = New(type);
            if (type.Assembly == Game) Fill(asset, home, depth + 1);
            return asset;
        }
        if (type.IsClass && type.IsSerializable && (type.Assembly == Game || type.Assembly == Stubs)
            && type.GetConstructor(Type.EmptyTypes) != null)
        {
            var value = Activator.CreateInstance(type);
            if (type.Assembly == Game) Fill(value, home, depth + 1);
            return value;
        }
        return null;
    }

    static object New(Type type) =>
        type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
            ? Activator.CreateInstance(type, true) : RuntimeHelpers.GetUninitializedObject(type);
}
