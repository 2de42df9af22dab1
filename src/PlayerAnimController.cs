/*
 * For the player's skill cast, flags casting, stores a 0–99 AttackDice roll in the animator, then
 * fires CastSkill.
 */
using DamageNumbersPro;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class PlayerAnimController : UnitAnimController
{
    public override void PlaySkillAnimation()
    {
        IsCasting = true;
        var dice = Random.Range(0, 100);
        UnitAnimator.SetInteger("AttackDice", dice);
        UnitAnimator.SetTrigger("CastSkill");
    }
}
