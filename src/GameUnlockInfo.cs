using System;

/// <summary>
/// 解锁信息: story progress and the guild features unlocked so far. Saved with GameSaveData, and
/// a new save starts at chapter 0, stage 0 with nothing unlocked.
/// </summary>
[Serializable]
public class GameUnlockInfo
{
    // 已解锁的剧情章节与关卡
    public int UnlockedStoryChapter;
    public int UnlockedStoryStage;
    // 已解锁的额外仓库页数
    public int UnlockedExtraRepositoryCount;
    // 公会解锁的功能
    public bool UnlockItemFilter;
    public bool UnlockPetExpedition;
    public bool UnlockStarMap;
    public bool UnlockAutoUsePotions;
}
