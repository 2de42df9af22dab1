/*
 * Fills the buff tooltip for one BuffInstance. The icon is set at once, while name and description
 * come from BuffTable asynchronously. For stat buffs it first builds one localized line per stat
 * modifier, and these lines are appended to the description when that lookup completes. The
 * description is therefore complete only after its lookup finishes.
 */
using QFramework;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;

public class BuffTooltip : CommonToolTip<BuffInstance>
{
    // Buff的基本信息
    public TextMeshProUGUI BuffNameText;
    public TextMeshProUGUI BuffDescriptionText;
    public Image BuffIcon;
    public override void SetContent(BuffInstance buffInstance)
    {
        // The config is looked up again by BuffID through the buff system, and that copy supplies
        // the name keys and the icon.
        BuffSO buffSO = this.GetSystem<BuffSystem>().GetBuffSO(buffInstance.BuffSO.Config.BuffID);

        // 设置名字
        LocalizationSettings.StringDatabase.GetLocalizedStringAsync("BuffTable", buffSO.Config.BuffName+"_Name")
            .Completed += handle =>
            {
                BuffNameText.text = handle.Result;
            };

        // 根据Buff的类型进行处理
        string statsText = "";
        if(buffInstance.BuffType == BuffType.StatsBuff)
        {
            // Starts with a newline so the stat lines sit below the description, and each line
            // also ends in one.
            statsText = "\n";

            // The StatsBuff type is taken to mean the instance is a StatsBuffInstance, and the
            // cast depends on that.
            StatsBuffInstance statsBuff = (StatsBuffInstance)buffInstance;
            for (int i = 0; i < statsBuff.StatsModifiers.Count; i++)
            {
                StatsModifier statsModifier = statsBuff.StatsModifiers[i];

                // 新增的数值前面的 “XX层” 或者 “LV.XX”
                string statsPrefix = "";
                if (statsModifier.StatsConditionType != StatsConditionType.None)
                {
                    statsPrefix = new LocalizedString("AttributeTable", statsModifier.StatsConditionType.ToString()).GetLocalizedString();
                }

                // 添加的数值名称
                string statsAttribute = new LocalizedString("AttributeTable", statsModifier.AttributeType.ToString()).GetLocalizedString();

                // 数值的修改方式
                string statsModifierType = new LocalizedString("AttributeTable", statsModifier.ModifierType.ToString()).GetLocalizedString();
                // 数值为负的时候需要换一种的说法
                if (statsModifier.GetFinalModifierValue() < 0)
                {
                    statsModifierType = new LocalizedString("AttributeTable", "N" + statsModifier.ModifierType.ToString()).GetLocalizedString();
                }

                // 数值大小
                string statsModifierValue = Mathf.Abs(statsModifier.GetFinalModifierValue()).ToString("N0");

                // 乘法类型显示Buff值的x100%
                if (statsModifier.ModifierType == ModifierType.Multiply || statsModifier.ModifierType == ModifierType.MultiplySeperate)
                {
                    statsModifierValue = Mathf.Abs(statsModifier.GetFinalModifierValue() * 100).ToString("N0");
                }

                // Only Increase on an attribute without Percent in its name goes without a percent
                // sign. TenTimes attributes are scaled by 0.1 with one decimal, so 15 shows as
                // 1.5. All other cases, including Increase on a Percent attribute, end in %.
                if (statsModifier.ModifierType == ModifierType.Increase && !statsModifier.AttributeType.ToString().Contains("Percent"))
                {
                    if (statsModifier.AttributeType.ToString().Contains("TenTimes"))
                    {
                        statsModifierValue = Mathf.Abs(statsModifier.GetFinalModifierValue() * 0.1f).ToString("N1");
                    }
                }
                else
                {
                    statsModifierValue += "%";
                }


                statsText += $"{statsPrefix}{statsAttribute} {statsModifierType} {statsModifierValue}\n";
            }
        }

        // 设置内容
        LocalizationSettings.StringDatabase.GetLocalizedStringAsync("BuffTable", buffSO.Config.BuffName+"_Desc")
            .Completed += handle =>
            {
                // statsText was captured when SetContent ran, so the stat lines follow the
                // localized description.
                BuffDescriptionText.text = handle.Result;
                BuffDescriptionText.text += statsText;
            };

        // 设置图标
        BuffIcon.sprite = buffSO.Icon;
    }
}
