/*
 * Handles what surrounds a cast and a potion use in battle: the player's normal-attack side
 * effects, checking and paying skill costs, lethal-HP handling, picking empty battle slots,
 * auto-cast energy, potion charge, and the chain of damage multipliers.
 * UpdateAutoCastSkillEnergyPool runs IsAbleToCast, then ConsumeResource, then CastSkill, which
 * only raises a UnitCastEvent. ChargeAllPotions works out a charge per slot and passes it to
 * ChargePotion, which then tries auto-use on slots 0 and 1. CalculateFinalDamage multiplies many
 * conditional factors together, applies CalculateDmgReduction, and then adds a flat extra amount.
 * State is shared through _PlayerModel, _BattleStatsModel and the selected hero's save data.
 */
using System.Collections.Generic;
using System.Linq;
using QFramework;
using UnityEngine;

/// <summary>
/// 战斗管理 System
/// </summary>
public partial class BattleManageSystem : AbstractSystem
{
    /// <summary>
    /// 普通攻击时释放的技能
    /// </summary>
    public void CastNormalAttackActions(BattleUnit caster)
    {
        // Only the player unit gets these effects; any other caster returns with nothing changed.
        if (caster != GetPlayerUnit()) return;
        var buffSystem = this.GetSystem<BuffSystem>();
        var rageLayer = _BattleStatsModel.PlayerBattleStats.GetStatsValue(StatsType.BaseAtkRageLayer);
        // With BaseAtkMaxRage, a 5-in-100 roll grants max-layer rage in place of the usual
        // rageLayer stack; because of the else-if, at most one of the two rage grants happens per
        // attack.
        if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.BaseAtkMaxRage) && this.GetUtility<Utility>().IsSuccessTrigger(5, 0, 100)) // 5%概率极怒
        {
            // Full stack size is the buff config's MaxLayer plus the RageMaxLayer stat, e.g. 10 +
            // 2 = 12 layers added in one call.
            int maxLayer = buffSystem.GetBuffSO(BuffDB.RageBuff).Config.MaxLayer + _BattleStatsModel.PlayerBattleStats.GetStatsValue(StatsType.RageMaxLayer);
            this.GetSystem<BuffSystem>().AddBuff(caster, caster, BuffDB.RageBuff, null, 0, maxLayer, 0, true);
        }
        else if (rageLayer > 0)
        {
            this.GetSystem<BuffSystem>().AddBuff(caster, caster, BuffDB.RageBuff, null, 0, rageLayer, 0, true);
        }

        // Shield regen from normal attacks runs whichever rage branch was taken.
        int shieldRegen = _BattleStatsModel.PlayerBattleStats.GetStatsValue(StatsType.BaseAtkShieldRegen);
        if (shieldRegen > 0)
        {
            UnitRegen(caster, shieldRegen, ResourceType.Shield);
        }
    }
    /// <summary>
    /// 是否可以施放某个主动技能
    /// </summary>
    public bool IsAbleToCast(BattleUnit caster, SkillInstance skill)
    {
        // The cost comes from the same SkillSystem call that ConsumeResource uses, so the check
        // and the later deduction work from the same numbers.
        SkillCost skillCost = this.GetSystem<SkillSystem>().GetSkillCost(skill, caster.UnitStats);
        // The HP cost must leave HP above zero: with 100 HP a cost of 100 fails, while 99 passes
        // (100 - 99 = 1).
        if (caster.CurHp - skillCost.HpCost <= 0) return false;
        // Short mana blocks every caster except the player unit casting an ActiveSkill with
        // IgnoreMpCost; ConsumeResource sets the mana cost to zero in that same case.
        if (caster.CurMp < skillCost.ManaCost)
        {
            if (IsPlayerCharacterUnit(caster))
            {
                if (!(_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.IgnoreMpCost) && skill.SkillType == SkillType.ActiveSkill)) return false;
            }
            else return false;
        }
        // Gold is checked against the shared save currency rather than the unit.
        if (_GameCoreModel.GameSaveData.GetSharedCurrency(SharedCurrencyType.Gold) < skillCost.GoldCost) return false;
        // Free soul points are the SoulPoint stat minus those already used: stat 10 and used 7
        // leave 3, so a cost of 4 fails.
        if (_PlayerModel.PlayerStats.GetStatsValue(StatsType.SoulPoint) - _PlayerModel.UsedSoulPoint < skillCost.SoulPointCost) return false;
        var skillConfig = this.GetSystem<SkillSystem>().GetSkillConfig(skill.SkillID);
        //战斗栏位的数量未受影响 应该只要是召唤技能都算
        if (skillConfig.Tags.Contains(SkillTag.Summon))
        {
            // Summon skills also need room. A player summon needs an empty player slot, and only
            // one TrainingDummy may exist at a time. An enemy summon needs a free slot among the
            // 16 enemy positions.
            if (IsPlayerCharacterUnit(caster))
            {
                if (skill.SkillID == SkillDB.TrainingDummy && _BattleStatsModel.DummyUnit != null) return false;
                else if (NRandomEmptyPosition().Length == 0) return false;
            }
            else if (RandomEmptyEnemyPosition() == -1) return false;
        }
        return true;
    }
    /// <summary>
    /// 根据技能消耗判断扣除资源
    /// </summary>
    public void ConsumeResource(BattleUnit caster, SkillInstance skill)
    {
        // Per-cast flags are reset first so a value from the previous cast is not carried over;
        // the shield branch below sets the sacrifice flag again when it applies.
        skill.OathbreakerSacrificeApplied = false;
        skill.LightbringerCycleMultiplier = 1f;

        // The cost is worked out again here and adjusted below; the adjusted value is stored on
        // the skill at the end.
        SkillCost skillCost = this.GetSystem<SkillSystem>().GetSkillCost(skill, caster.UnitStats);
        //判定光之使徒
        if (caster.UnitBuffs.HasBuff(BuffDB.PetNoMpConsume) && this.GetUtility<Utility>().IsSuccessTrigger(20, 0, 100))
        {
            // A unit with PetNoMpConsume has a 20-in-100 chance to pay no mana for this cast.
            skillCost.ManaCost = 0;
        }
        //判定大灭神珠
        if (IsPlayerCharacterUnit(caster) && _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.IgnoreMpCost) && skill.SkillType == SkillType.ActiveSkill)
        {
            // This matches the mana exception in IsAbleToCast, so a player who passed that check
            // without enough MP pays nothing here.
            skillCost.ManaCost = 0;
        }
        //天神领域：生命通量
        DealResourceModifyValueToUnit(caster, ResourceType.HP, -skillCost.HpCost, null);
        // This is the mana actually removed, capped at current MP: 30 MP against a cost of 50
        // gives 30. A caster killed by the HP cost above, or one with no MP, gives 0. It is read
        // before the MP deduction on the next line, which would change CurMp.
        SuperNumber costActualValue = caster.IsAlive && caster.CurMp > 0 ? (caster.CurMp < skillCost.ManaCost ? caster.CurMp : skillCost.ManaCost) : 0;
        DealResourceModifyValueToUnit(caster, ResourceType.MP, -skillCost.ManaCost, null);
        // Oathbreaker sacrifice: a player ActiveSkill with at least 5% of max shield available
        // spends that 5%. MaxShield 200 needs 10 or more and loses 10. The skill is then flagged
        // so later code can tell the sacrifice happened.
        if (IsPlayerCharacterUnit(caster)
            && skill.SkillType == SkillType.ActiveSkill
            && _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.OathbreakerShieldSacrifice)
            && caster.UnitStats.MaxShield > 0
            && caster.CurShield >= caster.UnitStats.MaxShield * 0.05)
        {
            DealResourceModifyValueToUnit(caster, ResourceType.Shield, -caster.UnitStats.MaxShield * 0.05, null);
            skill.OathbreakerSacrificeApplied = true;
        }
        //复苏圣功
        if (costActualValue > 0 && IsPlayerCharacterUnit(caster))
        {
            // Holy Cycle turns the mana really spent into shield: spent × (1 + 0.1 × level) × 1.1
            // with ResearchSup. For example 30 mana at level 5 with the gem gives 30 × 1.5 × 1.1 =
            // 49.5.
            var skillInstance = this.GetSystem<SkillSystem>().GetActiveSoulSkill(SkillDB.HolyCycle);
            if (skillInstance != null)
            {
                float extra = skillInstance.ContainsSupportGem(SupportGemDB.ResearchSup) ? 1.1f : 1f;
                UnitRegen(caster, costActualValue * (1f + 0.1f * skillInstance.RealLevel) * extra, ResourceType.Shield);
            }
        }
        // Gold is taken only when the cost is positive.
        if (skillCost.GoldCost > 0) this.GetSystem<ItemManageSystem>().ModifySharedCurrency(SharedCurrencyType.Gold, -skillCost.GoldCost);
        // The SecretRealmBothSidesSuffer buff takes a further 5% of current HP, measured after the
        // HP cost, on each active cast.
        if (skill.SkillType == SkillType.ActiveSkill && caster.UnitBuffs.HasBuff(BuffDB.SecretRealmBothSidesSufferBuff))
        {
            DealResourceModifyValueToUnit(caster, ResourceType.HP, -caster.CurHp * 0.05, null);
        }
        if (skill.ContainsSupportGem(SupportGemDB.AddMagicSurgeSup))
        {
            // The surge chance is the mana cost as a percent of max MP, floored and held within
            // 5..100. A cost of 12 out of 400 gives 3, raised to 5, and a cost of 150 out of 400
            // gives 37. A cost set to zero above still gives the 5 floor.
            int triggerChance = Mathf.Clamp(((skillCost.ManaCost * 100) / caster.UnitStats.MaxMP).FloorToInt(), 5, 100);
            if (this.GetUtility<Utility>().IsSuccessTrigger(triggerChance, 0, 100))
            {
                this.GetSystem<BuffSystem>().AddBuff(caster, caster, BuffDB.MagicSurge, null, 0, 1, 0, true);
            }
        }
        // The adjusted cost, including any zeroed mana, is kept on the skill instance for code
        // that runs after the cast.
        skill.SkillCost = skillCost;
    }
    /// <summary>
    /// 检查生命资源 若死亡则判定获取永不倒下魄 以及濒死守护是否触发
    /// </summary>
    public void DealWithUnitHpResource(BattleUnit target)
    {
        // Nothing happens to life or death unless HP is at or below zero.
        if (target.CurHp <= 0)
        {
            SkillSystem skillSystem = this.GetSystem<SkillSystem>();
            // Final Hope saves the player only while the FinalHope buff is absent. HP is set to 1,
            // shield regenerates by (0.3 + 0.02 × level) × MaxShield (40% at level 5), and the
            // buff is added. While that buff remains, the next lethal drop goes to
            // DealWithDeadUnit.
            if (IsPlayerCharacterUnit(target) && !target.UnitBuffs.HasBuff(BuffDB.FinalHope) && skillSystem.IsSoulSkillActive(SkillDB.FinalHope))
            {
                target.CurHp = 1;
                // HP is written directly here, so listeners are told about the change explicitly.
                this.SendEvent(new BattleUnitResourceModifyEvent(target, ResourceType.HP));
                var skillInstance = skillSystem.GetActiveSoulSkill(SkillDB.FinalHope);
                UnitRegen(target, (0.3 + 0.02 * skillInstance.RealLevel) * target.UnitStats.MaxShield, ResourceType.Shield);
                this.GetSystem<BuffSystem>().AddBuff(target, target, BuffDB.FinalHope, null, 0, 1, 0, true);
            }
            else DealWithDeadUnit(target);
        }
        // With the abyss FuryBuff effect, a living unit whose type lies between Enemy and Boss in
        // the enum order, at or below 30% max HP, gains a FuryBuff layer. This runs after the
        // death check, so a dead unit (IsAlive false) is skipped.
        if (_BattleStatsModel.ActiveAbyssEffectTypes.Contains(AbyssEffectType.FuryBuff)
            && target.UnitType >= BattleUnitType.Enemy //仅限敌人获得
            && target.UnitType <= BattleUnitType.Boss
            && target.IsAlive
            && target.CurHp <= target.UnitStats.MaxHP * 0.3f)
        {
            this.GetSystem<BuffSystem>().AddBuff(target, target, BuffDB.FuryBuff, null, 0, 1, 0, true);
        }
    }
    //检查是否为玩家角色
    public bool IsPlayerCharacterUnit(BattleUnit unit)
    {
        // Reference comparison with the player unit, so pets and summons owned by the player do
        // not count.
        return unit == GetPlayerUnit();
    }
    /// <summary>
    /// 将某个单位移除出战斗
    /// </summary>
    void RemoveDeadUnit(BattleUnit unit)
    {
        //移除单位 修改已使用的战斗栏位数量
        if (unit.UnitType == BattleUnitType.Enemy
            || unit.UnitType == BattleUnitType.EnhanceEnemy
            || unit.UnitType == BattleUnitType.EnemySummon
            || unit.UnitType == BattleUnitType.Boss)
        {
            // Enemy-side units free their slot in EnemyUnits by battle position, which makes room
            // for RandomEmptyEnemyPosition and enemy summons.
            _BattleStatsModel.EnemyUnits[unit.BattlePosition.Position] = null;
        }

        // Clearing DummyUnit lets TrainingDummy pass IsAbleToCast again.
        if (unit.UnitType == BattleUnitType.Dummy) _BattleStatsModel.DummyUnit = null;
        if (unit.UnitType == BattleUnitType.PlayerSummon)
        {
            // A player summon's soul point cost is returned before its slot is freed, restoring
            // both limits that IsAbleToCast checks.
            ModifyUsedSoulPoint(-unit.SoulPointCost);
            _BattleStatsModel.PlayerUnits[unit.BattlePosition.Position] = null;
        }
    }
    /// <summary>
    /// Picks uniformly among empty slots in the first 16 enemy positions, or returns -1 when all
    /// are filled; IsAbleToCast reads -1 as no room.
    /// </summary>
    public int RandomEmptyEnemyPosition()
    {
        var unitList = new List<int>();
        //随机一个空位子出来 用于召唤敌人
        for (int i = 0; i < 16; i++)
        {
            if (_BattleStatsModel.EnemyUnits[i] == null)
            {
                unitList.Add(i);
            }
        }
        return unitList.Count > 0 ? unitList[Random.Range(0, unitList.Count)] : -1;
    }
    public int[] NRandomEmptyPosition(int amount = 1, bool isPlayer = true)
    {
        // The same scan works on either side's slot array; IsAbleToCast treats an empty result as
        // no free player slot.
        var unitArray = isPlayer ? _BattleStatsModel.PlayerUnits : _BattleStatsModel.EnemyUnits;
        var emptyPositions = new List<int>();
        for (int i = 0; i < unitArray.Length; i++)
        {
            if (unitArray[i] == null) emptyPositions.Add(i);
        }
        //取得多个随机空位
        return this.GetUtility<Utility>().GetMultiplyRandomFromArray<int>(amount, emptyPositions);
    }
    /// <summary>
    /// Only raises UnitCastEvent; it neither checks nor pays costs, so the auto-cast path calls
    /// ConsumeResource before it.
    /// </summary>
    public void CastSkill(BattleUnit caster, BattlePosition targetPosition, SkillInstance skillInstance, SuperNumber modifyvalue = default(SuperNumber))
    {
        this.SendEvent(new UnitCastEvent(caster, targetPosition, skillInstance, modifyvalue));
    }
    public void UpdateAutoCastSkillEnergyPool(GenEnergyType genEnergyType, float energyTime = 1f)
    {
        // Energy builds only in the Battle state while the player unit exists and is alive.
        if (GameCore.GameState.Value != GameStates.Battle) return;
        var caster = GetPlayerUnit();
        if (caster == null || !caster.IsAlive) return;
        foreach (var autoCastSkillEffectInstance in _PlayerModel.AutoCastSkillInstances.Values)
        {
            // Only instances holding an auto-cast skill whose energy type matches the source are
            // fed.
            if (autoCastSkillEffectInstance.AutoCastSkill != null && autoCastSkillEffectInstance.GenEnergyType == genEnergyType)
            {
                // energyTime is rounded up, so 0.2 counts as 1. The second argument tells
                // AddEnergy whether the skill could fire now: the player's target is alive and the
                // cost is affordable. Its return value decides whether the skill fires.
                bool isReady = autoCastSkillEffectInstance.AddEnergy(Mathf.CeilToInt(energyTime), caster.Target != null && caster.Target.IsAlive && IsAbleToCast(caster, autoCastSkillEffectInstance.AutoCastSkill));
                // These support gems restore 10 HP or MP on every energy gain, whether or not the
                // skill fires.
                if (autoCastSkillEffectInstance.SoulSkill.ContainsSupportGem(SupportGemDB.ChargeRecoverySup))
                {
                    UnitRegen(caster, 10, ResourceType.HP);
                }
                if (autoCastSkillEffectInstance.SoulSkill.ContainsSupportGem(SupportGemDB.RechargeManaSup))
                {
                    UnitRegen(caster, 10, ResourceType.MP);
                }
                this.SendEvent(new AutoCastSkillEnergyPoolModifyEvent(autoCastSkillEffectInstance));
                if (isReady)
                {
                    // On firing, the soul skill's cooldown is set from its config. Costs are paid
                    // before CastSkill, so skill.SkillCost is set when cast listeners run.
                    autoCastSkillEffectInstance.SoulSkill.CurrentCooldown = this.GetSystem<SkillSystem>().GetSkillConfig(autoCastSkillEffectInstance.SoulSkill.SkillID).Cooldown;
                    ConsumeResource(caster, autoCastSkillEffectInstance.AutoCastSkill);
                    CastSkill(caster, caster.Target.BattlePosition, autoCastSkillEffectInstance.AutoCastSkill);
                }
            }
        }
    }
    /// <summary>
    /// 判定药水是否足够充能
    /// </summary>
    public bool CanUsePotion(int potionIdx)
    {
        // Potions can be used only during battle.
        if (GameCore.GameState.Value != GameStates.Battle) return false;
        // With TwinPotion, any slot with enough charge can serve the request, searching from the
        // requested slot.
        if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.TwinPotion))
        {
            return GetSharedPotionChargeSlot(potionIdx) >= 0;
        }
        Potion potion = _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].PotionInventory.Slots[potionIdx].Item as Potion;
        if (potion == null) return false;
        // A potion is usable once its charge reaches ConsumeThreshold.
        if (potion.CurrentCharge < potion.ConsumeThreshold) return false;
        return true;
    }

    /// <summary>
    /// Circular scan starting at the preferred slot: with two slots and preferred slot 1, it checks
    /// 1 and then 0. It returns the first index whose charge meets the threshold, or -1.
    /// </summary>
    int GetSharedPotionChargeSlot(int preferredSlot)
    {
        var slots = _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].PotionInventory.Slots;
        for (int offset = 0; offset < slots.Length; offset++)
        {
            int index = (preferredSlot + offset) % slots.Length;
            Potion potion = slots[index].Item as Potion;
            if (potion != null && potion.CurrentCharge >= potion.ConsumeThreshold) return index;
        }

        return -1;
    }
    /// <summary>
    /// 所有持有的药水进行充能
    /// </summary>
    public void ChargeAllPotions(BattleUnitType type, SkillInstance killSkill)
    {
        var slots = _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].PotionInventory.Slots;
        //获取道具中已装备的药水 进行充能 0 1代表两个位置的药水
        var potionChargeValue = 0;
        for (int i = 0; i < slots.Length; i++)
        {
            var slot = slots[i];
            if (slot != null && slot.Item != null)
            {
                // Charge is recomputed per slot from that potion's ChargeRecovery and scaled by
                // the killed unit's type: Enemy ×1, EnhanceEnemy ×2, Boss ×10, any other type 0.
                potionChargeValue = (slot.Item as Potion).ChargeRecovery;
                switch (type)
                {
                    case BattleUnitType.EnhanceEnemy:
                        potionChargeValue *= 2;
                        break;
                    case BattleUnitType.Boss:
                        potionChargeValue *= 10;
                        break;
                    case BattleUnitType.Enemy:
                        break;
                    default:
                        potionChargeValue = 0;
                        break;
                }

                // HarvestSup on the killing skill doubles the amount: a boss kill with recovery 5
                // gives 50, then 100.
                if (killSkill.ContainsSupportGem(SupportGemDB.HarvestSup)) potionChargeValue *= 2;
                // A zero amount still goes through ChargePotion, which also runs its auto-use
                // attempts.
                ChargePotion(potionChargeValue, i);
            }
        }
    }
    /// <summary>
    /// 药水获得充能
    /// </summary>
    public void ChargePotion(int chargeValue, int slotIndex)
    {
        Potion potion = _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].PotionInventory.Slots[slotIndex].Item as Potion;
        // Slot 0 uses the HP potion charge bonus and any other slot the MP bonus; the general
        // potion bonus is added to either.
        float speChargeEnhanceRate = slotIndex == 0 ? _BattleStatsModel.PlayerBattleStats.GetStatsValue(StatsType.HpPotionChargeEnhance_Percent) : _BattleStatsModel.PlayerBattleStats.GetStatsValue(StatsType.MpPotionChargeEnhance_Percent);
        speChargeEnhanceRate += _BattleStatsModel.PlayerBattleStats.GetStatsValue(StatsType.PotionChargeEnhance_Percent);
        //药水充能加成
        chargeValue = Mathf.RoundToInt(chargeValue * (1f + speChargeEnhanceRate * 0.01f));
        // The gain is cut so charge stops at MaxCharge: current 90, max 100 and gain 15 add only
        // 10.
        var finalChargeValue = potion.CurrentCharge + chargeValue > potion.MaxCharge ? (potion.MaxCharge - potion.CurrentCharge) : chargeValue;
        potion.CurrentCharge += finalChargeValue;
        this.SendEvent(new InventorySlotModifyEvent(InventoryType.Potion, slotIndex, 0, false));
        //海之心：另一位置药水回充结束后 两个药水如果满足条件 依次使用药水 触发自动药水效果
        TryAutoUsePotion(0);
        TryAutoUsePotion(1);
    }
    public void ConsumePotionCharge(Potion potion, int slotIndex)
    {
        if (potion == null) return;
        // Removes exactly one ConsumeThreshold of charge and reports the slot change; CanUsePotion
        // holds the sufficiency test.
        potion.CurrentCharge -= potion.ConsumeThreshold;
        this.SendEvent(new InventorySlotModifyEvent(InventoryType.Potion, slotIndex, 0, false));
    }
    /// <summary>
    /// Sets every non-empty potion slot to its max charge and sends one slot event per filled slot.
    /// </summary>
    public void FullPotionCharge()
    {
        var slots = _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].PotionInventory.Slots;
        for (int i = 0; i < slots.Length; i++)
        {
            var slot = slots[i];
            if (slot != null && slot.Item != null)
            {
                var potion = slot.Item as Potion;
                potion.CurrentCharge = potion.MaxCharge;
                this.SendEvent(new InventorySlotModifyEvent(InventoryType.Potion, i, 0, false));
            }
        }
    }
    //计算伤害
    public void CalculateFinalDamage(BattleUnit caster, UnitStats casterStats, BattleUnit target, SkillInstance skill, ref Damage damage, float extraDmgMultiplier = 1f)
    {
        // extraDamage is a flat amount added after all scaling and reduction. extraDmgMul is a
        // product of independent factors, so 1.4 and 1.25 together give 1.75.
        SuperNumber extraDamage = 0;
        float extraDmgMul = 1f;

        //聚落
        if (skill.ContainsSupportGem(SupportGemDB.AmbushSup) && target.CurHp >= target.UnitStats.MaxHP)
        {
            // Ambush applies only against a target at full HP.
            extraDmgMul *= 1.4f;
        }
        //掘毒
        if (skill.ContainsSupportGem(SupportGemDB.NoIgniteSup) && target.UnitBuffs.HasBuff(BuffDB.Ignite))
        {
            extraDmgMul *= 1.25f;
        }
        //冰寒
        if (skill.ContainsSupportGem(SupportGemDB.FrostDmgSup))
        {
            // The frozen bonus takes priority. Otherwise freeze adds 1% per layer, so 20 layers
            // give 1.2.
            if (target.UnitBuffs.HasBuff(BuffDB.FrozenBuff)) //冰冻状态 增伤
                extraDmgMul *= 1.3f;
            else if (target.UnitBuffs.HasBuff(BuffDB.FreezeBuff)) //冻结状态 结算伤害进行额外增伤
                extraDmgMul *= 1f + 0.01f * target.UnitBuffs.GetBuffLayer(BuffDB.FreezeBuff);
        }
        //冲击
        if (skill.ContainsSupportGem(SupportGemDB.AdvStrikeSup) && IsUnitControlled(target)) extraDmgMul *= 1.25f;
        //猎手
        if (skill.ContainsSupportGem(SupportGemDB.HuntingSup))
        {
            // The hunting bonus applies only to enhanced enemies and bosses.
            if (target.UnitType == BattleUnitType.EnhanceEnemy || target.UnitType == BattleUnitType.Boss) extraDmgMul *= 1.2f;
        }
        //击怒
        if (skill.ContainsSupportGem(SupportGemDB.ControlAngerSup)
            && caster.UnitBuffs.HasBuff(BuffDB.RageBuff)
            && caster.UnitBuffs.GetBuffLayer(BuffDB.RageBuff) < caster.UnitBuffs.GetBuffInstance(BuffDB.RageBuff).MaxLayer)
        {
            // The rage bonus applies only while rage is present and below that buff instance's max
            // layer.
            extraDmgMul *= 1.4f;
        }
        //崩创
        if (skill.ContainsSupportGem(SupportGemDB.LaceratedWoundSup) && target.UnitBuffs.HasBuff(BuffDB.BleedBuff))
        {
            extraDmgMul *= 1.2f;
        }
        //终结
        if (skill.ContainsSupportGem(SupportGemDB.TerminateSup) && target.IsInjured())
        {
            extraDmgMul *= 1.15f;
        }
        if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ManaIncPetDmg) && caster.UnitType == BattleUnitType.PlayerPet)
        {
            // Pet damage rises 2% per full 100 of the player's current MP: 350 MP gives 3 steps,
            // for 1.06.
            extraDmgMul *= 1f + (GetPlayerUnit().CurMp / 100d).FloorToInt() * 0.02f;
        }
        if (IsPlayerCharacterUnit(caster))
        {
            // True for Thorns with ThornguardCritical; such hits skip the crit/non-crit swing
            // below and have their crit applied at the end of this block.
            var isPoisonBundleHitAmpliface = skill.SkillID == SkillDB.Thorns && _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ThornguardCritical);
            //根据伤害标识判断是否为爆怒攻击
            if (skill.ConsumedRage && _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.RageSkillDmg)) extraDmgMul *= 1.5f;
            if (skill.SkillID == SkillDB.Thorns)
            {
                if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ThornguardBlockScaling))
                {
                    // The block reduction percent becomes a damage bonus: 30 gives 1.3.
                    extraDmgMul *= 1f + casterStats.GetStatsValue(StatsType.BlockDmgReduction_Percent) * 0.01f;
                }
                if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ThornguardTotalDamage))
                {
                    extraDmgMul *= 1.12f;
                }
                if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ThornguardShieldDamage) && caster.CurShield > 0)
                {
                    extraDmgMul *= 1.25f;
                }
            }
            // Instant-kill cases are a normal attack on a frozen target at or below 40% HP with
            // the matching effect, or ExecuteSup against an Enemy or EnemySummon below 15% HP. The
            // flat amount equals HP plus shield and is added after damage reduction.
            if (skill.SkillType == SkillType.NormalAttack && target.UnitBuffs.HasBuff(BuffDB.FrozenBuff) && _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.BaseAtkKillFrozenIntant) && target.CurHp <= target.UnitStats.MaxHP * 0.4f
                || skill.ContainsSupportGem(SupportGemDB.ExecuteSup) && target.CurHp < target.UnitStats.MaxHP * 0.15f && (target.UnitType == BattleUnitType.Enemy || target.UnitType == BattleUnitType.EnemySummon))
            {
                extraDamage = target.CurHp + target.CurShield;
            }
            //引燃 10%概率 造成大量伤害
            if (skill.SkillID == SkillDB.Ignite && _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.IgniteHugeDmg) && this.GetUtility<Utility>().IsSuccessTrigger(10, 0, 100))
            {
                // Ignite has a 10-in-100 chance of triple damage with this effect.
                extraDmgMul *= 3f;
            }
            //强势 或 弱势情况
            if (!isPoisonBundleHitAmpliface && _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.CritMoreNonCritLess))
            {
                // Crits get 1.2 and non-crits 0.7 under CritMoreNonCritLess.
                if (damage.IsCritical) extraDmgMul *= 1.2f;
                else extraDmgMul *= 0.7f;
            }
            //判定雷光伤害来源
            if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ArmorThunderDmg)
                && damage.ElementDamageTypes.Contains(ElementDamageType.Thunder))
            {
                // The caster's defence rate, worked out from armor and level, is added as a bonus
                // factor to thunder damage.
                extraDmgMul *= 1f + CalculateCurrentDefenceRate(casterStats.GetStatsValue(StatsType.Armor), caster.Level);
            }
            if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.OathkeeperThunderInfusion)
                && _BattleStatsModel.OathkeeperThunderInfusionReady
                && damage.DamageTypes.Contains(DamageType.Physical))
            {
                extraDmgMul *= 1.3f;
                // The infusion is spent by the first physical hit from the player that reaches
                // this point.
                _BattleStatsModel.OathkeeperThunderInfusionReady = false;
            }
            //大灭神珠 施法伤害增幅
            if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ManaCostDmg) && skill.SkillType == SkillType.ActiveSkill)
            {
                // The ManaCost_Percent stat is used as the factor itself rather than as a bonus:
                // 120 gives 1.2, while 80 would give 0.8.
                extraDmgMul *= casterStats.GetStatsValue(StatsType.ManaCost_Percent) * 0.01f;
            }

            if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.PoisonLayerAddDmg))
            {
                extraDmgMul *= 1f + target.UnitBuffs.GetBuffLayer(BuffDB.PoisonBuff) * 0.1f;
            }
            if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ChargeRelese) && skill.SkillType == SkillType.ActiveSkill)
            {
                // The floored attack interval becomes an exponent: an interval of 3.7 gives 3, so
                // 1.2^3 = 1.728.
                var periodAmount = Mathf.FloorToInt(this.GetSystem<SkillSystem>().GetAttackInterval(skill, GetAtkSpd(caster, skill.SkillType == SkillType.NormalAttack)));
                extraDmgMul *= Mathf.Pow(1.2f, periodAmount);
            }
            //啜吸伤害增幅
            if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ClickPoisonDmg) && skill.SkillType == SkillType.ClickAttack)
            {
                // Click attacks gain 5% compounded per poison layer on the target.
                extraDmgMul *= Mathf.Pow(1.05f, target.UnitBuffs.GetBuffLayer(BuffDB.PoisonBuff));
            }
            //猛击伤害增幅
            if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.BaseAtkCurMpDmg) && skill.SkillType == SkillType.NormalAttack)
            {
                // The integer division drops the remainder first: 257 MP gives 25, so the factor
                // is 1.25.
                extraDmgMul *= 1f + caster.CurMp.CeilToInt() / 10 * 0.01f;
            }
            if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.PoisonDmgEnh50PerStack) && skill.SkillID == SkillDB.Poison)
            {
                // The exponent is one more than the poison layers, so an unpoisoned target still
                // takes 1.5×, and 2 layers give 1.5^3 = 3.375.
                extraDmgMul *= Mathf.Pow(1.5f, 1 + target.UnitBuffs.GetBuffLayer(BuffDB.PoisonBuff));
            }
            if (target.UnitBuffs.HasBuff(BuffDB.TwiningVines) && target.UnitBuffs.HasBuff(BuffDB.PoisonBuff) && skill.SkillID == SkillDB.Poison)
            {
                extraDmgMul *= 1.2f;
            }

            // For Thorns crits, crit damage is applied here and IsCritical is cleared, so the
            // general crit factor below does not apply a second time.
            if (isPoisonBundleHitAmpliface)
            {
                if (damage.IsCritical)
                {
                    extraDmgMul *= casterStats.GetStatsValue(StatsType.CriticalDmg_Percent) * 0.01f; //暴击增幅
                }
                damage.IsCritical = false;
            }

        }
        //暴击伤害
        if (damage.IsCritical) extraDmgMul *= casterStats.GetStatsValue(StatsType.CriticalDmg_Percent) * 0.01f;
        //天启传奇2“业病”判定
        if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.DiseaseDmgRed) && caster != null && caster.UnitBuffs.ActiveBuffs.Any(buff => this.GetSystem<BuffSystem>().IsPlagueBuff(buff.BuffSO.Config.BuffID)))
        {
            // Under DiseaseDmgRed, a caster carrying any buff that BuffSystem reports as plague
            // deals 0.8× damage.
            extraDmgMul *= 0.8f;
        }
        //伤害减免
        CalculateDmgReduction(target, skill, ref damage, caster, casterStats);
        //最终额外增伤数值应用
        damage.DamageValue = damage.DamageValue * extraDmgMul * extraDmgMultiplier;
        // Reduction is applied first, then both the damage and the damage stopped by blocking are
        // scaled by the same factors, keeping the two in proportion.
        damage.BlockPreventedDamage *= extraDmgMul * extraDmgMultiplier;
        // The flat instant-kill amount is added last, so neither the multipliers nor the reduction
        // change it.
        damage.DamageValue += extraDamage;

        if (IsPlayerCharacterUnit(caster))
        {
            // 如果玩家的伤害超过10000，解锁成就
            SuperNumber damageThreshold1 = SuperNumber.FromInt(10000);
            // The two thresholds are checked separately, so one hit of 150000 unlocks both
            // achievements.
            SuperNumber damageThreshold2 = SuperNumber.FromInt(100000);

            if (damage.DamageValue >= damageThreshold1)
            {
                SystemManager.instance.steamAchievement.SetAchievementUnlock(Achievement.ACHIEVEMENT_ATTACK_DAMAGE_10000);
            }
            if (damage.DamageValue >= damageThreshold2)
            {
                SystemManager.instance.steamAchievement.SetAchievementUnlock(Achievement.ACHIEVEMENT_ATTACK_DAMAGE_100000);
            }
        }
    }
}
