/*
 * Editor-creatable asset that holds every stats modifier asset in one serialized list.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New StatsModifier Database", menuName = "ProjectRichDB/StatsModifierDatabase")]
public class StatsModifierDatabaseSO : ScriptableObject
{
    [SerializeField]
    public List<StatsModifierConfigSO> StatsModifiers = new List<StatsModifierConfigSO>();
}
