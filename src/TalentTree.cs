/*
 * Holds talent tree state on top of BaseTalentTree: a start node, the unlocked node IDs, point
 * totals, and an attribute choice per node. A tree is built fresh from a career value, copied from
 * another tree, or rebuilt from the RawData that TalentTreeSerializer.Decode produces, and Export
 * hands it back to that same serializer. IsDifferent compares two trees field by field, and
 * ResetNode keeps AttributePicks in step with node resets.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class TalentTree : BaseTalentTree
{
    public Dictionary<int, AttributeType> AttributePicks;
    
    public TalentTree(PlayerSpec playerCareer) : base(0)
    {
        AttributePicks = new Dictionary<int, AttributeType>();

        // Integer division picks the start node, so a career value of 15 gives node 2, and that
        // node is unlocked at once.
        StartNodeID = ((int)playerCareer)/7;
        UnlockedNodeIDs.Add(((int)playerCareer) / 7);
    }

    public TalentTree(TalentTree other) : base(other)
    {
        this.AttributePicks = new Dictionary<int, AttributeType>(other.AttributePicks);
        StartNodeID = other.StartNodeID;
    }

    /// <summary>
    /// 反序列化构造：从原始数据重建
    /// </summary>
    internal TalentTree(RawData data) : base(data.TotalPoints)
    {
        StartNodeID = data.StartNodeID;
        TotalPointsUsed = data.TotalPointsUsed;
        UnlockedNodeIDs = new List<int>(data.UnlockedNodeIDs);
        AttributePicks = new Dictionary<int, AttributeType>(data.AttributePicks);
    }

    /// <summary>
    /// 导出当前树为分享码
    /// </summary>
    /// <returns>带 TT: 前缀的分享码字符串</returns>
    public string Export()
    {
        return TalentTreeSerializer.Export(this);
    }
    
    /// <summary>
    /// Returns true at the first mismatch. Unlocked node lists must match in the same order, while
    /// attribute picks are compared as key sets plus values, regardless of order.
    /// </summary>
    public override bool IsDifferent(BaseTalentTree other)
    {
        if (other == null)
        {
            return true;
        }
        TalentTree otherTree = other as TalentTree;
        if (TotalPointsUsed != otherTree.TotalPointsUsed)
        {
            return true;
        }

        if (TotalPoints != otherTree.TotalPoints)
        {
            return true;
        }
        if (UnlockedNodeIDs.Count != otherTree.UnlockedNodeIDs.Count)
        {
            return true;
        }
        for (int i = 0;i< UnlockedNodeIDs.Count;i++)
        {
            if (UnlockedNodeIDs[i] != otherTree.UnlockedNodeIDs[i])
            {
                return true;
            }
        }
        foreach(var pick in otherTree.AttributePicks.Keys)
        {
            if (!AttributePicks.ContainsKey(pick))
            {
                return true;
            }
        }
        foreach (var pick in AttributePicks.Keys)
        {
            if (!otherTree.AttributePicks.ContainsKey(pick))
            {
                return true;
            }
            if(AttributePicks[pick] != otherTree.AttributePicks[pick])
            {
                return true;
            }
        }
        
        return false;
    }

    public override void ResetNode(int nodeID)
    {
        base.ResetNode(nodeID);
        // Drops the attribute choice tied to the reset node, so that node keeps no leftover pick.
        if (AttributePicks.ContainsKey(nodeID))
        {
            AttributePicks.Remove(nodeID);
        }
    }

    internal struct RawData
    {
        public int StartNodeID;
        public int TotalPoints;
        public int TotalPointsUsed;
        public List<int> UnlockedNodeIDs;
        public Dictionary<int, AttributeType> AttributePicks;
    }

}
