/*
 * A single skill choice in the pick panel for the stone currently held in DragDisplay's mouse
 * data. OnEnable checks level, attribute, equipment and duplicate rules, greys the icon if one
 * fails, and stores the result. OnPick either assigns the skill to an unassigned stone or upgrades
 * an equipped one, then closes the matching panel. Hovering shows a tooltip with the held stone's
 * level.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using QFramework;

public class SkillPickEntry : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IController
{
    public int SkillId;
    public int ReqSkillStoneLevel;
    public int ReqPlayerLevel;
    public Image SkillIcon;

    public TextMeshProUGUI SkillStoneLevelText;

    /// <summary>
    /// Set only in OnEnable, so a change in requirements shows only after the entry is enabled
    /// again.
    /// </summary>
    private bool CanPickThisSkill;

    public void OnEnable()
    {
        if (!CanPickSkill())
        {
            SkillIcon.color = Color.grey;
            CanPickThisSkill = false;
        }
        else
        {
            SkillIcon.color = Color.white;
            CanPickThisSkill = true;
        }

        SkillStoneLevelText.text = GetSkillLevelStr();
    }

    public void OnPick()
    {
        // Picking works only while the held stone has no skill yet (SkillID -1) and this entry
        // passed its checks.
        if (DragDisplay.instance.MouseData.SkillStoneStoneToPickSkill.skill.SkillID == -1 && CanPickThisSkill)
        {
            SkillSystem skillSystem = this.GetSystem<SkillSystem>();

            // The skill is written onto the stone for chaos stones, skills not yet equipped, or
            // equipped ones that pass the larger-level check. Otherwise the equipped skill stone
            // is upgraded if allowed.
            if (DragDisplay.instance.MouseData.SkillStoneStoneToPickSkill.IsChaos ||
                !skillSystem.IsSkillInstanceExistInSkillEquip(SkillId) ||
                skillSystem.IsSkillInstanceExistAndHasLargeLevel(SkillId,
                    DragDisplay.instance.MouseData.SkillStoneStoneToPickSkill.skill.Level))
            {
                DragDisplay.instance.MouseData.SkillStoneStoneToPickSkill.skill.SkillID = SkillId;
                DragDisplay.instance.MouseData.InventorySlotViewMouseOver.ShowItem();
            }
            else
            {
                if (skillSystem.CanUpgradePickedSkill(SkillId,
                        DragDisplay.instance.MouseData.SkillStoneStoneToPickSkill))
                {
                    skillSystem.UpgradeOwnSkillStone(SkillId,
                        DragDisplay.instance.MouseData.SkillStoneStoneToPickSkill.skill.Level,
                        DragDisplay.instance.MouseData.SkillStoneStoneToPickSkill.SkillStoneLevel);
                }
            }

            CommonToolTip<SkillInstruction>.HideToolTip();

            // Plain skill stones close the active skill panel; every other item closes the soul
            // skill panel.
            if (DragDisplay.instance.MouseData.SkillStoneStoneToPickSkill.ItemID == ItemDB.SkillStone)
            {
                ExtraPanelManager.Instance.ActiveSkillPickView.HidePickView();
            }
            else
            {
                ExtraPanelManager.Instance.ActiveSoulSkillPickView.HidePickView();
            }
        }
    }

    /// <summary>
    /// The player level must meet the higher of ReqPlayerLevel and the stone level's requirement.
    /// For example, requirements of 10 and 12 need level 12. The stone level must also reach
    /// ReqSkillStoneLevel.
    /// </summary>
    private bool CanPickSkill()
    {
        ItemManageSystem itemSystem = this.GetSystem<ItemManageSystem>();

        if (this.SendQuery<int>(new PlayerLevelQuery()) < Mathf.Max(ReqPlayerLevel,
                itemSystem.GetSkillStoneLevelRequirement(
                    DragDisplay.instance.MouseData.SkillStoneStoneToPickSkill.skill.Level)) ||
            DragDisplay.instance.MouseData.SkillStoneStoneToPickSkill.skill.Level < ReqSkillStoneLevel)
        {
            return false;
        }

        SkillSystem skillSystem = this.GetSystem<SkillSystem>();
        var skillConfig = skillSystem.GetSkillConfig(SkillId);
        AttributeRequirement[] attributeRequirements = itemSystem.GetSkillStoneAttributeRequirements(
            skillConfig,
            DragDisplay.instance.MouseData.SkillStoneStoneToPickSkill.skill.Level);
        if (!itemSystem.IsMeetAttributeRequirements(attributeRequirements) ||
            !itemSystem.IsMeetEquipmentRequirements(skillConfig.EquipmentRequirements))
        {
            return false;
        }

        // The same skill already equipped at the same level is rejected.
        if (skillSystem.IsSkillInstanceExistAndHasSameLevel(SkillId,
                DragDisplay.instance.MouseData.SkillStoneStoneToPickSkill.skill.Level))
        {
            return false;
        }

        return true;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (DragDisplay.instance.MouseData.SkillStoneStoneToPickSkill != null)
        {
            // The tooltip shows the skill as an active skill for skill stones and as a soul skill
            // otherwise.
            if (DragDisplay.instance.MouseData.SkillStoneStoneToPickSkill.ItemID == ItemDB.SkillStone)
            {
                SkillInstruction skillInstruction = new SkillInstruction(
                    new SkillInstance(SkillId,
                        DragDisplay.instance.MouseData.SkillStoneStoneToPickSkill.skill.Level,
                        SkillType.ActiveSkill), ReqSkillStoneLevel,
                    ReqPlayerLevel, true);

                CommonToolTip<SkillInstruction>.ShowToolTip(skillInstruction);
            }
            else
            {
                SkillInstruction skillInstruction = new SkillInstruction(
                    new SkillInstance(SkillId,
                        DragDisplay.instance.MouseData.SkillStoneStoneToPickSkill.skill.Level,
                        SkillType.SoulSkill), ReqSkillStoneLevel,
                    ReqPlayerLevel, true);

                CommonToolTip<SkillInstruction>.ShowToolTip(skillInstruction);
            }
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        CommonToolTip<SkillInstruction>.HideToolTip();
    }

    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }

    /// <summary>
    /// A return of -1 means the skill is not equipped. When it is equipped below the stone's level,
    /// the text reads, for example, "Lv.3 &gt;&gt; Lv.5"; otherwise only the stone level is shown.
    /// </summary>
    public string GetSkillLevelStr()
    {
        string color_str = "";

        int equipedSkillSkillStoneLevel =
            this.GetSystem<SkillSystem>().GetEquipedSkillStoneLevelBySkillID(SkillId);

        if (equipedSkillSkillStoneLevel != -1 &&
            equipedSkillSkillStoneLevel < DragDisplay.instance.MouseData.SkillStoneStoneToPickSkill.skill.Level)
        {
            // 使用富文本表达式，将已装备等级设置为灰色
            color_str = color_str + "<color=#C3C3C3>" + "Lv." +
                        equipedSkillSkillStoneLevel.ToString() +
                        "</color>" + " >> ";
        }

        // 使用富文本表达式，将技能石等级设置为淡黄色
        color_str = color_str + "<color=#EEFF78>" + "Lv." +
                    DragDisplay.instance.MouseData.SkillStoneStoneToPickSkill.skill.Level.ToString() +
                    "</color>";

        return color_str;
    }
}
