using System.Collections.Generic;

/// <summary>
/// Damage statistics of the player's side for the current battle session, per skill ID: what the
/// hero, its pets and summons dealt and what the hero took. Hits are counted only while a session
/// is active, and DPS is the total over BattleTimer, which DPSController advances while the
/// session runs.
/// </summary>
public class DPSStatisticsManager
{
    public bool IsSessionActive { get; private set; }
    public float BattleTimer { get; private set; }

    private Dictionary<int, BattleRecord> _DealtRecords = new Dictionary<int, BattleRecord>();
    private Dictionary<int, BattleRecord> _TakenRecords = new Dictionary<int, BattleRecord>();

    /// <summary>
    /// Drops the previous session's figures and starts counting from zero.
    /// </summary>
    public void StartNewSession()
    {
        _DealtRecords = new Dictionary<int, BattleRecord>();
        _TakenRecords = new Dictionary<int, BattleRecord>();
        BattleTimer = 0f;
        IsSessionActive = true;
    }

    /// <summary>
    /// Stops counting; the figures stay readable until the next session starts.
    /// </summary>
    public void EndCurrentSession()
    {
        IsSessionActive = false;
    }

    public void UpdateBattleTimer(float deltaTime)
    {
        BattleTimer += deltaTime;
    }

    /// <summary>
    /// A hit by a unit on the player's side counts as dealt and a hit on the player character as
    /// taken, each under the skill that made it.
    /// </summary>
    public void RecordDamage(BattleUnit caster, BattleUnit target, Damage damage, SkillInstance skill)
    {
        if (!IsSessionActive || skill == null)
        {
            return;
        }
        if (caster != null && caster.BattlePosition.DisplayType == BattleUnitDisplayType.Player)
        {
            AddToRecord(_DealtRecords, damage, skill.SkillID);
        }
        if (target != null && target.UnitType == BattleUnitType.Player)
        {
            AddToRecord(_TakenRecords, damage, skill.SkillID);
        }
    }

    private static void AddToRecord(Dictionary<int, BattleRecord> records, Damage damage, int skillId)
    {
        if (!records.TryGetValue(skillId, out BattleRecord record))
        {
            record = new BattleRecord();
            records.Add(skillId, record);
        }
        record.SkillDamage += damage.DamageValue;
        record.HitCnt++;
        if (damage.IsCritical)
        {
            record.CrtCnt++;
        }
        foreach (DamageType damageType in damage.DamageTypes)
        {
            if (!record.DamageTypes.Contains(damageType))
            {
                record.DamageTypes.Add(damageType);
            }
        }
        foreach (ElementDamageType elementType in damage.ElementDamageTypes)
        {
            if (!record.ElementTypes.Contains(elementType))
            {
                record.ElementTypes.Add(elementType);
            }
        }
    }

    public Dictionary<int, BattleRecord> GetCurrentSkillDamage()
    {
        return _DealtRecords;
    }

    public Dictionary<int, BattleRecord> GetTakeSkillDamage()
    {
        return _TakenRecords;
    }

    public SuperNumber GetCurTotalDamageDealt()
    {
        return SumDamage(_DealtRecords);
    }

    public SuperNumber GetCurTotalDamageTaken()
    {
        return SumDamage(_TakenRecords);
    }

    public SuperNumber GetPlayerDealtDPS()
    {
        return PerSecond(GetCurTotalDamageDealt());
    }

    public SuperNumber GetPlayerReceivedDPS()
    {
        return PerSecond(GetCurTotalDamageTaken());
    }

    /// <summary>
    /// 0 for a skill with no hit recorded in this session.
    /// </summary>
    public SuperNumber GetSkillTotalDamage(int skillId)
    {
        return _DealtRecords.TryGetValue(skillId, out BattleRecord record) ? record.SkillDamage : SuperNumber.Zero;
    }

    public SuperNumber GetSkillDps(int skillId)
    {
        return PerSecond(GetSkillTotalDamage(skillId));
    }

    public SuperNumber GetSkillTakeDamage(int skillId)
    {
        return _TakenRecords.TryGetValue(skillId, out BattleRecord record) ? record.SkillDamage : SuperNumber.Zero;
    }

    private static SuperNumber SumDamage(Dictionary<int, BattleRecord> records)
    {
        SuperNumber total = SuperNumber.Zero;
        foreach (BattleRecord record in records.Values)
        {
            total += record.SkillDamage;
        }
        return total;
    }

    /// <summary>
    /// 0 before any battle time has passed.
    /// </summary>
    private SuperNumber PerSecond(SuperNumber damage)
    {
        return BattleTimer > 0 ? damage / (double)BattleTimer : SuperNumber.Zero;
    }
}
