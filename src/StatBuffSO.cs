/*
 * Stat buff asset listing per-stat modifier settings, each with a base value, per-level growth and
 * modifier type, plus how repeated application combines.
 */
using System.Collections.Generic;
using UnityEngine;
[System.Serializable]
public struct BuffStatsConfig
{
    [SerializeField]
    private StatsConditionType _StatsConditionType; //是否是被动属性
    public StatsType AttributeType; //属性类型
    public float BaseValue;
    public float AddValuePerLevel;
    public ModifierType ModifierType;
    public StatsConditionType StatsConditionType
    {
        // A readonly getter lets readonly copies read it without a defensive copy.
        readonly get => _StatsConditionType;
        set => _StatsConditionType = value;
    }
}
public class StatBuffSO : BuffSO
{
    public List<BuffStatsConfig> StatModifierConfigs;
    /// <summary>
    /// Accumulate makes RefreshBuff add the new instance's modifier values onto the existing ones.
    /// </summary>
    public StatsBuffAddType StatsBuffAddType;
}
