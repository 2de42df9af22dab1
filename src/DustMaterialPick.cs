/*
 * Picker panel that links its dust slots to itself once, then refreshes every slot's count from a
 * query whenever it is enabled.
 */
using UnityEngine;
using QFramework;

public class DustMaterialPick : CraftMaterialPick
{
	void Awake()
	{
		for (int i = 0; i < CraftMaterialPickSlots.Length; i++)
		{
			CraftMaterialPickSlots[i].Parent = this;
			(CraftMaterialPickSlots[i] as DustMaterialPickSlotView).PickSlotIndex = i;
		}
	}

	void OnEnable() => UpdateMaterialViews();

	public override void UpdateMaterialViews()
	{
		int[] _ = this.SendQuery(new DustMaterialsAmountQuery());
		for (int i = 0; i < CraftMaterialPickSlots.Length; i++)
		{
			// Counts are matched to slots by position, so the query array must be at least as long
			// as the slot array.
			CraftMaterialPickSlots[i].UpdatePickSlot(_[i]);
		}
	}
}
