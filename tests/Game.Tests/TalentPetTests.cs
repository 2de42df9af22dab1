/*
 * Tests for talent trees, the star map and pets that drive TalentTreeSystem, PetSystem and
 * ItemManageSystem, along with the game's commands and views, through the shared TestGame.Core.
 * Most tests start from NewHeroInMainScreen; pets come from HatchPet, the debug panel, or a
 * scripted run of the whole player. Tree tests learn a node, then export, revert, save or reload,
 * and check that the node survives. Pet tests check level, training, fusion and expedition results
 * in the hero's inventory and the save.
 */
using System;
using System.Linq;
using QFramework;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.StandIn;
using Xunit;

/// <summary>
/// Talents, career trees, the star map and pets through the game's own systems and views as
/// GameCore joins them: a share code imported, every career's tree opened from its spec and a node
/// learned in one, the star map unlocked and learned with the hero loading again, a pet from the
/// debug panel, a pet's skill branches in its detail, a pet trained, two pets fused into an egg, and an expedition's rewards claimed.
/// </summary>
public class TalentPetTests : GameTest
{
    /// <summary>
    /// These properties fetch their systems from TestGame.Core on every access, so they always
    /// match the architecture the current hero was created in.
    /// </summary>
    static IArchitecture Core => TestGame.Core;
    static TalentTreeSystem Talents => Core.GetSystem<TalentTreeSystem>();
    static PetSystem Pets => Core.GetSystem<PetSystem>();
    static ItemManageSystem Items => Core.GetSystem<ItemManageSystem>();

    static HeroSaveData NewHeroInMainScreen()
    {
        HeroSaveData hero = TestGame.NewHero();
        GameCore.GameState.Value = GameStates.MainScreen;
        return hero;
    }

    /// <summary>A ready egg hatched in the bag, as its right click does; returns the pet's slot.</summary>
    static int HatchPet(HeroSaveData hero)
    {
        var egg = (Egg)Items.GenerateItem(ItemDB.Egg);
        // Setting CurrentHatch to HatchThreshold makes the egg ready to hatch at once.
        egg.CurrentHatch = egg.HatchThreshold;
        Items.AddItem(egg, 1);
        // A snapshot of the bag's items taken before hatching lets the new pet be told apart from
        // pets already in the bag.
        var before = hero.Inventory.Slots.Select(s => s.Item).ToArray();
        Core.SendCommand(new HatchEggCommand(Array.FindIndex(hero.Inventory.Slots, s => s.Item == egg)));
        // Returns -1 if no new pet appears.
        return Array.FindIndex(hero.Inventory.Slots, s => s.Item is Pet && !before.Contains(s.Item));
    }

    [Fact]
    public void APetAtLevelFifteenShowsOnlyItsPassiveBranchUnlockedInItsDetail()
    {
        try
        {
            TestGame.PlayNewHero("TestManager.inputField=67", "Button@TestManager/GenerateItem", "key:I", "--seconds", "0.5");
            var bag = Core.SendQuery(new HeroSaveQuery()).Inventory.Slots;
            int slot = Array.FindIndex(bag, s => s.Item is Pet);
            var pet = (Pet)bag[slot].Item;
            // 50 * level^2 for each of levels 1 to 14.
            Pets.AddPetExp(pet, 50 * Enumerable.Range(1, 14).Sum(l => l * l));
            // 50 × (1² + … + 14²) = 50 × 1015 = 50750 exp, which lifts a new pet to level 15.
            Assert.Equal(15, pet.Level.CurLevel);

            PetInformationView.ShowPetInformation(slot, InventoryType.Inventory);

            var branches = PetInformationView.instance.PetSkillBranchViews;
            // At level 15 the detail lists the passive branch and then the active branch, and only
            // the passive one can be selected.
            Assert.Equal(new[] { PetSkillType.PassiveSkill, PetSkillType.ActiveSkill }, branches.Select(b => b.PetSkillType));
            Assert.Equal(new[] { true, false }, branches.Select(b => b.SelectedToggle.interactable));
        }
        finally { TestGame.QuitPlayer(); }
    }

    [Fact]
    public void ShareCodeImportTakesTheTreeItCodes()
    {
        NewHeroInMainScreen();
        Talents.AddTalentPoints(1, TalentTreeType.common);
        Talents.InitTalentTree(TalentTreeType.common);
        // One added point is spent on node 6, so exporting now encodes a tree with that node
        // learned.
        Talents.LearnTalent(6, TalentTreeType.common);
        string code = Core.GetModel<PlayerModel>().TalentTree.Export();
        Talents.RevertTalentTree(TalentTreeType.common);
        Assert.False(Talents.GetSelectedPresetTree().IsNodeUnlocked(6));

        Assert.True(Talents.ImportTalentTree(code, out _));
        // The import restores node 0 along with node 6 and uses up the one point.
        Assert.Equal(new[] { 0, 6 }, Talents.GetSelectedPresetTree().UnlockedNodeIDs);
        Assert.Equal(0, Talents.GetSelectedPresetTree().GetAvailablePoints());
    }

    [Fact]
    public void EveryCareerTreeOpensAndTheHerosLearnsANode()
    {
        NewHeroInMainScreen();
        // The debug panel's career unlock: a first secret realm's rewards (career points, level one).
        Core.GetModel<BattleStatsModel>().SecretRealmModeInfo.SecretRealmStoneType = SharedCurrencyType.SecretRealmStone_1;
        Core.GetSystem<BattleManageSystem>().ConcludeSecretRealmTalentRewards();
        // The stone type is cleared after the rewards are granted, so it does not stay set on the
        // shared model.
        Core.GetModel<BattleStatsModel>().SecretRealmModeInfo.SecretRealmStoneType = SharedCurrencyType.None;
        var manager = Make<SpecTreeViewManager>();
        // SpecInfo's preview opens the tree of any spec above a career's base.
        foreach (PlayerSpec spec in Enum.GetValues(typeof(PlayerSpec)))
            if ((int)spec % 7 != 0) manager.ShowSpecTreeView(spec, true);

        Talents.SwitchPlayerSpec(PlayerSpec.Berserker);
        manager.ShowSpecTreeView(PlayerSpec.Berserker, false);
        var view = manager.SpecTreeViewDict[PlayerSpec.Berserker].GetComponent<TalentTreeView>();
        Player.Frame(0f);
        // The view's node at index 1 must be the node right after the spec's start node.
        int start = Talents.GetPlayerSpecConfig(PlayerSpec.Berserker).StartNodeId;
        Assert.Equal(start + 1, view.TalentNodeViews[1].TalentID);
        // A left click with no EventSystem selects the node, and OnConfirm commits it to the saved
        // LevelOneCareer tree.
        view.TalentNodeViews[1].OnPointerClick(new PointerEventData(null) { button = PointerEventData.InputButton.Left });
        view.OnConfirm();
        Assert.True(Talents.GetSavedTalentTree(TalentTreeType.LevelOneCareer).IsNodeUnlocked(start + 1));
    }

    [Fact]
    public void StarMapUnlocksLearnsANodeAndTheHeroLoadsAgain()
    {
        NewHeroInMainScreen();
        // An abyss floor's star-map point (BattleManager), won before the star map is bought.
        Talents.AddTalentPoints(1, TalentTreeType.StarMap);
        Core.SendCommand(new GuildEntryUnlockCommand(GuildEntryUnlockType.StarMap));
        // The point won before the unlock is still available after the unlock command.
        Assert.Equal(1, Core.GetModel<PlayerModel>().StarMapTree.GetAvailablePoints());
        Talents.LearnTalent(2005, TalentTreeType.StarMap);
        // SetTalentTree commits the learned node before the save, and InitCharacterCommand then
        // rebuilds the hero from it.
        Talents.SetTalentTree(TalentTreeType.StarMap);
        Core.SendCommand(new SaveGameCommand());

        Core.SendCommand(new InitCharacterCommand());
        Assert.True(Core.GetModel<PlayerModel>().StarMapTree.IsNodeUnlocked(2005));
    }

    [Fact]
    public void DebugPanelPetIsSetUpAsAHatchedOne()
    {
        HeroSaveData hero = NewHeroInMainScreen();
        Make<TestManager>(t => t.inputField.text = ItemDB.Butterfly.ToString()).GenerateItem();
        var pet = (Pet)hero.Inventory.Slots.First(s => s.Item is Pet).Item;
        // A pet from the debug panel has a level and stats, the same as a hatched pet.
        Assert.True(pet.Level.CurLevel >= 1);
        Assert.NotNull(pet.PetStats);
    }

    [Fact]
    public void PetTrainedWithAFruitTakesTheChosenStat()
    {
        HeroSaveData hero = NewHeroInMainScreen();
        var pet = (Pet)hero.Inventory.Slots[HatchPet(hero)].Item;
        // Uses the third training material and the progress value defined for that same index.
        int fruit = PetCultivationRules.GetTrainingMaterialItemIds()[2];
        Items.AddItem(Items.GenerateItem(fruit), 1);
        Assert.True(Pets.AddPetTrainingProgress(pet, fruit, PetCultivationRules.GetTrainingMaterialProgressByIndex(2)));
        Assert.NotEmpty(Pets.GetOrCreateTrainingChoices(pet));
        Assert.True(Pets.ApplyTrainingChoice(pet, 0));
        Assert.Single(pet.AppliedTrainingChoices);
    }

    [Fact]
    public void TwoPetsFuseIntoAnEggOfTheirSpecies()
    {
        HeroSaveData hero = NewHeroInMainScreen();
        int first = HatchPet(hero), second = HatchPet(hero);
        // The parents' IDs are recorded first, because fusing removes both pets from the bag.
        int[] parents = { hero.Inventory.Slots[first].Item.ItemID, hero.Inventory.Slots[second].Item.ItemID };
        Pets.SetPet(0, first);
        Pets.SetPet(1, second);
        Assert.True(Pets.CanMergeEgg());
        Pets.MergeEgg();
        // The fused egg appears in the first slot of the MergedEgg inventory.
        var egg = (Egg)Items.GetInventory(InventoryType.MergedEgg, 0).Slots[0].Item;
        Assert.Equal(parents, egg.MergedParentPetIds);
        Assert.DoesNotContain(hero.Inventory.Slots, s => s.Item is Pet);
    }

    [Fact]
    public void ExpeditionRewardsGrowWithTheClockAndAreClaimed()
    {
        HeroSaveData hero = NewHeroInMainScreen();
        Assert.True(Pets.TryQuickMovePetExpedition(hero.Inventory.Slots[HatchPet(hero)]));
        // Passing explicit times instead of the clock makes the counts repeatable: 30 seconds in
        // yields 0, and 60 minutes yields 60.
        var start = new DateTime(2026, 1, 1, 12, 0, 0);
        Assert.True(Pets.StartPetExpedition(start));
        Assert.Equal(0, Pets.UpdatePetExpeditionRewards(start.AddSeconds(30)));
        Assert.Equal(60, Pets.UpdatePetExpeditionRewards(start.AddMinutes(60)));

        var save = Core.GetModel<GameCoreModel>().GameSaveData;
        // Gold is read before the claim, so any increase comes from the expedition's rewards.
        int gold = save.GetSharedCurrency(SharedCurrencyType.Gold);
        Assert.True(Pets.GetPetExpeditionRewards());
        Assert.True(save.GetSharedCurrency(SharedCurrencyType.Gold) > gold);
        Assert.Empty(save.PetExpeditionRewards);
        // The expedition is stopped at the same time its rewards were counted to.
        Pets.StopPetExpedition(start.AddMinutes(60));
    }
}
