using System;
using System.Collections.Generic;
using System.Linq;
using QFramework;
using Xunit;

/// <summary>
/// Skills cast by a unit and buffs on units, driven as a battle runs them: units come in through
/// BattleManager.Start's InitBattleStatsCommand and InitPlayerUnits and BattleManager.InitBattle's
/// wave spawn, and each frame runs BattleManager.Update's two calls.
/// </summary>
public class SkillBuffTests : GameTest
{
    const float Frame = 0.02f;

    readonly IArchitecture _Core = TestGame.Core;
    /// <summary>
    /// A new hero, with skillId on a skill stone in skill slot 0 and so first in its cast
    /// sequence, put into a story battle.
    /// </summary>
    BattleUnit EnterBattle(int skillId = -1)
    {
        UnityEngine.Random.InitState(7);
        TestGame.NewHero(0);
        if (skillId >= 0)
        {
            var items = _Core.GetSystem<ItemManageSystem>();
            var stone = new SkillStone(items.GetItemConfig(ItemDB.SkillStone), 1);
            stone.skill.SkillID = skillId; // the skill picked for the stone, as SkillPickEntry does
            items.AddItem(stone, 1, InventoryType.SkillEquip);
            _Core.GetSystem<SkillSystem>().EquipSkill(0);
        }
        return TestGame.StartBattle();
    }

    /// <summary>Runs frames for the given seconds as BattleManager.Update does.</summary>
    void Run(float seconds)
    {
        var bms = _Core.GetSystem<BattleManageSystem>();
        var buffs = _Core.GetSystem<BuffSystem>();
        for (float t = 0; t < seconds - 0.0001f; t += Frame)
        {
            bms.UpdateGameStatusPerFrame(Frame);
            buffs.UpdateBuffStatusPerFrame(Frame);
        }
    }

    [Fact]
    public void ActiveSkill_IsPaidWhenChosen_CastWhenItsBarFills_ThenCoolsDown()
    {
        BattleUnit player = EnterBattle(SkillDB.HeavySlash); // 5 MP, cast time 1.2 s, cooldown 4 s
        SkillInstance skill = player.ActiveSkills[0];
        Assert.Equal(SkillDB.HeavySlash, skill.SkillID);
        Assert.NotNull(player.Target);
        var casts = new List<SkillInstance>();
        On<UnitCastSequenceEvent>(e => { if (e.Caster == player && e.SkillInstance == skill) casts.Add(e.SkillInstance); });

        SuperNumber mpBefore = player.CurMp;
        Run(Frame);
        Assert.Same(skill, player.CurSkillAtk);
        Assert.Equal(mpBefore - 5, player.CurMp);
        Assert.Empty(casts);

        Run(1.3f);
        Assert.Single(casts);
        Assert.Null(player.CurSkillAtk);
        Assert.InRange(skill.CurrentCooldown, 3.8f, 4f);

        // The cooldown keeps the skill from being chosen again until it has run out.
        Run(3.5f);
        Assert.Null(player.CurSkillAtk);
        Assert.Single(casts);
        Run(0.5f);
        Assert.Same(skill, player.CurSkillAtk);
    }

    [Fact]
    public void ActiveSkill_WaitsForMana_AndIsRefundedWhenItsTargetIsGone()
    {
        BattleUnit player = EnterBattle(SkillDB.HeavySlash);
        SkillInstance skill = player.ActiveSkills[0];
        player.CurMp = 4;
        Run(Frame);
        Assert.Null(player.CurSkillAtk);
        Assert.True(player.CurMp >= 4);

        player.CurMp = player.UnitStats.MaxMP;
        Run(Frame);
        Assert.Same(skill, player.CurSkillAtk);
        Assert.Equal(player.UnitStats.MaxMP - 5, player.CurMp);
        _Core.GetSystem<BattleManageSystem>().RemoveAllEnemy();
        Run(Frame);
        Assert.Null(player.CurSkillAtk);
        Assert.Equal(player.UnitStats.MaxMP, player.CurMp);
        Assert.Equal(0f, skill.CurrentCooldown);
    }

    [Fact]
    public void Potion_AddsItsBuff_WhichTicksItsPoolOutEachSecond_ThenExpires()
    {
        BattleUnit player = EnterBattle();
        var bms = _Core.GetSystem<BattleManageSystem>();
        var ticks = new List<SuperNumber>();
        var removed = new List<int>();
        On<UnitCastEvent>(e => { if (e.SkillInstance.SkillID == SkillDB.HpPotionRegen) ticks.Add(e.ExtraValue); });
        On<BuffRemoveEvent>(e => { if (e.Owner == player) removed.Add(e.BuffId); });
        var potion = (Potion)_Core.SendQuery(new HeroSaveQuery()).PotionInventory.Slots[0].Item;

        Assert.True(bms.CanUsePotion(0)); // the Q key's check in PotionSlotView
        bms.UsePotion(0);
        BuffInstance buff = player.UnitBuffs.GetBuffInstance(BuffDB.HpPotionBuff);
        Assert.NotNull(buff);
        Assert.Equal(5f, buff.CurrentDuration);

        Run(2.5f);
        Assert.Equal(2, ticks.Count);
        Assert.Equal(2.5f, buff.CurrentDuration, 3);
        Run(2.6f);
        Assert.Equal(5, ticks.Count);
        Assert.Equal((SuperNumber)potion.ResourceRecovery, ticks[0] + ticks[1] + ticks[2] + ticks[3] + ticks[4]);
        Assert.False(player.UnitBuffs.HasBuff(BuffDB.HpPotionBuff));
        Assert.Equal(new[] { BuffDB.HpPotionBuff }, removed);
    }

    [Fact]
    public void RefreshDurationBuff_OnReapply_RestartsItsTime_AndStacksLayersAndPool()
    {
        BattleUnit player = EnterBattle();
        var bms = _Core.GetSystem<BattleManageSystem>();
        var ticks = new List<SuperNumber>();
        On<UnitCastEvent>(e => { if (e.Caster == player && e.SkillInstance.SkillID == SkillDB.HpPotionRegen) ticks.Add(e.ExtraValue); });
        int recovery = ((Potion)_Core.SendQuery(new HeroSaveQuery()).PotionInventory.Slots[0].Item).ResourceRecovery;

        // A second potion halfway through: the time restarts at 5 s, not 7.5 s, the tick timer
        // runs on (ticks at 1, 2, then 3.5 ... 6.5 and the last at 7.5), and its recovery joins
        // what is left of the first.
        bms.UsePotion(0);
        Run(2.5f);
        Assert.True(bms.CanUsePotion(0));
        bms.UsePotion(0);
        BuffInstance potionBuff = player.UnitBuffs.GetBuffInstance(BuffDB.HpPotionBuff);
        Assert.Equal(5f, potionBuff.CurrentDuration);
        Assert.Equal(1, potionBuff.Layer);
        Run(4.9f);
        Assert.True(player.UnitBuffs.HasBuff(BuffDB.HpPotionBuff));
        Run(0.2f);
        Assert.False(player.UnitBuffs.HasBuff(BuffDB.HpPotionBuff));
        Assert.Equal(8, ticks.Count);
        SuperNumber total = 0;
        foreach (SuperNumber tick in ticks) total += tick;
        Assert.Equal((SuperNumber)(2 * recovery), total);

        // A stat buff reapplied gains a layer, and its modifiers follow the layers until it ends.
        BattleUnit enemy = player.Target;
        enemy.UnitStats.AttackPower = 100;
        var ascension = new SkillInstance(SkillDB.MonsPowerAscension, 1, SkillType.ActiveSkill);
        AddBuffEffect onCaster = _Core.GetSystem<SkillSystem>().GetSkillConfig(ascension.SkillID).EffectPrefab
            .GetComponent<SkillEffectView>().Effects.OfType<AddBuffEffect>().Single();
        onCaster.CastSkill(enemy, null, ascension); // +20% attack a layer, on the caster itself
        Assert.Equal(120, enemy.UnitStats.AttackPower);
        Run(4f);
        onCaster.CastSkill(enemy, null, ascension);
        BuffInstance power = enemy.UnitBuffs.GetBuffInstance(BuffDB.MonsPowerAscension);
        Assert.Equal(2, power.Layer);
        Assert.Equal(8f, power.CurrentDuration);
        Assert.Equal(140, enemy.UnitStats.AttackPower);
        Run(8.1f);
        Assert.False(enemy.UnitBuffs.HasBuff(BuffDB.MonsPowerAscension));
        Assert.Equal(100, enemy.UnitStats.AttackPower);
    }

    [Fact]
    public void StackingDebuff_AddsDuration_ThenLosesALayerEachTimeItRunsOut_RearmedByTheCastersStats()
    {
        // Poison: 3 s a layer, renewed by adding time, ends a layer at a time. Its length is set
        // by the caster's PoisonDuration_Percent: the player's 200 doubles it, the enemy's 100
        // would not.
        BattleUnit player = EnterBattle();
        var buffs = _Core.GetSystem<BuffSystem>();
        BattleUnit enemy = player.Target;
        player.UnitStats.ApplyStatsModifier(new StatsModifier(StatsType.PoisonDuration_Percent, 100, ModifierType.Increase));

        buffs.AddBuff(player, enemy, BuffDB.PoisonBuff); // as a crit with CritPoisonChance does
        BuffInstance poison = enemy.UnitBuffs.GetBuffInstance(BuffDB.PoisonBuff);
        Assert.Equal(6f, poison.CurrentDuration);
        Run(2f);
        buffs.AddBuff(player, enemy, BuffDB.PoisonBuff);
        Assert.Same(poison, enemy.UnitBuffs.GetBuffInstance(BuffDB.PoisonBuff));
        Assert.Equal(2, poison.Layer);
        Assert.Equal(10f, poison.CurrentDuration, 3);
        Assert.Equal(12f, poison.TotalDuration, 3);

        Run(10.1f);
        Assert.Same(poison, enemy.UnitBuffs.GetBuffInstance(BuffDB.PoisonBuff));
        Assert.Equal(1, poison.Layer);
        Assert.InRange(poison.CurrentDuration, 5.8f, 6f);
        Run(6f);
        Assert.False(enemy.UnitBuffs.HasBuff(BuffDB.PoisonBuff));
    }
}
