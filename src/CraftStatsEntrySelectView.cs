/*
 * Row that shows one suffix stat entry of the item chosen for crafting and lets the player pick it
 * with a left click. The click stores StatsEntryIndex in CraftSystem. UpdateStatsEntry then
 * re-reads the entry, formats it and highlights the row whose index matches
 * CraftInfo.StatsEntryIndex. GetStatsEntryString turns each modifier of the entry into one
 * localized line.
 */
using QFramework;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Localization;

public class CraftStatsEntrySelectView : MonoBehaviour, IPointerClickHandler, IController
{
    public TextMeshProUGUI StatsEntryText;
    public int StatsEntryIndex = 0;
    public ItemManageSystem _ItemManageSystem;
    public PlayerModel _PlayerModel;
    public CraftSystem _CraftSystem;
    public GameObject SelectedObject;

    void Awake()
    {
        _ItemManageSystem = this.GetSystem<ItemManageSystem>();
        _PlayerModel = this.GetModel<PlayerModel>();
    }

    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // The craft system is fetched lazily on the first click, unlike the two fields set in
        // Awake.
        if (_CraftSystem == null)
        {
            _CraftSystem = this.GetSystem<CraftSystem>();
        }

        if (eventData.button == PointerEventData.InputButton.Left)
        {
            _CraftSystem.SetStatsEntryIndex(StatsEntryIndex);
        }
    }

    public void UpdateStatsEntry()
    {
        InventoryType inventoryType = _PlayerModel.CraftInfo.craftItemInventoryType;
        // Needs a selected item (slot index not -1) that has suffixes and at least StatsEntryIndex
        // + 1 suffix entries.
        StatsEntry statsEntry = (_ItemManageSystem.GetInventory(inventoryType).Slots[_PlayerModel.CraftInfo.ItemSlotIndex].Item as IHasSuffix).GetSuffixStatsEntries()[StatsEntryIndex];

        StatsEntryText.text = GetStatsEntryString(statsEntry);

        SelectedObject.SetActive(_PlayerModel.CraftInfo.StatsEntryIndex == StatsEntryIndex);
    }

    public string GetStatsEntryString(StatsEntry statsEntry)
    {
        string statsEntryString = "";

        StatsModifierConfigSO statsModifierConfig = _ItemManageSystem.GetStatsModifierConfig(statsEntry.StatsID);

        for (int i = 0; i < statsEntry.StatsModifiers.Count; i++)
        {
            StatsModifier statsModifier = statsEntry.StatsModifiers[i];

            string statsConditionTypeString = "";
            // Condition text is added only when a condition is set; all localization keys here are
            // enum names looked up in AttributeTable.
            if (statsModifier.StatsConditionType != StatsConditionType.None)
            {
                statsConditionTypeString = new LocalizedString("AttributeTable", statsModifier.StatsConditionType.ToString()).GetLocalizedString();
            }
            string attributeTypeString = new LocalizedString("AttributeTable", statsModifier.AttributeType.ToString()).GetLocalizedString();
            string modifierTypeString = new LocalizedString("AttributeTable", statsModifier.ModifierType.ToString()).GetLocalizedString();
            // Negative values use the modifier type's key prefixed with "N", and the number below
            // is shown without its sign.
            if (statsModifier.Value < 0)
            {
                modifierTypeString = new LocalizedString("AttributeTable", "N" + statsModifier.ModifierType.ToString()).GetLocalizedString();
            }
            // N0 rounds to a whole number with group separators, e.g. 1234.6 gives 1,235 in an
            // English culture; both multiply types show a percent instead, so 0.15 becomes 15
            // percent.
            string valueString = Mathf.Abs(statsModifier.Value).ToString("N0");
            if (statsModifier.ModifierType == ModifierType.Multiply || statsModifier.ModifierType == ModifierType.MultiplySeperate)
            {
                valueString = Mathf.Abs(statsModifier.Value).ToString("P0");
            }

            // The test is on the attribute's enum name. With Increase, names containing TenTimes
            // but not Percent have their value divided by 10 and shown with one decimal, so 25 is
            // shown as 2.5.
            if (statsModifier.ModifierType == ModifierType.Increase && !statsModifier.AttributeType.ToString().Contains("Percent") && statsModifier.AttributeType.ToString().Contains("TenTimes"))
            {
                valueString = Mathf.Abs(statsModifier.Value * 0.1f).ToString("N1");
            }

            // Each modifier takes one line ending in a newline, so the result ends with a trailing
            // line break and is empty when there are no modifiers.
            statsEntryString += statsConditionTypeString + attributeTypeString + " " + modifierTypeString + " " + valueString + "\n";
        }

        return statsEntryString;
    }
}
