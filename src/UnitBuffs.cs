/*
 * Tracks the buffs on one battle unit and keeps the unit's stats and event hooks in step with
 * them. Adding a buff puts it in ActiveBuffs, then ApplyBuff dispatches on BuffType: periodic
 * buffs get a timer entry, stat buffs push their modifiers into Owner.UnitStats, and event-trigger
 * buffs are filed by trigger type for TriggerEvent. RemoveBuffEffect reverses the same steps. Each
 * buff is also filed under every remove-trigger type it configures. RefreshBuff stacks layers,
 * duration and values onto a buff already present, and changes to MaxHP, MaxMP or MaxShield also
 * adjust the matching current amount.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[System.Serializable]
public class UnitBuffs
{
    public BattleUnit Owner;
    //  对应不同类型的Buff效果
    public List<BuffInstance> ActiveBuffs; // 当前激活的Buff
    // 事件触发移除的Buff
    public Dictionary<EventBuffTriggerType, List<BuffInstance>> EventTriggerRemoveBuffs;
    //持续效果
    public Dictionary<BuffInstance, float> PeriodicBuffTimers;
    /// <summary>
    /// Keyed by the buff asset, not the instance, so a cooldown blocks every instance made from
    /// that asset. While a key is present, CanAddBuff returns false; StartBuffCoolDown is the only
    /// method here that creates entries.
    /// </summary>
    public Dictionary<BuffSO, float> BuffCooldowns;    // 当前buff冷却计时
    /// <summary>
    /// Event-trigger buffs grouped by the trigger type read from each instance. TriggerEvent runs
    /// the effects in the list for the raised type.
    /// </summary>
    private Dictionary<EventBuffTriggerType, List<EventTriggerBuffInstance>> _EventTriggerBuffs;
    // 构造函数
    public UnitBuffs(BattleUnit owner)
    {
        Owner = owner;
        ActiveBuffs = new List<BuffInstance>();
        PeriodicBuffTimers = new Dictionary<BuffInstance, float>();
        BuffCooldowns = new Dictionary<BuffSO, float>();
        _EventTriggerBuffs = new Dictionary<EventBuffTriggerType, List<EventTriggerBuffInstance>>();
        EventTriggerRemoveBuffs = new Dictionary<EventBuffTriggerType, List<BuffInstance>>();
    }

    /// <summary>
    /// Returns the first active buff with the ID, or null. AddBuff does not stop two instances from
    /// sharing an ID, so later ones are hidden from this lookup and from RemoveBuff, HasBuff and
    /// GetBuffLayer.
    /// </summary>
    public BuffInstance GetBuffInstance(int buffId) => ActiveBuffs.FirstOrDefault(b => b.BuffSO.Config.BuffID == buffId);

    //是否可以添加buff
    public bool CanAddBuff(BuffSO buff)
    {
        //存在cd无法添加
        if (BuffCooldowns.ContainsKey(buff))
        {
            return false;
        }
        return true;
    }

    //刷新buff
    public void RefreshBuff(BuffInstance buff, float duration = 0, int layer = 1, int buffmodifiedValue = 0,
        BuffInstance newBuffInstance = null)
    {
        //如果是状态buff
        buff.AddLayer(layer);
        // AddLayer runs first so that the loop below copies the new layer count into every
        // modifier.
        if (buff.BuffType == BuffType.StatsBuff)
        {
            var statsBuff = (StatsBuffInstance)buff;
            for (int i = 0; i < statsBuff.StatsModifiers.Count; i++)
            {
                StatsModifier statsModifier = statsBuff.StatsModifiers[i];
                // Each modifier is withdrawn from UnitStats before its layer or value changes and
                // then applied again. This makes the stats drop the old contribution and take on
                // the new one, and for Max stats it keeps the current amount adjusted in both
                // directions.
                RemoveStatModifier(statsModifier);
                statsModifier.Layer = buff.Layer;
                //累计属性需要在重新刷新时加数值
                if (((StatBuffSO)statsBuff.BuffSO).StatsBuffAddType == StatsBuffAddType.Accumulate)
                {
                    if (newBuffInstance != null)
                    {
                        // Modifiers are matched by index, which relies on newBuffInstance being
                        // built from the same StatBuffSO with the same config order. Example: an
                        // existing value of 5 plus a new 5 gives 10 before reapplying. Without a
                        // newBuffInstance, an Accumulate buff only gains layers.
                        statsModifier.Value += ((StatsBuffInstance)newBuffInstance).StatsModifiers[i].Value;
                    }
                }
                ApplyStatModifier(statsModifier);
            }
        }
        // Duration is extended for every buff type. For periodic buffs, the extra value joins the
        // remaining pool that GetModifyValue spreads over later ticks.
        buff.AddDuration(duration);
        if (buff.BuffType == BuffType.PeriodicEffectBuff)
        {
            ((PeriodicBuffInstance)buff).ChangeBuffModifyValue(buffmodifiedValue);
        }
    }

    public void StartBuffCoolDown(BuffSO buff)
    {
        // A cooldown of zero or less records nothing, so CanAddBuff stays true for that asset.
        if (buff.Config.BuffCoolDown>0)
        {
            BuffCooldowns[buff] = buff.Config.BuffCoolDown;
        }
    }
    //添加新的Buff
    public void AddBuff(BuffInstance newBuffInstance)
    {
        // Does not call CanAddBuff or look for an existing instance with the same ID, so each call
        // adds a separate entry.
        ActiveBuffs.Add(newBuffInstance);
        //1、如果是状态Buff，直接添加到活跃Buff列表中
        //2、如果是持续效果Buff，直接添加到活跃Buff列表中
        //3、如果是一次性效果Buff，需要触发立刻结算。
        //4、事件触发Buff，初始添加时带有事件触发类型，需要进行特殊处理，监听对应的事件触发器，每次触发后结算效果

        ApplyBuff(newBuffInstance);
        // A list for each remove-trigger type is created on first use and shared by all buffs
        // naming that type.
        foreach (var triggerType in newBuffInstance.BuffSO.Config.BuffRemoveTriggerTypes)
        {
            if (EventTriggerRemoveBuffs.TryGetValue(triggerType, out var triggerBuffs))
            {
                triggerBuffs.Add(newBuffInstance);
            }
            else
            {
                EventTriggerRemoveBuffs[triggerType] = new List<BuffInstance> { newBuffInstance };
            }
        }
    }

    /// <summary>
    /// Leaves the remove-trigger lists alone; RemoveBuff clears those itself.
    /// </summary>
    private void RemoveBuffInstance(BuffInstance buffInstance)
    {
        ActiveBuffs.Remove(buffInstance);
        RemoveBuffEffect(buffInstance);
    }

    //移除一个Buff
    public BuffInstance RemoveBuff(int buffId)
    {
        BuffInstance buff = ActiveBuffs.Find(b => b.BuffSO.Config.BuffID == buffId);
        if (buff == null) return null; // 如果没有激活该Buff

        RemoveBuffInstance(buff);
        // Only the instance is taken out, so emptied lists stay in EventTriggerRemoveBuffs.
        for (int i=0;i<buff.BuffSO.Config.BuffRemoveTriggerTypes.Count;i++)
        {
            if (EventTriggerRemoveBuffs.TryGetValue(buff.BuffSO.Config.BuffRemoveTriggerTypes[i], out var triggerBuffs))
            {
                triggerBuffs.Remove(buff);
            }
        }
        // Returns the removed instance, or null when no active buff had the ID.
        return buff;
    }

    //给与对应的buff状态
    private void ApplyBuff(BuffInstance buffInstance)
    {
        if (buffInstance.BuffType == BuffType.PeriodicEffectBuff)
        {
            // Starts the periodic timer at zero; RefreshBuff leaves the timer untouched.
            PeriodicBuffTimers[buffInstance] = 0;
        }
        else if (buffInstance.BuffType == BuffType.StatsBuff)
        {
            foreach (var stat in ((StatsBuffInstance)buffInstance).StatsModifiers)
            {
                // Copies the instance's current layer into the modifier before it reaches
                // UnitStats. Any BuffType not handled here gets no effect beyond its place in
                // ActiveBuffs.
                stat.Layer = buffInstance.Layer;
                // 应用Buff效果
                ApplyStatModifier(stat);
            }
        }
        else if (buffInstance.BuffType == BuffType.EventTriggerBuff)
        {
            RegisterEventTrigger((EventTriggerBuffInstance)buffInstance);
        }
    }

    private void RemoveBuffEffect(BuffInstance buffInstance)
    {
        // Runs for every type; for a buff without a timer it does nothing.
        PeriodicBuffTimers.Remove(buffInstance);
        if (buffInstance.BuffType == BuffType.StatsBuff)
        {
            foreach (var stat in ((StatsBuffInstance)buffInstance).StatsModifiers)
            {
                RemoveStatModifier(stat); // 调用BattleUnit的方法移除状态Buff
            }
        }
        else if (buffInstance.BuffType == BuffType.EventTriggerBuff)
        {
            UnregisterEventTrigger((EventTriggerBuffInstance)buffInstance);;
        }
    }
    #region Buff与状态的关系
    private void ApplyStatModifier(StatsModifier modifier)
    {
        // Changing a resource maximum must also correct the current HP, MP or Shield, so the stat
        // is read before the modifier changes it and compared afterwards.
        if (modifier.AttributeType == StatsType.MaxHP || modifier.AttributeType == StatsType.MaxMP
            || modifier.AttributeType == StatsType.MaxShield)
        {
            // This reading is taken before the change, and ModifyAttributeValue compares it with
            // the new maximum.
            SuperNumber preResourceAttribute = Owner.UnitStats.GetResourceStatsValue(modifier.AttributeType);
            Owner.UnitStats.ApplyStatsModifier(modifier);
            if (modifier.AttributeType == StatsType.MaxHP)
            {
                ModifyAttributeValue(ref Owner.CurHp, Owner.UnitStats.MaxHP, preResourceAttribute);
            }
            if (modifier.AttributeType == StatsType.MaxMP)
            {
                ModifyAttributeValue(ref Owner.CurMp, Owner.UnitStats.MaxMP, preResourceAttribute);
            }
            if (modifier.AttributeType == StatsType.MaxShield)
            {
                ModifyAttributeValue(ref Owner.CurShield, Owner.UnitStats.MaxShield, preResourceAttribute);
            }
        }
        else
        {
            Owner.UnitStats.ApplyStatsModifier(modifier);
        }
    }
    private void RemoveStatModifier(StatsModifier modifier)
    {
        // Mirrors ApplyStatModifier, so removing a MaxHP bonus can clamp CurHp, while removing a
        // MaxHP penalty raises CurHp by the amount regained.
        if (modifier.AttributeType == StatsType.MaxHP || modifier.AttributeType == StatsType.MaxMP
            || modifier.AttributeType == StatsType.MaxShield)
        {
            SuperNumber preResourceAttribute = Owner.UnitStats.GetResourceStatsValue(modifier.AttributeType);
            Owner.UnitStats.RemoveStatsModifier(modifier);
            if (modifier.AttributeType == StatsType.MaxHP)
            {
                ModifyAttributeValue(ref Owner.CurHp, Owner.UnitStats.MaxHP, preResourceAttribute);
            }
            if (modifier.AttributeType == StatsType.MaxMP)
            {
                ModifyAttributeValue(ref Owner.CurMp, Owner.UnitStats.MaxMP, preResourceAttribute);
            }
            if (modifier.AttributeType == StatsType.MaxShield)
            {
                ModifyAttributeValue(ref Owner.CurShield, Owner.UnitStats.MaxShield, preResourceAttribute);
            }
        }
        else
        {
            Owner.UnitStats.RemoveStatsModifier(modifier);
        }
    }
    //需要额外处理资源类属性
    private void ModifyAttributeValue(ref SuperNumber attributeValue, SuperNumber curAttributeValue, SuperNumber preAttributeValue)
    {
        // When the maximum shrinks or stays the same, the current amount is only clamped to it.
        // Example: a max going from 100 to 70 turns 90 into 70 but leaves 50 alone.
        if (curAttributeValue <= preAttributeValue)
        {
            if (curAttributeValue < attributeValue)
                attributeValue = curAttributeValue;
        }
        else
        {
            // When the maximum grows, the current amount rises by the same gain. Example: a max
            // going from 100 to 120 turns 80 into 100.
            attributeValue = attributeValue + curAttributeValue - preAttributeValue;
        }
    }
    #endregion

    #region 注册事件触发Buff
    private void RegisterEventTrigger(EventTriggerBuffInstance buff)
    {
        // A list is created per trigger type on first registration and is kept even after it
        // empties.
        if (!_EventTriggerBuffs.ContainsKey(buff.TriggerType))
        {
            _EventTriggerBuffs[buff.TriggerType] = new List<EventTriggerBuffInstance>();
        }
        _EventTriggerBuffs[buff.TriggerType].Add(buff);
    }
    //事件通知，符合要求的都去触发
    public void TriggerEvent(EventBuffTriggerType eventType, BattleUnit target)
    {
        // Iterates a copy of the list; an effect that adds or removes an event buff of the same
        // type during this loop changes only the live list, not the one being enumerated.
        if (_EventTriggerBuffs.TryGetValue(eventType, out var buffs))
        {
            foreach (var buff in buffs.ToList())//根据不同的条件，进行不同的结算，例如当击杀单位时，释放技能，触发补足数量等
            {
                // IsDealToSelf makes the unit owning these buffs the effect's target instead of
                // the target passed with the event.
                if (((EventTriggerBuffSO)buff.BuffSO).IsDealToSelf)
                {
                    ((EventTriggerBuffSO)buff.BuffSO).Effect.ApplyEffect(Owner, buff);
                
                }
                else
                {
                    ((EventTriggerBuffSO)buff.BuffSO).Effect.ApplyEffect(target,buff);
                }
            }
        }
    }
    private void UnregisterEventTrigger(EventTriggerBuffInstance buff)
    {
        // A buff that was never registered, or a type with no list, is ignored.
        if (_EventTriggerBuffs.TryGetValue(buff.TriggerType, out var buffs))
        {
            buffs.Remove(buff);
        }
    }

    //查看是否拥有某状态
    public bool HasBuff(int buffId)
    {
        for (int i=0;i< ActiveBuffs.Count;i++)
        {
            if (ActiveBuffs[i].BuffSO.Config.BuffID == buffId)
            {
                return true;
            }
        }
        return false;
    }

    public int GetBuffLayer(int buffId)
    {
        for (int i = 0; i < ActiveBuffs.Count; i++)
        {
            if (ActiveBuffs[i].BuffSO.Config.BuffID == buffId)
            {
                return ActiveBuffs[i].Layer;
            }
        }
        // Gives the layer of the first matching buff, or 0 when no active buff has the ID.
        return 0;
    }
    #endregion
}
