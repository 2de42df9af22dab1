using System;
using System.Linq;
using QFramework;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Pets, quests and talents through the game's own commands, systems and views as GameCore joins
/// them: an egg hatched and its pet levelled, a bounty taken, advanced by kills, claimed,
/// abandoned and retaken, and a talent learned, undone and committed on the talent tree view.
/// </summary>
public class PetQuestTalentTests : GameTest
{
    static IArchitecture Core => TestGame.Core;
    /// <summary>A new hero, loaded and standing in the main screen as MainSceneManager leaves it.</summary>
    static HeroSaveData NewHeroInMainScreen()
    {
        HeroSaveData hero = TestGame.NewHero();
        GameCore.GameState.Value = GameStates.MainScreen;
        return hero;
    }

    /// <summary>An enemy dying in battle, as BattleManager hands it to KillEnemyCalculateCommand.</summary>
    static void Kill(BattleUnitType type, int unitId = 2)
    {
        var unit = new BattleUnit(unitId, type, 0, new UnitStats(), 1, PickTargetType.FrontFirst);
        Core.SendCommand(new KillEnemyCalculateCommand(unit));
    }

    static int FindSlot(Inventory inventory, Func<Item, bool> match)
    {
        for (int i = 0; i < inventory.Slots.Length; i++)
            if (inventory.Slots[i].Item != null && match(inventory.Slots[i].Item)) return i;
        return -1;
    }

    [Fact]
    public void EggHatchesAfterEnoughKillsIntoAPetThatLevelsByExp()
    {
        HeroSaveData hero = NewHeroInMainScreen();
        var items = Core.GetSystem<ItemManageSystem>();
        var pets = Core.GetSystem<PetSystem>();

        var egg = (Egg)items.GenerateItem(ItemDB.Egg);
        items.AddItem(egg, 1);
        int slot = FindSlot(hero.Inventory, i => i == egg);
        Assert.True(slot >= 0);
        Assert.InRange(egg.HatchThreshold, 50, 99);
        Assert.False(pets.CheckEggCanHatch(slot));

        // Kills feed the hatch value: 1 per enemy, 10 per boss, capped at the threshold.
        Kill(BattleUnitType.Enemy);
        Assert.Equal(1, egg.CurrentHatch);
        for (int k = 0; k < 10; k++) Kill(BattleUnitType.Boss);
        Assert.Equal(egg.HatchThreshold, egg.CurrentHatch);
        Assert.True(pets.CheckEggCanHatch(slot));

        // The bag's right click on a ready egg hatches it (InventorySlotView).
        Core.SendCommand(new HatchEggCommand(slot));
        Assert.DoesNotContain(hero.Inventory.Slots, s => s.Item == egg);
        int petSlot = FindSlot(hero.Inventory, i => i is Pet);
        Assert.True(petSlot >= 0);
        var pet = (Pet)hero.Inventory.Slots[petSlot].Item;
        var petConfig = (PetConfigSO)items.GetItemConfig(pet.ItemID);
        Assert.Contains(pet.ItemID, new[] { ItemDB.LittleDragon, ItemDB.IceElem, ItemDB.DemonEye, ItemDB.ThunderBird, ItemDB.Butterfly });
        Assert.Equal(petConfig.UnitId, pet.UnitId);
        Assert.Equal(egg.PetProperties, pet.PetProperties.Take(egg.PetProperties.Length));
        for (int i = 0; i < 6; i++)
            Assert.InRange(pet.PetStatsGrowthLevels[i], egg.PetStatsGrowthLevels[i], Math.Min(2, egg.PetStatsGrowthLevels[i] + 1));

        // Pet exp follows PetExpFormula (50 * level^2): one level at a time, several at once, none
        // from negative exp.
        int expEvents = 0;
        var unregister = Core.RegisterEvent<PetExpModifyEvent>(e => expEvents++);
        int level = pet.Level.CurLevel;
        Assert.Equal(50 * level * level, pet.Level.CurRequiedExp);
        pets.AddPetExp(pet, pet.Level.CurRequiedExp - 1);
        Assert.Equal(level, pet.Level.CurLevel);
        pets.AddPetExp(pet, 1);
        Assert.Equal((level + 1, 0), (pet.Level.CurLevel, pet.Level.CurExp));
        int twoLevels = 50 * (level + 1) * (level + 1) + 50 * (level + 2) * (level + 2);
        pets.AddPetExp(pet, twoLevels + 7);
        Assert.Equal((level + 3, 7), (pet.Level.CurLevel, pet.Level.CurExp));
        pets.AddPetExp(pet, -100);
        Assert.Equal((level + 3, 7), (pet.Level.CurLevel, pet.Level.CurExp));
        Assert.Equal(4, expEvents);
        unregister.UnRegister();
    }

    [Fact]
    public void BountyIsTakenAdvancedByItsKillsClaimedAndAbandonedThenRetaken()
    {
        HeroSaveData hero = NewHeroInMainScreen();
        var quests = Core.GetSystem<QuestSystem>();
        var saveData = Core.GetModel<GameCoreModel>().GameSaveData;

        // A common KillBoss bounty (target 10, no world difficulty needed) on the board.
        int q = -1;
        for (int tries = 0; q < 0 && tries < 200; tries++)
        {
            quests.RefreshQuests(QuestRefreshType.Normal);
            q = Array.FindIndex(hero.AvailableQuests, x => x.QuestType == QuestType.KillBoss && x.QualityType == QualityType.Normal);
        }
        Assert.True(q >= 0);
        Quest quest = hero.AvailableQuests[q];
        Assert.Equal(10, quest.QuestTargetThreshold);

        // Accept, as QuestEntryView.TrackQuest does.
        Assert.True(quests.TryTrackQuest(q));
        Assert.Equal(QuestStatus.Track, quest.QuestStatus);
        int t = Array.IndexOf(hero.TrackQuests, quest);
        Assert.True(t >= 0);

        // Kills of common enemies and other quest events don't advance a boss bounty.
        Kill(BattleUnitType.Enemy);
        quests.UpdateQuestProgress(QuestType.CompleteAdventure);
        Assert.Equal(0, quest.QuestCurrentAmount);

        // Claiming before it is done gives nothing and keeps it tracked.
        int goldBefore = saveData.GetSharedCurrency(SharedCurrencyType.Gold);
        Core.SendCommand(new CompleteQuestCommand(t));
        Assert.Same(quest, hero.TrackQuests[t]);
        Assert.Equal(goldBefore, saveData.GetSharedCurrency(SharedCurrencyType.Gold));

        for (int k = 0; k < 10; k++) Kill(BattleUnitType.Boss);
        Assert.Equal(10, quest.QuestCurrentAmount);
        Assert.True(quests.CheckQuestComplete(t));

        // Claim, as QuestTrackEntryView.CompleteQuest does: the slot empties and the gold reward is paid.
        int gold = Array.FindIndex(quest.RewardItems, i => i.ItemID == ItemDB.GoldStack);
        Assert.True(gold >= 0);
        Core.SendCommand(new CompleteQuestCommand(t));
        Assert.Null(hero.TrackQuests[t]);
        Assert.Equal(goldBefore + quest.RewardItemAmounts[gold], saveData.GetSharedCurrency(SharedCurrencyType.Gold));

        // Abandon another bounty (QuestTrackEntryView.AbandonQuest): it is offered again and can be retaken.
        int other = (q + 1) % hero.AvailableQuests.Length;
        Quest second = hero.AvailableQuests[other];
        Assert.True(quests.TryTrackQuest(other));
        int t2 = Array.IndexOf(hero.TrackQuests, second);
        quests.AbandonQuest(t2);
        Assert.DoesNotContain(second, hero.TrackQuests);
        Assert.Equal(QuestStatus.Avaliable, second.QuestStatus);
        Assert.True(quests.TryTrackQuest(other));
        Assert.Contains(second, hero.TrackQuests);
        Assert.Equal(QuestStatus.Track, second.QuestStatus);

        // Three tracked bounties fill the log; a fourth is refused.
        quests.RefreshQuests(QuestRefreshType.Normal);
        Assert.True(quests.TryTrackQuest(0));
        Assert.True(quests.TryTrackQuest(1));
        Assert.False(quests.TryTrackQuest(2));
        Assert.Equal(QuestStatus.Avaliable, hero.AvailableQuests[2].QuestStatus);
    }

    /// <summary>The common talent tree panel as the main scene holds it: one node view per node id, one line.</summary>
    static TalentTreeView BuildCommonTalentTreeView() => TestGame.Make<TalentTreeView>(view =>
    {
        view.currentTalentTreeType = TalentTreeType.common;
        var line = new GameObject("Line").AddComponent<ConnectLineView>();
        line.LineImg = line.gameObject.AddComponent<Image>();
        view.TalentConnectLines = new[] { line };
        int nodes = Core.GetModel<GameDBModel>().TalentDB.Nodes.Count;
        view.TalentNodeViews = new TalentNodeView[nodes];
        for (int id = 0; id < nodes; id++)
        {
            var node = new GameObject("Node" + id);
            node.transform.SetParent(view.transform);
            var nodeView = node.AddComponent<TalentNodeView>();
            nodeView.TalentID = id;
            nodeView.NodeDisplay = node.AddComponent<Image>();
            view.TalentNodeViews[id] = nodeView;
        }
    });

    static void Click(TalentTreeView view, int talentId, PointerEventData.InputButton button) =>
        view.TalentNodeViews[talentId].OnPointerClick(new PointerEventData(null) { button = button });

    [Fact]
    public void TalentIsLearnedUndoneAndCommittedOnTheTreeWithItsStatAndCost()
    {
        HeroSaveData hero = NewHeroInMainScreen();
        var playerModel = Core.GetModel<PlayerModel>();
        var saveData = Core.GetModel<GameCoreModel>().GameSaveData;
        var talents = Core.GetSystem<TalentTreeSystem>();
        // The warrior starts on node 0; 6 joins 0, 12 joins 6 only, 7 joins another class's start.
        const int start = 0, near = 6, beyond = 12, farOff = 7;
        StatsModifierConfig nearStat = talents.GetStatsModifierConfig(talents.GetTalentNodeConfig(near).StatsModifierID).statsModifierConfig[0];
        Assert.Equal((StatsType.MaxHP, ModifierType.Increase), (nearStat.AttributeType, nearStat.ModifierType));
        var view = BuildCommonTalentTreeView();
        Player.Frame(0f);

        // A new hero has no talent points: nothing can be learned.
        Click(view, near, PointerEventData.InputButton.Left);
        Assert.False(playerModel.TalentTree.IsNodeUnlocked(near));

        // Each hero level-up gives a common talent point (SystemManager), seen when the panel reopens.
        view.gameObject.SetActive(false);
        Core.SendCommand(new AddExpCommand(100 + 400));
        Assert.Equal(3, hero.HeroLevel.CurLevel);
        view.gameObject.SetActive(true);
        Assert.Equal(2, playerModel.TalentTree.GetAvailablePoints());

        // Only a node next to a learned one can be learned; it costs a point, and its stat counts
        // only once committed.
        SuperNumber baseHp = playerModel.PlayerStats.MaxHP;
        Click(view, farOff, PointerEventData.InputButton.Left);
        Click(view, beyond, PointerEventData.InputButton.Left);
        Assert.False(playerModel.TalentTree.IsNodeUnlocked(farOff) || playerModel.TalentTree.IsNodeUnlocked(beyond));
        Click(view, near, PointerEventData.InputButton.Left);
        Assert.True(playerModel.TalentTree.IsNodeUnlocked(near));
        Assert.Equal(1, playerModel.TalentTree.GetAvailablePoints());
        Assert.True(view.ConfirmPanel.activeSelf);
        Assert.Equal(baseHp, playerModel.PlayerStats.MaxHP);

        // Cancel goes back to the saved tree; new picks are then confirmed for free.
        view.OnCancel();
        Assert.False(playerModel.TalentTree.IsNodeUnlocked(near));
        Assert.Equal(2, playerModel.TalentTree.GetAvailablePoints());
        Click(view, near, PointerEventData.InputButton.Left);
        Click(view, beyond, PointerEventData.InputButton.Left);
        Assert.Equal(0, playerModel.TalentTree.GetAvailablePoints());
        int gold = saveData.GetSharedCurrency(SharedCurrencyType.Gold);
        view.OnConfirm();
        Assert.False(view.ConfirmPanel.activeSelf);
        Assert.Equal(new[] { start, near, beyond }, talents.GetSelectedPresetTree().UnlockedNodeIDs);
        Assert.Equal(gold, saveData.GetSharedCurrency(SharedCurrencyType.Gold));
        Assert.Equal(baseHp + (SuperNumber)nearStat.StandardValue, playerModel.PlayerStats.MaxHP);

        // The start node can't be undone. Undoing a node also undoes those it alone joined to the
        // start; undoing saved nodes costs level * 10 gold each, and nothing is saved until paid.
        Click(view, start, PointerEventData.InputButton.Right);
        Assert.True(playerModel.TalentTree.IsNodeUnlocked(start));
        Click(view, near, PointerEventData.InputButton.Right);
        Assert.False(playerModel.TalentTree.IsNodeUnlocked(near) || playerModel.TalentTree.IsNodeUnlocked(beyond));
        Assert.Equal(2, playerModel.TalentTree.GetAvailablePoints());
        Assert.Equal("60", view.GoldNeed.text);
        Core.GetSystem<ItemManageSystem>().ModifySharedCurrency(SharedCurrencyType.Gold, 59 - gold);
        view.OnConfirm();
        Assert.True(view.ConfirmPanel.activeSelf);
        Assert.Equal(59, saveData.GetSharedCurrency(SharedCurrencyType.Gold));
        Assert.Contains(near, talents.GetSelectedPresetTree().UnlockedNodeIDs);
        Core.GetSystem<ItemManageSystem>().ModifySharedCurrency(SharedCurrencyType.Gold, 41);
        view.OnConfirm();
        Assert.Equal(40, saveData.GetSharedCurrency(SharedCurrencyType.Gold));
        Assert.Equal(new[] { start }, talents.GetSelectedPresetTree().UnlockedNodeIDs);
        Assert.Equal(baseHp, playerModel.PlayerStats.MaxHP);
        UnityEngine.Object.Destroy(view.gameObject);
        Player.Frame(0f);
    }
}
