/*
 * One reward slot of the current mission. ShowMissionRewardItemView draws the icon and amount for
 * the reward at RewardItemIndex, and hovering shows that item's tooltip. The item system is
 * fetched lazily in the show method, so hover depends on that method having run at least once.
 */
using System;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine;
using QFramework;

public class MissionRewardItemView : QuestRewardItemView
{
    private ItemManageSystem _ItemManageSystem;

    public override void OnPointerEnter(PointerEventData eventData)
    {
        int itemId = this.SendQuery(new HeroSaveQuery()).CurrentMission.RewardItemIds[RewardItemIndex];
        // An id of -1 is skipped, so hovering that slot shows no tooltip.
        if (itemId == -1)
            return;
        CommonToolTip<ItemConfigSO>.ShowToolTip(_ItemManageSystem.GetItemConfig(itemId));
    }

    public override void OnPointerExit(PointerEventData eventData)
    {
        CommonToolTip<ItemConfigSO>.HideToolTip();
    }
    
    public void ShowMissionRewardItemView()
    {
        if (_ItemManageSystem == null)
            _ItemManageSystem = this.GetSystem<ItemManageSystem>();
        
        var v = this.SendQuery(new HeroSaveQuery()).CurrentMission;

        // With two rewards, index 2 fails the check because 2 < 3, and the slot hides itself.
        if (v.RewardItemIds.Count < RewardItemIndex + 1)
        {
            gameObject.SetActive(false);
            return;
        }
        
        int itemId = v.RewardItemIds[RewardItemIndex];

        RewardItemDisplay.sprite = _ItemManageSystem.GetItemConfig(itemId).ItemIcon;

        // Amounts are read at the same index as the ids, so both lists must be at least as long as
        // the slot index requires.
        RewardAmountText.text = v.RewardItemAmounts[RewardItemIndex].ToString();
        gameObject.SetActive(true);
    }
}
