/*
 * Mirrors buff changes for the unit shown by Parent as pooled effect objects attached to the unit
 * and as icons in BuffViews slots. It also freezes the unit's animator while the unit is
 * controlled. Both handlers are registered in Awake and removed when the object is destroyed. Each
 * handler ignores an event when Parent has no unit instance or when the event's owner is a
 * different unit.
 */
using QFramework;
using System.Collections.Generic;
using UnityEngine;
public class UnitBuffsManager : MonoBehaviour,IController
{
    public BattleUnitDisplay Parent;
    public BuffView[] BuffViews;

    /// <summary>
    /// Holds at most one live effect object per buff id, so that removal can find and recycle it.
    /// </summary>
    public Dictionary<int,GameObject> BuffEffects;

    /// <summary>
    /// Returns the first hidden slot, or -1 when all slots are in use, in which case a new buff
    /// gets no icon.
    /// </summary>
    public int GetInactiveBuffViewIndex()
    {
        for (var i = 0; i < BuffViews.Length; i++)
        {
            if (!BuffViews[i].gameObject.activeSelf)
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Only visible slots are matched, and the first slot with a matching BuffId is returned.
    /// </summary>
    public int GetActiveBuffViewIndex(int buffID)
    {
        for (var i = 0; i < BuffViews.Length; i++)
        {
            if (BuffViews[i].gameObject.activeSelf)
            {
                if (BuffViews[i].BuffId == buffID)
                {
                    return i;
                }
            }
        }
        return -1;
    }

    private void Awake()
    {
        BuffEffects = new Dictionary<int, GameObject>();

        this.RegisterEvent<BuffAddEvent>(e =>
        {
            if (Parent.GetUnitInstance()==null)
                return;

            if (e.Owner != Parent.GetUnitInstance())
                return;

            // A buff without a configured effect skips this step and only gets an icon.
            if (this.GetSystem<BuffSystem>().GetBuffEffect(e.BuffId) != null)
            {
                if (BuffEffects.TryGetValue(e.BuffId, out GameObject oldEffectObj))
                {
                    SkillEffectPoolManager.Instance.RecycleBuffEffect(e.BuffId, oldEffectObj);
                }
                var buffEffectObj= SkillEffectPoolManager.Instance.GetBuffEffect(e.BuffId);
                // Parenting to UnitTransform makes the effect follow the unit. Setting the
                // position afterwards puts it at the unit's origin.
                buffEffectObj.transform.SetParent(Parent.UnitTransform);
                buffEffectObj.transform.position = Parent.UnitTransform.position;
                buffEffectObj.SetActive(true);
                // Keyed by buff id; an earlier effect object for the same buff is recycled before
                // the entry is replaced.
                BuffEffects[e.BuffId] = buffEffectObj;//用于销毁
            }

            var inactiveIndex = GetInactiveBuffViewIndex();
            if (inactiveIndex != -1)
            {
                // A buff flagged IsHideOnDisplay takes no slot.
                if (!this.GetSystem<BuffSystem>().GetBuffSO(e.BuffId).Config.IsHideOnDisplay)
                {
                    BuffViews[inactiveIndex].gameObject.SetActive(true);
                    BuffViews[inactiveIndex].BuffId = e.BuffId;
                    BuffViews[inactiveIndex].BuffIcon.sprite = this.GetSystem<BuffSystem>().GetBuffSO(e.BuffId).Icon;
                }
              
            }

            if (Parent.UnitAnimCtr != null)
            {
                // The stun is applied after the buff is added, based on whether the unit is now
                // controlled.
                if (this.GetSystem<BattleManageSystem>().IsUnitControlled(Parent.GetUnitInstance()))
                {
                    Parent.UnitAnimCtr.SetUnitStuned(true);
                }
            }

        }).UnRegisterWhenGameObjectDestroyed(gameObject);


        this.RegisterEvent<BuffRemoveEvent>(e =>
        {
            if (Parent.GetUnitInstance() == null)
                return;

            if (e.Owner != Parent.GetUnitInstance())
                return;

            if (this.GetSystem<BuffSystem>().GetBuffEffect(e.BuffId) != null)
            {
                if (BuffEffects.TryGetValue(e.BuffId,out GameObject purgeObj))
                {
                    SkillEffectPoolManager.Instance.RecycleBuffEffect(e.BuffId, purgeObj);
                    // Removing the entry keeps a later add of this buff from recycling an object
                    // that has already gone back to the pool.
                    BuffEffects.Remove(e.BuffId);
                }
                  
            }

            var index = GetActiveBuffViewIndex(e.BuffId);
            if (index != -1)
            {
                if (!this.GetSystem<BuffSystem>().GetBuffSO(e.BuffId).Config.IsHideOnDisplay)
                {
                    BuffViews[index].gameObject.SetActive(false);
                }
            }

            if (Parent.UnitAnimCtr != null)
            {
                // The animator resumes only when no control remains, so removing one of two
                // controlling buffs keeps the unit frozen.
                if (!this.GetSystem<BattleManageSystem>().IsUnitControlled(Parent.GetUnitInstance()))
                {
                    Parent.UnitAnimCtr.SetUnitStuned(false);
                }
            }

        }).UnRegisterWhenGameObjectDestroyed(gameObject);
    }

    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }
}
