/*
 * Shows the pet held in one battle-pet inventory slot: its localized name, its level and its
 * description, or a localized placeholder text when the slot is empty. The base slot view handles
 * the item display, and a level-up event listener refreshes only the level text.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Localization;
using QFramework;

public class BattlePetInventorySlotView : InventorySlotView
{
    public TextMeshProUGUI BattlePetNameText;
    public TextMeshProUGUI BattlePetLevelText;
    public TextMeshProUGUI BattlePetInfoText;
    public bool IsActive;
    new void Awake()
    {
        base.Awake();
        BattlePetNameText.text = "";
        BattlePetLevelText.text = "Level:0";
    }

    // Start is called before the first frame update
    void Start()
    {
        this.RegisterEvent<LevelUpEvent>(e =>
        {
            // Only the slot whose SlotIdx equals the event's deploy unit type as an integer
            // refreshes its level; every other slot returns.
            if((int)e.DeployUnitType != SlotIdx)
            {
                return;
            }
            BattlePetLevelText.text = "Level:" + (GetInventorySlotInfo(this).Item as Pet).Level.CurLevel.ToString();
        }).UnRegisterWhenGameObjectDestroyed(gameObject);
    }

    public override void ShowItem()
    {
        // An inactive slot skips all drawing, including the base item display.
        if (!IsActive)
            return;
        base.ShowItem();

        var item = GetInventorySlotInfo(this).Item;
        if (item == null)
        {
            BattlePetNameText.text = "";
            BattlePetLevelText.text = "";
            BattlePetInfoText.text = new LocalizedString("GameInfoTable","NoBattlePet").GetLocalizedString();
            return;
        }

        BattlePetNameText.text = new LocalizedString("ItemTable", item.ItemName + "_Name").GetLocalizedString();
        BattlePetLevelText.text = "Level:" + (item as Pet).Level.CurLevel.ToString();
        BattlePetInfoText.text = new LocalizedString("ItemTable", item.ItemName + "_Desc").GetLocalizedString();
    }
}
