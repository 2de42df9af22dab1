/*
 * Editor-creatable asset that holds every unit config in one serialized list.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New Unit Database", menuName = "ProjectRichDB/UnitDatabase")]
public class UnitDatabaseSO : ScriptableObject
{ 
    [SerializeField]
    public List<UnitConfigSO> Units = new List<UnitConfigSO>();     //有序的基础单位存储
}
