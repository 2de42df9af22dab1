/*
 * Decides, for each guidance topic, whether the hero has already done that step and, if not, which
 * on-screen element a guidance pointer should highlight. Panel maps a topic to its UI panel,
 * KnownCompleted reads saved hero state, and TryTarget scans live scene views to pick a target, an
 * optional drag source and a step index. Nothing is cached: every call re-reads models from
 * GameCore and re-finds views in the scene. All visibility checks go through
 * GuidanceView.Instance.Pointer, so without that view no target is ever found.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public static class GuidanceFirstSteps
{
    /// <summary>
    /// Re-fetched from GameCore on every access; nothing is held between calls.
    /// </summary>
    private static PlayerModel Player => GameCore.Interface.GetModel<PlayerModel>();
    private static ItemManageSystem Items => GameCore.Interface.GetSystem<ItemManageSystem>();
    /// <summary>
    /// Unity's FindObjectsByType without an inactive flag returns only active objects, and
    /// SortMode.None gives no fixed order, so each FirstOrDefault below picks an arbitrary match
    /// when several qualify.
    /// </summary>
    private static T[] Views<T>() where T : Object => Object.FindObjectsByType<T>(FindObjectsSortMode.None);
    /// <summary>
    /// False unless the component is active, sits on a RectTransform, and the guidance pointer
    /// reports that rect as visible; a missing GuidanceView or Pointer also yields false.
    /// </summary>
    private static bool Visible(Component c) => c != null && c.gameObject.activeInHierarchy && c.transform is RectTransform r && GuidanceView.Instance != null && GuidanceView.Instance.Pointer != null && GuidanceView.Instance.Pointer.Visible(r);
    private static bool Clickable(Selectable c) => Visible(c) && c.IsInteractable();
    /// <summary>
    /// Null for a null component or one whose transform is not a RectTransform, so callers can pass
    /// lookup results straight in.
    /// </summary>
    private static RectTransform Rect(Component c) => c == null ? null : c.transform as RectTransform;
    private static bool Open(UIPanelType panel) => Player.ActivePanelSet.Contains(panel);
    /// <summary>
    /// First player-inventory slot holding an available, unlocked, non-null item that satisfies
    /// match and shows its item display. The null check runs before match, so predicates may
    /// dereference s.Item freely.
    /// </summary>
    private static InventorySlotView Bag(System.Func<InventorySlot, bool> match) => Views<InventorySlotView>().FirstOrDefault(v => v.Parent != null && v.Parent.InventoryType == InventoryType.Inventory && v.GetInventorySlotInfo(v) is InventorySlot i && i.IsAvaliable && i.Item != null && !i.IsLocked && match(i) && Visible(v.ItemDisplay));
    /// <summary>
    /// Matches only persistent onClick listeners set up in the inspector; listeners added at
    /// runtime are not seen, so such a button is never found here.
    /// </summary>
    private static Button ActionButton(Component root, string method) => root == null ? null : root.GetComponentsInChildren<Button>().FirstOrDefault(b => Clickable(b) && Enumerable.Range(0, b.onClick.GetPersistentEventCount()).Any(i => b.onClick.GetPersistentMethodName(i) == method));

    /// <summary>
    /// Topics with no entry, including every inventory topic, fall back to the Inventory panel.
    /// </summary>
    public static UIPanelType Panel(GuidanceTopic topic) => topic switch
    {
        GuidanceTopic.EggBuy or GuidanceTopic.FusionCollect => UIPanelType.PetShop,
        GuidanceTopic.BlackMarketBuy => UIPanelType.BlackMarket,
        GuidanceTopic.DifficultySelect => UIPanelType.DifficultySelect,
        GuidanceTopic.StoryStageSelect or GuidanceTopic.StoryChapterSelect or GuidanceTopic.AbyssFloorSelect or GuidanceTopic.BossSelect => UIPanelType.RaidEnter,
        GuidanceTopic.TalentPoint or GuidanceTopic.CareerTalent => UIPanelType.TalentTree,
        GuidanceTopic.WarehouseStore => UIPanelType.Chest,
        GuidanceTopic.QuestAccept => UIPanelType.QuestBoard,
        GuidanceTopic.QuestClaim or GuidanceTopic.MissionClaim => UIPanelType.QuestBoard,
        GuidanceTopic.PetExpedition => UIPanelType.PetExpedition,
        _ => UIPanelType.Inventory,
    };

    /// <summary>
    /// False when there is no hero and for any topic not listed below.
    /// </summary>
    public static bool KnownCompleted(GuidanceTopic topic)
    {
        var hero = GuidanceRules.Hero;
        if (hero == null) return false;
        switch (topic)
        {
            case GuidanceTopic.EggBuy:
            case GuidanceTopic.BlackMarketBuy:
                var mission = GuidanceRules.RequiredMission(topic);
                // Uses the mission enum's ordering: done if the current mission lies past the
                // required one, or is that one and is complete.
                return hero.CurrentMission != null && (hero.CurrentMission.MissionEnum > mission!.Value || (hero.CurrentMission.MissionEnum == mission && hero.CurrentMission.IsMissionComplete));
            // Counts as done once any talent preset has spent at least one point.
            case GuidanceTopic.TalentPoint: return hero.PresetTalents != null && hero.PresetTalents.Any(p => p.TalentTree != null && p.TalentTree.TotalPointsUsed > 0);
            case GuidanceTopic.CareerTalent: return (hero.LevelOneCareerTalentTree?.TotalPointsUsed ?? 0) > 0 || (hero.LevelTwoCareerTalentTree?.TotalPointsUsed ?? 0) > 0;
            case GuidanceTopic.EquipmentEquip: return hero.EquippedInventory.Slots.Any(s => s.Item is Equipment);
            case GuidanceTopic.PotionEquip: return hero.PotionInventory.Slots.Any(s => s.Item is Potion);
            case GuidanceTopic.ItemLock: return hero.Inventory.Slots.Any(s => s.Item != null && s.Item.IsLocked);
            case GuidanceTopic.QuestAccept: return hero.TrackQuests.Any(q => q != null);
            // Counts as done only while an expedition is running.
            case GuidanceTopic.PetExpedition: return GameCore.Interface.GetModel<GameCoreModel>().GameSaveData.IsPetExpeditionActive;
            default: return false;
        }
    }

    /// <summary>
    /// Returns true with a visible target rect; source is set only for drag topics (equip,
    /// warehouse, pet expedition), and step tells the caller which sub-step of a multi-step topic
    /// is shown.
    /// </summary>
    public static bool TryTarget(GuidanceTopic topic, out RectTransform source, out RectTransform target, out int step)
    {
        // Reset first so every early return leaves null targets and step 0.
        source = target = null; step = 0;
        var hero = GuidanceRules.Hero;
        // Guidance is suspended outside the main screen and during right-click crafting or batch
        // selection.
        if (hero == null || GameCore.GameState.Value != GameStates.MainScreen || Player.IsRightClickCraft || InventoryBatchView.IsSelecting) return false;
        // Hatch and inspect topics need the inventory open, expedition needs its panel, and
        // difficulty needs its panel or no panel at all so the main-screen statue can be targeted.
        if (topic is GuidanceTopic.EggHatch or GuidanceTopic.PetInspect or GuidanceTopic.CloakInspect or GuidanceTopic.TrinketInspect ? !Open(UIPanelType.Inventory) : topic == GuidanceTopic.PetExpedition ? !Open(UIPanelType.PetExpedition) : topic == GuidanceTopic.DifficultySelect ? !(Open(UIPanelType.DifficultySelect) || Player.ActivePanelSet.Count == 0) : false) return false;
        if (InventorySplitView.Instance != null && InventorySplitView.Instance.Panel.activeInHierarchy) return false;
        // Split, pet detail, cloak and trinket overlays cover the UI, so no target is offered
        // while any is showing.
        if (Open(UIPanelType.PetDetail) || (CloakView.Instance != null && CloakView.Instance.gameObject.activeInHierarchy) || (TrinketView.Instance != null && TrinketView.Instance.gameObject.activeInHierarchy)) return false;
        // Only topics that point at character-panel buttons look it up.
        var character = topic is GuidanceTopic.TalentPoint or GuidanceTopic.EquipmentEquip or GuidanceTopic.PotionEquip or GuidanceTopic.InventorySort ? Views<PlayerCorePanel>().FirstOrDefault() : null;
        var quest = hero.CurrentMission; var battle = GameCore.Interface.GetModel<BattleStatsModel>(); var slot = (InventorySlotView)null;
        switch (topic)
        {
            case GuidanceTopic.EggBuy:
                // An egg qualifies only if gold covers its price and one copy fits in the player
                // inventory.
                slot = Views<InventorySlotView>().FirstOrDefault(v => v.Parent != null && v.Parent.InventoryType == InventoryType.PetShop && Visible(v.ItemDisplay) && v.GetInventorySlotInfo(v) is InventorySlot i && i.Item is Egg && GameCore.Interface.GetModel<GameCoreModel>().GameSaveData.GetSharedCurrency(SharedCurrencyType.Gold) >= i.Item.Price && Items.CheckItemCanAddToInventory(i.Item.ItemID, 1, InventoryType.Inventory)); break;
            case GuidanceTopic.FusionCollect:
                slot = Views<MergedEggSlotView>().FirstOrDefault(v => Visible(v.ItemDisplay) && v.GetInventorySlotInfo(v)?.Item is Egg e && Items.CheckItemCanAddToInventory(e.ItemID, 1, InventoryType.Inventory)); break;
            case GuidanceTopic.BlackMarketBuy:
                // Needs at least one free inventory slot; points at the first affordable entry.
                if (hero.Inventory.Slots.Any(s => s.IsAvaliable && s.Item == null)) target = Rect(Views<BlackMarketEntryView>().FirstOrDefault(v => Visible(v) && GameCore.Interface.GetModel<GameCoreModel>().GameSaveData.GetSharedCurrency(SharedCurrencyType.Gold) >= v.Price)); break;
            case GuidanceTopic.StoryStageSelect or GuidanceTopic.StoryChapterSelect:
                // Quest TargetNumber encodes chapter and stage: e.g. 12 gives chapter 12 / 5 = 2
                // and stage 12 % 5 = 2. Chapter is fixed before stage; the step numbering swaps so
                // each topic reports its own action as step 0.
                var story = Views<StoryModeView>().FirstOrDefault(); if (story != null && quest != null && quest.QuestType == QuestType.CompleteStory && !quest.IsMissionComplete)
                { if (battle.StoryModeInfo.CurrentStoryChapter != quest.TargetNumber / 5) { if (Clickable(story.ChapterDropDown)) target = Rect(story.ChapterDropDown); step = topic == GuidanceTopic.StoryChapterSelect ? 0 : 1; } else if (battle.StoryModeInfo.CurrentStoryStage != quest.TargetNumber % 5) { target = Rect(story.StageOptionViews.FirstOrDefault(v => v.OptionIndex == quest.TargetNumber % 5 && Visible(v) && !v.LockedImage.gameObject.activeInHierarchy)); step = topic == GuidanceTopic.StoryChapterSelect ? 1 : 0; } } break;
            // Step 0 is the statue anchor named "GuidanceTarget" on the empty main screen, step 1
            // the required difficulty entry, step 2 the confirm button once that entry is
            // selected. Applies only when the required level is unlocked and the index fits both
            // arrays.
            case GuidanceTopic.DifficultySelect:
                if (quest != null && !quest.IsMissionComplete && hero.SelectedDifficulty < quest.ReqWorldDifficult)
                { int r = (int)quest.ReqWorldDifficult; if (r >= 0 && r < hero.UnlockedDifficultyLevels.Length && hero.UnlockedDifficultyLevels[r])
                    { var manage = Views<DifficultManageView>().FirstOrDefault(); if (manage == null) { if (Player.ActivePanelSet.Count == 0) { var main = Views<MainSceneManager>().FirstOrDefault()?.StatueView; target = main == null ? null : main.transform.Find("GuidanceTarget") as RectTransform; } } else if (r < manage.DifficultEntries.Length)
                            if (manage.SelectDifficulty == quest.ReqWorldDifficult) { target = Rect(ActionButton(manage, "ConfirmPickDifficulty")); step = 2; } else { target = Rect(manage.DifficultEntries[r]); step = 1; } } } break;
            case GuidanceTopic.AbyssFloorSelect:
                // Targets the layer input of the non-demon abyss view while an abyss quest is
                // open.
                var abyss = Views<AbyssModeView>().FirstOrDefault(v => !v.IsDemonAbyss); if (abyss != null && quest != null && quest.QuestType == QuestType.CompleteAbyss && !quest.IsMissionComplete && Clickable(abyss.AbyssLayerInputField)) target = Rect(abyss.AbyssLayerInputField); break;
            case GuidanceTopic.BossSelect:
                var raid = Views<BossModeView>().FirstOrDefault();
                if (raid != null && quest != null && quest.QuestType == QuestType.KillTargetBoss && !quest.IsMissionComplete)
                {
                    // The final boss body maps to the last head; any other boss target uses the
                    // first.
                    int h = quest.TargetNumber == UnitDB.FinalBoss_Body ? raid.BossHeads.Length - 1 : 0;
                    if (h >= 0 && Clickable(raid.BossHeads[h].Toggle)) target = Rect(raid.BossHeads[h]);
                }
                break;
            // TalentPoint with the tree closed points at the character panel's talent button, but
            // only when no panel is open and the selected preset has points to spend.
            case GuidanceTopic.TalentPoint or GuidanceTopic.CareerTalent:
                bool common = topic == GuidanceTopic.TalentPoint; var talents = GameCore.Interface.GetSystem<TalentTreeSystem>();
                if (common && !Open(UIPanelType.TalentTree))
                { if (common && Player.ActivePanelSet.Count == 0 && talents.GetSelectedPresetTree().HasAvailablePoints() && character != null && Clickable(character.TalentBtn.Button)) target = Rect(character.TalentBtn); }
                else
                {
                    // Non-preview trees of the topic's kind: the common tree for TalentPoint,
                    // either career tree otherwise.
                    var trees = Views<TalentTreeView>().Where(t => !t.IsPreview && (common ? t.currentTalentTreeType == TalentTreeType.common : t.currentTalentTreeType == TalentTreeType.LevelOneCareer || t.currentTalentTreeType == TalentTreeType.LevelTwoCareer)).ToArray();
                    // With no career tree shown, points at the common tree's spec buttons,
                    // preferring level one when it has points.
                    if (!common && trees.Length == 0)
                    { var tab = Views<TalentTreeView>().FirstOrDefault(t => !t.IsPreview && t.currentTalentTreeType == TalentTreeType.common); if (tab != null)
                        { if ((hero.LevelOneCareerTalentTree?.HasAvailablePoints() ?? false) && Clickable(tab.LevelOneSpecTalentTreeButton)) target = Rect(tab.LevelOneSpecTalentTreeButton); else if ((hero.LevelTwoCareerTalentTree?.HasAvailablePoints() ?? false) && Clickable(tab.LevelTwoSpecTalentTreeButton)) target = Rect(tab.LevelTwoSpecTalentTreeButton); } }
                    else
                    {
                        // Priority is a pending attribute pick (step 3), then a confirm button
                        // (step 2), then the first visible node that is locked, has points
                        // available and passes CanUnlockTalent (step 1).
                        var attribute = Views<AttributePick>().FirstOrDefault(p => Visible(p) && p.Parent != null && trees.Any(t => t.TalentNodeViews != null && t.TalentNodeViews.Contains(p.Parent))); if (attribute != null) { target = Rect(attribute); step = 3; }
                        else { var confirm = trees.Select(t => ActionButton(t.ConfirmPanel != null ? t.ConfirmPanel.transform : null, "OnConfirm")).FirstOrDefault(b => b != null); if (confirm != null) { target = Rect(confirm); step = 2; }
                            else { var node = trees.SelectMany(t => t.TalentNodeViews ?? System.Array.Empty<TalentNodeView>()).FirstOrDefault(n => n != null && Visible(n) && !talents.GetTalentTree(n.talentTreeType).IsNodeUnlocked(n.TalentID) && talents.GetTalentTree(n.talentTreeType).HasAvailablePoints() && talents.CanUnlockTalent(talents.GetTalentNodeConfig(n.TalentID), talents.GetTalentTree(n.talentTreeType))); target = Rect(node); step = 1; } } }
                } break;
            case GuidanceTopic.EquipmentEquip or GuidanceTopic.PotionEquip:
                // Unlocked equipment whose potion-ness equals the topic's and that has an
                // available equip slot accepting it.
                bool potion = topic == GuidanceTopic.PotionEquip; System.Func<InventorySlot, bool> wearable = s => !s.Item.IsLocked && s.Item is Equipment e && e is Potion == potion && Items.GetEquipedSlot(e) is EquipmentSlot es && es.IsAvaliable && Items.CanEquipToSlot(es, e);
                // With the inventory closed, step 0 points at the bag button when no panel is open
                // and some inventory item is wearable.
                if (!Open(UIPanelType.Inventory)) { if (Player.ActivePanelSet.Count == 0 && hero.Inventory.Slots.Any(s => s.Item != null && wearable(s)) && character != null && Clickable(character.BagBtn.Button)) target = Rect(character.BagBtn); break; }
                // Step 1 drags the item display onto the equip slot view whose inventory type and
                // actual index match the computed slot; it returns directly because that slot was
                // already checked for visibility.
                slot = Bag(wearable); step = 1; if (slot != null) { var key = Items.GetEquipedSlot((Equipment)slot.GetInventorySlotInfo(slot).Item); source = ((Graphic)slot.ItemDisplay).rectTransform; target = Rect(Views<InventorySlotView>().FirstOrDefault(v => v.Parent != null && v.Parent.InventoryType == key.InventoryType && v.GetActualSlotIdx() == key.SlotIdx && Visible(v))); } return target != null;
            case GuidanceTopic.ItemLock:
                if (Open(UIPanelType.Inventory)) slot = Bag(s => !s.Item.IsLocked); break;
            case GuidanceTopic.StackSplit:
                // Splitting needs a stack of more than one.
                if (Open(UIPanelType.Inventory)) slot = Bag(s => !s.Item.IsLocked && s.Amount > 1); break;
            case GuidanceTopic.InventorySearch or GuidanceTopic.InventoryFilter:
                var search = Views<InventorySearchView>().FirstOrDefault(v => v.Inventory != null && v.Inventory.InventoryType == InventoryType.Inventory);
                // Offered only with at least 8 items; search only while the field is empty, filter
                // only while the dropdown is on its first option.
                if (search != null && hero.Inventory.ItemCount >= 8) { if (topic == GuidanceTopic.InventorySearch && string.IsNullOrEmpty(search.Search.text) && Clickable(search.Search)) target = Rect(search.Search); if (topic == GuidanceTopic.InventoryFilter && search.TypeFilter.value == 0 && Clickable(search.TypeFilter)) target = Rect(search.TypeFilter); } break;
            case GuidanceTopic.InventorySort:
                // The AutoSort button is sought under the character panel.
                if (Open(UIPanelType.Inventory) && hero.Inventory.ItemCount >= 8) target = Rect(ActionButton(character, "AutoSort")); break;
            case GuidanceTopic.WarehouseStore:
                // Gem and stone repositories are excluded; the drag goes to the first empty
                // repository slot and returns without the final check.
                if (Open(UIPanelType.Chest) && !Player.IsOnGemRepository && !Player.IsOnStoneRepository)
                { slot = Bag(s => !s.Item.IsLocked); var destination = Views<InventorySlotView>().FirstOrDefault(v => v.Parent != null && v.Parent.InventoryType == InventoryType.Repository && Visible(v) && v.GetInventorySlotInfo(v) is InventorySlot i && i.IsAvaliable && i.Item == null);
                    if (slot != null && destination != null) { source = ((Graphic)slot.ItemDisplay).rectTransform; target = Rect(destination); } return target != null; } break;
            // Only eggs whose hatch progress has reached their threshold.
            case GuidanceTopic.EggHatch: slot = Bag(s => !s.Item.IsLocked && s.Item is Egg e && e.CurrentHatch >= e.HatchThreshold); break;
            case GuidanceTopic.PetInspect: slot = Bag(s => s.Item is Pet); break;
            case GuidanceTopic.CloakInspect: slot = Bag(s => s.Item is Cloak); break;
            case GuidanceTopic.TrinketInspect: slot = Bag(s => s.Item is Equipment e && e.EquipmentType == EquipmentType.Trinket); break;
            // Only while a tracking slot is empty (a null entry).
            case GuidanceTopic.QuestAccept: if (hero.TrackQuests.Any(q => q == null)) target = Rect(Views<QuestEntryView>().Select(q => q.QuestAcceptButton).FirstOrDefault(Clickable)); break;
            // MissionEntryView derives from QuestTrackEntryView, so it is filtered out to keep
            // missions for MissionClaim.
            case GuidanceTopic.QuestClaim: target = Rect(Views<QuestTrackEntryView>().Where(q => q is not MissionEntryView).Select(q => q.CompleteButton).FirstOrDefault(Clickable)); break;
            case GuidanceTopic.MissionClaim: target = Rect(Views<MissionEntryView>().Select(q => q.CompleteButton).FirstOrDefault(Clickable)); break;
            case GuidanceTopic.PetExpedition:
                var panel = Views<PetExpeditionView>().FirstOrDefault();
                if (panel != null && !GameCore.Interface.GetModel<GameCoreModel>().GameSaveData.IsPetExpeditionActive)
                {
                    // If expedition slot 0's inventory already holds a pet, step 1 points at the
                    // start button; otherwise step 0 drags an unlocked pet to an empty expedition
                    // slot.
                    if (Items.GetInventory(InventoryType.PetExpedition, 0).Slots.Any(s => s.Item is Pet)) { step = 1; if (Clickable(panel.StartExpeditionButton)) target = Rect(panel.StartExpeditionButton); }
                    else { slot = Bag(s => s.Item is Pet && !s.Item.IsLocked); var empty = Views<InventorySlotView>().FirstOrDefault(v => v.Parent != null && v.Parent.InventoryType == InventoryType.PetExpedition && Visible(v) && v.GetInventorySlotInfo(v) is InventorySlot s && s.IsAvaliable && s.Item == null);
                        if (slot != null && empty != null) { source = ((Graphic)slot.ItemDisplay).rectTransform; target = Rect(empty); } return target != null; }
                } break;
        }
        // Slot-based topics point at the slot's item display, and the target must pass the
        // visibility check.
        if (slot != null) target = ((Graphic)slot.ItemDisplay).rectTransform; return target != null && Visible(target);
    }
}
