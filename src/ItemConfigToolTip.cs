/*
 * Fills an item tooltip: the icon comes from the config, the name and description come from the
 * "ItemTable" string table under keys built from the item name, and a hint appears only for the
 * three pet training fruit IDs.
 */
using TMPro;
using UnityEngine.Localization;
using UnityEngine.UI;
using UnityEngine;

public class ItemConfigToolTip : CommonToolTip<ItemConfigSO>
{
    public TextMeshProUGUI ItemNameText;
    public TextMeshProUGUI ItemDescriptionText;
    public TextMeshProUGUI TrainingFruitRepeatHintText;
    public Image ItemIcon;

    public override void SetContent(ItemConfigSO itemConfig)
    {
        ItemIcon.sprite = itemConfig.ItemIcon;

        ItemNameText.text =
            new LocalizedString("ItemTable", $"{itemConfig.ItemName}_Name").GetLocalizedString();
        ItemDescriptionText.text =
            new LocalizedString("ItemTable", $"{itemConfig.ItemName}_Desc").GetLocalizedString();

        // The repeat hint is optional, so prefabs without it skip the check instead of throwing.
        if (TrainingFruitRepeatHintText != null)
        {
            TrainingFruitRepeatHintText.gameObject.SetActive(itemConfig.ItemID == ItemDB.PetTrainingFruitLow || 
                                                             itemConfig.ItemID == ItemDB.PetTrainingFruitMiddle || 
                                                             itemConfig.ItemID == ItemDB.PetTrainingFruitHigh);
        }
    }
}
