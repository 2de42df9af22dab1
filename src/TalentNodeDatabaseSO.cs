/*
 * Editor-creatable asset that holds every talent node config in one serialized list.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New Talent Node Database", menuName = "ProjectRichDB/TalentNodeDatabase")]
public class TalentNodeDatabaseSO : ScriptableObject
{
    [SerializeField]
    public List<TalentNodeConfigSO> Nodes = new List<TalentNodeConfigSO>();
}
