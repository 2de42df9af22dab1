/*
 * Editor-creatable Unity asset that holds the serialized list of BuffSO entries.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New Buff Database", menuName = "ProjectRichDB/BuffDatabase")]
public class BuffDatabaseSO : ScriptableObject
{
    [SerializeField] public List<BuffSO> Buffs = new();
}
