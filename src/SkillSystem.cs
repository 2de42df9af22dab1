/*
 * Manages the selected hero's skills: cast-sequence positions, soul-skill activation, support gem
 * stat effects, level, cost and cooldown maths, and the values shown in skill descriptions. Most
 * state lives in the current hero save, where SkillInventory slots hold SkillStones,
 * SkillCastSequence stores inventory indices with -1 for an empty position, and ActiveSoulSkills
 * lists the active soul skills; PlayerModel dictionaries record which modifiers are currently
 * applied. Mutating methods write this data first and then send events such as
 * SetSkillSequenceEvent or ModifySkillLockEvent so views can refresh. Cost, interval and cooldown
 * helpers read RealLevel, which CalSkillExtraLevel and UpdateEquipedSkill must have refreshed
 * beforehand.
 */
using System.Collections.Generic;
using System.Linq;
using QFramework;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Tables;
using Object = UnityEngine.Object;

public class SkillSystem : AbstractSystem
{
    /// <summary>
    /// Both models are cached once in OnInit. Every method indexes GameSaveData.HeroSaveDatas by
    /// _PlayerModel.SelectSaveIdx, so all reads and writes follow whichever hero save is currently
    /// selected.
    /// </summary>
    private PlayerModel _PlayerModel;
    private GameCoreModel _GameCoreModel;
    
    protected override void OnInit()
    {
        _PlayerModel = this.GetModel<PlayerModel>();
        _GameCoreModel = this.GetModel<GameCoreModel>();
    }
    
    /// <summary>
    /// Stores an inventory slot index, or -1 to empty the position, at a cast-sequence position and
    /// notifies listeners with that position. Neither argument is range-checked.
    /// GetSkillInstanceFromSequence later turns the stored index back into a SkillInstance.
    /// </summary>
    public void SetSkill(int position, int skillPosition)
    {
        _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].SkillCastSequence[position] = skillPosition;
        this.SendEvent(new SetSkillSequenceEvent(position));

        // Only a real assignment (index 0 or above) completes the SkillEquip guidance step;
        // clearing a position with -1 does not.
        if (skillPosition >= 0)
            GuidanceProgressStore.Complete(GuidanceTopic.SkillEquip);
    }

    /// <summary>
    /// Swaps the inventory indices held at two cast-sequence positions and sends one event per
    /// position so both views refresh. Swapping a position with itself returns before anything is
    /// sent.
    /// </summary>
    public void SwitchSkillCast(int position1, int position2)
    {
        if (position1 == position2)
            return;
        int tmp = _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].SkillCastSequence[position1];
        _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].SkillCastSequence[position1] = _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].SkillCastSequence[position2];
        _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].SkillCastSequence[position2] = tmp;
        this.SendEvent(new SetSkillSequenceEvent(position1));
        this.SendEvent(new SetSkillSequenceEvent(position2));
    }

    /// <summary>
    /// Turns a percent attack speed into a cast interval: speed 100 becomes 1.0, support gems scale
    /// it, and the configured CastTime is divided by the result. Example: CastTime 1.2 at speed 100
    /// with SpeedPhySup gives 1.2 / 1.15 ≈ 1.04 seconds; adding HeavyStrikeSup gives 1.2 / 0.69 ≈
    /// 1.74.
    /// </summary>
    public float GetAttackInterval(SkillInstance skillInstance, int attackSpeed)
    {
        float actualAttackSpeed = attackSpeed * 0.01f;
        if (skillInstance.ContainsSupportGem(SupportGemDB.SpeedPhySup))
            actualAttackSpeed *= 1.15f;
        if (skillInstance.ContainsSupportGem(SupportGemDB.SpeedCastSup))
            actualAttackSpeed *= 1.2f;
        if (skillInstance.ContainsSupportGem(SupportGemDB.HeavyStrikeSup))
            actualAttackSpeed *= 0.6f;
        float result = GetSkillConfig(skillInstance.SkillID).CastTime / actualAttackSpeed;
        // The interval never drops below 0.1 seconds, however high the speed.
        if (result > 0.1f)
            return result;
        else
            return 0.1f;
    }

    /// <summary>
    /// Builds the full resource cost of one cast. Click and normal attacks add flat per-type costs
    /// from caster stats, every skill adds its level-scaled config cost (cost1), then support gems
    /// and conditions scale or zero these before they are split between HP and MP. Soul point cost
    /// comes only from config and is not zeroed by ResurgenceSup.
    /// </summary>
    public SkillCost GetSkillCost(SkillInstance skillInstance, UnitStats casterStats)
    {
        var cost = new SkillCost();
        SkillConfigSO config = GetSkillConfig(skillInstance.SkillID);
        float goldCost = 0;
        float soulPointCost = 0;
        
        float manaCost = 0;
        float extraHpCost = 0;
        
        // Click attacks pay gold and mana, both scaled by ManaCost_Percent; mana is clamped at 0
        // here, gold is not.
        if (skillInstance.SkillType == SkillType.ClickAttack)
        {
            goldCost = Mathf.RoundToInt(casterStats.GetStatsValue(StatsType.ManaCost_Percent) * 0.01f * casterStats.GetStatsValue(StatsType.ClickGoldCost));
            manaCost= Mathf.RoundToInt(casterStats.GetStatsValue(StatsType.ManaCost_Percent) * 0.01f * casterStats.GetStatsValue(StatsType.ClickManaCost)) < 0 ? 0 : Mathf.RoundToInt(casterStats.GetStatsValue(StatsType.ManaCost_Percent) * 0.01f * casterStats.GetStatsValue(StatsType.ClickManaCost));
        }
        
        // Normal attacks pay a flat HP amount plus a percent of max MP; for example
        // BaseAtkMpCost_Percent 5 with 400 max MP gives 20 mana.
        if (skillInstance.SkillType == SkillType.NormalAttack)
        {
            extraHpCost = casterStats.GetStatsValue(StatsType.BaseAtkHpCost);
            manaCost = casterStats.GetStatsValue(StatsType.BaseAtkMpCost_Percent) * 0.01f * casterStats.GetResourceStatsValue(StatsType.MaxMP).ToIntClamped();
        }
        
        if (config.SoulPointCost > 0)
            soulPointCost = config.SoulPointCost;
        
        // Summon skills scale their soul point cost by SummonSoulPointsCost_Percent, so 80 turns a
        // config cost of 10 into 8.
        if (config.Tags.Contains(SkillTag.Summon))
            soulPointCost *= (casterStats.GetStatsValue(StatsType.SummonSoulPointsCost_Percent) * 0.01f);

        // cost1 is the level-scaled config cost further scaled by ManaCost_Percent: a level cost
        // of 30 stays 30 at 100 and halves to 15 at 50.
        float cost1 = casterStats.GetStatsValue(StatsType.ManaCost_Percent) * 0.01f * GetLevelCost(config.Cost, config.CostIncPara, skillInstance.RealLevel, config.CostResource);
        if (skillInstance.SkillType == SkillType.TrinketSkill)
            cost1 *= (casterStats.GetStatsValue(StatsType.TrinketCost_Percent) * 0.01f);

        if (skillInstance.ContainsSupportGem(SupportGemDB.SaveManaSup))
        {
            cost1 *= 0.7f;
            goldCost *= 0.7f;
            manaCost *= 0.7f;
            extraHpCost *= 0.7f;
        }
        // ResurgenceSup while the Surrounded condition is active zeroes HP, MP and gold costs but
        // leaves the soul point cost untouched.
        if (skillInstance.ContainsSupportGem(SupportGemDB.ResurgenceSup) &&
            _PlayerModel.AddedConditionStats.Contains(StatsConditionType.Surrounded))
        {
            cost1 = 0;
            goldCost = 0;
            manaCost = 0;
            extraHpCost = 0;
        }

        if (skillInstance.ContainsSupportGem(SupportGemDB.CellDivisionSup))
            soulPointCost *= 1.2f;
        // Gold and soul points are rounded here, before the HP/MP split, so the insert surcharge
        // below works on whole numbers.
        cost.GoldCost = Mathf.RoundToInt(goldCost);
        cost.SoulPointCost = Mathf.RoundToInt(soulPointCost);
        if (cost1 < 0)
            cost1 = 0;

        
        // For MP skills the attack mana cost joins cost1 and a clamped fraction moves to HP,
        // rounded up. Example: cost1 100 with ManaCostTransferToHP_Percent 30 gives HpCost 30 plus
        // any extra HP cost, and ManaCost 70. For any other CostResource only cost1 becomes
        // HpCost, so the click or normal-attack mana and extra HP amounts are not added in that
        // branch.
        if (config.CostResource == ResourceType.MP)
        {
            cost1 += manaCost;
            int transferHpCost = Mathf.CeilToInt(Mathf.Clamp01(casterStats.GetStatsValue(StatsType.ManaCostTransferToHP_Percent) * 0.01f) * cost1);
            cost.HpCost = transferHpCost + Mathf.RoundToInt(extraHpCost);
            cost.ManaCost = Mathf.RoundToInt(cost1 - transferHpCost) < 0 ? 0 : Mathf.RoundToInt(cost1 - transferHpCost);
            
        }
        else
            cost.HpCost = Mathf.RoundToInt(cost1);
        
        
        //主动魔法插入时，材料消耗额外增加cost的10%
        if (skillInstance.SkillType == SkillType.ActiveSkill && IsSkillInstanceInsert(skillInstance)) 
        {
            // Each already-rounded cost grows by 10% per second of the skill's actual cooldown;
            // for example ManaCost 50 with a 4 second cooldown becomes 50 + 20 = 70. The cooldown
            // is recomputed for each of the four resources.
            cost.HpCost += Mathf.RoundToInt(cost.HpCost * GetActualSkillCD(skillInstance, casterStats) / 1f * 0.1f);
            cost.ManaCost += Mathf.RoundToInt(cost.ManaCost * GetActualSkillCD(skillInstance, casterStats) / 1f * 0.1f);
            cost.GoldCost += Mathf.RoundToInt(cost.GoldCost * GetActualSkillCD(skillInstance, casterStats) / 1f * 0.1f);
            cost.SoulPointCost += Mathf.RoundToInt(cost.SoulPointCost * GetActualSkillCD(skillInstance, casterStats) / 1f * 0.1f);
        }

        return cost;
    }

    /// <summary>
    /// Cost grows geometrically with level. Past level 20, MP skills with growth above 1 stop
    /// compounding and add 10% of the level-20 cost per extra level instead. Example: cost 10,
    /// growth 1.1: level 10 gives 10 × 1.1^10 ≈ 25.9, level 25 gives 10 × 6.73 × 1.5 ≈ 100.9. A
    /// growth of 0 or less is treated as 1, leaving the cost flat.
    /// </summary>
    public static float GetLevelCost(float cost, float costGrowth, int level, ResourceType resource = ResourceType.MP)
    {
        return resource == ResourceType.MP && costGrowth > 1f && level > 20
            ? cost * Mathf.Pow(costGrowth, 20) * (1 + 0.1f * (level - 20))
            : cost * Mathf.Pow(costGrowth > 0f ? costGrowth : 1, level);
    }

    /// <summary>
    /// Only Provoke's cooldown scales with level; every other skill returns its configured
    /// Cooldown. For Provoke the reduction approaches 25% as level rises: level 21 gives safeLevel
    /// 20 and 1 − 0.25 × 20 / 40 = 0.875 of the base. Level 1 or below keeps the full cooldown.
    /// </summary>
    public static float GetLevelCooldown(SkillConfigSO config, int level)
    {
        float safeLevel = Mathf.Max(0f, level - 1);

        if (config.SkillID != SkillDB.Provoke)
            return config.Cooldown;

        return config.Cooldown * (1f - 0.25f * safeLevel / (safeLevel + 20f));
    }

    /// <summary>
    /// Starts from the level cooldown and applies reductions in a fixed order: StoreEnergy first
    /// loses 0.2 seconds per real level, then click attacks return early scaled only by
    /// ClickFreq_Percent, so CoolDownSup never affects them. With no stats passed, the player stats
    /// from InfoSystem are used.
    /// </summary>
    public float GetActualSkillCD(SkillInstance skillInstance, UnitStats unitStats = null)
    {
        if (unitStats == null)
            unitStats = this.GetSystem<InfoSystem>().GetPlayerStats();
        float baseCD = GetLevelCooldown(GetSkillConfig(skillInstance.SkillID), skillInstance.RealLevel);
        if (skillInstance.SkillID == SkillDB.StoreEnergy)
            baseCD -= 0.2f * skillInstance.RealLevel;
        // Example: base 1.0 with ClickFreq_Percent 50 gives 1.0 × 100 / 150 ≈ 0.67 seconds.
        if (skillInstance.SkillType == SkillType.ClickAttack)
            return baseCD * 100 / (100 + unitStats.GetStatsValue(StatsType.ClickFreq_Percent));

        if (skillInstance.ContainsSupportGem(SupportGemDB.CoolDownSup))
            baseCD *= 0.7f;
        
        // Only active and soul skills use CoolDownAccelerate_Percent: base 10 with CoolDownSup
        // becomes 7, and with 40 acceleration 7 × 100 / 140 = 5. Other types return the
        // gem-adjusted base.
        if (skillInstance.SkillType == SkillType.ActiveSkill || skillInstance.SkillType == SkillType.SoulSkill)
        {
            return baseCD * 100 / (100 + unitStats.GetStatsValue(StatsType.CoolDownAccelerate_Percent));
        }

        
        return baseCD;
    }
    

    /// <summary>
    /// Returns the skill of the SkillStone in this inventory slot of the current hero, or null for
    /// an empty slot; slotIdx must lie within the inventory's Slots.
    /// </summary>
    public SkillInstance GetSkillInstance(int slotIdx)
    {
        if (_GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].SkillInventory.Slots[slotIdx].Item == null) return null;
        return (_GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].SkillInventory.Slots[slotIdx].Item as SkillStone).skill;
    }
    
    public SkillInstance GetClickSkillInstance()
    {
        return _PlayerModel.ClickSkillInstance;
    }
    
    public SkillInstance GetMainHandSkillInstance()
    {
        return _PlayerModel.MainHandSkillInstance;
    }
    
    public SkillInstance GetOffHandSkillInstance()
    {
        return _PlayerModel.OffHandSkillInstance;
    }

    /// <summary>
    /// The cast sequence stores inventory indices with -1 meaning empty; the returned instance is
    /// the one held in that inventory slot.
    /// </summary>
    public SkillInstance GetSkillInstanceFromSequence(int position)
    {
        int inventoryIdx = _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].SkillCastSequence[position];
        if (inventoryIdx == -1) return null;
        return GetSkillInstance(inventoryIdx);
    }
    
    /// <summary>
    /// The skill ID is used directly as an index into the SkillDB list, so IDs must match list
    /// positions.
    /// </summary>
    public SkillConfigSO GetSkillConfig(int skillID)
    {
        return this.GetModel<GameDBModel>().SkillDB.Skills[skillID];
    }
    
    /// <summary>
    /// Support gem IDs likewise index straight into SupportGemConfigs.
    /// </summary>
    public SupportGemConfigSO GetSupportGemConfig(int gemID)
    {
        return this.GetModel<GameDBModel>().SupportGemDB.SupportGemConfigs[gemID];
    }

    /// <summary>
    /// Decides whether a support gem may go on a skill, showing a localized modal for each refusal.
    /// -1 is refused without a modal. A gem already on the skill is refused; otherwise the gem's
    /// RequireTag decides: containing None accepts any skill, else the skill config must share at
    /// least one tag with it.
    /// </summary>
    public bool CanEquipSpportGem(int gemID, SkillInstance skillInstance)
    {
        if (gemID == -1) return false;
        for (int i = 0; i < skillInstance.SupportGems.Slots.Length; i++)
        {
            if (skillInstance.SupportGems.Slots[i].Item != null
                && (skillInstance.SupportGems.Slots[i].Item as SupportGem).SupportGemID == gemID)
            {
                // Both modal buttons only close the window; the refusal result is already fixed by
                // the return below.
                SystemManager.instance.ModalWindow.ShowWindow("",
                    new LocalizedString("GameInfoTable", "SameSupportGemEquiped")
                        .GetLocalizedString(),
                    null,
                    new LocalizedString("GameInfoTable",
                    "ModalWindowConfirm").GetLocalizedString(),
                    "",
                    "",
                    () => { SystemManager.instance.ModalWindow.ClosePanel(); },
                    () => { SystemManager.instance.ModalWindow.ClosePanel(); });
                return false;
            }
        }
            
        SupportGemConfigSO config = GetSupportGemConfig(gemID);
        if (config.RequireTag.Contains(SkillTag.None))
            return true;
        List<SkillTag> ownerTags = GetSkillConfig(skillInstance.SkillID).Tags;
        if (ownerTags.Intersect(config.RequireTag).Any())
            return true;
        SystemManager.instance.ModalWindow.ShowWindow("",
            new LocalizedString("GameInfoTable", "SkillNotSuitSupportGem")
                .GetLocalizedString(),
            null,
            new LocalizedString("GameInfoTable", "ModalWindowConfirm").GetLocalizedString(),
            "",
            "",
            () => { SystemManager.instance.ModalWindow.ClosePanel(); },
            () => { SystemManager.instance.ModalWindow.ClosePanel(); });
        return false;
    }

     /// 供UI按钮调用，返回是否成功激活灵魂技能（资源未耗尽）
    public bool TryActiveSoulSkill(int index)
    {
        // Available soul points are the SoulPoint stat minus UsedSoulPoint; 10 total with 6 used
        // leaves 4, so a skill costing 5 is refused with a modal and nothing changes.
        SkillInstance skillInstance = GetSkillInstance(index);
        if (_PlayerModel.PlayerStats.GetStatsValue(StatsType.SoulPoint) - _PlayerModel.UsedSoulPoint < GetSkillCost(skillInstance,_PlayerModel.PlayerStats).SoulPointCost)
        {
            SystemManager.instance.ModalWindow.ShowWindow("",
                new LocalizedString("GameInfoTable", "SoulPointIsNotEnough")
                    .GetLocalizedString(),
                null,
                new LocalizedString("GameInfoTable",
                    "ModalWindowConfirm").GetLocalizedString(),
                "",
                "",
                () => { SystemManager.instance.ModalWindow.ClosePanel(); },
                () => { SystemManager.instance.ModalWindow.ClosePanel(); });
            return false;
        }
        
        // The skill must be in ActiveSoulSkills before ActiveSoulSkill runs, because CalGemEffect
        // counts a soul skill's gems as active only when that list contains it.
        _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].ActiveSoulSkills.Add(skillInstance);
        ActiveSoulSkill(skillInstance);
        if (GuidanceView.SoulReady(skillInstance))
            GuidanceProgressStore.Complete(GuidanceTopic.SoulSkill);

        return true;
    }
    
    /// <summary>
    /// Applies every effect of an activated soul skill: registers its auto-cast wrapper,
    /// recalculates gem modifiers and real level, applies its stat effect, charges its soul point
    /// cost, refreshes the equipped pet and announces the change. DeactiveSoulSkill undoes the same
    /// steps.
    /// </summary>
    public void ActiveSoulSkill(SkillInstance soulSkill)
    {
        SkillConfigSO config = GetSkillConfig(soulSkill.SkillID);
        if (config.IsNeedToInsertAutoSkill)
        {
            var c = new AutoCastSkillEffectInstance(config.GenEnergyType,
                config.GenEnergyValue, soulSkill);
            c.AutoCastSkill = soulSkill.AutoCastSkill;
            // Dictionary.Add throws when the key already exists, so each soul skill ID can be
            // registered only once until DeactiveSoulSkill removes it.
            _PlayerModel.AutoCastSkillInstances.Add(soulSkill.SkillID, c);
        }
        CalSkillGemsEffect(soulSkill);

        //calc SoulEffect
        if (config.ConditionCastType == ConditionCastType.ApplyStats)
            ApplySoulEffect(soulSkill.SkillID, GetSoulEffect(soulSkill));
        // UsedSoulPoint is the total that TryActiveSoulSkill, CanUseSkillInstance and IsResEnough
        // compare against the SoulPoint stat.
        this.GetSystem<BattleManageSystem>().ModifyUsedSoulPoint(GetSkillCost(soulSkill, _PlayerModel.PlayerStats).SoulPointCost);
        
        this.GetSystem<PetSystem>().UpdateEquippedPet();
        this.SendEvent(new ModifySoulSkillActiviable(soulSkill.SkillID, true));
    }

    /// <summary>
    /// Builds the stat modifier a soul skill grants from its real level, the given player stats and
    /// a 1.1 ResearchSup bonus. Skill IDs not listed return null, which ApplySoulEffect treats as
    /// remove-only. Passing playerStats computes the effect against a stats object other than the
    /// live one.
    /// </summary>
    public StatsModifier GetSoulEffect(SkillInstance soulSkill, PlayerStats playerStats = null)
    {
        if (playerStats == null)
            playerStats = _PlayerModel.PlayerStats;
        float researchSupBonus = soulSkill.ContainsSupportGem(SupportGemDB.ResearchSup) ? 1.1f : 1f;
        switch (soulSkill.SkillID)
        {
            case var id when id == SkillDB.MagicFirewood:
                return new StatsModifier(StatsType.ExtraIgniteDmg, (playerStats.MaxMP.ToIntClamped()) * (0.01f + 0.001f * soulSkill.RealLevel) * researchSupBonus, ModifierType.Multiply);
            case var id when id == SkillDB.PoisonResearch:
                // Example: Dexterity 100 at real level 10 gives 100 / 5 × (3 + 2) = 100 percent
                // poison damage, 110 with ResearchSup.
                return new StatsModifier(StatsType.PoisonDmg_Percent,
                    playerStats.GetStatsValue(StatsType.Dexterity) / 5 * (3 + 0.2f * soulSkill.RealLevel) * researchSupBonus);
            case var id when id == SkillDB.PetTraining:
                // By operator precedence the ResearchSup bonus multiplies only the per-level part,
                // not the 0.2 base: level 10 gives 0.2 + 0.1 × 1.1 = 0.31.
                return new StatsModifier(StatsType.AllDamage_Percent, 0.2f + soulSkill.RealLevel * 0.01f * researchSupBonus, ModifierType.MultiplySeperate);
            case var id when id == SkillDB.ShakeEarth:
                return new StatsModifier(StatsType.TerrainDmg_Percent, playerStats.GetStatsValue(StatsType.Strength) * (1 + 0.1f * soulSkill.RealLevel) * researchSupBonus);
            case var id when id == SkillDB.HolyShieldEcho:
                return new StatsModifier(StatsType.BlockShieldRegen,
                    playerStats.MaxShield.ToIntClamped() * (0.005f + 0.0005f * soulSkill.RealLevel) * researchSupBonus);
            case var id when id == SkillDB.ThunderShelter:
                // This modifier carries the ShieldActive condition, so ApplySoulEffect files it
                // under that condition instead of applying it outright.
                return new StatsModifier(StatsType.ThunderDmg_Percent, (15 + soulSkill.RealLevel) * researchSupBonus, ModifierType.Increase, StatsConditionType.ShieldActive);
            case var id when id == SkillDB.ThornArmor:
                // Capped at 80: level 30 gives 20 + 60 = 80, and higher levels or the bonus add
                // nothing further.
                return new StatsModifier(StatsType.ThornsIgnoreArmor_Percent, Mathf.Min(80, (20 + 2 * soulSkill.RealLevel) * researchSupBonus));
            case var id when id == SkillDB.FaithReturn:
            {
                // At least 1 MP per block is granted even with little max MP; 1000 max MP at level
                // 10 gives 1000 × 0.01 = 10.
                float actualValue = playerStats.MaxMP.ToIntClamped() * (0.005f + 0.0005f * soulSkill.RealLevel) * researchSupBonus;
                return new StatsModifier(StatsType.BlockMpRegen,Mathf.Max(1, actualValue));
            }
            case var id when id == SkillDB.ImmovableFortress:
                // Capped at 20: 5 + 0.5 × level reaches the cap at level 30 without the bonus.
                return new StatsModifier(StatsType.ExtraMaxBlockRate_Percent,
                    Mathf.Min(20, (5 + 0.5f * soulSkill.RealLevel) * researchSupBonus));
        }

        return null;
    }

    // 应用灵魂技能加成，按 StatsConditionType 路由
    private void ApplySoulEffect(int skillId, StatsModifier modifier, PlayerStats playerStats = null)
    {
        if (playerStats == null)
            playerStats = _PlayerModel.PlayerStats;

        RemoveSoulEffect(skillId, playerStats);
        if (modifier == null) return;

        if (modifier.StatsConditionType == StatsConditionType.None)
        {
            playerStats.ApplyStatsModifier(modifier);
        }
        else
        {
            // Conditional modifiers are stored in ConditionStatsDict under their condition, with
            // the list created on first use, rather than applied outright.
            if (!playerStats.ConditionStatsDict.TryGetValue(modifier.StatsConditionType, out var existingList))
            {
                existingList = new List<StatsModifier>();
                playerStats.ConditionStatsDict.Add(modifier.StatsConditionType, existingList);
            }
            existingList.Add(modifier);
            // 若条件当前已满足（比如格挡中），立即生效
            if (_PlayerModel.AddedConditionStats.Contains(modifier.StatsConditionType)
                && (object)playerStats == this.GetSystem<InfoSystem>().GetPlayerStats())
                playerStats.ApplyStatsModifier(modifier);
        }
        playerStats.SoulSkillEffectDict[skillId] = modifier;
    }

    /// <summary>
    /// Undoes ApplySoulEffect for one skill: removes the recorded modifier from the stats and from
    /// its condition list if it has a condition, then drops the record. A skill with no record
    /// returns unchanged.
    /// </summary>
    private void RemoveSoulEffect(int skillId, PlayerStats playerStats = null)
    {
        if (playerStats == null)
            playerStats = _PlayerModel.PlayerStats;

        if (!playerStats.SoulSkillEffectDict.TryGetValue(skillId, out var modifier)) return;
        playerStats.RemoveStatsModifier(modifier);
        if (modifier.StatsConditionType != StatsConditionType.None
            && playerStats.ConditionStatsDict.TryGetValue(modifier.StatsConditionType, out var list))
            list.Remove(modifier);
        playerStats.SoulSkillEffectDict.Remove(skillId);
    }

    /// <summary>
    /// Re-evaluates each filled gem slot of the skill through CalGemEffect, then recomputes its
    /// real level. Null is ignored.
    /// </summary>
    public void CalSkillGemsEffect(SkillInstance skill)
    {
        if (skill == null) return;
        for (int i = 0; i < skill.SupportGems.Slots.Length; i++)
        {
            if (skill.SupportGems.Slots[i].Item != null)
            {
                CalGemEffect(skill, ((skill.SupportGems.Slots[i].Item as SupportGem).SupportGemID));
            }
        }
        CalSkillExtraLevel(skill);
    }
    
    /// <summary>
    /// Applies or withdraws one support gem's stat modifier on the player. A soul skill counts as
    /// active when it is in ActiveSoulSkills; any other skill when its ID is in the skill inventory
    /// and CanUseSkillInstance passes. GemsEffectDict, keyed by skill ID then gem ID, records what
    /// is applied so each pair is applied at most once and removed later with the same modifier
    /// object.
    /// </summary>
    public void CalGemEffect(SkillInstance skill, int supportGemID)
    {
        bool GetActive;
        if (skill.SkillType == SkillType.SoulSkill)
        {
            GetActive = _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].ActiveSoulSkills.Contains(skill);
        }
        else
        {
            GetActive = IsSkillInstanceExistInSkillEquip(skill.SkillID) && CanUseSkillInstance(skill);
        }
        if (skill.ContainsSupportGem(supportGemID) && GetActive)
        {
            StatsModifier modifier = GetSupportGemStats(supportGemID);
            if (!_PlayerModel.GemsEffectDict.ContainsKey(skill.SkillID))
                _PlayerModel.GemsEffectDict.Add(skill.SkillID, new Dictionary<int, StatsModifier>());
            // An existing entry means this gem's modifier is already on the player, so returning
            // here prevents stacking.
            if (_PlayerModel.GemsEffectDict[skill.SkillID].ContainsKey(supportGemID))
                return;
            _PlayerModel.PlayerStats.ApplyStatsModifier(modifier);
            _PlayerModel.GemsEffectDict[skill.SkillID].Add(supportGemID, modifier);
        }
        else
        {
            // When the skill is inactive or the gem is gone, the stored modifier is removed and
            // forgotten; with nothing stored, nothing happens.
            if (_PlayerModel.GemsEffectDict.ContainsKey(skill.SkillID)
                && _PlayerModel.GemsEffectDict[skill.SkillID].ContainsKey(supportGemID))
            {
                _PlayerModel.PlayerStats.RemoveStatsModifier(_PlayerModel.GemsEffectDict[skill.SkillID][supportGemID]);
                _PlayerModel.GemsEffectDict[skill.SkillID].Remove(supportGemID);
            }
        }
    }

    /// <summary>
    /// Only four gems grant player stats here, all as multiplicative modifiers; every other gem ID
    /// returns null.
    /// </summary>
    public StatsModifier GetSupportGemStats(int supportGemID)
    {
        if (supportGemID == SupportGemDB.DodgeWindSup)
            return new StatsModifier(StatsType.DodgeValue, 0.1f, ModifierType.Multiply);
        else if (supportGemID == SupportGemDB.AccurateSup)
            return new StatsModifier(StatsType.Accuracy, 0.3f, ModifierType.Multiply);
        else if (supportGemID == SupportGemDB.MagicWrapSup)
            return new StatsModifier(StatsType.MpRegenPercentPerSec, 0.3f, ModifierType.Multiply);
        else if (supportGemID == SupportGemDB.DetonatorSup)
            return new StatsModifier(StatsType.CriticalDmg_Percent, 0.2f, ModifierType.Multiply);
        return null;
    }

    /// <summary>
    /// The deactivation steps run only when the skill is currently active; the pet refresh at the
    /// end runs either way.
    /// </summary>
    public void DeactiveSoulSkill(SkillInstance soulSkill)
    {
        SkillConfigSO config = GetSkillConfig(soulSkill.SkillID);
        if (_GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].ActiveSoulSkills.Contains(soulSkill))
        {
            if (config.IsNeedToInsertAutoSkill)
                _PlayerModel.AutoCastSkillInstances.Remove(soulSkill.SkillID);
            //remove SoulEffect
            if (config.ConditionCastType == ConditionCastType.ApplyStats)
                RemoveSoulEffect(soulSkill.SkillID);
            // Removing from ActiveSoulSkills before CalSkillGemsEffect makes CalGemEffect see this
            // soul skill as inactive and withdraw its gem modifiers.
            _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].ActiveSoulSkills.Remove(soulSkill);
            
            CalSkillGemsEffect(soulSkill);
            // The negated soul cost hands back the points charged by ActiveSoulSkill.
            this.GetSystem<BattleManageSystem>().ModifyUsedSoulPoint(-GetSkillCost(soulSkill, _PlayerModel.PlayerStats).SoulPointCost);
            this.SendEvent(new ModifySoulSkillActiviable(soulSkill.SkillID, false));
        }
        this.GetSystem<PetSystem>().UpdateEquippedPet();
    }
    
    /// <summary>
    /// Counts occupied positions (not -1) across the whole sequence array and subtracts them from
    /// 4, plus 2 with MoreSkillSlot. Example: 3 equipped with MoreSkillSlot gives 4 − 3 + 2 = 3.
    /// </summary>
    public int GetUnEquipedSkillSlotCount()
    {
        int equipedCount = 0;
        foreach (int skill in _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].SkillCastSequence)
        {
            if (skill != -1)
                equipedCount++;
        }
        int availableSlots = 4 - equipedCount;
        if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.MoreSkillSlot))
            availableSlots += 2;
        return availableSlots;
    }

    /// <summary>
    /// Pet skills use inventory indices from 13 up: 13 and 14 map to BaseAttackSkills[0] and [1],
    /// 15 and above to CastSkills[index − 15]. Returns null when no pet is being observed.
    /// </summary>
    public SkillInstance GetPetSkillInstance(int inventoryIndex)
    {
        if (_PlayerModel.CurrentObservePet == null) return null;
        if (inventoryIndex < 15)
        {
            return _PlayerModel.CurrentObservePet.BaseAttackSkills[inventoryIndex - 13];
        }
        else
        {
            return _PlayerModel.CurrentObservePet.CastSkills[inventoryIndex - 15];
        }
    }

    /// <summary>
    /// Returns the skill inserted into the soul skill at this inventory index, or null when the
    /// slot is empty or nothing is inserted.
    /// </summary>
    public SkillInstance GetSoulAutoCastSkillEffectInstance(int index)
    {
        SkillInstance soulSkill = GetSkillInstance(index);
        return soulSkill?.AutoCastSkill;
    }

    
    /// <summary>
    /// Inserts a skill, or null to clear, into a soul skill for auto-casting. The old and new
    /// inserted skills' inventory indices are captured before the change so ModifyLockedSkill can
    /// unlock the old one and lock the new one; -1 skips either side. IsAutoRelease moves from the
    /// old to the new skill only for soul skills.
    /// </summary>
    public void SetSoulAutoCastSkillInstance(int soulSkillIndex, SkillInstance soulAutoCastSkill)
    {
        SkillInstance soulSkill = GetSkillInstance(soulSkillIndex);
        if (soulSkill == null)
            return;
        int autpSkill1Index =  GetSkillIndex(soulSkill.AutoCastSkill);
        int autoSkill2Index = GetSkillIndex(soulAutoCastSkill);
        if (soulSkill.SkillType == SkillType.SoulSkill && soulSkill.AutoCastSkill != null)
        {   
            soulSkill.AutoCastSkill.IsAutoRelease = false;
        }
        soulSkill.AutoCastSkill = soulAutoCastSkill;
        if (soulSkill.SkillType == SkillType.SoulSkill && soulSkill.AutoCastSkill != null)
        {   
            soulSkill.AutoCastSkill.IsAutoRelease = true;
        }
        HeroSaveData curSave = _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx];
        
        // The inserted skill is taken out of every cast position holding a skill with the same ID,
        // so it is not cast both manually and automatically. A null skill skips this loop.
        for (int i = 0; i < curSave.SkillCastSequence.Length; i++)
        {
            if (soulAutoCastSkill == null)
                break;
            if (curSave.SkillCastSequence[i] != -1 && GetSkillInstance(curSave.SkillCastSequence[i]).SkillID == soulAutoCastSkill.SkillID)
            {	
                SetSkill(i, -1);
            }
        }   
        int id = soulSkill.SkillID;
        
        // When the soul skill is active, its registered auto-cast wrapper is pointed at the new
        // skill as well; without this it would keep casting the previous one.
        if(soulSkill.SkillType == SkillType.SoulSkill && _PlayerModel.AutoCastSkillInstances.TryGetValue(id, out var s))
            s.AutoCastSkill = soulAutoCastSkill;
        
        ModifyLockedSkill(autpSkill1Index,autoSkill2Index);
        this.SendEvent(new SetSoulAutoCastSkillEvent(soulSkillIndex));
        // Guidance completes only when a skill is inserted into a soul skill that is already
        // active.
        if (soulAutoCastSkill != null && curSave.ActiveSoulSkills.Contains(soulSkill))
            GuidanceProgressStore.Complete(GuidanceTopic.SoulSkill);
    }

    /// <summary>
    /// Swaps the inserted skills of two soul skills. Both are cleared first because each call
    /// unlocks the previous occupant's slot: assigning directly would let the second call unlock
    /// the skill the first call had just moved. After clearing, the two assignments only lock. Both
    /// indices must hold skills.
    /// </summary>
    public void SwitchSoulAutoSkillInstance(int soulSkillIndex1, int soulSkillIndex2)
    {
        SkillInstance soulSkill1 = GetSkillInstance(soulSkillIndex1);
        SkillInstance soulSkill2 = GetSkillInstance(soulSkillIndex2);
        SkillInstance tmp1 = soulSkill1.AutoCastSkill;
        SkillInstance tmp2 = soulSkill2.AutoCastSkill;
        SetSoulAutoCastSkillInstance(soulSkillIndex2, null);
        SetSoulAutoCastSkillInstance(soulSkillIndex1, null);
        SetSoulAutoCastSkillInstance(soulSkillIndex1, tmp2);
        SetSoulAutoCastSkillInstance(soulSkillIndex2, tmp1);
    }
    
    /// <summary>
    /// Matches by skill ID, not by reference, and returns the first inventory slot holding that ID;
    /// -1 for null or no match.
    /// </summary>
    public int GetSkillIndex(SkillInstance skillInstance)
    {
        if (skillInstance == null)
            return -1;
        
        HeroSaveData curSave = _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx];
        for (int i = 0; i < curSave.SkillInventory.Slots.Length; i++)
        {
            if (curSave.SkillInventory.Slots[i].Item != null && (curSave.SkillInventory.Slots[i].Item as SkillStone).skill.SkillID == skillInstance.SkillID)
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// 封装读方法：判断某个灵魂技能当前是否已激活
    /// </summary>
    public bool IsSoulSkillActive(int soulSkillId)
    {
        // Matches by skill ID, so any instance with that ID in the active list counts.
        List<SkillInstance> activeIdList = _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].ActiveSoulSkills;
        for (int i = 0; i < activeIdList.Count; i++)
        {
            if (activeIdList[i].SkillID == soulSkillId)
                return true;
        }
        return false;
    }
    
    /// 封装读方法：获取某个已激活的灵魂技能实例
    public SkillInstance GetActiveSoulSkill(int soulSkillId)
    {
        List<SkillInstance> activeIdList = _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].ActiveSoulSkills;
        for (int i = 0; i < activeIdList.Count; i++)
        {
            if (activeIdList[i].SkillID == soulSkillId)
                return activeIdList[i];
        }
        return null;
    }
    
    /// <summary>
    /// Reports whether the skill in this inventory slot is inserted as any skill's AutoCastSkill,
    /// matching by skill ID. The slot must hold a skill.
    /// </summary>
    public bool IsSkillInstanceInsert(int index)
    {   
        HeroSaveData curSave = _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx];
        SkillInstance skillInstance = GetSkillInstance(index);
        for (int i = 0; i < curSave.SkillInventory.Slots.Length; i++)
        {
            var tmpSkill = GetSkillInstance(i);
            if (tmpSkill != null  && tmpSkill.AutoCastSkill != null&&  tmpSkill.AutoCastSkill.SkillID == skillInstance.SkillID)
            {
                return true;
            }
        }
        return false;

    }
    
    /// <summary>
    /// Same scan as the index overload but taking the instance directly; GetSkillCost uses it to
    /// decide the insert surcharge.
    /// </summary>
    public bool IsSkillInstanceInsert(SkillInstance skillInstance)
    {
        HeroSaveData curSave = _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx];
        for (int i = 0; i < curSave.SkillInventory.Slots.Length; i++)
        {
            var tmpSkill = GetSkillInstance(i);
            if (tmpSkill != null && tmpSkill.AutoCastSkill != null && tmpSkill.AutoCastSkill.SkillID == skillInstance.SkillID)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// True when any inventory slot holds a skill stone with this ID, whatever its level.
    /// </summary>
    public bool IsSkillInstanceExistInSkillEquip(int skillID)
    {
        HeroSaveData curSave = _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx];
        for (int i = 0; i < curSave.SkillInventory.Slots.Length; i++)
        {
            Item item = curSave.SkillInventory.Slots[i].Item;
            if (item != null && (item as SkillStone).skill.SkillID == skillID)
            {
                return true;
            }
        }
        return false;
    }
    
    /// <summary>
    /// Stops at the first slot with this skill ID: a chaos item always counts as higher, otherwise
    /// its level must strictly exceed skillLevel. Later slots with the same ID are not checked.
    /// </summary>
    public bool IsSkillInstanceExistAndHasLargeLevel(int skillID, int skillLevel)
    {
        HeroSaveData curSave = _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx];
        for (int i = 0; i < curSave.SkillInventory.Slots.Length; i++)
        {
            Item item = curSave.SkillInventory.Slots[i].Item;
            if (item != null)
            {
                if ((item as SkillStone).skill.SkillID == skillID)
                {
                    return item.IsChaos || (item as SkillStone).skill.Level > skillLevel;
                }
            }
        }
        return false;
    }
    
    /// <summary>
    /// Requires an exact level match and, unlike the larger-level check, keeps scanning past a
    /// same-ID slot whose level differs.
    /// </summary>
    public bool IsSkillInstanceExistAndHasSameLevel(int skillID, int skillLevel)
    {
        HeroSaveData curSave = _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx];
        for (int i = 0; i < curSave.SkillInventory.Slots.Length; i++)
        {
            Item item = curSave.SkillInventory.Slots[i].Item;
            if (item != null && (item as SkillStone).skill.SkillID == skillID && (item as SkillStone).skill.Level == skillLevel)
            {   
                return true;
            }
        }
        return false;
    }
    
    /// <summary>
    /// 获取 skillInstance 所插入到的灵魂技能索引（皆为唯一）
    /// </summary>
    public int GetSoulSkillIndexBySoulAutoCastSkillInstance(SkillInstance skillInstance)
    {
        // Returns the first inventory slot whose skill has this skill ID inserted, or -1;
        // CheckSkillInstanceAvailable reads -1 as the skill being free to unlock.
        HeroSaveData curSave = _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx];

        for (int i = 0; i < curSave.SkillInventory.Slots.Length; i++)
        {
            SkillInstance tmp = GetSkillInstance(i);
            if (tmp != null && tmp.AutoCastSkill != null && tmp.AutoCastSkill.SkillID == skillInstance.SkillID)    
            {   
                return i;
            }
        }

        return -1;
    }

    /// <summary>
    /// The entry key is the config's SkillName plus "_Desc", and the dictionary from
    /// GetSkillDescriptionArguments is passed as its single argument so the text can pull values by
    /// name, such as attack or buffProb.
    /// </summary>
    public string GetSkillInfo(SkillInstance skill, UnitStats ownerStats = null, bool isPlayer = true)
    {
        LocalizedString skillDes =
            new LocalizedString("SkillTable", $"{GetSkillConfig(skill.SkillID).SkillName}_Desc");
        return skillDes.GetLocalizedString(new object[] { GetSkillDescriptionArguments(skill, ownerStats, isPlayer) });
    }

    /// <summary>
    /// Collects display values for a skill description from its effect prefab. Each effect type
    /// fills its own fields, and a later effect of the same type overwrites an earlier one; values
    /// no effect produces stay 0. Without ownerStats the player stats from InfoSystem are used.
    /// </summary>
    public Dictionary<string, string> GetSkillDescriptionArguments(SkillInstance skill, UnitStats ownerStats = null, bool isPlayer = true)
    {
        UnitStats stats = ownerStats ?? this.GetSystem<InfoSystem>().GetPlayerStats();
        SkillConfigSO skillConfig = GetSkillConfig(skill.SkillID);
        SuperNumber skillAttack= 0;
        int buffModifyValue = 0;
        int buffProb = 0;
        int buffLayer = 0;
        SuperNumber regenAmount = 0;
        SuperNumber addiRegenAmount = 0;
        SuperNumber additionalDamage = 0;
        int genGold = 0;
        int extraCrit = 0;

        if (skillConfig.EffectPrefab != null)
        {
            SkillEffect[] effects = skillConfig.EffectPrefab.GetComponent<SkillEffectView>().Effects;
            for (int i = 0; i < effects.Length; i++)
            {
                if (effects[i] is DealDmgEffect dealDmgEffect)
                {
                    // GetBaseDamage gives the raw figure and CalculateDamage adjusts it in place
                    // through ref, so the displayed attack is the fully modified damage.
                    var tmpAttack = dealDmgEffect.GetBaseDamage(stats, skill, isPlayer);
                    dealDmgEffect.CalculateDamage(stats, skill, ref tmpAttack, isPlayer);
                    skillAttack = tmpAttack;
                    
                    // The additional-damage figure uses argument 1 and goes through the same
                    // adjustment; it is shown as attackOpt.
                    var additionalDamage1 = dealDmgEffect.GetAdditionalDamage(stats, skill, 1);
                    dealDmgEffect.CalculateDamage(stats, skill, ref additionalDamage1, isPlayer);
                    additionalDamage = additionalDamage1;
                    extraCrit =  dealDmgEffect.ExtraCritChance;
                }
                
                if (effects[i] is AddBuffEffect addBuffEffect)
                {
                    buffProb = addBuffEffect.AddBuffProb;
                    buffModifyValue = this.GetSystem<BuffSystem>().GetBuffModifiedValue(stats, addBuffEffect.Buff.Config.BuffID, skill, addBuffEffect.BuffModifyValue, null, isPlayer);
                    buffLayer = addBuffEffect.layer;
                }
        
                if (effects[i] is RegenEffect regenEffect)
                {
                    regenAmount = regenEffect.GetRegenAmount(skill, regenEffect.GetResource(stats));
                    addiRegenAmount = regenEffect.GetAddiRegenAmount(skill, regenEffect.GetResource(stats));
                }
        
                if (effects[i] is GenGoldEffect genGoldEffect)
                {
                    genGold = genGoldEffect.GetGenAmount(skill);
                }
            }
        }
        
        Utility utility = this.GetUtility<Utility>();
        SuperNumberShowType numberStyle = this.GetModel<GameCoreModel>().GameSaveData.Settings.SuperNumberShowType;
        // Big numbers are formatted with the player's chosen SuperNumber style; the plain ints are
        // shown as they are.
        var result = new Dictionary<string, string>
        {
            { "attack", utility.GetSuperNumberString(skillAttack, numberStyle) },
            { "buffModifyValue", buffModifyValue.ToString() },
            { "attackOpt", utility.GetSuperNumberString(additionalDamage, numberStyle) },
            { "buffProb", buffProb.ToString() },
            { "buffLayer", buffLayer.ToString() },
            { "regenAmount", utility.GetSuperNumberString(regenAmount, numberStyle) },
            { "addiRegenAmount", utility.GetSuperNumberString(addiRegenAmount, numberStyle) },
            { "genGold", genGold.ToString() },
            {"extraCrit",extraCrit.ToString()}
        };

        // Tab4 额外条目
        if (skill.SkillID >= 349 && skill.SkillID <= 367
            || skill.SkillID >= 411 && skill.SkillID <= 441)
            AddPageDescriptionArguments(result, skill, stats, isPlayer, numberStyle);

        return result;
        
    }

    /// <summary>
    /// Adds numbered entries for each AddBuffEffect in order (buff0Duration, buff0Prob, buff0Stat0
    /// and so on), then overrides attack, regen and extra-damage keys for specific skills with
    /// values from helper skills. Returns without change when the skill has no effect prefab.
    /// </summary>
    private void AddPageDescriptionArguments(
        Dictionary<string, string> args,
        SkillInstance skill,
        UnitStats stats,
        bool isPlayer,
        SuperNumberShowType numberStyle)
    {
        GameObject effectPrefab = GetSkillConfig(skill.SkillID).EffectPrefab;
        if (effectPrefab == null) return;

        SkillEffect[] effects = effectPrefab.GetComponent<SkillEffectView>().Effects;
        var buffSystem = this.GetSystem<BuffSystem>();

        int buffIdx = 0;
        foreach (var addBuff in effects.OfType<AddBuffEffect>())
        {
            string buffKey = $"buff{buffIdx++}";
            // Duration is computed for the real level through BuffSystem and shown with at most
            // one decimal, so 3.0 becomes "3" and 2.5 stays "2.5".
            args[$"{buffKey}Duration"] = buffSystem
                .GenerateBuffDuration(addBuff.GetLevelDuration(skill.RealLevel), addBuff.Buff, isPlayer, stats, addBuffSkill: skill)
                .ToString("0.#");
            args[$"{buffKey}Prob"] = addBuff.AddBuffProb.ToString();

            if (addBuff.Buff is StatBuffSO statBuff)
            {
                int enhance = buffSystem.GetBuffEnhanceValue(
                    statBuff, stats, isPlayer, addBuff.IsEffectCaster & isPlayer, skill);

                for (int s = 0; s < statBuff.StatModifierConfigs.Count; s++)
                {
                    var sc = statBuff.StatModifierConfigs[s];
                    // Example: BaseValue 10 and AddValuePerLevel 1 at real level 5 with enhance
                    // 100 give (10 + 5) × 100 × 0.01 = 15. Multiplicative types hold fractions, so
                    // 0.1 is multiplied by 100 and shown as 10; the absolute value drops the sign
                    // for display.
                    float value = (sc.BaseValue + sc.AddValuePerLevel * skill.RealLevel) * enhance * 0.01f;
                    if (sc.ModifierType == ModifierType.Multiply
                        || sc.ModifierType == ModifierType.MultiplySeperate)
                        value *= 100f;
                    args[$"{buffKey}Stat{s}"] = Mathf.Abs(value).ToString("0.#");
                }
            }
            
            // A periodic buff that casts another skill shows that skill's regen amount in place of
            // the one gathered earlier.
            if (addBuff.Buff is PeriodicEffectBuffSO periodicBuff 
                && periodicBuff.Effect is CastSkillEffect cse)
            {
                var regalCastSkill = GetSkillConfig(cse.AutoCastSkillID).EffectPrefab.GetComponent<SkillEffectView>().Effects;
                RegenEffect regenEffect = regalCastSkill.OfType<RegenEffect>().FirstOrDefault();
                if (regenEffect != null)
                {
                    args["regenAmount"] = GetSuperNumberDesInfo(regenEffect.GetRegenAmount(skill, regenEffect.GetResource(stats)), numberStyle);
                }
               
            }
        }

        // These skills take their displayed damage from separate helper skill IDs, so the values
        // read from their own prefab are replaced.
        switch (skill.SkillID)
        {
            case var id when id == SkillDB.HolyProtection:
                args["regenAmount"] = GetSuperNumberDesInfo(stats.MaxShield * TempleSkillEffect.GetHolyProtectionShieldPercent(skill.RealLevel), numberStyle);
                break;
            case var id when id == SkillDB.HolyPunishment:
                args["attack"] = GetSuperNumberDesInfo(GetDynamicAttack(SkillDB.TempleHolyPunishmentHit, default, skill, stats, numberStyle, isPlayer), numberStyle);
                break;
            case var id when id == SkillDB.ShieldBlast:
                args["attack"] = GetSuperNumberDesInfo(GetDynamicAttack(SkillDB.TempleShieldBlastDamage, default, skill, stats, numberStyle, isPlayer), numberStyle);
                break;
            case var id when id == SkillDB.JudgmentHammer:
                args["splashDamage"] = GetSuperNumberDesInfo(GetDynamicAttack(SkillDB.TempleJudgmentSplash, default, skill, stats, numberStyle, isPlayer), numberStyle);
                break;
            case var id when id == SkillDB.HolyLightExecution:
                args["sweepDamage"] = GetSuperNumberDesInfo(GetDynamicAttack(SkillDB.TempleHolyExecutionSweep, default, skill, stats, numberStyle, isPlayer), numberStyle);
                args["repeatDamage"] = GetSuperNumberDesInfo(GetDynamicAttack(SkillDB.TempleHolyExecutionRepeat, default, skill, stats, numberStyle, isPlayer), numberStyle);
                break;
            case var id when id == SkillDB.HolyFlame:
                args["attack"] = GetSuperNumberDesInfo(GetDynamicAttack(SkillDB.TempleHolyFlameHit, default, skill, stats, numberStyle, isPlayer), numberStyle);
                args["regenAmount"] = GetSuperNumberDesInfo(stats.MaxShield * 0.05f, numberStyle);
                break;
            case var id when id == SkillDB.HolyBarrier:
                args["attack"] = GetSuperNumberDesInfo(GetDynamicAttack(SkillDB.TempleHolyBarrierTerrain, default, skill, stats, numberStyle, isPlayer), numberStyle);
                break;
            case var id when id == SkillDB.HolyInfusion:
            {
                SuperNumber baseInf = GetDynamicAttack(SkillDB.TempleHolyInfusionShock, TempleSkillEffect.GetInfusionDamage(stats, skill.RealLevel, 0), skill, stats, numberStyle, isPlayer);
                args["attack"] = GetSuperNumberDesInfo(baseInf, numberStyle);
                // attackOpt is the extra damage of infusion level 1 over level 0, found by
                // subtracting the two computed attacks.
                args["attackOpt"] = GetSuperNumberDesInfo(GetDynamicAttack(SkillDB.TempleHolyInfusionShock, TempleSkillEffect.GetInfusionDamage(stats, skill.RealLevel, 1), skill, stats, numberStyle, isPlayer) - baseInf, numberStyle);
                break;
            }
            case var id when id == SkillDB.HolyEnergyDetonation:
                args["attack"] = GetSuperNumberDesInfo(GetDynamicAttack(SkillDB.TempleDetonationDamage, TempleSkillEffect.GetDetonationDamage(stats, skill.RealLevel), skill, stats, numberStyle, isPlayer), numberStyle);
                break;
            case var id when id == SkillDB.ShieldDescent:
                args["attack"] = GetSuperNumberDesInfo(GetDynamicAttack(SkillDB.TempleShieldDescentExplosion, TempleSkillEffect.GetShieldDescentDamage(stats, skill.RealLevel), skill, stats, numberStyle, isPlayer), numberStyle);
                break;
        }
    }

    /// <summary>
    /// Formats a SuperNumber with the given display style through the shared Utility.
    /// </summary>
    private string GetSuperNumberDesInfo(SuperNumber value, SuperNumberShowType numberStyle)
    {
        return this.GetUtility<Utility>().GetSuperNumberString(value, numberStyle);
    }

    /// <summary>
    /// Builds a temporary instance of a helper skill at the caller's real level, with the caller's
    /// support gems and an optional base value, then runs its DealDmgEffect. Single throws unless
    /// the prefab has exactly one DealDmgEffect. The barrier terrain helper is typed ActiveSkill,
    /// every other helper ExtraSkill.
    /// </summary>
    private SuperNumber GetDynamicAttack(int id, SuperNumber value, SkillInstance skill, UnitStats stats, SuperNumberShowType numberStyle, bool isPlayer)
    {
        var dynamicSkill = new SkillInstance(id, skill.RealLevel,
            id == SkillDB.TempleHolyBarrierTerrain ? SkillType.ActiveSkill : SkillType.ExtraSkill, skill.IsAutoRelease);
        dynamicSkill.CopySupportGems(skill);
        dynamicSkill.ModifyVaule = value;
        DealDmgEffect dealDmgEffect = GetSkillConfig(id).EffectPrefab.GetComponent<SkillEffectView>().Effects.OfType<DealDmgEffect>().Single();
        SuperNumber attack = dealDmgEffect.GetBaseDamage(stats, dynamicSkill, isPlayer);
        dealDmgEffect.CalculateDamage(stats, dynamicSkill, ref attack, isPlayer);
        return attack;
    }
    
    //removeInvalidSkill
    public void CheckSkillInstanceAvailable()
    {
        // Re-validates every inventory skill. An unusable soul skill is deactivated; an unusable
        // active skill is pulled out of any soul skill and locked; a usable skill not inserted
        // anywhere is unlocked. Gem effects are recalculated for each skill, then equipment stats
        // are reapplied once at the end.
        HeroSaveData curSave = _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx];
        for (int i = 0; i < curSave.SkillInventory.Slots.Length; i++)
        {
            var skillInstance = GetSkillInstance(i);
            if (skillInstance != null)
            {
                if (!CanUseSkillInstance(skillInstance))
                {
                    if (skillInstance.SkillType == SkillType.SoulSkill)
                        DeactiveSoulSkill(skillInstance);

                    if (skillInstance.SkillType == SkillType.ActiveSkill)
                    {
                        int soulSkillIndex = GetSoulSkillIndexBySoulAutoCastSkillInstance(skillInstance);
                        if (soulSkillIndex != -1)
                            SetSoulAutoCastSkillInstance(soulSkillIndex, null);

                        ModifyLockedSkill(-1, i);
                    }
                }
                else if (CanUseSkillInstance(skillInstance))
                {
                    // Inserted skills stay locked even when usable, since their lock belongs to
                    // the soul skill they sit in.
                    if (GetSoulSkillIndexBySoulAutoCastSkillInstance(skillInstance) == -1)
                        ModifyLockedSkill(i, -1);
                }
                
                CalSkillGemsEffect(skillInstance);
            }
        }
        this.GetSystem<ItemManageSystem>().AddAllEquipStats();
    }

    /// <summary>
    /// A skill is usable when the attribute, equipment and hero level requirements for its stone
    /// level are all met. Soul skills also fail when used soul points exceed the SoulPoint stat;
    /// equality still passes.
    /// </summary>
    public bool CanUseSkillInstance(SkillInstance skillInstance)
    {
        ItemManageSystem itemManageSystem = this.GetSystem<ItemManageSystem>();
        SkillConfigSO skillConfig = GetSkillConfig(skillInstance.SkillID);
        if (!itemManageSystem.IsMeetAttributeRequirements(itemManageSystem.GetSkillStoneAttributeRequirements(skillConfig,skillInstance.Level))
            || !itemManageSystem.IsMeetEquipmentRequirements(skillConfig.EquipmentRequirements)
            || itemManageSystem.GetSkillStoneLevelRequirement(skillInstance.Level) > _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].HeroLevel.CurLevel
           )
            return false;
        if (skillInstance.SkillType == SkillType.SoulSkill && _PlayerModel.PlayerStats.GetStatsValue(StatsType.SoulPoint) < _PlayerModel.UsedSoulPoint)
            return false;
            
        return true;
    }

    /// <summary>
    /// Either argument may be -1 to skip that side, so one call can unlock one slot and lock
    /// another. Each index given must hold a skill.
    /// </summary>
    public void ModifyLockedSkill(int unlockedSkillIndex, int lockedSkillIndex)
    {
        if (unlockedSkillIndex != -1)
        {
            GetSkillInstance(unlockedSkillIndex).IsLocked = false;
            this.SendEvent(new ModifySkillLockEvent(unlockedSkillIndex));
        }

        if (lockedSkillIndex != -1)
        {
            GetSkillInstance(lockedSkillIndex).IsLocked = true; 
            this.SendEvent(new ModifySkillLockEvent(lockedSkillIndex));
        }
    }
    
    /// <summary>
    /// True when an equipped stone with this skill ID has a lower level than the given stone;
    /// same-ID stones at equal or higher level are skipped and the scan continues.
    /// </summary>
    public bool CanUpgradePickedSkill(int skillID, SkillStone skillStone)
    {
        Inventory skillInv = this.GetSystem<ItemManageSystem>().GetInventory(InventoryType.SkillEquip, 0);
        for (int i = 0; i < skillInv.Slots.Length; i++)
        {
            Item item = skillInv.Slots[i].Item;
            if (item != null)
            {
                if ((item as SkillStone).skill.SkillID != skillID) continue;
                if ((item as SkillStone).skill.Level < skillStone.skill.Level)
                    return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Upgrades the first equipped stone with this skill ID to upgradeLevel, keeps the higher of
    /// the two stone levels, refreshes its real level, then consumes one item from the slot under
    /// the mouse. It relies on DragDisplay's hover state, so it fits only calls made while the
    /// source item is hovered.
    /// </summary>
    public void UpgradeOwnSkillStone(int skillId, int upgradeLevel, int skillStoneLevel)
    {
        Inventory skillInv = this.GetSystem<ItemManageSystem>().GetInventory(InventoryType.SkillEquip, 0);
        for (int i = 0; i < skillInv.Slots.Length; i++)
        {
            if (skillInv.Slots[i].Item is SkillStone skillStone)
            {
                if (skillStone.skill.SkillID != skillId) continue;
                skillStone.skill.Level = upgradeLevel;
                skillStone.SkillStoneLevel = Mathf.Max(skillStoneLevel, skillStone.SkillStoneLevel);
                CalSkillExtraLevel(skillStone.skill);
                var slotInfo = DragDisplay.instance.MouseData.InventorySlotViewMouseOver.GetInventorySlotInfo(DragDisplay.instance.MouseData.InventorySlotViewMouseOver);
                this.GetSystem<ItemManageSystem>().ConsumeItem(slotInfo.SlotIdx, slotInfo.InventoryType, 1);
                // Returning here means only the first matching stone changes and only one item is
                // consumed.
                this.SendEvent(new InventorySlotModifyEvent(InventoryType.SkillEquip, i, 0));
                return;
            }
        }
    }

    /// <summary>
    /// Returns the base level of the first equipped stone with this ID, or -1 when none is
    /// equipped.
    /// </summary>
    public int GetEquipedSkillStoneLevelBySkillID(int skillID)
    {
        Inventory skillInv = this.GetSystem<ItemManageSystem>().GetInventory(InventoryType.SkillEquip, 0);
        for (int i = 0; i < skillInv.Slots.Length; i++)
        {
            Item item = skillInv.Slots[i].Item;
            if (item != null)
            {
                if ((item as SkillStone).skill.SkillID != skillID) continue;
                return (item as SkillStone).skill.Level;
            }
        }
        return -1;
    }

    /// <summary>
    /// Clears the first cast position holding this inventory index, scanning only the positions
    /// usable with the current slot count.
    /// </summary>
    public void UnEquipeSkill(int slotIndex)
    {
        var heroData = _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx];
        for (int i = 0; i < GetCastSkillSequenceLength(); i++)
        {
            if (heroData.SkillCastSequence[i] == slotIndex)
            {
                this.GetSystem<SkillSystem>().SetSkill(i, -1);
                break;
            }
        }
    }
    
    /// <summary>
    /// Places the skill in the first empty position among the usable ones; when all are taken,
    /// nothing changes.
    /// </summary>
    public void EquipSkill(int slotIndex)
    {
        var heroData = _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx];
        for (int i = 0; i < GetCastSkillSequenceLength(); i++)
        {
            if (heroData.SkillCastSequence[i] == -1)
            {
                this.GetSystem<SkillSystem>().SetSkill(i, slotIndex);
                break;
            }
        }
    }

    /// <summary>
    /// 6 positions with MoreSkillSlot, 4 otherwise, matching the base used by
    /// GetUnEquipedSkillSlotCount.
    /// </summary>
    public int GetCastSkillSequenceLength()
    {
        return _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.MoreSkillSlot) ? 6 : 4;
    }


    /// <summary>
    /// Recomputes RealLevel from scratch: base Level plus AllSkillLevel, plus each positive
    /// tag-specific bonus for tags the skill has, then support gem bonuses. Example: Level 5,
    /// AllSkillLevel 1, a Fire skill with FireSkillLevel 2 and FireSpecializationSup gives 5 + 1 +
    /// 2 + 1 = 9. AllSkillLevel is added even when negative; tag bonuses of 0 or below are skipped.
    /// </summary>
    public void CalSkillExtraLevel(SkillInstance skillInstance)
    {
        var playerStats = this.GetSystem<InfoSystem>().GetPlayerStats();
        skillInstance.RealLevel = skillInstance.Level + playerStats.GetStatsValue(StatsType.AllSkillLevel);
        var skillConfig = GetSkillConfig(skillInstance.SkillID);
        if (skillConfig.Tags.Contains(SkillTag.Projectile) && playerStats.GetStatsValue(StatsType.ProjectileSkillLevel) > 0 )
            skillInstance.RealLevel += playerStats.GetStatsValue(StatsType.ProjectileSkillLevel);
        if (skillConfig.Tags.Contains(SkillTag.Physical) && playerStats.GetStatsValue(StatsType.PhysicSkillLevel) > 0 )
            skillInstance.RealLevel += playerStats.GetStatsValue(StatsType.PhysicSkillLevel);
        if (skillConfig.Tags.Contains(SkillTag.Magical) && playerStats.GetStatsValue(StatsType.MagicSkillLevel) > 0 )
            skillInstance.RealLevel += playerStats.GetStatsValue(StatsType.MagicSkillLevel);
        if (skillConfig.Tags.Contains(SkillTag.Summon) && playerStats.GetStatsValue(StatsType.SummonSkillLevel) > 0 )
            skillInstance.RealLevel += playerStats.GetStatsValue(StatsType.SummonSkillLevel);
        if (skillConfig.Tags.Contains(SkillTag.Ice) && playerStats.GetStatsValue(StatsType.IceSkillLevel) > 0 )
            skillInstance.RealLevel += playerStats.GetStatsValue(StatsType.IceSkillLevel);
        if (skillConfig.Tags.Contains(SkillTag.Fire) && playerStats.GetStatsValue(StatsType.FireSkillLevel) > 0 )
            skillInstance.RealLevel += playerStats.GetStatsValue(StatsType.FireSkillLevel);
        if (skillConfig.Tags.Contains(SkillTag.Thunder) && playerStats.GetStatsValue(StatsType.ThunderSkillLevel) > 0 )
            skillInstance.RealLevel += playerStats.GetStatsValue(StatsType.ThunderSkillLevel);
        if (skillConfig.Tags.Contains(SkillTag.Dark) && playerStats.GetStatsValue(StatsType.DarkSkillLevel) > 0 )
            skillInstance.RealLevel += playerStats.GetStatsValue(StatsType.DarkSkillLevel);
        if (skillConfig.Tags.Contains(SkillTag.Chaos) && playerStats.GetStatsValue(StatsType.ChaosSkillLevel) > 0 )
            skillInstance.RealLevel += playerStats.GetStatsValue(StatsType.ChaosSkillLevel);
        
        // Must come last, since it increments the value set above.
        CalSupportGemSkillLevel(skillInstance);
    }
    
    
    /// <summary>
    /// Each of the six specialization gems adds exactly one level, and they stack with each other.
    /// </summary>
    public void CalSupportGemSkillLevel(SkillInstance skillInstance)
    {
        if (skillInstance.ContainsSupportGem(SupportGemDB.WushuSup))
            skillInstance.RealLevel++;
        if (skillInstance.ContainsSupportGem(SupportGemDB.FireSpecializationSup))
            skillInstance.RealLevel++;
        if (skillInstance.ContainsSupportGem(SupportGemDB.FrostSpecializationSup))
            skillInstance.RealLevel++;
        if (skillInstance.ContainsSupportGem(SupportGemDB.LightningSpecializationSup))
            skillInstance.RealLevel++;
        if (skillInstance.ContainsSupportGem(SupportGemDB.DarkSpecializationSup))
            skillInstance.RealLevel++;
        if (skillInstance.ContainsSupportGem(SupportGemDB.ChaosSpecializationSup))
            skillInstance.RealLevel++;
    }
    
    /// <summary>
    /// Refreshes real level for the hand, click and trinket skills, then for every skill in the
    /// inventory.
    /// </summary>
    public void UpdateEquipedSkill()
    {
        if (GetMainHandSkillInstance() != null)
            CalSkillExtraLevel(GetMainHandSkillInstance());
        // An off-hand instance with SkillID -1 is a placeholder and is skipped.
        if (GetOffHandSkillInstance() != null && GetOffHandSkillInstance().SkillID != -1)
        {
            CalSkillExtraLevel(GetOffHandSkillInstance());
        }

        if (GetClickSkillInstance() != null)
            CalSkillExtraLevel(GetClickSkillInstance());
        if (GetTrinketSkillInstance() != null)
        {
            CalSkillExtraLevel(GetTrinketSkillInstance());
            // TrinketSkillLevel is added after CalSkillExtraLevel because that call overwrites
            // RealLevel; reversing the order would lose the bonus.
            GetTrinketSkillInstance().RealLevel += this.GetSystem<InfoSystem>().GetPlayerStats()
                .GetStatsValue(StatsType.TrinketSkillLevel);
        }
            
        
        HeroSaveData heroSaveData = _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx];
        
        for (int i = 0; i < heroSaveData.SkillInventory.Slots.Length; i++)
        {
            var tmpSkill = GetSkillInstance(i);
            if (tmpSkill != null)
            {
                CalSkillExtraLevel(tmpSkill);
            }
        }

    }

    /// <summary>
    /// Example: [Fire, None, Projectile] gives the localized Fire and Projectile tag names joined
    /// by ", ", and TrimEnd removes the trailing separator. When no tag remains, the localized None
    /// entry is returned.
    /// </summary>
    public string GetSkillTags(List<SkillTag> skillTags)
    {
        string result = "";
        foreach (var tag in skillTags)
        {
            if (tag != SkillTag.None)
                result += new LocalizedString("SkillTable", $"{tag}_Tag").GetLocalizedString() + ", ";
        }

        if (result.IsNullOrEmpty())
            return new LocalizedString("SkillTable", $"None_SkillTag").GetLocalizedString();
        return result.TrimEnd(' ', ',');
    }

    /// <summary>
    /// Reapplies each active ApplyStats soul effect against the given stats; because
    /// ApplySoulEffect removes before applying, repeated calls replace rather than stack.
    /// </summary>
    public void CalAllActiveSkillSoulEffects(PlayerStats playerStats = null)
    {
        if (playerStats == null)
            playerStats = _PlayerModel.PlayerStats;
        var activeSkills = _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].ActiveSoulSkills;
        for (int i = 0; i < activeSkills.Count; i++)
        {
            if (GetSkillConfig(activeSkills[i].SkillID).ConditionCastType == ConditionCastType.ApplyStats)
                ApplySoulEffect(activeSkills[i].SkillID, GetSoulEffect(activeSkills[i], playerStats), playerStats);
        }
    }
    
    /// <summary>
    /// The trinket skill belongs to the Equipment in the Trinket slot of equipment inventory 0;
    /// null when that slot holds no Equipment.
    /// </summary>
    public SkillInstance GetTrinketSkillInstance()
    {
        Equipment equipment = this.GetSystem<ItemManageSystem>().GetInventory(InventoryType.Equipment, 0).Slots[(int)EquipmentSlotType.Trinket].Item as Equipment;
        if (equipment != null)
            return equipment.EquipmentSkill;
        return null;
    }
    #region Banner
    
    /// <summary>
    /// Banner skills are exactly these three skill IDs.
    /// </summary>
    public bool IsBannerSkill(SkillInstance skill) => skill.SkillID == SkillDB.FlagOfAncestor || skill.SkillID == SkillDB.FlagOfCourage || skill.SkillID == SkillDB.FlagOfFlame;

    
    /// <summary>
    /// Null (clearing the insert) is always allowed. Otherwise the candidate must be usable, and
    /// the target's RequireAutoSkillTag must be empty, contain None, or share a tag with the
    /// candidate. Every refusal shows the same modal. The target slot must hold a skill.
    /// </summary>
    public bool CanSetAutoCastSkill(int setToSkillIdx, SkillInstance autoCastSkill)
    {
            if (autoCastSkill == null) return true;
            if (CanUseSkillInstance(autoCastSkill))
            {
                var setToskillInstance = GetSkillInstance(setToSkillIdx);

                var setToSkillConfig = GetSkillConfig(setToskillInstance.SkillID);
                var autoSkillConfig = GetSkillConfig(autoCastSkill.SkillID);
                if (setToSkillConfig.RequireAutoSkillTag.Count == 0 || setToSkillConfig.RequireAutoSkillTag.Contains(SkillTag.None)) return true;
                if (setToSkillConfig.RequireAutoSkillTag.Intersect(autoSkillConfig.Tags).Any())
                        return true;
            }
            
            SystemManager.instance.ModalWindow.ShowWindow("",
                new LocalizedString("GameInfoTable", "CanNotEquipAsNotQualified")
                    .GetLocalizedString(),
                null,
                new LocalizedString("GameInfoTable",
                    "ModalWindowConfirm").GetLocalizedString(),
                "",
                "",
                () => { SystemManager.instance.ModalWindow.ClosePanel(); },
                () => { SystemManager.instance.ModalWindow.ClosePanel(); });

            return false;
    }
    
    #endregion


    /// <summary>
    /// Checks whether HP, MP, gold and soul points cover one cast. Soul skills, null and SkillID -1
    /// always pass.
    /// </summary>
    public bool IsResEnough(SkillInstance skill)
    {
        var battleManageSystem = this.GetSystem<BattleManageSystem>();
        if(skill == null || skill.SkillID == -1 || skill.SkillType == SkillType.SoulSkill)
            return true;
        
        var playerStats = this.GetSystem<InfoSystem>().GetPlayerStats();
        // Outside battle HP is max HP minus the occupied percent, so 1000 with HpOccupy_Percent 20
        // gives 800; during battle or its preparation the player unit's current HP and MP are used
        // instead.
        SuperNumber curHp = playerStats.MaxHP * (1 - playerStats.GetStatsValue(StatsType.HpOccupy_Percent) * 0.01f);
        SuperNumber curMp = playerStats.MaxMP;
        
        if (GameCore.GameState.Value == GameStates.Battle || GameCore.GameState.Value == GameStates.PrepareBattle)
        {
            curHp = battleManageSystem.GetPlayerUnit().CurHp;
            curMp = battleManageSystem.GetPlayerUnit().CurMp;
        }
       
        PlayerModel playerModel = this.GetModel<PlayerModel>();
        GameCoreModel gameCoreModel = this.GetModel<GameCoreModel>();
       
        SkillCost skillCost = GetSkillCost(skill, playerStats);
        // HP must stay above zero after paying: 100 HP against a cost of 100 fails.
        if(curHp - (SuperNumber)skillCost.HpCost <= 0)
            return false;
        if (curMp < (SuperNumber)skillCost.ManaCost)
        {
            // A mana shortfall is tolerated only for active skills while IgnoreMpCost is present.
            if(!playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.IgnoreMpCost) || skill.SkillType != SkillType.ActiveSkill)  
                return false;
        }
            
        if(gameCoreModel.GameSaveData.GetSharedCurrency(SharedCurrencyType.Gold) < skillCost.GoldCost)
            return false;
        // Soul points use the same SoulPoint minus UsedSoulPoint availability as
        // TryActiveSoulSkill.
        if (playerModel.PlayerStats.GetStatsValue(StatsType.SoulPoint) - playerModel.UsedSoulPoint < skillCost.SoulPointCost)
            return false;

        return true;
    }
}
