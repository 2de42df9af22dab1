/*
 * Material picker popup that refreshes every slot's count each time it is enabled and hides itself
 * when the pointer leaves it. Crafting material counts come from one query keyed by material id;
 * stone upgrade slots each query their own shared currency amount.
 */
using System.Collections.Generic;
using QFramework;
using UnityEngine;
using UnityEngine.EventSystems;

public class CraftMaterialPick : MonoBehaviour, IController, IPointerExitHandler
{
    public CraftMaterialPickSlotView[] CraftMaterialPickSlots;
    public CraftMaterialPickSlotView[] StoneUpgradeMaterialPickSlots;

    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }

    void Start()
    {
        for (int i = 0; i < CraftMaterialPickSlots.Length; i++)
        {
            // Only the crafting material slots get Parent, which a slot closes after a pick.
            CraftMaterialPickSlots[i].Parent = this;
        }
    }
    void OnEnable()
    {
        UpdateMaterialViews();
    }
    public virtual void UpdateMaterialViews()
    {
        Dictionary<int, int> materialCounts = this.SendQuery(new CraftMaterialsQuery());

        for (int i = 0; i < CraftMaterialPickSlots.Length; i++)
        {
            // A material missing from the dictionary leaves count at 0, so its slot shows as
            // locked.
            materialCounts.TryGetValue(CraftMaterialPickSlots[i].MaterialID, out int count);
            CraftMaterialPickSlots[i].UpdatePickSlot(count);
        }

        for (int i = 0; i < StoneUpgradeMaterialPickSlots.Length; i++)
        {
            int count = this.SendQuery(new SharedCurrencyAmountQuery(StoneUpgradeMaterialPickSlots[i].StoneUpgradeMateiralType));
            StoneUpgradeMaterialPickSlots[i].UpdatePickSlot(count);
        }
    }
    
    public void OnPointerExit(PointerEventData eventData)
    {
        gameObject.SetActive(false);
    }
}
