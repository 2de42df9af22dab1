/*
 * Keeps one talent tree view per PlayerSpec. Each view is built from its spec config the first
 * time it is shown and reused afterwards. One instance is kept in Instance, and later copies
 * destroy themselves in Awake.
 */
using System.Collections.Generic;
using QFramework;
using UnityEngine;

public class SpecTreeViewManager : MonoBehaviour, IController
{
    public static SpecTreeViewManager Instance;
    private TalentTreeSystem _TalentTreeSystem;
    private void Awake()
    {
        if (Instance != null)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
        _TalentTreeSystem = this.GetSystem<TalentTreeSystem>();
    }
    public Dictionary<PlayerSpec, GameObject> SpecTreeViewDict = new();

    public void ShowSpecTreeView(PlayerSpec spec, bool isPreview)
    {
        if (!SpecTreeViewDict.ContainsKey(spec))
        {
            // Instantiated under this transform with its local layout kept, and left inactive so
            // ShowSpecTalentTreeView decides visibility.
            var prefab = Object.Instantiate(_TalentTreeSystem.GetPlayerSpecConfig(spec).SpecTalentTreeView, transform, false);
            prefab.SetActive(false);
            SpecTreeViewDict[spec] = prefab;
        }
        SpecTreeViewDict[spec].GetComponent<TalentTreeView>().ShowSpecTalentTreeView(isPreview);
    }
    public void HideSpecTreeView(PlayerSpec spec)
    {
        // A spec that was never shown has no view, so hiding it does nothing.
        if (!SpecTreeViewDict.TryGetValue(spec, out var viewObj))
        {
            return;
        }
        viewObj.SetActive(false);
    }

    public void HideAllSpecTreeView()
    {
        foreach (var pair in SpecTreeViewDict)
        {
            pair.Value.SetActive(false);
        }
    }
    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }
}
