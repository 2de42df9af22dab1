using System;

/// <summary>
/// One advanced pickup filter rule. ItemType holds RuleItemType bits; when it is 0, Category and
/// SubType choose it (FilterManager.NormalizeRule). Quality and Tier 0 mean any, and an
/// AffixFilterIds entry of -1 is an empty affix slot.
/// </summary>
[Serializable]
public struct FilterRule
{
    public RuleItemType ItemType;
    public FilterRuleCategory Category;
    public int SubType;
    public int[] AffixFilterIds;
    public bool Enabled;
    public int Quality;
    public int Tier;

    public FilterRule(RuleItemType itemType)
    {
        ItemType = itemType;
        Category = FilterRuleCategory.All;
        SubType = 0;
        AffixFilterIds = new[] { -1, -1 };
        Enabled = true;
        Quality = 0;
        Tier = 0;
    }
}
