/*
 * Fills the stats modifier tooltip. The title comes from an asynchronous lookup of the modifier's
 * name key, while the description is built at once: an optional special effect line, then one line
 * per stats modifier giving condition, attribute, direction and value.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;

public class TalentTooltip : CommonToolTip<StatsModifierConfigSO>
{
    public TextMeshProUGUI TalentTitle;
    public TextMeshProUGUI TalentDescription;
    public override void SetContent(StatsModifierConfigSO content)
    {
        // Cleared first because the lines below only append to it.
        TalentDescription.text = "";
        if (content == null)
        {
            LocalizationSettings.StringDatabase.GetLocalizedStringAsync("AttributeTable", "NotImplement")
            .Completed += handle =>
            {
                // The title is set whenever the lookup completes, which can be after SetContent
                // has returned.
                TalentTitle.text = handle.Result;
            };
            TalentDescription.text = "";
            return;
        }
        LocalizationSettings.StringDatabase.GetLocalizedStringAsync("AttributeTable", content.StatsModifierName + "_Name")
            .Completed += handle =>
            {
                TalentTitle.text = handle.Result;
            };
        if (content.SpecialEffect != SpecialEffectType.None)
        {
            TalentDescription.text += new LocalizedString("AttributeTable", content.SpecialEffect.ToString()).GetLocalizedString() + "\n";
        }
        foreach (StatsModifierConfig modifier in content.statsModifierConfig)
        {
            string prefix = "";
            if (modifier.StatsConditionType != StatsConditionType.None)
            {
                prefix = new LocalizedString("AttributeTable", modifier.StatsConditionType.ToString()).GetLocalizedString();
            }
            string attributeType = new LocalizedString("AttributeTable", modifier.AttributeType.ToString()).GetLocalizedString();
            string modifierType = new LocalizedString("AttributeTable", modifier.ModifierType.ToString()).GetLocalizedString();
            if (modifier.StandardValue < 0)//对数值取反
            {
                // Negative values use the N-prefixed modifier key and display the absolute value.
                modifierType = new LocalizedString("AttributeTable", "N" + modifier.ModifierType.ToString()).GetLocalizedString();
            }
            string modifierValue = Mathf.Abs(modifier.StandardValue).ToString();
            if (modifier.ModifierType == ModifierType.Multiply || modifier.ModifierType == ModifierType.MultiplySeperate)
            {
                // Multiply values are fractions shown as whole percents, for example 0.15 gives 15
                // and later 15%.
                modifierValue = Mathf.Abs(modifier.StandardValue * 100).ToString("N0");
            }
            // Increase on attributes without Percent in the name is shown without a percent sign;
            // TenTimes attributes are scaled down, for example 25 gives 2.5.
            if (modifier.ModifierType == ModifierType.Increase && !modifier.AttributeType.ToString().Contains("Percent"))
            {
                if (modifier.AttributeType.ToString().Contains("TenTimes"))
                {
                    modifierValue = Mathf.Abs(modifier.StandardValue * 0.1f).ToString("N1");
                }
                TalentDescription.text += prefix + attributeType + " " + modifierType + " " + modifierValue + "\n";
            }
            else
            {
                // Every other case, including Increase on Percent attributes, gets a percent sign.
                modifierValue += "%";
                TalentDescription.text += prefix + attributeType + " " + modifierType + " " + modifierValue + "\n";
            }
        }
    }
}
