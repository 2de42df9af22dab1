/*
 * Holds one quest's type, target, progress, rewards and required world difficulty, and defines an
 * event payload that carries an auto-cast skill instance. Completion compares progress with a
 * threshold fixed at construction.
 */
using UnityEngine;
[System.Serializable]
public class Quest
{
  public QualityType QualityType;
  public QuestStatus QuestStatus;
  public QuestType QuestType;
  public int QuestTargetNumber;
  public int QuestCurrentAmount;
  public Item[] RewardItems;
  public int[] RewardItemAmounts;
  public int QuestTargetThreshold = 1;

  public Difficulty ReqWorldDifficulty;

  public bool IsCompleted
  {
    // Types other than CollectItem, KillMonster, KillBoss and CompleteAdventure complete at one
    // unit of progress regardless of QuestTargetNumber.
    get { return QuestCurrentAmount >= QuestTargetThreshold; }
  }
  /// <summary>
  /// Progress starts at 0 and status at Avaliable. Only CollectItem, KillMonster, KillBoss and
  /// CompleteAdventure take QuestTargetNumber as the threshold, so KillMonster with target 10
  /// completes at 10 while other types keep the threshold of 1.
  /// </summary>
  public Quest(QuestType questType, int questTargetNumber, QualityType qualityType, Difficulty reqWorldDifficulty)
  {
    QuestType = questType;
    this.QuestTargetNumber = questTargetNumber;
    this.QualityType = qualityType;
    this.QuestCurrentAmount = 0;
    QuestStatus = QuestStatus.Avaliable;
    if (questType == QuestType.CollectItem || questType == QuestType.KillMonster || questType == QuestType.KillBoss || questType == QuestType.CompleteAdventure)
    {
      QuestTargetThreshold = questTargetNumber;
    }
    ReqWorldDifficulty = reqWorldDifficulty;
  }
}
/// <summary>
/// 自动释放法术能量池变化事件
/// </summary>
public struct AutoCastSkillEnergyPoolModifyEvent
{
  public AutoCastSkillEffectInstance AutoCastSkillEffectInstance;
  /// <summary>
  /// 自动释放法术能量池变化事件构造函数
  /// </summary>
  /// <param name="autoCastSkillEffectInstance">自动释放法术实例</param>
  public AutoCastSkillEnergyPoolModifyEvent(AutoCastSkillEffectInstance autoCastSkillEffectInstance)
  {
    AutoCastSkillEffectInstance = autoCastSkillEffectInstance;
  }
}
