using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Editor asset listing all skills, indexed by SkillID.
/// </summary>
[CreateAssetMenu(fileName = "New Skill Database", menuName = "ProjectRichDB/SkillDatabase")]
public class SkillConfigDatabaseSO : ScriptableObject
{
    [SerializeField]
    public List<SkillConfigSO> Skills = new List<SkillConfigSO>();
}
