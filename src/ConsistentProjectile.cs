/*
 * A projectile that flies at StartSpeed until its first hit and at ProjectileSpeed afterwards.
 * Every DamagePeriod it hits each opposing unit inside EffectRadius rather than stopping at one.
 * When LimitHitCountByBuffLayers is set, the number of hits it may deal is worked out once per use
 * from the buff layers on the target's side, and reaching that number ends the projectile.
 * ResetSkillEffect zeroes the limit so that Update recomputes it on the next frame. Border
 * triggers make it bounce inside a region after its first entry.
 */
using QFramework;
using UnityEngine;
using UnityEngine.Localization;

public class ConsistentProjectile : ProjectileView
{
    [ConditionalField("LimitHitCountByBuffLayers", true)]
    public int BaseHitCount = 2;
    [ConditionalField("LimitHitCountByBuffLayers", true)]
    public int BuffLayersPerExtraHit = 5;
    [ConditionalField("LimitHitCountByBuffLayers", true)]
    public int MaxHitCount = 5;
    public float StartSpeed;
    public float DamagePeriod;
    public bool IsRegionalBounce;
    public bool IsInner;
    [Header("Buff layer hit limit")]
    public bool LimitHitCountByBuffLayers;
    [ConditionalField("LimitHitCountByBuffLayers", true)]
    public int HitCountBuffID;
    private float _DamageTimer;
    private bool _IsHitTarget;
    private int _HitCount;
    private int _HitLimit;

    public void Awake()
    {
        // Starting at a full period lets the first Update run a damage check at once;
        // ResetSkillEffect sets it to 0 instead, so a reused projectile waits one period before
        // its first check.
        _DamageTimer = DamagePeriod;
        _IsHitTarget = false;
    }

    private void Update()
    {
        if (GameCore.GameState.Value == GameStates.BattleEnd)
        {
            EffectFinished();
            return;
        }

        // Zero marks the limit as not yet computed, so it is filled on the first frame after
        // setup, once the target is known.
        if (_HitLimit == 0)
        {
            _HitLimit = GetHitLimit();
        }
        if (LifeTimer >= 0.2f && IsTracing == true && _TargetDisplay != null)
        {
            // Homes on a point one unit above the target, turning faster as TrackingStength grows;
            // homing starts only after 0.2 seconds of life.
            Vector3 dir = _TargetDisplay.UnitTransform.position + Vector3.up - transform.position;
            Direction = Vector3.Lerp(Direction, dir, TrackingStength * Time.deltaTime).normalized;
            float angle = Mathf.Atan2(Direction.y, Direction.x) * Mathf.Rad2Deg;
            transform.rotation = Quaternion.AngleAxis(angle, Vector3.forward);
        }

        if (_IsHitTarget == true)
        {
            transform.position += Direction * ProjectileSpeed * Time.deltaTime;
        }
        else
        {
            transform.position += Direction * StartSpeed * Time.deltaTime;
        }

        if (_DamageTimer < DamagePeriod)
        {
            _DamageTimer += Time.deltaTime;
        }
        else
        {
            Collider2D[] hitEnemies = Physics2D.OverlapCircleAll(EffectTransform.position, EffectRadius);
            foreach (Collider2D enemy in hitEnemies)
            {
                if (enemy != null)
                {
                    if ((_Caster.BattlePosition.DisplayType == BattleUnitDisplayType.Player && enemy.gameObject.tag == "Enemy") ||
                        (_Caster.BattlePosition.DisplayType == BattleUnitDisplayType.Enemy && enemy.gameObject.tag == "Player"))
                    {
                        UnitAnimController anim = enemy.GetComponent<UnitAnimController>();
                        CastSkillOnTarget(anim.Parent, anim.transform);

                        _IsHitTarget = true;
                        _DamageTimer = 0f;

                        // The counter rises once per enemy, not once per tick: with a limit of 4
                        // and three enemies overlapping, the first tick counts 3 and the first
                        // enemy on the second tick ends the projectile.
                        if (LimitHitCountByBuffLayers == true)
                        {
                            this._HitCount++;

                            if (_HitCount >= _HitLimit)
                            {
                                EffectFinished();
                                return;
                            }
                        }
                    }
                }
            }
        }

        // LifeTimer stops advancing once it reaches ProjectileDuration, so this branch calls
        // EffectFinished only on the frame the timer crosses it.
        if (LifeTimer < ProjectileDuration)
        {
            LifeTimer += Time.deltaTime;
            if (LifeTimer >= ProjectileDuration)
            {
                EffectFinished();
            }
        }
    }

    private int GetHitLimit()
    {
        if (LimitHitCountByBuffLayers == false)
        {
            // With no limit the counter is never incremented, and a non-zero int.MaxValue keeps
            // the lazy recompute in Update from running again.
            return int.MaxValue;
        }

        // Layers of HitCountBuffID are summed over the living units of the target's side; without
        // a target the sum stays 0 and only the base count applies.
        int totalBuffLayers = 0;
        if (_TargetDisplay != null)
        {
            bool isPlayerTarget = _TargetDisplay.BattlePosition.DisplayType == BattleUnitDisplayType.Player;
            BattleManageSystem battleManageSystem = this.GetSystem<BattleManageSystem>();
            BattleUnit[] targetUnits = battleManageSystem.GetTargetBattleUnits(isPlayerTarget);

            for (int i = 0; i < targetUnits.Length; i++)
            {
                if (targetUnits[i] != null && targetUnits[i].IsAlive == true)
                {
                    totalBuffLayers += targetUnits[i].UnitBuffs.GetBuffLayer(HitCountBuffID);
                }
            }
        }

        return CalculateHitLimit(totalBuffLayers, BaseHitCount, BuffLayersPerExtraHit, MaxHitCount);
    }

    public static int CalculateHitLimit(int totalBuffLayers, int baseHitCount, int buffLayersPerExtraHit, int maxHitCount)
    {
        // Taking the larger of the two keeps a MaxHitCount set below BaseHitCount from cutting the
        // base count. With the defaults 2, 5 and 5, 12 layers give 12/5 = 2 bonus hits and a limit
        // of 4, while 30 layers give 6 bonus hits, so 8 is clamped to 5. Negative layers count as
        // 0, and a non-positive BuffLayersPerExtraHit gives no bonus.
        int hardCap = Mathf.Max(baseHitCount, maxHitCount);
        int bonusHits = buffLayersPerExtraHit > 0 ? Mathf.Max(0, totalBuffLayers) / buffLayersPerExtraHit : 0;
        return Mathf.Clamp(baseHitCount + bonusHits, baseHitCount, hardCap);
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.gameObject.CompareTag("Border") == true && IsRegionalBounce == true)
        {
            // The first Border contact only marks the projectile as inside the region; later
            // contacts reflect Direction, using the border's right axis as the normal.
            if (IsInner == false)
            {
                IsInner = true;
            }
            else
            {
                Direction = Vector2.Reflect(Direction.normalized, collision.transform.right.normalized);
            }
        }
    }

    public override void ResetSkillEffect(SkillEffectView originSkillEffect)
    {
        base.ResetSkillEffect(originSkillEffect);

        // Clearing IsInner makes the next first border contact count as entering the region again.
        IsInner = false;
        _IsHitTarget = false;
        _DamageTimer = 0f;
        _HitCount = 0;
        _HitLimit = 0;
    }

    public override void ResetTrailTransform()
    {
        base.ResetTrailTransform();
    }
}
