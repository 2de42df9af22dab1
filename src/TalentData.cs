/*
 * Tracks talent trees as lists of unlocked node IDs against a point budget, where each newly
 * unlocked node costs one point and resetting it refunds one. CareerTalentTree adds a class choice
 * and StarMapTree adds a level with experience; both copy constructors set StartNodeID themselves,
 * since the base copy does not. IsDifferent compares two trees field by field, with node lists
 * compared in order.
 */
using QFramework;
using System;
using System.Collections.Generic;
using UnityEngine;


[Serializable]
public abstract class BaseTalentTree
{
    public List<int> UnlockedNodeIDs; // 已解锁节点的ID列表
    public int TotalPointsUsed; // 已使用的总技能点数
    public int TotalPoints; // 总技能点数
    public int StartNodeID; // 起始节点ID

    public abstract bool IsDifferent(BaseTalentTree other);
    public BaseTalentTree(int totalPoint)
    {
        UnlockedNodeIDs = new List<int>();
        TotalPointsUsed = 0;
        TotalPoints = totalPoint;
    }
    public BaseTalentTree(BaseTalentTree other)
    {
        // The list is duplicated so unlocking in the copy leaves the source unchanged.
        UnlockedNodeIDs = new List<int>(other.UnlockedNodeIDs);
        TotalPointsUsed = other.TotalPointsUsed;
        TotalPoints = other.TotalPoints;
    }

    public void AddPoints(int points)
    {
        TotalPoints += points;
    }

    public bool IsNodeUnlocked(int nodeID)
    {
        return UnlockedNodeIDs.Contains(nodeID);
    }

    public void UnlockNode(int nodeID)
    {
        // The Contains check keeps an already unlocked node from being charged twice.
        if (!UnlockedNodeIDs.Contains(nodeID))
        {
            UnlockedNodeIDs.Add(nodeID);
            TotalPointsUsed += 1; // 暂时小节点计算为1点技能点
        }
    }

    public bool HasAvailablePoints()
    {
        return TotalPointsUsed < TotalPoints;
    }
    /// <summary>
    /// E.g. TotalPoints 10 with 3 used gives 7; HasAvailablePoints is true while this is above 0.
    /// </summary>
    public int GetAvailablePoints()
    {
        return TotalPoints - TotalPointsUsed;
    }

    public virtual void ResetNode(int nodeID)
    {
        // Removing a node that is not unlocked refunds nothing.
        if (UnlockedNodeIDs.Contains(nodeID))
        {
            UnlockedNodeIDs.Remove(nodeID);
            TotalPointsUsed -= 1;
        }
    }
}

[Serializable]
public class CareerTalentTree: BaseTalentTree
{
    public PlayerSpec PlayerCareer; // 角色职业

    public CareerTalentTree(int totalPoints) : base(totalPoints)
    {
        // New career trees begin as Warrior until SwitchPlayerSpec changes it.
        PlayerCareer = PlayerSpec.Warrior;
    }

    public CareerTalentTree(CareerTalentTree other) : base(other)
    {
        StartNodeID = other.StartNodeID;
        PlayerCareer = other.PlayerCareer;
    }

    public override bool IsDifferent(BaseTalentTree other)
    {
        if (other == null)
        {
            return true;
        }
        var castOther = other as CareerTalentTree;

        if (PlayerCareer != castOther.PlayerCareer
            || TotalPointsUsed != castOther.TotalPointsUsed
            || TotalPoints != castOther.TotalPoints
            || UnlockedNodeIDs.Count != castOther.UnlockedNodeIDs.Count
            )
        {
            return true;
        }

        // The same IDs in a different unlock order count as different, since entries are compared
        // by position.
        for (int i = 0; i < UnlockedNodeIDs.Count; i++)
        {
            if (UnlockedNodeIDs[i] != castOther.UnlockedNodeIDs[i])
            {
                return true;
            }
        }
        return false;
    }

    public void SwitchPlayerSpec( int startNodeId,PlayerSpec spec)//切换角色职业
    {
        StartNodeID = startNodeId;
        // The start node is added directly, without spending a point.
        UnlockedNodeIDs.Add(startNodeId); // 解锁起始节点
        PlayerCareer =  spec; // 切换职业

    }
}

[Serializable]
public class StarMapTree : BaseTalentTree
{
    public Level StarMapLevel; // 星图等级
    public StarMapTree(int totalPoint) : base(totalPoint)//初始化构造函数
    {
        StarMapLevel = new Level(new StarMapExpFormula());
    }
    public StarMapTree(StarMapTree starMapTree) : base(starMapTree)//拷贝构造函数
    {
        StartNodeID = starMapTree.StartNodeID;
        // A new Level is built from the source's level and experience, so the copy's progress can
        // change independently.
        StarMapLevel =  new Level(starMapTree.StarMapLevel.CurLevel, starMapTree.StarMapLevel.CurExp,new StarMapExpFormula());
    }

    public override bool IsDifferent(BaseTalentTree other)
    {
        if(other == null)
        {
            return true;
        }
        var castOther = other as StarMapTree;
        if(TotalPointsUsed != castOther.TotalPointsUsed)
        {
            return true;
        }
        if(TotalPoints != castOther.TotalPoints)
        {
            return true;
        }
        if(UnlockedNodeIDs.Count != castOther.UnlockedNodeIDs.Count)
        {
            return true;
        }
        for(int i = 0; i < UnlockedNodeIDs.Count; i++)
        {
            if(UnlockedNodeIDs[i] != castOther.UnlockedNodeIDs[i])
            {
                return true;
            }
        }
        // 检查星图等级和经验是否发生变化
        if (StarMapLevel.CurLevel != castOther.StarMapLevel.CurLevel ||
            StarMapLevel.CurExp != castOther.StarMapLevel.CurExp)
        {
            return true;
        }
        return false;
    }

    public void UnlockStarMap()//解锁星图
    {
        StartNodeID = 2004;
        // As in SwitchPlayerSpec, the start node is unlocked without spending a point.
        UnlockedNodeIDs.Add(StartNodeID); // 解锁起始节点
    }
}
