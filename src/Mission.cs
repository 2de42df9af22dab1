/*
 * Plain serializable record of one mission: its quest type, target count, the challenge or
 * function it unlocks, the world difficulty it needs and a completion flag.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class Mission
{
    public MissionEnum MissionEnum;
    public QuestType QuestType;
    public int TargetNumber;
    public List<int> RewardItemIds;
    public List<int> RewardItemAmounts;
    public ChallengeType UnlockChallengeType;
    public FunctionType UnlockFunctionType;
    public bool IsMissionComplete;
    public Difficulty ReqWorldDifficult;
    public Mission(MissionEnum missionEnum, QuestType questType, int targetNumber = 0, ChallengeType unlockChallengeType = ChallengeType.None, FunctionType unlockFunctionType = FunctionType.None, Difficulty reqWorldDiff = Difficulty.Easy)
    {
        MissionEnum = missionEnum;
        QuestType = questType;
        TargetNumber = targetNumber;
        UnlockChallengeType = unlockChallengeType;
        UnlockFunctionType = unlockFunctionType;

        // Both reward lists start empty rather than null, so callers can add entries directly. The
        // defaults leave targetNumber at 0, nothing unlocked and Easy difficulty.
        RewardItemIds = new List<int>();

        RewardItemAmounts = new List<int>();

        IsMissionComplete = false;
        ReqWorldDifficult = reqWorldDiff;
    }
}
