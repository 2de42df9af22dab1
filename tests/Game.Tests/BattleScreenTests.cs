/*
 * Battle-screen behaviour is checked in two ways: the first three tests script a new hero through
 * the player (clicks, keys, typed text, with "--seconds" letting game time pass), while the rest
 * build the battle directly through the architecture's systems, commands and models and call the
 * battle code by hand. Every player-driven test calls QuitPlayer in a finally block, so the player
 * is shut however the test ends. The hand-built battles seed UnityEngine.Random before starting,
 * so the same enemies spawn on each run. Event handlers registered with On<T> record what the game
 * sends, and the assertions read those records.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using QFramework;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.StandIn;
using Xunit;
using static TestGame;

/// <summary>
/// The battle screen: a click on an enemy, a potion and its buff's tooltip, the idle panel's auto
/// repeat and its rule editor's affix search, a pet and a summon beside the hero (the pet in the DPS meter), and a buff's layers on
/// its effect object.
/// </summary>
public class BattleScreenTests : GameTest
{
    /// <summary>
    /// The architecture that every test here reads its models and systems from and sends its
    /// commands and queries to.
    /// </summary>
    readonly IArchitecture _Core = TestGame.Core;

    /// <summary>A new hero in the first story stage, then the inputs.</summary>
    static void PlayFirstStage(params string[] inputs) =>
        PlayNewHero(new[] { "PortalView.OnPointerClick", "StageOptionView#0.SetStage", "MainSceneManager.LoadBattleScene" }.Concat(inputs).ToArray());

    [Fact]
    public void AClickHitsTheEnemyAndQDrinksAPotionWhoseBuffShowsItsNameOnHover()
    {
        // The try/finally shuts the player even when an assertion fails.
        try
        {
            // The first wave is in; the hero's own attack has not landed yet.
            PlayFirstStage("--seconds", "1", "BattleUnitDisplay#1.UnitDisplay", "key:Q", "--seconds", "0.1", "BuffView.OnPointerEnter");

            var battle = UnityEngine.Object.FindObjectsByType<BattleManager>(FindObjectsSortMode.None).Single();
            // Single fails if more than one enemy is below max HP, which is why only one second is
            // played before the click, ahead of the hero's own attack landing.
            BattleUnit hit = battle.EnemyUnitDisplays.Select(d => d.GetUnitInstance()).Single(u => u != null && u.CurHp < u.UnitStats.MaxHP);
            SuperNumber click = _Core.GetModel<PlayerModel>().DPSStatisticsManager.GetSkillTotalDamage(SkillDB.ClickAttack);
            Assert.True(click > SuperNumber.Zero);
            // Current HP equal to max HP less the whole click total means the click was the only
            // damage this enemy took, and all of it was taken.
            Assert.Equal(hit.UnitStats.MaxHP - click, hit.CurHp);
            // The tooltip found is the one opened by hovering the potion's buff at the end of the
            // inputs.
            var tooltip = UnityEngine.Object.FindObjectsByType<BuffTooltip>(FindObjectsSortMode.None).Single();
            Assert.Equal("HpPotionBuff_Name", tooltip.BuffNameText.text);
        }
        finally { QuitPlayer(); }
    }

    [Fact]
    public void AutoRepeatTurnedOnInTheIdlePanelStartsTheAdventureAgainAfterItsEnd()
    {
        // Holds IsSuccess for each battle end seen, in order.
        var ends = new List<bool>();
        int restarts = 0;
        On<BattleFinishedEvent>(e => ends.Add(e.IsSuccess));
        // A reset counts as a restart only after an end has been seen, so the reset that starts
        // the first battle is left out.
        On<ResetBattleEvent>(e => { if (ends.Count > 0) restarts++; });
        try
        {
            // Adventure opened by the debug panel, its enemies at the lowest level.
            PlayNewHero("Button@UnlockedAllChallenges", "PortalView.OnPointerClick", "ToggleEntry@Mode1.Toggle",
                "Slider@MonsterLevel=3", "Button@EnterButton", "--seconds", "3", "SwitchBtn@IdleBtn.Button",
                "Toggle@AutoRepeatStage", "--seconds", "150");

            // The toggle's choice is read back from the hero's save data; then at least one battle
            // must have ended, and at least one reset must have followed an end, within the 150
            // seconds played.
            Assert.Equal(BattleEndOperation.AutoRepeat, _Core.SendQuery(new HeroSaveQuery()).IdleOptionInfo.BattleEndOperation);
            Assert.NotEmpty(ends);
            Assert.True(restarts > 0);
        }
        finally { QuitPlayer(); }
    }

    [Fact]
    public void AFragmentTypedIntoTheRuleEditorOffersTheMatchingAffixesAndThePickedOneIsTheRules()
    {
        // The affix id the finished rule must hold once "Life Regeneration" is picked.
        const int LifeRegen = 34;
        try
        {
            // The filter licence bought with the debug panel's gold, then in battle a helmet rule.
            PlayNewHero("TestManager.inputField=0", "TestManager.CountInputField=1000", "Button@GenerateItem",
                "Button@UnlockAllFunction", "--seconds", "1", "NPCView@Bar.OnPointerClick", "Button@GuildItemFilter",
                "ModalWindowPanel.Confirm", "key:Escape", "PortalView.OnPointerClick", "StageOptionView#0.SetStage",
                "MainSceneManager.LoadBattleScene", "--seconds", "2", "Button@IdleBtn", "Button@AdvancedFilterButton",
                "Button@AddRule", "Button@CategoryField/Value", "Button@ChoicePopup/Option#3", "Button@SubTypeField/Value",
                "Button@ChoicePopup/Option#1", "Button@AddAffixFilterButton", "type:TMP_InputField@AffixFilter0/AffixInput=LIFE",
                "--seconds", "0.1");

            // Suggestions are found by their button name among all buttons in the scene.
            var offered = UnityEngine.Object.FindObjectsByType<UnityEngine.UI.Button>(FindObjectsSortMode.None)
                .Where(b => b.name == "SuggestionOption").ToArray();
            // "LIFE" is expected to match both names, so the match ignores case; the order
            // asserted here is also the order the options must appear in.
            Assert.Equal(new[] { "Added Life", "Life Regeneration" }, offered.Select(b => b.GetComponentInChildren<TMPro.TextMeshProUGUI>().text));
            // By that order, index 1 is "Life Regeneration".
            offered[1].onClick.Invoke();

            var rule = _Core.SendQuery(new HeroSaveQuery()).IdleOptionInfo.FilterRules.Single();
            // The one rule must hold the picked affix's id first, then -1.
            Assert.Equal(new[] { LifeRegen, -1 }, rule.AffixFilterIds);
        }
        finally { QuitPlayer(); }
    }

    [Fact]
    public void ADeployedPetFightsBesideTheHeroAndItsHitsCountInTheDpsMeter()
    {
        TestGame.NewHero(0);
        var items = _Core.GetSystem<ItemManageSystem>();
        // The egg is generated, put in the bag, and hatched at the bag index where it landed.
        items.AddItem(items.GenerateItem(ItemDB.Egg), 1);
        _Core.SendCommand(new HatchEggCommand(Array.FindIndex(items.GetInventory(InventoryType.Inventory).Slots, s => s.Item is Egg)));
        // The pet dragged from the bag onto the first pet battle slot, as the bag's drop does.
        InventorySlot from = items.GetInventory(InventoryType.Inventory).Slots.First(s => s.Item is Pet);
        var pet = (Pet)from.Item;
        InventorySlot to = items.GetInventory(InventoryType.PetBattle).Slots[0];
        _Core.GetSystem<PetSystem>().SwitchDeployUnitType(from, to);
        items.SwapItem(from, to);
        _Core.GetSystem<PetSystem>().UpdateEquippedPet();
        // Seeded before the battle starts, so the same spawns come each run.
        UnityEngine.Random.InitState(3);
        _Core.GetModel<BattleStatsModel>().ChallengeType = ChallengeType.Story;
        _Core.SendCommand(new SetStoryChapterCommand(0));
        BattleUnit hero = TestGame.StartBattle();

        BattleUnit petUnit = _Core.GetModel<BattleStatsModel>().PlayerUnits.Single(u => u != null && u.UnitType == BattleUnitType.PlayerPet);
        Assert.Equal(pet.UnitId, petUnit.UnitId);
        BattleUnit enemy = _Core.GetModel<BattleStatsModel>().EnemyUnits.First(u => u != null);
        // The raised and refilled HP keeps either hit from killing the enemy, so both are recorded
        // in full.
        enemy.UnitStats.SetStatsValue(StatsType.MaxHP, (SuperNumber)1e12);
        enemy.CurHp = enemy.UnitStats.MaxHP;
        var bms = _Core.GetSystem<BattleManageSystem>();
        // A plain physical hit of the given value, with no element, and with all three flags
        // false.
        Damage Hit(double value) => new Damage(new HashSet<ElementDamageType>(), new[] { DamageType.Physical }, value, false, false, false);
        bms.SettleUnitDamage(hero, enemy, hero.BaseAttackSkills[0], Hit(100));
        bms.SettleUnitDamage(petUnit, enemy, petUnit.BaseAttackSkills[0], Hit(30));

        var dps = _Core.GetModel<PlayerModel>().DPSStatisticsManager;
        // 100 from the hero plus 30 from the pet gives 130, so the pet's damage counts in the
        // meter's current total.
        Assert.Equal(130.0, dps.GetCurTotalDamageDealt().ToDouble());
        // The two hits are summed over every skill record, whichever skill each was filed under.
        Assert.Equal(2, dps.GetCurrentSkillDamage().Values.Sum(r => r.HitCnt));
    }

    [Fact]
    public void TheHerosSummonSkillBringsItsUnitToFightOnTheHerosSide()
    {
        TestGame.NewHero(0);
        var items = _Core.GetSystem<ItemManageSystem>();
        // The one soul point the summon spends; the assertion below expects it used.
        items.ModifySharedCurrency(SharedCurrencyType.SoulPoint, 1); // a soul book picked up
        var stone = new SkillStone(items.GetItemConfig(ItemDB.SkillStone), 1);
        stone.skill.SkillID = SkillDB.SummonDevilDog; // the skill picked for the stone, as SkillPickEntry does
        items.AddItem(stone, 1, InventoryType.SkillEquip);
        // Equips the stone just placed in the skill bag's first slot.
        _Core.GetSystem<SkillSystem>().EquipSkill(0);
        UnityEngine.Random.InitState(5);
        _Core.GetModel<BattleStatsModel>().ChallengeType = ChallengeType.Story;
        _Core.SendCommand(new SetStoryChapterCommand(0));
        BattleUnit hero = TestGame.StartBattle();
        var bms = _Core.GetSystem<BattleManageSystem>();
        // The cast as BattleUnitDisplay resolves it once its bar fills, and its effect as
        // BattleManager's GenerateSkillEffect runs it.
        On<UnitCastSequenceEvent>(e => { if (e.SkillInstance.SkillID == SkillDB.SummonDevilDog) bms.CastSkill(e.Caster, e.Target, e.SkillInstance); });
        On<UnitCastEvent>(e =>
        {
            if (e.SkillInstance.SkillID != SkillDB.SummonDevilDog) return;
            _Core.GetSystem<SkillSystem>().GetSkillConfig(SkillDB.SummonDevilDog).EffectPrefab.GetComponent<SkillEffectView>()
                .Effects.OfType<SummonEffect>().Single().CastSkill(e.Caster, null, e.SkillInstance);
        });
        // Steps battle time 0.05 s a frame, up to 100 frames (5 s), stopping as soon as a summon
        // exists.
        for (int i = 0; i < 100 && _Core.GetModel<BattleStatsModel>().PlayerSummonedUnitAmount == 0; i++) bms.UpdateGameStatusPerFrame(0.05f);

        BattleUnit dog = _Core.GetModel<BattleStatsModel>().PlayerUnits.Single(u => u != null && u.UnitType == BattleUnitType.PlayerSummon);
        Assert.Equal(UnitDB.SummonDevilDog, dog.UnitId);
        Assert.Equal(1, _Core.GetModel<PlayerModel>().UsedSoulPoint);
        Assert.NotNull(dog.Target);
        // The dog must have taken an enemy slot as its target, so it fights on the hero's side.
        Assert.Equal(BattleUnitDisplayType.Enemy, dog.Target.BattlePosition.DisplayType);
    }

    [Fact]
    public void ABuffsEffectObjectShowsItsLayers()
    {
        TestGame.NewHero(0);
        _Core.GetModel<BattleStatsModel>().ChallengeType = ChallengeType.Story;
        _Core.SendCommand(new SetStoryChapterCommand(0));
        BattleUnit hero = TestGame.StartBattle();
        // The scene's DragDisplay keeps what the mouse is over, a buff icon among them.
        if (DragDisplay.instance == null) Make<DragDisplay>();
        // A slot display for the hero, with the EventTrigger its unit display needs, as the battle
        // scene has it.
        var display = Make<BattleUnitDisplay>(d =>
        {
            d.BattlePosition = hero.BattlePosition;
            d.UnitDisplay.gameObject.AddComponent<EventTrigger>();
        });
        // The view sits under the buffs manager, which sits under the hero's slot display.
        var buffs = Make<UnitBuffsManager>(m => m.Parent = display);
        var view = Make<BuffView>(v => v.Parent = buffs);
        // Runs one frame with no game time passing, so the new components are live before the buff
        // is added.
        Player.Frame(0f);
        var effect = new GameObject("PoisonEffect").AddComponent<BuffDisplay>();
        effect.BuffLayerText = effect.gameObject.AddComponent<TMPro.TextMeshProUGUI>();
        // The manager finds the effect object for the poison buff through this table, and the
        // layer count is written to its text.
        buffs.BuffEffects[BuffDB.PoisonBuff] = effect.gameObject;
        view.BuffId = BuffDB.PoisonBuff;

        // Adds three layers of poison, then runs one 0.1 s buff update so the display is
        // refreshed.
        _Core.GetSystem<BuffSystem>().AddBuff(hero, hero, BuffDB.PoisonBuff, layer: 3);
        _Core.GetSystem<BuffSystem>().UpdateBuffStatusPerFrame(0.1f);

        Assert.Equal("3", effect.BuffLayerText.text);
        UnityEngine.Object.DestroyImmediate(effect.gameObject);
    }
}
