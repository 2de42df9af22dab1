/*
 * Editor-creatable asset that holds every wave config in one serialized list.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName ="New Wave Database",menuName ="ProjectRichDB/WaveDatabase")]
public class WaveDatabaseSO : ScriptableObject
{
    [SerializeField]
    public List<WaveDataConfigSO> WaveDataConfigs = new List<WaveDataConfigSO>();
}
