/*
 * Records a kill. Every unit counts toward monster-kill quests and egg hatching, and a boss also
 * advances the boss quests and its UnitId-specific quest.
 */
using QFramework;

public class KillEnemyCalculateCommand : AbstractCommand
{
    public BattleUnit BattleUnit;

    public KillEnemyCalculateCommand(BattleUnit battleUnit)
    {
        BattleUnit = battleUnit;
    }

    protected override void OnExecute()
    {
        var questSystem = this.GetSystem<QuestSystem>();
        var petSystem = this.GetSystem<PetSystem>();
        //【任务计数】击杀怪物
        questSystem.UpdateQuestProgress(QuestType.KillMonster);
        //【任务计数】击杀BOSS
        if (BattleUnit.UnitType == BattleUnitType.Boss)
        {
            // The target-boss progress is updated before TryCompleteMission, so the completion
            // attempt runs after this kill is counted.
            questSystem.UpdateQuestProgress(QuestType.KillBoss);
            //【击杀指定BOSS计数】
            questSystem.UpdateQuestProgress(QuestType.KillTargetBoss, BattleUnit.UnitId);
            //【击杀指定BOSS任务】
            questSystem.TryCompleteMission(QuestType.KillTargetBoss, BattleUnit.UnitId);
        }

        //宠物孵蛋进度
        petSystem.AddEggHatchValue(BattleUnit.UnitType);
    }
}
