/*
 * Spreads plague and bleed buffs from a non-player unit to other units, and answers roster queries
 * over the player side: whether any qualifying pet or summon is alive, which pets and summons are
 * alive, and which potion sits in the selected hero's potion inventory. The spread path uses
 * BuffSystem to classify each active buff and to add copies, and SkillSystem to decide whether
 * bleed may spread. The roster queries only read PlayerUnits and the save data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QFramework;
using UnityEngine;

public partial class BattleManageSystem : AbstractSystem
{
    /// <summary>
    /// Runs one pass over the unit's active buffs. Each buff builds its own target list and stack
    /// value, so nothing carries over between buffs.
    /// </summary>
    public void DealWithPlagueBuffs(BattleUnit battleUnit)
    {
        if (battleUnit.BattlePosition.DisplayType == BattleUnitDisplayType.Player)
        {
            return;
        }

        var _BuffSystem = this.GetSystem<BuffSystem>();

        for (var i = 0; i < battleUnit.UnitBuffs.ActiveBuffs.Count; i++)
        {
            PeriodicBuffInstance periodicBuffInstance = null;
            var excludeTimes = 0;
            var addTargets = new List<BattleUnit>();

            // A plague buff goes to one random alive enemy, with the last modify value as
            // excludeTimes.
            if (_BuffSystem.IsPlagueBuff(battleUnit.UnitBuffs.ActiveBuffs[i].BuffSO.Config.BuffID))
            {
                periodicBuffInstance = battleUnit.UnitBuffs.ActiveBuffs[i] as PeriodicBuffInstance;
                excludeTimes = periodicBuffInstance.GetLastModifyValue();
                addTargets.Add(GetRandomAliveEnemy());
            }

            // Both checks run on the same buff, so a buff that passes both gets its excludeTimes
            // from this branch but keeps the random enemy already in the list.
            if (battleUnit.UnitBuffs.ActiveBuffs[i].BuffSO.Config.BuffID == BuffDB.BleedBuff)
            {
                var sufferingSharingSkill = this.GetSystem<SkillSystem>().GetActiveSoulSkill(SkillDB.SufferingSharing);
                if (sufferingSharingSkill != null)
                {
                    periodicBuffInstance = battleUnit.UnitBuffs.ActiveBuffs[i] as PeriodicBuffInstance;

                    // The share is 0.3 plus 0.02 per skill level, capped at 1 from level 35. For
                    // example, at level 5 the share is 0.4, so a last value of 25 gives 10.
                    excludeTimes = Mathf.RoundToInt(periodicBuffInstance.GetLastModifyValue() *
                                  Mathf.Clamp01(0.3f + 0.02f * sufferingSharingSkill.RealLevel));

                    // Index 16 is the dummy's marker, as in AutoPickUnitTarget; the others are
                    // read from EnemyUnits.
                    var targetIndexes = GetExlpodeTargets(battleUnit.BattlePosition, 1);
                    for (var j = 0; j < targetIndexes.Length; j++)
                    {
                        var enemy = targetIndexes[j] == 16 ? _BattleStatsModel.DummyUnit : _BattleStatsModel.EnemyUnits[targetIndexes[j]];
                        if (enemy != null && enemy.IsAlive)
                        {
                            addTargets.Add(enemy);
                        }
                    }
                }
            }

            // Stays null unless a branch matched, so other buffs add nothing.
            if (periodicBuffInstance != null)
            {
                for (int j = 0; j < addTargets.Count; j++)
                {
                    // Null entries, such as a random-enemy result of null, are skipped. Each copy
                    // keeps the source buff's caster, skill and layer.
                    if (addTargets[j] != null)
                        _BuffSystem.AddBuff(periodicBuffInstance.Caster, addTargets[j], periodicBuffInstance.BuffSO.Config.BuffID,
                                    periodicBuffInstance.AddBuffSkill,
                                    0, periodicBuffInstance.Layer,
                                    excludeTimes, isAddPlague: true);
                }
            }
        }
    }

    /// <summary>
    /// The hero is not counted. Alive summons always count, and alive pets count only when the
    /// SoloCanHasPet effect is absent.
    /// </summary>
    public bool IsOtherPlayerUnitAlive()
    {
        for (int i = 0; i < _BattleStatsModel.PlayerUnits.Length; i++)
        {
            if (_BattleStatsModel.PlayerUnits[i] != null && _BattleStatsModel.PlayerUnits[i].IsAlive)
            {
                if ((_BattleStatsModel.PlayerUnits[i].UnitType == BattleUnitType.PlayerPet &&
                        !_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.SoloCanHasPet))
                    || _BattleStatsModel.PlayerUnits[i].UnitType == BattleUnitType.PlayerSummon)
                {
                    return true;
                }
            }
        }

        return false;
    }

    public List<BattleUnit> GetAlivePetUnits()
    {
        var petUnits = new List<BattleUnit>();
        for (int i = 0; i < _BattleStatsModel.PlayerUnits.Length; i++)
        {
            if (_BattleStatsModel.PlayerUnits[i] != null && _BattleStatsModel.PlayerUnits[i].IsAlive &&
                _BattleStatsModel.PlayerUnits[i].UnitType == BattleUnitType.PlayerPet)
            {
                petUnits.Add(_BattleStatsModel.PlayerUnits[i]);
            }
        }

        return petUnits;
    }

    /// <summary>
    /// Slot 0 holds the HP potion and slot 1 the other potion. The result is null when the slot's
    /// item is not a Potion.
    /// </summary>
    public Potion GetPotion(bool isHpPotion)
    {
        if (!isHpPotion)
        {
            return _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].PotionInventory.Slots[1].Item as Potion;
        }
        else
        {
            return _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].PotionInventory.Slots[0].Item as Potion;
        }
    }

    /// <summary>
    /// Returns a new array, which is empty when no summon is alive.
    /// </summary>
    public BattleUnit[] GetAlivePlayerSummon()
    {
        List<BattleUnit> list = new List<BattleUnit>();
        for (int i = 0; i < _BattleStatsModel.PlayerUnits.Length; i++)
        {
            if (_BattleStatsModel.PlayerUnits[i] != null && _BattleStatsModel.PlayerUnits[i].IsAlive &&
                _BattleStatsModel.PlayerUnits[i].UnitType == BattleUnitType.PlayerSummon)
            {
                list.Add(_BattleStatsModel.PlayerUnits[i]);
            }
        }

        return list.ToArray();
    }
}
