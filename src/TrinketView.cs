/*
 * Keeps a single detail panel for a trinket chosen from an inventory slot. ShowTrinketInfo records
 * the item on the player model and moves the slot lock from the previously shown slot to the new
 * one. It then fills the name, icon, quality frame, equipment info, optional prefix, suffix and
 * chaos stats and the skill slot, and shows the panel. Disabling the panel releases the lock,
 * clears the player's trinket and resets the slot index to -1.
 */
using DG.Tweening;
using QFramework;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Tables;
using UnityEngine.UI;

public class TrinketView : MonoBehaviour, IController
{
    public TextMeshProUGUI TrinketName;
    public Image TrinketIcon;

    public GameObject PrefixRoot;
    public TextMeshProUGUI[] PrefixStats;
    public GameObject SuffixRoot;
    public TextMeshProUGUI[] SuffixStats;

    public TextMeshProUGUI ChaosStats;
    public SkillSlotView TrinketSkill;
    public Sprite[] Quality;

    public Image QualityIamge;
    public EquipmentInformation TrinketInfo;

    public static TrinketView Instance;

    private InventoryType _InventoryType;
    public int SlotIndex = -1;

    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }

    void Awake()
    {
        // The first instance becomes the shared one the static method uses. Later copies destroy
        // themselves, and the kept one starts hidden until a trinket is shown.
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
            return;
        }
        gameObject.SetActive(false);
    }

    private void OnDisable()
    {
        this.GetSystem<ItemManageSystem>().ModifyLockedSlotIndex(-1, SlotIndex, InventoryType.Inventory, _InventoryType);
        this.GetModel<PlayerModel>().Trinket = null;
        SlotIndex = -1;
    }

    public static void ShowTrinketInfo(InventoryType inventoryType, int slotIndex)
    {
        var itemManageSystem = Instance.GetSystem<ItemManageSystem>();
        var playerModel = Instance.GetModel<PlayerModel>();
        playerModel.Trinket = itemManageSystem.GetInventory(inventoryType).Slots[slotIndex].Item as Equipment;

        // The previous type and index are kept so one lock call can free the old slot while
        // locking the new one. The argument order is new index, old index, new type, old type, as
        // in OnDisable, which passes -1 as the new index.
        var inventoryType1 = Instance._InventoryType;
        var slotIndex1 = Instance.SlotIndex;
        Instance._InventoryType = inventoryType;
        Instance.SlotIndex = slotIndex;

        itemManageSystem.ModifyLockedSlotIndex(slotIndex, slotIndex1, inventoryType, inventoryType1);

        var equipmentConfigSo = itemManageSystem.GetItemConfig(playerModel.Trinket.ItemID) as EquipmentConfigSO;
        Instance.TrinketName.text = new LocalizedString("ItemTable", equipmentConfigSo.ItemName + "_Name").GetLocalizedString();
        Instance.TrinketIcon.sprite = itemManageSystem.GetItemSlotSprite(playerModel.Trinket);
        // The quality's integer value indexes the Quality sprite array, so the sprites must follow
        // the enum's order.
        Instance.QualityIamge.sprite = Instance.Quality[(int)playerModel.Trinket.GetQuality()];

        itemManageSystem.ShowEquipmentInfo(Instance.TrinketInfo, playerModel.Trinket, false);

        // Prefix Stats
        Instance.PrefixRoot.SetActive(false);
        // Each section is hidden first and shown only when the item implements the interface or
        // has chaos stats, so sections from a previous trinket never linger.
        if (playerModel.Trinket is IHasPrefix prefix)
        {
            itemManageSystem.ShowStatsEntrys(Instance.PrefixStats, prefix.GetPrefixStatsEntries(), StatsPositionType.Prefix, playerModel.Trinket, false);
            Instance.PrefixRoot.SetActive(true);
        }

        // Suffix Stats
        Instance.SuffixRoot.SetActive(false);
        if (playerModel.Trinket is IHasSuffix suffix)
        {
            itemManageSystem.ShowStatsEntrys(Instance.SuffixStats, suffix.GetSuffixStatsEntries(), StatsPositionType.Suffix, playerModel.Trinket, false);
            Instance.SuffixRoot.SetActive(true);
        }

        // Chaos Stats
        Instance.ChaosStats.gameObject.SetActive(false);
        if (playerModel.Trinket.ChaosStats != null)
        {
            Instance.ChaosStats.text = itemManageSystem.GetStatsEntryString(playerModel.Trinket.ChaosStats, StatsPositionType.Chaos, playerModel.Trinket, false);
            Instance.ChaosStats.gameObject.SetActive(true);
        }

        // Skill Slot Views
        Instance.TrinketSkill.RefreshSkillData();

        Instance.gameObject.SetActive(true);
    }
}
