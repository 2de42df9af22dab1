/*
 * Adds potion behavior to an inventory slot: a charge slider, the Q and E hotkeys for slots 0 and
 * 1, left-click to drink and right-click to move the potion back to the bag. Drinking goes through
 * the battle system, which is first asked whether the slot can be used. The use sound plays when a
 * UsePotionEvent names this slot's index.
 */
using QFramework;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Tables;
using UnityEngine.UI;
using UnityEngine.Serialization;

/// <summary>
/// Carries the index of the potion slot that was used, which slot views compare against their own
/// SlotIdx.
/// </summary>
public struct UsePotionEvent
{
    public int PotionIdx;

    public UsePotionEvent(int potionIdx)
    {
        PotionIdx = potionIdx;
    }
}


public class PotionSlotView : InventorySlotView
{
    public Slider PotionChargeSlider;
    public AudioClip PotionUseSound;

    private BattleManageSystem _BattleManageSystem;

    void Start()
    {
        _BattleManageSystem = this.GetSystem<BattleManageSystem>();
        this.RegisterEvent<UsePotionEvent>(e =>
        {
            if (e.PotionIdx == SlotIdx && PotionUseSound != null)
            {
                SoundManager.Instance.PlayEffect(PotionUseSound);
            }
        }).UnRegisterWhenGameObjectDestroyed(gameObject);
    }

    public override void ShowItem()
    {
        base.ShowItem();
        var item = (GetInventorySlotInfo(this) as EquipmentSlot)?.Item as Potion;
        if (item == null) return;
        // Charge is shown as uses: with MaxCharge 100 and ConsumeThreshold 25 the slider spans 4
        // uses. The current charge is floored first, so 62.7 becomes 62 before dividing.
        var maxCount = item.MaxCharge / item.ConsumeThreshold;
        var count = Mathf.FloorToInt(item.CurrentCharge) / item.ConsumeThreshold;
        if (PotionChargeSlider != null)
        {
            PotionChargeSlider.maxValue = maxCount;
            PotionChargeSlider.value = count;
        }
    }

    public void Update()
    {
        // Hotkeys are ignored while a text field has focus, so typing Q or E does not drink a
        // potion.
        if (UIInputFocusUtils.IsTextInputFocused())
        {
            return;
        }

        if (SlotIdx == 0 && Input.GetKeyDown(KeyCode.Q) && _BattleManageSystem.CanUsePotion(SlotIdx))
        {
            _BattleManageSystem.UsePotion(SlotIdx);
        }

        if (SlotIdx == 1 && Input.GetKeyDown(KeyCode.E) && _BattleManageSystem.CanUsePotion(SlotIdx))
        {
            _BattleManageSystem.UsePotion(SlotIdx);
        }
    }

    public override void OnPointerClick(UnityEngine.EventSystems.PointerEventData eventData)
    {
        if (GetInventorySlotInfo(this).Item == null)
        {
            return;
        }
        if (eventData.button == UnityEngine.EventSystems.PointerEventData.InputButton.Left && _BattleManageSystem.CanUsePotion(SlotIdx))
        {
            _BattleManageSystem.UsePotion(SlotIdx);
        }
        else if (eventData.button == UnityEngine.EventSystems.PointerEventData.InputButton.Right)
        {
            var itemManageSystem = this.GetSystem<ItemManageSystem>();
            if (!itemManageSystem.CanAdjust())
            {
                return;
            }
            var fromSlot = GetInventorySlotInfo(this);
            var fromItem = fromSlot.Item;
            // The move needs room for the slot's whole amount and an empty bag slot the item
            // system allows swapping into. The tooltip is hidden because the item has left this
            // slot.
            if (itemManageSystem.CheckItemCanAddToInventory(fromItem.ItemID, fromSlot.Amount, InventoryType.Inventory))
            {
                var toSlot = itemManageSystem.GetEmptySlotFromInventory(InventoryType.Inventory);
                if (toSlot != null && itemManageSystem.CanSwap(fromSlot, toSlot))
                {
                    itemManageSystem.SwitchEquipItem(fromSlot, toSlot);
                    CommonToolTip<ItemInstruction>.HideToolTip();
                }
            }
        }
    }
}
