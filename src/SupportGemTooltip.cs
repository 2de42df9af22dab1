/*
 * Fills the support gem tooltip. The name and description are fetched asynchronously from
 * SkillTable using the gem name plus "_Name" and "_Desc", while the tag line, icon and level
 * warning are set at once.
 */
using QFramework;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;

public class SupportGemTooltip : CommonToolTip<SupportGemConfigSO>
{
    public TextMeshProUGUI GemNameText;
    public TextMeshProUGUI GemDecriptionText;
    public TextMeshProUGUI GemRequireTagText;
    public Image GemIcon;

    public GameObject GemRequireTip;
    public TextMeshProUGUI GemLevelRequireText;
    public override void SetContent(SupportGemConfigSO content)
    {
        LocalizationSettings.StringDatabase.GetLocalizedStringAsync(
    tableReference: new TableReference("SkillTable"),
    tableEntryReference: new TableEntryReference(content.SupportGemName + "_Name"),
    localeOverride: null,
    fallbackBehavior: FallbackBehavior.UseProjectSettings,
    arguments: Array.Empty<object>()).Completed += (AsyncOperationHandle<string> handle) =>
        {
            GemNameText.text = handle.Result;
        };

        LocalizationSettings.StringDatabase.GetLocalizedStringAsync(
tableReference: new TableReference("SkillTable"),
tableEntryReference: new TableEntryReference(content.SupportGemName + "_Desc"),
localeOverride: null,
fallbackBehavior: FallbackBehavior.UseProjectSettings,
arguments: Array.Empty<object>()).Completed += (AsyncOperationHandle<string> handle) =>
    {
        GemDecriptionText.text = handle.Result;
    };

        // The tag line is the localized TargetTagsHint label followed by the gem's required tags.
        GemRequireTagText.text = new LocalizedString("GameInfoTable",
            "TargetTagsHint").GetLocalizedString()
            + this.GetSystem<SkillSystem>().GetSkillTags(content.RequireTag);
        GemIcon.sprite = content.SupportGemIcon;

        // Compares against the gem slot currently being filled in the mouse data. When this gem's
        // level is higher, the requirement row shows the level in red; otherwise the row is
        // hidden. SupportGemToPick is read without a null check, so the tooltip must only be shown
        // during a pick.
        if (content.GemLevel > DragDisplay.instance.MouseData.SupportGemToPick.GemLevel)
        {
            GemRequireTip.SetActive(true);
            GemLevelRequireText.text = "<color=red>" + content.GemLevel.ToString() + "</color>";
        }
        else
        {
            GemRequireTip.SetActive(false);
        }
    }
}
