using System;
using System.Collections.Generic;
using System.Linq;
using QFramework;
using Steamworks;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.StandIn;
using Xunit;

/// <summary>
/// The battle core: a story battle started as BattleManager starts it, a kill through the damage
/// path, and the hit rules it rests on.
/// </summary>
public class BattleTests : GameTest
{
    readonly IArchitecture _Core;
    readonly BattleManageSystem _Bms;
    readonly BattleStatsModel _Battle;

    public BattleTests()
    {
        TestGame.NewHero(0);
        _Core = TestGame.Core;
        _Bms = _Core.GetSystem<BattleManageSystem>();
        _Battle = _Core.GetModel<BattleStatsModel>();
    }

    /// <summary>The first story stage, started as BattleManager starts it.</summary>
    BattleUnit StartStoryBattle(int seed)
    {
        UnityEngine.Random.InitState(seed);
        _Battle.ChallengeType = ChallengeType.Story;
        _Core.SendCommand(new SetStoryChapterCommand(0));
        return TestGame.StartBattle();
    }

    /// <summary>
    /// The slot display a hit is aimed at: the battle scene's (inspector references as the host
    /// fills them), set up for its unit as BattleManager does on SpawnUnitEvent.
    /// </summary>
    BattleUnitDisplay DisplayOf(BattleUnit unit)
    {
        var display = Make<BattleUnitDisplay>(d =>
        {
            d.BattlePosition = unit.BattlePosition;
            d.UnitDisplay.gameObject.AddComponent<EventTrigger>();
            d.ResourceBorders = new Sprite[3];
        });
        display.Init();
        display.UnitAnimCtr.Parent = display;
        return display;
    }

    /// <summary>The damage effect of a skill as its effect prefab holds it.</summary>
    DealDmgEffect DamageEffectOf(SkillInstance skill) =>
        _Core.GetSystem<SkillSystem>().GetSkillConfig(skill.SkillID).EffectPrefab
            .GetComponent<SkillEffectView>().Effects.OfType<DealDmgEffect>().First();

    [Fact]
    public void TheHerosAttacksKillAnEnemyWhoseDeathIsSentAndGivesExp()
    {
        var spawned = new List<BattlePosition>();
        var died = new List<BattleUnit>();
        On<SpawnUnitEvent>(e => spawned.Add(e.BattleUnitPosition));
        On<BattleUnitDieEvent>(e => died.Add(e.BattleUnit));
        HeroSaveData hero = _Core.SendQuery(new HeroSaveQuery());
        // A cloak dragged from the bag onto the cloak slot; an equipped cloak earns kill exp too.
        var items = _Core.GetSystem<ItemManageSystem>();
        var cloak = (Cloak)items.GenerateItem(89);
        items.AddItem(cloak, 1);
        InventorySlot cloakSlot = items.GetInventory(InventoryType.Equipment).Slots[(int)EquipmentSlotType.Cloak];
        items.SwitchEquipItem(items.GetInventory(InventoryType.Inventory).Slots.First(s => s.Item == cloak), cloakSlot);
        Assert.Same(cloak, cloakSlot.Item);

        BattleUnit player = StartStoryBattle(1);
        BattleUnit[] enemies = _Battle.EnemyUnits.Where(u => u != null).ToArray();
        Assert.Equal(GameStates.Battle, GameCore.GameState.Value);
        Assert.InRange(enemies.Length, 2, 3);
        Assert.Equal(enemies.Length, _Battle.CurrentEnemyAmount);
        Assert.All(enemies, u => Assert.Contains(u.BattlePosition, spawned));
        BattleUnit enemy = player.Target;
        Assert.Contains(enemy, enemies);
        int exp = hero.HeroLevel.CurExp;
        SteamUserStats.GetStat("STAT_ENEMY_KILLED", out int kills);

        // The frame loop fills the hero's attack bar and sends its cast at the target; the slot
        // display passes it on, and (as SkillEffectView does) a hit not dodged goes to the skill's
        // damage effect.
        BattleUnitDisplay target = DisplayOf(enemy);
        int casts = 0;
        On<UnitCastSequenceEvent>(e =>
        {
            if (e.Caster != player) return;
            casts++;
            Assert.Equal(enemy.BattlePosition, e.Target);
            if (!_Bms.IsDodge(player, enemy, e.SkillInstance))
            {
                DamageEffectOf(e.SkillInstance).CastSkill(player, target, e.SkillInstance);
            }
        });
        for (int frame = 0; frame < 600 && died.Count == 0; frame++)
        {
            _Bms.UpdateGameStatusPerFrame(0.1f);
        }

        Assert.InRange(casts, 2, 100);
        Assert.False(enemy.IsAlive);
        Assert.Equal(new[] { enemy }, died);
        Assert.Null(_Battle.EnemyUnits[enemy.BattlePosition.Position]);
        Assert.Equal(enemies.Length - 1, _Battle.CurrentEnemyAmount);
        Assert.Equal(1, _Battle.KilledEnemyAmount);
        // 20 exp per level of a plain enemy at ExpGain 100%; the cloak takes a fifth of it.
        Assert.Equal(exp + 20 * enemy.Level, hero.HeroLevel.CurExp);
        Assert.Equal(Mathf.RoundToInt(20 * enemy.Level * 0.2f), cloak.Exp);
        SteamUserStats.GetStat("STAT_ENEMY_KILLED", out int killsAfter);
        Assert.Equal(kills + 1, killsAfter);
        Assert.Contains(player.Target, enemies);
        Assert.NotSame(enemy, player.Target);
    }

    [Fact]
    public void ArmorElementsAndBlockCutAHitByTheirRates()
    {
        BattleUnit player = StartStoryBattle(2);
        BattleUnit enemy = player.Target;
        SkillInstance attack = player.BaseAttackSkills[0];
        Damage Reduce(Damage hit, UnitStats casterStats)
        {
            _Bms.CalculateDmgReduction(enemy, attack, ref hit, player, casterStats);
            return hit;
        }
        Damage Hit(DamageType type, bool blocked, params ElementDamageType[] elements) =>
            new Damage(new HashSet<ElementDamageType>(elements), new[] { type }, 1000, false, blocked, false);

        // Armor 15 per level is a 45% defence rate.
        enemy.UnitStats.SetStatsValue(StatsType.Armor, 15 * enemy.Level);
        Assert.Equal(550f, Reduce(Hit(DamageType.Physical, false), player.UnitStats).DamageValue.ToFloat(), 0.5f);
        // A block then takes its 30% of what the armor left, and records it.
        Damage blocked = Reduce(Hit(DamageType.Physical, true), player.UnitStats);
        Assert.Equal(385f, blocked.DamageValue.ToFloat(), 0.5f);
        Assert.Equal(165f, blocked.BlockPreventedDamage.ToFloat(), 0.5f);
        // Block reduction is capped at 75%.
        enemy.UnitStats.SetStatsValue(StatsType.BlockDmgReduction_Percent, 90);
        Assert.Equal(137.5f, Reduce(Hit(DamageType.Physical, true), player.UnitStats).DamageValue.ToFloat(), 0.5f);

        // Magic ignores armor; fire resistance 40% less the caster's 10 penetration leaves 70%.
        enemy.UnitStats.SetStatsValue(StatsType.FireDmgReduction_Percent, 40);
        var piercing = new UnitStats(player.UnitStats);
        piercing.SetStatsValue(StatsType.IgnoreFireDmgReduction_Percent, 10);
        Assert.Equal(700f, Reduce(Hit(DamageType.Magical, false, ElementDamageType.Fire), piercing).DamageValue.ToFloat(), 0.5f);
        // Resistance above 75% counts as 75; an element the target does not resist passes whole.
        enemy.UnitStats.SetStatsValue(StatsType.FireDmgReduction_Percent, 95);
        Assert.Equal(250f, Reduce(Hit(DamageType.Magical, false, ElementDamageType.Fire), player.UnitStats).DamageValue.ToFloat(), 0.5f);
        Assert.Equal(1000f, Reduce(Hit(DamageType.Magical, false, ElementDamageType.Ice), player.UnitStats).DamageValue.ToFloat(), 0.5f);
    }

    [Fact]
    public void DodgeRollsTheTargetsDodgeRateLessTheCastersAccuracy()
    {
        BattleUnit player = StartStoryBattle(3);
        BattleUnit enemy = player.Target;
        BattleUnit other = _Battle.EnemyUnits.First(u => u != null && u != enemy);
        SkillInstance attack = player.BaseAttackSkills[0];
        int dodgeEvents = 0;
        On<DodgeEvent>(e => dodgeEvents++);
        int Dodges(BattleUnit caster, SkillInstance skill, int rolls) =>
            Enumerable.Range(0, rolls).Count(_ => _Bms.IsDodge(caster, enemy, skill));

        // Dodge 10 per level at even levels is a 47.5% dodge rate, against a caster with no accuracy.
        player.UnitStats.SetStatsValue(StatsType.Accuracy, 0);
        enemy.Level = player.Level;
        enemy.UnitStats.SetStatsValue(StatsType.DodgeValue, 10 * enemy.Level);
        int dodged = Dodges(player, attack, 2000);
        Assert.InRange(dodged, 870, 1030);
        Assert.Equal(dodged, dodgeEvents);
        // Accuracy 4 per level takes 500 per mille off the roll, more than the target has.
        player.UnitStats.SetStatsValue(StatsType.Accuracy, 4 * player.Level);
        Assert.Equal(0, Dodges(player, attack, 500));
        player.UnitStats.SetStatsValue(StatsType.Accuracy, 0);
        // Five levels above the caster, a target with no dodge of its own gets 40%.
        enemy.UnitStats.SetStatsValue(StatsType.DodgeValue, 0);
        enemy.Level = player.Level + 5;
        Assert.InRange(Dodges(player, attack, 2000), 720, 880);
        // Allies never dodge each other, and effects that are not attacks are never dodged.
        Assert.Equal(0, Dodges(other, other.BaseAttackSkills[0], 200));
        Assert.Equal(0, Dodges(player, new SkillInstance(attack.SkillID, 1, SkillType.BuffEffect), 200));
    }

    [Fact]
    public void CritRollsTheCritRateAndMultipliesTheHitByCritDamage()
    {
        BattleUnit player = StartStoryBattle(4);
        BattleUnit enemy = player.Target;
        enemy.UnitStats.SetStatsValue(StatsType.MaxHP, (SuperNumber)1e12);
        enemy.CurHp = enemy.UnitStats.MaxHP;
        SkillInstance attack = player.BaseAttackSkills[0];
        DealDmgEffect effect = DamageEffectOf(attack);
        BattleUnitDisplay target = DisplayOf(enemy);
        var hits = new List<Damage>();
        On<TakeDamageEvent>(e => { if (e.Target == enemy) hits.Add(e.Damage); });
        List<Damage> Attack(int times)
        {
            hits.Clear();
            for (int i = 0; i < times; i++) effect.CastSkill(player, target, attack);
            return hits.ToList();
        }

        player.UnitStats.SetStatsValue(StatsType.CriticalRate_Percent, 0);
        List<Damage> plain = Attack(300);
        Assert.DoesNotContain(plain, h => h.IsCritical);
        player.UnitStats.SetStatsValue(StatsType.CriticalRate_Percent, 100);
        List<Damage> crits = Attack(50);
        Assert.All(crits, h => Assert.True(h.IsCritical));
        float critDamage = player.UnitStats.GetStatsValue(StatsType.CriticalDmg_Percent) * 0.01f;
        Assert.Equal(plain[0].DamageValue.ToFloat() * critDamage, crits[0].DamageValue.ToFloat(), 0.5f);
        player.UnitStats.SetStatsValue(StatsType.CriticalRate_Percent, 30);
        Assert.InRange(Attack(2000).Count(h => h.IsCritical), 520, 680);
    }

    [Fact]
    public void AHeroWithNoManaStartsTheBattleWithItsLowMPStats()
    {
        PlayerStats stats = _Core.GetModel<PlayerModel>().PlayerStats;
        stats.SetStatsValue(StatsType.MaxMP, SuperNumber.Zero);
        stats.ConditionStatsDict[StatsConditionType.LowMP] = new List<StatsModifier>
            { new StatsModifier(StatsType.AttackPower, 7, ModifierType.Increase, StatsConditionType.LowMP) };
        int attackPower = stats.AttackPower;

        BattleUnit player = StartStoryBattle(6);

        HashSet<StatsConditionType> added = _Core.GetModel<PlayerModel>().AddedConditionStats;
        Assert.Contains(StatsConditionType.LowMP, added);
        Assert.DoesNotContain(StatsConditionType.HighMP, added);
        Assert.Equal(attackPower + 7, player.UnitStats.AttackPower);
    }

    [Fact]
    public void SweepGivesEachTargetTheSameShareOfTheHit()
    {
        BattleUnit player = StartStoryBattle(5);
        _Bms.RemoveAllEnemy();
        for (int i = 0; i < 4; i++) _Bms.SpawnUnit(0, i, BattleUnitType.Enemy, 1);
        BattleUnit enemy = _Battle.EnemyUnits[0];
        _Core.GetModel<PlayerModel>().PlayerStats.SpecialEffects.Add(SpecialEffectType.SweepDmgEnh150);
        var sweep = new DealDmgEffect
        {
            BaseAttackPowerMultiplier = 1f, DamageTypes = new[] { DamageType.Physical }, ElementalTypes = new ElementDamageType[0],
            CantCirt = true, ExtraAttackType = ExtraAttackType.Sweep, SweepCnt = 3,
        };
        Damage hit = null;
        var swept = new List<UnitCastEvent>();
        On<TakeDamageEvent>(e => { if (e.Target == enemy) hit = e.Damage; });
        On<UnitCastEvent>(e => { if (e.SkillInstance.SkillID == SkillDB.Sweep) swept.Add(e); });

        sweep.CastSkill(player, DisplayOf(enemy), player.BaseAttackSkills[0]);

        Assert.Equal(new[] { 1, 2, 3 }, swept.Select(e => e.TargetPosition.Position).OrderBy(p => p));
        // SweepDmg 50% of the hit, times 2.5 for SweepDmgEnh150, for every target alike.
        float share = hit.DamageValue.ToFloat() * player.UnitStats.GetStatsValue(StatsType.SweepDmg_Percent) * 0.01f * 2.5f;
        Assert.All(swept, e => Assert.Equal(share, e.ExtraValue.ToFloat(), 0.5f));
    }

    [Fact]
    public void PhysicAsMagicCountsAHitAsMagicJustWhenItTagsItSo()
    {
        BattleUnit player = StartStoryBattle(7);
        BattleUnit enemy = player.Target;
        enemy.UnitStats.SetStatsValue(StatsType.MaxHP, (SuperNumber)1e12);
        enemy.CurHp = enemy.UnitStats.MaxHP;
        enemy.UnitStats.SetStatsValue(StatsType.Armor, 0);
        player.UnitStats.SetStatsValue(StatsType.CriticalRate_Percent, 0);
        SkillInstance attack = player.BaseAttackSkills[0];
        BattleUnitDisplay target = DisplayOf(enemy);
        var hits = new List<Damage>();
        On<TakeDamageEvent>(e => hits.Add(e.Damage));

        // A tenth of the hits count as magic too; those and only those take the magic damage
        // bonus (here 11 times the hit).
        _Core.GetModel<PlayerModel>().PlayerStats.SpecialEffects.Add(SpecialEffectType.PhysicAsMagic);
        player.UnitStats.SetStatsValue(StatsType.MagicDmg_Percent, 1100);
        for (int i = 0; i < 300; i++) DamageEffectOf(attack).CastSkill(player, target, attack);
        float plain = hits.Min(h => h.DamageValue.ToFloat());
        Assert.InRange(hits.Count(h => h.DamageTypes.Contains(DamageType.Magical)), 10, 60);
        Assert.All(hits, h => Assert.Equal(h.DamageTypes.Contains(DamageType.Magical), h.DamageValue.ToFloat() > 5 * plain));
    }
}
