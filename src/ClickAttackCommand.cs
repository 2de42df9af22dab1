/*
 * Routes a click on a battle unit to BattleManageSystem: units displayed as Enemy or Dummy are
 * attacked, and every other display type is handled as a player click.
 */
using QFramework;
using UnityEngine;

/// <summary>
/// 点击攻击指令，用于触发点击攻击的逻辑。
/// </summary>
public class ClickAttackCommand : AbstractCommand
{
    public BattleUnit Target;
    public ClickAttackCommand(BattleUnit target)
    {
        Target = target;
    }

    protected override void OnExecute()
    {
        if (Target.BattlePosition.DisplayType == BattleUnitDisplayType.Enemy|| Target.BattlePosition.DisplayType == BattleUnitDisplayType.Dummy)
        {
            this.GetSystem<BattleManageSystem>().ClickAttack(Target);
        }
        else
        {
            this.GetSystem<BattleManageSystem>().ClickPlayer(Target);
        }
    }
}
