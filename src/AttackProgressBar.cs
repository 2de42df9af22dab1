/*
 * Shows one skill on a unit's attack progress bar. SetSkill stores the skill and its icon.
 * Hovering shows a skill tooltip and marks this bar as the one under the pointer in the shared
 * drag mouse data, and leaving or disabling the bar undoes both. GetSystem calls resolve through
 * GameCore.Interface.
 */
#nullable enable
using DG.Tweening;
using QFramework;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class AttackProgressBar : ProgressBar, IController, IPointerEnterHandler, IPointerExitHandler
{
    public BattleUnitDisplay Parent;
    public SkillInstance Skill;
    public Image SkillIcon;
    private SkillSystem _SkillSystem;
    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }
    /// <summary>
    /// Skill and Parent must be set before the pointer enters, as both are read to build the
    /// tooltip.
    /// </summary>
    public void OnPointerEnter(PointerEventData eventData)
    {
        // 工具提示
        CommonToolTip<SkillInstruction>.ShowToolTip(new SkillInstruction(Skill, int.MinValue, Parent.GetUnitInstance().UnitStats, this.GetSystem<BattleManageSystem>().IsPlayerCharacterUnit(Parent.GetUnitInstance())));
        // 标记鼠标悬浮的进度条为此脚本
        DragDisplay.instance.MouseData.AttackProgressBarOver = this;
    }
    public void OnPointerExit(PointerEventData eventData)
    {
        CommonToolTip<SkillInstruction>.HideToolTip();
        DragDisplay.instance.MouseData.AttackProgressBarOver = null;
    }
    /// <summary>
    /// Only the bar registered as hovered clears the tooltip, so disabling a bar that isn't hovered
    /// leaves another bar's tooltip alone.
    /// </summary>
    public void OnDisable()
    {
        if (DragDisplay.instance.MouseData == null || DragDisplay.instance.MouseData.AttackProgressBarOver == null)
        {
            return;
        }
        if(DragDisplay.instance.MouseData.AttackProgressBarOver == this)
        {
            CommonToolTip<SkillInstruction>.HideToolTip();
            DragDisplay.instance.MouseData.AttackProgressBarOver = null;
        }
    }

    public void SetSkill(SkillInstance skill)
    {
        // The SkillSystem is fetched on the first call and then reused.
        if(_SkillSystem == null)
        {
            _SkillSystem = this.GetSystem<SkillSystem>();
        }
        Skill = skill;
        SkillIcon.sprite = _SkillSystem.GetSkillConfig(skill.SkillID).SkillIcon;
    }
}
