/*
 * Grants shared gold when a chance roll succeeds, with the amount growing linearly with the
 * skill's real level.
 */
using QFramework;

public class GenGoldEffect : SkillEffect
{
    public int BaseGoldAmount;            //基础金币量
    public int GoldAmountPerLevel;            //每等级增加的金币量
    public int GenGoldThrehold;

    public override void CastSkill(BattleUnit caster, BattleUnitDisplay targetDisplay, SkillInstance skillInstance, int penetrateCnt = 0, int bounceCnt = 0)
    {
        // GenGoldThrehold is passed to IsSuccessTrigger with bounds 0 and 100; when the roll
        // fails, no gold is added.
        if (this.GetUtility<Utility>().IsSuccessTrigger(GenGoldThrehold, 0, 100))
        {
            this.GetSystem<ItemManageSystem>().ModifySharedCurrency(SharedCurrencyType.Gold, GetGenAmount(skillInstance));
        }
    }

    public int GetGenAmount(SkillInstance skillInstance)
    {
        // Example: base 10, 5 per level, RealLevel 3 gives 10 + 5 * 3 = 25 gold.
        return BaseGoldAmount + GoldAmountPerLevel * skillInstance.RealLevel;
    }
}
