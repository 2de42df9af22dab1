/*
 * Builds two static reverse indexes that answer which talent nodes can grant a given stat
 * condition and stat type, or a given special effect. Rebuild clears both dictionaries and walks
 * every talent node. It resolves each node to one or more stats modifiers and hands each modifier
 * to AddModifier, which files the node ID under every key the modifier carries. The dictionaries
 * are shared static state, so readers see whatever the last Rebuild call produced, and they are
 * empty until Rebuild has run.
 */
using System.Collections.Generic;

public static class TalentFilter
{
    //<条件类型，<属性类型，节点ID>>
    public static readonly Dictionary<StatsConditionType, Dictionary<StatsType, List<int>>> FilterDB = new();
    //<特殊效果类型，节点ID>
    public static readonly Dictionary<SpecialEffectType, List<int>> SpecialEffectDB = new();

    /// <summary>
    /// 初始化过滤数据库
    /// </summary>
    /// <param name="talents"></param>
    /// <param name="modifiers"></param>
    public static void Rebuild(TalentNodeDatabaseSO talents, StatsModifierDatabaseSO modifiers,HashSet<int> visibleNodes =null, TalentTree currentTree = null)
    {
        // Clearing first means a node that is no longer visible or no longer picked drops out of
        // the results, instead of lingering from an earlier call.
        FilterDB.Clear();
        SpecialEffectDB.Clear();
        foreach (TalentNodeConfigSO nodeConfig in talents.Nodes)
        {
            // A null visibleNodes filters nothing, so every node in the database is indexed.
            if (visibleNodes != null && !visibleNodes.Contains(nodeConfig.NodeID))
            {
                continue;
            }
            if (nodeConfig.NodeType == NodeType.Attribute)
            {
                // Only an unlocked attribute node with a pick other than None is narrowed to its
                // chosen modifier. The enum value is cast straight to a list index, so
                // AttributeType values must line up with positions in StatsModifiers; for example,
                // a pick whose value is 2 indexes StatsModifiers[2].
                if (currentTree != null &&
                    currentTree.IsNodeUnlocked(nodeConfig.NodeID) &&
                    currentTree.AttributePicks.TryGetValue(nodeConfig.NodeID, out AttributeType pickedAttribute) &&
                    pickedAttribute != AttributeType.None)
                {
                    AddModifier(nodeConfig.NodeID, modifiers.StatsModifiers[(int)pickedAttribute]);
                }
                else
                {
                    // A locked, unpicked or tree-less attribute node is filed under all three
                    // candidate modifiers at indices 1 to 3, so the node shows up for any
                    // attribute it could still grant; StatsModifiers must therefore hold at least
                    // four entries.
                    for (int i = 1; i <= 3; i++)
                    {
                        AddModifier(nodeConfig.NodeID, modifiers.StatsModifiers[i]);
                    }
                }
                continue;
            }
            // A negative StatsModifierID marks a node with no modifier, and skipping it avoids
            // indexing the list with -1.
            if (nodeConfig.StatsModifierID < 0)
            {
                continue;
            }
            AddModifier(nodeConfig.NodeID, modifiers.StatsModifiers[nodeConfig.StatsModifierID]);
        }
    }

    private static void AddModifier(int nodeId, StatsModifierConfigSO modifier)
    {
        // A modifier without a special effect still reaches the loop below, so its stats are
        // indexed even though SpecialEffectDB is left untouched.
        if (modifier.SpecialEffect != SpecialEffectType.None)
        {
            if (!SpecialEffectDB.TryGetValue(modifier.SpecialEffect, out List<int> nodeIds))
            {
                nodeIds = new List<int>();
                SpecialEffectDB.Add(modifier.SpecialEffect, nodeIds);
            }

            // The Contains check keeps each node ID once per key. This matters when several
            // modifiers of one attribute node share a key, and it costs a linear scan of the list.
            if (!nodeIds.Contains(nodeId))
            {
                nodeIds.Add(nodeId);
            }
        }

        foreach (StatsModifierConfig config in modifier.statsModifierConfig)
        {
            // Inner dictionaries and lists are created only when a modifier first uses that key,
            // so readers must use TryGetValue rather than assume every condition or stat type is
            // present.
            if (!FilterDB.TryGetValue(config.StatsConditionType, out var nodeMap))
            {
                nodeMap = new Dictionary<StatsType, List<int>>();
                FilterDB.Add(config.StatsConditionType, nodeMap);
            }
            if (!nodeMap.TryGetValue(config.AttributeType, out var list))
            {
                list = new List<int>();
                nodeMap.Add(config.AttributeType, list);
            }
            if (!list.Contains(nodeId))
            {
                list.Add(nodeId);
            }
        }
    }
}
