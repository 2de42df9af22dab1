/*
 * Runs the crafting panel. The player picks Polish, Refine or Decompose mode, the panel shows the
 * matching buttons, slots and stat entries, and gold is spent to send polish or refine commands
 * for the item in the craft slot. Selection state lives in PlayerModel.CraftInfo, where -1 marks
 * an empty item slot, material, stats entry or dust. The view reads that state on every refresh
 * and writes only the mode directly. Start applies Polish mode and then listens for craft item and
 * stats entry events, so the price, images, entries, preview button and masks stay in step.
 * Disabling the panel resets the craft selection, and bulk decompose asks for confirmation before
 * it scans the hero inventory.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using QFramework;
using UnityEngine.Localization;
using TMPro;
using UnityEngine.Localization.Tables;

public class CraftView : MonoBehaviour, IController
{
    public CraftSlotView CraftSlotView;
    public MaterialSlotView MaterialSlotView;
    public Button PolishButton;
    public Button RefineButton;
    /// <summary>
    /// One selector per suffix stat. Outside Polish mode, only the first N are shown, where N is
    /// the item's suffix count.
    /// </summary>
    public CraftStatsEntrySelectView[] StatsEntrys;
    public DustSlotView DustSlotView;
    /// <summary>
    /// Start binds each toggle's OnToggle to SwitchMode, so each toggle passes a CraftMode value as
    /// an int.
    /// </summary>
    public ToggleEntry[] CraftModeToggles;
    public GameObject DecomposeView;
    public GameObject CraftSuccessLight;
    public AudioClip CraftSuccessSound;
    public AudioClip DecomposeSound;


    /// <summary>
    /// Shown when the chosen material can no longer be used on the current item.
    /// </summary>
    public GameObject UnusedMask;
    /// <summary>
    /// Shown when the chosen item cannot be crafted in the current mode.
    /// </summary>
    public GameObject ItemUnusedMask;
    public TextMeshProUGUI CraftPriceText;
    public Toggle ShowNiceStatsToggle;
    public SwitchBtn ItemStatsPreviewBtn;
    public CraftItemGuideView ItemStatsPanel;
    /// <summary>
    /// Price cached from CraftSystem when the item or mode changes. Both click handlers charge this
    /// cached value rather than asking again.
    /// </summary>
    private int _CraftPrice;
    public int CurrentCraftPrice => _CraftPrice;

    /// <summary>
    /// Hidden only in Decompose mode, and shown in Polish and Refine.
    /// </summary>
    public GameObject[] CraftTargetObjects;

    ItemManageSystem _ItemManageSystem;
    private PlayerModel _PlayerModel;
    private CraftSystem _CraftSystem;

    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }

    /// <summary>
    /// The model and systems are resolved here, before Start, because Start's handlers and
    /// ApplyMode read them. Each lookup goes through GetArchitecture.
    /// </summary>
    private void Awake()
    {
        _PlayerModel = this.GetModel<PlayerModel>();
        _ItemManageSystem = this.GetSystem<ItemManageSystem>();
        _CraftSystem = this.GetSystem<CraftSystem>();
    }


    private void Start()
    {
        // The opening layout is applied even when the saved mode is already Polish, which
        // SwitchMode would skip.
        ApplyMode((int)CraftMode.Polish);
        //监听CraftSlot改变事件和磨刀石选择改变事件
        this.RegisterEvent<CraftItemModifyEvent>( e =>
        {
            // An item change recomputes the price and redraws the stat entries, while a material
            // change only redraws the material image. Both paths then refresh the preview and
            // masks, because those depend on both selections.
            if (e.CraftItemType == CraftItemType.Item)
            {
                _CraftPrice = GetCraftPrice();
                CraftPriceText.text = _CraftPrice.ToString();


                CraftSlotView.UpdateDisplayImage();
                UpdateStatsEntrys();
            }
            else if (e.CraftItemType == CraftItemType.Material)
            {
                MaterialSlotView.UpdateDisplayImage();
            }

            RefreshPreview();
            RefreshUnusedMask();
        }).UnRegisterWhenGameObjectDestroyed(gameObject);

        this.RegisterEvent<CraftStatsEntryModifyEvent>(e =>
        {
            // -1 means no stats entry is selected, so there is nothing to redraw.
            if (e.StatsEntryIndex ==-1)
            {
                return;
            }
            UpdateStatsEntrys();
           
        }).UnRegisterWhenGameObjectDestroyed(gameObject);

        //监听选择模式事件

        foreach (var toggle in CraftModeToggles)
        {
            toggle.OnToggle = SwitchMode;
        }

        // Sets the saved value without notifying, so loading the setting does not fire the
        // toggle's onValueChanged listeners.
        ShowNiceStatsToggle.SetIsOnWithoutNotify(this.GetModel<GameCoreModel>().GameSaveData.Settings.ShowNiceStatsTip);

        
        // Turning the preview switch on shows the guide panel and fills it with current data.
        // Turning it off only hides the panel.
        ItemStatsPreviewBtn.SetOnAction = () =>
        {
            ItemStatsPanel.gameObject.SetActive(true);
            ItemStatsPanel.RefreshItemGuideStatsInfo();
        };

        ItemStatsPreviewBtn.SetOffAction = () =>
        {
            ItemStatsPanel.gameObject.SetActive(false);
        };

    }

    
    public void SwitchMode(int mode)
    {
        // Returns without touching any UI when the mode is unchanged, so ApplyMode's layout is
        // applied only on an actual switch.
        if (_PlayerModel.CraftInfo.CurrentCraftMode == (CraftMode)mode)
        {
            return;
        }
        ApplyMode(mode);
    }

    /// <summary>
    /// The mode is written first because RefreshPreview, UpdateStatsEntrys, GetCraftPrice and
    /// RefreshUnusedMask all read it back from CraftInfo. For example, Refine shows the refine
    /// button and the nice-stats toggle, and hides the polish button, dust slot and decompose view.
    /// </summary>
    private void ApplyMode(int mode)
    {
        _PlayerModel.CraftInfo.CurrentCraftMode = (CraftMode)mode;
        foreach (var item in CraftTargetObjects)
        {
            item.SetActive(mode != (int)CraftMode.Decompose);
        }
        
        PolishButton.gameObject.SetActive(mode == (int)CraftMode.Polish);
        RefineButton.gameObject.SetActive(mode == (int)CraftMode.Refine);
        DecomposeView.SetActive(mode == (int)CraftMode.Decompose);
        ShowNiceStatsToggle.gameObject.SetActive(mode == (int)CraftMode.Refine);
        DustSlotView.gameObject.SetActive(mode == (int)CraftMode.Polish);
        RefreshPreview();
        UpdateStatsEntrys();

        // Both material pickers are closed on every mode change.
        MaterialSlotView.CraftMaterialPick.gameObject.SetActive(false);
        DustSlotView.CraftMaterialPick.gameObject.SetActive(false);
        _CraftPrice = GetCraftPrice();
        CraftPriceText.text = _CraftPrice.ToString();
        
        RefreshUnusedMask();

        // When no stats entry is selected, entry 0 becomes the default through CraftSystem.
        if (_PlayerModel.CraftInfo.StatsEntryIndex == -1)
        {
            _CraftSystem.SetStatsEntryIndex(0);
        }
    }

    /// <summary>
    /// If the preview no longer qualifies, the button is hidden and switched off so the preview
    /// does not stay on for the new selection.
    /// </summary>
    public void RefreshPreview()
    {
        if (CanShowEffectPreview())
        {
            ItemStatsPreviewBtn.gameObject.SetActive(true);
            ItemStatsPanel.RefreshItemGuideStatsInfo();
        }
        else
        {
            ItemStatsPreviewBtn.gameObject.SetActive(false);
            ItemStatsPreviewBtn.SetOff();
        }
    }

    /// <summary>
    /// The preview is only offered in Polish mode with an item selected. Lucky, Ascension and
    /// Mirror stones never preview. Skill stones, cloaks and legendary items preview only with the
    /// two chaos stones, or with LegancyStatsModifyStone on legendary non-cloak equipment. Any
    /// other item previews when it has a prefix or suffix. For example, LegancyStatsModifyStone
    /// returns true for a legendary sword and false for a legendary cloak.
    /// </summary>
    public bool CanShowEffectPreview()
    {
        if (this._PlayerModel.CraftInfo.CurrentCraftMode != CraftMode.Polish)
        {
            return false;
        }

        if (_PlayerModel.CraftInfo.ItemSlotIndex == -1)
        {
            return false;
        }
        var item = _ItemManageSystem.GetInventory(_PlayerModel.CraftInfo.craftItemInventoryType).Slots[_PlayerModel.CraftInfo.ItemSlotIndex].Item;
        var itemConfig = _ItemManageSystem.GetItemConfig(item.ItemID);
        IHasQuality hasQuality = item as IHasQuality;

        var materialID = _PlayerModel.CraftInfo.CraftMaterialId;
        if (materialID == ItemDB.LuckyStone || materialID == ItemDB.AscensionStone || materialID == ItemDB.MirrorStone)
        {
            return false;
        }
        if (itemConfig.Type == ItemType.SkillStone || (itemConfig.Type == ItemType.Equipment && (item as Equipment).EquipmentType == EquipmentType.Cloak) || (hasQuality != null && hasQuality.GetQuality() == QualityType.Legend))
        {
            // The cast yields null for skill stones, so the null check guards the quality and type
            // reads.
            Equipment equipment = item as Equipment;
            return materialID == ItemDB.ChaosStone || materialID == ItemDB.AdvanChaosStone || (materialID == ItemDB.LegancyStatsModifyStone && equipment != null && equipment.GetQuality() == QualityType.Legend && equipment.EquipmentType != EquipmentType.Cloak);
        }
        return item is IHasPrefix || item is IHasSuffix;
        
    }

    /// <summary>
    /// With an empty item slot, item stays null and is passed as null into both CraftSystem checks.
    /// Both masks stay hidden in Decompose mode. Each mask also requires its own selection
    /// (material or item) to be set.
    /// </summary>
    public void RefreshUnusedMask()
    {
        Item item = null;
        var toggle = _PlayerModel.CraftInfo.CurrentCraftMode;
        if (_PlayerModel.CraftInfo.ItemSlotIndex != -1)
        {
            item = _ItemManageSystem.GetInventory(_PlayerModel.CraftInfo.craftItemInventoryType).Slots[_PlayerModel.CraftInfo.ItemSlotIndex].Item;
        }
        UnusedMask.SetActive(toggle != CraftMode.Decompose && _PlayerModel.CraftInfo.CraftMaterialId != -1 && !_CraftSystem.CanContinueUseMaterial(item));
        ItemUnusedMask.SetActive(toggle != CraftMode.Decompose && _PlayerModel.CraftInfo.ItemSlotIndex != -1 && !_CraftSystem.CanCraftItemInMode(item, _PlayerModel.CraftInfo.CurrentCraftMode));
    }


    /// <summary>
    /// All entries are hidden in Polish mode, with no item, or when the item can't be crafted in
    /// this mode. Otherwise the first k entries are shown and updated, where k is the suffix count.
    /// For example, with 5 entries and 3 suffixes, entries 0–2 show and 3–4 hide. An item without
    /// IHasSuffix leaves the entries' visibility as it was.
    /// </summary>
    public void UpdateStatsEntrys()
    {
        var index = _PlayerModel.CraftInfo.ItemSlotIndex;
        if (_PlayerModel.CraftInfo.CurrentCraftMode == CraftMode.Polish || index == -1 || !_CraftSystem.CanCraftItemInMode(_ItemManageSystem.GetInventory(_PlayerModel.CraftInfo.craftItemInventoryType).Slots[index].Item, _PlayerModel.CraftInfo.CurrentCraftMode))
        {
            foreach (var entry in StatsEntrys)
            {
                entry.gameObject.SetActive(false);
            }
            return;
        }

        var inventoryType = _PlayerModel.CraftInfo.craftItemInventoryType;
        var item = _ItemManageSystem.GetInventory(inventoryType).Slots[index].Item;

        if (item is IHasSuffix hasSuffix)
        {
            for (int i = 0; i < StatsEntrys.Length; i++)
            {
                if (i < hasSuffix.GetSuffixStatsEntries().Count)
                {
                    StatsEntrys[i].gameObject.SetActive(true);
                    StatsEntrys[i].UpdateStatsEntry();
                }
                else
                {
                    StatsEntrys[i].gameObject.SetActive(false);
                }
            }
        }
    }

    


    /// <summary>
    /// The checks run in order: selection, gold, mode, then material. Gold is deducted only after
    /// every check passes, and before the command is sent.
    /// </summary>
    public void OnClickPolish()
    {
        if (_PlayerModel.CraftInfo.ItemSlotIndex == -1 || _PlayerModel.CraftInfo.CraftMaterialId == -1)
        {
            return;
        }
        var slot = _ItemManageSystem.GetInventory(_PlayerModel.CraftInfo.craftItemInventoryType).Slots[_PlayerModel.CraftInfo.ItemSlotIndex];
        var itemConfig = _ItemManageSystem.GetItemConfig(slot.Item.ItemID);

        if (!_ItemManageSystem.CheckGoldIsEnough(_CraftPrice))
        {
            return;
        }

        //如果不能使用洗练功能，则不进行操作
        if (!_CraftSystem.CanCraftItemInMode(slot.Item, CraftMode.Polish))
        {
            return;
        }

        //如果物品能使用洗练，并且材料还能使用，则进行操作，否则不进行操作。
        if (!_CraftSystem.CanContinueUseMaterial(slot.Item))
        {
            return;
        }
        _ItemManageSystem.ModifySharedCurrency(SharedCurrencyType.Gold, -_CraftPrice);
        this.SendCommand(new PolishItemCommand(slot));

        // Both masks are re-evaluated against the slot's item right after the command, so the
        // player sees at once whether another polish is possible.
        UnusedMask.SetActive(!_CraftSystem.CanContinueUseMaterial(slot.Item));
        ItemUnusedMask.SetActive(!_CraftSystem.CanCraftItemInMode(slot.Item, CraftMode.Polish));
        Instantiate(CraftSuccessLight, CraftSlotView.transform);
        SoundManager.Instance.PlayEffect(CraftSuccessSound);
    }


    /// <summary>
    /// Uses the same guard order as OnClickPolish. The charge and the command happen in RefineItem.
    /// </summary>
    public void OnClickRefine()
    {
        if (_PlayerModel.CraftInfo.ItemSlotIndex == -1 || _PlayerModel.CraftInfo.CraftMaterialId == -1)
        {
            return;
        }

        var item = _ItemManageSystem.GetInventory(_PlayerModel.CraftInfo.craftItemInventoryType).Slots[_PlayerModel.CraftInfo.ItemSlotIndex].Item;
        

        if (!_ItemManageSystem.CheckGoldIsEnough(_CraftPrice))
        {
            return;
        }

        //如果不能使用词条重铸功能，则不进行操作
        if (!_CraftSystem.CanCraftItemInMode(item, CraftMode.Refine))
        {
            return;
        }

        //如果物品能使用词条重铸，并且材料还能使用，则进行操作，否则不进行操作。
        if (!_CraftSystem.CanContinueUseMaterial(item))
        {
            return;
        }

        // Blending stones that CraftSystem reports as giving nice stats open a confirmation window
        // first. RefineItem then runs only from the Yes callback, and the return stops an
        // immediate refine.
        if (_PlayerModel.CraftInfo.CraftMaterialId == ItemDB.BlendingStone || _PlayerModel.CraftInfo.CraftMaterialId == ItemDB.PerfectBlendStone)
        {
            //如果是尖端词缀，并且重铸计数器显示会改造成尖端词缀，则提示玩家，是否继续进行操作。
            if (_CraftSystem.IsNiceStats(item))
            {
                SystemManager.instance.ModalWindow.ShowWindow("", 
                new LocalizedString(new TableReference("GameInfoTable"), new TableEntryReference("NiceStatsTip")).GetLocalizedString(),
                null,
                new LocalizedString(new TableReference("GameInfoTable"), new TableEntryReference("ModalWindowYes")).GetLocalizedString(),
                new LocalizedString(new TableReference("GameInfoTable"), new TableEntryReference("ModalWindowNo")).GetLocalizedString(), 
                "",
                () =>
                {
                    SystemManager.instance.ModalWindow.ClosePanel();
                    RefineItem(item);
                },
                () =>
                {
                    SystemManager.instance.ModalWindow.ClosePanel();
                }, null);
                return;
            }
        }
        RefineItem(item);
    }

    /// <summary>
    /// The slot is looked up again from CraftInfo at call time, and the price charged is whatever
    /// _CraftPrice holds at that moment, including after a delayed confirmation.
    /// </summary>
    public void RefineItem(Item item)
    {
        InventorySlot slot = _ItemManageSystem.GetInventory(_PlayerModel.CraftInfo.craftItemInventoryType).Slots[_PlayerModel.CraftInfo.ItemSlotIndex];
        _ItemManageSystem.ModifySharedCurrency(SharedCurrencyType.Gold, -_CraftPrice);
        this.SendCommand(new RefineItemCommand(slot));


        UnusedMask.SetActive(!_CraftSystem.CanContinueUseMaterial(item));
        ItemUnusedMask.SetActive(!_CraftSystem.CanCraftItemInMode(item, CraftMode.Refine));
        Instantiate(CraftSuccessLight, CraftSlotView.transform);
        SoundManager.Instance.PlayEffect(CraftSuccessSound);
    }


    public void SendResetCraftCommand()
    {
        this.GetSystem<CraftSystem>().ResetCraft();
    }

    public void HideView()
    {
        gameObject.SetActive(false);
    }
    /// <summary>
    /// Resets the craft selection, closes the pickers and clears the hover flags, so a reopened
    /// panel does not start with stale selection or hover state.
    /// </summary>
    private void OnDisable()
    {
        SendResetCraftCommand();

        MaterialSlotView.CraftMaterialPick.gameObject.SetActive(false);
        DustSlotView.CraftMaterialPick.gameObject.SetActive(false);
        _PlayerModel.CraftInfo.IsMouseOverCraftItem = false;
        _PlayerModel.CraftInfo.IsMouseOverCraftMaterial = false;
    }

    public void DecomposeQualityAndBelow(int qualityType)
    {
        // Legend maps to "LegendAndBelow" and Epic to "EpicAndBelow". Any other value falls back
        // to "RareAndBelow". The localized text is then formatted into the confirmation message.
        var key = qualityType == (int)QualityType.Legend ? "LegendAndBelow" : qualityType == (int)QualityType.Epic ? "EpicAndBelow" : "RareAndBelow";
        var kind = new LocalizedString(new TableReference("GameInfoTable"), new TableEntryReference(key)).GetLocalizedString();
        
        SystemManager.instance.ModalWindow.ShowWindow("",
                    new LocalizedString(new TableReference("GameInfoTable"), new TableEntryReference("ConfirmDecomposeAllEquipment")).GetLocalizedString(kind),
                    null,
                    new LocalizedString(new TableReference("GameInfoTable"), new TableEntryReference("ModalWindowYes")).GetLocalizedString(),
                    new LocalizedString(new TableReference("GameInfoTable"), new TableEntryReference("ModalWindowNo")).GetLocalizedString(),
                    "",
                    () =>
                    {
                        SystemManager.instance.ModalWindow.ClosePanel();
                        ConfirmDecomposeQualityAndBelow(qualityType);
                    },
                    () =>
                    {
                        SystemManager.instance.ModalWindow.ClosePanel();
                    }, null);
    }

    /// <summary>
    /// Walks the hero inventory from the save query and compares each equipment's quality ordinal
    /// with the threshold. For example, passing Epic matches Epic and every quality with a lower
    /// enum value.
    /// </summary>
    public void ConfirmDecomposeQualityAndBelow(int qualityType)
    {
        var haveDecompsed = false;
        var inventory = this.SendQuery(new HeroSaveQuery()).Inventory;
        for (int i = 0; i < inventory.Slots.Length; i++)
        {
            if(inventory.Slots[i].Item != null)
            {
                var item = inventory.Slots[i].Item;
                if (this.GetSystem<ItemManageSystem>().GetItemConfig(item.ItemID).Type == ItemType.Equipment && (int)((Equipment)item).Quality <= qualityType )
                {
                    // Equipment holding a support gem, or in a slot locked by the craft or cloak
                    // panel, is left in place.
                    if (_ItemManageSystem.IsItemHasSupportGem(inventory.Slots[i]) || inventory.Slots[i].IsLocked)
                    {
                        continue;
                    }
                    var itemID = 0;
                    var amount = 0;
                    // CanDecomposeItem fills itemID and amount through ref. One unit is consumed
                    // from slot i in the main inventory, and amount of a newly generated item is
                    // added.
                    if (this._ItemManageSystem.CanDecomposeItem(item, ref itemID, ref amount))
                    {
                        this._ItemManageSystem.ConsumeItem(i, InventoryType.Inventory, 1);
                        this._ItemManageSystem.AddItem(_ItemManageSystem.GenerateItem(itemID, 1), amount);
                    }
                    // Set for any matching, unprotected equipment, even when it yields nothing, so
                    // the sound plays at most once after the loop.
                    haveDecompsed = true;
                }
            }
        }
        if(haveDecompsed)
        {
            SoundManager.Instance.PlayEffect(DecomposeSound);
        }
    }

    public int GetCraftPrice()
    {
        return _CraftSystem.GetCraftPrice();
    }


    /// <summary>
    /// Writes to the save settings that Start reads back into ShowNiceStatsToggle.
    /// </summary>
    public void ModifyShowNiceStatsTip(bool value)
    {
        this.GetModel<GameCoreModel>().GameSaveData.Settings.ShowNiceStatsTip = value;
    }

    /// <summary>
    /// -1 clears the dust selection, following the -1-means-none convention of CraftInfo.
    /// </summary>
    public void ResetDust()
    {
        _CraftSystem.SetDust(-1);
    }
}
