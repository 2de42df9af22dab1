/*
 * Data asset for one talent tree node: its ID, type, linked stats modifier, connected node IDs and
 * the line IDs for those connections.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class TalentNodeConfigSO : ScriptableObject
{
    public int NodeID;
    public NodeType NodeType;
    public int StatsModifierID;
    public List<int> Connections; //这儿存节点的连接信息,有一个保存junction点的特权
    public List<int> ConnectLines; //这个存节点和connection点的线的信息,顺序应为连接点对应的线
}
