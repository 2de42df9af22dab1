using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Asset listing every item config; an item's id is its index in Items.
/// </summary>
[CreateAssetMenu(fileName = "New Item Database", menuName = "ProjectRichDB/ItemDatabase")]
public class ItemDatabaseSO : ScriptableObject
{
    [SerializeField]
    public List<ItemConfigSO> Items = new List<ItemConfigSO>();
}
