using System;

/// <summary>
/// 属性需求: the value of one attribute needed to use an equipment or skill stone. A value type,
/// so cloning a config's array gives copies that can be adjusted freely.
/// </summary>
[Serializable]
public struct AttributeRequirement
{
    public AttributeType AttributeType;
    public int RequiredValue;
}
