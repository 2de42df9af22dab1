/*
 * Runs one spawned skill effect through its life in battle. Init stores the caster, target and a
 * copy of the skill, and scales the effect for area skills. The effect then fires once, by a
 * timer, by an outside call, or when the last of its required clicks is made. CastSkillEffect
 * resolves each hit: a dodge check, feedback, running the serialized SkillEffect list, and passive
 * follow-ups. Update and particle callbacks end the effect, which is then pooled or destroyed
 * according to the skill config; ResetSkillEffect must restore a reused instance before its next
 * Init.
 */
using QFramework;
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;

public class SkillEffectView : MonoBehaviour, IController, IPointerClickHandler
{
    /// <summary>
    /// Radius of the hit circle that CastSkill uses for area skills; Init multiplies it together
    /// with the transform scale.
    /// </summary>
    public float EffectRadius = 1f;

    /// <summary>
    /// When set, Update counts TriggerTime seconds and then calls CastSkill once.
    /// </summary>
    [Header("Trigger by time")] public bool IsTriggerByTime;
    public float TriggerTime;

    /// <summary>
    /// Effects are run in array order for every resolved hit; an empty array still plays hit
    /// feedback and the passive follow-ups.
    /// </summary>
    [SerializeReference] public SkillEffect[] Effects;
    public SkillInstance SkillInstance;
    public Transform EffectTransform;

    public AudioClip SkillSound; // 技能释放音效

    public GameObject HitEffect;
    public bool IsHitShake = false;
    public AudioClip HitSound; // 技能结算音效

    /// <summary>
    /// Clicks still needed before the effect ends; while above zero, the effect lives at most
    /// ClickDuration seconds.
    /// </summary>
    public int ClickCount = 0;
    /// <summary>
    /// If set, using up the clicks casts the skill before the effect finishes; otherwise the effect
    /// just ends.
    /// </summary>
    public bool IsClickEndCast = false;
    public float ClickDuration = 0f;
    public TextMeshPro ClickCountText;
    public GameObject ClickEffect;

    // 内部变量
    protected BattleUnitDisplay _TargetDisplay;
    protected BattleUnit _Caster;

    /// <summary>
    /// Advances only while IsTriggerByTime is set and the effect has not fired yet.
    /// </summary>
    private float _TriggerTimer = 0f; // 技能触发计时
    /// <summary>
    /// Set by every cast path and cleared only by ResetSkillEffect, so the timed trigger fires at
    /// most once per use.
    /// </summary>
    private bool _IsTrigger = false;

    /// <summary>
    /// Chosen in Init from the skill's AreaOfEffect tag; it switches CastSkill between a circle
    /// overlap and the single stored target.
    /// </summary>
    private bool _IsAreaEffect = false;

    private BuffSystem _BuffSystem;

    private float _LifeTime = 0f;

    /// <summary>
    /// Includes inactive children so that Update and OnParticleSystemStopped can tell when every
    /// system has died out.
    /// </summary>
    private ParticleSystem[] _Particles;

    public void Start()
    {
        _TriggerTimer = 0f;
        _IsTrigger = false;

        _BuffSystem = this.GetSystem<BuffSystem>();
        _Particles = GetComponentsInChildren<ParticleSystem>(true);
    }

    void OnEnable()
    {
        if (SkillSound != null)
        {
            SoundManager.Instance.PlayEffect(SkillSound);
        }
    }

    /// <summary>
    /// Several end conditions are checked in turn: battle state, click timeout and finished
    /// particles. AutoClick then runs last, once per frame.
    /// </summary>
    public void Update()
    {
        // An effect still alive when the battle ends, or during preparation, is removed at once.
        if (GameCore.GameState.Value == GameStates.BattleEnd || GameCore.GameState.Value == GameStates.PrepareBattle)
        {
            EffectFinished();
        }

        if (IsTriggerByTime && !_IsTrigger)
        {
            _TriggerTimer += Time.deltaTime;
            if (_TriggerTimer >= TriggerTime)
            {
                CastSkill();
                // The reset is harmless, because CastSkill sets _IsTrigger and stops further
                // counting.
                _TriggerTimer = 0f;
            }
        }

        // The click lifetime counts only while clicks remain, so an effect without clicks never
        // times out here.
        if (ClickCount > 0)
        {
            _LifeTime += Time.deltaTime;
            if (_LifeTime > ClickDuration)
            {
                EffectFinished();
            }
        }

        // The particle end is checked only after the cast, so a timed effect is not removed while
        // it waits. An effect with no particle systems is never ended here.
        if (_IsTrigger && _Particles.Length != 0 && !HasLiveParticles())
        {
            EffectFinished();
        }

        AutoClick();
    }

    /// <summary>
    /// Returns true if any cached system, including its children, still has particles; an empty
    /// cache returns false.
    /// </summary>
    private bool HasLiveParticles()
    {
        for (int i = 0; i < _Particles.Length; i++)
        {
            if (_Particles[i].IsAlive(true))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// With isDiffSkill the effect keeps its own serialized SkillInstance and its SkillID, and
    /// takes only level, support gems and modifiers from the casting skill. Otherwise it works on a
    /// new copy. Scale and radius are multiplied, not set, so a reused object must be reset first
    /// or the factors build up.
    /// </summary>
    public void Init(BattleUnit caster, BattleUnitDisplay target, SkillInstance skillInstance, int repeatCount = 0,
        bool isDiffSkill = false)
    {
        _TargetDisplay = target;
        _Caster = caster;
        if (isDiffSkill)
        {
            this.SkillInstance.CopySupportGems(skillInstance);
            this.SkillInstance.Level = skillInstance.Level;
            this.SkillInstance.RealLevel = skillInstance.RealLevel;
            this.SkillInstance.AutoCastSkill = skillInstance.AutoCastSkill;
            this.SkillInstance.ModifyVaule = skillInstance.ModifyVaule;
            this.SkillInstance.ExtraDmgMultiplier = skillInstance.ExtraDmgMultiplier;
            this.SkillInstance.IsAutoRelease = skillInstance.IsAutoRelease;
            this.SkillInstance.ConsumedRage = skillInstance.ConsumedRage;
        }
        else
        {
            this.SkillInstance = new SkillInstance(skillInstance);
        }

        _LifeTime = 0f;

        var playerModel = this.GetModel<PlayerModel>();

        // For the player's Ignite with IgniteExplode, the visual scale doubles; EffectRadius is
        // left unchanged here.
        if (this.GetSystem<BattleManageSystem>().IsPlayerCharacterUnit(_Caster) &&
            this.SkillInstance.SkillID == SkillDB.Ignite &&
            playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.IgniteExplode))
        {
            EffectTransform.localScale *= 2f;
        }

        if (this.GetSystem<SkillSystem>().GetSkillConfig(this.SkillInstance.SkillID).Tags
                .Contains(SkillTag.AreaOfEffect))
        {
            _IsAreaEffect = true;

            // The stat is a percent. For example, 120 gives 1.2, ExpandSup makes that 1.8, and
            // FocusSup as well gives 1.08.
            float areaMulti = caster.UnitStats.GetStatsValue(StatsType.AreaEffectRange_Percent) / 100f;

            if (this.SkillInstance.ContainsSupportGem(SupportGemDB.ExpandSup))
            {
                areaMulti *= 1.5f;
            }

            if (this.SkillInstance.ContainsSupportGem(SupportGemDB.FocusSup))
            {
                areaMulti *= 0.6f;
            }

            if (this.GetSystem<BattleManageSystem>().IsPlayerCharacterUnit(_Caster))
            {
                // The size grows by 10% per repeat, compounded. For example, repeatCount 2 gives
                // 1.1^2 = 1.21.
                if (playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.RepeatCastEnhance))
                {
                    // 尺寸随重复次数增加
                    areaMulti *= Mathf.Pow(1.1f, repeatCount);
                }

                if (playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ChargeRelese) &&
                    this.SkillInstance.SkillType == SkillType.ActiveSkill)
                {
                    // The charge count is the attack interval rounded down. For example, an
                    // interval of 2.5 gives 2 charges and a factor of 1.15^2 = 1.3225.
                    int chargeCount = Mathf.FloorToInt(this.GetSystem<SkillSystem>().GetAttackInterval(
                        this.SkillInstance,
                        this.GetSystem<BattleManageSystem>().GetAtkSpd(caster,
                            this.SkillInstance.SkillType == SkillType.NormalAttack)));
                    areaMulti *= Mathf.Pow(1.15f, chargeCount);
                }
            }

            // The visual scale and the hit radius get the same factor, so the gizmo circle matches
            // what is drawn.
            EffectTransform.localScale *= areaMulti;
            EffectRadius *= areaMulti;
        }
    }

    public void SetCaster(BattleUnit caster)
    {
        _Caster = caster;
    }

    public void SetTarget(BattleUnitDisplay target)
    {
        _TargetDisplay = target;
    }

    void OnDrawGizmos()
    {
        if (EffectTransform == null)
        {
            return;
        }

        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(EffectTransform.position, EffectRadius);
    }

    /// <summary>
    /// Area skills hit every collider in the circle whose tag belongs to the caster's opposing
    /// side. Other skills hit the target stored by Init or SetTarget. Either path marks the effect
    /// as triggered.
    /// </summary>
    public void CastSkill()
    {
        if (_IsAreaEffect)
        {
            var hitColliders = Physics2D.OverlapCircleAll(EffectTransform.position, EffectRadius);
            foreach (var hit in hitColliders)
            {
                if (hit != null)
                {
                    if ((_Caster.BattlePosition.DisplayType == BattleUnitDisplayType.Player &&
                         hit.gameObject.tag == "Enemy") ||
                        (_Caster.BattlePosition.DisplayType == BattleUnitDisplayType.Enemy &&
                         hit.gameObject.tag == "Player"))
                    {
                        // CastSkillOnTarget also overwrites _TargetDisplay, so after an area cast
                        // it holds the last unit that was hit.
                        UnitAnimController hitTarget = hit.GetComponent<UnitAnimController>();
                        CastSkillOnTarget(hitTarget.Parent, hitTarget.transform);
                    }
                }
            }
        }
        else
        {
            CastSkillEffect(_Caster, _TargetDisplay, SkillInstance, _TargetDisplay.UnitTransform);
        }

        _IsTrigger = true;
    }

    /// <summary>
    /// Used for hits that are not the stored target. It records the new target and passes penetrate
    /// and bounce counts on to the effects.
    /// </summary>
    public void CastSkillOnTarget(BattleUnitDisplay targetDiaplay, Transform targetTransform,
        int penetrateCnt = 0, int bounceCnt = 0)
    {
        SetTarget(targetDiaplay);
        CastSkillEffect(_Caster, targetDiaplay, SkillInstance, targetTransform, penetrateCnt, bounceCnt);

        _IsTrigger = true;
    }

    /// <summary>
    /// Resolves one hit in this order: dodge, feedback (shake, sound, VFX), Envenom, the Effects
    /// list, triggers per skill type, the player's passive extras, and PotionKnife. A dodge returns
    /// before any of the later steps.
    /// </summary>
    public void CastSkillEffect(BattleUnit caster, BattleUnitDisplay targetDiaplay,
        SkillInstance skillInstance, Transform targetTransform, int penetrateCnt = 0, int bounceCnt = 0)
    {
        if (caster == null)
        {
            return;
        }

        // The unit may be null; later checks guard the places that use it.
        BattleUnit targetUnit = targetDiaplay.GetUnitInstance();

        // On a dodge, the target gets its DodgeRegenShield amount as shield. A player target also
        // feeds the energy pool and may counter with the click skill or gain a buff.
        if (this.GetSystem<BattleManageSystem>().IsDodge(caster, targetUnit, skillInstance))
        {
            //闪避事件
            if (this.GetSystem<BattleManageSystem>().IsPlayerCharacterUnit(targetUnit))
            {
                this.GetSystem<BattleManageSystem>().UpdateAutoCastSkillEnergyPool(GenEnergyType.Dodge);

                var playerModel = this.GetModel<PlayerModel>();
                if (playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.DodgeBaseAtk) &&
                    this.GetUtility<Utility>().IsSuccessTrigger(5))
                {
                    this.GetSystem<BattleManageSystem>()
                        .CastSkill(targetUnit, caster.BattlePosition,
                            this.GetSystem<SkillSystem>().GetClickSkillInstance());
                }

                if (playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.RogueBootsDodgeDark))
                {
                    _BuffSystem.AddBuff(targetUnit, targetUnit, BuffDB.RogueBootsDodgeDarkDark);
                }
            }

            this.GetSystem<BattleManageSystem>().UnitRegen(targetUnit,
                targetUnit.UnitStats.GetStatsValue(StatsType.DodgeRegenShield), ResourceType.Shield);

            return;
        }

        // 相机震动表现
        if (IsHitShake && !this.GetModel<GameCoreModel>().GameSaveData.Settings.IsCameraShakeDisabled)
        {
            CameraShake.Instance.ShakeWithDecay();
        }

        // 播放命中音效
        if (HitSound != null)
        {
            SoundManager.Instance.PlayEffect(HitSound);
        }

        // 播放命中特效
        if (HitEffect != null && !this.GetModel<GameCoreModel>().GameSaveData.Settings.IsBlockVFX)
        {
            // The VFX copy may contain its own SkillEffectView. Those components are disabled so
            // that the copy only plays visuals and never casts or finishes anything.
            GameObject hitEffect = Instantiate(HitEffect, targetTransform.position, Quaternion.identity);
            foreach (var effectView in hitEffect.GetComponentsInChildren<SkillEffectView>(true))
            {
                effectView.enabled = false;
            }

            // The copy is destroyed after the longest particle time, estimated by
            // GetParticleLifetime.
            Destroy(hitEffect, GetParticleLifetime(hitEffect));
        }

        // A hit can be resolved before Start has run on this object, so the buff system is fetched
        // here if it is still missing.
        if (_BuffSystem == null)
        {
            _BuffSystem = this.GetSystem<BuffSystem>();
        }

        // Envenom adds an extra poison skill only when the target stands at a different battle
        // position from the caster.
        if (skillInstance.ContainsSupportGem(SupportGemDB.EnvenomSup) && targetDiaplay.BattlePosition !=
            caster.BattlePosition)
        {
            this.GetSystem<BattleManageSystem>()
                .CastSkill(caster, targetDiaplay.BattlePosition,
                    new SkillInstance(SkillDB.EnvenomSup, skillInstance.RealLevel, SkillType.ExtraSkill,
                        skillInstance.IsAutoRelease));
        }

        for (int i = 0; i < Effects.Length; i++)
        {
            Effects[i].CastSkill(caster, targetDiaplay, skillInstance, penetrateCnt, bounceCnt);
        }

        if (skillInstance.SkillType == SkillType.NormalAttack)
        {
            _BuffSystem.TriggerBuffEvent(caster, targetUnit, EventBuffTriggerType.BaseAttackHit);

            // Normal attacks on poisoned, bleeding or ignited targets can set off the player's
            // matching special effects. Each check is independent, so one hit can trigger several.
            if (targetUnit != null && targetUnit.UnitBuffs.HasBuff(BuffDB.PoisonBuff) &&
                this.GetSystem<BattleManageSystem>().IsPlayerCharacterUnit(caster))
            {
                var playerModel = this.GetModel<PlayerModel>();
                if (playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.BAtkPoisonSpread))
                {
                    this.GetSystem<BattleManageSystem>()
                        .CastSkill(caster, targetUnit.BattlePosition,
                            new SkillInstance(SkillDB.BAtkPoisonSpread, caster.Level, SkillType.ExtraSkill,
                                skillInstance.IsAutoRelease));
                }
            }

            if (targetUnit != null && targetUnit.UnitBuffs.HasBuff(BuffDB.BleedBuff) &&
                this.GetSystem<BattleManageSystem>().IsPlayerCharacterUnit(caster))
            {
                var playerModel = this.GetModel<PlayerModel>();
                if (playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.AttakBleedAs))
                {
                    _BuffSystem.AddBuff(caster, caster, BuffDB.AttakBleedAs);
                }
            }

            if (targetUnit != null && targetUnit.UnitBuffs.HasBuff(BuffDB.Ignite) &&
                this.GetSystem<BattleManageSystem>().IsPlayerCharacterUnit(caster))
            {
                var playerModel = this.GetModel<PlayerModel>();
                if (playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.BaseAtkDealIgniteDmg))
                {
                    // Applies one extra tick of the target's existing Ignite periodic effect right
                    // away.
                    BuffInstance buffInstance = targetUnit.UnitBuffs.GetBuffInstance(BuffDB.Ignite);
                    (buffInstance.BuffSO as PeriodicEffectBuffSO).Effect.ApplyEffect(targetUnit, buffInstance);
                }
            }
        }
        else if (skillInstance.SkillType == SkillType.ClickAttack)
        {
            // Click attacks fire the ClickAttackHit buff event. For the player, a hit consumes a
            // ProjMarkTrigger mark and turns it into ProjMark, and may proc AimingStanceOnBow.
            _BuffSystem.TriggerBuffEvent(caster, targetUnit, EventBuffTriggerType.ClickAttackHit);

            if (this.GetSystem<BattleManageSystem>().IsPlayerCharacterUnit(caster))
            {
                var playerModel = this.GetModel<PlayerModel>();
                if (playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ProjMark))
                {
                    if (targetUnit != null && targetUnit.UnitBuffs.HasBuff(BuffDB.ProjMarkTrigger))
                    {
                        _BuffSystem.RemoveBuff(targetUnit, BuffDB.ProjMarkTrigger);
                        _BuffSystem.AddBuff(caster, targetUnit, BuffDB.ProjMark);
                    }
                }

                if (playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.AimingStanceOnBow))
                {
                    if (targetUnit != null && this.GetUtility<Utility>().IsSuccessTrigger(25))
                    {
                        this.GetSystem<BattleManageSystem>()
                            .CastSkill(caster, targetUnit.BattlePosition,
                                new SkillInstance(SkillDB.AimingStanceOnBow, 1, SkillType.ExtraSkill, false));
                    }
                }
            }
        }
        else if (skillInstance.SkillType == SkillType.ActiveSkill)
        {
            // The ActiveSkillHit event fires only when the target is on the enemy side.
            if (targetUnit != null && targetUnit.BattlePosition.DisplayType == BattleUnitDisplayType.Enemy)
            {
                _BuffSystem.TriggerBuffEvent(caster, targetUnit, EventBuffTriggerType.ActiveSkillHit);
            }
        }

        //额外逻辑
        if (this.GetSystem<BattleManageSystem>().IsPlayerCharacterUnit(caster))
        {
            var playerModel = this.GetModel<PlayerModel>();
            // Thorns adds Ignite to the target only while the caster itself is ignited.
            if (skillInstance.SkillID == SkillDB.Thorns && playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ThornsIgnite))
            {
                if (caster.UnitBuffs.HasBuff(BuffDB.Ignite))
                {
                    this.GetSystem<BattleManageSystem>()
                        .CastSkill(caster, targetUnit.BattlePosition,
                            new SkillInstance(SkillDB.AddIgnite, caster.Level, SkillType.ExtraSkill,
                                skillInstance.IsAutoRelease));
                }
            }

            if (playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.SplashStun) && skillInstance.SkillID == SkillDB.Splash)
            {
                _BuffSystem.AddBuff(caster, targetUnit, BuffDB.StunBuff, null, 1f);
            }

            // Active skills stun for 3 seconds any target that has CompleteArmorBreak.
            if (playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.SkillStunCArmorBreak) &&
                skillInstance.SkillType == SkillType.ActiveSkill && targetUnit != null &&
                targetUnit.UnitBuffs.HasBuff(BuffDB.CompleteArmorBreak))
            {
                _BuffSystem.AddBuff(caster, targetUnit, BuffDB.StunBuff, null, 3f);
            }
        }

        // PotionKnife always follows its hit with the current click skill, with no check on the
        // caster's side.
        if (skillInstance.SkillID == SkillDB.PotionKnife)
        {
            this.GetSystem<BattleManageSystem>()
                .CastSkill(caster, targetDiaplay.BattlePosition,
                    this.GetSystem<SkillSystem>().GetClickSkillInstance());
        }
    }

    /// <summary>
    /// Skills whose config requires instantiation go back to the pool under their SkillID; all
    /// others are destroyed. The method can be reached from Update, clicks and particle callbacks.
    /// </summary>
    public void EffectFinished()
    {
        // 获取技能配置
        var skillConfig = this.GetSystem<SkillSystem>().GetSkillConfig(SkillInstance.SkillID);
        // 判断是否需要销毁对象
        if (skillConfig.IsNeedToInstantiateEffect)
        {
            // 回收到池子中
            SkillEffectPoolManager.Instance.RecycleSkillEffect(SkillInstance.SkillID, gameObject);
        }
        else
        {
            // 销毁自身
            gameObject.DestroySelfGracefully();
        }
    }

    /// <summary>
    /// Takes the largest start delay plus duration plus start lifetime over all particle systems,
    /// with a floor of 0.1 seconds. For example, 0.2 + 1 + 0.5 gives 1.7.
    /// </summary>
    private static float GetParticleLifetime(GameObject effect)
    {
        float lifetime = 0.1f;
        foreach (var particle in effect.GetComponentsInChildren<ParticleSystem>(true))
        {
            ParticleSystem.MainModule main = particle.main;
            lifetime = Mathf.Max(lifetime,
                main.startDelay.constantMax + main.duration + main.startLifetime.constantMax);
        }

        return lifetime;
    }

    /// <summary>
    /// Unity calls this when a particle system on this object stops with the Callback stop action.
    /// Child systems may still be emitting, so those are checked before finishing.
    /// </summary>
    private void OnParticleSystemStopped()
    {
        if (!HasLiveParticles())
        {
            EffectFinished();
        }
    }

    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }

    /// <summary>
    /// Only left clicks count toward ClickCount.
    /// </summary>
    public void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Left)
        {
            PointerClick();
        }
    }

    /// <summary>
    /// Extra clicks after zero are ignored. The click that reaches zero optionally casts the skill
    /// and then ends the effect.
    /// </summary>
    public void PointerClick()
    {
        if (ClickCount <= 0)
        {
            return;
        }
        else
        {
            ClickCount--;
        }

        if (ClickCountText != null)
        {
            ClickCountText.text = ClickCount.ToString();
        }

        if (ClickEffect != null)
        {
            Instantiate(ClickEffect, transform.position, Quaternion.identity);
        }

        if (ClickCount == 0)
        {
            if (IsClickEndCast)
            {
                CastSkill();
            }

            EffectFinished();
        }
    }

    public void AutoClick()
    {
        // With AutoClickSup, Update clicks once per frame, so the clicks run out after ClickCount
        // frames.
        if (SkillInstance.ContainsSupportGem(SupportGemDB.AutoClickSup))
        {
            PointerClick();
        }
    }

    /// <summary>
    /// Restores click count, duration, radius and scale from the given source, and clears the
    /// trigger state, so that Init can scale a reused object from its base values again.
    /// </summary>
    public virtual void ResetSkillEffect(SkillEffectView originSkillEffect)
    {
        ClickCount = originSkillEffect.ClickCount;
        ClickDuration = originSkillEffect.ClickDuration;
        EffectRadius = originSkillEffect.EffectRadius;
        if (EffectTransform != null)
        {
            EffectTransform.localScale = originSkillEffect.EffectTransform.localScale;
        }

        _IsTrigger = false;
        _TriggerTimer = 0f;
        _IsAreaEffect = false;
        _LifeTime = 0f;
    }
}
