/*
 * Fills a skill tooltip from a SkillInstruction. SetContent pulls the skill's config and stats
 * from the game systems, writes the name, level, description, icon, cost, cooldown, cast time and
 * tags, then builds the requirement rows, the enhance hint and one extra-effect panel. Cost,
 * timing and buff numbers use the player's stats unless the instruction carries its own
 * OwnerStats. SetSkillCostText, GetStatsBuffText and GetTagsStr are helpers that SetContent calls
 * for cost lines, stat buff lines and the localized tag line. The skill name arrives
 * asynchronously and may be written after the rest of the tooltip.
 */
using QFramework;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;

public class SkillTooltip : CommonToolTip<SkillInstruction>
{
    public TextMeshProUGUI SkillNameText;
    public TextMeshProUGUI SkillLevel;
    public TextMeshProUGUI SkillDescriptionText;
    public Image SkillIcon;
    public TextMeshProUGUI CostText;
    public TextMeshProUGUI CooldownText;
    public TextMeshProUGUI CastTimeText;
    public TextMeshProUGUI SkillTagText;
    public GameObject CooldownRoot;
    public GameObject CastTimeRoot;
    public GameObject SkillCostRoot;
    public GameObject ResLackHint;
    [Header("RequireInfo")]
    public TextMeshProUGUI SkillAttrRequirementText;
    public TextMeshProUGUI SkillWeaponRequirementText;
    public GameObject AttributeRequirement;
    public GameObject WeaponRequirement;
    public GameObject SkillEnhanceToolTip;
    public GameObject StoneLevelRequirement;
    public GameObject PlayerLevelRequirement;
    public GameObject SameLevelSkillEquipedHint;
    public TextMeshProUGUI SkillRequireStoneLevelText;
    public TextMeshProUGUI PlayerLevelRequireText;

    [Header("ExtraEffectTip")]
    public TextMeshProUGUI ExtraEffectName;
    public TextMeshProUGUI ExtraEffectTags;
    public TextMeshProUGUI ExtraEffectDescription;
    public TextMeshProUGUI ExtraEffectCost;
    public GameObject ExtraEffextCostRoot;
    public Image ExtraDisplayIcon;
    public GameObject ExtraEffectRoot;
    /// <summary>
    /// Each call resets the requirement and hint rows before deciding on them, so a reused tooltip
    /// does not keep rows from the previous skill.
    /// </summary>
    public override void SetContent(SkillInstruction content)
    {
        var itemManageSys = this.GetSystem<ItemManageSystem>();
        var skillSys = this.GetSystem<SkillSystem>();
        UnitStats playerStats = this.GetSystem<InfoSystem>().GetPlayerStats();
        // When OwnerStats is set it replaces the player's stats for cost, cooldown, cast speed and
        // buff numbers. The description call below passes OwnerStats as given instead.
        if (content.OwnerStats != null)
        {
            playerStats = content.OwnerStats;
        }



        //隔离要求信息
        WeaponRequirement.SetActive(false);
        AttributeRequirement.SetActive(false);


        var skillConfig = skillSys.GetSkillConfig(content.SkillInstance.SkillID);

        // The name is looked up as SkillName plus "_Name" in SkillTable. The callback sets the
        // text only when the load completes, which can be after this method returns.
        LocalizationSettings.StringDatabase.GetLocalizedStringAsync(
    tableReference: new TableReference("SkillTable"),
    tableEntryReference: new TableEntryReference(skillConfig.SkillName + "_Name"),
    localeOverride: null,
    fallbackBehavior: FallbackBehavior.UseProjectSettings,
    arguments: Array.Empty<object>()).Completed += (AsyncOperationHandle<string> handle) =>
        {
            SkillNameText.text = handle.Result;
        };
        SkillLevel.text = content.SkillInstance.RealLevel.ToString();
        SkillDescriptionText.text = skillSys.GetSkillInfo(content.SkillInstance, content.OwnerStats, content.IsPlayer);
        SkillIcon.sprite = skillConfig.SkillIcon;
        var cost = skillSys.GetSkillCost(content.SkillInstance, playerStats);
        SetSkillCostText(CostText, cost, SkillCostRoot);
        // Shows the actual cooldown for these stats, then the configured base cooldown in
        // parentheses, both with one decimal, e.g. 2.4(3.0).
        CooldownText.text = skillSys.GetActualSkillCD(content.SkillInstance, playerStats).ToString("N1") + "("
         + skillConfig.Cooldown.ToString("N1") + ")";
        // The cooldown row is hidden for skills whose configured cooldown is zero or less.
        CooldownRoot.SetActive(skillConfig.Cooldown > 0);
        // Active skills scale with attack speed. Every other skill type scales with cast speed.
        int speed = content.SkillInstance.SkillType == SkillType.ActiveSkill ?
            playerStats.GetStatsValue(StatsType.AttackSpeed_Percent) : playerStats.GetStatsValue(StatsType.CastSpeed_Percent);
        // Speed has a floor of 10 before the interval is computed, so a stat of 4, or a negative
        // one, is treated as 10.
        speed = speed < 10 ? 10 : speed;
        // Uses the same format as the cooldown: the computed interval, then the configured cast
        // time in parentheses.
        CastTimeText.text = skillSys.GetAttackInterval(content.SkillInstance, speed).ToString("N1") + "("
       + skillConfig.CastTime.ToString("N1") + ")";
        CastTimeRoot.SetActive(skillConfig.CastTime > 0);
        SkillTagText.text = GetTagsStr(skillConfig.Tags);



        string requirementText = "";
        // Starts true and is set false by each unmet requirement and by the same-level hint below.
        // The enhance tooltip is shown only when it ends false.
        var isCondiButNotMeet = true;

        //属性
        if (skillConfig.AttributeRequirements.Length != 0)
        {
            AttributeRequirement.SetActive(true);
            // Requirements are computed from the instance's base Level, not from RealLevel.
            var attrRequire = itemManageSys.GetSkillStoneAttributeRequirements(skillConfig, content.SkillInstance.Level);
            // Joins the entries as "name value" with ", " between them, so two entries give "A 20,
            // B 15". Names come from AttributeTable by enum name.
            requirementText = new LocalizedString("AttributeTable"
                , attrRequire[0].AttributeType.ToString()).GetLocalizedString() + " " +
                attrRequire[0].RequiredValue;


            for (int i = 1; i < attrRequire.Length; i++)
            {
                requirementText += ", " + new LocalizedString("AttributeTable"
                    , attrRequire[i].AttributeType.ToString()).GetLocalizedString()
                    + " " + attrRequire[i].RequiredValue;

            }

            // When the requirement is met, the row is hidden again, so only unmet requirements
            // stay visible, and those are shown in red.
            if (itemManageSys.IsMeetAttributeRequirements(attrRequire))
            {
                SkillAttrRequirementText.text = requirementText;
                AttributeRequirement.SetActive(false);
            }
            else
            {
                isCondiButNotMeet = false;
                SkillAttrRequirementText.text = "<color=Red>" + requirementText + "</color>";
            }
        }


        if (skillConfig.EquipmentRequirements.Length != 0)
        {
            WeaponRequirement.SetActive(true);
            string equipReqText = "";
            foreach (var item in skillConfig.EquipmentRequirements)
            {
                // Every name gets a trailing ", ". TrimEnd then strips the trailing spaces and
                // commas, leaving "X, Y".
                equipReqText += new LocalizedString("ItemTable", item.ToString()).GetLocalizedString() + ", ";
            }
            equipReqText = equipReqText.TrimEnd(' ', ',');

            // As with attributes, the row stays visible only when the equipment check fails.
            if (itemManageSys.IsMeetEquipmentRequirements(skillConfig.EquipmentRequirements))
            {
                SkillWeaponRequirementText.text = equipReqText;
                WeaponRequirement.SetActive(false);

            }
            else
            {
                isCondiButNotMeet = false;
                SkillWeaponRequirementText.text = "<color=Red>" + equipReqText + "</color>";
            }

        }

        // The stone and player level rows are checked only while a skill stone is being filled, as
        // recorded in the mouse data.
        StoneLevelRequirement.SetActive(false);
        PlayerLevelRequirement.SetActive(false);
        //技能石等级要求
        //玩家等级要求
        if (DragDisplay.instance.MouseData.SkillStoneStoneToPickSkill != null)
        {
            // Shown in red when the instruction's required stone level is above the picked stone's
            // skill level.
            if (content.ReqSkillStoneLevel > DragDisplay.instance.MouseData.SkillStoneStoneToPickSkill.skill.Level)
            {

                StoneLevelRequirement.SetActive(true);
                SkillRequireStoneLevelText.text = "<color=Red>" + content.ReqSkillStoneLevel.ToString() + "</color>";
                isCondiButNotMeet = false;
            }


            int PickedZoneStoneLevel = itemManageSys.GetSkillStoneLevelRequirement(DragDisplay.instance.MouseData.SkillStoneStoneToPickSkill.skill.Level);
            // The effective player level requirement is the larger of the instruction's own
            // requirement and the one derived from the stone's level. For example, 8 and 12 give
            // 12, which shows in red for a level 10 player.
            var playerLevelRequirement = Mathf.Max(content.ReqPlayerLevel, PickedZoneStoneLevel); 
            if (playerLevelRequirement > this.SendQuery(new PlayerLevelQuery()))
            {
                PlayerLevelRequirement.SetActive(true);
                PlayerLevelRequireText.text = "<color=Red>" + playerLevelRequirement.ToString() + "</color>";
                isCondiButNotMeet = false;
            }


        }

        SameLevelSkillEquipedHint.SetActive(false);

        // The hint applies only while choosing a skill, and only when the skill system already has
        // an instance with the same ID and Level.
        if (skillSys.IsSkillInstanceExistAndHasSameLevel(content.SkillInstance.SkillID, content.SkillInstance.Level)
              && content.IsSelectSkill)
        {
            SameLevelSkillEquipedHint.SetActive(true);
            isCondiButNotMeet = false;
        }



        // Trinket skills set the flag back to true, so the enhance tooltip is hidden for them
        // whatever the checks above found.
        if (content.SkillInstance.SkillType == SkillType.TrinketSkill)
        {
            isCondiButNotMeet = true;
        }

        SkillEnhanceToolTip.SetActive(!isCondiButNotMeet);
        // The extra-effect cost row is turned on only by the auto-cast branch below.
        ExtraEffextCostRoot.SetActive(false);



        //附加效果
        var hasEffect = false;
        if (skillConfig.EffectPrefab != null)
        {
            var skillViewComponent = skillConfig.EffectPrefab.GetComponent<SkillEffectView>();

            var skillEffects = skillViewComponent.Effects;


            // Tags are cleared here because the buff branch does not set them.
            ExtraEffectTags.text = "";

            for (int i = 0; i < skillEffects.Length; i++)
            {
                if (skillEffects[i] is AddBuffEffect addBuffEffect)
                {
                    ExtraEffectName.text = new LocalizedString("BuffTable",
                        addBuffEffect.Buff.Config.BuffName + "_Name").GetLocalizedString();
                    ExtraDisplayIcon.sprite = addBuffEffect.Buff.Icon;
                    ExtraEffectDescription.text = new LocalizedString("BuffTable",
                        addBuffEffect.Buff.Config.BuffName + "_Desc").GetLocalizedString();




                    // Stat buffs get an extra green block with one line per stat modifier, built
                    // by GetStatsBuffText.
                    if (addBuffEffect.Buff.Config.BuffType == BuffType.StatsBuff)
                    {
                        ExtraEffectDescription.text += "\n";
                        var statBuff = (StatBuffSO)addBuffEffect.Buff;
                        ExtraEffectDescription.text += "<color=Green>" + GetStatsBuffText(statBuff, playerStats, content.IsPlayer, content.SkillInstance) + "</color>";
                    }

                    // The base duration depends on RealLevel. Permanent buffs show the Permanent
                    // label instead, and other buffs show BuffSystem's adjusted duration with one
                    // decimal and "s".
                    var baseDuration = addBuffEffect.GetLevelDuration(content.SkillInstance.RealLevel);
                    if (addBuffEffect.Buff.Config.IsPermanent)
                    {
                        ExtraEffectDescription.text += new LocalizedString("BuffTable", "BuffDuration").GetLocalizedString() + " " + new LocalizedString("BuffTable", "Permanent").GetLocalizedString();
                    }
                    else
                    {
                        ExtraEffectDescription.text += new LocalizedString("BuffTable", "BuffDuration").GetLocalizedString() + " " + this.GetSystem<BuffSystem>().GenerateBuffDuration(baseDuration, addBuffEffect.Buff, content.IsPlayer, playerStats, null, content.SkillInstance).ToString("N1") + "s";

                    }

                    int maxLayer = this.GetSystem<BuffSystem>().GetBuffMaxLayer(addBuffEffect.Buff, playerStats, content.IsPlayer);
                    // The maximum stack count is appended only when it is above 1.
                    if (maxLayer > 1)
                    {
                        ExtraEffectDescription.text += "\n" + new LocalizedString("BuffTable", "MaxLayer").GetLocalizedString() + " " + maxLayer.ToString();
                    }
                    hasEffect = true;

                }

                if (skillEffects[i] is AddTerrainEffect addTerrain)
                {
                    var terrainConfig = skillSys.GetSkillConfig(addTerrain.TerrainSkillID);
                    ExtraEffectName.text = new LocalizedString("SkillTable",
                     terrainConfig.SkillName + "_Name").GetLocalizedString();
                    ExtraDisplayIcon.sprite = terrainConfig.SkillIcon;
                    // The terrain description comes from a temporary ActiveSkill instance of the
                    // terrain skill at this skill's RealLevel.
                    ExtraEffectDescription.text = skillSys.GetSkillInfo(new SkillInstance(terrainConfig.SkillID, content.SkillInstance.RealLevel, SkillType.ActiveSkill, false), content.OwnerStats, content.IsPlayer);
                    ExtraEffectTags.text = GetTagsStr(terrainConfig.Tags);
                    hasEffect = true;
                }
            }
        }


        // The auto-cast skill is shown only when the config asks for one and the instance has it.
        // It replaces any buff or terrain content and reuses cost for its own cost row.
        if (skillConfig.IsNeedToInsertAutoSkill && content.SkillInstance.AutoCastSkill != null)
        {
            var autoCastSkillInstance = content.SkillInstance.AutoCastSkill;
            var skillConfigSO = skillSys.GetSkillConfig(autoCastSkillInstance.SkillID);
            ExtraEffectName.text = new LocalizedString("SkillTable",
                skillConfigSO.SkillName + "_Name").GetLocalizedString();
            ExtraDisplayIcon.sprite = skillConfigSO.SkillIcon;
            ExtraEffectDescription.text = skillSys.GetSkillInfo(autoCastSkillInstance, content.OwnerStats, content.IsPlayer);
            ExtraEffectTags.text = GetTagsStr(skillConfigSO.Tags);
            cost = skillSys.GetSkillCost(autoCastSkillInstance, playerStats);
            SetSkillCostText(ExtraEffectCost, cost, ExtraEffextCostRoot);
            hasEffect = true;
        }

        ExtraEffectRoot.SetActive(hasEffect);
        // The resource hint is shown when the skill system reports that the skill's resources are
        // insufficient.
        ResLackHint.SetActive(!skillSys.IsResEnough(content.SkillInstance));
    }



    /// <summary>
    /// Rebuilds the cost line from scratch, appending one colored segment for each positive cost in
    /// MP, HP, Gold, SP order. The root is shown only if at least one segment was added. For
    /// example, 20 mana and 5 HP give a blue "20 MP " followed directly by a red "5 HP". All-zero
    /// costs leave the text empty and the root hidden.
    /// </summary>
    public void SetSkillCostText(TextMeshProUGUI costText, SkillCost skillCost, GameObject SkillCostRoot)
    {
        costText.text = "";
        SkillCostRoot.SetActive(false);

        if (skillCost.ManaCost > 0)
        {
            costText.text += "<color=Blue>" + skillCost.ManaCost.ToString() + " MP </color>";
            SkillCostRoot.SetActive(true);
        }

        if (skillCost.HpCost > 0)
        {
            costText.text += "<color=Red>" + skillCost.HpCost.ToString() + " HP</color>";
            SkillCostRoot.SetActive(true);
        }

        if (skillCost.GoldCost > 0)
        {
            costText.text += "<color=#FFD900>" + skillCost.GoldCost.ToString() + " Gold</color>";
            SkillCostRoot.SetActive(true);
        }

        if (skillCost.SoulPointCost > 0)
        {
            costText.text += "<color=#D447FF>" + skillCost.SoulPointCost.ToString() + " SP</color>";
            SkillCostRoot.SetActive(true);
        }
    }

    /// <summary>
    /// Builds one line per stat modifier of the buff: an optional condition prefix, the stat name,
    /// the modifier word and the magnitude, each line ending in a newline.
    /// </summary>
    public string GetStatsBuffText(StatBuffSO statsBuffSO, UnitStats casterStats
            , bool isCasterPlayer, SkillInstance addBuffSkill)
    {
        string result = "";
        // The enhancement is a percentage, so 100 keeps the configured value.
        var enhancePercent = this.GetSystem<BuffSystem>().GetBuffEnhanceValue(statsBuffSO, casterStats, isCasterPlayer, false, addBuffSkill);

        for (int i = 0; i < statsBuffSO.StatModifierConfigs.Count; i++)
        {
            var statConfig = statsBuffSO.StatModifierConfigs[i];
            string statsConditionStrPrefix = "";
            if (statConfig.StatsConditionType != StatsConditionType.None)
            {
                statsConditionStrPrefix = new LocalizedString("AttributeTable",
                    statConfig.StatsConditionType.ToString()).GetLocalizedString();
            }
            string statsNameStr = new LocalizedString("AttributeTable",
     statConfig.AttributeType.ToString()).GetLocalizedString();
            string modifierStr = new LocalizedString("AttributeTable", statConfig.ModifierType.ToString()).GetLocalizedString();
            // The value grows linearly with RealLevel and is scaled by the enhancement. For
            // example, base 10, +2 per level, level 5 and enhance 150 give (10+10)*150*0.01 = 30.
            float modifierValue = (statConfig.BaseValue + statConfig.AddValuePerLevel * addBuffSkill.RealLevel) * enhancePercent * 0.01f;

            // Negative values switch to the modifier label with an "N" prefix, and the magnitude
            // is then shown without a sign.
            if (modifierValue < 0)
            {
                modifierStr = new LocalizedString("AttributeTable", "N" + statConfig.ModifierType.ToString())
                    .GetLocalizedString();

            }
            string modifierValueStr = Mathf.Abs(modifierValue).ToString("N0");
            // Multiply kinds are multiplied by 100 for display, so 0.2 shows as 20.
            if (statConfig.ModifierType == ModifierType.Multiply ||
                statConfig.ModifierType == ModifierType.MultiplySeperate)
            {
                modifierValueStr = Mathf.Abs(modifierValue * 100).ToString("N0");
            }
            // A flat Increase on a stat whose name lacks "Percent" gets no "%". If that stat's
            // name contains "TenTimes", the value is divided by 10 with one decimal, so 35 shows
            // as 3.5. Every other case gets "%" appended.
            if (statConfig.ModifierType == ModifierType.Increase &&
                !statConfig.AttributeType.ToString().Contains("Percent"))
            {
                if (statConfig.AttributeType.ToString().Contains("TenTimes"))
                {
                    modifierValueStr = Mathf.Abs(modifierValue / 10).ToString("N1");
                }
            }
            else
            {
                modifierValueStr += "%";
            }
            result += statsConditionStrPrefix + statsNameStr + " " + modifierStr + " " + modifierValueStr + "\n";
        }

        return result;
    }

    /// <summary>
    /// Puts the localized SkillTagsHint label in front of SkillSystem's tag string.
    /// </summary>
    public string GetTagsStr(List<SkillTag> skillTags)
    {
        return new LocalizedString("GameInfoTable",
            "SkillTagsHint").GetLocalizedString() + this.GetSystem<SkillSystem>().GetSkillTags(skillTags);
    }
}
