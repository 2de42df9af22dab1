/*
 * Exercises each raid mode through the shared test game. The constructor makes a fresh hero and
 * seeds Unity's random generator, and the fields keep the core, its battle system and its stats
 * model for every test to read. Each test sets ChallengeType and that mode's info on the model,
 * then either starts a battle or finishes one through a made BattleManager. It then checks the
 * enemies, the timers, the saved hero state or the end screen. Enemies filters the live units so
 * that empty and dead slots don't break the assertions.
 */
using System.Linq;
using QFramework;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

/// <summary>
/// The raid panel's modes: each mode's battle started as BattleManager starts it, on the waves,
/// units and buffs its data gives, and the secret realm's timed rounds.
/// </summary>
public class ModesTests : GameTest
{
    readonly IArchitecture _Core;
    readonly BattleManageSystem _Bms;
    readonly BattleStatsModel _Battle;

    public ModesTests()
    {
        TestGame.NewHero(0);
        _Core = TestGame.Core;
        _Bms = _Core.GetSystem<BattleManageSystem>();
        _Battle = _Core.GetModel<BattleStatsModel>();
        // Seeding with 1 makes the random spawns and rolls repeat on every run, so the level and
        // count assertions stay stable.
        UnityEngine.Random.InitState(1);
    }

    /// <summary>
    /// This skips null slots and dead units, and it is recomputed on each read, so it always shows
    /// the latest spawn.
    /// </summary>
    BattleUnit[] Enemies => _Battle.EnemyUnits.Where(u => u != null && u.IsAlive).ToArray();

    [Fact]
    public void EachModesBattleMeetsItsEnemies()
    {
        // Story past chapter 1: the stage after 1-5 is chapter 2's first, wave 5.
        _Battle.ChallengeType = ChallengeType.Story;
        _Battle.StoryModeInfo.CurrentStoryChapter = 1;
        _Battle.StoryModeInfo.CurrentStoryStage = 0;
        TestGame.StartBattle();
        Assert.Equal(6, Enemies[0].Level);

        // Abyss: its sticky curse on the hero, enemies of floor 1 (level 30 + floor).
        _Battle.ChallengeType = ChallengeType.Abyss;
        _Battle.ActiveAbyssEffectTypes.Add(AbyssEffectType.StickyBuff);
        Assert.True(TestGame.StartBattle().UnitBuffs.HasBuff(BuffDB.StickyBuff));
        Assert.All(Enemies, e => Assert.True(e.Level >= 31));
        // The curse is cleared so that it does not carry into the later modes' battles in this
        // same test.
        _Battle.ActiveAbyssEffectTypes.Clear();

        // Demonic abyss: each enemy comes with the demon gas.
        _Battle.ChallengeType = ChallengeType.DemonicAbyss;
        TestGame.StartBattle();
        Assert.All(Enemies, e => Assert.True(e.UnitBuffs.HasBuff(BuffDB.DemonGas)));

        // Massacre: a ticket's monster type picks the wave, its level the enemies'.
        _Battle.ChallengeType = ChallengeType.LimitTimeKill;
        var itemSystem = _Core.GetSystem<ItemManageSystem>();
        _Battle.MassarceTicket = new MassarceTicket((MassarceTicket)itemSystem.GenerateItem(ItemDB.MassarceTicket, 1, 7));
        TestGame.StartBattle();
        // The two lengths are equal only if every slot in the massacre wave holds a live enemy.
        Assert.Equal(_Battle.EnemyUnits.Length, Enemies.Length);

        // Boss mode: each head's boss has its ticket and comes at level 60 and up.
        _Battle.ChallengeType = ChallengeType.BossChanllenge;
        TestGame.StartBattle();
        foreach (int boss in new[] { UnitDB.GoblinKingZombie, UnitDB.WereWolfBoss, UnitDB.BossMummyKing, UnitDB.BossFireDragon, UnitDB.BossBoneDragon, UnitDB.FinalBoss_Body })
            Assert.NotEqual(SharedCurrencyType.None, _Bms.GetUnitConfig(boss).TicketItem.CurrencyType);
        // BossId is set before GenerateBossId runs, and the id that call returns is the one
        // spawned.
        _Battle.BossModeInfo.BossId = UnitDB.GoblinKingZombie;
        _Bms.SpawnBoss(_Bms.GenerateBossId());
        Assert.Equal(62, Enemies.Single().Level);
    }

    [Fact]
    public void SecretRealmSurviveRoundEndsWhenItsMinuteRunsOut()
    {
        _Battle.ChallengeType = ChallengeType.SecretRealm;
        _Battle.SecretRealmModeInfo.SecretRealmStoneType = SharedCurrencyType.SecretRealmStone_1;
        TestGame.StartBattle();
        GameCore.GameState.Value = GameStates.PrepareBattle;
        int ended = 0;
        // The handler is registered after StartBattle, so any round-end events raised while the
        // battle was starting are not counted.
        On<SecretRealmRoundEndEvent>(e => ended++);
        // What the choice's click and BattleManager's SecretRealmSelectedEvent handler do.
        _Core.SendCommand(new SelectSecretRealmChallengeCommand(SecretRealmChallengeType.Survive, new SecretRealmNegative(false, SkillDB.SecretRealmSuperDefense)));
        _Bms.InitSecretRealmEffect();
        Assert.NotEmpty(Enemies);

        // 59 one-second ticks leave the minute one second short, so no round has ended yet. The
        // 60th tick ends it, raising exactly one event and setting Round to 1.
        for (int i = 0; i < 59; i++) _Bms.UpdateAllBattleCountDownTimers(1f);
        Assert.Equal(0, ended);
        _Bms.UpdateAllBattleCountDownTimers(1f);
        Assert.Equal(1, ended);
        Assert.Equal(1, _Battle.SecretRealmModeInfo.Round);
    }

    [Fact]
    public void LeavingTheDemonicAbyssPutsBackThePickedDifficulty()
    {
        var battle = Make<BattleManager>();
        Make<ScreenSwitchManager>();
        Player.Frame(0f);
        // What MainSceneManager.LoadBattleScene does on entering it.
        _Battle.ChallengeType = ChallengeType.DemonicAbyss;
        // Torture is forced on entry. Returning to the city must restore the difficulty held
        // before, which the assertion expects to be Easy.
        _Core.GetSystem<ItemManageSystem>().ModifyWorldDifficulty(Difficulty.Torture);

        battle.ReturnCity();
        Assert.Equal(Difficulty.Easy, _Core.GetModel<PlayerModel>().WorldDifficulty);
    }

    [Fact]
    public void AnAbyssWinWithAutoNextOnEntersTheNextFloorForATicket()
    {
        var battle = Make<BattleManager>();
        Make<ScreenSwitchManager>();
        Player.Frame(0f);
        _Battle.ChallengeType = ChallengeType.Abyss;
        // The idle panel's auto next toggle, and a ticket for the next floor.
        _Bms.ModifyAutoNextStage(true);
        _Core.GetSystem<ItemManageSystem>().ModifySharedCurrency(SharedCurrencyType.AbyssTicket, 1);
        // The save is queried once and read again after the finish, so the assertions rely on it
        // reflecting the later floor change.
        HeroSaveData hero = _Core.SendQuery(new HeroSaveQuery());

        battle.BattleFinish(true);
        Assert.Equal(1, hero.SelectedAbyssFloor);
        // 200 frames of 0.05 s run 10 s of game time, enough for the delayed move to floor 2. The
        // single ticket is spent on that move, leaving 0.
        for (int i = 0; i < 200; i++) Player.Frame(0.05f);
        Assert.Equal(2, hero.SelectedAbyssFloor);
        Assert.Equal(0, _Core.SendQuery(new SharedCurrencyAmountQuery(SharedCurrencyType.AbyssTicket)));
    }

    [Fact]
    public void AMassacreOfAHundredKillsEndsAsAWinAndShowsItsFirstChestThoughTheHeroFalls()
    {
        // Chests start inactive, so activeSelf shows exactly which ones the finish turned on.
        GameObject Chest() { var chest = new GameObject("Chest"); chest.SetActive(false); return chest; }
        var battle = Make<BattleManager>(b => b.TreasureChests = new[] { Chest(), Chest(), Chest() });
        Player.Frame(0f);
        _Battle.ChallengeType = ChallengeType.LimitTimeKill;
        // 100 kills make the finish count as a win even though BattleFinish is passed false.
        _Battle.KilledEnemyAmount = 100;

        battle.BattleFinish(false);
        Assert.Equal("BattleEndSuccess", battle.EndText.text);
        Assert.True(battle.TreasureChests[0].activeSelf);
        Assert.False(battle.TreasureChests[1].activeSelf);
    }

    [Fact]
    public void OnlyAWonLastStageOfChapterTwoAtNormalUnlocksHard()
    {
        var battle = Make<BattleManager>();
        Make<ScreenSwitchManager>();
        Player.Frame(0f);
        _Battle.ChallengeType = ChallengeType.Story;
        _Battle.StoryModeInfo.CurrentStoryChapter = 2;
        _Battle.StoryModeInfo.CurrentStoryStage = 4;
        _Core.GetSystem<ItemManageSystem>().ModifyWorldDifficulty(Difficulty.Normal);
        HeroSaveData hero = _Core.SendQuery(new HeroSaveQuery());

        // A loss on this stage leaves Hard locked, and winning the same stage then unlocks it.
        battle.BattleFinish(false);
        Assert.False(hero.UnlockedDifficultyLevels[(int)Difficulty.Hard]);
        battle.BattleFinish(true);
        Assert.True(hero.UnlockedDifficultyLevels[(int)Difficulty.Hard]);
    }
}
