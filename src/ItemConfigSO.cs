using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
public class ItemConfigSO : ScriptableObject
{
    /// <summary>
    /// 物品ID
    /// </summary>
    public int ItemID=0;

    /// <summary>
    /// 物品名称
    /// </summary>
    public string ItemName;

    /// <summary>
    /// 掉落时图标
    /// </summary>
    public Sprite DropIcon;

    /// <summary>
    /// 单个物品图标
    /// </summary>
    public Sprite ItemIcon;

    /// <summary>
    /// 选项图标
    /// </summary>
    public Sprite OptionIcon;

    /// <summary>
    /// 堆叠上限
    /// </summary>
    public int MaxStackSize;

    /// <summary>
    /// 物品类型
    /// </summary>
    public ItemType Type;

    /// <summary>
    /// 通货类型
    /// </summary>
    [ConditionalField("Type", ItemType.Litter)]
    public SharedCurrencyType CurrencyType;

    [Header("Drop Info")] public DropSourceType[] DropSource;
    
    /// <summary>
    /// 掉落Boss ID
    /// </summary>
    public int[] DropBossIds;

    /// <summary>
    /// The default of -1 means the item has no primary stats modifier.
    /// </summary>
    [Header("Item Stats")] 
    public int PrimaryStatsID = -1;
    
    /// <summary>
    /// 装备前缀属性
    /// </summary>
    public List<int> PrefixStatsModifierID;
    /// <summary>
    /// 装备后缀属性
    /// </summary>
    public List<int> SuffixStatsModifierID;
}
