/*
 * Editor-creatable asset that holds every player spec asset in one serialized list.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New Player Spec Database", menuName = "ProjectRichDB/Player Spec Database")]
public class PlayerSpecDatabaseSO : ScriptableObject
{
    [SerializeField]
    public System.Collections.Generic.List<PlayerSpecSO> Specs = new System.Collections.Generic.List<PlayerSpecSO>();
}
