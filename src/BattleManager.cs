/*
 * Runs the presentation side of a battle scene: it subscribes to events from the battle, buff,
 * skill and quest systems and turns them into unit displays, pooled skill effects, projectiles,
 * loot drops and progress widgets. Update advances the battle and buff systems every frame. Start
 * wires everything up and then calls InitPlayerUnits and InitSoulSkill once handlers exist. Casts
 * go from CastSkillEffect, which sets the repeat count, into GenerateSkillEffect, which applies
 * multipliers and spawns visuals per target. BattleFinish records per-mode progress, and
 * DealWithBattleEndOperation shows manual buttons or arms a countdown into RepeatStage or
 * EnterNextStage, both ending in ReEnterBattle.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DamageNumbersPro;
using DG.Tweening;
using QFramework;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;
using TMPro;

public class BattleManager : MonoBehaviour, IController
{
    /// <summary>
    /// Three seconds, reused beyond wave timing: it is the wave-bar maximum for Story,
    /// LimitTimeKill and Survive realms, the delay between the boss alert and the boss spawning,
    /// and the auto-enter countdown length.
    /// </summary>
    public const float STORYWAVEINTERVAL = 3.0f;
    public const float BATTLEENDINTERVAL = 5.0f;
    /// <summary>
    /// Wave-bar maximum for Abyss and DemonicAbyss. ABYSSMAXPROGRESS below is the progress-slider
    /// maximum for Adventure, Abyss and DemonicAbyss.
    /// </summary>
    public const float ABYSSWAVEINTERVAL = 5.0f/*秒*/;
    public const float ABYSSMAXPROGRESS = 10000.0f/*点*/;
    /// <summary>
    /// Progress-slider maximum used only when a secret realm round is a Massacre round.
    /// </summary>
    public const float SECRETREALMPROGRESS = 50.0f/*点*/;
    public BattleUnitDisplay[] PlayerUnitDisplays;
    public BattleUnitDisplay[] EnemyUnitDisplays;
    public BattleUnitDisplay DummyUnitDisplays;
    public ProgressBar EnemySpawnTimerBar;
    public Slider BattleProgress;
    public GameObject StoryModeUI;
    public Slider StoryBattleProgress;
    public GameObject DropItemPrefab;
    public GameObject PlayerPrefab;
    public Button NextStageButton;
    public Animator BossBattleBtnAnim;
    public Button RepeatStageButton;
    public GameObject[] TreasureChests;
    public TextMeshProUGUI CountDownText;
    public GameObject ReturnHint;
    public Slider AbyssModeCountDownSlider;
    public Slider AbyssModeProgressSlider;
    public AbyssEffectSlotView[] AbyssEffectSlots;
    public SwitchBtn IdleBtn;
    public GameObject IdlePanel;
    public GameObject EnemySpawnEffect;
    public GameObject BattleEndObject;
    public TextMeshProUGUI EndText;
    public GameObject SecretRealmTreasure;
    public SecretRealmSelectionView[] SecretRealmSelectionViews;
    public GameObject TreasureIconsRoot;
    public Image[] TreasureIcons;
    /// <summary>
    /// Pool of spawn flashes for enemy and dummy units. The factory instantiates a new copy of
    /// EnemySpawnEffect and recycling only deactivates it, so recycled copies are reused rather
    /// than destroyed.
    /// </summary>
    public SimpleObjectPool<GameObject> EnemySpawnEffectPool;

    public TextMeshProUGUI AdventureTimer;

    [Header("Boss提示信息")]
    public GameObject BossAlert;
    public SpriteRenderer BossIncomingSprite;
    public TextMeshProUGUI BossIncomingText;
    public GameObject AutoEnterNextStageHint;
    public TextMeshProUGUI AutoEnterNextStageLeftTimeHint;
    public TextMeshProUGUI AutoNextStageHintText;
    public GameObject LevelUpEffect;
    //游戏结束时进入下一关或者是再次挑战的按钮
    public GameObject SetAutoRepeatButton;
    public GameObject SetAutoNextButton;
    public GameObject LimitTimeFinishButton;
    public GameObject DemonAbyssEffect;

    private BattleManageSystem _BattleManageSystem;
    private BuffSystem _BuffSystem;
    private BattleStatsModel _BattleStatsModel;
    private PlayerModel _PlayerModel;
    private SkillSystem _SkillSystem;
    private ItemManageSystem _ItemManagerSystem;
    private GameCoreModel _GameCoreModel;
    private QuestSystem _QuestSystem;
    /// <summary>
    /// Created lazily by AutoEnterStage and set back to null when the end operation is None. Every
    /// user null-checks it before use.
    /// </summary>
    private CountDownTimer _AutoEnterNextStageCountDownTimer;

    /// <summary>
    /// Outcome of the last finished battle. BattleFinish sets it, ReEnterBattle clears it, and
    /// DealWithBattleEndOperation reads it to decide between the next-stage and repeat paths.
    /// </summary>
    bool _IsSuccess;
    /// <summary>
    /// Seconds spent in the Battle state since the last ReEnterBattle. It feeds the on-screen timer
    /// and the 15-second adventure achievement check in BattleFinish.
    /// </summary>
    float _AdventureLifeTimer;
    /// <summary>
    /// Maps a boss unit id to its first-difficulty achievement. BattleFinish indexes it directly
    /// for every boss-challenge win and adds multiples of 6 to reach later difficulty tiers, so
    /// each boss that can appear there needs an entry.
    /// </summary>
    Dictionary<int, Achievement> _BossAchieveDict = new()
    {
        { UnitDB.GoblinKingZombie, Achievement.ACHIEVEMENT_COMPLETE_BOSS_GOBLIN_BASIC },
        { UnitDB.WereWolfBoss, Achievement.ACHIEVEMENT_COMPLETE_BOSS_WEREWOLF_BASIC },
        { UnitDB.BossBoneDragon, Achievement.ACHIEVEMENT_COMPLETE_BOSS_BONEDRAGON_BASIC },
        { UnitDB.BossFireDragon, Achievement.ACHIEVEMENT_COMPLETE_BOSS_FIREDRAGON_BASIC },
        { UnitDB.BossMummyKing, Achievement.ACHIEVEMENT_COMPLETE_BOSS_MUMMYKING_BASIC },
        { UnitDB.FinalBoss_Body, Achievement.ACHIEVEMENT_COMPLETE_BOSS_STARDEVOURER_BASIC }
    };

    /// <summary>
    /// Binds this MonoBehaviour to the GameCore architecture so the GetModel, GetSystem,
    /// SendCommand, SendQuery and RegisterEvent extensions used throughout resolve against it.
    /// </summary>
    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }
    void Start()
    {
        _PlayerModel = this.GetModel<PlayerModel>();
        _BattleStatsModel = this.GetModel<BattleStatsModel>();
        _BattleManageSystem = this.GetSystem<BattleManageSystem>();
        _BuffSystem = this.GetSystem<BuffSystem>();
        _SkillSystem = this.GetSystem<SkillSystem>();
        _ItemManagerSystem = this.GetSystem<ItemManageSystem>();
        _GameCoreModel = this.GetModel<GameCoreModel>();
        _QuestSystem = this.GetSystem<QuestSystem>();

        IdleBtn.SetOnAction = () => { IdlePanel.SetActive(true); };
        IdleBtn.SetOffAction = () => { IdlePanel.SetActive(false); };
        // The first delegate builds a pooled object and the second runs on Recycle. Spawn effects
        // therefore come back hidden, ready to be repositioned and reactivated.
        EnemySpawnEffectPool = new SimpleObjectPool<GameObject>(() =>
        {
            return Instantiate(EnemySpawnEffect);
        }, gameObject =>
        {
            gameObject.SetActive(false);
        });

        // Sent before InitBattleUI, which branches on _BattleStatsModel.ChallengeType to decide
        // which widgets and slider ranges to set up.
        this.SendCommand(new InitBattleStatsCommand());

        InitBattleUI();
        // Every cast request raised by the battle system is routed through the CastSkillEffect
        // coroutine, so repeat casts and delays apply uniformly.
        this.RegisterEvent<UnitCastEvent>(e =>
        {
            StartCoroutine(CastSkillEffect(e.Caster, GetBattleUnitDisplay(e.TargetPosition), e.SkillInstance, e.ExtraValue));
        }).UnRegisterWhenGameObjectDestroyed(gameObject);
        this.RegisterEvent<ReviveUnitEvent>(e =>
        {
            BattleUnitDisplay battleUnitDisplay = GetBattleUnitDisplay(e.BattleUnitPosition);
            battleUnitDisplay.Revive();
        }).UnRegisterWhenGameObjectDestroyed(gameObject);
        this.RegisterEvent<SpawnUnitEvent>(e =>
        {
            BattleUnitDisplay battleUnitDisplay = GetBattleUnitDisplay(e.BattleUnitPosition);
            // Only the player's own slot gets PlayerPrefab instantiated and its animator assigned.
            // Every other display must already have UnitAnimCtr set, because the next lines
            // dereference it unconditionally.
            if (battleUnitDisplay.BattlePosition == _BattleManageSystem.GetPlayerUnit().BattlePosition)
            {
                GameObject unitGameObject = Instantiate(PlayerPrefab, battleUnitDisplay.UnitTransform);
                battleUnitDisplay.UnitAnimCtr = unitGameObject.GetComponent<UnitAnimController>();
            }
            battleUnitDisplay.Init();
            battleUnitDisplay.UnitAnimCtr.Parent = battleUnitDisplay;
            // Enemy and dummy spawns play a pooled particle flash at the slot, which is recycled
            // one second later through ActionKit tied to this component.
            if (e.BattleUnitPosition.DisplayType == BattleUnitDisplayType.Enemy || e.BattleUnitPosition.DisplayType == BattleUnitDisplayType.Dummy)
            {
                GameObject enemySpawnEffect = EnemySpawnEffectPool.Allocate();
                enemySpawnEffect.transform.position = battleUnitDisplay.UnitTransform.position;
                enemySpawnEffect.SetActive(true);
                enemySpawnEffect.transform.GetChild(0).GetComponent<ParticleSystem>().Play();
                ActionKit.Delay(1f, () =>
                {
                    EnemySpawnEffectPool.Recycle(enemySpawnEffect);
                }).Start(this);
            }

            BattleUnit battleUnit = _BattleManageSystem.GetUnitBaseOnBattlePosition(e.BattleUnitPosition);
            // Passive skills carry no cast trigger, so they are started here as soon as the unit
            // appears, aimed at the unit's current target if any.
            for (int i = 0; i < battleUnit.ActiveSkills.Length; i++)
            {
                if (battleUnit.ActiveSkills[i] != null && this.GetSystem<SkillSystem>().GetSkillConfig(battleUnit.ActiveSkills[i].SkillID).IsPassiveSkill)
                {
                    // Default target is slot 0 of the opposing side: a unit shown on the player
                    // side aims at enemy slot 0, and anything else aims at player slot 0.
                    BattleUnitDisplayType typeInt = battleUnit.GetDisplayType(battleUnit.UnitType) == BattleUnitDisplayType.Player ? BattleUnitDisplayType.Enemy : BattleUnitDisplayType.Player;
                    BattlePosition battlePosition = new BattlePosition(typeInt, 0);
                    if (battleUnit.Target != null)
                    {
                        battlePosition = battleUnit.Target.BattlePosition;
                    }
                    StartCoroutine(CastSkillEffect(battleUnit, GetBattleUnitDisplay(battlePosition), battleUnit.ActiveSkills[i], 0));
                }

            }
        }).UnRegisterWhenGameObjectDestroyed(gameObject);
        // Filling the progress bar spawns the boss. Story additionally triggers the boss button
        // animation, while the wave modes hide the enemy spawn timer bar. Other challenge types
        // ignore this event.
        this.RegisterEvent<BattleProgressFullEvent>(e =>
        {
            if (_BattleStatsModel.ChallengeType == ChallengeType.Story)
            {
                BossBattleBtnAnim.SetTrigger("Active");
                GenerateBoss();
            }
            if (_BattleStatsModel.ChallengeType == ChallengeType.Adventure ||
            _BattleStatsModel.ChallengeType == ChallengeType.Abyss ||
            _BattleStatsModel.ChallengeType == ChallengeType.DemonicAbyss)
            {
                EnemySpawnTimerBar.gameObject.SetActive(false);
                GenerateBoss();
            }
        }).UnRegisterWhenGameObjectDestroyed(gameObject);

        this.RegisterEvent<BattleUnitDieEvent>(e =>
        {
            // Deaths arriving after the battle has left the Battle state are ignored, so no kills
            // or drops are counted during end or preparation phases.
            if (GameCore.GameState.Value != GameStates.Battle) return;
            //玩家方死亡事件在战斗系统中抛出 并进行后续操作
            if (e.BattleUnit.BattlePosition.DisplayType == BattleUnitDisplayType.Enemy)
            {
                //敌人死亡处理相关事件
                //杀怪数量增加
                this.SendCommand(new KillEnemyCalculateCommand(e.BattleUnit));
                //掉落物品
                this.SendCommand(new DropItemCommand(
                    EnemyUnitDisplays[e.BattleUnit.BattlePosition.Position].UnitTransform.position,
                    e.BattleUnit.UnitType,
                    e.BattleUnit.Level,
                    e.BattleUnit.UnitId
                ));
                // In Massacre realms and LimitTimeKill, a dead enemy's slot is refilled after one
                // second with a random unit from the wave pool at a freshly generated level.
                if ((_BattleStatsModel.ChallengeType == ChallengeType.SecretRealm
                && _BattleStatsModel.SecretRealmModeInfo.ChallengeType == SecretRealmChallengeType.Massacre)
                || _BattleStatsModel.ChallengeType == ChallengeType.LimitTimeKill)
                {
                    ActionKit.Delay(1.0f, () =>
                    {
                        // The delayed refill re-checks that the battle is still running and that
                        // the slot is still empty, so it neither spawns after the battle ends nor
                        // stacks on a unit placed meanwhile.
                        if (GameCore.GameState.Value != GameStates.Battle) { return; }
                        BattleUnit targetUnit = _BattleManageSystem.GetUnitBaseOnBattlePosition(e.BattleUnit.BattlePosition);
                        if (targetUnit != null) { return; }

                        WaveDataConfigSO waveDataConfigSO = _BattleStatsModel.WaveDataConfig;
                        // The int overload of Random.Range excludes its upper bound, so any index
                        // of WaveEnemyPool can be chosen and none past its end.
                        int randomId = waveDataConfigSO.WaveEnemyPool[UnityEngine.Random.Range(0, waveDataConfigSO.WaveEnemyPool.Length)];
                        _BattleManageSystem.SpawnUnit(randomId, e.BattleUnit.BattlePosition.Position, BattleUnitType.Enemy, _BattleManageSystem.GenerateEnemyLevel(waveDataConfigSO.WaveEnemyLevel, BattleUnitType.Enemy));
                    }).Start(this);
                }
            }

        }).UnRegisterWhenGameObjectDestroyed(gameObject);

        this.RegisterEvent<DropItemEvent>(e =>
        {
            SpwanLoot(e.DropItem, e.BattleUnitPosition);
        }).UnRegisterWhenGameObjectDestroyed(gameObject);

        this.RegisterEvent<GenerateTerrainEffectEvent>(e =>
        {
            // Terrain visuals come from the skill effect pool keyed by the terrain's skill id.
            // They are parented to and placed on the target slot before TerrainView receives the
            // slot, the terrain data and the caster.
            GameObject terrainEffect = SkillEffectPoolManager.Instance.GetSkillEffect(e.TerrainInstance.TerrianConfig.SkillID);
            terrainEffect.transform.SetParent(GetBattleUnitDisplay(e.TerrainPosition).UnitTransform);
            terrainEffect.transform.position = GetBattleUnitDisplay(e.TerrainPosition).UnitTransform.position;
            terrainEffect.SetActive(true);
            TerrainView terrainView = terrainEffect.GetComponent<TerrainView>();
            terrainView.InitTerrain(GetBattleUnitDisplay(e.TerrainPosition), e.TerrainInstance);
            terrainView.SetCaster(e.Caster);
        }).UnRegisterWhenGameObjectDestroyed(gameObject);

        this.RegisterEvent<SpawnTimerBarFinishEvent>(e =>
        {
            EnemySpawnTimerBar.gameObject.SetActive(false);
        }).UnRegisterWhenGameObjectDestroyed(gameObject);
        this.RegisterEvent<BattleFinishedEvent>(e =>
        {
            BattleFinish(e.IsSuccess);
        }).UnRegisterWhenGameObjectDestroyed(gameObject);
        this.RegisterEvent<ProjectileTargetModifyEvent>(e =>
        {
            e.ProjectileView.SetTarget(GetBattleUnitDisplay(e.TargetBattleUnit.BattlePosition));
        }).UnRegisterWhenGameObjectDestroyed(gameObject);
        // Between secret realm rounds the state drops to PrepareBattle and the field and widgets
        // are cleared. Rounds below 3 offer a new pair of choices, and after that the boss is
        // generated; GenerateBoss returns the state to Battle after its delay.
        this.RegisterEvent<SecretRealmRoundEndEvent>(e =>
        {
            GameCore.GameState.Value = GameStates.PrepareBattle;
            _BattleManageSystem.ResetField();
            ResetBattleUI();
            if (_BattleStatsModel.SecretRealmModeInfo.Round < 3)
            {
                GenerateSecretRealmSelections();
            }
            else
            {
                GenerateBoss();
            }

        }).UnRegisterWhenGameObjectDestroyed(gameObject);

        // The level-up effect plays on whichever deployed unit levelled. Pets additionally have
        // their stats rebuilt and HP, MP and shield refilled to the new maximums. None and Player
        // stop after the effect.
        this.RegisterEvent<LevelUpEvent>(e =>
        {
            PetSystem petSystem = this.GetSystem<PetSystem>();
            int deployPosition = petSystem.GetDeployPosition(e.DeployUnitType);
            var unit = _BattleStatsModel.PlayerUnits[deployPosition];
            var battleDisplay = GetBattleUnitDisplay(unit.BattlePosition);

            Instantiate(LevelUpEffect, battleDisplay.UnitTransform);
            if (e.DeployUnitType == DeployUnitType.None || e.DeployUnitType == DeployUnitType.Player) return;
            HeroSaveData heroSaveData = this.SendQuery(new HeroSaveQuery());
            var pet = heroSaveData.PetDeployInventory.Slots[(int)e.DeployUnitType].Item as Pet;

            // Stats are regenerated and the equipped-pet table updated before EquippedPetStats is
            // read, so the unit receives the post-level values rather than the old ones.
            petSystem.GeneratePetStats(pet);

            unit.Level = pet.Level.CurLevel;
            petSystem.UpdateEquippedPet();
            unit.UnitStats = new UnitStats(_PlayerModel.EquippedPetStats[(int)e.DeployUnitType]);
            unit.CurHp = unit.UnitStats.MaxHP;
            unit.CurMp = unit.UnitStats.MaxMP;
            unit.CurShield = unit.UnitStats.MaxShield;

            PlayerUnitDisplays[deployPosition].UpdateUnitDisplay();
        }).UnRegisterWhenGameObjectDestroyed(gameObject);


        // Toggling auto-farm after the battle has ended re-evaluates the end operation
        // immediately, starting or cancelling the auto countdown without waiting for another
        // battle.
        this.RegisterEvent<AutoFarmToggleEvent>(e =>
        {
            if (GameCore.GameState.Value == GameStates.BattleEnd)
            {
                DealWithBattleEndOperation();
            }
        }).UnRegisterWhenGameObjectDestroyed(gameObject);


        this.RegisterEvent<GenerateProjectileEvent>(e =>
        {
            GenerateProjectile(e.CasterPosition, e.TargetPosition, e.SkillInstance, e.SkillConfig, false);
        }).UnRegisterWhenGameObjectDestroyed(gameObject);

        // Runs only after every handler above is registered, so any spawn or cast events it raises
        // are handled by this component.
        _BattleManageSystem.InitPlayerUnits();

        InitSoulSkill();

        this.RegisterEvent<KillEvent>(e =>
        {
            if (e.Target.BattlePosition.DisplayType == BattleUnitDisplayType.Player) return;
            // Overkill spreading triggers only on non-player targets with positive overkill
            // damage. Kills made by OverKillToTwoUnit or FireOverKill themselves are excluded, so
            // the spread cannot keep retriggering from its own overkill.
            if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.OverKillToTwoUnit) && e.OverKillDamage > (SuperNumber)0 && e.KillSkill.SkillID != SkillDB.OverKillToTwoUnit && e.KillSkill.SkillID != SkillDB.FireOverKill)
            {
                StartCoroutine(CastSkillEffect(e.Caster, GetBattleUnitDisplay(e.Target.BattlePosition), new SkillInstance(SkillDB.OverKillToTwoUnit, 1, SkillType.ExtraSkill), e.OverKillDamage));
            }
        }).UnRegisterWhenGameObjectDestroyed(gameObject);
    }
    /// <summary>
    /// Order matters here: LimitTimeKill's kill threshold is read before ConcludeBattle, and
    /// mode-specific saving and unlocking happens before ResetBattleUI clears the sliders. Story
    /// and SecretRealm do not call DealWithBattleEndOperation, so they never arm the auto
    /// countdown.
    /// </summary>
    public void BattleFinish(bool isSuccess)
    {
        _IsSuccess = isSuccess;

        // Invasion ends by clearing the remaining enemies, revealing chests for each kill
        // threshold reached and hiding the manual finish button.
        if (_BattleStatsModel.ChallengeType == ChallengeType.LimitTimeKill)
        {
            _BattleManageSystem.RemoveAllEnemy();
            ActiveMassarceTreasures();
            LimitTimeFinishButton.SetActive(false);
        }

        if (_BattleStatsModel.ChallengeType == ChallengeType.BossChanllenge)
        {
            if (isSuccess)
            {
                _ItemManagerSystem.ModifySharedCurrency(_BattleStatsModel.BossModeInfo.RequiredTicketType, -_BattleStatsModel.BossModeInfo.RequiredTicketCount);
                BossDiffGrad oldDiff = this.SendQuery(new HeroSaveQuery()).BossMaxLevel[_BattleStatsModel.BossModeInfo.BossId];
                // The stored grade is raised to the beaten difficulty plus one, never lowered
                // below the old value and capped at BossDiffGradThird. For example, if the stored
                // grade is already above the beaten difficulty plus one, it stays unchanged.
                this.SendQuery(new HeroSaveQuery()).BossMaxLevel[_BattleStatsModel.BossModeInfo.BossId] = (BossDiffGrad)Mathf.Clamp((int)(_BattleStatsModel.BossModeInfo.BossDifficulty + 1), (int)oldDiff, (int)BossDiffGrad.BossDiffGradThird);
                // Every difficulty tier from the first up to the one beaten unlocks its
                // achievement; each tier sits 6 entries further along the Achievement enum from
                // the boss's base entry.
                for (int i = 0; i <= (int)_BattleStatsModel.BossModeInfo.BossDifficulty; i++)
                {
                    SystemManager.instance.steamAchievement.SetAchievementUnlock(_BossAchieveDict[_BattleStatsModel.BossModeInfo.BossId] + i * 6);
                }
                if (_BattleStatsModel.BossModeInfo.BossDifficulty == BossDiffGrad.BossDiffGradThird)
                {
                    // For a third-grade win, further achievements start 18 entries past the base,
                    // one per step of SelectedDifficulty beyond 3, again 6 apart; a
                    // SelectedDifficulty below 3 runs no iterations.
                    for (int i = 0; i <= (int)(this.SendQuery(new HeroSaveQuery()).SelectedDifficulty) - 3; i++)
                    {
                        SystemManager.instance.steamAchievement.SetAchievementUnlock(_BossAchieveDict[_BattleStatsModel.BossModeInfo.BossId] + 18 + i * 6);
                    }
                }
            }
            DealWithBattleEndOperation();
        }
        // Read before ConcludeBattle, whose ResetField clears the kill count.
        bool isKillEnough = _BattleStatsModel.ChallengeType == ChallengeType.LimitTimeKill && _BattleStatsModel.KilledEnemyAmount >= 100;
        _BattleManageSystem.ConcludeBattle();

        ReturnHint.SetActive(true);
        BattleEndObject.SetActive(true);
        if (isKillEnough)
        {
            // Reaching 100 kills in LimitTimeKill shows the success text even when isSuccess is
            // false.
            EndText.text = new LocalizedString("GameInfoTable", "BattleEndSuccess").GetLocalizedString();
        }
        else
        {
            EndText.text = isSuccess ? new LocalizedString("GameInfoTable", "BattleEndSuccess").GetLocalizedString() : new LocalizedString("GameInfoTable", "BattleEndFailed").GetLocalizedString();
        }
        HeroSaveData heroSaveData = this.SendQuery(new HeroSaveQuery());
        GameSaveData gameSaveData = _GameCoreModel.GameSaveData;
        if (_BattleStatsModel.ChallengeType == ChallengeType.Story)
        {
            if (isSuccess)
            {
                // Stage index 4 is the last stage of a chapter, since stages are clamped to 0..4
                // and EnterNextStage rolls over past 4. Chapter completion unlocks the achievement
                // offset by the chapter number from STORY_FINISH_1, and worlds above Expert also
                // unlock the one 5 entries further.
                if (_BattleStatsModel.StoryModeInfo.CurrentStoryStage == 4)
                {
                    var storyChapterAchieveCount = (int)Achievement.ACHIEVEMENT_BASIC_STORY_FINISH_1 + _BattleStatsModel.StoryModeInfo.CurrentStoryChapter;
                    SystemManager.instance.steamAchievement.SetAchievementUnlock((Achievement)storyChapterAchieveCount);
                    if (_PlayerModel.WorldDifficulty > Difficulty.Expert)
                    {
                        //十字军成就
                        SystemManager.instance.steamAchievement.SetAchievementUnlock((Achievement)(storyChapterAchieveCount + 5));
                    }
                }
                _QuestSystem.TryCompleteMission(QuestType.CompleteStory, -1);
                // Unlock progress advances only when the player beats the furthest unlocked stage
                // and it is not the final stage, so replaying earlier stages never moves the
                // unlock pointer.
                if (_BattleStatsModel.StoryModeInfo.CurrentStoryChapter == gameSaveData.GameUnlockInfo.UnlockedStoryChapter &&
                _BattleStatsModel.StoryModeInfo.CurrentStoryStage == gameSaveData.GameUnlockInfo.UnlockedStoryStage && !IsMaxStoryStage())
                {
                    bool isAble = true;
                    // Finishing chapter 2 stage 4 does not unlock the next chapter when the
                    // selected difficulty is below Hard.
                    if (_BattleStatsModel.StoryModeInfo.CurrentStoryChapter == 2 && _BattleStatsModel.StoryModeInfo.CurrentStoryStage == 4 && heroSaveData.SelectedDifficulty < Difficulty.Hard)
                    {
                        isAble = false;
                    }
                    if (isAble)
                    {
                        // Beating stage 4 of the furthest chapter rolls over: for example,
                        // unlocked chapter 1 stage 4 becomes chapter 2 stage 0. The chapter is
                        // capped at 4.
                        if (gameSaveData.GameUnlockInfo.UnlockedStoryStage == 4)
                        {
                            gameSaveData.GameUnlockInfo.UnlockedStoryChapter++;
                            gameSaveData.GameUnlockInfo.UnlockedStoryChapter = Mathf.Clamp(gameSaveData.GameUnlockInfo.UnlockedStoryChapter, 0, 4);
                            gameSaveData.GameUnlockInfo.UnlockedStoryStage = 0;
                        }
                        else
                        {
                            gameSaveData.GameUnlockInfo.UnlockedStoryStage++;
                            gameSaveData.GameUnlockInfo.UnlockedStoryStage = Mathf.Clamp(gameSaveData.GameUnlockInfo.UnlockedStoryStage, 0, 4);
                        }
                    }
                }
                // Stages are compared as a linear index chapter*5+stage. For example, current
                // chapter 1 stage 2 gives 7, and unlocked chapter 2 stage 0 gives 10, so the
                // next-stage button appears.
                if (_BattleStatsModel.StoryModeInfo.CurrentStoryChapter * 5 + _BattleStatsModel.StoryModeInfo.CurrentStoryStage <
                gameSaveData.GameUnlockInfo.UnlockedStoryChapter * 5 + gameSaveData.GameUnlockInfo.UnlockedStoryStage)
                {
                    NextStageButton.gameObject.SetActive(true);
                }
            }

            // Completing chapter 2 stage 4 at Normal world difficulty or higher unlocks difficulty
            // slot 2, and chapter 4 stage 4 at Hard or higher unlocks slot 3.
            if (isSuccess && _BattleStatsModel.StoryModeInfo.CurrentStoryChapter == 2 && _BattleStatsModel.StoryModeInfo.CurrentStoryStage == 4 && _PlayerModel.WorldDifficulty >= Difficulty.Normal)
            {
                heroSaveData.UnlockedDifficultyLevels[2] = true;
            }
            if (isSuccess && _BattleStatsModel.StoryModeInfo.CurrentStoryChapter == 4 && _BattleStatsModel.StoryModeInfo.CurrentStoryStage == 4 && _PlayerModel.WorldDifficulty >= Difficulty.Hard)
            {
                heroSaveData.UnlockedDifficultyLevels[3] = true;
            }
            RepeatStageButton.gameObject.SetActive(true);
        }
        if (_BattleStatsModel.ChallengeType == ChallengeType.Abyss)
        {
            if (isSuccess)
            {
                // 解锁任务进度
                _QuestSystem.TryCompleteMission(QuestType.CompleteAbyss, heroSaveData.SelectedAbyssFloor);
                _QuestSystem.UpdateQuestProgress(QuestType.CompleteAbyss, heroSaveData.SelectedAbyssFloor);
                if (heroSaveData.SelectedAbyssFloor >= 20)
                {
                    heroSaveData.UnlockedDifficultyLevels[4] = true;
                }
                // The unlocked floor only advances when the selected floor is the furthest one, so
                // clearing earlier floors never skips ahead.
                if (heroSaveData.SelectedAbyssFloor == heroSaveData.UnlockedAbyssFloor)
                {
                    heroSaveData.UnlockedAbyssFloor++;
                }
                if (heroSaveData.SelectedAbyssFloor >= 200)
                {
                    _QuestSystem.UnlockChallenge(ChallengeType.DemonicAbyss);
                }

                // Star map points are topped up to one per 5 floors cleared, with a total cap of
                // 20. For example, floor 37 with 3 points: 37/5 = 7, 7 - 3 = 4, clamped to 0..17,
                // so 4 points are added.
                if (_GameCoreModel.GameSaveData.StarMap.TotalPoints < 20)
                {
                    int sub = Mathf.Clamp(heroSaveData.SelectedAbyssFloor / 5 - _GameCoreModel.GameSaveData.StarMap.TotalPoints, 0, 20 - _GameCoreModel.GameSaveData.StarMap.TotalPoints);
                    this.GetSystem<TalentTreeSystem>().AddTalentPoints(sub, TalentTreeType.StarMap);
                }
                if (heroSaveData.SelectedAbyssFloor >= 1)
                {
                    //达成荒野1层的第1个成就
                    SystemManager.instance.steamAchievement.SetAchievementUnlock(Achievement.ACHIEVEMENT_COMPLETE_WASTELAND_1);
                }
                if (heroSaveData.SelectedAbyssFloor >= 10)
                {
                    //达成荒野10层的第2个成就
                    SystemManager.instance.steamAchievement.SetAchievementUnlock(Achievement.ACHIEVEMENT_COMPLETE_WASTELAND_10);
                }
                if (heroSaveData.SelectedAbyssFloor >= 50)
                {
                    //达成荒野50层的第3个成就
                    SystemManager.instance.steamAchievement.SetAchievementUnlock(Achievement.ACHIEVEMENT_COMPLETE_WASTELAND_50);
                }
                if (heroSaveData.SelectedAbyssFloor >= 100)
                {
                    //达成荒野100层的第4个成就
                    SystemManager.instance.steamAchievement.SetAchievementUnlock(Achievement.ACHIEVEMENT_COMPLETE_WASTELAND_100);
                }
            }
            DealWithBattleEndOperation();
        }
        if (_BattleStatsModel.ChallengeType == ChallengeType.Adventure)
        {
            if (isSuccess)
            {
                if (_PlayerModel.WorldDifficulty >= Difficulty.Expert)
                {
                    _QuestSystem.UnlockChallenge(ChallengeType.Abyss);
                }
                _QuestSystem.TryCompleteMission(QuestType.CompleteAdventure, -1);
                _QuestSystem.UpdateQuestProgress(QuestType.CompleteAdventure, -1);

                //冒险模式完成次数+1 处理完成次数成就
                SystemManager.instance.steamAchievement.IncreaseAdvCom();
                // A win within 15 seconds of battle time unlocks the lethal mastery achievement
                // offset by SelectedDifficulty minus 2. Difficulties that give a negative offset
                // unlock nothing.
                if (_AdventureLifeTimer <= 15)
                {
                    var lethalMasteryIndex = (int)heroSaveData.SelectedDifficulty - 2;
                    if (lethalMasteryIndex >= 0)
                    {
                        SystemManager.instance.steamAchievement.SetAchievementUnlock(Achievement.ACHIEVEMENT_BASIC_LETHAL_MASTERY_1 + lethalMasteryIndex);
                    }
                }
            }
            DealWithBattleEndOperation();
        }
        if (_BattleStatsModel.ChallengeType == ChallengeType.SecretRealm)
        {
            if (isSuccess)
            {
                SecretRealmTreasure.SetActive(true);

                // The realm stone's enum value minus 14 selects the achievement offset from
                // FIVE_STAR_FANTASY_3, and offset 4 at Torture difficulty additionally unlocks the
                // torture achievement.
                var achieveIndex = (int)_BattleStatsModel.SecretRealmModeInfo.SecretRealmStoneType - 14;
                SystemManager.instance.steamAchievement.SetAchievementUnlock(Achievement.ACHIEVEMENT_BASIC_FIVE_STAR_FANTASY_3 + achieveIndex);

                if (heroSaveData.SelectedDifficulty == Difficulty.Torture && achieveIndex == 4)
                {
                    SystemManager.instance.steamAchievement.SetAchievementUnlock(Achievement.ACHIEVEMENT_COMPLETE_5STAR_REALM_TORTURE);
                }
            }
        }
        if (_BattleStatsModel.ChallengeType == ChallengeType.DemonicAbyss)
        {
            // The unlocked demonic floor advances only when the furthest floor is cleared, and it
            // never goes above 100.
            if (isSuccess && heroSaveData.SelectedDemonAbyssFloor == heroSaveData.UnlockedDemonAbyssFloor)
            {
                heroSaveData.UnlockedDemonAbyssFloor = Mathf.Clamp(heroSaveData.UnlockedDemonAbyssFloor + 1, 1, 100);
            }
            DealWithBattleEndOperation();
        }
        ResetBattleUI();
    }

    /// <summary>
    /// Each active soul skill with a conditional cast type gets its own KillEvent handler.
    /// skillInstance is a new local on every iteration, so each closure keeps its own skill rather
    /// than the last one in the list.
    /// </summary>
    public void InitSoulSkill()
    {
        HeroSaveData heroSaveData = this.SendQuery(new HeroSaveQuery());
        for (int i = 0; i < heroSaveData.ActiveSoulSkills.Count; i++)
        {
            SkillInstance skillInstance = heroSaveData.ActiveSoulSkills[i];
            SkillConfigSO skillConfig = _SkillSystem.GetSkillConfig(skillInstance.SkillID);
            if (skillConfig.ConditionCastType == ConditionCastType.OverKillEnemy)
            {
                this.RegisterEvent<KillEvent>(e =>
                {
                    if (e.Target.BattlePosition.DisplayType == BattleUnitDisplayType.Player) return;
                    if (e.KillSkill.SkillID == SkillDB.FireOverKill) return;
                    // Only FireOverKill reacts to this condition, and only on kills that dealt
                    // fire damage with positive overkill. Kills made by FireOverKill itself return
                    // early so the skill cannot chain from its own overkill.
                    if (skillInstance.SkillID == SkillDB.FireOverKill && e.ElementDamageTypes.Contains(ElementDamageType.Fire) && e.OverKillDamage > (SuperNumber)0)
                    {
                        StartCoroutine(CastSkillEffect(e.Caster, GetBattleUnitDisplay(e.Target.BattlePosition), skillInstance, e.OverKillDamage));
                    }
                }).UnRegisterWhenGameObjectDestroyed(gameObject);
            }
            if (skillConfig.ConditionCastType == ConditionCastType.KillEnemyWhenInjured)
            {
                this.RegisterEvent<KillEvent>(e =>
                {
                    // Fires when a player-character unit that is currently injured kills an enemy.
                    // The skill is cast from the main player unit at the dead enemy's slot,
                    // whichever player-side unit made the kill.
                    if (e.Target.BattlePosition.DisplayType == BattleUnitDisplayType.Enemy && _BattleManageSystem.IsPlayerCharacterUnit(e.Caster) && e.Caster.IsInjured())
                    {
                        StartCoroutine(CastSkillEffect(_BattleManageSystem.GetPlayerUnit(), GetBattleUnitDisplay(e.Target.BattlePosition), skillInstance));
                    }
                }).UnRegisterWhenGameObjectDestroyed(gameObject);
            }

        }
    }

    /// <summary>
    /// Produces one cast of a skill, for repeat index repeatCount, against every target position
    /// the battle system resolves. It returns without effect once the battle has left the Battle
    /// state or if the caster is null, which also stops remaining repeats of a sequence started by
    /// CastSkillEffect.
    /// </summary>
    public void GenerateSkillEffect(BattleUnit caster, BattleUnitDisplay targetDisplay, SkillInstance skillInstance, SkillConfigSO skillConfig, int repeatCount, SuperNumber extraValue)
    {
        if (GameCore.GameState.Value != GameStates.Battle) return;
        if (caster == null) return;
        // extraValue, such as overkill damage, seeds ModifyVaule. CalculateModifyValueFromBuff
        // then overwrites ModifyVaule whenever the skill has an additional-damage effect.
        skillInstance.ModifyVaule = (SuperNumber)0;
        if (extraValue != default(SuperNumber)) skillInstance.ModifyVaule = extraValue;
        skillInstance.ExtraDmgMultiplier = 1;
        CalculateModifyValueFromBuff(caster, skillConfig, skillInstance);
        List<BattlePosition> targetPositions = _BattleManageSystem.GetSkillTargetPositions(caster, targetDisplay, skillInstance, skillConfig);

        bool isNeedToInstantiate = skillConfig.IsNeedToInstantiateEffect;
        bool isPlayerUnit = _BattleManageSystem.IsPlayerCharacterUnit(caster);
        if (isPlayerUnit)
        {
            // The Lightbringer cycle multiplier is computed only on the first cast of a repeat
            // sequence; later repeats reuse the value stored on the skill instance.
            if (repeatCount == 0)
            {
                skillInstance.LightbringerCycleMultiplier = 1;
                //光耀轮换处理(如果光耀轮换玩家在当前技能形态下有对应的buff 则光耀轮换倍率增加 并将其删除 然后根据技能循环效果添加另外一个形态的buff)
                if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.LightbringerCycle))
                {
                    // Active skills look for and consume LightbringerMorning, then apply
                    // LightbringerEvening; normal attacks do the reverse. Other skill types get -1
                    // for both and are untouched. Consuming the buff gives 1.35x with mastery or
                    // 1.1x otherwise, and mastery also restores 3% of max shield.
                    int addeBuffID = skillInstance.SkillType == SkillType.ActiveSkill ? BuffDB.LightbringerMorning : skillInstance.SkillType == SkillType.NormalAttack ? BuffDB.LightbringerEvening : -1;
                    int removeBuffID = skillInstance.SkillType == SkillType.ActiveSkill ? BuffDB.LightbringerEvening : skillInstance.SkillType == SkillType.NormalAttack ? BuffDB.LightbringerMorning : -1;
                    if (addeBuffID != -1 && caster.UnitBuffs.HasBuff(addeBuffID))
                    {
                        skillInstance.LightbringerCycleMultiplier = _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.LightbringerCycleMastery) ? 1.35f : 1.1f;
                        this.GetSystem<BuffSystem>().RemoveBuff(caster, addeBuffID);
                        if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.LightbringerCycleMastery))
                        {
                            _BattleManageSystem.UnitRegen(caster, caster.UnitStats.MaxShield * 0.03f, ResourceType.Shield);
                        }
                    }
                    if (removeBuffID != -1)
                    {
                        this.GetSystem<BuffSystem>().AddBuff(caster, caster, removeBuffID, skillInstance);
                    }
                }
            }

            // The multipliers stack multiplicatively. For example, 1.1 from Lightbringer, 1.3 from
            // Oathbreaker and repeat index 2 with RepeatCastEnhance (1.05^2 = 1.1025) give about
            // 1.577.
            skillInstance.ExtraDmgMultiplier *= skillInstance.LightbringerCycleMultiplier;
            if (skillInstance.OathbreakerSacrificeApplied)
            {
                skillInstance.ExtraDmgMultiplier *= 1.3f;
            }
            //誓守者神盾惩戒
            if (skillInstance.SkillType == SkillType.NormalAttack && _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.OathkeeperShieldStrike))
            {
                // Normal attacks with OathkeeperShieldStrike convert the consumed shield attack
                // bonus, taken as a percentage, into a damage factor.
                skillInstance.ExtraDmgMultiplier *= 1 + _BattleStatsModel.ConsumeOathkeeperShieldAttackBonus() * 0.01f;
            }
            //剧毒场域
            if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.PoisonBecomeArea) && skillInstance.SkillID == SkillDB.Poison)
            {
                isNeedToInstantiate = true;
            }

            if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.RepeatCastEnhance))
            {
                skillInstance.ExtraDmgMultiplier *= Mathf.Pow(1.05f, repeatCount);
            }

        }


        // Effects that need no instance are played through the prefab's own SkillEffectView.
        // Otherwise projectile skills route through GenerateProjectile, and everything else takes
        // a pooled instance parented to and positioned on the target slot.
        for (int j = 0; j < targetPositions.Count; j++)
        {
            if (!isNeedToInstantiate)
            {
                skillConfig.EffectPrefab.GetComponent<SkillEffectView>().CastSkillEffect(caster, GetBattleUnitDisplay(targetPositions[j]), skillInstance, GetBattleUnitDisplay(targetPositions[j]).UnitTransform);
                continue;
            }
            if (skillConfig.IsProjectile)
            {
                GenerateProjectile(caster.BattlePosition, targetPositions[j], skillInstance, skillConfig);
            }
            else
            {
                GameObject skillEffect = SkillEffectPoolManager.Instance.GetSkillEffect(skillInstance.SkillID);
                skillEffect.transform.SetParent(GetBattleUnitDisplay(targetPositions[j]).UnitTransform);
                skillEffect.transform.position = GetBattleUnitDisplay(targetPositions[j]).UnitTransform.position;
                skillEffect.SetActive(true);
                skillEffect.GetComponent<SkillEffectView>().Init(caster, GetBattleUnitDisplay(targetPositions[j]), skillInstance, repeatCount);
            }
        }
        // Terrain-creating skills spawn ExtraTerrainCnt additional terrains, one per count for
        // every AddTerrainEffect on the prefab, each at a random enemy slot.
        if (skillConfig.Tags.Contains(SkillTag.CreateTerrian) && caster.UnitStats.GetStatsValue(StatsType.ExtraTerrainCnt) != 0)
        {
            SkillEffectView skillEffectView = skillConfig.EffectPrefab.GetComponent<SkillEffectView>();
            for (int i = 0; i < skillEffectView.Effects.Length; i++)
            {
                if (skillEffectView.Effects[i] is AddTerrainEffect)
                {
                    AddTerrainEffect addTerrainEffect = (AddTerrainEffect)skillEffectView.Effects[i];
                    SkillConfigSO terrianSkillConfig = _SkillSystem.GetSkillConfig(addTerrainEffect.TerrainSkillID);
                    for (int j = 0; j < caster.UnitStats.GetStatsValue(StatsType.ExtraTerrainCnt); j++)
                    {
                        _BattleManageSystem.GenerateTerrainEffect(caster, _BattleManageSystem.GetRandomEnemySlotPosition(), terrianSkillConfig, skillInstance);
                    }
                }
            }
        }
        // Cast-type buff triggers fire once per cast call, so a skill repeated three times fires
        // its trigger three times.
        if (skillInstance.SkillType == SkillType.ActiveSkill)
        {
            this.GetSystem<BuffSystem>().TriggerBuffEvent(caster, caster.Target, EventBuffTriggerType.CastActiveSkill, SkillType.None);
        }
        if (skillInstance.SkillType == SkillType.NormalAttack)
        {
            this.GetSystem<BuffSystem>().TriggerBuffEvent(caster, caster.Target, EventBuffTriggerType.CastBaseAttack, SkillType.None);
        }
        if (skillInstance.SkillType == SkillType.ActiveSkill)
        {
            // CastGetMagicSurge_Percent is passed as a 0-100 chance for the caster to gain
            // MagicSurge after an active skill.
            if (this.GetUtility<Utility>().IsSuccessTrigger(caster.UnitStats.GetStatsValue(StatsType.CastGetMagicSurge_Percent), 0, 100))
            {
                this.GetSystem<BuffSystem>().AddBuff(caster, caster, BuffDB.MagicSurge);
            }
        }
        if (skillInstance.ContainsSupportGem(SupportGemDB.AddRageSup))
        {
            this.GetSystem<BuffSystem>().AddBuff(caster, caster, BuffDB.RageBuff, layer: 2);
        }
        if (skillInstance.ContainsSupportGem(SupportGemDB.ControlAngerSup))
        {
            this.GetSystem<BuffSystem>().AddBuff(caster, caster, BuffDB.RageBuff, layer: 3);
        }
        // Aftershock is cast as a separate ExtraSkill at the same level and auto-release flag
        // through CastSkillEffect, so it gets its own repeat handling.
        if (skillInstance.ContainsSupportGem(SupportGemDB.AftershockSup))
        {
            StartCoroutine(CastSkillEffect(caster, targetDisplay, new SkillInstance(SkillDB.AfterShock, skillInstance.RealLevel, SkillType.ExtraSkill, skillInstance.IsAutoRelease)));
        }
        // ArcaneCurse is excluded from its own support gem so the curse skill does not curse a
        // further enemy.
        if (skillInstance.ContainsSupportGem(SupportGemDB.ArcaneCurseSup) && skillInstance.SkillID != SkillDB.ArcaneCurse)
        {
            BattleUnit randomAliveEnemy = _BattleManageSystem.GetRandomAliveEnemy();
            if (randomAliveEnemy != null)
            {
                this.GetSystem<BuffSystem>().AddBuff(caster, randomAliveEnemy, BuffDB.ArcaneCurse, skillInstance);
            }
        }
        if (isPlayerUnit)
        {
            //触发饰品效果
            var bagInventory = _ItemManagerSystem.GetInventory(InventoryType.Equipment, 0);
            // The item in slot 10 of equipment inventory 0 is used as the trinket. A trinket fires
            // only when its item id matches the cast's skill type (click, normal attack or active
            // skill) and its rate roll passes; it then casts its skill and pays the resource cost.
            Equipment trinket = bagInventory.Slots[10].Item as Equipment;
            if (trinket != null && _BattleManageSystem.IsAbleToCast(caster, trinket.EquipmentSkill))
            {
                if ((skillInstance.SkillType == SkillType.ClickAttack && trinket.ItemID == ItemDB.ClickTrinket
                && RollTrinketTrigger(caster.UnitStats.GetStatsValue(StatsType.TrinketClickRateEnhance_Percent)))
                || (skillInstance.SkillType == SkillType.NormalAttack && trinket.ItemID == ItemDB.AtkTrinket &&
                RollTrinketTrigger(caster.UnitStats.GetStatsValue(StatsType.TrinketAtkRateEnhance_Percent))) ||
                (skillInstance.SkillType == SkillType.ActiveSkill && trinket.ItemID == ItemDB.SkillTrinket
                && RollTrinketTrigger(caster.UnitStats.GetStatsValue(StatsType.TrinketSkillRateEnhance_Percent))))
                {
                    StartCoroutine(CastSkillEffect(caster, targetDisplay, trinket.EquipmentSkill));
                    _BattleManageSystem.ConsumeResource(caster, trinket.EquipmentSkill);
                }
            }
            //军师技能火花德药剂
            if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.CastRedCD) && skillInstance.SkillType == SkillType.ActiveSkill)
            {
                // CastRedCD takes 2 off the current cooldown of one random skill that is still
                // cooling down. Nothing happens when no skill is on cooldown.
                List<SkillInstance> cdSkillInstances = new List<SkillInstance>();
                for (int i = 0; i < caster.ActiveSkills.Length; i++)
                {
                    if (caster.ActiveSkills[i] != null && caster.ActiveSkills[i].CurrentCooldown > 0)
                    {
                        cdSkillInstances.Add(caster.ActiveSkills[i]);
                    }
                }
                if (cdSkillInstances.Count > 0)
                {
                    cdSkillInstances[UnityEngine.Random.Range(0, cdSkillInstances.Count)].CurrentCooldown -= 2;
                }
            }
            //魔法技能回复魔法药剂
            if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.RegenMpPoitonCast) && skillInstance.SkillType == SkillType.ActiveSkill)
            {
                // Ten percent of the potion's maximum charge, rounded with Mathf.RoundToInt, which
                // rounds halves to even: a MaxCharge of 45 gives 4.5, which becomes 4.
                int regenValue = Mathf.RoundToInt(_BattleManageSystem.GetPotion(false).MaxCharge * 0.1f);
                _BattleManageSystem.ChargePotion(regenValue, 1);
            }
        }

    }

    /// <summary>
    /// With CstTrinketSecChance a failed first roll gets a second roll at the same chance. The ||
    /// short-circuits, so the second roll only happens after a miss.
    /// </summary>
    public bool RollTrinketTrigger(int chance)
    {

        return this.GetUtility<Utility>().IsSuccessTrigger(chance, 0, 100) ||
        (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.CstTrinketSecChance) &&
        this.GetUtility<Utility>().IsSuccessTrigger(chance, 0, 100));
    }

    /// <summary>
    /// Fires one or more projectiles from the caster slot toward the target slot. It does nothing
    /// if the caster unit is gone or dead. Player casters have temporary stats applied to a new
    /// UnitStats built from the unit's stats, and extra projectiles are counted from that.
    /// needExtraCnt is false for GenerateProjectileEvent, so event-driven projectiles fire singly.
    /// </summary>
    public void GenerateProjectile(BattlePosition casterPosition, BattlePosition targetPosition, SkillInstance skillInstance, SkillConfigSO skillConfig, bool needExtraCnt = true)
    {
        Vector3 baseDirection = GetBattleUnitDisplay(targetPosition).UnitTransform.position - GetBattleUnitDisplay(casterPosition).UnitTransform.position;
        BattleUnit unitConfig = _BattleManageSystem.GetUnitBaseOnBattlePosition(casterPosition);
        if (unitConfig == null || !unitConfig.IsAlive) return;
        UnitStats unitStats = new UnitStats(unitConfig.UnitStats);
        bool isTracing = skillConfig.EffectPrefab.GetComponent<ProjectileView>().IsTracing;
        if (_BattleManageSystem.IsPlayerCharacterUnit(unitConfig))
        {
            _BattleManageSystem.AddAllTempStats(ref unitStats, skillInstance, _BattleManageSystem.GetUnitBaseOnBattlePosition(targetPosition));
            if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.BloodBulletEnhance) && skillInstance.SkillID == SkillDB.BloodBullet)
            {
                isTracing = true;
            }
        }

        int projectileCount = 1 + (needExtraCnt ? GetExtraProjectileCnt(unitConfig, skillInstance, unitStats) : 0);
        if (skillConfig.SkillID == SkillDB.AimingStanceOnBow)
        {
            // AimingStanceOnBow turns every extra projectile into +1 damage multiplier and fires a
            // single shot: four projectiles become one with ExtraDmgMultiplier raised by 3.
            skillInstance.ExtraDmgMultiplier += (projectileCount - 1);
            projectileCount = 1;
        }
        //如果是2的倍数则为偶数 奇数不用修改 偶数需要加半个角度差
        int halfAngle = projectileCount / 2;
        for (int i = 0; i < projectileCount; i++)
        {
            // Directions fan out 15 degrees apart around baseDirection, offset by count/2: three
            // projectiles give -15, 0 and 15 degrees, and four give -30, -15, 0 and 15. A count of
            // zero or less fires nothing.
            Vector3 rotatedDirection = Quaternion.Euler(0, 0, 15 * (i - halfAngle)) * baseDirection;
            GameObject projectile = SkillEffectPoolManager.Instance.GetSkillEffect(skillInstance.SkillID);
            // Projectiles start one unit above the caster slot. The trail is reset before
            // activation so a pooled projectile does not draw a streak from its previous position.
            projectile.transform.SetPositionAndRotation(GetBattleUnitDisplay(casterPosition).UnitTransform.position + Vector3.up, Quaternion.identity);
            projectile.GetComponent<ProjectileView>().ResetTrailTransform();
            projectile.SetActive(true);
            ProjectileView projectileView = projectile.GetComponent<ProjectileView>();
            if (projectileView.IsSplitOut)
            {
                // Split-out projectiles ignore the fan and take a random normalised direction in
                // the XY plane.
                rotatedDirection = new Vector3(UnityEngine.Random.Range(-1, 1f), UnityEngine.Random.Range(-1, 1f), 0).normalized;
            }
            projectileView.IsTracing = isTracing;
            projectileView.InitProjectile(_BattleManageSystem.GetUnitBaseOnBattlePosition(casterPosition), GetBattleUnitDisplay(targetPosition), rotatedDirection, skillInstance);
        }
    }

    /// <summary>
    /// Sums the config's extra projectiles, 1 for the Split gem, the caster's ProjectileCnt stat
    /// and 2 for enhanced BloodBullet. Scatter then adds an int from -2 to 3, since the upper bound
    /// is excluded, so the total can drop below zero.
    /// </summary>
    public int GetExtraProjectileCnt(BattleUnit caster, SkillInstance skill, UnitStats casterStats)
    {
        int extraProjectileCount = 0;
        extraProjectileCount += _SkillSystem.GetSkillConfig(skill.SkillID).ExtraProjectileCnt;
        if (skill.ContainsSupportGem(SupportGemDB.SplitSup))
        {
            extraProjectileCount++;
        }
        extraProjectileCount += casterStats.GetStatsValue(StatsType.ProjectileCnt);

        if (_BattleManageSystem.IsPlayerCharacterUnit(caster) && skill.SkillID == SkillDB.BloodBullet && _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.BloodBulletEnhance))
        {
            extraProjectileCount += 2;
        }
        if (skill.ContainsSupportGem(SupportGemDB.ScatterSup))
        {
            extraProjectileCount += UnityEngine.Random.Range(-2, 4);
        }

        return extraProjectileCount;
    }

    /// <summary>
    /// Spawns a drop at the given position and tosses it to a random point 3 left to 2.5 right and
    /// 0.5 up or down. The drop is told where the player's display is.
    /// </summary>
    public void SpwanLoot(Item item, Vector3 position)
    {
        GameObject equipmentObject = Instantiate(DropItemPrefab, position,
                   Quaternion.identity);
        DropItemView dropItem = equipmentObject.GetComponent<DropItemView>();
        dropItem.ItemSpriteRenderer.sprite = _ItemManagerSystem.GetItemDropSprite(item);
        dropItem.PlayerTransform = GetBattleUnitDisplay(_BattleManageSystem.GetPlayerUnit().BattlePosition).transform;
        dropItem.ItemInstance = item;
        dropItem.GenerateItemEffect();
        Vector3 randomEnd = new Vector3(position.x, position.y);
        randomEnd.y = position.y + UnityEngine.Random.Range(-0.5f, 0.5f);
        randomEnd.x = position.x + UnityEngine.Random.Range(-3.0f, 2.5f);
        StartCoroutine(AnimateEquipment(dropItem, position, randomEnd));
    }
    /// <summary>
    /// Runs the drop's toss over 0.7 seconds and stores the sequence on the drop. Only after it
    /// completes is the drop marked as landed and, if AutoCollectRewards is set, picked up
    /// automatically.
    /// </summary>
    private IEnumerator AnimateEquipment(DropItemView dropItem, Vector3 start, Vector3 end)
    {
        Transform dropItemTransform = dropItem.transform;
        // 创建同时移动和旋转的序列动画
        dropItem.DropSeqence = DOTween.Sequence();

        // 插入移动动画
        dropItem.DropSeqence.Append(
            DOTween.To(t => dropItemTransform.position = Parabola(start, end, UnityEngine.Random.Range(2, 3), t), 0f, 1f, 0.7f)
            .SetEase(Ease.OutQuad)
        );

        yield return dropItem.DropSeqence.WaitForCompletion();
        dropItem.IsDropComplete = true;
        if (this.SendQuery(new HeroSaveQuery()).IdleOptionInfo.AutoCollectRewards)
        {
            dropItem.AutoPickUpItem();
        }
    }

    /// <summary>
    /// Moves linearly from start to end in X and Z while Y follows 4*height*t*(1-t) above end.y.
    /// For height 2 the offset is 0 at t = 0 and 1 and peaks at 2 when t = 0.5, and Y starts at
    /// end.y rather than start.y.
    /// </summary>
    public Vector3 Parabola(Vector3 start, Vector3 end, float height, float t)
    {
        // 计算高度偏移量 这个公式是一个抛物线公式 用于反映物体在重力的影响下 X轴位移不变 Y轴的高度以g的大下影响反比例变换 函数图像以对称y轴指出对称(效果类似上抛运动)
        // g取4是因为在这个公式当中 物体在运动中Y轴高度不会出现小于start或者end的值(实测取4时最小偏移值能达到0.25过去 主观上符合预期获得相对较好的体验) 可根据实际情况修改
        float offset = -4 * height * t * (t - 1);
        // 计算当前位置
        Vector3 position = Vector3.Lerp(start, end, t);
        // 将高度偏移量添加到Y轴上
        position.y = offset + end.y;
        return position;
    }

    /// <summary>
    /// Assigns each display its side and index so GetBattleUnitDisplay can map a BattlePosition
    /// back to it, registers the widget update handlers, and then configures the widgets for the
    /// current challenge type.
    /// </summary>
    public void InitBattleUI()
    {
        for (int i = 0; i < PlayerUnitDisplays.Length; i++)
        {
            PlayerUnitDisplays[i].BattlePosition.Position = i;
            PlayerUnitDisplays[i].BattlePosition.DisplayType = BattleUnitDisplayType.Player;
        }
        for (int i = 0; i < EnemyUnitDisplays.Length; i++)
        {
            EnemyUnitDisplays[i].BattlePosition.Position = i;
            EnemyUnitDisplays[i].BattlePosition.DisplayType = BattleUnitDisplayType.Enemy;
        }
        DummyUnitDisplays.BattlePosition.Position = 0;
        DummyUnitDisplays.BattlePosition.DisplayType = BattleUnitDisplayType.Dummy;

        this.RegisterEvent<EnemySpawnTimerBarProgressModifyEvent>(e =>
        {
            EnemySpawnTimerBar.SetCountDownValue(e.Progress, e.TimeLeft);
        }).UnRegisterWhenGameObjectDestroyed(gameObject);

        this.RegisterEvent<BattleProgressModifyEvent>(e =>
        {
            // Story and Abyss use their own sliders and return early. LimitTimeKill, and every
            // other type, falls through to also update BattleProgress.
            if (_BattleStatsModel.ChallengeType == ChallengeType.Story)
            {
                StoryBattleProgress.value = e.Progress;
                return;
            }
            else if (_BattleStatsModel.ChallengeType == ChallengeType.Abyss)
            {
                AbyssModeProgressSlider.value = e.Progress;
                return;
            }
            else if (_BattleStatsModel.ChallengeType == ChallengeType.LimitTimeKill)
            {
                // Kill thresholds of 100, 500 and 1000 light up the matching treasure icon and
                // unlock the bronze, silver and gold achievements, and 1000 also reveals the
                // finish button. These run on every progress event past the threshold, not only
                // the first.
                if (_BattleStatsModel.KilledEnemyAmount >= 100)
                {
                    TreasureIcons[0].color = new Color32(255, 255, 255, 255);
                    SystemManager.instance.steamAchievement.SetAchievementUnlock(Achievement.ACHIEVEMENT_COMPLETE_INVASION_BRONZE);

                }
                if (_BattleStatsModel.KilledEnemyAmount >= 500)
                {
                    SystemManager.instance.steamAchievement.SetAchievementUnlock(Achievement.ACHIEVEMENT_COMPLETE_INVASION_SILVER);
                    TreasureIcons[1].color = new Color32(255, 255, 255, 255);
                }
                if (_BattleStatsModel.KilledEnemyAmount >= 1000)
                {
                    SystemManager.instance.steamAchievement.SetAchievementUnlock(Achievement.ACHIEVEMENT_COMPLETE_INVASION_GOLD);
                    //击杀1000+怪物 冠军狂征金牌武将
                    if (_BattleStatsModel.MassarceTicket.EnemyLevel > 80)
                    {
                        var heroSaveData = this.SendQuery(new HeroSaveQuery());
                        var gold = (int)heroSaveData.SelectedDifficulty - 2;
                        if (gold >= 0)
                        {
                            SystemManager.instance.steamAchievement.SetAchievementUnlock(Achievement.ACHIEVEMENT_BASIC_CROWNED_BATTLE_LION_3 + gold);
                        }
                    }
                    TreasureIcons[2].color = new Color32(255, 255, 255, 255);
                    LimitTimeFinishButton.SetActive(true);
                }
            }
            BattleProgress.value = e.Progress;
        }).UnRegisterWhenGameObjectDestroyed(gameObject);

        this.RegisterEvent<CountDownModifyEvent>(e =>
        {
            if (_BattleStatsModel.ChallengeType == ChallengeType.LimitTimeKill || _BattleStatsModel.ChallengeType == ChallengeType.SecretRealm)
            {
                // Text modes show one decimal place ("N1"), so 12.345 seconds displays as 12.3.
                // Abyss shows the remaining time on a slider whose maximum is 180.
                CountDownText.text = e.TimeLeft.ToString("N1");
            }
            else if (_BattleStatsModel.ChallengeType == ChallengeType.Abyss)
            {
                AbyssModeCountDownSlider.value = e.TimeLeft;
            }
        }).UnRegisterWhenGameObjectDestroyed(gameObject);

        // Choosing a realm option hides all choices, configures widgets for Survive or Massacre,
        // and only then sets the state to Battle and applies the realm effects.
        this.RegisterEvent<SecretRealmSelectedEvent>(e =>
        {
            for (int i = 0; i < SecretRealmSelectionViews.Length; i++)
            {
                SecretRealmSelectionViews[i].gameObject.SetActive(false);
            }
            if (_BattleStatsModel.SecretRealmModeInfo.ChallengeType == SecretRealmChallengeType.Survive)
            {
                CountDownText.gameObject.SetActive(true);
                EnemySpawnTimerBar.ProgressSlider.maxValue = STORYWAVEINTERVAL;
            }
            if (_BattleStatsModel.SecretRealmModeInfo.ChallengeType == SecretRealmChallengeType.Massacre)
            {
                BattleProgress.maxValue = SECRETREALMPROGRESS;
                BattleProgress.gameObject.SetActive(true);
            }
            GameCore.GameState.Value = GameStates.Battle;
            _BattleManageSystem.InitSecretRealmEffect();
        }).UnRegisterWhenGameObjectDestroyed(gameObject);

        if (_BattleStatsModel.ChallengeType == ChallengeType.Adventure)
        {
            EnemySpawnTimerBar.gameObject.SetActive(true);
            // Adventure's wave bar uses the wave interval from the adventure save info rather than
            // a constant, and it is the only mode that shows the adventure timer.
            EnemySpawnTimerBar.ProgressSlider.maxValue = _BattleManageSystem.GetAdventrueModeSaveInfo().WaveInterval;
            BattleProgress.maxValue = ABYSSMAXPROGRESS;
            BattleProgress.gameObject.SetActive(true);
            AdventureTimer.gameObject.SetActive(true);
        }
        if (_BattleStatsModel.ChallengeType == ChallengeType.Story)
        {
            EnemySpawnTimerBar.ProgressSlider.maxValue = STORYWAVEINTERVAL;
            StoryModeUI.SetActive(true);
        }
        if (_BattleStatsModel.ChallengeType == ChallengeType.LimitTimeKill)
        {
            BattleProgress.gameObject.SetActive(true);
            TreasureIconsRoot.SetActive(true);
            CountDownText.gameObject.SetActive(true);
            // Initial LimitTimeKill countdown label; 180f.ToString() gives "180", and
            // CountDownModifyEvent overwrites it with one-decimal text.
            CountDownText.text = 180f.ToString();
            EnemySpawnTimerBar.ProgressSlider.maxValue = STORYWAVEINTERVAL;
        }
        if (_BattleStatsModel.ChallengeType == ChallengeType.Abyss)
        {
            AbyssModeCountDownSlider.gameObject.SetActive(true);
            AbyssModeCountDownSlider.maxValue = 180f;
            AbyssModeProgressSlider.maxValue = ABYSSMAXPROGRESS;
            EnemySpawnTimerBar.ProgressSlider.maxValue = ABYSSWAVEINTERVAL;
        }
        if (_BattleStatsModel.ChallengeType == ChallengeType.DemonicAbyss)
        {
            EnemySpawnTimerBar.ProgressSlider.maxValue = ABYSSWAVEINTERVAL;
            BattleProgress.gameObject.SetActive(true);
            BattleProgress.maxValue = ABYSSMAXPROGRESS;
            DemonAbyssEffect.SetActive(true);
        }

    }

    /// <summary>
    /// Player and Enemy positions index their display arrays. Any other display type returns the
    /// single dummy display and ignores Position. The index is not range-checked, so a Position
    /// past the array length throws.
    /// </summary>
    public BattleUnitDisplay GetBattleUnitDisplay(BattlePosition battleUnitPosition)
    {
        BattleUnitDisplayType typeInt = battleUnitPosition.DisplayType;
        if (typeInt == BattleUnitDisplayType.Player)
        {
            return PlayerUnitDisplays[battleUnitPosition.Position];
        }
        if (typeInt == BattleUnitDisplayType.Enemy)
        {
            return EnemyUnitDisplays[battleUnitPosition.Position];
        }
        return DummyUnitDisplays;
    }

    /// <summary>
    /// The battle and buff systems are stepped every frame whatever the game state, and the
    /// auto-enter timer only ticks once it exists. The adventure timer only counts during Battle.
    /// </summary>
    private void Update()
    {
        _BattleManageSystem.UpdateGameStatusPerFrame(Time.deltaTime);
        _BuffSystem.UpdateBuffStatusPerFrame(Time.deltaTime);
        _AutoEnterNextStageCountDownTimer?.UpdateCountDownTimer(Time.deltaTime);
        if (GameCore.GameState.Value == GameStates.Battle)
        {
            _AdventureLifeTimer += Time.deltaTime;

            // 将生命周期时间转换为时分秒格式
            System.TimeSpan time = System.TimeSpan.FromSeconds(this._AdventureLifeTimer);
            // Formats minutes and seconds only: 125.4 seconds shows as 02:05, and past an hour
            // only the minute component remains, so 3700 seconds shows as 01:40.
            string formattedTime = time.ToString(@"mm\:ss");

            // 更新 TextMeshPro 文本
            AdventureTimer.text = formattedTime;
        }
    }

    /// <summary>
    /// Leaving pauses any pending auto-enter countdown so it cannot fire during the scene change.
    /// Abyss modes restore the world difficulty to the selected difficulty. The battle is then
    /// concluded, the stats model reset and the game saved before fading to the main scene.
    /// </summary>
    public void ReturnCity()
    {
        _AutoEnterNextStageCountDownTimer?.Pause();
        if (_BattleStatsModel.ChallengeType == ChallengeType.Abyss || _BattleStatsModel.ChallengeType == ChallengeType.DemonicAbyss)
        {
            this.GetSystem<ItemManageSystem>().ModifyWorldDifficulty(this.SendQuery(new HeroSaveQuery()).SelectedDifficulty);
        }
        _BattleManageSystem.ConcludeBattle();
        _BattleStatsModel.Reset();
        this.SendCommand(new SaveGameCommand());
        ScreenSwitchManager.Instance.StartFadeToBlack(SceneType.MainScene);
    }

    /// <summary>
    /// Abyss checks for a ticket and spends one before restarting. Boss challenge only checks that
    /// enough tickets are held, because BattleFinish deducts them on a win. On failure the modal
    /// opens and the battle is not restarted.
    /// </summary>
    public void RepeatStage()
    {
        if (_AutoEnterNextStageCountDownTimer != null)
        {
            _AutoEnterNextStageCountDownTimer.Pause();
            AutoEnterNextStageHint.SetActive(false);
        }
        if (_BattleStatsModel.ChallengeType == ChallengeType.Abyss)
        {
            if (!CheckAbyssTicketIsEnough())
            {
                return;
            }
            this._ItemManagerSystem.ModifySharedCurrency(SharedCurrencyType.AbyssTicket, -1);
        }
        if (_BattleStatsModel.ChallengeType == ChallengeType.BossChanllenge)
        {
            if (this.SendQuery(new SharedCurrencyAmountQuery(_BattleStatsModel.BossModeInfo.RequiredTicketType)) < _BattleStatsModel.BossModeInfo.RequiredTicketCount)
            {
                ShowNotEnoughMessage();
                return;
            }
        }
        ReEnterBattle();
    }

    public void EnterNextStage()
    {
        if (_AutoEnterNextStageCountDownTimer != null)
        {
            _AutoEnterNextStageCountDownTimer.Pause();
            AutoEnterNextStageHint.SetActive(false);
        }
        // Story advances the stage and rolls past stage 4 into the next chapter at stage 0, so
        // chapter 1 stage 4 becomes chapter 2 stage 0.
        if (_BattleStatsModel.ChallengeType == ChallengeType.Story)
        {
            _BattleStatsModel.StoryModeInfo.CurrentStoryStage++;
            if (_BattleStatsModel.StoryModeInfo.CurrentStoryStage > 4)
            {
                _BattleStatsModel.StoryModeInfo.CurrentStoryChapter++;
                _BattleStatsModel.StoryModeInfo.CurrentStoryStage = 0;
            }
        }
        if (_BattleStatsModel.ChallengeType == ChallengeType.Abyss)
        {
            if (!CheckAbyssTicketIsEnough())
            {
                return;
            }
            // The floor is raised only after the ticket check passes, so a failed check leaves
            // both the floor and the ticket count unchanged.
            this.SendQuery(new HeroSaveQuery()).SelectedAbyssFloor++;
            this._ItemManagerSystem.ModifySharedCurrency(SharedCurrencyType.AbyssTicket, -1);
        }
        if (_BattleStatsModel.ChallengeType == ChallengeType.DemonicAbyss)
        {
            HeroSaveData heroSaveData = this.SendQuery(new HeroSaveQuery());
            // Clamped to the unlocked floor. After winning floor 7 with 7 unlocked, BattleFinish
            // has raised the unlocked floor to 8, so this moves to 8; replays of older floors also
            // move forward by one.
            heroSaveData.SelectedDemonAbyssFloor = Mathf.Clamp(heroSaveData.SelectedDemonAbyssFloor + 1, 1, heroSaveData.UnlockedDemonAbyssFloor);
        }
        ReEnterBattle();
    }

    /// <summary>
    /// Arms a three-second countdown that runs action when it finishes, showing the remaining time
    /// as text such as "2.4s". The timer is built once. Later calls reset its elapsed time, replace
    /// the finish callbacks with the new action and restart it, so only the latest action fires.
    /// </summary>
    public void AutoEnterStage(Action action)
    {
        // 只创建一次CountDownTimer
        if (_AutoEnterNextStageCountDownTimer == null)
        {
            _AutoEnterNextStageCountDownTimer = new CountDownTimer(
                isRepeat: false,
                countDownTime: STORYWAVEINTERVAL,
                onFinish: () => action.Invoke(),
                onTick: (lifeTime, countDownTime) =>
                {
                    AutoEnterNextStageLeftTimeHint.text = (countDownTime - lifeTime).ToString("N1") + "s";
                },
                lifeTime: 0
            );
        }
        else
        {
            _AutoEnterNextStageCountDownTimer.LifeTimer = 0;
            _AutoEnterNextStageCountDownTimer.ClearFinishEvents();
            _AutoEnterNextStageCountDownTimer.OnFinish += action;
            _AutoEnterNextStageCountDownTimer.Start();
        }
    }

    /// <summary>
    /// Reads the shared currency from save data. Zero or less shows the not-enough modal and
    /// returns false.
    /// </summary>
    public bool CheckAbyssTicketIsEnough()
    {
        if (_GameCoreModel.GameSaveData.GetSharedCurrency(SharedCurrencyType.AbyssTicket) <= 0)
        {
            ShowNotEnoughMessage();
            return false;
        }
        return true;
    }

    public void ShowNotEnoughMessage()
    {
        // The message key is the challenge type's enum name followed by "NotEnough", such as
        // "AbyssNotEnough". Both callbacks just close the window.
        SystemManager.instance.ModalWindow.ShowWindow("",
        new LocalizedString("GameInfoTable", _BattleStatsModel.ChallengeType + "NotEnough").GetLocalizedString(), null,
        new LocalizedString("GameInfoTable", "ModalWindowConfirm").GetLocalizedString(),
        "", "",
        new Action(() =>
        {
            SystemManager.instance.ModalWindow.ClosePanel();
        }), new Action(() =>
        {
            SystemManager.instance.ModalWindow.ClosePanel();
        }));
    }

    /// <summary>
    /// Shows the end-of-battle buttons and applies the player's automatic choice for this mode. The
    /// next-stage button only appears after a win in Abyss, or in DemonicAbyss below floor 100.
    /// Abyss, boss and demonic modes each read their own BattleEndOperation setting; every other
    /// mode uses the default one.
    /// </summary>
    public void DealWithBattleEndOperation()
    {
        RepeatStageButton.gameObject.SetActive(true);
        NextStageButton.gameObject.SetActive(_IsSuccess && (_BattleStatsModel.ChallengeType == ChallengeType.Abyss || (_BattleStatsModel.ChallengeType == ChallengeType.DemonicAbyss && this.SendQuery(new HeroSaveQuery()).SelectedDemonAbyssFloor < 100)));
        SetAutoRepeatButton.SetActive(false);
        SetAutoNextButton.SetActive(false);
        IdleOptionInfo idleOptionInfo = this.SendQuery(new HeroSaveQuery()).IdleOptionInfo;
        BattleEndOperation battleEndOperation = idleOptionInfo.BattleEndOperation;
        if (_BattleStatsModel.ChallengeType == ChallengeType.Abyss)
        {
            battleEndOperation = idleOptionInfo.AbyssBattleEndOperation;
        }
        if (_BattleStatsModel.ChallengeType == ChallengeType.BossChanllenge)
        {
            battleEndOperation = idleOptionInfo.BossBattleEndOperation;
        }
        if (_BattleStatsModel.ChallengeType == ChallengeType.DemonicAbyss)
        {
            battleEndOperation = idleOptionInfo.DemonAbyssBattleEndOperation;
        }
        switch (battleEndOperation)
        {
            case BattleEndOperation.None:
                // With no automatic operation any pending countdown is dropped, so a timer from an
                // earlier automatic end cannot fire later.
                if (_AutoEnterNextStageCountDownTimer != null)
                {
                    _AutoEnterNextStageCountDownTimer.Pause();
                    _AutoEnterNextStageCountDownTimer = null;
                    AutoEnterNextStageHint.SetActive(false);
                }
                // The auto toggles are shown only alongside the buttons they would automate.
                SetAutoRepeatButton.SetActive(RepeatStageButton.gameObject.activeSelf);
                SetAutoNextButton.SetActive(NextStageButton.gameObject.activeSelf);
                break;
            default:
                // Only AutoChallenge after a win advances. A loss, or any other automatic setting,
                // arms a repeat of the current stage instead.
                if (battleEndOperation == BattleEndOperation.AutoChallenge && _IsSuccess)
                {
                    AutoNextStageHintText.text = new LocalizedString("GameInfoTable", "NextStageHint").GetLocalizedString();
                    AutoEnterStage(this.EnterNextStage);
                }
                else
                {
                    AutoNextStageHintText.text = new LocalizedString("GameInfoTable", "RepeatStageHint").GetLocalizedString();
                    AutoEnterStage(this.RepeatStage);
                }
                AutoEnterNextStageHint.SetActive(true);
                break;
        }
    }

    /// <summary>
    /// Marks the guided step for this challenge type complete. When the newer guidance replaces the
    /// legacy tutorial nothing else runs; otherwise the legacy battle tutorial is shown once,
    /// tracked by save flag 0.
    /// </summary>
    public void ShowBattleTutorial()
    {
        GuidanceProgressStore.Complete(GuidanceRules.FromChallenge(_BattleStatsModel.ChallengeType));
        if (GuidanceView.ReplacesLegacy) return;
        if (!_GameCoreModel.GameSaveData.IsTutorialUsed[0])
        {
            SystemManager.instance.TutotialManager.InitTutorial(TutorialType.BattleTutorial);
            _GameCoreModel.GameSaveData.IsTutorialUsed[0] = true;
        }
    }

    /// <summary>
    /// Thresholds are cumulative: 600 kills reveal the first two chests and 1000 or more reveal all
    /// three.
    /// </summary>
    public void ActiveMassarceTreasures()
    {
        if (_BattleStatsModel.KilledEnemyAmount >= 100)
        {
            TreasureChests[0].SetActive(true);
        }
        if (_BattleStatsModel.KilledEnemyAmount >= 500)
        {
            TreasureChests[1].SetActive(true);
        }
        if (_BattleStatsModel.KilledEnemyAmount >= 1000)
        {
            TreasureChests[2].SetActive(true);
        }
    }

    /// <summary>
    /// Totals extra repeats from the RepeatCastCount stat, RapidShoot with KeenEyeBuff, the
    /// RepeatAtk gem, StoreEnergy (+2, consuming the buff), Multicast, RepeatSkillBaseOnShield and
    /// poison layers for CorrosionArmor. Because StoreEnergy is removed here, each call can change
    /// the caster's buffs, and CastSkillEffect calls it once per cast.
    /// </summary>
    public int GetExtraRepeatCastCount(SkillInstance skillInstance, BattleUnit casterUnit, BattleUnitDisplay targetDisplay)
    {
        int extraRepeatCnt = casterUnit.UnitStats.GetStatsValue(StatsType.RepeatCastCount);
        if (skillInstance.SkillID == SkillDB.RapidShoot && casterUnit.UnitBuffs.HasBuff(BuffDB.KeenEyeBuff))
        {
            extraRepeatCnt++;
        }
        if (skillInstance.ContainsSupportGem(SupportGemDB.RepeatAtkSup))
        {
            extraRepeatCnt++;
        }
        // StoreEnergy only applies to active skills that are not summons, and it is consumed as it
        // is counted.
        if (skillInstance.SkillType == SkillType.ActiveSkill && !_SkillSystem.GetSkillConfig(skillInstance.SkillID).Tags.Contains(SkillTag.Summon) && casterUnit.UnitBuffs.HasBuff(BuffDB.StoreEnergy))
        {
            extraRepeatCnt += 2;
            this.GetSystem<BuffSystem>().RemoveBuff(casterUnit, BuffDB.StoreEnergy);
        }

        if (_BattleManageSystem.IsPlayerCharacterUnit(casterUnit))
        {
            if (_SkillSystem.IsSoulSkillActive(SkillDB.Multicast))
            {
                SkillInstance multicastInstance = _SkillSystem.GetActiveSoulSkill(SkillDB.Multicast);
                // Multicast first rolls round(1 + 0.2*level) percent for +2 and only on a miss
                // rolls 15+level percent for +1. At level 10 these are 3% and 25%.
                if (this.GetUtility<Utility>().IsSuccessTrigger(Mathf.RoundToInt(1 + multicastInstance.RealLevel * 0.2f), 0, 100))
                {
                    extraRepeatCnt += 2;
                }
                else if (this.GetUtility<Utility>().IsSuccessTrigger(15 + multicastInstance.RealLevel, 0, 100))
                {
                    extraRepeatCnt++;
                }
            }
            if (this.GetModel<PlayerModel>().PlayerStats.SpecialEffects.Contains(SpecialEffectType.RepeatSkillBaseOnShield) && skillInstance.SkillType == SkillType.ActiveSkill)
            {
                // Adds one repeat per full 300 current shield, floored: 950 shield gives 3.
                extraRepeatCnt += (casterUnit.CurShield / 300d).FloorToInt();
            }
        }
        if (skillInstance.SkillID == SkillDB.CorrosionArmor && targetDisplay.GetUnitInstance() != null)
        {
            // CorrosionArmor repeats once more per poison layer on the target, and only when the
            // target slot currently holds a unit.
            extraRepeatCnt += targetDisplay.GetUnitInstance().UnitBuffs.GetBuffLayer(BuffDB.PoisonBuff);
        }
        return extraRepeatCnt;
    }
    /// <summary>
    /// Auto-released skills cast once immediately with no repeats. Otherwise the count is 1 plus
    /// the config's and the computed extras, doubled by a 5% BaseAtkSecCast roll for player
    /// characters. For example, config 1 plus extra 1 gives three casts at 0, 0.2 and 0.4 seconds
    /// with the default 0.2-second delay.
    /// </summary>
    IEnumerator CastSkillEffect(BattleUnit caster, BattleUnitDisplay targetDisplay, SkillInstance skillInstance, SuperNumber extravalue = default)
    {
        SkillConfigSO skillConfig = _SkillSystem.GetSkillConfig(skillInstance.SkillID);
        if (skillInstance.IsAutoRelease)
        {
            GenerateSkillEffect(caster, targetDisplay, skillInstance, skillConfig, 0, extravalue);
            yield break;
        }
        int repeatCastCount = 1 + skillConfig.ExtraRepeatCastCount + GetExtraRepeatCastCount(skillInstance, caster, targetDisplay);
        if (_BattleManageSystem.IsPlayerCharacterUnit(caster) && _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.BaseAtkSecCast) && this.GetUtility<Utility>().IsSuccessTrigger(5, 0, 100))
        {
            repeatCastCount *= 2;
        }
        float repeatDelay = skillConfig.RepeatDelayTime == 0 ? 0.2f : skillConfig.RepeatDelayTime;
        for (int i = 0; i < repeatCastCount; i++)
        {
            GenerateSkillEffect(caster, targetDisplay, skillInstance, skillConfig, i, extravalue);
            yield return new WaitForSeconds(repeatDelay);
        }
    }

    /// <summary>
    /// Picks two of the five round types and two of the still-unused negative effects, then pairs
    /// them by view index. Each view reads index i from both arrays, so there must be no more
    /// selection views than entries returned.
    /// </summary>
    void GenerateSecretRealmSelections()
    {
        List<SecretRealmChallengeType> challengeTypes = new List<SecretRealmChallengeType>();
        challengeTypes.Add(SecretRealmChallengeType.Survive);
        challengeTypes.Add(SecretRealmChallengeType.Challenge);
        challengeTypes.Add(SecretRealmChallengeType.Massacre);
        challengeTypes.Add(SecretRealmChallengeType.Elite);
        challengeTypes.Add(SecretRealmChallengeType.Hunt);
        SecretRealmChallengeType[] challengeTypeArray = this.GetUtility<Utility>().GetMultiplyRandomFromArray(2, challengeTypes);
        SecretRealmNegative[] negativeEffects = this.GetUtility<Utility>().GetMultiplyRandomFromArray(2, GenerateSecretRealmNegative());
        for (int i = 0; i < SecretRealmSelectionViews.Length; i++)
        {
            SecretRealmSelectionViews[i].gameObject.SetActive(true);
            SecretRealmSelectionViews[i].SetSecretRealmSelectionTexts(challengeTypeArray[i], negativeEffects[i]);
        }
    }

    /// <summary>
    /// Starts from the five candidate negatives and drops those already in the realm's
    /// NegativeEffects, so a negative used in an earlier round is not offered again.
    /// </summary>
    List<SecretRealmNegative> GenerateSecretRealmNegative()
    {
        List<SecretRealmNegative> secretRealmNegativeList = new List<SecretRealmNegative>();
        SecretRealmNegative[] secretRealmNegativeArray = new SecretRealmNegative[]
        {
            new SecretRealmNegative(true, SkillDB.SecretRealmWeak),
            new SecretRealmNegative(true, SkillDB.SecretRealmBothSidesSuffer),
            new SecretRealmNegative(false, SkillDB.SecretRealmSuperDefense),
            new SecretRealmNegative(false, SkillDB.SecretRealmSuperResistance),
            new SecretRealmNegative(false, SkillDB.SecretRealmSuperRage)
        };
        for (int i = 0; i < secretRealmNegativeArray.Length; i++)
        {
            if (!_BattleStatsModel.SecretRealmModeInfo.NegativeEffects.Contains(secretRealmNegativeArray[i]))
            {
                secretRealmNegativeList.Add(secretRealmNegativeArray[i]);
            }
        }
        return secretRealmNegativeList;
    }

    /// <summary>
    /// Zeroes the progress and countdown sliders and hides the wave bar and countdown text.
    /// BattleProgress is hidden only for SecretRealm, whose rounds re-show it when a Massacre round
    /// is chosen.
    /// </summary>
    private void ResetBattleUI()
    {
        BattleProgress.value = 0;
        AbyssModeCountDownSlider.value = 0;
        AbyssModeProgressSlider.value = 0;
        EnemySpawnTimerBar.gameObject.SetActive(false);
        if (_BattleStatsModel.ChallengeType == ChallengeType.SecretRealm)
        {
            BattleProgress.gameObject.SetActive(false);
        }
        CountDownText.gameObject.SetActive(false);
        EnemySpawnTimerBar.ProgressSlider.value = 0;
    }

    /// <summary>
    /// Shows the boss preview and alert, then spawns the boss after STORYWAVEINTERVAL seconds
    /// unless the battle has ended meanwhile. The final boss body also spawns its two hands. The
    /// state is set to Battle afterwards, which ends the PrepareBattle phase used between realm
    /// rounds.
    /// </summary>
    public void GenerateBoss()
    {
        int bossId = _BattleManageSystem.GenerateBossId();
        UnitConfigSO unitConfigSO = _BattleManageSystem.GetUnitConfig(bossId);
        BossIncomingSprite.sprite = unitConfigSO.UnitPrefab.GetComponentInChildren<SpriteRenderer>().sprite;
        // The preview receives a new Material built from the prefab's shared material, so changes
        // to the preview do not alter the prefab's material.
        BossIncomingSprite.material = new Material(unitConfigSO.UnitPrefab.GetComponentInChildren<SpriteRenderer>().sharedMaterial);
        BossIncomingText.text = new LocalizedString("GameInfoTable", unitConfigSO.UnitName + "_Name").GetLocalizedString() + " " + new LocalizedString("GameInfoTable", "BossAlert").GetLocalizedString();
        BossAlert.SetActive(true);
        ActionKit.Delay(STORYWAVEINTERVAL, () =>
        {
            if (GameCore.GameState.Value == GameStates.BattleEnd) return;
            BossAlert.SetActive(false);
            _BattleManageSystem.SpawnBoss(bossId);
            if (bossId == UnitDB.FinalBoss_Body)
            {
                _BattleManageSystem.SpawnBoss(UnitDB.FinalBoss_LeftHand);
                _BattleManageSystem.SpawnBoss(UnitDB.FinalBoss_RightHand);
            }
            GameCore.GameState.Value = GameStates.Battle;
        }).Start(this);
    }

    /// <summary>
    /// Abyss effects are prepared before the battle system initialises. Boss challenges go straight
    /// to the boss, and secret realms wait in PrepareBattle for a round selection before fighting.
    /// </summary>
    public void InitBattle()
    {
        RefreshAbyssEffects();
        _BattleManageSystem.InitBattle();
        if (_BattleStatsModel.ChallengeType == ChallengeType.BossChanllenge)
        {
            GenerateBoss();
        }
        if (_BattleStatsModel.ChallengeType == ChallengeType.SecretRealm)
        {
            GameCore.GameState.Value = GameStates.PrepareBattle;
            GenerateSecretRealmSelections();
        }
        ShowBattleTutorial();
    }

    /// <summary>
    /// Chapters and stages both run 0 to 4, so linear index 24 (4*5+4) is the last stage of the
    /// last chapter.
    /// </summary>
    public bool IsMaxStoryStage()
    {
        return _BattleStatsModel.StoryModeInfo.CurrentStoryChapter * 5 + _BattleStatsModel.StoryModeInfo.CurrentStoryStage == 24;
    }

    /// <summary>
    /// Adventure, Abyss, boss and demonic modes restart inside the current scene, clearing the end
    /// screen, buttons, success flag and battle timer. Other modes reload the battle scene instead.
    /// </summary>
    public void ReEnterBattle()
    {
        if (_BattleStatsModel.ChallengeType == ChallengeType.Adventure || _BattleStatsModel.ChallengeType == ChallengeType.Abyss
        || _BattleStatsModel.ChallengeType == ChallengeType.BossChanllenge || _BattleStatsModel.ChallengeType == ChallengeType.DemonicAbyss)
        {
            _BattleManageSystem.ResetBattle();
            InitBattle();
            BattleEndObject.SetActive(false);
            ReturnHint.SetActive(false);
            _IsSuccess = false;
            RepeatStageButton.gameObject.SetActive(false);
            NextStageButton.gameObject.SetActive(false);
            SetAutoNextButton.SetActive(false);
            SetAutoRepeatButton.SetActive(false);
            AdventureTimer.text = "00 : 00";
            _AdventureLifeTimer = 0;
        }
        else
        {
            ScreenSwitchManager.Instance.StartFadeToBlack(SceneType.BattleScene);
        }
    }

    /// <summary>
    /// Recomputes ModifyVaule from the skill's damage effects. Each DealDmgEffect with additional
    /// damage resets the value to 0 first, so the last such effect decides the final value even if
    /// its condition fails. Buff-condition effects pay their layer cost only when enough layers
    /// exist.
    /// </summary>
    public void CalculateModifyValueFromBuff(BattleUnit caster, SkillConfigSO skillConfig, SkillInstance skillInstance)
    {
        // ConsumedRage is cleared for every skill type except ExtraSkill, so extra casts keep the
        // flag set by their parent.
        if (skillInstance.SkillType != SkillType.ExtraSkill)
        {
            skillInstance.ConsumedRage = false;
        }

        SkillEffect[] effects = skillConfig.EffectPrefab.GetComponent<SkillEffectView>().Effects;
        bool isPlayerUnit = _BattleManageSystem.IsPlayerCharacterUnit(caster);
        for (int i = 0; i < effects.Length; i++)
        {
            SkillEffect skillEffect = effects[i];
            if (skillEffect is DealDmgEffect dealDamageEffect)
            {
                if (!dealDamageEffect.HasAdditionalDmg) continue;
                skillInstance.ModifyVaule = (SuperNumber)0;
                if (dealDamageEffect.AdditionalDamageCondition == AdditionalCondition.CasterHasBuff)
                {
                    int buffLayerCost = dealDamageEffect.GetCostBuffLayers(caster);
                    if (caster.UnitBuffs.GetBuffLayer(dealDamageEffect.BuffConditional.BuffID) >= buffLayerCost)
                    {
                        skillInstance.ModifyVaule = dealDamageEffect.GetAdditionalDamage(caster.UnitStats, skillInstance, buffLayerCost);
                        if (dealDamageEffect.BuffConditional.IsCostBuffLayer && caster.UnitBuffs.GetBuffLayer(dealDamageEffect.BuffConditional.BuffID) > 0)
                            _BuffSystem.RemoveBuffLayers(caster, dealDamageEffect.BuffConditional.BuffID, buffLayerCost, skillInstance);
                    }
                }
                if (dealDamageEffect.AdditionalDamageCondition == AdditionalCondition.SacrificeSummons)
                {
                    // Random sacrifice consumes one random summon and scales the bonus from that
                    // summon's stats. Sacrificing all scales from the caster's stats by the summon
                    // count read before the summons are removed.
                    if (dealDamageEffect.SacrificeNum == SacrificeNumType.Random)
                    {
                        BattleUnit randomChosenSummon = _BattleManageSystem.GetRandomSummonUnit(true);
                        if (randomChosenSummon != null)
                        {
                            skillInstance.ModifyVaule = dealDamageEffect.GetAdditionalDamage(randomChosenSummon.UnitStats, skillInstance);
                            _BattleManageSystem.RemoveUnit(randomChosenSummon);
                        }
                    }
                    if (dealDamageEffect.SacrificeNum == SacrificeNumType.All)
                    {
                        int playerSummonUnitCnt = _BattleStatsModel.PlayerSummonedUnitAmount;
                        skillInstance.ModifyVaule = dealDamageEffect.GetAdditionalDamage(caster.UnitStats, skillInstance, playerSummonUnitCnt);
                        _BattleManageSystem.RemoveSummonUnits(true);
                    }
                }
            }
        }
        // ForgedFury needs at least 10 rage layers. It then sets ExtraDmgMultiplier to 1.3,
        // replacing the starting value of 1, and consumes exactly 10 layers.
        if (skillInstance.ContainsSupportGem(SupportGemDB.ForgedFurySup) && caster.UnitBuffs.GetBuffLayer(BuffDB.RageBuff) >= 10)
        {
            skillInstance.ExtraDmgMultiplier = 1.3f;
            _BuffSystem.RemoveBuffLayers(caster, BuffDB.RageBuff, 10, skillInstance);
        }
    }

    /// <summary>
    /// Abyss only. Slot i is shown when the AbyssEffectType with value i is active, so slot order
    /// must follow that enum's values.
    /// </summary>
    public void RefreshAbyssEffects()
    {
        if (_BattleStatsModel.ChallengeType != ChallengeType.Abyss) return;
        this._BattleManageSystem.InitAbyssEffect();
        for (int i = 0; i < AbyssEffectSlots.Length; i++)
        {
            AbyssEffectSlots[i].gameObject.SetActive(_BattleStatsModel.ActiveAbyssEffectTypes.Contains((AbyssEffectType)i));
        }
    }
}
