using UnityEngine;
using UnityEngine.Serialization;
public class EquipmentConfigSO : ItemConfigSO
{
    /// <summary>
    /// 装备类型
    /// </summary>
    public EquipmentType EquipmentType;

    /// <summary>
    /// 强化词缀掉落图标
    /// </summary>
    public Sprite EnhanceDropIcon;

    /// <summary>
    /// 强化词缀图标
    /// </summary>
    public Sprite EnhanceItemIcon;

    /// <summary>
    /// 强化词缀选项图标
    /// </summary>
    public Sprite EnhanceOptionIcon;
    /// <summary>
    /// 使用限在营地掉落以及只可合成，不存在战场掉落
    /// </summary>
    public bool IsLegendary;

    /// <summary>
    /// 装备掉落的技能
    /// </summary>
    public int ExtraSkillId = -1;

    /// <summary>
    /// 引用基础装备配置（多词条生成新装备时使用）
    /// </summary>
    public int BaseEquipmentId = -1;

    /// <summary>
    /// 出售的金币.小于0不允许出售
    /// </summary>
    public int FixedSellPrice = -1;
    /// <summary>
    /// 穿戴装备需求
    /// </summary>
    public AttributeRequirement[] AttributeRequirements;
}
