/*
 * Data for one stats modifier: a list of per-stat entries, each giving a condition, a stat, a
 * modifier kind and two values. It also carries an optional special effect, related faith types
 * and an icon.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class StatsModifierConfig
{
    public StatsConditionType StatsConditionType;
    public StatsType AttributeType;          //属性类型
    public ModifierType ModifierType;        //修饰类型
    public float StandardValue;             //基础值
    public float StandardDiffValue;         //差异化基础值
}

[System.Serializable]
public class StatsModifierConfigSO : ScriptableObject
{
    public int StatsModifierID;
    public string StatsModifierName;
    /// <summary>
    /// Being a list, one modifier asset can change several stats at once.
    /// </summary>
    public List<StatsModifierConfig> statsModifierConfig;
    public SpecialEffectType SpecialEffect;                     //是否包含特殊效果修饰符
    public List<FaithType> FaithTypes;         //如果是信念类型，其关联信念类型
    public Sprite Icon;
}
