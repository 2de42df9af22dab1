/*
 * Holds a player's skill record: ID, type, levels, cooldown, cost and a five-slot support gem
 * inventory. The constructors pick the inventory index by skill type, or copy another instance
 * field by field, and SetSupportGemInventoryIdx changes the index afterward for hand-dependent
 * skills. ContainsSupportGem is the query other code, such as the energy calculation, uses to test
 * for a gem by ID.
 */
using QFramework;
using System;
using UnityEngine;
using UnityEngine.Rendering;
using static UnityEngine.GraphicsBuffer;

/// <summary>
/// 这个类是角色用于技能使用及辅助宝石的类,玩家只会持有这个类
/// </summary>
[System.Serializable]
public class SkillInstance////玩家持有的技能实例类，记录了技能的基础信息，如类型\ID\等级，以及玩家在实例上的修改信息，计算后的技能数值（如伤害、消耗）由技能执行类计算
{
    public SkillType SkillType;////技能类型
    public int SkillID;////技能ID
    public int Level;////技能等级
    public float CurrentCooldown = 0;////当前冷却时间，为0时可以释放
    public Inventory SupportGems;////技能栏上辅助宝石的储存栏
    public SkillInstance AutoCastSkill = null;////自动释放的技能，如魂力技能扳机释放的技能
    public SuperNumber ModifyVaule = SuperNumber.Zero;////通过辅助宝石修改的属性值
    public bool IsLocked = false;////是否锁定
    public int RealLevel; //复制技能后，当前技能的实际等级
    public float ExtraDmgMultiplier;//额外的伤害倍率乘区，为了存储同样伤害的乘区的情况（如需要把多次造成的不同的伤害打包为一个伤害）
    public bool IsAutoRelease = false;//是否自动释放
    [NonSerialized] public bool ConsumedRage = false;//战意是否已被消耗（如果是，就不消耗了，仅用于点击技能）
    public SkillCost SkillCost;//消耗
    public bool OathbreakerSacrificeApplied = false;//誓破者技能的当前使用过的次数是否因为献祭已经算过了，避免重复结算
    public float LightbringerCycleMultiplier = 1f;//光明使者技能的循环倍率

    /// <summary>
    /// Five gem slots. ClickAttack and TrinketSkill get fixed inventory indices here, and other
    /// types keep the default until SetSupportGemInventoryIdx is called. Without a type the skill is
    /// a normal attack, as equipment skills are.
    /// </summary>
    public SkillInstance(int skillID, int level, SkillType skillType = SkillType.NormalAttack, bool isAutoRelease = false)
    {
        SkillID = skillID;
        Level = level;
        CurrentCooldown = 0f;
        SkillType = skillType;
        // Capacity 5 matches the fixed five-slot scan in ContainsSupportGem.
        SupportGems = new Inventory(5,InventoryType.SupportGem);
        if (skillType == SkillType.ClickAttack)
            SupportGems.SetInventoryIdx(10);
        else if (skillType == SkillType.TrinketSkill)
            SupportGems.SetInventoryIdx(18);
        AutoCastSkill = null;
        ModifyVaule = SuperNumber.Zero;
        // RealLevel starts equal to Level; AddEnergy scales energy by RealLevel, not Level.
        RealLevel = level;
        // 1 leaves damage unchanged as a multiplier.
        ExtraDmgMultiplier = 1;
        IsAutoRelease = isAutoRelease;
        SkillCost = default;
        OathbreakerSacrificeApplied = false;
        LightbringerCycleMultiplier = 1f;
    }
    public SkillInstance(SkillInstance skillInstance)
    {
        SkillID = skillInstance.SkillID;
        Level = skillInstance.Level;
        CurrentCooldown = skillInstance.CurrentCooldown;
        SkillType = skillInstance.SkillType;
        SupportGems = new Inventory(5, InventoryType.SupportGem);
        // Keeps the source's inventory index so the copy points at the same gem bar.
        SupportGems.SetInventoryIdx(skillInstance.SupportGems.InventoryIdx);
        for (int i = 0; i < SupportGems.Slots.Length; i++)
        {
            SupportGems.Slots[i].Item = skillInstance.SupportGems.Slots[i].Item;
            // ItemCount is counted up for each filled slot so the copy's count matches its items;
            // ContainsSupportGem returns false early when ItemCount is 0.
            if (SupportGems.Slots[i].Item != null)
                ++SupportGems.ItemCount;
        }
        // AutoCastSkill is taken from the source as the same reference, not duplicated.
        AutoCastSkill = skillInstance.AutoCastSkill;
        ModifyVaule = skillInstance.ModifyVaule;
        RealLevel = skillInstance.RealLevel;
        ExtraDmgMultiplier = skillInstance.ExtraDmgMultiplier;
        IsAutoRelease = skillInstance.IsAutoRelease;
        ConsumedRage = skillInstance.ConsumedRage;
        // SkillCost is rebuilt from its four parts: HP, mana, gold and soul points.
        SkillCost = new(skillInstance.SkillCost.HpCost, skillInstance.SkillCost.ManaCost, skillInstance.SkillCost.GoldCost, skillInstance.SkillCost.SoulPointCost);
        OathbreakerSacrificeApplied = skillInstance.OathbreakerSacrificeApplied;
        LightbringerCycleMultiplier = skillInstance.LightbringerCycleMultiplier;
    }

    /// <summary>
    /// 设置该技能支持宝石栏的索引
    /// </summary>
    /// <param name="isMainHand"></param>
    public void SetSupportGemInventoryIdx(bool isMainHand)
    {
        // Main hand uses index 11, off hand 12.
        SupportGems.SetInventoryIdx(isMainHand ? 11 : 12);
    }
    /// <summary>
    /// 复制技能辅助宝石栏（用于复制副本技能，在副本中修改了技能栏的技能数据后，用副本的辅助宝石栏替换原技能的辅助宝石栏）
    /// </summary>
    /// <param name="otherSkill"></param>
    public void CopySupportGems(SkillInstance otherSkill)
    {
        this.SupportGems = otherSkill.SupportGems;
    }
    /// <summary>
    /// 该技能是否包含某辅助宝石
    /// </summary>
    /// <param name="gemID"></param>
    /// <returns></returns>
    public bool ContainsSupportGem(int gemID)
    {
        // A null inventory or a zero ItemCount answers false without touching the slots.
        if (SupportGems == null || SupportGems.ItemCount == 0)
            return false;
        for (int i = 0; i < 5; i++)
        {
            // Empty slots are skipped; filled slots are cast to SupportGem to read their ID.
            if (SupportGems.Slots[i].Item != null && ((SupportGem)SupportGems.Slots[i].Item).SupportGemID == gemID)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Sets any inventory index, unlike the bool overload, which only chooses 11 or 12.
    /// </summary>
    public void SetSupportGemInventoryIdx(int inventoryIdx)
    {
        SupportGems.SetInventoryIdx(inventoryIdx);
    }
}
