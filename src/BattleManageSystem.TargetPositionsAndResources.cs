using System.Collections.Generic;
using QFramework;
using UnityEngine;

/// <summary>
/// 战场单位查找、资源结算与死亡处理
/// </summary>
public partial class BattleManageSystem : AbstractSystem
{
    /// <summary>
    /// The Greater Hit Aegis cancels a hit of at least this share of max HP.
    /// </summary>
    public const float GREATERHITAEGISRATE = 0.3f;
    /// <summary>
    /// Both heavy-hit buffers act on the part of a hit above this share of max HP.
    /// </summary>
    public const float HEAVYHITRATE = 0.2f;
    /// <summary>
    /// Chance in percent that a block stuns the attacker, before stun enhance and resistance.
    /// </summary>
    public const int BLOCKSTUNCHANCE = 20;

    public BattleUnit[] GetTargetBattleUnits(bool isPlayerUnits)
    {
        return isPlayerUnits ? _BattleStatsModel.PlayerUnits : _BattleStatsModel.EnemyUnits;
    }

    /// <summary>
    /// Adds modifyValue (negative to take away) to one resource of the unit, kept between 0 and
    /// its maximum, and tells the displays. HP taken away is then checked for death. The caster
    /// and the flags describe the change (per-frame regen, granted by a skill effect, not damage:
    /// a refund or the unit spending its own resource); the value is applied the same way for all.
    /// </summary>
    public void DealResourceModifyValueToUnit(BattleUnit target, ResourceType resourceType, SuperNumber modifyValue,
        BattleUnit caster = null, bool isRegen = false, bool isSkillEffect = false, bool isNotDamage = false)
    {
        switch (resourceType)
        {
            case ResourceType.HP:
                target.CurHp = ClampResource(target.CurHp + modifyValue, target.UnitStats.MaxHP);
                break;
            case ResourceType.MP:
                target.CurMp = ClampResource(target.CurMp + modifyValue, target.UnitStats.MaxMP);
                break;
            case ResourceType.Shield:
                target.CurShield = ClampResource(target.CurShield + modifyValue, target.UnitStats.MaxShield);
                break;
        }
        this.SendEvent(new BattleUnitResourceModifyEvent(target, resourceType));

        if (resourceType == ResourceType.HP && modifyValue < 0)
        {
            DealWithUnitHpResource(target);
        }
    }

    private static SuperNumber ClampResource(SuperNumber value, SuperNumber max)
    {
        if (value < 0)
        {
            return SuperNumber.Zero;
        }
        return value > max ? max : value;
    }

    /// <summary>
    /// Handles a unit whose HP reached 0, once per death: plague and bleed spread and the death
    /// triggers read its buffs before they are removed; then the displays, drops and kill counts
    /// hear of it, its slot is freed, an enemy's death gives exp and progress, and the player
    /// character's death ends the battle as lost.
    /// </summary>
    public void DealWithDeadUnit(BattleUnit unit)
    {
        if (unit.DeathHandled)
        {
            return;
        }
        unit.DeathHandled = true;

        DealWithPlagueBuffs(unit);
        this.GetSystem<BuffSystem>().TriggerBuffEvent(unit, unit.Target, EventBuffTriggerType.Death);
        RemoveBuffs(unit);
        ResetUnitTarget(unit);

        this.SendEvent(new BattleUnitDieEvent(unit));
        RemoveDeadUnit(unit);
        if (unit.BattlePosition.DisplayType == BattleUnitDisplayType.Enemy)
        {
            DealWithDeadEnemyUnit(unit);
        }
        ModifyPlayerSummonAmount(unit, -1);
        AutoPickUnitsTarget();
        DealWithSoloStatus();

        if (IsPlayerCharacterUnit(unit))
        {
            this.SendEvent(new BattleFinishedEvent(false));
        }
    }

    /// <summary>
    /// Units hit alongside the target by a sweep (others in its row), a splash (the rows behind it)
    /// or an explosion (the cells around it), count giving the reach. Entries for empty slots are
    /// null. The dummy's marker 16 stands for the dummy.
    /// </summary>
    public BattleUnit[] GetExtraAttackTargets(BattlePosition targetPosition, ExtraAttackType extraAttackType, int count)
    {
        int[] idxs;
        switch (extraAttackType)
        {
            case ExtraAttackType.Sweep:
                // The dummy stands alone in its row, so a sweep from it reaches nobody.
                idxs = targetPosition.DisplayType == BattleUnitDisplayType.Dummy
                    ? new int[0]
                    : this.GetUtility<BattleUtils>().GetSweepIdxs(targetPosition.DisplayType == BattleUnitDisplayType.Enemy ? 4 : 3, targetPosition.Position, count);
                break;
            case ExtraAttackType.Splash:
                idxs = GetSplashTarget(targetPosition, count);
                break;
            case ExtraAttackType.Explode:
                idxs = GetExlpodeTargets(targetPosition, count);
                break;
            default:
                idxs = new int[0];
                break;
        }

        BattleUnit[] units = GetTargetBattleUnits(targetPosition.DisplayType == BattleUnitDisplayType.Player);
        BattleUnit[] targets = new BattleUnit[idxs.Length];
        for (int i = 0; i < idxs.Length; i++)
        {
            targets[i] = idxs[i] == 16 ? _BattleStatsModel.DummyUnit : units[idxs[i]];
        }
        return targets;
    }

    /// <summary>
    /// Up to n random indexes of living units in units, leaving out the unit at excludePosition.
    /// </summary>
    public int[] GetNRandomActivePositionsExcludeTarget(int n, BattleUnit[] units, BattlePosition excludePosition)
    {
        List<int> candidates = new List<int>();
        for (int i = 0; i < units.Length; i++)
        {
            if (units[i] != null && units[i].IsAlive && units[i].BattlePosition != excludePosition)
            {
                candidates.Add(i);
            }
        }
        return this.GetUtility<Utility>().GetMultiplyRandomFromArray(n, candidates);
    }

    /// <summary>
    /// The positions a skill lands on, from its target count type around the target. A skill for
    /// allies aimed at the other side lands around the caster instead.
    /// </summary>
    public List<BattlePosition> GetSkillTargetPositions(BattleUnit caster, BattleUnitDisplay targetDisplay, SkillInstance skillInstance, SkillConfigSO skillConfig)
    {
        BattlePosition targetPosition = targetDisplay.BattlePosition;
        if (skillConfig.TargetType == TargetType.Ally
            && (targetPosition.DisplayType == BattleUnitDisplayType.Player) != (caster.BattlePosition.DisplayType == BattleUnitDisplayType.Player))
        {
            targetPosition = caster.BattlePosition;
        }
        return GetBattlePositionsByTargetCountType(targetPosition, skillConfig, skillInstance, GetExtraTargetCount(skillInstance, caster), skillConfig.TargetCountType);
    }

    /// <summary>
    /// Positions on the target's side picked by the count type. Single and Multi hit the target
    /// plus random others (1 or TargetCount, plus extraTargetCnt); Random and MultiExceptTarget
    /// pick that many at random, the latter never the target. "Rows" are the lanes running from
    /// the front rank to the back one.
    /// </summary>
    public List<BattlePosition> GetBattlePositionsByTargetCountType(BattlePosition targetPosition, SkillConfigSO skillConfig, SkillInstance skillInstance, int extraTargetCnt, TargetCountType targetCountType)
    {
        List<BattlePosition> positions = new List<BattlePosition>();
        bool isPlayerSide = targetPosition.DisplayType == BattleUnitDisplayType.Player;
        BattleUnit[] units = GetTargetBattleUnits(isPlayerSide);
        BattleUnitDisplayType sideDisplayType = isPlayerSide ? BattleUnitDisplayType.Player : BattleUnitDisplayType.Enemy;

        switch (targetCountType)
        {
            case TargetCountType.Multi:
                positions.Add(targetPosition);
                AddRandomPositions(positions, units, sideDisplayType, skillConfig.TargetCount - 1 + extraTargetCnt, targetPosition);
                break;
            case TargetCountType.MultiExceptTarget:
                AddRandomPositions(positions, units, sideDisplayType, skillConfig.TargetCount + extraTargetCnt, targetPosition);
                break;
            case TargetCountType.Random:
                AddRandomPositions(positions, units, sideDisplayType, skillConfig.TargetCount + extraTargetCnt, new BattlePosition(sideDisplayType, -1));
                break;
            case TargetCountType.All:
            case TargetCountType.AllExceptSelf:
            case TargetCountType.IgniteTarget:
            case TargetCountType.BleedTarget:
            case TargetCountType.PoisonTarget:
            case TargetCountType.Boss:
            case TargetCountType.Pet:
                List<BattleUnit> sideUnits = new List<BattleUnit>(units);
                if (!isPlayerSide)
                {
                    sideUnits.Add(_BattleStatsModel.DummyUnit);
                }
                foreach (BattleUnit unit in sideUnits)
                {
                    if (unit != null && unit.IsAlive && IsCountTypeMatch(unit, targetPosition, targetCountType))
                    {
                        positions.Add(unit.BattlePosition);
                    }
                }
                break;
            case TargetCountType.FirstInEveryRow:
            case TargetCountType.BackInEveryRow:
                AddRowEndPositions(positions, units, sideDisplayType, isPlayerSide == (targetCountType == TargetCountType.FirstInEveryRow));
                break;
            case TargetCountType.Around:
                positions.Add(targetPosition);
                foreach (BattleUnit unit in GetExtraAttackTargets(targetPosition, ExtraAttackType.Explode, 1))
                {
                    if (unit != null && unit.IsAlive)
                    {
                        positions.Add(unit.BattlePosition);
                    }
                }
                break;
            case TargetCountType.TwoByTwoTarget:
                positions.Add(targetPosition);
                AddTwoByTwoPositions(positions, units, targetPosition);
                break;
            case TargetCountType.Player:
                positions.Add(GetPlayerUnit().BattlePosition);
                break;
            case TargetCountType.SeismicPitTarget:
                for (int i = 0; i < _BattleStatsModel.TerrainEffectInstances.Length; i++)
                {
                    if (IsBattlePositionContainsTerrainType(new BattlePosition(BattleUnitDisplayType.Enemy, i), SkillDB.SeismicPit))
                    {
                        positions.Add(new BattlePosition(BattleUnitDisplayType.Enemy, i));
                    }
                }
                break;
            default:
                positions.Add(targetPosition);
                AddRandomPositions(positions, units, sideDisplayType, extraTargetCnt, targetPosition);
                break;
        }
        return positions;
    }

    private bool IsCountTypeMatch(BattleUnit unit, BattlePosition targetPosition, TargetCountType targetCountType)
    {
        switch (targetCountType)
        {
            case TargetCountType.AllExceptSelf:
                return unit.BattlePosition != targetPosition;
            case TargetCountType.IgniteTarget:
                return unit.UnitBuffs.HasBuff(BuffDB.Ignite);
            case TargetCountType.BleedTarget:
                return unit.UnitBuffs.HasBuff(BuffDB.BleedBuff);
            case TargetCountType.PoisonTarget:
                return unit.UnitBuffs.HasBuff(BuffDB.PoisonBuff);
            case TargetCountType.Boss:
                return unit.UnitType == BattleUnitType.Boss;
            case TargetCountType.Pet:
                return unit.UnitType == BattleUnitType.PlayerPet;
            default:
                return true;
        }
    }

    private void AddRandomPositions(List<BattlePosition> positions, BattleUnit[] units, BattleUnitDisplayType sideDisplayType, int count, BattlePosition excludePosition)
    {
        foreach (int idx in GetNRandomActivePositionsExcludeTarget(count, units, excludePosition))
        {
            positions.Add(new BattlePosition(sideDisplayType, idx));
        }
    }

    /// <summary>
    /// One living unit per lane: the one nearest the higher rank index when fromHighRank is set,
    /// else the one nearest rank 0. Enemy ranks run from 0 at the front; player ranks from 2 at
    /// the front.
    /// </summary>
    private void AddRowEndPositions(List<BattlePosition> positions, BattleUnit[] units, BattleUnitDisplayType sideDisplayType, bool fromHighRank)
    {
        int laneCount = sideDisplayType == BattleUnitDisplayType.Enemy ? 4 : 3;
        int rankCount = units.Length / laneCount;
        for (int lane = 0; lane < laneCount; lane++)
        {
            for (int step = 0; step < rankCount; step++)
            {
                int rank = fromHighRank ? rankCount - 1 - step : step;
                BattleUnit unit = units[rank * laneCount + lane];
                if (unit != null && unit.IsAlive)
                {
                    positions.Add(unit.BattlePosition);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Adds the other living units of the 2x2 block that holds the target, the block kept inside
    /// the grid. The dummy stands in no grid and adds nobody.
    /// </summary>
    private void AddTwoByTwoPositions(List<BattlePosition> positions, BattleUnit[] units, BattlePosition targetPosition)
    {
        if (targetPosition.DisplayType == BattleUnitDisplayType.Dummy)
        {
            return;
        }
        int laneCount = targetPosition.DisplayType == BattleUnitDisplayType.Enemy ? 4 : 3;
        int rankCount = units.Length / laneCount;
        int firstRank = Mathf.Min(targetPosition.Position / laneCount, rankCount - 2);
        int firstLane = Mathf.Min(targetPosition.Position % laneCount, laneCount - 2);
        for (int rank = firstRank; rank < firstRank + 2; rank++)
        {
            for (int lane = firstLane; lane < firstLane + 2; lane++)
            {
                BattleUnit unit = units[rank * laneCount + lane];
                if (unit != null && unit.IsAlive && unit.BattlePosition != targetPosition)
                {
                    positions.Add(unit.BattlePosition);
                }
            }
        }
    }

    /// <summary>
    /// True when a hit that is not a consistent skill reaches GREATERHITAEGISRATE of max HP while
    /// the aegis is ready.
    /// </summary>
    public bool IsGreaterHitAegisTrigger(SuperNumber damage, SuperNumber maxHp, bool hasConsistentTag, float currentTime, float readyTime)
    {
        return !hasConsistentTag && currentTime >= readyTime && damage >= maxHp * GREATERHITAEGISRATE;
    }

    /// <summary>
    /// Caps the damage reaching HP at HEAVYHITRATE of max HP.
    /// </summary>
    public SuperNumber ApplyIroncladHeavyHitBuffer(SuperNumber damage, SuperNumber maxHp)
    {
        SuperNumber cap = maxHp * HEAVYHITRATE;
        return damage > cap ? cap : damage;
    }

    /// <summary>
    /// Halves the part of the damage above HEAVYHITRATE of max HP.
    /// </summary>
    public SuperNumber ApplyBulwarkHeavyHitBuffer(SuperNumber damage, SuperNumber maxHp)
    {
        SuperNumber threshold = maxHp * HEAVYHITRATE;
        return damage > threshold ? threshold + (damage - threshold) * 0.5f : damage;
    }

    /// <summary>
    /// BLOCKSTUNCHANCE raised by the blocker's stun enhance percent and cut by the attacker's stun
    /// resistance percent.
    /// </summary>
    public int CalculateBlockStunChance(int stunRateEnhancePercent, int stunResistPercent)
    {
        return Mathf.RoundToInt(BLOCKSTUNCHANCE * (1f + stunRateEnhancePercent * 0.01f) * Mathf.Clamp01(1f - stunResistPercent * 0.01f));
    }
}
