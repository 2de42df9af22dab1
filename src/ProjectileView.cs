/*
 * Moves a projectile along Direction, optionally homing on its target. It applies the skill to
 * each opposing unit it overlaps, then decides for each hit whether to bounce to a new target,
 * penetrate, or finish. InitProjectile has to run before Update: it stores the caster, target and
 * skill, and scales speed, duration, size and the bounce and penetrate counts by caster stats,
 * support gems and player talents. Because those values are scaled in place, ResetSkillEffect
 * copies the unscaled ones back from an origin projectile before reuse. ExcludeColliders stops a
 * unit from being hit again on each frame it stays in the overlap.
 */
using QFramework;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ProjectileView : SkillEffectView
{
    public bool IsSplitOut;
    public float ProjectileSpeed;
    public float ProjectileDuration;
    [ConditionalField("IsTracing", true)]
    public float TrackingStength = 1f;
    public bool IsTracing;
    public Vector3 Direction;

    public int PenetrateCnt;
    public int BounceCount;
    public Transform TrailTransform;
    [HideInInspector]
    public float LifeTimer;
    [HideInInspector]
    public List<Collider2D> ExcludeColliders;

    public float OffSetX;
    public GameObject EndEffectPrefab;
    public Transform EndEffectTransform;

    public bool CantTracing;
    public bool NeedInitTrail;
    /// <summary>
    /// Penetrations and bounces used so far, compared against PenetrateCnt and BounceCount.
    /// </summary>
    private int _CurPenCnt;
    private int _CurBounceCnt;

    public void InitProjectile(BattleUnit caster, BattleUnitDisplay targetDisplay, 
        Vector3 direction, SkillInstance skillInstance)
    {
        this._Caster = caster;
        this._TargetDisplay = targetDisplay;
        this.Direction = direction.normalized;
        this.SkillInstance = new SkillInstance(skillInstance);
        this.LifeTimer = 0f;
        this._CurPenCnt = 0;
        this._CurBounceCnt = 0;
        this.NeedInitTrail = false;
        
        if (ClickCountText != null)
        {
            ClickCountText.text = ClickCount.ToString();
            ClickCountText.gameObject.SetActive(ClickCount > 1);
        }

        float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
        transform.rotation = Quaternion.AngleAxis(angle, Vector3.forward);
        // Percent stats become factors here; a ProjectileRange_Percent of 150 gives a size factor
        // of 1.5.
        float sizeIncrease = caster.UnitStats.GetStatsValue(StatsType.ProjectileRange_Percent) * 0.01f;
        
        // The speed factor is clamped to between 0.01 and 100, so 120 percent gives 1.2; duration
        // is scaled with no clamp.
        ProjectileSpeed *= Mathf.Clamp(caster.UnitStats.GetStatsValue(StatsType.ProjectileSpeed_Percent) / 100f, 0.01f, 100f);
        ProjectileDuration *= caster.UnitStats.GetStatsValue(StatsType.ProjectileDuration_Percent) * 0.01f;
        PenetrateCnt += caster.UnitStats.GetStatsValue(StatsType.ProjectilePenetrateCnt);
        BounceCount += caster.UnitStats.GetStatsValue(StatsType.ProjectileBounceCnt);
 
        #region SupportGemModfy
        
        if (this.SkillInstance.ContainsSupportGem(SupportGemDB.LargeProjectileSup) == true)
        {
            sizeIncrease *= 1.3f;
        }
        // With both Strong and Sharp present, the speed becomes 0.8 × 1.3 = 1.04 times its value.
        if (this.SkillInstance.ContainsSupportGem(SupportGemDB.StrongProjectileSup) == true)
        {
            ProjectileSpeed *= 0.8f;
        }
        if (this.SkillInstance.ContainsSupportGem(SupportGemDB.SharpProjectileSup) == true)
        {
            ProjectileSpeed *= 1.3f;
        }
        if (this.SkillInstance.ContainsSupportGem(SupportGemDB.TracingSup) == true && CantTracing == false)
        {
            IsTracing = true;
            // This is set after every speed change above, so it follows the final speed: a speed
            // of 10 gives a tracking strength of 2.
            TrackingStength = ProjectileSpeed / 5f;
        }

        if (this.SkillInstance.ContainsSupportGem(SupportGemDB.PenetrateSup) == true)
        {
            PenetrateCnt += 1;
        }

        if (this.SkillInstance.ContainsSupportGem(SupportGemDB.BounceSup) == true)
        {
            BounceCount += 2;
        }
        #endregion

        BattleManageSystem battleManageSystem = this.GetSystem<BattleManageSystem>();

        if (battleManageSystem.IsPlayerCharacterUnit(caster) == true)
        {
            var playerModel = this.GetModel<PlayerModel>();

            //Talent Effect
            if (playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ProjHuge))
            {
                Utility utility = this.GetUtility<Utility>();
                if (utility.IsSuccessTrigger(15) == true)
                {
                    PenetrateCnt += 5;
                    sizeIncrease *= 2f;
                }
            }

            if (playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.ProjSizeDmg))
            {
                // Reads sizeIncrease after the gem and ProjHuge changes above, so a doubled size
                // also doubles this multiplier.
                this.SkillInstance.ExtraDmgMultiplier *= sizeIncrease;
            }
            if (this.SkillInstance.SkillID == SkillDB.LightningSpear)
            {
                if (caster.UnitBuffs.HasBuff(BuffDB.KeenEyeBuff) == true)
                {
                    PenetrateCnt += 2;
                }
            }
        }

        // Size is applied last so that every factor above is included.
        EffectTransform.localScale *= sizeIncrease;
    }

    public void Update()
    {
        if (GameCore.GameState.Value == GameStates.BattleEnd)
        {
            EffectFinished();
        }

        if (ClickCountText != null)
        {
            // Keeps the click-count label upright while the projectile rotates.
            ClickCountText.transform.rotation = Quaternion.identity;
        }

        if (LifeTimer >= 0.2f && IsTracing == true)
        {
            // After 0.2 seconds, a target unit that is dead or missing makes the battle system
            // switch the target from that battle position.
            if (_TargetDisplay != null && (_TargetDisplay.GetUnitInstance() == null || 
                _TargetDisplay.GetUnitInstance().IsAlive == false))
            {
                BattleManageSystem battleManageSystem = this.GetSystem<BattleManageSystem>();
                battleManageSystem.SwitchTargetUnit(this, _TargetDisplay.BattlePosition);
            }

            if (_TargetDisplay != null)
            {
                Vector3 dir = _TargetDisplay.UnitTransform.position + Vector3.up - transform.position;
                // Steering grows with age, from one to two times TrackingStength: with
                // TrackingStength 2, a LifeTimer of 0.5 gives 2, 1.5 gives 3 and 3 gives 4.
                float strengthAdd = Mathf.Clamp(TrackingStength * LifeTimer, TrackingStength, TrackingStength * 2f);
                Direction = Vector3.Lerp(Direction, dir, strengthAdd * Time.deltaTime).normalized;

                float angle = Mathf.Atan2(Direction.y, Direction.x) * Mathf.Rad2Deg;
                transform.rotation = Quaternion.AngleAxis(angle, Vector3.forward);
            }
        }

        transform.position += Direction * ProjectileSpeed * Time.deltaTime;

        var hitEnemies = Physics2D.OverlapCircleAll(EffectTransform.position, 
            EffectRadius);
        foreach (var enemy in hitEnemies)
        {
            // Colliders that were hit on an earlier frame and still overlap are skipped.
            if (ExcludeColliders.Contains(enemy) == false && enemy != null)
            {
                if ((_Caster.BattlePosition.DisplayType == BattleUnitDisplayType.Player && enemy.gameObject.tag == "Enemy") ||
                    (_Caster.BattlePosition.DisplayType == BattleUnitDisplayType.Enemy && enemy.gameObject.tag == "Player"))
                {
                    UnitAnimController anim = enemy.GetComponent<UnitAnimController>();
                    // Records where an end effect should spawn if this hit finishes the
                    // projectile.
                    EndEffectTransform = anim.MonsterTransform;

                    if (_Caster.UnitType == BattleUnitType.Player)
                    {
                        var playerModel = this.GetModel<PlayerModel>();

                        //Extra Effect
                        if (playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.PenIgniteTarget))
                        {
                            if (anim.Parent.GetUnitInstance() != null && anim.Parent.GetUnitInstance().UnitBuffs.HasBuff(BuffDB.Ignite) == true)
                            {
                                Utility utility = this.GetUtility<Utility>();
                                if (utility.IsSuccessTrigger(80) == true)
                                {
                                    PenetrateCnt += 1;
                                }
                            }
                        }
                    }

                    //Cast Skill Effect
                    CastSkillOnTarget(anim.Parent, anim.transform, _CurPenCnt, _CurBounceCnt);
                    ExcludeColliders.Add(enemy);
                    // Counters are tested before they grow, and bouncing comes first: with
                    // BounceCount 1 and PenetrateCnt 1, the first hit bounces, the second
                    // penetrates and the third finishes. The skill cast above receives the counts
                    // as they were before this hit.
                    if (_CurBounceCnt >= BounceCount && _CurPenCnt >= PenetrateCnt)
                    {
                        //Finish Projectile
                        if (TrailTransform != null)
                        {
                            // Detaching the trail leaves it in the scene after the projectile
                            // ends, and NeedInitTrail makes ResetSkillEffect build a new one.
                            TrailTransform.SetParent(null);
                            NeedInitTrail = true;
                        }

                        EffectFinished();
                        break;
                    }
                    else
                    {
                        if (_CurBounceCnt < BounceCount)
                        {
                            BattleManageSystem battleManageSystem = this.GetSystem<BattleManageSystem>();
                            battleManageSystem.SwitchTargetUnit(this, anim.Parent.BattlePosition);

                            // Aims at _TargetDisplay as it stands after the switch call above.
                            Direction = (_TargetDisplay.UnitTransform.position + Vector3.up - transform.position).normalized;
                            float angle = Mathf.Atan2(Direction.y, Direction.x) * Mathf.Rad2Deg;
                            transform.rotation = Quaternion.AngleAxis(angle, Vector3.forward);

                            _CurBounceCnt++;
                            // A bounce ends this frame's hit loop, while a penetration goes on to
                            // the next overlapping collider.
                            break;
                        }
                        else
                        {
                            if (_CurPenCnt < PenetrateCnt)
                            {
                                _CurPenCnt++;
                                BuffSystem buffSystem = this.GetSystem<BuffSystem>();
                                buffSystem.TriggerBuffEvent(_Caster, _TargetDisplay.GetUnitInstance(), EventBuffTriggerType.ProjectilePenetrate);
                            }
                        }
                    }
                }
            }
        }

        UpdateExcludeColliders(hitEnemies.ToList());
        // Because it is cleared before the lifetime check below, a projectile that ends by running
        // out of time spawns no end effect.
        EndEffectTransform = null;

        if (LifeTimer < ProjectileDuration)
        {
            LifeTimer += Time.deltaTime;
            if (LifeTimer >= ProjectileDuration)
            {
                EffectFinished();
            }
        }

        AutoClick();
    }

    public void EffectFinished()
    {
        if (EndEffectPrefab != null && EndEffectTransform != null)
        {
            // The end effect is placed at the hit unit's position shifted by OffSetX, at z 0, and
            // is initialised with this projectile's caster, target and skill.
            var effectObj = Instantiate(EndEffectPrefab, new Vector3(EndEffectTransform.position.x + OffSetX, 
                EndEffectTransform.position.y), Quaternion.identity);
            var skillEffect = effectObj.GetComponent<SkillEffectView>();
            skillEffect.Init(_Caster, _TargetDisplay, SkillInstance);
        }
            
        base.EffectFinished();
    }

    private void UpdateExcludeColliders(List<Collider2D> hitEnemies)
    {
        // Walks backwards so that a removal does not skip the next item. Colliders that no longer
        // overlap are dropped, so a unit can be hit again after it leaves and re-enters.
        for (int i = ExcludeColliders.Count - 1; i >= 0; i--)
        {
            if (hitEnemies.Contains(ExcludeColliders[i]) == false)
            {
                ExcludeColliders.Remove(ExcludeColliders[i]);
            }
        }
    }

    public override void ResetSkillEffect(SkillEffectView originSkillEffect)
    {
        base.ResetSkillEffect(originSkillEffect);
        var originProje = originSkillEffect as ProjectileView;
        
        // A new trail is cloned only when the old one was detached on finish and VFX are not
        // blocked in the settings.
        if (originProje.TrailTransform != null && NeedInitTrail == true && this.GetModel<GameCoreModel>().GameSaveData.Settings.IsBlockVFX == false)
        {
            var trailObj = GameObject.Instantiate(originProje.TrailTransform.gameObject);
            trailObj.transform.SetParent(transform, false);
            TrailTransform = trailObj.transform;
            NeedInitTrail = false;
        }

        // Restores the values that InitProjectile scales in place, so the scaling does not pile up
        // over reuses.
        ProjectileSpeed = originProje.ProjectileSpeed;
        ProjectileDuration = originProje.ProjectileDuration;
        PenetrateCnt = originProje.PenetrateCnt;
        BounceCount = originProje.BounceCount;
        ExcludeColliders.Clear();
    }

    public virtual void ResetTrailTransform()
    {
        if (TrailTransform != null)
        {
            // Clears the trail points so a reused projectile does not draw a streak from where it
            // was before.
            TrailTransform.GetComponent<TrailRenderer>().Clear();
            
            var otherChildTrails = TrailTransform.GetComponentsInChildren<TrailRenderer>();
            foreach(var child in otherChildTrails) 
            {
                child.Clear();
            }
        }
    }
}
