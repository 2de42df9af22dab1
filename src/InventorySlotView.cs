/*
 * Draws one cell of an inventory grid from a slot in the hero or game save data, and turns pointer
 * input on that cell into item operations. GetInventorySlotInfo finds the backing InventorySlot
 * again on every call, using the parent view's InventoryType and the page-adjusted index from
 * GetActualSlotIdx, so each handler reads live save data. ShowItem rebuilds the icon, stack count,
 * quality, tier and badges from that slot. Drag handlers share state through
 * DragDisplay.instance.MouseData: pointer enter and exit record the hovered slot, and OnEndDrag
 * routes the drop by the inventory types of the two slots. OnPointerClick routes clicks by mouse
 * button, modifier keys and open panels, and most handlers use the models and systems that Awake
 * caches.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using QFramework;
using System;
using DamageNumbersPro;
using System.Linq;
using DG.Tweening;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using TMPro;
using UnityEngine.InputSystem;
using Random = UnityEngine.Random;
using Steamworks;

/// <summary>
/// Implementing IController lets the this.GetModel, GetSystem, SendQuery and SendCommand extension
/// calls resolve against the architecture returned by GetArchitecture. The pointer and drag
/// interfaces are called by the Unity EventSystem when this object receives the raycast.
/// </summary>
public class InventorySlotView : MonoBehaviour, IController, IPointerExitHandler, IPointerEnterHandler, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerClickHandler, IPointerDownHandler
{
    /// <summary>
    /// Main item icon. ShowItem hides it before every redraw and SetActive(false) hides it too, so
    /// it only shows again after ShowItem finds an item.
    /// </summary>
    public Image ItemDisplay;
    [Header("Skill Gem Display")]
    public Image SkillGemDisplay;
    public Image SkillDisplay;
    /// <summary>
    /// Level label. It shows the skill level for skill stones, and the gem level for support gems
    /// that have no gem ID yet.
    /// </summary>
    public TextMeshProUGUI SkillGemLevel;

    /// <summary>
    /// Charge image, set and shown only for BloodPotion and MagicPotion equipment.
    /// </summary>
    public Image PotionFill;

    /// <summary>
    /// Index within the page the parent grid shows. GetActualSlotIdx adds the page offset for
    /// Inventory and Repository grids; other grid types use it unchanged.
    /// </summary>
    public int SlotIdx;
    /// <summary>
    /// Owning grid. Its InventoryType chooses which save collection GetInventorySlotInfo reads. Its
    /// CurrentInventoryIdx chooses the skill whose support gems a SupportGem grid shows.
    /// </summary>
    public InventoryView Parent;

    public Sprite ActiveSprite;
    public Sprite InactiveSprite;
    public Image SlotBorder;

    public Image QualityImg;
    /// <summary>
    /// Indexed directly by the integer value of the item's quality, so it needs an entry for every
    /// quality an item on this slot can report.
    /// </summary>
    public Sprite[] QualitySprites;

    /// <summary>
    /// Tied to the slot's own IsLocked flag. ItemLockHint below is tied instead to the item's
    /// IsLocked flag, and only in Inventory and Repository grids.
    /// </summary>
    public Image LockedImage;

    public TextMeshProUGUI ItemCnt;

    /// <summary>
    /// Shown over equipment whose slot reports IsAvaliable as false.
    /// </summary>
    public GameObject InvalidImage;

    public Image ItemLockHint;

    /// <summary>
    /// Shown while the inventory item is in InventoryBatchView.SalePreview; RefreshSaleHighlight
    /// decides this.
    /// </summary>
    public Image SaleHighlight;

    public GameObject SearchDim;

    public AudioClip SlotModifySound;
    public TextMeshProUGUI TierText;
    /// <summary>
    /// Text such as "2S", visible only when the pet has at least one growth level counted by
    /// PetCultivationRules.CountSGrowth.
    /// </summary>
    public TextMeshProUGUI PetGrowthBadge;

    private PlayerModel _PlayerModel;
    private GameCoreModel _GameCoreModel;
    private ItemManageSystem _ItemManageSystem;

    /// <summary>
    /// Set by ShowItem when the item has an assigned skill or gem ID. OnBeginDrag reads it, so it
    /// reflects the state at the last redraw.
    /// </summary>
    private bool HasSkill = false;

    private CraftSystem _CraftSystem;
    private SkillSystem _SkillSystem;

    /// <summary>
    /// Caches the models and systems the handlers below use. GetActualSlotIdx and most click paths
    /// read these fields without a null fallback.
    /// </summary>
    public void Awake()
    {
        _PlayerModel = this.GetModel<PlayerModel>();
        _GameCoreModel = this.GetModel<GameCoreModel>();
        _ItemManageSystem = this.GetSystem<ItemManageSystem>();
        _CraftSystem = this.GetSystem<CraftSystem>();
        _SkillSystem = this.GetSystem<SkillSystem>();
    }

    /// <summary>
    /// Turns the page-local SlotIdx into an index in the full save collection. Example: Repository
    /// slot 5 while CurRepositoryIdx is 2 gives 5 + 2*80 = 165. Inventory slot 5 on page 1 gives 5
    /// + 50 = 55. Other grid types return SlotIdx unchanged.
    /// </summary>
    public int GetActualSlotIdx()
    {
        int ActualSlotIdx = SlotIdx;
        if (Parent.InventoryType == InventoryType.Repository)
        {
            ActualSlotIdx += _PlayerModel.CurRepositoryIdx * 80;
        }
        if (Parent.InventoryType == InventoryType.Inventory)
        {
            ActualSlotIdx += (_PlayerModel.CurInventoryIdx * 50);
        }
        return ActualSlotIdx;
    }

    /// <summary>
    /// Does nothing when no border is assigned. Deactivating hides the item and gem icons and swaps
    /// the border sprite. Activating only swaps the sprite back; the icons return on the next
    /// ShowItem.
    /// </summary>
    public void SetActive(bool isActive)
    {
        if (SlotBorder == null)
        {
            return;
        }

        if (isActive == true)
        {
            SlotBorder.sprite = ActiveSprite;
        }
        else
        {
            ItemDisplay.gameObject.SetActive(false);
            if (SkillGemDisplay != null)
            {
                SkillGemDisplay.gameObject.SetActive(false);
            }
            SlotBorder.sprite = InactiveSprite;
        }
    }

    /// <summary>
    /// The architecture that all IController extension calls on this view resolve through.
    /// </summary>
    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }

    /// <summary>
    /// The guards run in this order and any of them cancels the drag with no visual: batch
    /// selection, a non-left button, an empty or locked slot, an active pet expedition, or
    /// skill-picking mode.
    /// </summary>
    public void OnBeginDrag(PointerEventData eventData)
    {
        if(InventoryBatchView.IsSelecting)
        {
            return;
        }
        if (eventData.button != PointerEventData.InputButton.Left)
        {
            return;
        }
        // Each call finds the slot again from save data. The null check covers unknown grid types
        // and SupportGem grids whose skill is missing.
        if (GetInventorySlotInfo(this) == null || GetInventorySlotInfo(this).Item == null || GetInventorySlotInfo(this).IsLocked)
        {
            return;
        }

        if (GetInventorySlotInfo(this).InventoryType == InventoryType.PetExpedition)
        {
            if (this.GetModel<GameCoreModel>().GameSaveData.IsPetExpeditionActive)
            {
                return;
            }
        }
        
        if (DragDisplay.instance.MouseData.IsPickingSkill)
            return;

        // Only drags that start in the Inventory grid set this flag. OnEndDrag requires it for
        // Inventory-origin drops, so an Inventory drag that failed a guard above is also ignored
        // when it ends.
        if (GetInventorySlotInfo(this).InventoryType == InventoryType.Inventory)
        {
            DragDisplay.instance.MouseData.IsDragInventoryItem = true;
        }
        ItemConfigSO itemConfigSO = _ItemManageSystem.GetItemConfig(GetInventorySlotInfo(this).Item.ItemID);
        // Stays empty unless a level applies. A skill stone always gets its skill level here. The
        // support gem level is read only in the branch without a skill, so a gem with an ID shows
        // no level while dragged.
        string gemLevelText = "";
        if (itemConfigSO.Type == ItemType.SkillStone)
        {
            gemLevelText = ((SkillStone)GetInventorySlotInfo(this).Item).skill.Level.ToString();
        }

        // With HasSkill, the drag visual copies the layered stone or gem icons. Otherwise it shows
        // only the item sprite, plus a level for unassigned support gems and for skill stones
        // whose skill ID is -1.
        if (HasSkill)
        {
            DragDisplay.ShowDragDisplay(ItemDisplay.sprite, SkillGemDisplay.sprite, SkillDisplay.sprite, gemLevelText); 
        }
        else
        {
            if (itemConfigSO.Type == ItemType.SupportGem)
            {
                gemLevelText = ((SupportGem)GetInventorySlotInfo(this).Item).GemLevel.ToString();
            }
            DragDisplay.ShowDragDisplay(ItemDisplay.sprite, null, null, gemLevelText);
        }
    }

    /// <summary>
    /// While the drag visual is shown, moves it to the mouse position in world space through
    /// Camera.main. Z is set to 0 so it sits on the camera's 2D plane and does not take the
    /// camera's depth.
    /// </summary>
    public void OnDrag(PointerEventData eventData)
    {
        if (eventData.button != PointerEventData.InputButton.Left)
        {
            return;
        }

        if (DragDisplay.instance.gameObject.activeSelf)
        {
            Vector3 position = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            position.z = 0;
            DragDisplay.instance.transform.position = position;
        }
    }

    /// <summary>
    /// Runs on the slot where the drag began. The first part handles a drop onto another slot under
    /// the pointer. The later blocks handle drop targets flagged in MouseData and PlayerModel. A
    /// return in the first part skips all of the later blocks.
    /// </summary>
    public void OnEndDrag(PointerEventData eventData)
    {
        if (InventoryBatchView.IsSelecting)
        {
            return;
        }
        if (eventData.button != PointerEventData.InputButton.Left)
        {
            return;
        }

        if (GetInventorySlotInfo(this) == null || GetInventorySlotInfo(this).Item == null)
        {
            return;
        }

        // An Inventory drop is processed only if OnBeginDrag set the flag. A drag it rejected
        // still receives this callback from the EventSystem.
        if (GetInventorySlotInfo(this).InventoryType == InventoryType.Inventory)
        {
            if (!DragDisplay.instance.MouseData.IsDragInventoryItem)
            {
                return;
            }
        }
        if (DragDisplay.instance.MouseData.IsPickingSkill)
            return;

        // The flag and drag visual are cleared before any dispatch, so the early returns below
        // never leave a drag image on screen.
        DragDisplay.instance.MouseData.IsDragInventoryItem = false;
        DragDisplay.HideDragDisplay();

        CommonToolTip<ItemInstruction>.HideToolTip();

        // The hovered view comes from OnPointerEnter. Dropping a slot onto itself skips the swap
        // logic but still reaches the target checks after this block.
        if (DragDisplay.instance.MouseData.InventorySlotViewMouseOver != null &&
            DragDisplay.instance.MouseData.InventorySlotViewMouseOver != this)
        {
            InventorySlot thisSlot = GetInventorySlotInfo(this);
            InventorySlot SlotMounseOver = GetInventorySlotInfo(DragDisplay.instance.MouseData.InventorySlotViewMouseOver);

            if (SlotMounseOver == null)
            {
                return;
            }
            
            if (!_ItemManageSystem.CanSwap(thisSlot, SlotMounseOver))
            {
                return;
            }

            PetSystem petSystem = this.GetSystem<PetSystem>();
            
            // Any drag that involves the merged-egg slot stops here. Only MergedEgg to Inventory
            // does something: if one Egg fits, the egg goes into the first empty Inventory slot,
            // not the hovered one.
            bool dragFromMergedEgg = SlotMounseOver.InventoryType == InventoryType.MergedEgg ||
                                     thisSlot.InventoryType == InventoryType.MergedEgg;

            if (dragFromMergedEgg)
            {
                if (thisSlot.InventoryType == InventoryType.MergedEgg && 
                    SlotMounseOver.InventoryType == InventoryType.Inventory && 
                    _ItemManageSystem.CheckItemCanAddToInventory(ItemDB.Egg, 1, InventoryType.Inventory))
                {
                    InventorySlot EmptySlot = _ItemManageSystem.GetEmptySlotFromInventory(InventoryType.Inventory);
                    _ItemManageSystem.SwapItem(GetInventorySlotInfo(this), EmptySlot);
                }
                return;
            }
            else if (thisSlot.InventoryType == InventoryType.Shop || SlotMounseOver.InventoryType ==InventoryType.Shop ||
                     thisSlot.InventoryType == InventoryType.PetShop || SlotMounseOver.InventoryType ==InventoryType.PetShop)
            {
                HandleShopAction(thisSlot, SlotMounseOver);
                return;
            }
            // 处理装备的逻辑
            else if (thisSlot.InventoryType == InventoryType.Equipment || SlotMounseOver.InventoryType == InventoryType.Equipment)
            {
                // The dragged slot is the target of the equip and the hovered slot is the source.
                InventorySlot EquipToSlot = thisSlot;
                InventorySlot EquipFromSlot = SlotMounseOver;
                
                // 如果鼠标在未装备上而拖拽物品，直接将装备切换至装备中
                if (thisSlot.InventoryType != InventoryType.Equipment && 
                    _ItemManageSystem.GetInventory(InventoryType.Equipment, 0).Slots[0].Item == null && 
                    thisSlot.Item is Equipment && ((Equipment)thisSlot.Item).EquipmentType < EquipmentType.Cloak)
                {
                    EquipFromSlot = _ItemManageSystem.GetEquipedSlot((Equipment)thisSlot.Item);
                }
                
                if (!_ItemManageSystem.CheckCanEquip(EquipToSlot, EquipFromSlot))
                    return;
                _ItemManageSystem.SwitchEquipItem(EquipToSlot, EquipFromSlot);   // 切换装备
                return;
            }
            // 支援宝石的处理逻辑
            else if (thisSlot.InventoryType == InventoryType.SupportGem || SlotMounseOver.InventoryType == InventoryType.SupportGem)
            {
                if (!_ItemManageSystem.CanAdjust())
                    return;
                if (!CheckSupportGemCanEquip(this, DragDisplay.instance.MouseData.InventorySlotViewMouseOver))
                {
                    SystemManager.instance.ModalWindow.ShowWindow("", new LocalizedString("GameInfoTable", "CanNotEquipAsNotQualified").GetLocalizedString(), null, new LocalizedString("GameInfoTable", "ModalWindowConfirm").GetLocalizedString(), "", "", () => { SystemManager.instance.ModalWindow.ClosePanel(); }, () => { SystemManager.instance.ModalWindow.ClosePanel(); });
                    return;
                }
            }
            else if(thisSlot.InventoryType == InventoryType.SkillEquip || SlotMounseOver.InventoryType == InventoryType.SkillEquip)
            {
                if (!_ItemManageSystem.CanAdjust())
                    return;
                HandleSkillEquip(thisSlot, SlotMounseOver);
                return;
            }
            else if (thisSlot.InventoryType == InventoryType.Potion || SlotMounseOver.InventoryType == InventoryType.Potion)
            {
                if (!_ItemManageSystem.CheckCanEquip(thisSlot, SlotMounseOver))
                    return;
                _ItemManageSystem.SwitchEquipItem(thisSlot, SlotMounseOver);
                return;
            }
            else if(thisSlot.InventoryType == InventoryType.PetBattle || SlotMounseOver.InventoryType == InventoryType.PetBattle)
            {
                if (!_ItemManageSystem.CanAdjust())
                    return;

                BattleManageSystem battleSystem = this.GetSystem<BattleManageSystem>();
                if (petSystem.IsPetOnField())
                {
                    battleSystem.RemoveConditionStats(StatsConditionType.PetOnField);
                }
                else
                {
                    battleSystem.RemoveConditionStats(StatsConditionType.NoPet);
                }

                petSystem.SwitchDeployUnitType(thisSlot, SlotMounseOver);

                if (petSystem.IsPetOnField())
                {
                    battleSystem.AddConditionStats(StatsConditionType.PetOnField);
                }
                else
                {
                    battleSystem.AddConditionStats(StatsConditionType.NoPet);
                }
            }
            else if (thisSlot.InventoryType == InventoryType.PetExpedition || SlotMounseOver.InventoryType == InventoryType.PetExpedition)
            {
                if (this.GetModel<GameCoreModel>().GameSaveData.IsPetExpeditionActive)
                {
                    return;
                }

                if (!_ItemManageSystem.CanAdjust())
                    return;

                if (SlotMounseOver.InventoryType == InventoryType.PetExpedition && SlotMounseOver.SlotIdx >= this.GetSystem<PetSystem>().GetUnlockedPetExpeditionSlotAmount())
                {
                    return;
                }
            }
            else if (SlotMounseOver.InventoryType == InventoryType.StoneRepository)
            {
                if (_ItemManageSystem.CheckItemCanAddToInventory(thisSlot.Item.ItemID, thisSlot.Amount, InventoryType.StoneRepository))
                {
                    _ItemManageSystem.AddItem(thisSlot.Item, thisSlot.Amount, InventoryType.StoneRepository);
                    _ItemManageSystem.ConsumeItem(thisSlot.SlotIdx, thisSlot.InventoryType, thisSlot.Amount);
                }
                else
                {
                    SystemManager.instance.ModalWindow.ShowWindow("", new LocalizedString("GameInfoTable", "CurChestIsFull").GetLocalizedString(), null, new LocalizedString("GameInfoTable", "ModalWindowConfirm").GetLocalizedString(), "", "", () => { SystemManager.instance.ModalWindow.ClosePanel(); }, () => { SystemManager.instance.ModalWindow.ClosePanel(); });
                }
                return;
            }
            else if (thisSlot.InventoryType == InventoryType.StoneRepository)
            {
                _ItemManageSystem.TryMergeItem(thisSlot, SlotMounseOver);
                return;
            }
            else 
            {
                if(_ItemManageSystem.TryMergeItem(thisSlot, SlotMounseOver) == true)
                    return;
            }
            
            // A soul skill that is active on either side of a support gem move is deactivated
            // before the swap. Its flag records that it may be reactivated once the new gem set is
            // in place.
            bool needSupportGemReActive_1 = false;
            if (thisSlot.InventoryType == InventoryType.SupportGem)
            {
                SkillInstance thisSkillInstance = GetSkillInstanceOnSlot(this);
                if (thisSkillInstance.SkillType == SkillType.SoulSkill)
                {
                    if (_SkillSystem.IsSoulSkillActive(thisSkillInstance.SkillID))
                    {
                        _SkillSystem.DeactiveSoulSkill(thisSkillInstance);
                        needSupportGemReActive_1 = true;
                    }
                }
            }
            bool needSupportGemReActive_2 = false;
            if (SlotMounseOver.InventoryType == InventoryType.SupportGem)
            {
                SkillInstance thisSkillInstance = DragDisplay.instance.MouseData.InventorySlotViewMouseOver.GetSkillInstanceOnSlot(DragDisplay.instance.MouseData.InventorySlotViewMouseOver);
                if (thisSkillInstance.SkillType == SkillType.SoulSkill)
                {
                    if (_SkillSystem.IsSoulSkillActive(thisSkillInstance.SkillID))
                    {
                        _SkillSystem.DeactiveSoulSkill(thisSkillInstance);
                        needSupportGemReActive_2 = true;
                    }
                }
            }
            
            // After this swap, thisSlot holds what was hovered and SlotMounseOver holds what was
            // dragged. The gem checks below read these new contents.
            _ItemManageSystem.SwapItem(thisSlot, SlotMounseOver);
            
            // CalGemEffect is called once for the gem ID of each non-empty slot after the swap.
            // The skill on this grid therefore gets both the gem that left and the gem that
            // arrived.
            if (thisSlot.InventoryType == InventoryType.SupportGem)  // 更新技能驱动生命消耗
            {
                SkillInstance thisSkillInstance = GetSkillInstanceOnSlot(this);

                if(SlotMounseOver.Item != null)
                    _SkillSystem.CalGemEffect(thisSkillInstance, ((SlotMounseOver.Item as SupportGem).SupportGemID));
                if (thisSlot.Item != null)
                    _SkillSystem.CalGemEffect(thisSkillInstance, (thisSlot.Item as SupportGem).SupportGemID);
                
                // Reactivation happens only for a soul skill deactivated above, and only if the
                // free soul points cover its cost. Example: SoulPoint 10, UsedSoulPoint 4, cost 5
                // gives 6 >= 5, so it is reactivated; a cost of 7 leaves it off. The skill is
                // added to ActiveSoulSkills before ActiveSoulSkill runs.
                if (thisSkillInstance.SkillType == SkillType.SoulSkill
                    & needSupportGemReActive_1
                    && _PlayerModel.PlayerStats.GetStatsValue(StatsType.SoulPoint) - _PlayerModel.UsedSoulPoint >=
                    _SkillSystem.GetSkillCost(thisSkillInstance, _PlayerModel.PlayerStats).SoulPointCost)
                {
                    HeroSaveData heroSaveData = this.SendQuery(new HeroSaveQuery());
                    heroSaveData.ActiveSoulSkills.Add(thisSkillInstance);
                    _SkillSystem.ActiveSoulSkill(thisSkillInstance);
                }

                // If the gem grid belongs to a pet skill, the pet under observation has its skill
                // level recalculated after the gem change.
                if (_ItemManageSystem.IsPetSkillInventory(thisSlot.InventoryIdx))
                {
                    petSystem.UpdatePetSkillLevel(_PlayerModel.CurrentObservePet);
                }
            }
            
            // Same steps as above, for a support gem grid on the hovered side of the swap.
            if (SlotMounseOver.InventoryType == InventoryType.SupportGem) // 更新技能驱动生命消耗
            {
                SkillInstance thisSkillInstance = DragDisplay.instance.MouseData.InventorySlotViewMouseOver.GetSkillInstanceOnSlot(DragDisplay.instance.MouseData.InventorySlotViewMouseOver);

                if (thisSlot.Item != null) 
                    _SkillSystem.CalGemEffect(thisSkillInstance, (thisSlot.Item as SupportGem).SupportGemID);
                
                if(SlotMounseOver.Item != null)
                    _SkillSystem.CalGemEffect(thisSkillInstance, (SlotMounseOver.Item as SupportGem).SupportGemID);
                
                if (thisSkillInstance.SkillType == SkillType.SoulSkill 
                    & needSupportGemReActive_2
                    && _PlayerModel.PlayerStats.GetStatsValue(StatsType.SoulPoint) - _PlayerModel.UsedSoulPoint >=
                    _SkillSystem.GetSkillCost(thisSkillInstance, _PlayerModel.PlayerStats).SoulPointCost)
                {
                    HeroSaveData heroSaveData = this.SendQuery(new HeroSaveQuery());
                    heroSaveData.ActiveSoulSkills.Add(thisSkillInstance);
                    _SkillSystem.ActiveSoulSkill(thisSkillInstance);
                }
                
                if (_ItemManageSystem.IsPetSkillInventory(SlotMounseOver.InventoryIdx))
                {
                    petSystem.UpdatePetSkillLevel(_PlayerModel.CurrentObservePet);
                }
            }

            // Stats and the equipped pet are recalculated after every path that reaches the
            // generic swap.
            _ItemManageSystem.AddAllEquipStats();

            petSystem.UpdateEquippedPet();
        }

        // The drop targets below come from flags set while hovering other panels, and they are
        // checked even when no slot was hovered. The craft item slot takes the page-adjusted index
        // and the grid type, not the slot object.
        if (_PlayerModel.CraftInfo.IsMouseOverCraftItem)
        {
            InventorySlot thisSlot = GetInventorySlotInfo(this);
            
            if (_CraftSystem.CanCraftItemInMode(thisSlot.Item, _PlayerModel.CraftInfo.CurrentCraftMode))
            {
                _CraftSystem.ModifyCraftItem(GetActualSlotIdx(), Parent.InventoryType);
            }
        }

        // Only craft currency that the craft system can display is accepted. Any other item
        // returns here, which also skips the ticket, sell, pet and devour targets below.
        if (_PlayerModel.CraftInfo.IsMouseOverCraftMaterial)
        {
            InventorySlot thisSlot = GetInventorySlotInfo(this);
            ItemConfigSO itemConfig = _ItemManageSystem.GetItemConfig(thisSlot.Item.ItemID);
            if (itemConfig.Type != ItemType.CraftCurrency || _CraftSystem.CanMaterialDisplayable(itemConfig.ItemID) == false)
            {
                return;
            }

            _CraftSystem.ModifyCraftMaterial(thisSlot);
        }

        // -1 means no ticket target is hovered. The dragged item must have the same ID as the
        // ticket the target expects.
        if (DragDisplay.instance.MouseData.MouseOverTicketId != -1)
        {
            if (GetInventorySlotInfo(this).Item.ItemID != DragDisplay.instance.MouseData.MouseOverTicketId)
            {
                return;
            }
            this.SendCommand(new SetMassarceTicketCommand(GetActualSlotIdx()));
        }

        // A locked item shows a message and returns instead of selling. Otherwise ConfirmSellItem
        // handles the sale.
        if (DragDisplay.instance.MouseData.CanSoldItem)
        {
            if (GetInventorySlotInfo(this).Item.IsLocked)
            {
                SystemManager.instance.ModalWindow.ShowWindow("", new LocalizedString("GameInfoTable", "CanNotSellAsItemLocked").GetLocalizedString(), null, new LocalizedString("GameInfoTable", "ModalWindowConfirm").GetLocalizedString(), "", "", () => { SystemManager.instance.ModalWindow.ClosePanel(); }, () => { SystemManager.instance.ModalWindow.ClosePanel(); });
                return;
            }

            _ItemManageSystem.ConfirmSellItem(GetInventorySlotInfo(this));
        }

        // 替换宠物融合区的宠物
        if (_PlayerModel.PetShopInfo.MouseOverPetMergedSlotIndex != -1)
        {
            InventorySlot thisSlot = GetInventorySlotInfo(this);

            if (_ItemManageSystem.GetItemConfig(thisSlot.Item.ItemID).Type != ItemType.Pet)
            {
                return;
            }
            
            this.GetSystem<PetSystem>().SetPet(_PlayerModel.PetShopInfo.MouseOverPetMergedSlotIndex, GetActualSlotIdx());
        }
        
        // 设置装备是否吞噬
        if (_PlayerModel.CloakInfo.MouseOverCloakEquipDevour && GetInventorySlotInfo(this).InventoryType == InventoryType.Inventory)
        {
            Item item = GetInventorySlotInfo(this).Item;
            if (!_ItemManageSystem.CanDevourEquipment(item))
            {
                SystemManager.instance.ModalWindow.ShowWindow("", new LocalizedString("GameInfoTable", "CanNotDevourEquipment").GetLocalizedString(), null, new LocalizedString("GameInfoTable", "ModalWindowConfirm").GetLocalizedString(), "", "", () => { SystemManager.instance.ModalWindow.ClosePanel(); }, () => { SystemManager.instance.ModalWindow.ClosePanel(); });
                return;
            }

            _ItemManageSystem.SetDevouredEquipment(GetInventorySlotInfo(this));
        }
    }

    /// <summary>
    /// slot1 is the dragged view and slot2 the hovered view. Moving gems inside the same skill's
    /// gem grid is always allowed. A gem entering a grid must pass CanEquipSpportGem for that
    /// grid's skill. The hovered index must be below the skill stone level plus 2: level 3 allows
    /// indices 0 to 4 and refuses 5.
    /// </summary>
    public bool CheckSupportGemCanEquip(InventorySlotView slot1, InventorySlotView slot2)
    {
        // First case: the gem on the hovered slot would enter the dragged slot's grid, so it is
        // checked against the dragged slot's skill.
        if (GetInventorySlotInfo(slot1).InventoryType == InventoryType.SupportGem && GetInventorySlotInfo(slot2).Item != null)
        {
            if (GetInventorySlotInfo(slot2).InventoryType == InventoryType.SupportGem && slot1.Parent.CurrentInventoryIdx == slot2.Parent.CurrentInventoryIdx)
            {
                return true;
            }

            if (!_SkillSystem.CanEquipSpportGem(((SupportGem)GetInventorySlotInfo(slot2).Item).SupportGemID,GetSkillInstanceOnSlot(slot1)))
            {
                return false;
            }
        }

        // Second case: the dragged gem enters the hovered grid. SupportGem grids get no page
        // offset, so GetActualSlotIdx here equals SlotIdx.
        if (GetInventorySlotInfo(slot2).InventoryType == InventoryType.SupportGem)
        {
            int AdjustIndex = _ItemManageSystem.GetSkillStoneLevel(slot2.Parent.CurrentInventoryIdx);
            if (slot2.GetActualSlotIdx() >= AdjustIndex + 2)
            {
                return false;
            }

            if (GetInventorySlotInfo(slot1).InventoryType == InventoryType.SupportGem && slot1.Parent.CurrentInventoryIdx == slot2.Parent.CurrentInventoryIdx)
            {
                return true;
            }
            if (!_SkillSystem.CanEquipSpportGem(((SupportGem)GetInventorySlotInfo(slot1).Item).SupportGemID, GetSkillInstanceOnSlot(slot2)))
            {
                return false;
            }
        }
        
        return true;
    }

    /// <summary>
    /// Only a drag from Shop or PetShop into the Inventory buys. Dragging into the shop, or between
    /// other grids, does nothing here.
    /// </summary>
    public void HandleShopAction(InventorySlot thisSlot, InventorySlot SlotMounseOver)
    {
        if (thisSlot.InventoryType == InventoryType.Shop || thisSlot.InventoryType == InventoryType.PetShop)
        {
            if (SlotMounseOver.InventoryType == InventoryType.Inventory)
            {
                TryBuyItem(thisSlot);
            }
        }
    }

    /// <summary>
    /// Empty slots and purchases the player cannot afford return without any message.
    /// </summary>
    public void TryBuyItem(InventorySlot thisSlot)
    {
        if (thisSlot.Item == null)
        {
            return;
        }
        if (!_ItemManageSystem.CheckGoldIsEnough(thisSlot.Item.Price))
        {
            return;
        }

        // Holding Control buys at once. Otherwise a yes/no window shows the price and localized
        // item name, and BuyItem runs only from its yes callback.
        if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
        {
            _ItemManageSystem.BuyItem(thisSlot);
        }
        else
        {
            // The item name is looked up in ItemTable under the item's ItemName plus "_Name", then
            // passed with the price into the ConfirmToBuy format.
            SystemManager.instance.ModalWindow.ShowWindow("", new LocalizedString("GameInfoTable", "ConfirmToBuy").GetLocalizedString(thisSlot.Item.Price, new LocalizedString("ItemTable", thisSlot.Item.ItemName + "_Name").GetLocalizedString()), null, new LocalizedString("GameInfoTable", "ModalWindowYes").GetLocalizedString(),new LocalizedString("GameInfoTable", "ModalWindowNo").GetLocalizedString(), "", () =>
            {
                _ItemManageSystem.BuyItem(thisSlot);
                SystemManager.instance.ModalWindow.ClosePanel();
            }, () => { SystemManager.instance.ModalWindow.ClosePanel(); });
        }
    }

    /// <summary>
    /// Both directions are checked because either slot may be the SkillEquip side. Stones that are
    /// unassigned or unusable block the whole move.
    /// </summary>
    public void HandleSkillEquip(InventorySlot thisSlot, InventorySlot slotMounseOver)
    {
        if (!CanSkillStoneEquip(thisSlot, slotMounseOver) || !CanSkillStoneEquip(slotMounseOver, thisSlot))
        {
            return;
        }

        
        // Moves between two equip slots skip the duplicate check and unequip, because they only
        // reorder stones that are already equipped. A stone entering or leaving the equip grid
        // first releases whatever the equip slots held.
        if (thisSlot.InventoryType != InventoryType.SkillEquip || slotMounseOver.InventoryType != InventoryType.SkillEquip)
        {
            if (CheckEquipSameSkill(thisSlot, slotMounseOver))
            {
                return;     
            }

            UnEquipSkillStone(thisSlot);
            UnEquipSkillStone(slotMounseOver);
        }
        
        // Gem ownership is moved to the target equip index before SwapItem, while both slots still
        // hold their original stones.
        EquipSkillStone(thisSlot, slotMounseOver);
        EquipSkillStone(slotMounseOver, thisSlot);
        
       
        
        _ItemManageSystem.SwapItem(thisSlot, slotMounseOver);
        // Runs after the swap, so the cast sequence is rebuilt from the new slot contents. Gem
        // effects and overall stats are then recalculated for each stone now in place.
        HandleSkillCastSequenceExchange(thisSlot, slotMounseOver);

        if (thisSlot.Item != null)
        {
            _SkillSystem.CalSkillGemsEffect(((SkillStone)thisSlot.Item).skill);  
        }
        if (slotMounseOver.Item != null)
        {
            _SkillSystem.CalSkillGemsEffect(((SkillStone)slotMounseOver.Item).skill);
        }
        
        _ItemManageSystem.AddAllEquipStats();
    }

    /// <summary>
    /// The SkillEquip side is the slot being equipped; the other side provides the incoming stone.
    /// This returns true, and shows a message, only when the incoming stone has a real skill that
    /// is already equipped elsewhere and differs from the skill it would replace.
    /// </summary>
    public bool CheckEquipSameSkill(InventorySlot slot1, InventorySlot slot2)
    {
        InventorySlot thisSlot = slot1.InventoryType == InventoryType.SkillEquip ? slot1 : slot2;
        InventorySlot SlotMounseOver = slot1.InventoryType == InventoryType.SkillEquip ? slot2 : slot1;
        if (SlotMounseOver.Item == null)
        {
            return false;
        }


        SkillStone skillStone = SlotMounseOver.Item as SkillStone;
        if (skillStone.skill.SkillID == -1)
        {
            return false;
        }

        // Swapping a stone for one with the same skill ID is not counted as a duplicate, so such
        // an exchange goes ahead.
        if (thisSlot.Item != null && (thisSlot.Item as SkillStone).skill.SkillID == skillStone.skill.SkillID)
        {
            return false;
        }
        if (!_SkillSystem.IsSkillInstanceExistInSkillEquip(skillStone.skill.SkillID))
        {
            return false;
        }
        
        SystemManager.instance.ModalWindow.ShowWindow("", new LocalizedString("GameInfoTable", "SameSkillStoneEquiped").GetLocalizedString(), null, new LocalizedString("GameInfoTable", "ModalWindowConfirm").GetLocalizedString(), "", "",
            () => { SystemManager.instance.ModalWindow.ClosePanel(); }, () => { SystemManager.instance.ModalWindow.ClosePanel(); });
        return true;
    }
    
    /// <summary>
    /// Checks only a stone moving into a SkillEquip slot. An unassigned stone (ID -1) is refused
    /// without a message. A stone that CanUseSkillInstance rejects shows the not-qualified window.
    /// Leaving the grid or an empty source always passes.
    /// </summary>
    public bool CanSkillStoneEquip(InventorySlot equipToSlot, InventorySlot equipFromSlot)
    {
        if (equipToSlot.InventoryType == InventoryType.SkillEquip && equipFromSlot.Item != null)
        {
            SkillStone skillStone = equipFromSlot.Item as SkillStone;
            if (skillStone.skill.SkillID == -1)
            {
                return false;
            }
            if (!_SkillSystem.CanUseSkillInstance(skillStone.skill))
            {
                SystemManager.instance.ModalWindow.ShowWindow("", new LocalizedString("GameInfoTable", "CanNotEquipAsNotQualified").GetLocalizedString(),null, new LocalizedString("GameInfoTable", "ModalWindowConfirm").GetLocalizedString(), "", "",() => { SystemManager.instance.ModalWindow.ClosePanel(); }, () => { SystemManager.instance.ModalWindow.ClosePanel(); });
                return false;
            }
        }

        return true;
    }
    
    /// <summary>
    /// Releases links held by an equipped stone. Its auto-cast link is cleared. A soul skill is
    /// deactivated. An active skill is detached from any soul slot that auto-casts it (-1 means
    /// none). Finally ModifyLockedSkill(slot, -1) clears the slot's locked skill.
    /// </summary>
    public void UnEquipSkillStone(InventorySlot thisSlot)
    {
        if (thisSlot.InventoryType == InventoryType.SkillEquip && thisSlot.Item != null)
        {
            SkillStone skillStone = thisSlot.Item as SkillStone;

            if (skillStone.skill.AutoCastSkill != null)
            {
                _SkillSystem.SetSoulAutoCastSkillInstance(thisSlot.SlotIdx, null);
            }
            
            if (skillStone.skill.SkillType == SkillType.SoulSkill)
            {
                _SkillSystem.DeactiveSoulSkill(_SkillSystem.GetSkillInstance(thisSlot.SlotIdx));
            }
            else if (skillStone.skill.SkillType == SkillType.ActiveSkill)
            {
                int soulSlotIndex = _SkillSystem.GetSoulSkillIndexBySoulAutoCastSkillInstance((thisSlot.Item as SkillStone).skill);
                if (soulSlotIndex != -1)
                {
                    _SkillSystem.SetSoulAutoCastSkillInstance(soulSlotIndex, null);
                }
            }
            
            _SkillSystem.ModifyLockedSkill(thisSlot.SlotIdx, -1);
        }
    }
    
    /// <summary>
    /// Only a stone that lands in a SkillEquip slot has its support gem inventory index set to that
    /// slot's index.
    /// </summary>
    public void EquipSkillStone(InventorySlot equipToSlot, InventorySlot equipFromSlot)
    {
        if (equipToSlot.InventoryType == InventoryType.SkillEquip && equipFromSlot.Item != null)
        {
            SkillStone skillStone = equipFromSlot.Item as SkillStone;
            skillStone.skill.SupportGems.SetInventoryIdx(equipToSlot.SlotIdx);
        }
    }

    /// <summary>
    /// Called after SwapItem. An equip slot is cleared in the cast sequence when the other slot now
    /// holds an item, meaning the equip slot held something before the swap. Each equip slot that
    /// now holds a non-soul skill not yet in the sequence is then equipped again.
    /// </summary>
    public void HandleSkillCastSequenceExchange(InventorySlot thisSlot, InventorySlot SlotMounseOver)
    {
        if (thisSlot.InventoryType == InventoryType.SkillEquip && SlotMounseOver.Item != null)
        {
            _SkillSystem.UnEquipeSkill(thisSlot.SlotIdx);
        }

        if (SlotMounseOver.InventoryType == InventoryType.SkillEquip && thisSlot.Item != null)
        {
            _SkillSystem.UnEquipeSkill(SlotMounseOver.SlotIdx);
        }

        if (thisSlot.InventoryType == InventoryType.SkillEquip && thisSlot.Item != null)
        {
            if (((SkillStone)thisSlot.Item).skill.SkillType != SkillType.SoulSkill && _SkillSystem.IsSkillInstanceInsert(thisSlot.SlotIdx) == false)
            {
                _SkillSystem.EquipSkill(thisSlot.SlotIdx);
            }
        }

        if (SlotMounseOver.InventoryType == InventoryType.SkillEquip && SlotMounseOver.Item != null)
        {
            if (((SkillStone)SlotMounseOver.Item).skill.SkillType != SkillType.SoulSkill && _SkillSystem.IsSkillInstanceInsert(SlotMounseOver.SlotIdx) == false)
            {
                _SkillSystem.EquipSkill(SlotMounseOver.SlotIdx);
            }
        }
    }

    /// <summary>
    /// Reads the hero save on every call; chest, pet expedition and stone repository data come from
    /// the game save instead. The index must fall inside the chosen collection. A SupportGem grid
    /// with no skill instance yields null, and an unlisted grid type logs an error and yields null.
    /// </summary>
    public InventorySlot GetInventorySlotInfo(InventorySlotView inventorySlotView)
    {
        HeroSaveData heroSaveData = this.SendQuery(new HeroSaveQuery());
        
        InventoryView inventoryView = inventorySlotView.Parent;
        int realSlotIdx = inventorySlotView.GetActualSlotIdx();
        if (_GameCoreModel == null)
        {
            _GameCoreModel = this.GetModel<GameCoreModel>();
        }
        GameSaveData gameSaveData = _GameCoreModel.GameSaveData;
        
        switch (inventoryView.InventoryType)
        {
            case InventoryType.Repository:
                return gameSaveData.Chest.Slots[realSlotIdx];
            case InventoryType.Inventory:
                return heroSaveData.Inventory.Slots[realSlotIdx];
            case InventoryType.SkillEquip:
                return heroSaveData.SkillInventory.Slots[realSlotIdx];
            case InventoryType.Equipment:
                return heroSaveData.EquippedInventory.Slots[realSlotIdx];
            case InventoryType.Shop:
                return heroSaveData.ShopItems.Slots[realSlotIdx];
            case InventoryType.SupportGem:
                return GetSkillInstanceOnSlot(inventorySlotView)?.SupportGems.Slots[realSlotIdx]; // 添加空值检查
            case InventoryType.Potion:
                return heroSaveData.PotionInventory.Slots[realSlotIdx];
            case InventoryType.PetBattle:
                return heroSaveData.PetDeployInventory.Slots[realSlotIdx];
            case InventoryType.PetExpedition:
                return gameSaveData.PetExpeditionInventory.Slots[realSlotIdx];
            case InventoryType.PetShop:
                return heroSaveData.PetShopEggs.Slots[realSlotIdx];
            case InventoryType.MergedEgg:
                return heroSaveData.MergedEgg.Slots[realSlotIdx];
            case InventoryType.StoneRepository:
                return _GameCoreModel.GameSaveData.StoneRepository.Slots[realSlotIdx];
            default:
                Debug.LogError($"未知的库存类型: {inventoryView.InventoryType}");
                return null;
        }
    }

    /// <summary>
    /// Chooses the skill whose gem grid the view shows, by the parent's CurrentInventoryIdx.
    /// Indices 10, 11 and 12 read the click, main-hand and off-hand skills. Pet skill indices read
    /// that pet skill. 18 reads the trinket skill, or null without a trinket. Any other index reads
    /// the stone in that SkillInventory slot.
    /// </summary>
    public SkillInstance GetSkillInstanceOnSlot(InventorySlotView inventorySlotView)
    {
        if (inventorySlotView.Parent.CurrentInventoryIdx == 10)
        {
            return _SkillSystem.GetClickSkillInstance();
        }
        else if (inventorySlotView.Parent.CurrentInventoryIdx == 11)
        {
            return _SkillSystem.GetMainHandSkillInstance();
        }
        else if (inventorySlotView.Parent.CurrentInventoryIdx == 12)
        {
            return _SkillSystem.GetOffHandSkillInstance();
        }
        else if (_ItemManageSystem.IsPetSkillInventory(inventorySlotView.Parent.CurrentInventoryIdx))
        {
            return _SkillSystem.GetPetSkillInstance(inventorySlotView.Parent.CurrentInventoryIdx);
        }
        else if (inventorySlotView.Parent.CurrentInventoryIdx == 18)
        {
            if (_PlayerModel.Trinket == null)
            {
                return null;
            }

            return _PlayerModel.Trinket.EquipmentSkill;
        }
        
        SkillStone skillStone = ((SkillStone)this.SendQuery(new HeroSaveQuery()).SkillInventory.Slots[inventorySlotView.Parent.CurrentInventoryIdx].Item);
        if (skillStone != null)
        {
            return skillStone.skill;
        }

        return null;
        
    }

    /// <summary>
    /// Records this view as the drop target. This is skipped in skill-picking mode, so the slot
    /// chosen for picking stays recorded.
    /// </summary>
    public void PointerEnter()
    {
        if (DragDisplay.instance.MouseData.IsPickingSkill)
            return;
        DragDisplay.instance.MouseData.InventorySlotViewMouseOver = this;
    }

    /// <summary>
    /// With the left button held, entering a slot adds it to the batch selection. The tooltip shows
    /// only for an item whose ID is not -1.
    /// </summary>
    public void OnPointerEnter(PointerEventData eventData)
    {
        if (Input.GetMouseButton(0))
        {
            InventoryBatchView.Paint(GetInventorySlotInfo(this), false);
        }

        Item item = GetInventorySlotInfo(this)?.Item;
        if (item != null && item.ItemID != -1)
        {
            CommonToolTip<ItemInstruction>.ShowToolTip(new ItemInstruction(item, GetInventorySlotInfo(this).InventoryType));
        }
        
        PointerEnter();
    }

    /// <summary>
    /// Clears the hover target unless skill-picking mode needs it kept.
    /// </summary>
    public void PointerExit()
    {
        if (DragDisplay.instance.MouseData.IsPickingSkill)
            return;
        DragDisplay.instance.MouseData.InventorySlotViewMouseOver = null;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        // 当鼠标离开 UI 元素时调用此方法
        CommonToolTip<ItemInstruction>.HideToolTip();
        PointerExit();
    }

    /// <summary>
    /// Plays only when the slot holds an item and both the clip and SoundManager are present.
    /// </summary>
    public void PlaySlotModifySound()
    {
        if (GetInventorySlotInfo(this)?.Item == null)
        {
            return;
        }
        
        if (SlotModifySound != null && SoundManager.Instance != null)
        {
            SoundManager.Instance.PlayEffect(SlotModifySound);
        }
    }
    
    /// <summary>
    /// Every overlay is turned off first and only the ones that fit the current item are turned
    /// back on, so an emptied or changed slot never keeps old badges.
    /// </summary>
    public virtual void ShowItem()
    {
        RefreshSaleHighlight();

        _ItemManageSystem ??= this.GetSystem<ItemManageSystem>();

        if (QualityImg != null)
        {
            QualityImg.gameObject.SetActive(false);
        }

        if (PotionFill != null)
        {
            PotionFill.gameObject.SetActive(false);
        }

        ItemDisplay.gameObject.SetActive(false);

        if (SkillGemDisplay != null)
        {
            SkillGemDisplay.gameObject.SetActive(false);
        }

        if (ItemCnt != null)
        {
            ItemCnt.gameObject.SetActive(false);
        }

        if (LockedImage != null)
        {
            LockedImage.gameObject.SetActive(false);
        }

        if (ItemLockHint != null)
        {
            ItemLockHint.gameObject.SetActive(false);
        }

        if (SkillGemLevel != null)
        {
            SkillGemLevel.gameObject.SetActive(false);
        }

        if (TierText != null)
        {
            TierText.gameObject.SetActive(false);
        }

        if (PetGrowthBadge != null)
        {
            PetGrowthBadge.gameObject.SetActive(false);
        }

        if (InvalidImage != null)
        {
            InvalidImage.SetActive(false);
        }

        // HasSkill is reset before the item checks, so an empty slot leaves it false for the next
        // drag.
        Item item = GetInventorySlotInfo(this)?.Item;
        HasSkill = false;
        if (item != null)
        {
            ItemConfigSO configSO = _ItemManageSystem.GetItemConfig(item.ItemID);
            // Default sprite; stones and gems with an assigned ID replace it below with their
            // OptionIcon.
            ItemDisplay.sprite = _ItemManageSystem.GetItemSlotSprite(item);
            ItemDisplay.gameObject.SetActive(true);

            if (PetGrowthBadge != null)
            {
                if (item is Pet badgePet)
                {
                    int sCount = PetCultivationRules.CountSGrowth(badgePet.PetStatsGrowthLevels);
                    PetGrowthBadge.text = sCount + "S";
                    PetGrowthBadge.gameObject.SetActive(sCount > 0);
                }
            }

            if (LockedImage != null)
            {
                // LockedImage reflects the slot lock, whereas ItemLockHint reflects the item's own
                // lock and appears only in Inventory and Repository grids.
                LockedImage.gameObject.SetActive(GetInventorySlotInfo(this).IsLocked);
            }
            
            if (this.Parent.InventoryType == InventoryType.Inventory || this.Parent.InventoryType == InventoryType.Repository)
            {
                if (ItemLockHint != null)
                {
                    ItemLockHint.gameObject.SetActive(item.IsLocked);
                }
            }
            
            // A single item shows no count; a stack of 3 shows "3".
            if (GetInventorySlotInfo(this).Amount > 1 && ItemCnt != null)
            {
                ItemCnt.text = GetInventorySlotInfo(this).Amount.ToString();
                ItemCnt.gameObject.SetActive(true);
            }

            // The skill level label shows for every skill stone. The layered overlay appears only
            // once a skill is assigned (ID not -1).
            if (configSO.Type == ItemType.SkillStone)
            {
                SkillStone skillStone = item as SkillStone;
                
                if(SkillGemLevel != null)
                {
                    SkillGemLevel.text = skillStone.skill.Level.ToString();
                    SkillGemLevel.gameObject.SetActive(true);
                }

                if (skillStone.skill.SkillID != -1)
                {
                    HasSkill = true;
                    ItemDisplay.sprite = configSO.OptionIcon;
                    SkillGemDisplay.sprite = configSO.OptionIcon;
                    SkillDisplay.sprite = _SkillSystem.GetSkillConfig(skillStone.skill.SkillID).SkillIcon;
                    SkillGemDisplay.gameObject.SetActive(true);
                }
                
            }

            // An assigned support gem shows its gem icon over the option icon. An unassigned one
            // shows its level instead.
            if (configSO.Type == ItemType.SupportGem)
            {
                SupportGem supportGem = item as SupportGem;
                if (supportGem.SupportGemID != -1)
                {
                    HasSkill = true;
                    ItemDisplay.sprite = configSO.OptionIcon;
                    SkillGemDisplay.sprite = configSO.OptionIcon;
                    SkillDisplay.sprite = _SkillSystem.GetSupportGemConfig(supportGem.SupportGemID).SupportGemIcon;
                    SkillGemDisplay.gameObject.SetActive(true);
                }
                else if (SkillGemLevel != null)
                {
                    SkillGemLevel.text = supportGem.GemLevel.ToString();
                    SkillGemLevel.gameObject.SetActive(true);
                }
            }

            if (configSO.Type == ItemType.Equipment)
            {
                Equipment equipment = item as Equipment;
                // 如果装备为药水则显示药水充能图片
                if (PotionFill != null && (equipment.EquipmentType == EquipmentType.BloodPotion || equipment.EquipmentType == EquipmentType.MagicPotion))
                {
                    PotionFill.sprite = _ItemManageSystem.GetPotionFillSprite(equipment);
                    PotionFill.gameObject.SetActive(true);
                }
                
                //显示空装备图片
                if (InvalidImage != null)
                {
                    InvalidImage.SetActive(!GetInventorySlotInfo(this).IsAvaliable);
                }
            }
            
            // Only items that implement IHasQuality and slots with a quality image show the
            // quality frame.
            IHasQuality hasQuality = item as IHasQuality;
            if (hasQuality != null && QualityImg != null)
            {
                QualityImg.gameObject.SetActive(true);
                QualityImg.sprite = QualitySprites[(int)hasQuality.GetQuality()];    
            }

            // Legend items and cloaks return here, so they never show a tier label. Since this is
            // the last step of the redraw, nothing else is skipped.
            if (item is IHasTier hasTier)
            {
                if ((hasQuality != null && hasQuality.GetQuality() == QualityType.Legend) ||  // 传说品质
                    (configSO.Type == ItemType.Equipment && (item as Equipment).EquipmentType == EquipmentType.Cloak))  // 披风
                {
                    return;
                }
                // The label counts down from 7: GetTier 2 shows "T5", and GetTier 6 shows "T1".
                // The IsHideTier setting hides it.
                if (TierText != null && !_GameCoreModel.GameSaveData.Settings.IsHideTier)
                {
                    TierText.gameObject.SetActive(true);
                    TierText.text = "T" + (7 - hasTier.GetTier()).ToString();
                }
            }
        }
    }

    /// <summary>
    /// A left press starts the batch paint with true; OnPointerEnter later continues it with false
    /// while the button stays held.
    /// </summary>
    public void OnPointerDown(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Left)
        {
            InventoryBatchView.Paint(GetInventorySlotInfo(this), true);
        }
    }

    /// <summary>
    /// The checks run in order and the first one that handles the click returns. Because of that,
    /// modifier combinations (Alt, Shift, Control) are tested before the plain right-click and
    /// left-click actions near the end.
    /// </summary>
    public virtual void OnPointerClick(PointerEventData eventData)
    {
        if (InventoryBatchView.IsSelecting && eventData.button == PointerEventData.InputButton.Left)
        {
            return;
        }

        // Empty or locked slots ignore every click, including the Alt lock toggle below.
        if (GetInventorySlotInfo(this).Item == null || GetInventorySlotInfo(this).IsLocked)
        {
            return;
        }
        Item item = GetInventorySlotInfo(this).Item;
        if(eventData.button == PointerEventData.InputButton.Right)
        {
            // Alt with a right click in Inventory or Repository opens the split view when it
            // exists, and returns even if it does not.
            if (Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt))
            {
                if (this.Parent.InventoryType == InventoryType.Inventory || this.Parent.InventoryType == InventoryType.Repository)
                {
                    if (InventorySplitView.Instance != null)
                    {
                        InventorySplitView.Instance.Open(GetInventorySlotInfo(this));
                    }

                    return;
                }
            }
        }

        if (eventData.button == PointerEventData.InputButton.Left)
        {
            // Alt with a left click toggles the item's lock state and refreshes the tooltip to
            // show it.
            if (Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt))
            {
                if (this.Parent.InventoryType == InventoryType.Inventory || this.Parent.InventoryType == InventoryType.Repository)
                {
                    _ItemManageSystem.ModifyItemLockedStage(GetInventorySlotInfo(this));
                    RefreshItemToolTip();
                    return;
                }
            }
        }

        ItemConfigSO itemConfigSO = _ItemManageSystem.GetItemConfig(item.ItemID);

        // In right-click craft mode, Shift with a right click quick-crafts on any item except
        // craft currency.
        if (_PlayerModel.IsRightClickCraft && eventData.button == PointerEventData.InputButton.Right)
        {
            if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
            {
                if (itemConfigSO.Type != ItemType.CraftCurrency)
                {
                    _CraftSystem.TryQuickCraft(GetInventorySlotInfo(this));
                    RefreshItemToolTip();
                    return;
                }
            }
        }

        // Control with a right click while the expedition panel is open moves a pet between
        // Inventory and expedition. It returns even when CanAdjust refuses.
        if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
        {
            if (eventData.button == PointerEventData.InputButton.Right && 
                _PlayerModel.ActivePanelSet.Contains(UIPanelType.PetExpedition))
            {
                if (itemConfigSO.Type == ItemType.Pet)
                {
                    if (this.Parent.InventoryType == InventoryType.Inventory || this.Parent.InventoryType == InventoryType.PetExpedition)
                    {
                        if (_ItemManageSystem.CanAdjust())
                        {
                            this.GetSystem<PetSystem>().TryQuickMovePetExpedition(GetInventorySlotInfo(this));
                        }
                        return;
                    }
                }
            }
        }
        
        // Any Control click in the Inventory grid ends here. Right clicks act according to the
        // first open panel in this order: blacksmith, shop, chest, skill book, pet shop. A Control
        // left click does nothing.
        if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
        {
            if (this.Parent.InventoryType == InventoryType.Inventory)
            {
                if (eventData.button == PointerEventData.InputButton.Right)
                {
                    int slotIdx1 = GetActualSlotIdx();

                    if (_PlayerModel.ActivePanelSet.Contains(UIPanelType.BlackSmith))
                    {
                        if (_CraftSystem.CanCraftItemInMode(item, _PlayerModel.CraftInfo.CurrentCraftMode))
                        {
                            _CraftSystem.ModifyCraftItem(slotIdx1, GetInventorySlotInfo(this).InventoryType);
                        }
                    }
                    else if (_PlayerModel.ActivePanelSet.Contains(UIPanelType.Shop))
                    {
                        if (GetInventorySlotInfo(this).Item.IsLocked)
                        {
                            SystemManager.instance.ModalWindow.ShowWindow("", new LocalizedString("GameInfoTable", "CanNotSellAsItemLocked").GetLocalizedString(),null, new LocalizedString("GameInfoTable", "ModalWindowConfirm").GetLocalizedString(), "", "",() => { SystemManager.instance.ModalWindow.ClosePanel(); }, () => { SystemManager.instance.ModalWindow.ClosePanel(); });
                        }
                        else
                        {
                            // Items carrying support gems ask for confirmation before selling.
                            // Other unlocked items sell at once.
                            if (_ItemManageSystem.IsItemHasSupportGem(GetInventorySlotInfo(this)))
                            {
                                SystemManager.instance.ModalWindow.ShowWindow("", new LocalizedString("GameInfoTable", "IsSellItemWithSupportGems").GetLocalizedString(GetInventorySlotInfo(this).Item.Price), null,new LocalizedString("GameInfoTable", "ModalWindowYes").GetLocalizedString(), new LocalizedString("GameInfoTable", "ModalWindowNo").GetLocalizedString(), "", () =>
                                {
                                    _ItemManageSystem.SellItem(GetInventorySlotInfo(this));
                                    SystemManager.instance.ModalWindow.ClosePanel();
                                }, () => { SystemManager.instance.ModalWindow.ClosePanel(); });
                            }
                            else
                            {
                                _ItemManageSystem.SellItem(GetInventorySlotInfo(this));
                            }
                        }
                    }
                    else if (_PlayerModel.ActivePanelSet.Contains(UIPanelType.Chest))
                    {
                        // With the gem repository page open, the item is deposited through
                        // DepositGem, and the stone repository checks below are skipped.
                        if (_PlayerModel.IsOnGemRepository)
                        {
                            _ItemManageSystem.DepositGem(GetInventorySlotInfo(this));
                            return;
                        }
                        
                        // A locked item is never sent to the stone repository, whether that page
                        // is open or the item's repository target is the stone repository. It can
                        // still go to the normal chest.
                        if(item.IsLocked)
                        {
                            if (_PlayerModel.IsOnStoneRepository || _ItemManageSystem.GetRepositoryTarget(item.ItemID) == InventoryType.StoneRepository)
                            {
                                return;
                            }
                        }
                        
                        if (_PlayerModel.IsOnStoneRepository)
                        {
                            if (!_ItemManageSystem.CheckItemCanAddToInventory(item.ItemID, GetInventorySlotInfo(this).Amount, InventoryType.StoneRepository))
                            {
                                SystemManager.instance.ModalWindow.ShowWindow("", new LocalizedString("GameInfoTable", "CantPlaceInCurrencyPage").GetLocalizedString(), null, new LocalizedString("GameInfoTable", "ModalWindowConfirm").GetLocalizedString(), "", "", () =>  SystemManager.instance.ModalWindow.ClosePanel(), () => SystemManager.instance.ModalWindow.ClosePanel());
                                return;
                            }
                            _ItemManageSystem.AddItem(item, GetInventorySlotInfo(this).Amount, InventoryType.StoneRepository);
                        }
                        else
                        {
                            if (!_ItemManageSystem.CheckItemCanAddToInventory(item.ItemID, GetInventorySlotInfo(this).Amount, InventoryType.Repository))
                            {
                                SystemManager.instance.ModalWindow.ShowWindow("", new LocalizedString("GameInfoTable", "CurChestIsFull").GetLocalizedString(), null, new LocalizedString("GameInfoTable", "ModalWindowConfirm").GetLocalizedString(), "", "", () => { SystemManager.instance.ModalWindow.ClosePanel(); }, () => { SystemManager.instance.ModalWindow.ClosePanel(); });
                                return;
                            }
                            _ItemManageSystem.AddItem(item, GetInventorySlotInfo(this).Amount, InventoryType.Repository);
                        }
                        // The whole stack is removed from the inventory only after AddItem has
                        // placed it in the chosen repository.
                        _ItemManageSystem.ConsumeItem(slotIdx1, GetInventorySlotInfo(this).InventoryType, GetInventorySlotInfo(this).Amount);
                    }
                    else if (_PlayerModel.ActivePanelSet.Contains(UIPanelType.SkillBook) && itemConfigSO.Type == ItemType.SkillStone)
                    {
                        // GetSwitchSkillSlot chooses the equip slot for the stone. The swap goes
                        // through HandleSkillEquip, so the same checks and gem steps run as for a
                        // drag.
                        InventorySlot slot = _ItemManageSystem.GetSwitchSkillSlot((SkillStone)item);
                        if (_ItemManageSystem.CanAdjust() && slot != null && _ItemManageSystem.CanSwap(GetInventorySlotInfo(this), slot))
                        {
                            HandleSkillEquip(GetInventorySlotInfo(this), slot);
                        }
                    }
                    else if(_PlayerModel.ActivePanelSet.Contains(UIPanelType.PetShop) && itemConfigSO.Type == ItemType.Pet)
                    {
                        int SlotIndex = _ItemManageSystem.GetSwapPetMergedSlotIndex();
                        this.GetSystem<PetSystem>().SetPet(SlotIndex, slotIdx1);
                    }
                }
                return;
            }
        }
        // Shift with a right click opens detail views: pets in any grid, trinkets in any grid, and
        // cloaks only from the Inventory grid.
        if (eventData.button == PointerEventData.InputButton.Right)
        {
            if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
            {
                if (itemConfigSO.Type == ItemType.Pet)
                {
                    PetInformationView.ShowPetInformation(GetActualSlotIdx(), Parent.InventoryType);
                    return;
                }

                if (itemConfigSO.Type == ItemType.Equipment)
                {
                    if ((itemConfigSO as EquipmentConfigSO).EquipmentType is EquipmentType.Trinket) // 饰品
                    {
                        TrinketView.ShowTrinketInfo(GetInventorySlotInfo(this).InventoryType, GetActualSlotIdx());
                        return;
                    }
                    if ((itemConfigSO as EquipmentConfigSO).EquipmentType is EquipmentType.Cloak && GetInventorySlotInfo(this).InventoryType == InventoryType.Inventory)
                    {
                        CloakView.ShowCloakInfo(GetInventorySlotInfo(this).InventoryType, GetActualSlotIdx());
                        return;
                    }
                }
            }
        }
        if (eventData.button == PointerEventData.InputButton.Right)
        {
            // A right click in the stone repository either loads craft currency into the
            // workbench, when the blacksmith panel is closed and Control is not held, or returns
            // currency to the inventory.
            if (Parent.InventoryType == InventoryType.StoneRepository)
            {
                // 当仓库中选中物品时，按下右键，放入工作台中
                if (itemConfigSO.Type == ItemType.CraftCurrency && _CraftSystem.CanRightClickCurrency(item.ItemID) && !_PlayerModel.ActivePanelSet.Contains(UIPanelType.BlackSmith) && !Input.GetKey(KeyCode.LeftControl) && !Input.GetKey(KeyCode.RightControl))
                {
                    if (item.IsLocked)
                    {
                        return;
                    }
                    _CraftSystem.ModifyCraftMaterial(GetInventorySlotInfo(this));
                    MouseSideDisplay.ShowSideDisplay(itemConfigSO.ItemIcon);
                    return;
                }

                // 当仓库中选中物品时，按下右键，放回背包
                InventorySlot sourceSlot = GetInventorySlotInfo(this);
                // GetInventoryCurrencyAddAmount writes through ref how many fit in the inventory,
                // and the move is capped at the stack size. Example: room for 20 with a stack of
                // 30 moves 20; with a stack of 5 it moves 5. The item reference is kept before
                // TakeSlotItem changes the slot.
                int cnt = 0;
                if (_ItemManageSystem.GetInventoryCurrencyAddAmount(sourceSlot.Item.ItemID, ref cnt))
                {
                    Item tempCurrency = sourceSlot.Item;
                    
                    if (sourceSlot.Amount < cnt)
                    {
                        cnt = sourceSlot.Amount;
                    }
                    _ItemManageSystem.TakeSlotItem(sourceSlot, cnt);
                    _ItemManageSystem.AddItem(tempCurrency, cnt, InventoryType.Inventory);
                }
            }
            
            // Equipment and Repository items move to the first empty inventory slot. Equipment
            // goes through SwitchEquipItem so it is unequipped properly. Both cases return whether
            // or not the move succeeded.
            if (Parent.InventoryType == InventoryType.Equipment || Parent.InventoryType == InventoryType.Repository)
            {
                if(!_ItemManageSystem.CanAdjust())
                    return; 
                InventorySlot mouseOverSlot = GetInventorySlotInfo(this);
                if (_ItemManageSystem.CheckItemCanAddToInventory(item.ItemID, mouseOverSlot.Amount, InventoryType.Inventory))
                {
                    InventorySlot slot = _ItemManageSystem.GetEmptySlotFromInventory(InventoryType.Inventory);
                    if (slot != null)
                    {
                        if (_ItemManageSystem.CanSwap(mouseOverSlot, slot))
                        {
                            if (Parent.InventoryType == InventoryType.Equipment)
                            {
                                _ItemManageSystem.SwitchEquipItem(mouseOverSlot, slot);
                            }
                            else
                            {
                                _ItemManageSystem.SwapItem(mouseOverSlot, slot);
                            }
                
                            RefreshItemToolTip();
                        
                        }
                    }
                }
                return;
            }
            
            // A stone with no skill yet enters picking mode. The mode keeps this slot as the hover
            // target so PointerExit does not clear it. Base skill stones open the skill picker;
            // every other stone ID opens the soul skill picker.
            if (itemConfigSO.Type == ItemType.SkillStone &&  ((SkillStone)item).skill.SkillID == -1)
            {
                DragDisplay.instance.MouseData.InventorySlotViewMouseOver = this;
                DragDisplay.instance.MouseData.SkillStoneStoneToPickSkill = item as SkillStone;
                DragDisplay.instance.MouseData.IsPickingSkill = true;
                
                if(DragDisplay.instance.MouseData.SkillStoneStoneToPickSkill.ItemID == ItemDB.SkillStone)
                    ExtraPanelManager.Instance.ShowSkillPickView();
                else
                    ExtraPanelManager.Instance.ShowSoulSkillPickView();
                
                return;
            }

            // A support gem with no gem ID enters the same picking mode and opens the gem picker.
            if (item.ItemID == ItemDB.SupportGem)
            {
                if (((SupportGem)item).SupportGemID == -1)
                {
                    DragDisplay.instance.MouseData.InventorySlotViewMouseOver = this;
                    DragDisplay.instance.MouseData.SupportGemToPick = item as SupportGem;
                    DragDisplay.instance.MouseData.IsPickingSkill = true;
                    SupportGemView.Instance.ShowPickView();
                    return;
                }
            }

            // Fragments try to compose. If composing fails, the click falls through to the
            // handlers below.
            if (Parent.InventoryType == InventoryType.Inventory || Parent.InventoryType == InventoryType.Repository)
            {
                if (itemConfigSO.Type == ItemType.CraftFragment)
                {
                    if (ComposeItem())
                    {
                        RefreshItemToolTip();
                        return;
                    }
                }
            }
            
            // Hatching uses the page-adjusted index and requires CheckEggCanHatch for that slot.
            if (itemConfigSO.Type == ItemType.Egg && Parent.InventoryType == InventoryType.Inventory && this.GetSystem<PetSystem>().CheckEggCanHatch(GetActualSlotIdx()))
            {
                this.SendCommand(new HatchEggCommand(GetActualSlotIdx()));
                RefreshItemToolTip();
                return;
            }
            
            // In the Inventory, craft currency goes to the blacksmith material slot when that
            // panel is open, or to the cursor side display if right-click use is allowed. It
            // always returns. With a devour target set, devourable equipment is devoured. Anything
            // else opens the slot's function menu.
            if (Parent.InventoryType == InventoryType.Inventory)
            {
                if (itemConfigSO.Type == ItemType.CraftCurrency)
                {
                    if (_PlayerModel.ActivePanelSet.Contains(UIPanelType.BlackSmith))
                    {
                        if (_CraftSystem.CanMaterialDisplayable(item.ItemID))
                        {
                            _CraftSystem.ModifyCraftMaterial(GetInventorySlotInfo(this));
                        }
                    }
                    else if (_CraftSystem.CanRightClickCurrency(itemConfigSO.ItemID))
                    {
                        _CraftSystem.ModifyCraftMaterial(GetInventorySlotInfo(this));
                        MouseSideDisplay.ShowSideDisplay(itemConfigSO.ItemIcon);
                    }
                    return;
                }

                if (_PlayerModel.CloakInfo.DevourEquipIndex != -1)
                {
                    bool canDevour = _ItemManageSystem.CanDevourEquipment(item);
                    if (canDevour)
                    {
                        _ItemManageSystem.DevourEquipment(GetInventorySlotInfo(this));
                        return;
                    }
                }
                SlotFunctionView.ShowSlotFunctionView(this);
            }
            
            // Right-clicking a shop item buys it, with the same Control and confirmation rules as
            // dragging it out.
            if(Parent.InventoryType == InventoryType.Shop || Parent.InventoryType == InventoryType.PetShop)
            {
                TryBuyItem(GetInventorySlotInfo(this));
            }
        } 
        if (eventData.button == PointerEventData.InputButton.Left)
        {
            // In right-click craft mode, a left click crafts on this item. Holding Shift keeps the
            // loaded material for repeated crafts. Otherwise the material is cleared and the
            // cursor display hidden.
            if (_PlayerModel.IsRightClickCraft)
            {
                _CraftSystem.TryQuickCraft(GetInventorySlotInfo(this));
                RefreshItemToolTip();
                if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
                {
                    return;
                }
                this.GetSystem<CraftSystem>().ModifyCraftMaterial(null);
                MouseSideDisplay.HideDragDisplay();
                return;
            }
            
            // A double click in the Inventory equips equipment into its matching slot. Otherwise,
            // with the raid entry panel open in LimitTimeKill mode, it sets this item as the
            // ticket, provided it is a MassarceTicket.
            if (eventData.clickCount == 2)
            {
                InventorySlot mouseOverSlot = GetInventorySlotInfo(this);
                if (mouseOverSlot.InventoryType == InventoryType.Inventory)
                {
                    if (itemConfigSO.Type == ItemType.Equipment)
                    {
                        InventorySlot slot = _ItemManageSystem.GetEquipedSlot((Equipment)item);
                        if (_ItemManageSystem.CanSwap(mouseOverSlot, slot) && _ItemManageSystem.CheckCanEquip(mouseOverSlot, slot))
                        {
                            _ItemManageSystem.SwitchEquipItem(mouseOverSlot, slot);
                            RefreshItemToolTip();
                        }
                        return;
                    }

                    if (_PlayerModel.ActivePanelSet.Contains(UIPanelType.RaidEnter))
                    {
                        if (this.GetModel<BattleStatsModel>().ChallengeType == ChallengeType.LimitTimeKill)
                        {
                            if (item.ItemID != ItemDB.MassarceTicket)
                            {
                                return;
                            }
                            this.SendCommand(new SetMassarceTicketCommand(GetActualSlotIdx()));
                        }
                    }
                }
            }            
        }

    }

    /// <summary>
    /// Composition uses the whole slot, and the result tells the right-click handler whether to
    /// stop.
    /// </summary>
    bool ComposeItem()
    {
        return _ItemManageSystem.TryComposeItem(GetInventorySlotInfo(this));
    }

    /// <summary>
    /// Unlike ShowItem, this does not null-check LockedImage, so it must be assigned before
    /// calling.
    /// </summary>
    public void UpdateLockedImage(bool isLock)
    {
        LockedImage.gameObject.SetActive(isLock);
    }

    /// <summary>
    /// The highlight can only show in the Inventory grid. An empty slot passes a null item to
    /// SalePreview.Contains.
    /// </summary>
    public void RefreshSaleHighlight()
    {
        if (SaleHighlight == null)
        {
            return;
        }

        var slotInfo = GetInventorySlotInfo(this);
        var item = slotInfo?.Item;
        SaleHighlight.gameObject.SetActive(
            Parent != null &&
            Parent.InventoryType == InventoryType.Inventory &&
            InventoryBatchView.SalePreview.Contains(item));
    }

    /// <summary>
    /// Shows or hides the tooltip to match the slot's contents after a click action has changed
    /// them.
    /// </summary>
    public void RefreshItemToolTip()
    {
        if (GetInventorySlotInfo(this).Item != null)
        {
            CommonToolTip<ItemInstruction>.ShowToolTip(new ItemInstruction(GetInventorySlotInfo(this).Item, GetInventorySlotInfo(this).InventoryType));
        }
        else
        {
            CommonToolTip<ItemInstruction>.HideToolTip();
        }
    }
}
