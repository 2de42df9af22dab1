/*
 * Drives one battle unit's Animator and death visuals. Attack and cast triggers set IsAttacking
 * and IsCasting, which stay set until AttackFinished or CastFinished clears them. While set, they
 * block hit reactions, and casting also blocks new attacks. Death disables the collider and
 * triggers Die. With IsDeadFly set, it also plays a DOTween jump sequence that ends in a fade. The
 * fade can also start from DieAnimationFinished, and it ends by handing UnitObject to delayed
 * destruction. OnDestroy kills any remaining tweens.
 */
using QFramework;
using UnityEngine;
using DG.Tweening;
using System.Collections;
using System;
public class UnitAnimController : MonoBehaviour
{
    public GameObject UnitObject;
    public Animator UnitAnimator;
    public BattlePosition BattlePosition;
    public Transform MonsterTransform;
    public Collider2D UnitCollider;
    public Transform ShadowTransform;
    public SpriteRenderer UnitSpriteRenderer;
    public AudioClip DieSound;
    public BattleUnitDisplay Parent;

    [HideInInspector]
    public bool IsAttacking;

    [HideInInspector]
    public bool IsCasting;

    /// <summary>
    /// Set by PlayDieAnimation and cleared by Revive. While set, attack, cast and hit requests are
    /// ignored.
    /// </summary>
    bool _IsDead;
    Sequence _DeathSequence;

    [Header("跳跃参数")]
    public bool IsDeadFly = true;
    [ConditionalField("IsDeadFly", true)]
    public int jumpCount = 2;
    [ConditionalField("IsDeadFly", true)]
    public float firstJumpPower = 1f;
    [ConditionalField("IsDeadFly", true)]
    public float totalDistance = 2f;
    [ConditionalField("IsDeadFly", true)]
    public float totalDuration = 1f;
    public void SetUnitStuned(bool isStuned)
    {
        // Speed 0 freezes the Animator on its current frame. PlayDieAnimation sets it back to 1 so
        // the death clip can run.
        UnitAnimator.speed = isStuned ? 0 : 1;
    }

    public void PlayNormalAttackAnimation()
    {
        if (_IsDead)
            return;

        if (IsCasting)
            return;

        IsAttacking = true;
        // Random.Range with int bounds excludes the maximum, so AttackDice is 0 to 99.
        int randomDice = UnityEngine.Random.Range(0, 100); ;
        UnitAnimator.SetInteger("AttackDice", randomDice);
        UnitAnimator.SetTrigger("Attack");
    }

    /// <summary>
    /// Only waits and then calls OnFinished. The caller must start it with StartCoroutine, and
    /// OnFinished must not be null.
    /// </summary>
    public IEnumerator RegisterCastSequence(float UnitCastTime, Action OnFinished)
    {
        yield return new WaitForSeconds(UnitCastTime);
        OnFinished.Invoke();
    }

    public virtual void PlaySkillAnimation()
    {
        if (_IsDead)
            return;

        IsCasting = true;
        int randomDice = UnityEngine.Random.Range(0, 100); ;
        UnitAnimator.SetInteger("AttackDice", randomDice);
        UnitAnimator.SetTrigger("Cast");
    }

    public virtual void PlayDieAnimation()
    {
        SetUnitStuned(false);

        // The collider stays off from death until Revive turns it back on.
        UnitCollider.enabled = false;
        if (DieSound != null)
        {
            SoundManager.Instance.PlayEffect(DieSound);
        }

        _IsDead = true;
        UnitAnimator.SetTrigger("Die");

        if (IsDeadFly)
        {
            PlayDeathAnimation();
        }
    }

    public void DieAnimationFinished()
    {
        StartCoroutine(FadeOutSequence());
    }

    public void AttackFinished()
    {
        IsAttacking = false;
    }

    public void CastFinished()
    {
        IsCasting = false;
    }

    public void SetEnhanceStatus()
    {
        if (UnitSpriteRenderer != null)
        {
            // Using .material gives this renderer its own material instance, so the outline change
            // affects only this unit.
            UnitSpriteRenderer.material.SetFloat("_OuterOutlineFade", 1f);
        }
    }

    public void Revive()
    {
        UnitCollider.enabled = true;
        UnitAnimator.SetTrigger("Revive");
        _IsDead = false;
    }

    public void PlayHitAnimation()
    {
        if (_IsDead)
            return;

        if (IsAttacking || IsCasting)
            return;
        UnitAnimator.SetTrigger("Hit");
    }

    //死亡动画
    public void PlayDeathAnimation()
    {
        // 创建Sequence
        _DeathSequence = DOTween.Sequence();

        // 计算跳跃参数
        var singleJumpDuration = totalDuration / jumpCount;  // 每次跳跃的持续时间
        // Example: jumpCount 2, totalDistance 2 and totalDuration 1 give two 0.5 s jumps, each 1
        // unit apart.
        var singleDistance = totalDistance / jumpCount;      // 每次跳跃的水平距离

        // 记录初始缩放
        var originalShadowScale = ShadowTransform.localScale;
        // Start positions are read once, so every jump lands at a cumulative offset from where the
        // unit stood at death: 1 unit right, then 2 units right, with powers 1 and 0.2 for
        // firstJumpPower 1.
        var monsterOriginalPos = MonsterTransform.position;
        var shadowOriginalPos = ShadowTransform.position;
        // 构建连续跳跃序列
        for (int i = 0; i < jumpCount; i++)
        {
            // 计算当前跳跃的高度（每次衰减为上一次的0.2倍）
            float currentJumpPower = firstJumpPower * Mathf.Pow(0.2f, i);

            // 计算当前跳跃的水平位移
            float currentDistance = singleDistance * (i + 1);

            // 计算目标位置
            Vector3 targetPos = monsterOriginalPos + Vector3.right * currentDistance;

            // 添加怪物跳跃动画
            _DeathSequence.Append(
                MonsterTransform.DOJump(targetPos, currentJumpPower, 1, singleJumpDuration)
                    .SetEase(Ease.Flash)
            );

            // 添加影子移动动画
            _DeathSequence.Join(
                ShadowTransform.DOMoveX(
                    shadowOriginalPos.x + currentDistance, singleJumpDuration
                )
            );

            // 添加影子缩放动画
            // 高度越高，影子越小
            float heightScale = 1f - (currentJumpPower / firstJumpPower) * 0.3f;
            // Joined rather than appended, so the shadow slides and shrinks in step with each
            // jump. With firstJumpPower 1, the shadow scales are 0.7 and then 0.94 of the
            // original.
            _DeathSequence.Join(
                ShadowTransform.DOScale(originalShadowScale * heightScale, singleJumpDuration)
            );
        }

        // 播放动画
        _DeathSequence.OnComplete(() =>
        {
            // The fade starts only after the last jump lands.
            PlayFadeOutAnimation();
        });

        _DeathSequence.Play();
    }

    private IEnumerator FadeOutSequence()
    {
        // 怪物淡出
        var monsterRenderer = MonsterTransform.GetComponent<SpriteRenderer>();
        if (monsterRenderer != null)
        {
            // The monster fades over 0.5 s. The shadow fade starts 0.2 s later and lasts 0.3 s, so
            // both reach zero together.
            monsterRenderer.DOFade(0, 0.5f);
        }

        yield return new WaitForSeconds(0.2f);

        // 影子淡出
        var shadowRenderer = ShadowTransform.GetComponent<SpriteRenderer>();
        if (shadowRenderer != null)
        {
            shadowRenderer.DOFade(0, 0.3f);
        }

        yield return new WaitForSeconds(0.3f);
        // 清理动画
        if (MonsterTransform != null)
            MonsterTransform.DOKill();
        if (ShadowTransform != null)
            ShadowTransform.DOKill();

        // Both fades are done by now, and the transforms' remaining tweens were killed just above
        // before UnitObject is handed off with a 0.5 delay.
        UnitObject.DestroySelfAfterDelayGracefully(0.5f);
    }

    public void PlayFadeOutAnimation()
    {
        StartCoroutine(FadeOutSequence());
    }

    public void OnDestroy()
    {
        var monsterRenderer = MonsterTransform.GetComponent<SpriteRenderer>();
        var shadowRenderer = ShadowTransform.GetComponent<SpriteRenderer>();
        monsterRenderer?.DOKill();

        shadowRenderer?.DOKill();

        var monsterTransform = MonsterTransform;
        monsterTransform?.DOKill();

        var shadowTransform = ShadowTransform;
        shadowTransform?.DOKill();

        // Killing the death sequence without completing it keeps its OnComplete from starting a
        // fade on a destroyed object.
        _DeathSequence?.Kill();
    }


}
