/*
 * Shows where each stat modifier's rolled value lies within the range possible at the entry's
 * level. TryGetRange derives that range from the matching config and computes the roll fraction,
 * and FormatValue turns the range ends into display text. Bind pairs modifiers with configs,
 * reuses or clones slider rows from a template, and hides rows left over from earlier binds.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

public class StatsRollView : MonoBehaviour
{
    public Slider RowTemplate;
    private readonly List<Slider> _rows = new();

    public static bool TryGetRange(StatsModifierConfig config, int level, StatsModifier modifier,
        out float start, out float end, out float fraction)
    {
        start = end = fraction = 0f;
        if (config == null || modifier == null ||
            config.AttributeType != modifier.AttributeType ||
            config.ModifierType != modifier.ModifierType ||
            config.StatsConditionType != modifier.StatsConditionType)
        {
            return false;
        }
        // The range for a level spans one StandardDiffValue: StandardValue 10, StandardDiffValue 2
        // and level 3 give 16 to 18, and a value of 17 gives fraction 0.5. Increase modifiers
        // round both ends first.
        start = config.StandardValue + level * config.StandardDiffValue;
        end = start + config.StandardDiffValue;
        if (config.ModifierType == ModifierType.Increase)
        {
            start = Mathf.RoundToInt(start);
            end = Mathf.RoundToInt(end);
        }

        // A zero-width range would divide by zero, so it is rejected along with NaN or infinite
        // values.
        if (Mathf.Approximately(start, end) || float.IsNaN(modifier.Value) || float.IsInfinity(modifier.Value))
        {
            return false;
        }
        fraction = (modifier.Value - start) / (end - start);
        return true;
    }

    public static string FormatValue(float value, StatsModifier modifier)
    {
        var isRatio = modifier.ModifierType == ModifierType.Multiply || modifier.ModifierType == ModifierType.MultiplySeperate;
        var isPercent = isRatio || modifier.AttributeType.ToString().Contains("Percent");
        // Ratios are scaled to percent, so 0.15 shows as 15%. Names containing "Percent" get a %
        // sign without scaling, and other names containing "TenTimes" are divided by ten.
        if (isRatio) value *= 100f;
        else if (!isPercent && modifier.AttributeType.ToString().Contains("TenTimes")) value *= 0.1f;
        return value.ToString("0.#") + (isPercent ? "%" : "");
    }

    // Bind one row per modifier: label, roll range and marker at roll fraction.
    public void Bind(StatsEntry entry, StatsModifierConfigSO config, bool show)
    {
        var rowCount = 0;
        if (show && entry != null && config != null)
        {
            // Modifiers and configs pair by position. Extras on either side are ignored, and so
            // are modifiers without a usable range.
            for (var i = 0; i < entry.StatsModifiers.Count && i < config.statsModifierConfig.Count; i++)
            {
                var modifier = entry.StatsModifiers[i];
                if (!TryGetRange(config.statsModifierConfig[i], entry.StatsLevel, modifier, out var start, out var end, out var fraction))
                {
                    continue;
                }

                if (rowCount == _rows.Count)
                {
                    _rows.Add(Instantiate(RowTemplate, RowTemplate.transform.parent));
                }

                var row = _rows[rowCount++];
                row.gameObject.SetActive(true);
                row.SetValueWithoutNotify(Mathf.Clamp01(fraction));
                // The slider is clamped to 0..1, and the small tolerance keeps values just past
                // the ends as 0% or 100%. Values further out show the out-of-range label instead.
                var marker = fraction > 1.0001f || fraction < -0.0001f
                    ? InventoryBatchView.Localize("RollOutside")
                    : Mathf.RoundToInt(Mathf.Clamp01(fraction) * 100f) + "%";
                var label = entry.StatsModifiers.Count > 1
                    ? new LocalizedString("AttributeTable", modifier.AttributeType.ToString()).GetLocalizedString() + " · "
                    : "";
                row.GetComponentInChildren<TMPro.TMP_Text>(true).text =
                    label + InventoryBatchView.Localize("RollRange", FormatValue(start, modifier), FormatValue(end, modifier)) + "  " + marker;
            }
        }
        for (var i = rowCount; i < _rows.Count; i++)
        {
            _rows[i].gameObject.SetActive(false);
        }
    }
}
