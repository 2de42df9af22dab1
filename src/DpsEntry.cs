/*
 * One row of the damage meter. Setup fills the name and amount labels and sets the bar fill to
 * this row's share of the total. It tints the bar with the average of the colors mapped from the
 * row's damage and element types, then rebinds the button so that a click reports the row's id to
 * the callback.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using QFramework;


public class DpsEntry : MonoBehaviour , IController
{
    public TextMeshProUGUI skillNameText;
    public TextMeshProUGUI dpsValueText;
    public Image barFillImage;
    public Button clickButton;

    private int skillId;
    private System.Action<int> onItemClick;
    /// <summary>
    /// Types missing from either map add no color to the average.
    /// </summary>
    private static readonly Dictionary<DamageType, Color> DamageColorMap = new Dictionary<DamageType, Color>
    {
        { DamageType.Physical, HexToColor("#E67E22") },
        { DamageType.Magical, HexToColor("#3498DB")}
    };
    private static readonly Dictionary<ElementDamageType, Color> ElementColorMap = new Dictionary<ElementDamageType, Color>
    {
        { ElementDamageType.Fire, HexToColor("#E74C3C") },
        { ElementDamageType.Thunder, HexToColor("#F1C40F") },
        { ElementDamageType.Ice, HexToColor("#17A2B8") },
        { ElementDamageType.Dark, HexToColor("#9B59B6") },
        { ElementDamageType.Chaos, HexToColor("#E84393") }
    };
    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }
    public void Setup(int id, string displayName, SuperNumber dps, SuperNumber skillDmg, SuperNumber TotalDmg, System.Action<int> clickCallback, bool isTaken = false, List<DamageType> damageTypes = null, List<ElementDamageType> elementTypes = null)
    {
        skillId = id;
        onItemClick = clickCallback;
        skillNameText.text = displayName;
        
        dpsValueText.text = GetSuperNumberString(skillDmg) + $"(DPS: {GetSuperNumberString(dps)})";
        if(isTaken)
        {
            // For taken records this overwrites the line above, leaving only the amount.
            dpsValueText.text = GetSuperNumberString(skillDmg);
        }
        
        // A row with 250 of a 1000 total fills to 0.25; a total of zero or less gives an empty
        // bar.
        float fillAmount = TotalDmg > 0 ? (float)(double)(skillDmg / TotalDmg) : 0f;

        barFillImage.fillAmount = fillAmount;
        barFillImage.color = GetSkillColor(damageTypes, elementTypes);

        // Pooled rows are set up again on every refresh, so old listeners are removed before one
        // is added; otherwise a click would fire once per earlier Setup.
        clickButton.onClick.RemoveAllListeners();
        // The lambda reads the skillId field when clicked, so it reports the id from the latest
        // Setup.
        clickButton.onClick.AddListener(() => onItemClick?.Invoke(skillId));
    }
    string GetSuperNumberString(SuperNumber sn)
    {
        return this.GetUtility<Utility>().GetSuperNumberString(sn, this.GetModel<GameCoreModel>().GameSaveData.Settings.SuperNumberShowType);
    }
    /// <summary>
    /// Each listed type adds one color, so a type listed twice counts twice; [Physical] plus [Fire]
    /// averages two colors, channel by channel.
    /// </summary>
    public Color GetSkillColor(List<DamageType> damageTypes, List<ElementDamageType> elementTypes)
    {
        List<Color> colorList = new List<Color>();
        if (damageTypes != null)
        {
            foreach (DamageType dmgType in damageTypes)
            {
                if (DamageColorMap.TryGetValue(dmgType, out Color color))
                {
                    colorList.Add(color);
                }
            }
        }
        
        if (elementTypes != null)
        {
            foreach (ElementDamageType eleType in elementTypes)
            {
                if (ElementColorMap.TryGetValue(eleType, out Color color))
                {
                    colorList.Add(color);
                }
            }
        }

        // Rows with no mapped type, such as the total row, which passes empty lists, get a fixed
        // fallback color.
        if (colorList.Count == 0)
        {
            return HexToColor("#555555");
        }

        // 取平均颜色
        Color finalColor = Color.black;
        foreach (Color c in colorList)
        {
            finalColor += c;
        }
        finalColor = finalColor / colorList.Count;

        return finalColor;
    }

    /// <summary>
    /// Returns the out value no matter what TryParseHtmlString reports.
    /// </summary>
    private static Color HexToColor(string hex)
    {
        ColorUtility.TryParseHtmlString(hex, out Color color);
        return color;
    }
}
