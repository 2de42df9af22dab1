/*
 * Builds stat entries (StatsEntry) from config assets and applies their modifiers to stat totals.
 * A StatsEntry copies ID, name and special effect from a StatsModifierConfigSO and turns each
 * config row into a StatsModifier, either at the standard value or with a level-based, optionally
 * random value. Each StatsModifier scales its value by its Layer, and callers feed a running stat
 * through AddValue for additive modifiers and AddMultiValue for the multiply kinds.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class StatsEntry  // 外层 Entry 类
{
    public int StatsID { get; set; }              // ID
    public int StatsLevel { get; set; }           // 等级
    public string StatsName { get; set; }         // 名称
    public List<StatsModifier> StatsModifiers { get; set; }    // 词条修饰符列表
    public SpecialEffectType SpecialEffect { get; private set; }    // 特殊效果

    public StatsEntry()
    {
        // -1 marks an entry not tied to any config ID.
        StatsID = -1;
        StatsModifiers = new List<StatsModifier>();
    }

    public StatsEntry(StatsEntry other)
    {
        if (other == null)//如果复制的对象为空，则创建一个空的StatsEntry
        {
            StatsID = -1;
            StatsModifiers = new List<StatsModifier>();
            return;
        }
        StatsID = other.StatsID;
        StatsName = other.StatsName;
        SpecialEffect = other.SpecialEffect;
        StatsLevel = other.StatsLevel;

        // 深拷贝 StatsModifiers
        StatsModifiers = new List<StatsModifier>();
        // Each modifier goes through StatsModifier's copy constructor, so changing a copy's Value
        // or Layer does not affect the source entry.
        foreach (var modifier in other.StatsModifiers)
        {
            StatsModifiers.Add(new StatsModifier(modifier));
        }
    }

    /// <summary>
    /// Uses StandardValue unchanged and leaves StatsLevel at 0.
    /// </summary>
    public StatsEntry(StatsModifierConfigSO statsModifierConfig)
    {
        StatsID = statsModifierConfig.StatsModifierID;
        StatsName = statsModifierConfig.StatsModifierName;
        SpecialEffect = statsModifierConfig.SpecialEffect;
        StatsModifiers = new List<StatsModifier>();
        foreach (var modifierConfig in statsModifierConfig.statsModifierConfig)
        {
            StatsModifiers.Add(
                new StatsModifier(modifierConfig.AttributeType, //属性类型
                modifierConfig.StandardValue,//属性值
                modifierConfig.ModifierType//修饰符类型
                , modifierConfig.StatsConditionType)//条件类型
                );
        }
    }
    public StatsEntry(StatsModifierConfigSO statsModifierConfig, int statsLevel,bool isRandom = true)
    {
        StatsID = statsModifierConfig.StatsModifierID;
        StatsName = statsModifierConfig.StatsModifierName;
        SpecialEffect = statsModifierConfig.SpecialEffect;
        StatsLevel = statsLevel;
        StatsModifiers = new List<StatsModifier>();
        foreach (var modifierConfig in statsModifierConfig.statsModifierConfig)
        {
            StatsModifiers.Add(
                new StatsModifier(modifierConfig.AttributeType, //属性类型
                GetModifierValue(modifierConfig,statsLevel,isRandom),//属性值
                modifierConfig.ModifierType//修饰符类型
                , modifierConfig.StatsConditionType)//条件类型
                );
        }
    }

    private float GetModifierValue(StatsModifierConfig config,int level, bool isRandom)//只供构造函数使用，获取词条的具体属性值
    {
        // Each level moves the range up by StandardDiffValue; e.g. StandardValue 10,
        // StandardDiffValue 2 and level 3 give base 16 and max 18.
        float baseValue = config.StandardValue + level * config.StandardDiffValue;
        float maxValue = baseValue + config.StandardDiffValue;
        if(isRandom)
        {
            // Unity's float Random.Range can return either end, so the example yields a value in
            // 16..18; Increase modifiers are then rounded to whole numbers such as 17.
            float value = UnityEngine.Random.Range(baseValue, maxValue);
            if(config.ModifierType == ModifierType.Increase)
            {
                value = Mathf.RoundToInt(value);
            }
            return value;
        }
        else
        {
            // With isRandom false the low end of the range is used, 16 in the example.
            return baseValue;
        }
    }
}

[System.Serializable]
public class StatsModifier : IModifier
{
    public StatsType AttributeType;        // 修改的属性类型，生效的属性
    public float Value;                    // 修改的值
    public ModifierType ModifierType;      // 修改类型，如相加、百分比相乘等
    public StatsConditionType StatsConditionType { get; set; }  //修改条件类型，如是否使用了技能，是否开启条件修饰符等
    public int Layer = 1;                           // 该修饰符的层数

    public StatsModifier(StatsType attributeType, float value, ModifierType modifierType = ModifierType.Increase, StatsConditionType statsConditionType = StatsConditionType.None)
    {
        StatsConditionType = statsConditionType;
        AttributeType = attributeType;
        Value = value;
        ModifierType = modifierType;
        Layer = 1;
    }
    public StatsModifier(StatsModifier other)
    {
        StatsConditionType = other.StatsConditionType;
        AttributeType = other.AttributeType;
        Value = other.Value;
        ModifierType = other.ModifierType;
        Layer = other.Layer;
    }
    public StatsModifier(BuffStatsConfig statsConfig, int level = 1, int layer = 1)
    {
        StatsConditionType = statsConfig.StatsConditionType;
        AttributeType = statsConfig.AttributeType;
        // Buff modifiers grow linearly with level, e.g. BaseValue 5 and AddValuePerLevel 1 at
        // level 3 give 8.
        Value = statsConfig.BaseValue + statsConfig.AddValuePerLevel * level;
        ModifierType = statsConfig.ModifierType;
        Layer = layer;
    }

    public float GetFinalModifierValue()//获取最终修饰值 = 基础值 * 层数(对乘区类型做特化处理)
    {
        // Non-separate kinds scale linearly: Value 0.1 at Layer 3 gives 0.3.
        if (ModifierType != ModifierType.MultiplySeperate)
            return Value * Layer;
        else
        {
            // Per-attribute conditions stay linear as a factor: Value 0.1 at Layer 3 gives 1.3;
            // other separate multipliers compound instead, giving 1.1^3 = 1.331.
            if (StatsConditionType == StatsConditionType.PerStr || StatsConditionType == StatsConditionType.PerDex || StatsConditionType == StatsConditionType.PerInt)
                return 1 + Value * Layer;
            return Mathf.Pow((1 + Value), Layer);
        }
    }

    public void AddValue(ref float baseValue)////根据修饰符，修饰基本属性值
    {
        // Only Increase modifiers touch the flat total; other kinds leave baseValue unchanged.
        if (ModifierType == ModifierType.Increase)
        {
            baseValue += GetFinalModifierValue();
        }
    }

    public void AddMultiValue(ref float baseValue, ref float multiValue)////根据修饰符，修饰基本属性值以及乘区
    {
        // Multiply modifiers sum into one additive pool, while each MultiplySeperate modifier
        // multiplies multiValue on its own, so two 1.1 factors turn a multiValue of 1 into 1.21.
        if (ModifierType == ModifierType.Multiply)
        {
            baseValue += GetFinalModifierValue();
        }
        if (ModifierType == ModifierType.MultiplySeperate)
        {
            multiValue *= GetFinalModifierValue();
        }
    }
}
