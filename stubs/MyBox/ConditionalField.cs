// Stand-in for MyBox's ConditionalField attribute, which shows a field in Unity's inspector only
// when another field has one of the given values. The game's files use it without importing
// MyBox, so it is declared in the global namespace. It has no effect at run time.
using System;

[AttributeUsage(AttributeTargets.Field)]
public sealed class ConditionalFieldAttribute : Attribute
{
    public ConditionalFieldAttribute(string fieldToCheck, params object[] compareValues) { }
}
