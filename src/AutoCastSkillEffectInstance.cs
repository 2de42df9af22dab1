/*
 * Turns repeated energy gains into auto-cast triggers: each AddEnergy call adds a level-scaled
 * amount to EnergyPool, and once the pool holds 10000 while the soul skill is off cooldown, 10000
 * is removed and true is returned.
 */
using QFramework;
using UnityEngine;

public class AutoCastSkillEffectInstance
{
    public GenEnergyType GenEnergyType;
    public int EnergyAddAmount;
    public int EnergyPool;

    public SkillInstance SoulSkill;
    public SkillInstance AutoCastSkill;

    public AutoCastSkillEffectInstance(GenEnergyType genEnergyType, int energyAddAmount, SkillInstance skillInstance)
    {
        this.GenEnergyType = genEnergyType;
        this.EnergyAddAmount = energyAddAmount;
        this.EnergyPool = 0;
        this.SoulSkill = skillInstance;
        this.AutoCastSkill = null;
    }

    public bool AddEnergy(int energyTime = 1, bool canReset = true)
    {
        // Scaled by 100 and by 1.1 per level above 1; e.g. EnergyAddAmount 5 at RealLevel 1 gives
        // 500, so 20 calls fill the pool, or 575 per call with the charging support gem.
        int amount = Mathf.RoundToInt(EnergyAddAmount * energyTime * 100 * Mathf.Pow(1.1f, SoulSkill.RealLevel - 1));

        if (SoulSkill.ContainsSupportGem(SupportGemDB.PowerfulChargingSup))
            amount = Mathf.RoundToInt(amount * 1.15f);

        EnergyPool += amount;
        if (EnergyPool >= 10000 && canReset && SoulSkill.CurrentCooldown <= 0)
        {
            EnergyPool -= 10000;
            return true;
        }
        else return false;
    }
}
