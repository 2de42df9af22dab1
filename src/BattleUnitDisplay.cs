/*
 * Draws one battle slot, fixed by BattlePosition, and keeps it in step with the battle through
 * framework events. Awake caches the battle system, subscribes every handler until the object is
 * destroyed, wires pointer input and then hides the slot, so Init must be called after Awake to
 * show it for the unit now at that position. Position events are matched by BattlePosition, while
 * damage, heal and dodge events are matched by identity against the unit GetUnitInstance currently
 * returns. The animation controller set up in Init is shared by the die, remove, damage, cast and
 * revive paths, several of which check it for null before use.
 */
using System;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DamageNumbersPro;
using UnityEngine.Localization;
using TMPro;

using QFramework;

public class BattleUnitDisplay : MonoBehaviour, IController
{
    // 战斗单位的信息
    public BattlePosition BattlePosition;

    // 战斗单位的显示
    public Image UnitDisplay;
    public ResourceBar HpBar;
    public ResourceBar MpBar;
    public ResourceBar ShieldBar;

    // 各种攻击进度条
    public AttackProgressBar BaseAttackProgress;
    public AttackProgressBar SubBaseAttackProgress;
    public AttackProgressBar CastProgress;

    // 被选中的目标指示器
    public Image IsPickedTarget;

    // 战斗单位的渲染相关
    public Transform UnitTransform;
    public GameObject UnitInstance;
    public GameObject TakeDamageEffect;
    public UnitAnimController UnitAnimCtr;
    // 受伤数字相关
    public DamageNumber DamageNum;
    public DamageNumber CritNum;
    public DamageNumber MissNum;
    public DamageNumber BlockNum;

    // 名称
    public TextMeshProUGUI NameText;

    // 治疗相关
    public GameObject HealEffect;
    public DamageNumber HealNum;

    // 召唤物持续时间
    public ResourceBar SummonLifeTimeBar;
    
    // 怪物边框
    public Image BorderImg;
    public Sprite[] ResourceBorders;

    /// <summary>
    /// Cached in Awake. Init, Revive, UpdateUnitDisplay, GetUnitInstance, the remove handler and
    /// the cast callback all rely on it, so none of them may run before Awake.
    /// </summary>
    private BattleManageSystem _BattleManageSystem;
    /// <summary>
    /// True between pointer down and pointer up on the unit image. Update turns it into a repeated
    /// click attack, and OnDisable clears it.
    /// </summary>
    private bool _IsPressing = false;


    private void Awake()
    {
        _BattleManageSystem = this.GetSystem<BattleManageSystem>();

        // On death the three attack bars are hidden for every unit. Player and player-pet displays
        // then stay active and keep their animation controller, so Revive can reuse it. Any other
        // unit's slot is hidden and its references are dropped.
        this.RegisterEvent<BattleUnitDieEvent>(e =>
        {
            if (e.BattleUnit.BattlePosition == BattlePosition)
            {
                // 死亡时的行为
                if (UnitAnimCtr != null)
                {
                    UnitAnimCtr.PlayDieAnimation();
                }
                BaseAttackProgress.gameObject.SetActive(false);
                SubBaseAttackProgress.gameObject.SetActive(false);
                CastProgress.gameObject.SetActive(false);

                if (e.BattleUnit.UnitType == BattleUnitType.Player || e.BattleUnit.UnitType == BattleUnitType.PlayerPet)
                {
                    return;
                }

                gameObject.SetActive(false);

                UnitAnimCtr = null;
                UnitInstance = null;
            }
        }).UnRegisterWhenGameObjectDestroyed(gameObject);

        // Removal hides the slot whether or not the unit died. Player-character units lose their
        // model at once through Destroy, and other units fade out through the controller. Both
        // cases forget the controller and model, so animation calls from later events are skipped.
        this.RegisterEvent<RemoveBattleUnitEvent>(e =>
        {
            if (e.BattleUnit.BattlePosition == BattlePosition)
            {
                gameObject.SetActive(false);

                if(_BattleManageSystem.IsPlayerCharacterUnit(e.BattleUnit))
                {
                    Destroy(UnitAnimCtr.UnitObject);
                }
                else if(UnitAnimCtr != null)
                {
                    UnitAnimCtr.PlayFadeOutAnimation();            
                }

                UnitAnimCtr = null;
                UnitInstance = null;
            }
        }).UnRegisterWhenGameObjectDestroyed(gameObject);

        this.RegisterEvent<BattleUnitResourceModifyEvent>(e =>
        {
            if (e.BattleUnit.BattlePosition == BattlePosition)
            {
                // Any other ResourceType value leaves every bar unchanged.
                switch (e.ResourceType)
                {
                    case ResourceType.HP:
                        HpBar.SetValue(e.BattleUnit.CurHp, e.BattleUnit.UnitStats.MaxHP);
                        break;
                    case ResourceType.MP:
                        MpBar.SetValue(e.BattleUnit.CurMp, e.BattleUnit.UnitStats.MaxMP);
                        break;
                    case ResourceType.Shield:
                        ShieldBar.SetValue(e.BattleUnit.CurShield, e.BattleUnit.UnitStats.MaxShield);
                        break;
                    case ResourceType.SummonLifeTime:
                        // The summon bar shows time remaining. With SummonDuration 10 and
                        // SummonLifeTimer 3 it is set to 7 of 10.
                        SummonLifeTimeBar.SetValue(e.BattleUnit.SummonDuration - e.BattleUnit.SummonLifeTimer, e.BattleUnit.SummonDuration);
                        break;
                }
            }
        }).UnRegisterWhenGameObjectDestroyed(gameObject);

        this.RegisterEvent<TakeDamageEvent>(e =>
        {
            // Damage, heal and dodge events carry the target unit instead of a position, so they
            // are matched by reference against the unit this slot currently resolves to.
            if (ReferenceEquals(e.Target, GetUnitInstance()))
            {
                TakeDamage(e.Damage);
            }
        }).UnRegisterWhenGameObjectDestroyed(gameObject);

        this.RegisterEvent<BattleUnitHealEvent>(e =>
        {
            if (ReferenceEquals(e.Target, GetUnitInstance()))
            {
                Heal(e.HealAmount);
            }
        }).UnRegisterWhenGameObjectDestroyed(gameObject);

        this.RegisterEvent<DodgeEvent>(e =>
       {
           if (ReferenceEquals(e.Target, GetUnitInstance()))
           {
               DodgeAttack(e.Attacker, e.SkillInstance);
           }
       }).UnRegisterWhenGameObjectDestroyed(gameObject);

        this.RegisterEvent<BattleUnitAttackProgressModifyEvent>(e =>
        {
            if (e.BattleUnit.BattlePosition == BattlePosition)
            {
                // 获取进度条
                AttackProgressBar progressBar = null;
                // An unknown progress type leaves progressBar null, and the event is ignored.
                if (e.ProgressType == AttackProgressType.BaseAttack)
                {
                    progressBar = BaseAttackProgress;
                }
                else if (e.ProgressType == AttackProgressType.SubBaseAttack)
                {
                    progressBar = SubBaseAttackProgress;
                }
                else if (e.ProgressType == AttackProgressType.Cast)
                {
                    progressBar = CastProgress;
                }

                // 更新进度条
                if (progressBar != null)
                {
                    // 如果进度为0，则取消进度条
                    if (e.Progress == 0)
                    {
                        // Progress of exactly 0 means the bar is cancelled, so its countdown is
                        // reset to zero and it is hidden.
                        progressBar.SetCountDownValue(0f, 0f);
                        progressBar.gameObject.SetActive(false);
                    }
                    else
                    {
                        // 如果进度条没有激活，则激活
                        if (!progressBar.gameObject.activeSelf)
                        {
                            progressBar.gameObject.SetActive(true);
                            progressBar.SetSkill(e.SkillInstance);
                        }

                        progressBar.SetCountDownValue(e.Progress, e.TimeLeft);
                    }
                }
            }
        }).UnRegisterWhenGameObjectDestroyed(gameObject);

        this.RegisterEvent<PickTargetEvent>(e =>
        {
            // Every display receives this event. Each shows its marker only when its own position
            // equals the target and hides it otherwise, so picking a new target clears the old
            // marker.
            IsPickedTarget.gameObject.SetActive(BattlePosition == e.TargetPosition);
        }).UnRegisterWhenGameObjectDestroyed(gameObject);

        // 点击攻击
        this.GetUtility<Utility>().AddEventTrigger(UnitDisplay.GetComponent<EventTrigger>(), EventTriggerType.PointerClick, e =>
        {
            if (GameCore.GameState.Value == GameStates.Battle)
            {
                this.SendCommand(new ClickAttackCommand(GetUnitInstance()));
            }
        });

        // 按下开始
        this.GetUtility<Utility>().AddEventTrigger(UnitDisplay.GetComponent<EventTrigger>(), EventTriggerType.PointerDown, e =>
        {
            _IsPressing = true;
        });

        // 按下结束
        this.GetUtility<Utility>().AddEventTrigger(UnitDisplay.GetComponent<EventTrigger>(), EventTriggerType.PointerUp, e =>
        {
            _IsPressing = false;
        });

        // 注册施法动作
        this.RegisterEvent<UnitCastSequenceEvent>(e =>
        {
            // The caster is matched by its DisplayType and Position fields, and only while an
            // animation controller exists. A non-player unit whose controller was nulled by death
            // or removal therefore starts no cast.
            if (e.Caster.BattlePosition.DisplayType == BattlePosition.DisplayType && e.Caster.BattlePosition.Position == BattlePosition.Position && UnitAnimCtr != null)
            {
                // A skill type other than NormalAttack or ActiveSkill plays no animation but is
                // still handed to the cast sequence below.
                if (e.SkillInstance.SkillType == SkillType.NormalAttack)
                {
                    UnitAnimCtr.PlayNormalAttackAnimation();
                }
                if (e.SkillInstance.SkillType == SkillType.ActiveSkill)
                {
                    UnitAnimCtr.PlaySkillAnimation();
                }

                // The coroutine runs on the animation controller, not on this display.
                // RegisterCastSequence receives DelayTime and a callback that asks the battle
                // system to cast the skill at the target.
                UnitAnimCtr.StartCoroutine(UnitAnimCtr.RegisterCastSequence(e.DelayTime, () =>
                {
                    _BattleManageSystem.CastSkill(e.Caster, e.Target, e.SkillInstance);
                }));
            }
        }).UnRegisterWhenGameObjectDestroyed(gameObject);

        // The slot stays hidden until Init, while the subscriptions above stay live.
        gameObject.SetActive(false);
    }

    public void OnDisable()
    {
        // Clearing the hold flag here means a slot that is hidden while held does not resume
        // attacking when it is shown again.
        _IsPressing = false;
    }



    /// <summary>
    /// Builds the slot from the unit now at BattlePosition. The bars are filled, the summon bar is
    /// shown only for summons, the attack bars are hidden, and the slot is shown before the model
    /// is created.
    /// </summary>
    public void Init()
    {
        BattleUnit unit = GetUnitInstance();

        // This is the default border. It is replaced below for EnhanceEnemy (index 1) and Boss
        // (index 2), so ResourceBorders needs three entries when those types appear.
        BorderImg.sprite = ResourceBorders[0];

        // 初始化血条等状态
        HpBar.SetValue(unit.CurHp, unit.UnitStats.MaxHP);
        MpBar.SetValue(unit.CurMp, unit.UnitStats.MaxMP);
        ShieldBar.SetValue(unit.CurShield, unit.UnitStats.MaxShield);
        SummonLifeTimeBar.gameObject.SetActive(unit.IsSummon);

        // 攻击进度条默认隐藏
        BaseAttackProgress.gameObject.SetActive(false);
        SubBaseAttackProgress.gameObject.SetActive(false);
        CastProgress.gameObject.SetActive(false);

        gameObject.SetActive(true);

        // 获取怪物的预制体
        if (unit.UnitId >= 0)
        {
            UnitConfigSO unitConfigSO = _BattleManageSystem.GetUnitConfig(unit.UnitId);

            // 名称
            NameText.text = "Lv." + unit.Level.ToString() + " " + new LocalizedString("GameInfoTable", unitConfigSO.UnitName+"_Name").GetLocalizedString();

            // The prefab is instantiated under UnitTransform, and its animation controller is
            // looked up among its children.
            UnitInstance = Instantiate(unitConfigSO.UnitPrefab, UnitTransform);
            UnitAnimCtr = UnitInstance.GetComponentInChildren<UnitAnimController>();
            
            if(unit.UnitType == BattleUnitType.EnhanceEnemy)
            {
                UnitAnimCtr.SetEnhanceStatus();
                BorderImg.sprite = ResourceBorders[1];
            }
            if(unit.UnitType == BattleUnitType.Boss)
            {
                BorderImg.sprite = ResourceBorders[2];
            }
        }
        // This runs for every unit, so the controller, new or kept, is told this slot's position.
        UnitAnimCtr.BattlePosition = BattlePosition;
    }


    /// <summary>
    /// While the pointer is held on a slot whose display type is not Player, during battle, a click
    /// attack command is sent every frame.
    /// </summary>
    private void Update()
    {
        if (_IsPressing)
        {
            if(BattlePosition.DisplayType == BattleUnitDisplayType.Player)
            {
                return;
            }

            if (GameCore.GameState.Value == GameStates.Battle)
            {
                this.SendCommand(new ClickAttackCommand(GetUnitInstance()));
            }
        }
    }



    /// <summary>
    /// Spawns a Miss number at the unit's position when MissNum is assigned.
    /// </summary>
    public void DodgeAttack(BattleUnit attacker, SkillInstance skillInstance)
    {
        if (MissNum != null)
        {
            MissNum.Spawn(UnitTransform.position, "Miss");
        }
    }

    /// <summary>
    /// The hit effect and hit animation play for every damage event, including zero damage. One
    /// number is then spawned, chosen in the order blocked, critical, normal, and each branch is
    /// skipped if its prefab is missing or its setting hides it.
    /// </summary>
    public void TakeDamage(Damage damage)
    {
        // 受击特效（伤害量为0也会触发）
        if (TakeDamageEffect != null && !this.GetModel<GameCoreModel>().GameSaveData.Settings.IsBlockVFX)
        {
            Vector3 pos = UnitTransform.position;
            pos.y += 1;
            // Spawned one unit above the unit's position and parented to UnitTransform, so it
            // follows the model.
            Instantiate(TakeDamageEffect, pos, Quaternion.identity, UnitTransform);
        }

        // 受击动画
        if (UnitAnimCtr != null)
        {
            UnitAnimCtr.PlayHitAnimation();
        }

        // 跳字
        GameSettings settings = this.GetModel<GameCoreModel>().GameSaveData.Settings;
        string suStr = this.GetUtility<Utility>().GetSuperNumberString(damage.DamageValue, settings.SuperNumberShowType);

        // Blocked numbers obey the normal-attack hide setting. A blocked hit whose number is
        // skipped falls through to the checks below, so a blocked critical can still show as a
        // critical.
        if (damage.IsBlocked && BlockNum != null && !settings.IsHideNorAtkNum)
        {
            BlockNum.Spawn(UnitTransform.position, suStr);
        }
        else if (damage.IsCritical && CritNum != null && !settings.IsHideCritNum)
        {
            CritNum.Spawn(UnitTransform.position, suStr);
        }
        else if (DamageNum != null && !settings.IsHideNorAtkNum)
        {
            DamageNum.Spawn(UnitTransform.position, suStr);
        }
    }

    /// <summary>
    /// Restores the kept animation controller, refreshes the three bars from the unit's current
    /// values and asks the battle system to pick a target for it again. The attack bars stay hidden
    /// until the next progress event shows them.
    /// </summary>
    public void Revive()
    {
        if (UnitAnimCtr != null)
        {
            UnitAnimCtr.Revive();
        }

        // 更新血条、MP和护盾
        BattleUnit unit = GetUnitInstance();
        HpBar.SetValue(unit.CurHp, unit.UnitStats.MaxHP);
        MpBar.SetValue(unit.CurMp, unit.UnitStats.MaxMP);
        ShieldBar.SetValue(unit.CurShield, unit.UnitStats.MaxShield);

        _BattleManageSystem.AutoPickUnitTarget(unit);
    }

    /// <summary>
    /// Follows the same pattern as TakeDamage. An optional effect appears one unit above the model,
    /// then a heal number unless the settings hide it.
    /// </summary>
    public void Heal(SuperNumber healAmount)
    {
        // 特效
        if (HealEffect != null && !this.GetModel<GameCoreModel>().GameSaveData.Settings.IsBlockVFX)
        {
            Vector3 pos = UnitTransform.position;
            pos.y += 1;
            Instantiate(HealEffect, pos, Quaternion.identity, UnitTransform);
        }

        // 跳字
        if (HealNum != null && !this.GetModel<GameCoreModel>().GameSaveData.Settings.IsHideHealNum)
        {
            string suStr = this.GetUtility<Utility>().GetSuperNumberString(healAmount, this.GetModel<GameCoreModel>().GameSaveData.Settings.SuperNumberShowType);
            HealNum.Spawn(UnitTransform.position, suStr);
        }
    }


    /// <summary>
    /// Not cached. Each call asks the battle system for the unit at BattlePosition, so it follows
    /// any replacement at this slot.
    /// </summary>
    public BattleUnit GetUnitInstance()
    {
        return _BattleManageSystem.GetUnitInstance(BattlePosition);
    }

    /// <summary>
    /// Every framework call this controller makes (systems, models, utilities, events, commands)
    /// resolves through the architecture returned here.
    /// </summary>
    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }

    /// <summary>
    /// Refreshes the name and the three bars for the current unit, and leaves model, border, summon
    /// bar and attack bars untouched.
    /// </summary>
    public void UpdateUnitDisplay()
    {
        BattleUnit unit = GetUnitInstance();

        // 名称
        UnitConfigSO unitConfigSO = _BattleManageSystem.GetUnitConfig(unit.UnitId);
        NameText.text = "Lv." + unit.Level.ToString() + " " + new LocalizedString("GameInfoTable", unitConfigSO.UnitName + "_Name").GetLocalizedString();

        // 更新血条、MP和护盾
        HpBar.SetValue(unit.CurHp, unit.UnitStats.MaxHP);
        MpBar.SetValue(unit.CurMp, unit.UnitStats.MaxMP);
        ShieldBar.SetValue(unit.CurShield, unit.UnitStats.MaxShield);
    }

}
