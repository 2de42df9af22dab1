/*
 * Editor-creatable asset that holds every support gem config in one serialized list.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New Support Gem Database", menuName = "ProjectRichDB/SupportGemDatabase")]
public class SupportGemDatabaseSO : ScriptableObject
{
    [SerializeField]
    public List<SupportGemConfigSO> SupportGemConfigs = new List<SupportGemConfigSO>();
}
