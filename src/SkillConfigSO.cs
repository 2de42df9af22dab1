using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Configuration of one skill, listed in SkillConfigDatabaseSO at the index of its SkillID.
/// </summary>
public class SkillConfigSO : ScriptableObject
{
    /// <summary>
    /// The database lists each skill at the index of its SkillID, so two skills that share an ID
    /// cannot both be listed.
    /// </summary>
    public int SkillID;                 //技能ID，与SkillDB中的值一致
    public string SkillName;            //技能名，本地化表的键前缀
    public Sprite SkillIcon;
    public List<SkillTag> Tags;         //技能标签
    public GameObject EffectPrefab;     //技能效果预制体，带有SkillEffectView
    /// <summary>
    /// The field has the same name as its enum, and C# still reads TargetType.Member here as the
    /// enum, so both uses compile.
    /// </summary>
    public TargetType TargetType;               //目标阵营，友方技能落在施法者一侧
    public TargetCountType TargetCountType;     //目标数量类型
    public int TargetCount;                     //多目标与随机目标的数量

    public float Cooldown;              //冷却时间
    public float CastTime;              //释放间隔（受攻速影响）
    public float Cost;                  //基础消耗
    public float CostIncPara;           //消耗的等级成长系数
    public ResourceType CostResource;   //消耗的资源类型
    public int SoulPointCost;           //灵魂点消耗

    public bool IsPassiveSkill;         //被动技能，不主动释放
    public bool NoNeedTarget;           //无需目标即可释放
    public bool IsProjectile;           //以投射物释放
    public int ExtraProjectileCnt;      //额外投射物数量
    public int ExtraRepeatCastCount;    //额外重复释放次数
    public float RepeatDelayTime;       //重复释放间隔，0为默认0.2秒
    public bool IsNeedToInstantiateEffect;  //效果由对象池生成并回收
    public bool IsNeedToInsertAutoSkill;    //灵魂技能可插入自动释放的技能
    public bool IsNeedToActivate;           //灵魂技能需要激活

    public ConditionCastType ConditionCastType; //灵魂技能的生效条件
    public GenEnergyType GenEnergyType;         //自动释放能量的来源
    public int GenEnergyValue;                  //每次触发增加的能量
    public List<SkillTag> RequireAutoSkillTag;  //插入技能需要的标签

    public EquipmentType[] EquipmentRequirements;       //装备需求
    public AttributeRequirement[] AttributeRequirements; //属性需求
}
