/*
 * Manages the player's talent trees: one common tree, two career trees and a star map. Each tree
 * exists as a working copy on PlayerModel and a saved copy in the save data. Edits such as
 * LearnTalent and ResetTalent change only the working copy and raise TalentNodeModifyEvent.
 * SetTalentTree copies the working tree into the save, while RevertTalentTree and InitTalentTree
 * copy the saved tree back. Any change that alters stats is wrapped in RemoveTalentStats followed
 * by AddTalentStats, so talent, equipment and pet bonuses are rebuilt from scratch. Spec handling
 * treats PlayerSpec values as blocks of seven, where remainder 0 is the base spec, 1 and 4 are
 * level one, and 2, 3, 5 and 6 are level two.
 */
using System.Collections.Generic;
using UnityEngine;
using QFramework;
using UnityEngine.Localization;
using UnityEngine.ResourceManagement.AsyncOperations;
/// <summary>
/// Raised after one node of a working tree is unlocked or reset, naming the node and the tree it
/// belongs to.
/// </summary>
public struct TalentNodeModifyEvent
{
    public TalentTreeType TalentTreeType;
    public int TalentID;

    public TalentNodeModifyEvent(int talentID, TalentTreeType talentTreeType)
    {
        TalentID = talentID;
        TalentTreeType = talentTreeType;
    }
}

/// <summary>
/// Raised after a whole tree is committed, reverted, reset, loaded from a preset or given points.
/// </summary>
public struct TalentTreeSetEvent
{
    public TalentTreeType TalentTreeType;

    public TalentTreeSetEvent(TalentTreeType talentTreeType)
    {
        TalentTreeType = talentTreeType;
    }
}

public class TalentTreeSystem : AbstractSystem
{
    #region Init
    private PlayerModel _PlayerModel;
    private GameCoreModel _GameCoreModel;

    /// <summary>
    /// Maps each level-two spec to its max-level achievement. CheckSteamSpecAchievement does
    /// nothing for specs missing from this map.
    /// </summary>
    private Dictionary<PlayerSpec, Achievement> _SpecAchievemntDict = new()
    {
        {PlayerSpec.FrenzyLord, Achievement.ACHIEVEMENT_MAX_LEVEL_BERSERKER },
        {PlayerSpec.BloodmarchChampion, Achievement.ACHIEVEMENT_MAX_LEVEL_BLOODWARRIOR },
        {PlayerSpec.Warmaster, Achievement.ACHIEVEMENT_MAX_LEVEL_WARLORD },
        {PlayerSpec.Spartan, Achievement.ACHIEVEMENT_MAX_LEVEL_SPARTAN },
        {PlayerSpec.Deadeye, Achievement.ACHIEVEMENT_MAX_LEVEL_SHARPSHOOTER },
        {PlayerSpec.Beastmaster, Achievement.ACHIEVEMENT_MAX_LEVEL_BEASTMASTER },
        {PlayerSpec.VenomMaster, Achievement.ACHIEVEMENT_MAX_LEVEL_VENOMANCER },
        {PlayerSpec.Assassin, Achievement.ACHIEVEMENT_MAX_LEVEL_ASSASSIN },
        {PlayerSpec.ArcaneFusionMage, Achievement.ACHIEVEMENT_MAX_LEVEL_ARCANESAGE },
        {PlayerSpec.Spellblade, Achievement.ACHIEVEMENT_MAX_LEVEL_SPELLBLADE },
        {PlayerSpec.Necromancer, Achievement.ACHIEVEMENT_MAX_LEVEL_WARLOCK },
        {PlayerSpec.Lich, Achievement.ACHIEVEMENT_MAX_LEVEL_LICH},
    };
    /// <summary>
    /// Caches both models here, so every method that reads _PlayerModel or _GameCoreModel must run
    /// after the system is initialised.
    /// </summary>
    protected override void OnInit()
    {
        _PlayerModel = this.GetModel<PlayerModel>();
        _GameCoreModel = this.GetModel<GameCoreModel>();
    }
    #endregion
    #region Talent Tree Common Interaction
    /// <summary>
    /// Changes only the working tree. It stops if every point is spent, if the node is already
    /// unlocked, or if CanUnlockTalent fails. A non-None attribute choice is stored in the common
    /// tree's AttributePicks, which is the map AddTalentStats reads.
    /// </summary>
    public void LearnTalent(int talentID, TalentTreeType type, AttributeType attributeType = AttributeType.None)
    {
        if (GetTalentTree(type).TotalPointsUsed == GetTalentTree(type).TotalPoints)
        {
            return;
        }

        // The config is looked up before the already-unlocked check, so any talentID must have an
        // entry in TalentDB even when the call ends up doing nothing.
        TalentNodeConfigSO talentConfig = GetTalentNodeConfig(talentID);
        if (GetTalentTree(type).UnlockedNodeIDs.Contains(talentID))
        {
            return;
        }

        if (CanUnlockTalent(talentConfig, GetTalentTree(type)))
        {
            GetTalentTree(type).UnlockNode(talentID);
            if (attributeType != AttributeType.None)
            {
                _PlayerModel.TalentTree.AttributePicks[talentID] = attributeType;
            }

            this.SendEvent(new TalentNodeModifyEvent(talentID, type));
        }
    }

    /// <summary>
    /// Resets the node only if it is currently unlocked, with no start-node, adjust or connectivity
    /// check. Other nodes that depended on it stay unlocked.
    /// </summary>
    public void ResetAttributePick(int talentID, TalentTreeType type)
    {
        if (GetTalentTree(type).UnlockedNodeIDs.Contains(talentID))
        {
            GetTalentTree(type).ResetNode(talentID);
            this.SendEvent(new TalentNodeModifyEvent(talentID, type));
        }
        else
        {
            return;
        }
    }

    /// <summary>
    /// Refunds one node and then prunes the tree. Any other unlocked node that can no longer reach
    /// the start node without passing through the refunded node is reset too. The start node is
    /// never refunded, and nothing happens while ItemManageSystem reports that adjusting is not
    /// allowed.
    /// </summary>
    public void ResetTalent(int talentID, TalentTreeType type)
    {

        if (!GetTalentTree(type).UnlockedNodeIDs.Contains(talentID))
        {
            return;
        }
        if (this.GetSystem<ItemManageSystem>().CanAdjust() == false)
        {
            return;
        }
        if (talentID == GetStartNodeID(type))
        {
            return;
        }
        GetTalentTree(type).ResetNode(talentID);
        this.SendEvent(new TalentNodeModifyEvent(talentID, type));
        // Nodes to drop are collected first and reset afterwards, so every reachability check sees
        // the same set of unlocked nodes. For the chain start–A–B, refunding A leaves B without a
        // path, so B is reset and gets its own event.
        List<int> removeList = new();
        for (int i = 0; i < GetTalentTree(type).UnlockedNodeIDs.Count; i++)
        {
            if (CanUnlockTalentWithoutNode(GetTalentNodeConfig(GetTalentTree(type).UnlockedNodeIDs[i]), talentID, type) == false)
            {
                removeList.Add(GetTalentTree(type).UnlockedNodeIDs[i]);
            }
        }

        for (int i = 0; i < removeList.Count; i++)
        {
            GetTalentTree(type).ResetNode(removeList[i]);
            this.SendEvent(new TalentNodeModifyEvent(removeList[i], type));
        }
    }

    public int GetStartNodeID(TalentTreeType type)
    {
        return GetTalentTree(type).StartNodeID;
    }
    #endregion

    #region Talent Tree Utils
    /// <summary>
    /// Runs a depth-first search from the given node over unlocked neighbours, treating nodeID as
    /// removed. It returns true as soon as the start node is popped. For the chain start–A–B with
    /// nodeID A, B's only neighbour is skipped, the stack empties, and the result is false.
    /// </summary>
    public bool CanUnlockTalentWithoutNode(TalentNodeConfigSO talentConfig, int nodeID, TalentTreeType type)
    {
        BaseTalentTree talentTree = GetTalentTree(type);
        HashSet<int> visited = new HashSet<int>();
        Stack<int> stack = new Stack<int>();

        stack.Push(talentConfig.NodeID);

        while (stack.Count > 0)
        {
            int currentNode = stack.Pop();

            // The start node counts as reachable even though it is not checked for being unlocked,
            // so the search from the start node itself always returns true.
            if (currentNode == GetStartNodeID(type))
            {
                return true;
            }

            visited.Add(currentNode);

            TalentNodeConfigSO talentNode = GetTalentNodeConfig(currentNode);
            for (int i = 0; i < talentNode.Connections.Count; i++)
            {
                if (talentNode.Connections[i] != nodeID && !visited.Contains(talentNode.Connections[i]) && talentTree.IsNodeUnlocked(talentNode.Connections[i]))
                {
                    stack.Push(talentNode.Connections[i]);
                }
            }
        }

        return false;
    }

    /// <summary>
    /// A node is learnable when at least one of its connections is already unlocked. The adjust
    /// permission is checked only after such a neighbour is found, so a node with no unlocked
    /// neighbour returns false either way.
    /// </summary>
    public bool CanUnlockTalent(TalentNodeConfigSO talentConfig, BaseTalentTree talentTree)
    {
        for (int i = 0; i < talentConfig.Connections.Count; i++)
        {
            if (talentTree.IsNodeUnlocked(talentConfig.Connections[i]))
            {
                if (this.GetSystem<ItemManageSystem>().CanAdjust() == false)
                {
                    return false;
                }

                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Strips every equipment bonus and every talent stats entry from the player's stats.
    /// AddTalentStats rebuilds them, so the two calls are always used as a pair around a tree
    /// change.
    /// </summary>
    public void RemoveTalentStats()
    {
        this.GetSystem<ItemManageSystem>().RemoveAllEquipStats();

        for (int i = 0; i < _PlayerModel.PlayerStats.TalentStatsEntries.Count; i++)
        {
            StatsEntry statsEntry = _PlayerModel.PlayerStats.TalentStatsEntries[i];
            _PlayerModel.PlayerStats.RemoveEffect(statsEntry);
        }

        _PlayerModel.PlayerStats.TalentStatsEntries.Clear();
    }

    public AttributeType GetAttributeType(int talentID)
    {
        if (_PlayerModel.TalentTree.AttributePicks.ContainsKey(talentID))
        {
            return _PlayerModel.TalentTree.AttributePicks[talentID];
        }
        return AttributeType.None;
    }

    /// <summary>
    /// Rebuilds all talent-driven stats. It first applies node modifiers from the four working
    /// trees and the common tree's attribute picks. It then refreshes equipment, re-applies each
    /// available equipped slot and updates the pet slots. Equipment stats are added last, after
    /// talent stats are in place.
    /// </summary>
    public void AddTalentStats()
    {
        foreach (int nodeID in _PlayerModel.TalentTree.UnlockedNodeIDs)
        {
            TalentNodeConfigSO talentConfig = GetTalentNodeConfig(nodeID);
            // A StatsModifierID of -1 marks a node with no stats bonus.
            if (talentConfig.StatsModifierID != -1)
            {
                StatsModifierConfigSO statsModifierConfig = GetStatsModifierConfig(talentConfig.StatsModifierID);
                _PlayerModel.PlayerStats.AddTalentStats(statsModifierConfig);
            }
        }

        // The AttributeType value itself is used as the stats modifier ID, so the enum values must
        // line up with entries in StatsModifierDB.
        foreach (int nodeID in _PlayerModel.TalentTree.AttributePicks.Keys)
        {
            StatsModifierConfigSO statsModifierConfig = GetStatsModifierConfig((int)_PlayerModel.TalentTree.AttributePicks[nodeID]);
            _PlayerModel.PlayerStats.AddTalentStats(statsModifierConfig);
        }

        foreach (var nodeID in _PlayerModel.LevelOneCareerTalentTree.UnlockedNodeIDs)
        {
            if (nodeID < 0)
            {
                continue;//Placeholder nodeID
            }
            TalentNodeConfigSO talentConfig = GetTalentNodeConfig(nodeID);
            if (talentConfig.StatsModifierID != -1)
            {
                StatsModifierConfigSO statsModifierConfig = GetStatsModifierConfig(talentConfig.StatsModifierID);
                _PlayerModel.PlayerStats.AddTalentStats(statsModifierConfig);
            }
        }

        foreach (var nodeID in _PlayerModel.LevelTwoCareerTalentTree.UnlockedNodeIDs)
        {
            if (nodeID < 0)
            {
                continue;//Placeholder nodeID
            }
            TalentNodeConfigSO talentConfig = GetTalentNodeConfig(nodeID);
            if (talentConfig.StatsModifierID != -1)
            {
                StatsModifierConfigSO statsModifierConfig = GetStatsModifierConfig(talentConfig.StatsModifierID);
                _PlayerModel.PlayerStats.AddTalentStats(statsModifierConfig);
            }
        }
        foreach (var nodeID in _PlayerModel.StarMapTree.UnlockedNodeIDs)
        {
            if (nodeID < 0)
            {
                continue;//Placeholder nodeID
            }
            TalentNodeConfigSO talentConfig = GetTalentNodeConfig(nodeID);
            if (talentConfig.StatsModifierID != -1)
            {
                StatsModifierConfigSO statsModifierConfig = GetStatsModifierConfig(talentConfig.StatsModifierID);
                _PlayerModel.PlayerStats.AddTalentStats(statsModifierConfig);
            }
        }
        this.GetSystem<ItemManageSystem>().UpdateEquipItem();

        // Each available equipped slot has its stats removed and re-added, so equipment bonuses
        // are recalculated against the new talent stats. Slots are cast to EquipmentSlot and
        // dereferenced with no null check.
        for (int i = 0; i < _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].EquippedInventory.Slots.Length; i++)
        {
            EquipmentSlot slot = _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].EquippedInventory.Slots[i] as EquipmentSlot;

            if (slot.Item != null && slot.IsAvaliable)
            {
                _PlayerModel.PlayerStats.RemoveEquipmentStats(slot);
                _PlayerModel.PlayerStats.AddEquipmentStats(slot.Item as Equipment, slot);
            }
        }

        // Runs after the talent modifiers are added, because the number of pet slots comes from
        // the ExtraPet stat.
        RefreshPetEquip();

        this.GetSystem<ItemManageSystem>().AddAllEquipStats();
    }

    /// <summary>
    /// These three lookups index the database directly with the given ID. No range or missing-entry
    /// check is made here.
    /// </summary>
    public StatsModifierConfigSO GetStatsModifierConfig(int statsModifierID)
    {
        return this.GetModel<GameDBModel>().StatsModifierDB.StatsModifiers[statsModifierID];
    }

    public TalentNodeConfigSO GetTalentNodeConfig(int talentID)
    {
        return this.GetModel<GameDBModel>().TalentDB.Nodes[talentID];
    }

    public PlayerSpecSO GetPlayerSpecConfig(PlayerSpec playerSpec)
    {
        // The PlayerSpec enum value is used as the position in the spec list, so the list order
        // must follow the enum.
        return this.GetModel<GameDBModel>().playerSpecDB.Specs[(int)playerSpec];
    }
    #endregion

    #region Talent Tree Operation
    /// <summary>
    /// Returns the live working tree that edits act on. An unhandled type yields null, and callers
    /// dereference the result without a check.
    /// </summary>
    public BaseTalentTree GetTalentTree(TalentTreeType type)
    {
        switch (type)
        {
            case TalentTreeType.common:
                return _PlayerModel.TalentTree;
            case TalentTreeType.LevelOneCareer:
                return _PlayerModel.LevelOneCareerTalentTree;
            case TalentTreeType.LevelTwoCareer:
                return _PlayerModel.LevelTwoCareerTalentTree;
            case TalentTreeType.StarMap:
                return _PlayerModel.StarMapTree;
        }
        return null;
    }

    /// <summary>
    /// Returns the saved copy that SetTalentTree writes to. For the common tree this is the
    /// selected preset, not heroSaveData.TalentTree.
    /// </summary>
    public BaseTalentTree GetSavedTalentTree(TalentTreeType currentTalentTreeType)
    {
        switch (currentTalentTreeType)
        {
            case TalentTreeType.common:
                return GetSelectedPresetTree();
            case TalentTreeType.LevelOneCareer:
                return _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].LevelOneCareerTalentTree;
            case TalentTreeType.LevelTwoCareer:
                return _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].LevelTwoCareerTalentTree;
            case TalentTreeType.StarMap:
                return _GameCoreModel.GameSaveData.StarMap;
        }
        return null;
    }

    /// <summary>
    /// Commits the working tree by building a new tree from it in the save data. Stats are rebuilt,
    /// skills are rechecked, TalentTreeSetEvent is sent and the learn-talent quest is progressed.
    /// </summary>
    public void SetTalentTree(TalentTreeType currentTalentTreeType)
    {
        RemoveTalentStats();

        switch (currentTalentTreeType)
        {
            case TalentTreeType.common:
                {
                    HeroSaveData heroSaveData = _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx];
                    // The preset is read, changed and stored back at the same index. If
                    // PresetTalent is a value type, the store-back is what keeps the new tree.
                    PresetTalent currentPresetTalent = heroSaveData.PresetTalents[heroSaveData.SelectPresetTreeIndex];
                    currentPresetTalent.TalentTree = new TalentTree(_PlayerModel.TalentTree);
                    heroSaveData.PresetTalents[heroSaveData.SelectPresetTreeIndex] = currentPresetTalent;
                }
                break;
            case TalentTreeType.LevelOneCareer:
                _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].LevelOneCareerTalentTree = new CareerTalentTree(_PlayerModel.LevelOneCareerTalentTree);
                break;
            case TalentTreeType.LevelTwoCareer:
                _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].LevelTwoCareerTalentTree = new CareerTalentTree(_PlayerModel.LevelTwoCareerTalentTree);
                break;
            case TalentTreeType.StarMap:
                _GameCoreModel.GameSaveData.StarMap = new StarMapTree(_PlayerModel.StarMapTree);
                break;
            default:
                break;
        }


        AddTalentStats();
        this.GetSystem<SkillSystem>().CheckSkillInstanceAvailable();
        this.SendEvent(new TalentTreeSetEvent(currentTalentTreeType));
        this.GetSystem<QuestSystem>().TryCompleteMission(QuestType.LearnTalent, -1);
    }

    /// <summary>
    /// A career tree can only be reset while the current spec sits at exactly that tree's level.
    /// For example, the level-two tree can be reset only when the spec is a level-two spec. The
    /// star map and the common tree always return false.
    /// </summary>
    public bool CanResetCareerTalentTree(TalentTreeType talentTreeType)
    {
        int playerLevel = GetSpecLevel(GetPlayerSpec());
        switch (talentTreeType)
        {
            case TalentTreeType.LevelOneCareer:
                return playerLevel == 1;
            case TalentTreeType.LevelTwoCareer:
                return playerLevel == 2;
            case TalentTreeType.StarMap:
                return false;
            default:
                return false;
        }
    }

    /// <summary>
    /// Replaces the chosen career tree with an empty one that keeps the saved point total. It
    /// writes that tree to the save and steps the career down one level, for example from a
    /// level-two spec to its level-one parent. Both the working and saved spec are updated before
    /// stats and events are refreshed.
    /// </summary>
    public void ResetTalentTree(TalentTreeType talentTreeType)
    {
        if (!CanResetCareerTalentTree(talentTreeType))
        {
            return;
        }

        RemoveTalentStats();

        HeroSaveData heroSaveData = _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx];

        switch (talentTreeType)
        {
            case TalentTreeType.LevelOneCareer:
                _PlayerModel.LevelOneCareerTalentTree = new(heroSaveData.LevelOneCareerTalentTree.TotalPoints);//Reset current talent tree
                heroSaveData.LevelOneCareerTalentTree = new(_PlayerModel.LevelOneCareerTalentTree);

                //revert to level 0 spec
                heroSaveData.Career = GetBaseSpec(heroSaveData.Career);
                _PlayerModel.Spec = heroSaveData.Career;
                break;
            case TalentTreeType.LevelTwoCareer:
                _PlayerModel.LevelTwoCareerTalentTree = new(heroSaveData.LevelTwoCareerTalentTree.TotalPoints);//Reset current talent tree
                heroSaveData.LevelTwoCareerTalentTree = new(_PlayerModel.LevelTwoCareerTalentTree);

                //revert to level 1 spec
                heroSaveData.Career = GetLevelOneSpec(heroSaveData.Career);
                _PlayerModel.Spec = heroSaveData.Career;
                break;
            default:
                break;
        }
        AddTalentStats();
        this.SendEvent(new TalentTreeSetEvent(talentTreeType));
        this.GetSystem<SkillSystem>().CheckSkillInstanceAvailable();
        this.SendEvent<SwitchPlayerSpecEvent>();
        this.SendEvent<UnlockPlayerSpecEvent>();
        this.SendEvent<ResetSpecTreeEvent>();

    }

    /// <summary>
    /// Throws away uncommitted edits by rebuilding the working tree from the saved one, with a full
    /// stats rebuild.
    /// </summary>
    public void RevertTalentTree(TalentTreeType currentTalentTreeType)
    {
        RemoveTalentStats();
        switch (currentTalentTreeType)
        {
            case TalentTreeType.common:
                _PlayerModel.TalentTree = new TalentTree(GetSelectedPresetTree());
                break;
            case TalentTreeType.LevelOneCareer:
                _PlayerModel.LevelOneCareerTalentTree = new CareerTalentTree(_GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].LevelOneCareerTalentTree);
                break;
            case TalentTreeType.LevelTwoCareer:
                _PlayerModel.LevelTwoCareerTalentTree = new CareerTalentTree(_GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].LevelTwoCareerTalentTree);
                break;
            case TalentTreeType.StarMap:
                _PlayerModel.StarMapTree = new StarMapTree(_GameCoreModel.GameSaveData.StarMap);
                break;
            default:
                break;
        }
        AddTalentStats();
        this.SendEvent(new TalentTreeSetEvent(currentTalentTreeType));
    }

    /// <summary>
    /// Same copy from the save as RevertTalentTree, but it does not touch stats or send events, so
    /// callers that need stats must refresh them afterwards.
    /// </summary>
    public void InitTalentTree(TalentTreeType type)
    {
        switch (type)
        {
            case TalentTreeType.common:
                _PlayerModel.TalentTree = new TalentTree(GetSelectedPresetTree());
                break;
            case TalentTreeType.LevelOneCareer:
                _PlayerModel.LevelOneCareerTalentTree = new CareerTalentTree(_GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].LevelOneCareerTalentTree);
                break;
            case TalentTreeType.LevelTwoCareer:
                _PlayerModel.LevelTwoCareerTalentTree = new CareerTalentTree(_GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].LevelTwoCareerTalentTree);
                break;
            case TalentTreeType.StarMap:
                _PlayerModel.StarMapTree = new StarMapTree(_GameCoreModel.GameSaveData.StarMap);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Adds points to the saved trees only. For the common tree, every preset receives the points,
    /// not just the selected one.
    /// </summary>
    public void AddTalentPoints(int points, TalentTreeType type)
    {
        switch (type)
        {
            case TalentTreeType.common:
                HeroSaveData heroSaveData = _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx];
                for (int i = 0; i < heroSaveData.PresetTalents.Count; i++)
                {
                    heroSaveData.PresetTalents[i].TalentTree.AddPoints(points);
                }
                break;
            case TalentTreeType.LevelOneCareer:
                _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].LevelOneCareerTalentTree.AddPoints(points);
                break;
            case TalentTreeType.LevelTwoCareer:
                _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].LevelTwoCareerTalentTree.AddPoints(points);
                break;
            case TalentTreeType.StarMap:
                _GameCoreModel.GameSaveData.StarMap.AddPoints(points);
                break;
            default:
                break;
        }

        this.SendEvent(new TalentTreeSetEvent(type));
    }
    #endregion

    #region Preset Talent Operation
    /// <summary>
    /// Makes sure a selected preset exists. With no presets, it creates one named from the
    /// localization table that wraps heroSaveData.TalentTree. An out-of-range selection index falls
    /// back to 0.
    /// </summary>
    public TalentTree GetSelectedPresetTree()
    {
        HeroSaveData heroSaveData = _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx];

        if (heroSaveData.PresetTalents == null || heroSaveData.PresetTalents.Count == 0)
        {
            heroSaveData.PresetTalents = new List<PresetTalent>() { new PresetTalent()
            { TreeName = new LocalizedString("GameInfoTable", "UnknownTree").GetLocalizedString(), TalentTree = heroSaveData.TalentTree } };

            heroSaveData.SelectPresetTreeIndex = 0;
        }

        if (heroSaveData.PresetTalents.Count > 0)
        {
            if (heroSaveData.SelectPresetTreeIndex < 0 || heroSaveData.SelectPresetTreeIndex >= heroSaveData.PresetTalents.Count)
            {
                heroSaveData.SelectPresetTreeIndex = 0;
            }
        }

        return heroSaveData.PresetTalents[heroSaveData.SelectPresetTreeIndex].TalentTree;
    }

    /// <summary>
    /// Stores the new spec in both the save and the model. For a level-one or level-two spec, it
    /// loads that career tree from the save, moves it to the spec's start node and commits it. A
    /// level-zero spec only changes the spec and raises the event.
    /// </summary>
    public void SwitchPlayerSpec(PlayerSpec spec)
    {
        HeroSaveData heroSaveData = _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx];
        int specLevel = GetSpecLevel(spec);
        heroSaveData.Career = spec;
        _PlayerModel.Spec = spec;
        if (specLevel == 1)
        {
            InitTalentTree(TalentTreeType.LevelOneCareer);

            _PlayerModel.LevelOneCareerTalentTree.SwitchPlayerSpec(GetPlayerSpecConfig(spec).StartNodeId, spec);

            SetTalentTree(TalentTreeType.LevelOneCareer);

            // Unlocks the first class-change achievement each time a level-one spec is chosen.
            SystemManager.instance.steamAchievement.SetAchievementUnlock(Achievement.ACHIEVEMENT_COMPLETE_1CHANGECLASS);
        }
        else if (specLevel == 2)
        {
            InitTalentTree(TalentTreeType.LevelTwoCareer);

            _PlayerModel.LevelTwoCareerTalentTree.SwitchPlayerSpec(GetPlayerSpecConfig(spec).StartNodeId, spec);

            SetTalentTree(TalentTreeType.LevelTwoCareer);

            SystemManager.instance.steamAchievement.SetAchievementUnlock(Achievement.ACHIEVEMENT_COMPLETE_2CHANGECLASS);

            CheckSteamSpecAchievement(spec);
        }
        this.SendEvent<SwitchPlayerSpecEvent>();
    }

    /// <summary>
    /// Unlocks the spec's max-level achievement only for a level-two spec in _SpecAchievemntDict
    /// whose hero is at exactly level 100.
    /// </summary>
    public void CheckSteamSpecAchievement(PlayerSpec spec)
    {
        Achievement achievement;
        if (GetSpecLevel(spec) != 2 || _SpecAchievemntDict.TryGetValue(spec, out achievement) == false)
        {
            return;
        }
        //Check Player Level
        HeroSaveData saveData = _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx];
        if (saveData.HeroLevel.CurLevel == 100)
        {
            SystemManager.instance.steamAchievement.SetAchievementUnlock(achievement);
        }
    }

    /// <summary>
    /// Derives the tier from the value modulo 7. Values 7, 8 and 9 give remainders 0, 1 and 2, so
    /// they are levels 0, 1 and 2.
    /// </summary>
    public int GetSpecLevel(PlayerSpec playerSpec)
    {
        if ((int)playerSpec % 7 == 0)
        {
            return 0;
        }
        else if ((int)playerSpec % 7 == 1 || (int)playerSpec % 7 == 4)
        {
            return 1;
        }
        else
        {
            return 2;
        }
    }

    public PlayerSpec GetPlayerSpec()
    {
        return _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].Career;
    }

    /// <summary>
    /// Rounds down to the block of seven, so 9 becomes 7 and 12 becomes 7.
    /// </summary>
    public PlayerSpec GetBaseSpec(PlayerSpec spec)
    {
        return (PlayerSpec)((int)spec / 7 * 7);
    }

    /// <summary>
    /// Maps a level-two spec to its level-one parent: remainders 2 and 3 go to base+1, and 5 and 6
    /// go to base+4. For example, 12 has base 7 and remainder 5, so it returns 11. Level-zero and
    /// level-one specs come back unchanged.
    /// </summary>
    public PlayerSpec GetLevelOneSpec(PlayerSpec spec)
    {
        int baseSpec = (int)GetBaseSpec(spec);

        int remainder = (int)spec % 7;
        if (remainder == 2 || remainder == 3)
        {
            return (PlayerSpec)(baseSpec + 1);
        }
        else if (remainder == 5 || remainder == 6)
        {
            return (PlayerSpec)(baseSpec + 4);
        }
        else
        {
            return spec;
        }
    }

    /// <summary>
    /// Switching is only allowed on the main screen. A level-one target needs career level 1
    /// unlocked and a current spec at level 0. A level-two target needs level 2 unlocked and a
    /// current level-one spec on the matching branch: remainder 1 leads to 2 or 3, and remainder 4
    /// leads to 5 or 6. A level-zero target is always refused.
    /// </summary>
    public bool CanSwitchToCareer(PlayerSpec targetPlayerSpec)
    {
        HeroSaveData heroSaveData = _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx];
        if (heroSaveData == null || GameCore.GameState.Value != GameStates.MainScreen)
        {
            return false;
        }
        PlayerSpec currentSpec = heroSaveData.Career;
        int secretRealmLevel = GetUnlockedMaxSpecLevel();

        bool canSwitch = false;

        int specLevel = GetSpecLevel(targetPlayerSpec);

        if (specLevel == 1)
        {
            canSwitch = (secretRealmLevel != 0) && (GetSpecLevel(currentSpec) == 0);
        }
        else if (specLevel == 2)
        {
            if (secretRealmLevel == 2 && GetSpecLevel(currentSpec) != 2)
            {
                int targetSpecRemainder = (int)targetPlayerSpec % 7;
                int currentSpecRemainder = (int)currentSpec % 7;

                canSwitch = (currentSpecRemainder == 1 && (targetSpecRemainder == 2 || targetSpecRemainder == 3)) ||
                  (currentSpecRemainder == 4 && (targetSpecRemainder == 5 || targetSpecRemainder == 6));
            }
            else
            {
                canSwitch = false;
            }
        }

        return canSwitch;
    }

    /// <summary>
    /// Turns the highest secret realm level cleared into a career tier: 0 gives 0, 1 to 3 give 1,
    /// and 4 or more give 2.
    /// </summary>
    public int GetUnlockedMaxSpecLevel()
    {
        int level = 0;

        int secretStoneLevel = _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].UnlockedMaxSecretRealmLevel;
        if (secretStoneLevel >= 4)
        {
            level = 2;
        }
        else if (secretStoneLevel >= 1)
        {
            level = 1;
        }
        else
        {
            level = 0;
        }
        return level;
    }


    /// <summary>
    /// Builds a reward tooltip. It lists each career level the realm would newly unlock, with the
    /// hint placed before the first one and separators between them, then adds a line for each
    /// non-zero point reward. With current tier 0 and unlockLevel 2, it lists levels 1 and 2. With
    /// current tier 2, the loop adds nothing.
    /// </summary>
    public string GetSecretRealmTalentRewardsString(SharedCurrencyType secretRealmStoneType)
    {
        string tooltipContent = "";

        this.GetSystem<BattleManageSystem>().GetSecretRealmRewardsInfo(secretRealmStoneType, out var unlockLevel, out var levelOnePoints, out var levelTwoPoints);

        int currentUnlockLevel = GetUnlockedMaxSpecLevel();

        for (int i = currentUnlockLevel + 1; i <= unlockLevel; i++)
        {
            if (i == currentUnlockLevel + 1)
            {
                tooltipContent += new LocalizedString("GameInfoTable", "UnlockCareerLevelHint").GetLocalizedString();
            }
            tooltipContent += new LocalizedString("GameInfoTable", "CareerLevel").GetLocalizedString(i);
            if (i != unlockLevel)
            {
                tooltipContent += "、";
            }
        }
        if (levelOnePoints > 0)
        {
            tooltipContent += $"\n{new LocalizedString("GameInfoTable", "GetLevelOneTalentPointsHint").GetLocalizedString() + levelOnePoints}";
        }
        if (levelTwoPoints > 0)
        {
            tooltipContent += $"\n{new LocalizedString("GameInfoTable", "GetLevelTwoTalentPointsHint").GetLocalizedString() + levelTwoPoints}";
        }

        return tooltipContent;
    }

    public void RefreshPetEquip()
    {
        Inventory petBattleInventory = this.GetSystem<ItemManageSystem>().GetInventory(InventoryType.PetBattle, 0);

        for (int i = 0; i < petBattleInventory.Slots.Length; i++)
        {
            // Slot i is available while i is at most the ExtraPet value. An ExtraPet of 1 opens
            // slots 0 and 1.
            petBattleInventory.Slots[i].IsAvaliable = i <= _PlayerModel.PlayerStats.GetStatsValue(StatsType.ExtraPet);
        }
    }

    /// <summary>
    /// Replaces the working common tree with a copy of the chosen preset and records the new
    /// selection index. The previous working tree is not committed first.
    /// </summary>
    public void LoadPresetTree(int selectIdx)
    {
        RemoveTalentStats();
        HeroSaveData heroSaveData = _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx];
        TalentTree selectTree = heroSaveData.PresetTalents[selectIdx].TalentTree;
        this.GetModel<PlayerModel>().TalentTree = new TalentTree(selectTree);
        heroSaveData.SelectPresetTreeIndex = selectIdx;
        AddTalentStats();
        this.GetSystem<SkillSystem>().CheckSkillInstanceAvailable();
        this.SendEvent(new TalentTreeSetEvent(TalentTreeType.common));
    }

    /// <summary>
    /// Decodes a shared tree and rejects it if its start node differs from the current tree's start
    /// node. It then keeps only what the current tree could afford, re-walking from the start node
    /// through the decoded unlocked set and charging one point per non-start node. The trimmed tree
    /// replaces the working tree and is committed through SetTalentTree.
    /// </summary>
    public bool ImportTalentTree(string code, out string errorMessage)
    {
        var decodedTree = TalentTreeSerializer.Decode(code, out errorMessage);
        if (decodedTree == null)
        {
            return false;
        }

        var currentTree = _PlayerModel.TalentTree;

        if (decodedTree.StartNodeID != currentTree.StartNodeID)
        {
            errorMessage = "ImportCareerDiff";
            return false;
        }

        int totalPoints = currentTree.TotalPoints;
        var allowed = new HashSet<int>(decodedTree.UnlockedNodeIDs);
        var accessible = new List<int>();
        var visited = new HashSet<int>();
        var stack = new Stack<int>();
        stack.Push(decodedTree.StartNodeID);

        int remainingPoints = totalPoints;

        // The start node is always accepted, and after that the walk stops once points run out.
        // With 2 points and a decoded chain S–A–B–C, it keeps S, A and B and drops C. If the start
        // node is not in the decoded set, nothing is kept.
        while (stack.Count > 0 && (accessible.Count == 0 || remainingPoints > 0))
        {
            int nodeId = stack.Pop();
            if (visited.Contains(nodeId) || !allowed.Contains(nodeId))
            {
                continue;
            }

            visited.Add(nodeId);
            accessible.Add(nodeId);

            if (nodeId != decodedTree.StartNodeID)
            {
                remainingPoints -= 1;
            }

            var node = GetTalentNodeConfig(nodeId);
            // Connections are pushed in reverse, so the first connection is popped and charged
            // first.
            for (int i = node.Connections.Count - 1; i >= 0; i--)
            {
                int nextId = node.Connections[i];
                if (visited.Contains(nextId) || !allowed.Contains(nextId))
                {
                    continue;
                }

                stack.Push(nextId);
            }
        }

        var accessibleSet = new HashSet<int>(accessible);
        var attributeRemovals = new List<int>();
        // Attribute picks for nodes dropped by the walk are removed, so no stats bonus is applied
        // for a node that is not unlocked.
        foreach (var attributeKey in decodedTree.AttributePicks.Keys)
        {
            if (!accessibleSet.Contains(attributeKey))
            {
                attributeRemovals.Add(attributeKey);
            }
        }
        foreach (var attributeKey in attributeRemovals)
        {
            decodedTree.AttributePicks.Remove(attributeKey);
        }

        decodedTree.UnlockedNodeIDs = accessible;
        // The start node is free, so points used equals the accepted node count minus one. For S,
        // A and B, that is 2.
        decodedTree.TotalPointsUsed = accessible.Count > 0 ? accessible.Count - 1 : 0;
        decodedTree.TotalPoints = totalPoints;

        _PlayerModel.TalentTree = decodedTree;
        SetTalentTree(TalentTreeType.common);

        errorMessage = null;
        return true;
    }
    #endregion
}
