public class CraftMaterialConfigSO : ItemConfigSO
{
    /// <summary>
    /// 需求装备品阶
    /// </summary>
    public QualityType[] RequiredQualityTypes;

    /// <summary>
    /// 所属合成模式
    /// </summary>
    public CraftMode RequiredCraftMode;

    /// <summary>
    /// 需求合成数量;如果<=0则代表不可合成
    /// </summary>
    public int ComposeRequiredAmount;

    /// <summary>
    /// 合成品ID
    /// </summary>
    public int ComposedItemId;
}
