/*
 * Runs the inventory for the selected hero save. It finds the Inventory behind each InventoryType,
 * places and removes items within stack and page limits, rolls random items, and keeps equipped
 * gear, weapon-condition stats and hand skills in step with the equipment slots. Most changes
 * follow one pattern: set the slot's Item and Amount, adjust the inventory's running ItemCount
 * through ModifyInventoryItemCount, then send InventorySlotModifyEvent so views refresh. Shared
 * currencies, shop and pet-shop stock, buyback, the stone and gem repositories, cloak devouring
 * and tooltip text are handled here too. Equipment changes must sit between RemoveAllEquipStats
 * and AddAllEquipStats, as in SwitchEquipItem and UpgradeCloak.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;
using QFramework;

public class ItemManageSystem : AbstractSystem
{
	/// <summary>
	/// Value 20. GetGemGroup uses it both as the highest skill level that can be grouped and as the
	/// group number where support gems start.
	/// </summary>
	public const int MAXSHOPSLOT = 20;
	private GameCoreModel _GameCoreModel;
	private PlayerModel _PlayerModel;
	/// <summary>
	/// Caches the two models once when the system starts. Every method reads save and player state
	/// through these fields, so none of them can run before OnInit.
	/// </summary>
	protected override void OnInit()
	{
		_GameCoreModel = this.GetModel<GameCoreModel>();
		_PlayerModel = this.GetModel<PlayerModel>();
	}
	/// <summary>
	/// Starts a one-time tutorial the first time a skill stone, support gem or soul stone is added.
	/// Each of the three has its own flag index in IsTutorialUsed (9, 10 and 11). The flag is set
	/// right after the tutorial starts, so later pickups do nothing.
	/// </summary>
	public void InitItemTutorial(int itemID)
	{
		// While the newer guidance view is in use, no legacy tutorial runs and no flag is used up.
		if (GuidanceView.ReplacesLegacy)
		{
			return;
		}
		if (itemID == ItemDB.SkillStone)
		{
			if (!_GameCoreModel.GameSaveData.IsTutorialUsed[9])
			{
				SystemManager.instance.TutotialManager.InitTutorial(TutorialType.SkillStoneTutorial);
				_GameCoreModel.GameSaveData.IsTutorialUsed[9] = true;
			}
		}
		else if (itemID == ItemDB.SupportGem)
		{
			if (!_GameCoreModel.GameSaveData.IsTutorialUsed[10])
			{
				SystemManager.instance.TutotialManager.InitTutorial(TutorialType.SupportGemTutorial);
				_GameCoreModel.GameSaveData.IsTutorialUsed[10] = true;
			}
		}
		else if (itemID == ItemDB.SoulStone && !_GameCoreModel.GameSaveData.IsTutorialUsed[11])
		{
			SystemManager.instance.TutotialManager.InitTutorial(TutorialType.SoulSkillTutorial);
			_GameCoreModel.GameSaveData.IsTutorialUsed[11] = true;
		}
	}
	/// <summary>
	/// Turns every fragment of the slot's item ID into composed items. Example: 23 fragments across
	/// the inventory with ComposeRequiredAmount 10 give composedAmount 2. Then 20 are consumed,
	/// starting at this slot and moving on to other stacks, and the remaining 3 stay.
	/// </summary>
	public bool TryComposeItem(InventorySlot inventorySlot)
	{
		InventoryType inventoryType = inventorySlot.InventoryType;
		// The cast assumes the slot holds a craft material. AddItem calls this only for
		// CraftFragment items.
		CraftMaterialConfigSO craftMaterialConfigSO = (CraftMaterialConfigSO)GetItemConfig(inventorySlot.Item.ItemID);
		int composedItemId = craftMaterialConfigSO.ComposedItemId;
		// Counts every stack of this ID in the slot's inventory, not just this slot.
		int allItemAmountByItemID = GetAllItemAmountByItemID(inventorySlot);
		int composedAmount = allItemAmountByItemID / craftMaterialConfigSO.ComposeRequiredAmount;
		if (composedAmount == 0)
		{
			return false;
		}
		// Capacity is checked before anything is consumed, so a full target leaves the fragments
		// untouched.
		if (!CheckItemCanAddToInventory(composedItemId, composedAmount, inventoryType))
		{
			return false;
		}
		int amount = allItemAmountByItemID % craftMaterialConfigSO.ComposeRequiredAmount;
		// ConsumeItem drains the given slot first, then the other stacks with the same ID.
		ConsumeItem(inventorySlot.SlotIdx, inventoryType, allItemAmountByItemID - amount);
		Item item = GenerateItem(composedItemId);
		AddItem(item, composedAmount, inventoryType);
		return true;
	}
	/// <summary>
	/// Puts an amount of an item into an inventory, routing in this order. Repository may be
	/// redirected to StoneRepository. Pet merge materials become shared currency. StoneRepository
	/// adds to its reserved slots. Litter becomes currency. Everything else fills existing stacks
	/// first and then empty slots, within the allowed slot range.
	/// </summary>
	public void AddItem(Item item, int amount, InventoryType inventoryType = InventoryType.Inventory)
	{
		if (inventoryType == InventoryType.Repository)
		{
			// Items that have a reserved stone-repository slot never land in the chest.
			inventoryType = GetRepositoryTarget(item.ItemID);
		}
		InitItemTutorial(item.ItemID);
		ItemConfigSO itemConfig = GetItemConfig(item.ItemID);
		// Merge materials are never stored as slot items. The amount is credited to their currency
		// and the method ends.
		if (PetCultivationRules.TryGetMergeMaterial(itemConfig.ItemName, out PetMergeMaterialType materialType, out PetMergeMaterialTier materialTier))
		{
			ModifySharedCurrency(PetCultivationRules.GetMergeMaterialCurrencyType(materialType, materialTier), amount);
			return;
		}
		Inventory inventory = GetInventory(inventoryType, 0);
		int remainingAmount = amount;
		int startIndex = 0;
		int endIndex = inventory.Slots.Length;
		// Stone-repository slots are assigned to item IDs in advance through ReqItemId. The amount
		// goes to every slot reserved for this ID, with no stack limit.
		if (inventoryType == InventoryType.StoneRepository)
		{
			// Items stored here are unlocked, which lets material consumption take them.
			item.IsLocked = false;
			for (int i = 0; i < inventory.Slots.Length; i++)
			{
				if (inventory.Slots[i].ReqItemId == item.ItemID)
				{
					inventory.Slots[i].Amount += amount;
					// A reserved slot keeps its ReqItemId while empty, so its Item reference and
					// the item count are set only on the first fill.
					if (inventory.Slots[i].Item == null && inventory.Slots[i].Amount > 0)
					{
						inventory.Slots[i].Item = item;
						ModifyInventoryItemCount(inventoryType, 1, 0);
					}
					this.SendEvent(new InventorySlotModifyEvent(inventory.Type, i, 0, true));
					// Fragments compose as soon as enough of them gather in the reserved slot.
					if (itemConfig.Type == ItemType.CraftFragment)
					{
						TryComposeItem(inventory.Slots[i]);
					}
				}
			}
			return;
		}
		if (itemConfig.Type == ItemType.Litter)
		{
			// Litter carries its own per-unit Amount. Three litter items worth 5 each credit 15 of
			// its currency.
			Litter litter = item as Litter;
			ModifySharedCurrency(itemConfig.CurrencyType, litter.Amount * amount);
			return;
		}
		if (itemConfig.Type == ItemType.Equipment)
		{
			Equipment equipment = item as Equipment;
			// Getting a legendary records it in the legendary guide list.
			if (equipment.Quality == QualityType.Legend)
			{
				UnlockGuideItem(itemConfig as EquipmentConfigSO);
			}
		}
		// Only items going to the bag or the chest unlock transmog looks. Shop and pet-shop stock
		// added through this method do not.
		if (inventoryType == InventoryType.Inventory || inventoryType == InventoryType.Repository)
		{
			UnlockEquipTransmog(item);
		}
		HeroSaveData heroSaveData = _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx];
		if (inventoryType == InventoryType.Repository)
		{
			// The chest is paged by 80 slots, and only the page being viewed receives items. Page
			// 2 covers slots 160 to 239.
			startIndex = _PlayerModel.CurRepositoryIdx * 80;
			endIndex = startIndex + 80;
		}
		if (inventoryType == InventoryType.Inventory)
		{
			// The bag has 50 slots per unlocked page. With 1 extra page unlocked, slots 0 to 99
			// are usable.
			endIndex = (heroSaveData.UnlockedExtraInventoryCount + 1) * 50;
		}
		// The first pass tops up existing stacks of the same ID. Example with MaxStackSize 99: a
		// stack at 90 takes 9 of 25 added, leaving 16 for the empty-slot pass.
		if (itemConfig.MaxStackSize > 1)
		{
			for (int j = startIndex; j < endIndex; j++)
			{
				if (inventory.Slots[j].Item != null && inventory.Slots[j].Item.ItemID == item.ItemID)
				{
					if (remainingAmount <= itemConfig.MaxStackSize - inventory.Slots[j].Amount)
					{
						inventory.Slots[j].Amount += remainingAmount;
						remainingAmount = 0;
					}
					else
					{
						remainingAmount -= itemConfig.MaxStackSize - inventory.Slots[j].Amount;
						inventory.Slots[j].Amount = itemConfig.MaxStackSize;
					}
					this.SendEvent(new InventorySlotModifyEvent(inventory.Type, j, 0, true));
					if (remainingAmount == 0)
					{
						// Returns early so that no empty slot is claimed once everything fits into
						// existing stacks.
						return;
					}
				}
			}
		}
		// The second pass fills empty slots, up to one stack limit each. Unstackable items use a
		// limit of 1, so adding 3 of them claims three slots. Whatever is left when the range runs
		// out is not placed anywhere.
		for (int k = startIndex; k < endIndex; k++)
		{
			if (inventory.Slots[k].Item == null)
			{
				// Each slot filled here is given the same item object that was passed in.
				inventory.Slots[k].Item = item;
				int stackLimit = (itemConfig.MaxStackSize > 1) ? itemConfig.MaxStackSize : 1;
				if (remainingAmount <= stackLimit - inventory.Slots[k].Amount)
				{
					inventory.Slots[k].Amount += remainingAmount;
					remainingAmount = 0;
				}
				else
				{
					inventory.Slots[k].Amount += stackLimit;
					remainingAmount -= stackLimit;
				}
				// The slot's InventoryIdx is passed on so the count change reaches the Inventory
				// that GetInventory picks for it.
				ModifyInventoryItemCount(inventoryType, 1, inventory.Slots[k].InventoryIdx);
				this.SendEvent(new InventorySlotModifyEvent(inventory.Type, k, 0, true));
				if (remainingAmount == 0)
				{
					break;
				}
			}
		}
	}
	/// <summary>
	/// Records the equipment's look in the transmog collection for its equipment type. Null,
	/// non-equipment items and potions are ignored.
	/// </summary>
	public void UnlockEquipTransmog(Item item)
	{
		if (item == null)
		{
			return;
		}
		if (!(GetItemConfig(item.ItemID) is EquipmentConfigSO equipmentConfigSO) || !(item is Equipment equipment))
		{
			return;
		}
		if (equipmentConfigSO.EquipmentType == EquipmentType.BloodPotion || equipmentConfigSO.EquipmentType == EquipmentType.MagicPotion)
		{
			return;
		}
		EquipTransmogInfo equipTransmogInfo = new EquipTransmogInfo();
		equipTransmogInfo.ItemID = equipment.ItemID;
		// The enhanced look is recorded only for non-legendary gear above tier 3 whose config has
		// an enhanced icon. This is the same tier rule GetItemSlotSprite uses.
		equipTransmogInfo.IsEnhance = (equipment.GetTier() > 3 && !equipmentConfigSO.IsLegendary && equipmentConfigSO.EnhanceItemIcon != null);
		_GameCoreModel.GameSaveData.UnlockedTransmogDict[equipmentConfigSO.EquipmentType].Add(equipTransmogInfo);
	}
	/// <summary>
	/// Maps an InventoryType to the Inventory object behind it. inventoryIdx matters only for
	/// SupportGem, where it picks whose gem sockets are meant. Unknown types return null, which
	/// CheckItemCanAddToInventory treats as unable to add.
	/// </summary>
	public Inventory GetInventory(InventoryType inventoryType, int inventoryIdx = 0)
	{
		HeroSaveData heroSaveData = _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx];
		switch (inventoryType)
		{
			case InventoryType.Inventory:
				return heroSaveData.Inventory;
			case InventoryType.Equipment:
				return heroSaveData.EquippedInventory;
			case InventoryType.SkillEquip:
				return heroSaveData.SkillInventory;
			case InventoryType.SupportGem:
			{
				// Owners of support-gem sockets: 10 is the click skill, 11 the main-hand skill, 12
				// the offhand skill, 13 to 17 pet skills and 18 the trinket skill. Any other index
				// is a SkillEquip slot whose stone owns the sockets.
				switch (inventoryIdx)
				{
					case 10:
						return _PlayerModel.ClickSkillInstance.SupportGems;
					case 11:
						return _PlayerModel.MainHandSkillInstance.SupportGems;
					case 12:
						return _PlayerModel.OffHandSkillInstance.SupportGems;
					case 18:
						return _PlayerModel.Trinket.EquipmentSkill.SupportGems;
					default:
						if (IsPetSkillInventory(inventoryIdx))
						{
							return this.GetSystem<SkillSystem>().GetPetSkillInstance(inventoryIdx).SupportGems;
						}
						// Assumes the SkillEquip slot at this index holds a skill stone.
						return ((SkillStone)heroSaveData.SkillInventory.Slots[inventoryIdx].Item).skill.SupportGems;
				}
			}
			// The chest, expedition pets, stone repository and gem repository live on GameSaveData
			// and are shared by all hero saves. The other inventories belong to the selected hero.
			case InventoryType.Repository:
				return _GameCoreModel.GameSaveData.Chest;
			case InventoryType.Shop:
				return heroSaveData.ShopItems;
			case InventoryType.PetBattle:
				return heroSaveData.PetDeployInventory;
			case InventoryType.PetExpedition:
				return _GameCoreModel.GameSaveData.PetExpeditionInventory;
			case InventoryType.Potion:
				return heroSaveData.PotionInventory;
			case InventoryType.PetShop:
				return heroSaveData.PetShopEggs;
			case InventoryType.MergedEgg:
				return heroSaveData.MergedEgg;
			case InventoryType.StoneRepository:
				return _GameCoreModel.GameSaveData.StoneRepository;
			case InventoryType.GemRepository:
			{
				GameSaveData gameSaveData = _GameCoreModel.GameSaveData;
				// Created on first use with zero slots. StoreGem grows it in blocks of 32 as gems
				// arrive.
				return gameSaveData.GemRepository ?? (gameSaveData.GemRepository = new Inventory(0, InventoryType.GemRepository));
			}
			default:
				return null;
		}
	}
	/// <summary>
	/// Swaps two slots where one or both may be equipment or potion slots, keeping stats and skills
	/// consistent. The order matters. Condition stats are removed while the old weapons still
	/// define them, and both old items are unequipped. Each incoming item is equipped into the
	/// opposite slot before the contents move. After the swap, UpdateEquipItem rechecks which slots
	/// are usable before the condition stats are rebuilt.
	/// </summary>
	public void SwitchEquipItem(InventorySlot slot1, InventorySlot slot2)
	{
		// Must run before any slot changes, because it works out the weapon conditions from the
		// current hands in order to remove exactly what was added.
		RemoveAllEquipStats();
		// An ItemID of -1 is treated like an empty slot.
		if ((slot1.InventoryType == InventoryType.Equipment || slot1.InventoryType == InventoryType.Potion) && slot1.Item != null && slot1.Item.ItemID != -1)
		{
			UnequipItem((EquipmentSlot)slot1);
		}
		if ((slot2.InventoryType == InventoryType.Equipment || slot2.InventoryType == InventoryType.Potion) && slot2.Item != null && slot2.Item.ItemID != -1)
		{
			UnequipItem((EquipmentSlot)slot2);
		}
		if (slot1.InventoryType == InventoryType.Equipment || slot1.InventoryType == InventoryType.Potion)
		{
			if (slot2.Item != null && slot2.Item.ItemID != -1 && GetItemConfig(slot2.Item.ItemID).Type == ItemType.Equipment)
			{
				// The cast relies on Equipment and Potion slots being EquipmentSlot objects. Items
				// that are not equipment move without being equipped.
				EquipItem((Equipment)slot2.Item, (EquipmentSlot)slot1);
			}
		}
		if (slot2.InventoryType == InventoryType.Equipment || slot2.InventoryType == InventoryType.Potion)
		{
			if (slot1.Item != null && slot1.Item.ItemID != -1 && GetItemConfig(slot1.Item.ItemID).Type == ItemType.Equipment)
			{
				EquipItem((Equipment)slot1.Item, (EquipmentSlot)slot2);
			}
		}
		SwapItem(slot1, slot2);
		// A slot left empty is made available again, so no empty slot stays disabled from an
		// earlier item that didn't qualify.
		if (slot1.Item == null && !slot1.IsAvaliable)
		{
			slot1.IsAvaliable = true;
		}
		if (slot2.Item == null && !slot2.IsAvaliable)
		{
			slot2.IsAvaliable = true;
		}
		// Rechecks every equipment slot, since a new main hand can make the offhand valid or
		// invalid.
		UpdateEquipItem();
		AddAllEquipStats();
		// Skill instances are checked last, once stats and equipped skills are final.
		this.GetSystem<SkillSystem>().CheckSkillInstanceAvailable();
	}
	/// <summary>
	/// Adds the item's stats to the player. For a weapon or offhand with an extra skill, it also
	/// makes that skill the hand's active skill. Disabled slots get nothing.
	/// </summary>
	public void EquipItem(Equipment equipment, EquipmentSlot equipmentSlot)
	{
		if (!equipmentSlot.IsAvaliable)
		{
			return;
		}
		_PlayerModel.PlayerStats.AddEquipmentStats(equipment, equipmentSlot);
		int extraSkillId = ((EquipmentConfigSO)GetItemConfig(equipment.ItemID)).ExtraSkillId;
		if (equipmentSlot.EquipmentSlotType == EquipmentSlotType.Weapon)
		{
			if (extraSkillId != -1)
			{
				// A main-hand weapon without an extra skill leaves the current main-hand skill as
				// it is.
				_PlayerModel.MainHandSkillInstance = equipment.EquipmentSkill;
				// The flag tells the skill which hand it belongs to, true for the main hand and
				// false for the offhand, when setting its support-gem inventory index.
				_PlayerModel.MainHandSkillInstance.SetSupportGemInventoryIdx(true);
				this.SendEvent<BaseSkillModifyEvent>(new BaseSkillModifyEvent(true));
				return;
			}
		}
		else if (equipmentSlot.EquipmentSlotType == EquipmentSlotType.Offhand && extraSkillId != -1)
		{
			_PlayerModel.OffHandSkillInstance = equipment.EquipmentSkill;
			_PlayerModel.OffHandSkillInstance.SetSupportGemInventoryIdx(false);
			this.SendEvent<BaseSkillModifyEvent>(new BaseSkillModifyEvent(false));
		}
	}
	/// <summary>
	/// Undoes EquipItem. It removes the slot's stats and resets the hand skill, to the hero's base
	/// main-hand skill or to an empty normal-attack offhand. Disabled slots are skipped because
	/// their stats were never added.
	/// </summary>
	public void UnequipItem(EquipmentSlot equipmentSlot)
	{
		if (!equipmentSlot.IsAvaliable)
		{
			return;
		}
		_PlayerModel.PlayerStats.RemoveEquipmentStats(equipmentSlot);
		if (equipmentSlot.EquipmentSlotType == EquipmentSlotType.Weapon)
		{
			_PlayerModel.MainHandSkillInstance = _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].BaseMainHandSkill;
			this.SendEvent<BaseSkillModifyEvent>(new BaseSkillModifyEvent(true));
		}
		else if (equipmentSlot.EquipmentSlotType == EquipmentSlotType.Offhand)
		{
			_PlayerModel.OffHandSkillInstance = new SkillInstance(-1, 1, SkillType.NormalAttack);
			this.SendEvent<BaseSkillModifyEvent>(new BaseSkillModifyEvent(false));
		}
		// Copies the equipment skill's Level back into RealLevel when the item leaves the hand.
		if ((equipmentSlot.Item as Equipment).EquipmentSkill != null)
		{
			(equipmentSlot.Item as Equipment).EquipmentSkill.RealLevel = (equipmentSlot.Item as Equipment).EquipmentSkill.Level;
		}
	}
	/// <summary>
	/// Exchanges the contents of two slots and keeps ItemCount right: a slot that was empty gains
	/// one item and the other slot loses one. Example: moving an item into an empty bag slot gives
	/// the bag +1 and the source -1. If both slots were empty, each gets +1 and -1, a net of zero.
	/// </summary>
	public void SwapItem(InventorySlot slot1, InventorySlot slot2)
	{
		if (slot1.Item == null)
		{
			ModifyInventoryItemCount(slot1.InventoryType, 1, slot1.InventoryIdx);
			ModifyInventoryItemCount(slot2.InventoryType, -1, slot2.InventoryIdx);
		}
		if (slot2.Item == null)
		{
			ModifyInventoryItemCount(slot2.InventoryType, 1, slot2.InventoryIdx);
			ModifyInventoryItemCount(slot1.InventoryType, -1, slot1.InventoryIdx);
		}
		Item item = slot1.Item;
		int amount = slot1.Amount;
		slot1.Item = slot2.Item;
		slot1.Amount = slot2.Amount;
		slot2.Item = item;
		slot2.Amount = amount;
		this.SendEvent(new InventorySlotModifyEvent(slot1.InventoryType, slot1.SlotIdx, slot1.InventoryIdx, true));
		this.SendEvent(new InventorySlotModifyEvent(slot2.InventoryType, slot2.SlotIdx, slot2.InventoryIdx, true));
		QuestSystem questSystem = this.GetSystem<QuestSystem>();
		// Quest hooks fire only for moves from the bag (slot1) into an equip, skill or gem slot.
		if (slot1.InventoryType == InventoryType.Inventory && slot2.InventoryType == InventoryType.Equipment)
		{
			questSystem.TryCompleteMission(QuestType.EquipEquipment);
		}
		else if (slot1.InventoryType == InventoryType.Inventory && slot2.InventoryType == InventoryType.SkillEquip)
		{
			questSystem.TryCompleteMission(QuestType.EquipSkillStone);
		}
		else if (slot1.InventoryType == InventoryType.Inventory && slot2.InventoryType == InventoryType.SupportGem)
		{
			questSystem.TryCompleteMission(QuestType.EquipSupportGem);
		}
		// Items arriving in the bag unlock their transmog, just as AddItem does.
		if (slot1.InventoryType == InventoryType.Inventory)
		{
			UnlockEquipTransmog(slot1.Item);
		}
		if (slot2.InventoryType == InventoryType.Inventory)
		{
			UnlockEquipTransmog(slot2.Item);
		}
	}
	/// <summary>
	/// Tests both directions. Each slot's item must fit the other slot's AllowedItemTypes, where an
	/// empty list means any type. If the other slot requires a specific item ID, it must match. An
	/// empty item passes its side. Locked slots refuse either way.
	/// </summary>
	public bool CanSwap(InventorySlot slot1, InventorySlot slot2)
	{
		if (slot1.Item != null && ((slot2.AllowedItemTypes.Count > 0 && !slot2.AllowedItemTypes.Contains(GetItemConfig(slot1.Item.ItemID).Type)) || (slot2.IsReqItemID && slot2.ReqItemId != slot1.Item.ItemID)))
		{
			return false;
		}
		if (slot2.Item != null && ((slot1.AllowedItemTypes.Count > 0 && !slot1.AllowedItemTypes.Contains(GetItemConfig(slot2.Item.ItemID).Type)) || (slot1.IsReqItemID && slot1.ReqItemId != slot2.Item.ItemID)))
		{
			return false;
		}
		if (slot1.IsLocked || slot2.IsLocked)
		{
			return false;
		}
		return true;
	}
	/// <summary>
	/// Gate for equip drags. It is allowed only on the main screen. An equipment item moving into
	/// an Equipment or Potion slot must pass CanEquipToSlot; otherwise a modal explains why and
	/// false is returned.
	/// </summary>
	public bool CheckCanEquip(InventorySlot slot1, InventorySlot slot2)
	{
		// CanAdjust shows its own modal when the game is not on the main screen.
		if (!this.GetSystem<ItemManageSystem>().CanAdjust())
		{
			return false;
		}
		if (slot1.Item != null && GetItemConfig(slot1.Item.ItemID).Type == ItemType.Equipment && (slot2.InventoryType == InventoryType.Equipment || slot2.InventoryType == InventoryType.Potion) && !CanEquipToSlot((EquipmentSlot)slot2, (Equipment)slot1.Item))
		{
			SystemManager.instance.ModalWindow.ShowWindow("", new LocalizedString("GameInfoTable", "CanNotEquipAsNotQualified").GetLocalizedString(), null, new LocalizedString("GameInfoTable", "ModalWindowConfirm").GetLocalizedString(), "", "", delegate
			{
				SystemManager.instance.ModalWindow.ClosePanel();
			}, delegate
			{
				SystemManager.instance.ModalWindow.ClosePanel();
			});
			return false;
		}
		if (slot2.Item != null && GetItemConfig(slot2.Item.ItemID).Type == ItemType.Equipment && (slot1.InventoryType == InventoryType.Equipment || slot1.InventoryType == InventoryType.Potion) && !CanEquipToSlot((EquipmentSlot)slot1, (Equipment)slot2.Item))
		{
			SystemManager.instance.ModalWindow.ShowWindow("", new LocalizedString("GameInfoTable", "CanNotEquipAsNotQualified").GetLocalizedString(), null, new LocalizedString("GameInfoTable", "ModalWindowConfirm").GetLocalizedString(), "", "", delegate
			{
				SystemManager.instance.ModalWindow.ClosePanel();
			}, delegate
			{
				SystemManager.instance.ModalWindow.ClosePanel();
			});
			return false;
		}
		return true;
	}
	/// <summary>
	/// Checks level, attributes, then slot rules. The main hand accepts any type up to Weapon_Flail
	/// in enum order. The offhand requires an available main-hand item and depends on what it
	/// holds: a giant crossbow blocks it, a staff needs the StaffGem effect plus a magic offhand, a
	/// bow needs a quiver, a wand needs magic, a flail needs a shield, and a crossbow needs another
	/// crossbow. Two-handed main hands need WearTwoHandWithOneHand. Other slots just compare slot
	/// types.
	/// </summary>
	public bool CanEquipToSlot(EquipmentSlot equipmentSlot, Equipment equipment)
	{
		// The tier-based level requirement, after stat reductions, must not exceed the hero's
		// current level.
		if (GetEquipmentLevelRequirement(equipment) > _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].HeroLevel.CurLevel)
		{
			return false;
		}
		if (!IsMeetAttributeRequirements(GetEquipmentAttributeRequirements((EquipmentConfigSO)GetItemConfig(equipment.ItemID), equipment)))
		{
			return false;
		}
		if (equipmentSlot.EquipmentSlotType == EquipmentSlotType.Weapon)
		{
			// Relies on every main-hand weapon type being declared no later than Weapon_Flail in
			// EquipmentType.
			return equipment.EquipmentType <= EquipmentType.Weapon_Flail;
		}
		if (equipmentSlot.EquipmentSlotType == EquipmentSlotType.Offhand)
		{
			EquipmentSlot mainHandSlot = (EquipmentSlot)GetInventory(InventoryType.Equipment).Slots[0];
			// An empty or disabled main hand leaves nothing to pair with, so the offhand is
			// refused.
			if (mainHandSlot.Item == null || !mainHandSlot.IsAvaliable)
			{
				return false;
			}
			// An item whose primary stat carries EquipOnly cannot go in the offhand. Nothing can
			// while the player has the EquipOnly effect.
			if (equipment.PrimaryStats.StatsID != -1 && equipment.PrimaryStats.SpecialEffect == SpecialEffectType.EquipOnly)
			{
				return false;
			}
			if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.EquipOnly))
			{
				return false;
			}
			Equipment mainHandEquipment = mainHandSlot.Item as Equipment;
			if (mainHandEquipment.EquipmentType == EquipmentType.Weapon_GiantCrossbow)
			{
				return false;
			}
			if (mainHandEquipment.EquipmentType == EquipmentType.Weapon_Staff)
			{
				return _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.StaffGem) && equipment.EquipmentType == EquipmentType.Offhand_Magic;
			}
			else
			{
				if (mainHandEquipment.EquipmentType == EquipmentType.Weapon_Bow)
				{
					return equipment.EquipmentType == EquipmentType.Offhand_Quiver;
				}
				if (mainHandEquipment.EquipmentType == EquipmentType.Weapon_Wand)
				{
					return equipment.EquipmentType == EquipmentType.Offhand_Magic;
				}
				if (mainHandEquipment.EquipmentType == EquipmentType.Weapon_Flail)
				{
					return equipment.EquipmentType == EquipmentType.Offhand_Shield;
				}
				if (mainHandEquipment.EquipmentType == EquipmentType.Weapon_Crossbow)
				{
					return equipment.EquipmentType == EquipmentType.Weapon_Crossbow;
				}
				// For the remaining main hands, a two-handed one blocks the offhand unless the
				// player has WearTwoHandWithOneHand.
				if (IsTwoHandWeapon(mainHandEquipment.EquipmentType) && !_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.WearTwoHandWithOneHand))
				{
					return false;
				}
				// Next to those main hands, the offhand accepts a sword, dagger or crossbow, a
				// shield, or a giant sword, spear, hammer or stick when the effect is active.
				// Magic and quiver offhands are refused here.
				if (IsDuelWearSingleHandWeapon(equipment.EquipmentType) || CanEquipTwoHandWeaponWithOneHand(equipment.EquipmentType) || equipment.EquipmentType == EquipmentType.Offhand_Shield)
				{
					return true;
				}
			}
			return false;
		}
		// Armour, rings and other slots accept the item when ItemUtils maps its type to this
		// slot's type.
		return this.GetUtility<ItemUtils>().GetEquipmentSlotType(equipment.EquipmentType) == equipmentSlot.EquipmentSlotType;
	}
	/// <summary>
	/// Builds a new item object from its config and rolls its random properties from dropLv.
	/// Returns null for unknown IDs and for item types not handled here. amount is used only by
	/// Litter, and extraRarity only by equipment quality rolls.
	/// </summary>
	public Item GenerateItem(int itemID, int amount = 1, int dropLv = 1, int extraRarity = 0)
	{
		ItemConfigSO itemConfig = GetItemConfig(itemID);
		if (itemConfig == null)
		{
			return null;
		}
		switch (itemConfig.Type)
		{
		case ItemType.Equipment:
		{
			EquipmentConfigSO equipmentConfigSO = itemConfig as EquipmentConfigSO;
			Equipment equipment;
			// Cloaks skip the tier and quality rolls and get only their primary stat, at level 0.
			if (equipmentConfigSO.EquipmentType == EquipmentType.Cloak)
			{
				equipment = new Cloak(equipmentConfigSO);
				if (equipmentConfigSO.PrimaryStatsID >= 0)
				{
					equipment.PrimaryStats = new StatsEntry(GetStatsModifierConfig(equipmentConfigSO.PrimaryStatsID), 0);
				}
			}
			else if (equipmentConfigSO.EquipmentType <= EquipmentType.Ring)
			{
				// Types after Cloak, up to Ring in enum order, get full random stats. Any later
				// type is treated as a potion.
				equipment = new Equipment();
				InitEquipStats(equipment, equipmentConfigSO, dropLv, extraRarity);
			}
			else
			{
				// Potion tier cap is dropLv/13+1, at most 7. Because Random.Range's upper bound is
				// exclusive, the tier falls between cap-3 (not below 0) and cap-1. Example: dropLv
				// 40 gives cap 4 and tier 1, 2 or 3; dropLv 1 always gives tier 0.
				int tierCap = dropLv / 13 + 1;
				tierCap = ((tierCap > 7) ? 7 : tierCap);
				int tier = UnityEngine.Random.Range((tierCap - 3 > 0) ? (tierCap - 3) : 0, tierCap);
				equipment = new Potion(equipmentConfigSO as PotionConfigSO, tier);
			}
			// A non-negative FixedSellPrice in the config replaces the rolled price.
			equipment.Price = ((equipmentConfigSO.FixedSellPrice >= 0) ? equipmentConfigSO.FixedSellPrice : GenEquipmentPrice(equipment));
			if (equipmentConfigSO.IsLegendary)
			{
				// Reaching this line for any legendary, shop stock included, unlocks the
				// achievement.
				SystemManager.instance.steamAchievement.SetAchievementUnlock(Achievement.ACHIEVEMENT_GAIN_1_LEGENDARY_ITEM);
			}
			return equipment;
		}
		case ItemType.SkillStone:
		{
			// Skill level cap is dropLv/5+2, at most 20. The level is rolled from cap-2 (not below
			// 1) up to cap-1. Example: dropLv 30 gives cap 8 and level 6 or 7.
			int rawLevelCap = dropLv / 5 + 2;
			int levelCap = (rawLevelCap > 20) ? 20 : rawLevelCap;
			int skillLevel = UnityEngine.Random.Range((levelCap - 2 > 1) ? (levelCap - 2) : 1, levelCap);
			// Bonus chance out of 100000. Example: dropLv 30 with 0% ItemDropRarity gives
			// 30*100/10 = 300, a 0.3% chance of one extra level. That way the level can reach the
			// cap itself.
			int bonusChance = dropLv * (100 + _PlayerModel.PlayerStats.GetStatsValue(StatsType.ItemDropRarity_Percent)) / 10;
			if (UnityEngine.Random.Range(0, 100000) < bonusChance)
			{
				skillLevel++;
			}
			return new SkillStone(itemConfig, skillLevel);
		}
		case ItemType.SupportGem:
		{
			// Support gem type steps up with drop level: 1 below 20, 2 from 20 and 3 from 50.
			int supportGemsType = 1;
			if (dropLv >= 50)
			{
				supportGemsType = 3;
			}
			else if (dropLv >= 20)
			{
				supportGemsType = 2;
			}
			return new SupportGem(supportGemsType);
		}
		case ItemType.CraftCurrency:
		case ItemType.CraftFragment:
			return new CraftMaterial(itemConfig);
		case ItemType.Egg:
		{
			Egg egg = new Egg(itemConfig);
			// PetSystem initialises the egg before it is returned.
			this.GetSystem<PetSystem>().InitEgg(egg);
			return egg;
		}
		case ItemType.Pet:
		{
			PetConfigSO petConfigSO = itemConfig as PetConfigSO;
			UnitConfigSO unitConfig = this.GetSystem<BattleManageSystem>().GetUnitConfig(petConfigSO.UnitId);
			return new Pet(petConfigSO, unitConfig);
		}
		case ItemType.Litter:
			return new Litter(itemConfig, amount);
		case ItemType.Ticket:
		{
			MassarceTicket massarceTicket = new MassarceTicket(itemConfig);
			// Random.Range(0, 5) picks one of the first five MonsterType values. The enemy level
			// is dropLv-2 to dropLv+2, with a floor of 1.
			massarceTicket.MonsterType = (MonsterType)UnityEngine.Random.Range(0, 5);
			massarceTicket.EnemyLevel = dropLv + UnityEngine.Random.Range(-2, 3);
			if (massarceTicket.EnemyLevel < 1)
			{
				massarceTicket.EnemyLevel = 1;
			}
			return massarceTicket;
		}
		default:
			return null;
		}
	}
	/// <summary>
	/// Price is (tier*10+6), times ceil(2 to the power of the quality's integer value), times a
	/// random 90 to 109 percent, with integer division at the end. Example: tier 2 and quality
	/// value 1 with a roll of 100 give 26*2*100/100 = 52.
	/// </summary>
	public int GenEquipmentPrice(Equipment equipment)
	{
		return (equipment.GetTier() * 10 + 6) * Mathf.CeilToInt(Mathf.Pow(2f, (float)equipment.GetQuality())) * UnityEngine.Random.Range(90, 110) / 100;
	}
	/// <summary>
	/// Rolls tier, skill, primary stat, quality and affixes for equipment that is neither cloak nor
	/// potion. Legendary configs take a fixed path instead: tier 0, Legend quality, a generated
	/// legendary suffix and a level-10 extra skill, returning before any random roll.
	/// </summary>
	public void InitEquipStats(Equipment equipment, EquipmentConfigSO equipmentConfig, int dropLv, int extraRarity)
	{
		equipment.ItemID = equipmentConfig.ItemID;
		equipment.ItemName = equipmentConfig.ItemName;
		equipment.EquipmentType = equipmentConfig.EquipmentType;
		CraftSystem craftSystem = this.GetSystem<CraftSystem>();
		if (equipmentConfig.IsLegendary)
		{
			equipment.SetTier(0);
			equipment.SetQuality(QualityType.Legend);
			craftSystem.GenerateLegendarySuffix(equipment, equipmentConfig);
			if (equipmentConfig.ExtraSkillId != -1)
			{
				equipment.EquipmentSkill = new SkillInstance(equipmentConfig.ExtraSkillId, 10);
			}
			// A trinket always gets a random trinket skill. Because it is set after the extra
			// skill, it replaces that skill when both apply.
			if (equipment.EquipmentType == EquipmentType.Trinket)
			{
				int randomTrinketSkillId = GetRandomTrinketSkillId();
				equipment.EquipmentSkill = new SkillInstance(randomTrinketSkillId, 1 + equipment.GetTier() * 3, SkillType.TrinketSkill);
			}
			return;
		}
		// Tier cap is dropLv/15+1, at most 7, and the tier is rolled from cap-3 (not below 0) to
		// cap-1. Example: dropLv 60 gives cap 5 and tier 2, 3 or 4.
		int tierCap = dropLv / 15 + 1;
		tierCap = ((tierCap > 7) ? 7 : tierCap);
		int tier = UnityEngine.Random.Range((tierCap - 3 > 0) ? (tierCap - 3) : 0, tierCap);
		equipment.SetTier(tier);
		if (equipmentConfig.ExtraSkillId != -1)
		{
			// Skill level rises by 3 per tier, so tier 2 gives level 7.
			equipment.EquipmentSkill = new SkillInstance(equipmentConfig.ExtraSkillId, 1 + equipment.GetTier() * 3);
		}
		if (equipment.EquipmentType == EquipmentType.Trinket)
		{
			int randomTrinketSkillId = GetRandomTrinketSkillId();
			equipment.EquipmentSkill = new SkillInstance(randomTrinketSkillId, 1 + equipment.GetTier() * 3, SkillType.TrinketSkill);
		}
		if (equipmentConfig.PrimaryStatsID >= 0)
		{
			// The tier is passed in as the primary stat's level.
			equipment.PrimaryStats = new StatsEntry(GetStatsModifierConfig(equipmentConfig.PrimaryStatsID), equipment.GetTier());
		}
		// Quality thresholds are out of 1000 and scale with ItemDropRarity_Percent plus
		// extraRarity. With no bonus, rolls 0 to 49 are Epic (5%), 50 to 249 Rare (20%) and the
		// rest Normal. RefreshShop's extraRarity of 1900 makes the epic threshold 50*2000/100 =
		// 1000, so every roll is Epic.
		int epicThreshold = 50 * (100 + _PlayerModel.PlayerStats.GetStatsValue(StatsType.ItemDropRarity_Percent) + extraRarity) / 100;
		int rareThreshold = 250 * (100 + _PlayerModel.PlayerStats.GetStatsValue(StatsType.ItemDropRarity_Percent) + extraRarity) / 100;
		int qualityRoll = UnityEngine.Random.Range(0, 1000);
		if (qualityRoll < epicThreshold)
		{
			equipment.SetQuality(QualityType.Epic);
		}
		else if (qualityRoll < rareThreshold)
		{
			equipment.SetQuality(QualityType.Rare);
		}
		else
		{
			// Normal items get no affixes.
			equipment.SetQuality(QualityType.Normal);
			return;
		}
		if (equipmentConfig.PrefixStatsModifierID.Count > 0)
		{
			// When the config has a prefix pool, Rare items get 1 or 2 prefixes and Epic items
			// always get 2.
			int prefixCount = UnityEngine.Random.Range(1, 3);
			if (equipment.GetQuality() == QualityType.Epic)
			{
				prefixCount = 2;
			}
			for (int i = 0; i < prefixCount; i++)
			{
				craftSystem.AddPrefix(equipment, equipmentConfig);
			}
		}
		// Only Epic items get suffixes, 1 or 2 of them.
		if (equipmentConfig.SuffixStatsModifierID.Count > 0 && equipment.GetQuality() == QualityType.Epic)
		{
			int suffixCount = UnityEngine.Random.Range(1, 3);
			for (int j = 0; j < suffixCount; j++)
			{
				craftSystem.AddSuffix(equipment, equipmentConfig);
			}
		}
	}
	/// <summary>
	/// Picks evenly from the three trinket skills.
	/// </summary>
	public int GetRandomTrinketSkillId()
	{
		int[] trinketSkillIds = new int[3]
		{
			SkillDB.FireBall,
			SkillDB.HeavySlash,
			SkillDB.IceArrow
		};
		return trinketSkillIds[UnityEngine.Random.Range(0, trinketSkillIds.Length)];
	}
	/// <summary>
	/// Uses the item ID directly as the index into ItemDB.Items.
	/// </summary>
	public ItemConfigSO GetItemConfig(int itemID)
	{
		return this.GetModel<GameDBModel>().ItemDB.Items[itemID];
	}
	/// <summary>
	/// Items above tier 3 show the config's enhanced icon when it has one; all others use the
	/// normal icon. The potion-fill and drop sprites below follow the same rule.
	/// </summary>
	public Sprite GetItemSlotSprite(Item item)
	{
		ItemConfigSO itemConfig = GetItemConfig(item.ItemID);
		if (itemConfig == null)
		{
			return null;
		}
		if (itemConfig.Type == ItemType.Equipment)
		{
			EquipmentConfigSO equipmentConfigSO = itemConfig as EquipmentConfigSO;
			if ((item as Equipment).GetTier() > 3 && equipmentConfigSO.EnhanceItemIcon != null)
			{
				return equipmentConfigSO.EnhanceItemIcon;
			}
		}
		return itemConfig.ItemIcon;
	}
	public Sprite GetPotionFillSprite(Equipment potion)
	{
		ItemConfigSO itemConfig = GetItemConfig(potion.ItemID);
		if (itemConfig == null)
		{
			return null;
		}
		EquipmentConfigSO equipmentConfigSO = itemConfig as EquipmentConfigSO;
		if (potion.GetTier() > 3 && equipmentConfigSO.EnhanceOptionIcon != null)
		{
			return equipmentConfigSO.EnhanceOptionIcon;
		}
		return itemConfig.OptionIcon;
	}
	public Sprite GetItemDropSprite(Item item)
	{
		ItemConfigSO itemConfig = GetItemConfig(item.ItemID);
		if (itemConfig == null)
		{
			return null;
		}
		if (itemConfig.Type == ItemType.Equipment)
		{
			EquipmentConfigSO equipmentConfigSO = itemConfig as EquipmentConfigSO;
			if ((item as Equipment).GetTier() > 3 && equipmentConfigSO.EnhanceDropIcon != null)
			{
				return equipmentConfigSO.EnhanceDropIcon;
			}
		}
		return itemConfig.DropIcon;
	}
	/// <summary>
	/// Buys a shop slot into the first empty unlocked bag slot. The listed price is read first. The
	/// item's Price is then reset to its resale value, 1 or a freshly rolled equipment price, and
	/// the listed price is deducted. With no free slot nothing happens. This method does not check
	/// gold itself.
	/// </summary>
	public void BuyItem(InventorySlot slot)
	{
		HeroSaveData heroSaveData = _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx];
		Inventory inventory = heroSaveData.Inventory;
		int unlockedSlotCount = (heroSaveData.UnlockedExtraInventoryCount + 1) * 50;
		int i;
		for (i = 0; i < unlockedSlotCount; i++)
		{
			if (inventory.Slots[i].Item == null)
			{
				int price = slot.Item.Price;
				slot.Item.Price = 1;
				if (GetItemConfig(slot.Item.ItemID).Type == ItemType.Equipment)
				{
					slot.Item.Price = GenEquipmentPrice(slot.Item as Equipment);
				}
				// SwapItem moves the item and updates both ItemCounts.
				SwapItem(slot, inventory.Slots[i]);
				if (inventory.Slots[i].Item.ItemID == ItemDB.Egg)
				{
					this.GetSystem<QuestSystem>().TryCompleteMission(QuestType.BuyEgg);
				}
				// Negative amounts skip the gold-gain multiplier in ModifySharedCurrency, so the
				// full listed price is charged.
				ModifySharedCurrency(SharedCurrencyType.Gold, -price);
				break;
			}
		}
	}
	/// <summary>
	/// Asks for confirmation before selling, with a different message when the item has support
	/// gems socketed. The item and amount seen now are captured so that the confirm button sells
	/// only if the slot still holds exactly them.
	/// </summary>
	public void ConfirmSellItem(InventorySlot slot)
	{
		if (slot == null || slot.Item == null)
		{
			return;
		}
		Item expected = slot.Item;
		int expectedAmount = slot.Amount;
		if (IsItemHasSupportGem(slot))
		{
			SystemManager.instance.ModalWindow.ShowWindow("", new LocalizedString("GameInfoTable", "IsSellItemWithSupportGems").GetLocalizedString(slot.Item.Price), null, new LocalizedString("GameInfoTable", "ModalWindowYes").GetLocalizedString(), new LocalizedString("GameInfoTable", "ModalWindowNo").GetLocalizedString(), "", delegate
			{
				// If the slot changed while the dialog was open, nothing is sold, but the window
				// still closes.
				if (slot.Item == expected && slot.Amount == expectedAmount)
				{
					SellItem(slot);
				}
				SystemManager.instance.ModalWindow.ClosePanel();
			}, delegate
			{
				SystemManager.instance.ModalWindow.ClosePanel();
			});
		}
		else
		{
			SystemManager.instance.ModalWindow.ShowWindow("", new LocalizedString("GameInfoTable", "GetMonsyBySellItem").GetLocalizedString(slot.Item.Price), null, new LocalizedString("GameInfoTable", "ModalWindowYes").GetLocalizedString(), new LocalizedString("GameInfoTable", "ModalWindowNo").GetLocalizedString(), "", delegate
			{
				if (slot.Item == expected && slot.Amount == expectedAmount)
				{
					SellItem(slot);
				}
				SystemManager.instance.ModalWindow.ClosePanel();
			}, delegate
			{
				SystemManager.instance.ModalWindow.ClosePanel();
			});
		}
	}
	/// <summary>
	/// Sells a slot's whole stack for its Price and records a buyback entry. Locked slots, locked
	/// items, empty stacks and negative prices are refused.
	/// </summary>
	public void SellItem(InventorySlot slot)
	{
		if (slot == null || slot.IsLocked || slot.Item == null || slot.Item.IsLocked || slot.Amount <= 0 || slot.Item.Price < 0)
		{
			return;
		}
		// 卖币必须受额外金币获取影响，保证售卖回收金币与击杀获得金币口径一致
		int price = slot.Item.Price;
		// The buyback cost is the price after gold gain, limited to the room left under the
		// 999999999 gold cap. Example: a price of 200 at 150% gold gain gives 300, unless less
		// than 300 still fits.
		int gold = Mathf.Clamp(GetGoldGainAmount(price), 0, 999999999 - _GameCoreModel.GameSaveData.GetSharedCurrency(SharedCurrencyType.Gold));
		BuybackEntry entry = new BuybackEntry
		{
			Item = slot.Item,
			Amount = slot.Amount,
			Gold = gold
		};
		List<BuybackEntry> buybackItems = GetBuybackItems();
		// The newest entry goes to the front. Past 250 entries the oldest, at the end, is dropped.
		buybackItems.Insert(0, entry);
		if (buybackItems.Count > 250)
		{
			buybackItems.RemoveAt(buybackItems.Count - 1);
		}
		slot.Item = null;
		slot.Amount = 0;
		ModifyInventoryItemCount(slot.InventoryType, -1, slot.InventoryIdx);
		this.SendEvent(new InventorySlotModifyEvent(slot.InventoryType, slot.SlotIdx, 0, false));
		// ModifySharedCurrency applies the gold-gain multiplier to this positive amount.
		ModifySharedCurrency(SharedCurrencyType.Gold, price);
		this.SendEvent(default(BuybackChangedEvent));
	}
	/// <summary>
	/// Rebuilds the selected hero's shop: 20 random items at 11 times their price, plus one bonus
	/// item rolled with extraRarity 1900 at 33 times its price. Item level follows the hero's
	/// current level.
	/// </summary>
	public void RefreshShop()
	{
		HeroSaveData heroSaveData = _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx];
		heroSaveData.ShopItems.Clear();
		for (int i = 0; i < 20; i++)
		{
			int itemID = ItemDB.ShopItems[UnityEngine.Random.Range(0, ItemDB.ShopItems.Length)];
			Item item = GenerateItem(itemID, 1, heroSaveData.HeroLevel.CurLevel);
			item.Price *= 11;
			AddItem(item, 1, InventoryType.Shop);
		}
		int bonusItemID = ItemDB.ShopItems[UnityEngine.Random.Range(0, ItemDB.ShopItems.Length)];
		Item bonusItem = GenerateItem(bonusItemID, 1, heroSaveData.HeroLevel.CurLevel, 1900);
		bonusItem.Price *= 33;
		AddItem(bonusItem, 1, InventoryType.Shop);
	}
	/// <summary>
	/// Removes an amount of the item in slotIndex, taking from that slot first and then from other
	/// stacks of the same ID anywhere in the inventory. Example: asking for 15 with 10 here and 8
	/// elsewhere empties this slot and leaves 3 elsewhere. Any amount beyond what exists is
	/// ignored.
	/// </summary>
	public void ConsumeItem(int slotIndex, InventoryType inventoryType, int amount = 1)
	{
		Inventory inventory = GetInventory(inventoryType);
		// A ref into the slot array, passed on to ConsumeFromSlot.
		ref InventorySlot startSlot = ref inventory.Slots[slotIndex];
		if (startSlot.Item == null || startSlot.Amount <= 0 || amount <= 0)
		{
			return;
		}
		int remainingAmount = amount;
		// The ID is saved now because ConsumeFromSlot may clear the start slot's item.
		int itemID = startSlot.Item.ItemID;
		remainingAmount = ConsumeFromSlot(inventory, inventoryType, slotIndex, ref startSlot, remainingAmount);
		if (remainingAmount <= 0)
		{
			return;
		}
		for (int i = 0; i < inventory.Slots.Length && remainingAmount > 0; i++)
		{
			// Skips the start slot, which is already drained.
			if (!(i == slotIndex) && (inventory.Slots[i].Item?.ItemID == itemID))
			{
				remainingAmount = ConsumeFromSlot(inventory, inventoryType, i, ref inventory.Slots[i], remainingAmount);
			}
		}
	}
	/// <summary>
	/// Takes up to desiredAmount from one slot and returns how much is still wanted. An emptied
	/// slot is cleared, the item count drops and the slot's lock is released through
	/// ModifyLockedSlotIndex. A slot held by a selection is therefore freed once its item is used
	/// up.
	/// </summary>
	private int ConsumeFromSlot(Inventory inventory, InventoryType inventoryType, int index, ref InventorySlot slot, int desiredAmount)
	{
		int consumedAmount = Math.Min(desiredAmount, slot.Amount);
		slot.Amount -= consumedAmount;
		int result = desiredAmount - consumedAmount;
		if (slot.Amount <= 0)
		{
			slot.Amount = 0;
			slot.Item = null;
			ModifyInventoryItemCount(inventoryType, -1, slot.InventoryIdx);
			// A locked index of -1 means nothing gets locked, so only the unlock half runs.
			ModifyLockedSlotIndex(-1, index, InventoryType.Inventory, inventoryType);
		}
		if (consumedAmount > 0)
		{
			// No event is sent when nothing was taken.
			this.SendEvent(new InventorySlotModifyEvent(inventoryType, index, 0, false));
		}
		return result;
	}
	/// <summary>
	/// Locks one slot and unlocks another in one call, which moves a selection from slot to slot.
	/// An index of -1 or out of range skips that half. The two slots may be in different
	/// inventories.
	/// </summary>
	public void ModifyLockedSlotIndex(int lockedSlotIndex, int unlockedSlotIndex, InventoryType lockedInventoryType = InventoryType.Inventory, InventoryType unlockedInventoryType = InventoryType.Inventory)
	{
		Inventory inventory = GetInventory(lockedInventoryType);
		if (lockedSlotIndex >= 0 && lockedSlotIndex < inventory.Slots.Length)
		{
			inventory.Slots[lockedSlotIndex].IsLocked = true;
			this.SendEvent(new InventorySlotModifyEvent(lockedInventoryType, lockedSlotIndex, 0, false));
		}
		Inventory unlockedInventory = GetInventory(unlockedInventoryType);
		// Re-picking the slot that is already locked releases nothing, so it stays locked.
		if (unlockedSlotIndex >= 0 && unlockedSlotIndex < unlockedInventory.Slots.Length && (unlockedSlotIndex != lockedSlotIndex || unlockedInventoryType != lockedInventoryType))
		{
			unlockedInventory.Slots[unlockedSlotIndex].IsLocked = false;
			this.SendEvent(new InventorySlotModifyEvent(unlockedInventoryType, unlockedSlotIndex, 0, false));
		}
	}
	/// <summary>
	/// True when the stone repository has a reserved slot for this ID that is unlocked and can take
	/// itemAmount without going past 999999999. Only the first reserved slot is checked. Adding as
	/// long keeps the sum from overflowing near the cap.
	/// </summary>
	public bool IsItemCraftCurrency(int itemId, int itemAmount)
	{
		if (GetItemConfig(itemId) == null)
		{
			return false;
		}
		InventorySlot[] slots = GetInventory(InventoryType.StoneRepository).Slots;
		for (int i = 0; i < slots.Length; i++)
		{
			if (slots[i].ReqItemId != itemId)
			{
				continue;
			}
			if (slots[i].IsLocked || itemAmount <= 0 || slots[i].Amount + (long)itemAmount > 999999999L)
			{
				break;
			}
			return true;
		}
		return false;
	}
	/// <summary>
	/// Pet merge materials go to the stone repository on pickup; everything else goes to the bag.
	/// itemAmount does not affect the result.
	/// </summary>
	public InventoryType GetPickupInventoryType(int itemId, int itemAmount = 1)
	{
		ItemConfigSO itemConfig = GetItemConfig(itemId);
		if (itemConfig != null && PetCultivationRules.TryGetMergeMaterial(itemConfig.ItemName, out _, out _))
		{
			return InventoryType.StoneRepository;
		}
		return InventoryType.Inventory;
	}
	/// <summary>
	/// Decides where a chest-bound item really goes. Merge materials, and any ID with a reserved
	/// stone-repository slot, go to the stone repository; the rest go to the chest.
	/// </summary>
	public InventoryType GetRepositoryTarget(int itemId)
	{
		ItemConfigSO itemConfig = GetItemConfig(itemId);
		if (itemConfig != null && PetCultivationRules.TryGetMergeMaterial(itemConfig.ItemName, out _, out _))
		{
			return InventoryType.StoneRepository;
		}
		return Array.Exists(GetInventory(InventoryType.StoneRepository).Slots, (InventorySlot s) => s.ReqItemId == itemId) ? InventoryType.StoneRepository : InventoryType.Repository;
	}
	/// <summary>
	/// Capacity check that pairs with AddItem and uses the same routing. Merge materials check the
	/// currency cap and Litter always fits. Stone-repository items go through IsItemCraftCurrency.
	/// Other inventories compare the slots needed with the free slots.
	/// </summary>
	public bool CheckItemCanAddToInventory(int generateItemID, int itemAmount, InventoryType inventoryType)
	{
		if (inventoryType == InventoryType.Repository)
		{
			inventoryType = GetRepositoryTarget(generateItemID);
		}
		ItemConfigSO itemConfig = GetItemConfig(generateItemID);
		if (itemConfig != null && PetCultivationRules.TryGetMergeMaterial(itemConfig.ItemName, out PetMergeMaterialType materialType, out PetMergeMaterialTier materialTier))
		{
			// The long cast keeps the sum from overflowing before it is compared with the cap.
			return itemAmount >= 0 && (long)_GameCoreModel.GameSaveData.GetSharedCurrency(PetCultivationRules.GetMergeMaterialCurrencyType(materialType, materialTier)) + itemAmount <= 999999999;
		}
		Inventory inventory = GetInventory(inventoryType);
		if (inventory == null)
		{
			return false;
		}
		if (itemConfig != null && itemConfig.Type == ItemType.Litter)
		{
			return true;
		}
		if (inventoryType == InventoryType.StoneRepository)
		{
			return IsItemCraftCurrency(generateItemID, itemAmount);
		}
		// Slots still needed after partial stacks are topped up, computed by GetReqSlotForItem.
		int reqSlotForItem = GetReqSlotForItem(generateItemID, itemAmount, inventoryType);
		int slotCapacity = inventory.Slots.Length;
		int usedSlotCount = inventory.ItemCount;
		// The chest is judged by its current 80-slot page only, the same page AddItem fills.
		if (inventoryType == InventoryType.Repository)
		{
			slotCapacity = 80;
			usedSlotCount = GetRepositoryItemCount(_PlayerModel.CurRepositoryIdx);
		}
		if (inventoryType == InventoryType.Inventory)
		{
			// ItemCount covers the whole bag, while capacity is the unlocked slots. With 1 extra
			// page there are 100 slots, so 60 items leave room for 40 more slots.
			slotCapacity = (_GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].UnlockedExtraInventoryCount + 1) * 50;
		}
		return reqSlotForItem <= slotCapacity - usedSlotCount;
	}
	/// <summary>
	/// Reports how much of a stackable item fits in one go: the room left in the first partial
	/// stack, or a full stack if there is an empty slot. Returns false when there is neither. All
	/// bag slots are scanned, whether unlocked or not.
	/// </summary>
	public bool GetInventoryCurrencyAddAmount(int currencyId, ref int amount)
	{
		Inventory inventory = GetInventory(InventoryType.Inventory);
		ItemConfigSO itemConfig = GetItemConfig(currencyId);
		for (int i = 0; i < inventory.Slots.Length; i++)
		{
			if (inventory.Slots[i].Item != null && inventory.Slots[i].Item.ItemID == currencyId && inventory.Slots[i].Amount < itemConfig.MaxStackSize)
			{
				amount = itemConfig.MaxStackSize - inventory.Slots[i].Amount;
				return true;
			}
		}
		for (int j = 0; j < inventory.Slots.Length; j++)
		{
			if (inventory.Slots[j].Item == null)
			{
				amount = itemConfig.MaxStackSize;
				return true;
			}
		}
		return false;
	}
	/// <summary>
	/// Removes up to removeAmount from one slot. Taking all of it or more clears the slot and
	/// lowers the item count, using inventory index 0.
	/// </summary>
	public void TakeSlotItem(InventorySlot slot, int removeAmount)
	{
		if (slot.Amount > removeAmount)
		{
			slot.Amount -= removeAmount;
		}
		else
		{
			slot.Amount = 0;
			slot.Item = null;
			ModifyInventoryItemCount(slot.InventoryType, -1, 0);
		}
		this.SendEvent(new InventorySlotModifyEvent(slot.InventoryType, slot.SlotIdx, 0, false));
	}
	/// <summary>
	/// Counts the filled slots on one 80-slot chest page; page 1 is slots 80 to 159.
	/// </summary>
	public int GetRepositoryItemCount(int curRepositoryIdx)
	{
		InventorySlot[] slots = _GameCoreModel.GameSaveData.Chest.Slots;
		int itemCount = 0;
		for (int i = curRepositoryIdx * 80; i < curRepositoryIdx * 80 + 80; i++)
		{
			if (slots[i].Item != null)
			{
				itemCount++;
			}
		}
		return itemCount;
	}
	/// <summary>
	/// Counts the filled slots on one 50-slot bag page.
	/// </summary>
	public int GetInventoryItemCount(int curInventoryIdx)
	{
		InventorySlot[] slots = GetInventory(InventoryType.Inventory).Slots;
		int itemCount = 0;
		for (int i = curInventoryIdx * 50; i < curInventoryIdx * 50 + 50; i++)
		{
			if (slots[i].Item != null)
			{
				itemCount++;
			}
		}
		return itemCount;
	}
	/// <summary>
	/// When gold is short it sends GoldNotEnoughEvent. It never spends anything.
	/// </summary>
	public bool CheckGoldIsEnough(int price)
	{
		if (_GameCoreModel.GameSaveData.GetSharedCurrency(SharedCurrencyType.Gold) < price)
		{
			this.SendEvent(default(GoldNotEnoughEvent));
			return false;
		}
		return true;
	}
	/// <summary>
	/// Central currency change. Positive gold is multiplied by GoldGain_Percent and, during battle,
	/// triggers GetGold buffs. Experience, soul points and common talent points update their own
	/// stores and return. Every other currency lives in SharedCurrencyDict, kept between 0 and
	/// 999999999.
	/// </summary>
	public void ModifySharedCurrency(SharedCurrencyType sharedCurrencyType, int amount)
	{
		HeroSaveData heroSaveData = _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx];
		if (sharedCurrencyType == SharedCurrencyType.Gold && amount > 0)
		{
			amount = GetGoldGainAmount(amount);
			if (GameCore.GameState.Value == GameStates.Battle)
			{
				BattleUnit playerUnit = this.GetSystem<BattleManageSystem>().GetPlayerUnit();
				this.GetSystem<BuffSystem>().TriggerBuffEvent(playerUnit, playerUnit, EventBuffTriggerType.GetGold);
			}
		}
		if (sharedCurrencyType == SharedCurrencyType.Experience)
		{
			heroSaveData.HeroLevel.AddExp(amount);
			this.SendEvent(new PlayerResourceModifyEvent(ResourceType.EXP));
			return;
		}
		if (sharedCurrencyType == SharedCurrencyType.SoulPoint)
		{
			heroSaveData.AcquiredSoulPoints += amount;
			_PlayerModel.PlayerStats.GetStat(StatsType.SoulPoint).BaseValue += amount;
			this.SendEvent(new PlayerResourceModifyEvent(ResourceType.SoulPoint));
			return;
		}
		if (sharedCurrencyType == SharedCurrencyType.CommonTalentPoints)
		{
			// Talent points ignore amount. Each call grants exactly one point, up to 21 extra
			// points in total.
			if (heroSaveData.ExtraTalentPoints >= 21)
			{
				return;
			}
			heroSaveData.ExtraTalentPoints++;
			this.GetSystem<TalentTreeSystem>().AddTalentPoints(1, TalentTreeType.common);
			return;
		}
		// A missing currency starts at 0 before the change.
		if (!_GameCoreModel.GameSaveData.SharedCurrencyDict.ContainsKey(sharedCurrencyType))
		{
			_GameCoreModel.GameSaveData.SharedCurrencyDict.Add(sharedCurrencyType, 0);
		}
		_GameCoreModel.GameSaveData.SharedCurrencyDict[sharedCurrencyType] = Mathf.Clamp(_GameCoreModel.GameSaveData.SharedCurrencyDict[sharedCurrencyType] + amount, 0, 999999999);
		// The gold achievement is checked after every change to a dictionary currency, not only
		// gold.
		if (_GameCoreModel.GameSaveData.GetSharedCurrency(SharedCurrencyType.Gold) > 100000000)
		{
			SystemManager.instance.steamAchievement.SetAchievementUnlock(Achievement.ACHIEVEMENT_GOLD_MORE_THAN_1E);
		}
		this.SendEvent(new SharedCurrencyModifyEvent(sharedCurrencyType));
	}
	/// <summary>
	/// Looks the config's ID up in the per-equipment-type collection of legendary IDs already
	/// obtained.
	/// </summary>
	public bool IsLegendGuideItemUnlock(EquipmentConfigSO equipmentConfig)
	{
		return _GameCoreModel.GameSaveData.UnlockedLegengGuideItemTypeIdsDict[equipmentConfig.EquipmentType].Contains(equipmentConfig.ItemID);
	}
	public void UnlockGuideItem(EquipmentConfigSO equipmentConfig)
	{
		if (!IsLegendGuideItemUnlock(equipmentConfig))
		{
			_GameCoreModel.GameSaveData.UnlockedLegengGuideItemTypeIdsDict[equipmentConfig.EquipmentType].Add(equipmentConfig.ItemID);
		}
	}
	public StatsModifierConfigSO GetStatsModifierConfig(int statsModifierId)
	{
		return this.GetModel<GameDBModel>().StatsModifierDB.StatsModifiers[statsModifierId];
	}
	/// <summary>
	/// Only unlocked equipment above Normal quality can be broken down. It yields one fragment
	/// chosen by quality, and only if that fragment fits the target inventory. The outputs are set
	/// before the capacity check, so they hold values even when false is returned for lack of
	/// space.
	/// </summary>
	public bool CanDecomposeItem(Item itemToDecompose, ref int generateItemId, ref int generateAmount, InventoryType inventoryType = InventoryType.Inventory)
	{
		if (GetItemConfig(itemToDecompose.ItemID).Type != ItemType.Equipment || ((Equipment)itemToDecompose).Quality <= QualityType.Normal || itemToDecompose.IsLocked)
		{
			return false;
		}
		generateItemId = CraftSystem.Quality2FragmentDict[((Equipment)itemToDecompose).Quality];
		generateAmount = 1;
		if (!CheckItemCanAddToInventory(generateItemId, generateAmount, inventoryType))
		{
			return false;
		}
		return true;
	}
	/// <summary>
	/// The level requirement is 1 + tier*12, minus the player's EquipmentLevelReqReduction and any
	/// matching modifiers in the item's own suffixes, kept within 1 to 100. Example: tier 3 with a
	/// reduction of 5 needs level 32.
	/// </summary>
	public int GetEquipmentLevelRequirement(Equipment equipment)
	{
		ModifiableInt levelReduction = new ModifiableInt(_PlayerModel.PlayerStats.GetStatsValue(StatsType.EquipmentLevelReqReduction));
		List<StatsEntry> suffixStatsEntries = equipment.GetSuffixStatsEntries();
		if (suffixStatsEntries != null && suffixStatsEntries.Count > 0)
		{
			for (int i = 0; i < suffixStatsEntries.Count; i++)
			{
				for (int j = 0; j < suffixStatsEntries[i].StatsModifiers.Count; j++)
				{
					if (suffixStatsEntries[i].StatsModifiers[j].AttributeType == StatsType.EquipmentLevelReqReduction)
					{
						levelReduction.AddModifier(suffixStatsEntries[i].StatsModifiers[j]);
					}
				}
			}
		}
		return Mathf.Clamp(1 + equipment.GetTier() * 12 - levelReduction.ModifiedValue, 1, 100);
	}
	/// <summary>
	/// The requirement is skillLevel*4-3 minus SkillLevelReqReduction, kept within 1 to 100. Level
	/// 5 needs 17.
	/// </summary>
	public int GetSkillStoneLevelRequirement(int skillLevel)
	{
		return Mathf.Clamp(skillLevel * 4 - 3 - _PlayerModel.PlayerStats.GetStatsValue(StatsType.SkillLevelReqReduction), 1, 100);
	}
	/// <summary>
	/// Returns the config's attribute requirements raised by 11 per tier, then cut by
	/// EquipmentStatsReq_Percent from both the player and the item's own suffixes.
	/// </summary>
	public AttributeRequirement[] GetEquipmentAttributeRequirements(EquipmentConfigSO equipmentConfig, Equipment equipment)
	{
		AttributeRequirement[] requirements = (equipmentConfig.AttributeRequirements.Clone() as AttributeRequirement[]);
		ModifiableInt reqReduction = new ModifiableInt(_PlayerModel.PlayerStats.GetStatsValue(StatsType.EquipmentStatsReq_Percent));
		List<StatsEntry> suffixStatsEntries = equipment.GetSuffixStatsEntries();
		if (suffixStatsEntries != null && suffixStatsEntries.Count > 0)
		{
			for (int i = 0; i < suffixStatsEntries.Count; i++)
			{
				for (int j = 0; j < suffixStatsEntries[i].StatsModifiers.Count; j++)
				{
					if (suffixStatsEntries[i].StatsModifiers[j].AttributeType == StatsType.EquipmentStatsReq_Percent)
					{
						reqReduction.AddModifier(suffixStatsEntries[i].StatsModifiers[j]);
					}
				}
			}
		}
		for (int k = 0; k < requirements.Length; k++)
		{
			// Example: a base of 20 at tier 2 becomes 42. With a 25% reduction that is 42*75/100 =
			// 31.5, which Mathf.RoundToInt rounds to 32. A reduction above 100% would give a
			// negative value, which is raised to 0.
			int requiredValue = Mathf.RoundToInt(requirements[k].RequiredValue + 11 * equipment.GetTier());
			requiredValue = Mathf.RoundToInt(requiredValue * (100 - reqReduction.ModifiedValue) / 100f);
			if (requiredValue < 0)
			{
				requiredValue = 0;
			}
			requirements[k].RequiredValue = requiredValue;
		}
		return requirements;
	}
	/// <summary>
	/// Each requirement is multiplied by the skill level, capped at 18, and reduced by
	/// SkillStatsReq_Percent. Example: a base of 4 at level 5 with no reduction needs 20; at level
	/// 25 it needs 72.
	/// </summary>
	public AttributeRequirement[] GetSkillStoneAttributeRequirements(SkillConfigSO skillConfig, int skillLevel)
	{
		int cappedLevel = skillLevel > 18 ? 18 : skillLevel;
		AttributeRequirement[] requirements = skillConfig.AttributeRequirements.Clone() as AttributeRequirement[];
		for (int i = 0; i < requirements.Length; i++)
		{
			requirements[i].RequiredValue = Mathf.RoundToInt((float)cappedLevel * requirements[i].RequiredValue * (100 - _PlayerModel.PlayerStats.GetStatsValue(StatsType.SkillStatsReq_Percent)) / 100f);
		}
		return requirements;
	}
	/// <summary>
	/// Only Strength, Dexterity and Intelligence are checked; any other attribute type passes.
	/// </summary>
	public bool IsMeetAttributeRequirements(AttributeRequirement[] attributeRequirements)
	{
		for (int i = 0; i < attributeRequirements.Length; i++)
		{
			if (attributeRequirements[i].AttributeType == AttributeType.Strength && attributeRequirements[i].RequiredValue > _PlayerModel.PlayerStats.GetStatsValue(StatsType.Strength))
			{
				return false;
			}
			if (attributeRequirements[i].AttributeType == AttributeType.Dexterity && attributeRequirements[i].RequiredValue > _PlayerModel.PlayerStats.GetStatsValue(StatsType.Dexterity))
			{
				return false;
			}
			if (attributeRequirements[i].AttributeType == AttributeType.Intelligence && attributeRequirements[i].RequiredValue > _PlayerModel.PlayerStats.GetStatsValue(StatsType.Intelligence))
			{
				return false;
			}
		}
		return true;
	}
	/// <summary>
	/// Returns the value for the support-gem inventory at inventoryIdx, using the same index scheme
	/// as GetInventory. It returns -2 when nothing applies, such as an empty offhand or an empty
	/// skill slot.
	/// </summary>
	public int GetSkillStoneLevel(int inventoryIdx)
	{
		int result = -2;
		if (inventoryIdx == 10)
		{
			result = GetDefaultSkillLevel();
		}
		else if (inventoryIdx == 11)
		{
			InventorySlot inventorySlot = GetInventory(InventoryType.Equipment).Slots[0];
			if (inventorySlot.Item == null)
			{
				result = GetDefaultSkillLevel();
			}
			else
			{
				result = GetEquipmentSkillSupportGemSlotsCount(inventorySlot.Item as Equipment);
			}
		}
		else if (inventoryIdx == 12)
		{
			InventorySlot offhandSlot = GetInventory(InventoryType.Equipment).Slots[1];
			if (offhandSlot.Item != null)
			{
				result = GetEquipmentSkillSupportGemSlotsCount(offhandSlot.Item as Equipment);
			}
		}
		else if (IsPetSkillInventory(inventoryIdx))
		{
			if (inventoryIdx < 15)
			{
				// Pet indexes 13 and 14 step once per 15 pet levels, and 15 to 17 once per 20, all
				// capped at 3. A level-45 pet gives 3 and 2.
				result = Mathf.Clamp(_PlayerModel.CurrentObservePet.Level.CurLevel / 15, 0, 3);
			}
			else
			{
				result = Mathf.Clamp(_PlayerModel.CurrentObservePet.Level.CurLevel / 20, 0, 3);
			}
		}
		else if (inventoryIdx == 18)
		{
			result = GetEquipmentSkillSupportGemSlotsCount(_PlayerModel.Trinket);
		}
		else if (GetInventory(InventoryType.SkillEquip).Slots[inventoryIdx].Item != null)
		{
			result = ((SkillStone)GetInventory(InventoryType.SkillEquip).Slots[inventoryIdx].Item).SkillStoneLevel;
		}
		return result;
	}
	/// <summary>
	/// Hero level divided by 20, capped at 3, so level 45 gives 2.
	/// </summary>
	public int GetDefaultSkillLevel()
	{
		return Mathf.Clamp(_GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].HeroLevel.CurLevel / 20, 0, 3);
	}
	/// <summary>
	/// Legendary gear gets 3. Other gear gets one for each tier threshold of 2, 4 and 6 it reaches,
	/// so tier 5 gives 2 and tier 1 gives 0.
	/// </summary>
	public int GetEquipmentSkillSupportGemSlotsCount(Equipment equipment)
	{
		if (equipment.GetQuality() == QualityType.Legend)
		{
			return 3;
		}
		int tier = equipment.GetTier();
		int slotCount = 0;
		if (tier >= 2)
		{
			slotCount++;
		}
		if (tier >= 4)
		{
			slotCount++;
		}
		if (tier >= 6)
		{
			slotCount++;
		}
		return slotCount;
	}
	/// <summary>
	/// Puts a tier-0 HP potion in potion slot 0 and an MP potion in slot 1, overwriting whatever
	/// was there and leaving ItemCount untouched.
	/// </summary>
	public void InitPotions()
	{
		Inventory inventory = GetInventory(InventoryType.Potion);
		Potion potion = new Potion(GetItemConfig(ItemDB.HpPotion) as PotionConfigSO, 0);
		inventory.Slots[0].Item = potion;
		inventory.Slots[0].Amount = 1;
		Potion mpPotion = new Potion(GetItemConfig(ItemDB.MpPotion) as PotionConfigSO, 0);
		inventory.Slots[1].Item = mpPotion;
		inventory.Slots[1].Amount = 1;
	}
	/// <summary>
	/// Support-gem inventory indexes 13 to 17 belong to pet skills.
	/// </summary>
	public bool IsPetSkillInventory(int currentInventoryIdx)
	{
		return currentInventoryIdx >= 13 && currentInventoryIdx <= 17;
	}
	/// <summary>
	/// Returns Weapon_None for an empty main hand. Unlike IsPlayerWearWeapon, this does not check
	/// whether the slot is available.
	/// </summary>
	public EquipmentType GetPlayerWeaponType()
	{
		Item item = GetInventory(InventoryType.Equipment).Slots[0].Item;
		if (item == null)
		{
			return EquipmentType.Weapon_None;
		}
		return (item as Equipment).EquipmentType;
	}
	/// <summary>
	/// True if the offhand (when filled and available) or the available main hand has this type. An
	/// empty or disabled main hand always gives false.
	/// </summary>
	public bool IsPlayerWearWeapon(EquipmentType weaponType)
	{
		InventorySlot inventorySlot = GetInventory(InventoryType.Equipment).Slots[0];
		Item item = inventorySlot.Item;
		if (item == null || !inventorySlot.IsAvaliable)
		{
			return false;
		}
		InventorySlot offhandSlot = GetInventory(InventoryType.Equipment).Slots[1];
		Item offhandItem = offhandSlot.Item;
		if (offhandItem != null && offhandSlot.IsAvaliable && (offhandItem as Equipment).EquipmentType == weaponType)
		{
			return true;
		}
		return (item as Equipment).EquipmentType == weaponType;
	}
	/// <summary>
	/// Builds the set of weapon-based stat conditions that the equipped hands meet. With no usable
	/// main hand only NoWeapon is returned. An offhand weapon adds DualWield plus its own weapon
	/// conditions, and a shield adds EquipShield.
	/// </summary>
	public HashSet<StatsConditionType> GetPlayerWeaponConditions()
	{
		HashSet<StatsConditionType> conditions = new HashSet<StatsConditionType>();
		InventorySlot inventorySlot = GetInventory(InventoryType.Equipment).Slots[0];
		InventorySlot offhandSlot = GetInventory(InventoryType.Equipment).Slots[1];
		Item item = inventorySlot.Item;
		Item offhandItem = offhandSlot.Item;
		if (item == null || !inventorySlot.IsAvaliable)
		{
			conditions.Add(StatsConditionType.NoWeapon);
			return conditions;
		}
		EquipmentType equipmentType = (item as Equipment).EquipmentType;
		EquipmentType offhandEquipmentType = EquipmentType.Weapon_None;
		if (offhandItem != null && offhandSlot.IsAvaliable)
		{
			offhandEquipmentType = (offhandItem as Equipment).EquipmentType;
		}
		// The single one-handed weapon condition applies only when the offhand slot holds no item
		// at all, not even a disabled one.
		if (IsSingleHandWeapon(equipmentType) && offhandItem == null)
		{
			conditions.Add(StatsConditionType.EquipOneSHWeapon);
		}
		switch (equipmentType)
		{
		case EquipmentType.Weapon_GiantSword:
			conditions.Add(StatsConditionType.EquipGiantSword);
			conditions.Add(StatsConditionType.EquipTwoHandWeapon);
			break;
		case EquipmentType.Weapon_Bow:
			conditions.Add(StatsConditionType.EquipBow);
			conditions.Add(StatsConditionType.EquipTwoHandWeapon);
			break;
		case EquipmentType.Weapon_Spear:
			conditions.Add(StatsConditionType.EquipSpear);
			conditions.Add(StatsConditionType.EquipTwoHandWeapon);
			break;
		case EquipmentType.Weapon_Crossbow:
			conditions.Add(StatsConditionType.EquipCrossbow);
			conditions.Add(StatsConditionType.EquipSingleHandWeapon);
			break;
		case EquipmentType.Weapon_Dagger:
			conditions.Add(StatsConditionType.EquipDagger);
			conditions.Add(StatsConditionType.EquipSingleHandWeapon);
			break;
		case EquipmentType.Weapon_Flail:
			conditions.Add(StatsConditionType.EquipFlail);
			conditions.Add(StatsConditionType.EquipSingleHandWeapon);
			break;
		case EquipmentType.Weapon_Wand:
			conditions.Add(StatsConditionType.EquipWand);
			conditions.Add(StatsConditionType.EquipSingleHandWeapon);
			break;
		case EquipmentType.Weapon_Staff:
			conditions.Add(StatsConditionType.EquipStaff);
			conditions.Add(StatsConditionType.EquipTwoHandWeapon);
			break;
		case EquipmentType.Weapon_Hammer:
			conditions.Add(StatsConditionType.EquipHammer);
			conditions.Add(StatsConditionType.EquipTwoHandWeapon);
			break;
		case EquipmentType.Weapon_Sword:
			conditions.Add(StatsConditionType.EquipSword);
			conditions.Add(StatsConditionType.EquipSingleHandWeapon);
			break;
		// Giant crossbows share the EquipCrossbow condition with crossbows.
		case EquipmentType.Weapon_GiantCrossbow:
			conditions.Add(StatsConditionType.EquipCrossbow);
			conditions.Add(StatsConditionType.EquipTwoHandWeapon);
			break;
		case EquipmentType.Weapon_Stick:
			conditions.Add(StatsConditionType.EquipStick);
			conditions.Add(StatsConditionType.EquipTwoHandWeapon);
			break;
		}
		switch (offhandEquipmentType)
		{
		case EquipmentType.Weapon_GiantSword:
			conditions.Add(StatsConditionType.EquipGiantSword);
			conditions.Add(StatsConditionType.EquipTwoHandWeapon);
			conditions.Add(StatsConditionType.DualWield);
			break;
		case EquipmentType.Weapon_Crossbow:
			conditions.Add(StatsConditionType.EquipCrossbow);
			conditions.Add(StatsConditionType.EquipSingleHandWeapon);
			conditions.Add(StatsConditionType.DualWield);
			break;
		case EquipmentType.Weapon_Spear:
			conditions.Add(StatsConditionType.EquipSpear);
			conditions.Add(StatsConditionType.EquipTwoHandWeapon);
			conditions.Add(StatsConditionType.DualWield);
			break;
		case EquipmentType.Weapon_Dagger:
			conditions.Add(StatsConditionType.EquipDagger);
			conditions.Add(StatsConditionType.EquipSingleHandWeapon);
			conditions.Add(StatsConditionType.DualWield);
			break;
		case EquipmentType.Weapon_Flail:
			conditions.Add(StatsConditionType.EquipFlail);
			conditions.Add(StatsConditionType.EquipSingleHandWeapon);
			conditions.Add(StatsConditionType.DualWield);
			break;
		case EquipmentType.Weapon_Hammer:
			conditions.Add(StatsConditionType.EquipHammer);
			conditions.Add(StatsConditionType.EquipTwoHandWeapon);
			conditions.Add(StatsConditionType.DualWield);
			break;
		case EquipmentType.Weapon_Sword:
			conditions.Add(StatsConditionType.EquipSword);
			conditions.Add(StatsConditionType.EquipSingleHandWeapon);
			conditions.Add(StatsConditionType.DualWield);
			break;
		case EquipmentType.Weapon_Stick:
			conditions.Add(StatsConditionType.EquipStick);
			conditions.Add(StatsConditionType.EquipTwoHandWeapon);
			conditions.Add(StatsConditionType.DualWield);
			break;
		case EquipmentType.Offhand_Shield:
			conditions.Add(StatsConditionType.EquipShield);
			break;
		}
		return conditions;
	}
	/// <summary>
	/// Finds the first slot holding the material, searching the bag before the stone repository.
	/// Litter lives in currency, so it has no slot.
	/// </summary>
	public InventorySlot GetMaterialSlotIndex(int materialId)
	{
		ItemConfigSO itemConfig = GetItemConfig(materialId);
		if (itemConfig != null && itemConfig.Type == ItemType.Litter)
		{
			return null;
		}
		InventorySlot[] slots = this.GetSystem<ItemManageSystem>().GetInventory(InventoryType.Inventory).Slots;
		foreach (InventorySlot inventorySlot in slots)
		{
			if (inventorySlot.Item != null && inventorySlot.Item.ItemID == materialId)
			{
				return inventorySlot;
			}
		}
		slots = this.GetSystem<ItemManageSystem>().GetInventory(InventoryType.StoneRepository).Slots;
		foreach (InventorySlot repositorySlot in slots)
		{
			if (repositorySlot.Item != null && repositorySlot.Item.ItemID == materialId)
			{
				return repositorySlot;
			}
		}
		return null;
	}
	/// <summary>
	/// Puts every condition-based stat group back after an equipment change. It then recalculates
	/// special effects, equipped skills, transfer stats, soul effects and pets. It must follow a
	/// matching RemoveAllEquipStats, or the groups are applied twice.
	/// </summary>
	public void AddAllEquipStats()
	{
		HashSet<StatsConditionType> playerWeaponConditions = GetPlayerWeaponConditions();
		BattleManageSystem battleSystem = this.GetSystem<BattleManageSystem>();
		foreach (StatsConditionType item in playerWeaponConditions)
		{
			battleSystem.AddConditionStats(item);
		}
		if (this.GetSystem<PetSystem>().IsPetOnField())
		{
			battleSystem.AddConditionStats(StatsConditionType.PetOnField);
		}
		else
		{
			battleSystem.AddConditionStats(StatsConditionType.NoPet);
		}
		// PerEpic adds one layer per available Epic item in the equipment slots.
		if (_PlayerModel.PlayerStats.ConditionStatsDict.ContainsKey(StatsConditionType.PerEpic) && GetEpicEquipAmount() > 0)
		{
			for (int i = 0; i < _PlayerModel.PlayerStats.ConditionStatsDict[StatsConditionType.PerEpic].Count; i++)
			{
				_PlayerModel.PlayerStats.ConditionStatsDict[StatsConditionType.PerEpic][i].Layer = GetEpicEquipAmount();
			}
			battleSystem.AddConditionStats(StatsConditionType.PerEpic);
		}
		// Attribute-scaled groups add one layer per 5 points, so 37 Strength gives 7 layers. A
		// group is skipped if it is already recorded as added.
		if (_PlayerModel.PlayerStats.ConditionStatsDict.ContainsKey(StatsConditionType.PerStr) && !_PlayerModel.AddedConditionStats.Contains(StatsConditionType.PerStr))
		{
			for (int j = 0; j < _PlayerModel.PlayerStats.ConditionStatsDict[StatsConditionType.PerStr].Count; j++)
			{
				_PlayerModel.PlayerStats.ConditionStatsDict[StatsConditionType.PerStr][j].Layer = _PlayerModel.PlayerStats.GetStatsValue(StatsType.Strength) / 5;
			}
			battleSystem.AddConditionStats(StatsConditionType.PerStr);
		}
		if (_PlayerModel.PlayerStats.ConditionStatsDict.ContainsKey(StatsConditionType.PerInt) && !_PlayerModel.AddedConditionStats.Contains(StatsConditionType.PerInt))
		{
			for (int k = 0; k < _PlayerModel.PlayerStats.ConditionStatsDict[StatsConditionType.PerInt].Count; k++)
			{
				_PlayerModel.PlayerStats.ConditionStatsDict[StatsConditionType.PerInt][k].Layer = _PlayerModel.PlayerStats.GetStatsValue(StatsType.Intelligence) / 5;
			}
			battleSystem.AddConditionStats(StatsConditionType.PerInt);
		}
		if (_PlayerModel.PlayerStats.ConditionStatsDict.ContainsKey(StatsConditionType.PerDex) && !_PlayerModel.AddedConditionStats.Contains(StatsConditionType.PerDex))
		{
			for (int l = 0; l < _PlayerModel.PlayerStats.ConditionStatsDict[StatsConditionType.PerDex].Count; l++)
			{
				_PlayerModel.PlayerStats.ConditionStatsDict[StatsConditionType.PerDex][l].Layer = _PlayerModel.PlayerStats.GetStatsValue(StatsType.Dexterity) / 5;
			}
			battleSystem.AddConditionStats(StatsConditionType.PerDex);
		}
		_PlayerModel.PlayerStats.CalAllSpecialEffects(playerWeaponConditions.Contains(StatsConditionType.NoWeapon));
		SkillSystem skillSystem = this.GetSystem<SkillSystem>();
		skillSystem.UpdateEquipedSkill();
		// Turns part of dodge into deflection and part of MP into shield, using GetTransferStats.
		CalTransferStats(StatsType.DodgeToDeflect_Percent);
		CalTransferStats(StatsType.MpAddShield_Percent);
		skillSystem.CalAllActiveSkillSoulEffects();
		this.GetSystem<PetSystem>().UpdateEquippedPet();
		this.SendEvent(default(PlayerStatsModifyEvent));
	}
	/// <summary>
	/// Counts the available Epic items in the equipment slots; disabled slots do not count.
	/// </summary>
	public int GetEpicEquipAmount()
	{
		InventorySlot[] slots = GetInventory(InventoryType.Equipment).Slots;
		int epicCount = 0;
		for (int i = 0; i < slots.Length; i++)
		{
			if (slots[i].IsAvaliable && slots[i].Item != null && (slots[i].Item as Equipment).GetQuality() == QualityType.Epic)
			{
				epicCount++;
			}
		}
		return epicCount;
	}
	public void CalTransferStats(StatsType statsType)
	{
		PlayerStats playerStats = this.GetSystem<InfoSystem>().GetPlayerStats();
		playerStats.CalTransferStats(statsType, GetTransferStats(statsType));
	}
	/// <summary>
	/// For DodgeToDeflect, the current dodge rate times the DodgeToDeflect percentage becomes
	/// DeflectionRate. For MpAddShield, MaxMP times the percentage times 0.01 becomes MaxShield,
	/// worked out in SuperNumber and clamped to int. Other stat types give null.
	/// </summary>
	public StatsModifier GetTransferStats(StatsType statsType)
	{
		PlayerStats playerStats = this.GetSystem<InfoSystem>().GetPlayerStats();
		if (statsType == StatsType.DodgeToDeflect_Percent)
		{
			float dodgeRate = this.GetSystem<BattleManageSystem>().CalculateCurrentDodgeRate(playerStats.GetStatsValue(StatsType.DodgeValue), _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].HeroLevel.CurLevel);
			return new StatsModifier(StatsType.DeflectionRate_Percent, dodgeRate * (float)playerStats.GetStatsValue(StatsType.DodgeToDeflect_Percent));
		}
		if (statsType == StatsType.MpAddShield_Percent)
		{
			return new StatsModifier(StatsType.MaxShield, (float)(playerStats.MaxMP * (SuperNumber)playerStats.GetStatsValue(StatsType.MpAddShield_Percent) * (SuperNumber)0.01f).ToIntClamped());
		}
		return null;
	}
	/// <summary>
	/// Counterpart of AddAllEquipStats. It removes the same groups, based on the current equipment,
	/// so it must run before that equipment changes. The attribute groups are removed whenever they
	/// are defined, without checking whether they were added.
	/// </summary>
	public void RemoveAllEquipStats()
	{
		foreach (StatsConditionType item in GetPlayerWeaponConditions())
		{
			this.GetSystem<BattleManageSystem>().RemoveConditionStats(item);
		}
		if (this.GetSystem<PetSystem>().IsPetOnField())
		{
			this.GetSystem<BattleManageSystem>().RemoveConditionStats(StatsConditionType.PetOnField);
		}
		else
		{
			this.GetSystem<BattleManageSystem>().RemoveConditionStats(StatsConditionType.NoPet);
		}
		if (_PlayerModel.PlayerStats.ConditionStatsDict.ContainsKey(StatsConditionType.PerEpic) && GetEpicEquipAmount() > 0)
		{
			this.GetSystem<BattleManageSystem>().RemoveConditionStats(StatsConditionType.PerEpic);
		}
		if (_PlayerModel.PlayerStats.ConditionStatsDict.ContainsKey(StatsConditionType.PerStr))
		{
			this.GetSystem<BattleManageSystem>().RemoveConditionStats(StatsConditionType.PerStr);
		}
		if (_PlayerModel.PlayerStats.ConditionStatsDict.ContainsKey(StatsConditionType.PerInt))
		{
			this.GetSystem<BattleManageSystem>().RemoveConditionStats(StatsConditionType.PerInt);
		}
		if (_PlayerModel.PlayerStats.ConditionStatsDict.ContainsKey(StatsConditionType.PerDex))
		{
			this.GetSystem<BattleManageSystem>().RemoveConditionStats(StatsConditionType.PerDex);
		}
		this.SendEvent(default(PlayerStatsModifyEvent));
	}
	/// <summary>
	/// An empty list is always met. Any list is also met when NoWeaponReq is active and both hands
	/// are empty or disabled. Otherwise one of the listed types must be worn in either hand.
	/// </summary>
	public bool IsMeetEquipmentRequirements(EquipmentType[] equipmentRequirements)
	{
		if (equipmentRequirements.Length == 0)
		{
			return true;
		}
		if (_PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.NoWeaponReq) && (GetInventory(InventoryType.Equipment).Slots[0].Item == null || !GetInventory(InventoryType.Equipment).Slots[0].IsAvaliable) && (GetInventory(InventoryType.Equipment).Slots[1].Item == null || !GetInventory(InventoryType.Equipment).Slots[1].IsAvaliable))
		{
			return true;
		}
		for (int i = 0; i < equipmentRequirements.Length; i++)
		{
			if (IsPlayerWearWeapon(equipmentRequirements[i]))
			{
				return true;
			}
		}
		return false;
	}
	/// <summary>
	/// Sums every stack of the slot's item ID across the slot's whole inventory.
	/// </summary>
	public int GetAllItemAmountByItemID(InventorySlot inventorySlot)
	{
		InventorySlot[] slots = GetInventory(inventorySlot.InventoryType).Slots;
		int totalAmount = 0;
		for (int i = 0; i < slots.Length; i++)
		{
			if (slots[i].Item != null && slots[i].Item.ItemID == inventorySlot.Item.ItemID)
			{
				totalAmount += slots[i].Amount;
			}
		}
		return totalAmount;
	}
	/// <summary>
	/// Total amount available. Litter is currency only. Merge materials add their currency to any
	/// stacks in the bag and the stone repository. Other items sum the stacks in both places.
	/// </summary>
	public int GetMaterialAmount(int materialID)
	{
		ItemConfigSO itemConfig = GetItemConfig(materialID);
		if (itemConfig != null && itemConfig.Type == ItemType.Litter)
		{
			return _GameCoreModel.GameSaveData.GetSharedCurrency(itemConfig.CurrencyType);
		}
		int totalAmount = 0;
		if (itemConfig != null && PetCultivationRules.TryGetMergeMaterial(itemConfig.ItemName, out PetMergeMaterialType materialType, out PetMergeMaterialTier materialTier))
		{
			SharedCurrencyType mergeMaterialCurrencyType = PetCultivationRules.GetMergeMaterialCurrencyType(materialType, materialTier);
			if (mergeMaterialCurrencyType != SharedCurrencyType.None)
			{
				totalAmount += _GameCoreModel.GameSaveData.GetSharedCurrency(mergeMaterialCurrencyType);
			}
		}
		InventorySlot[] slots = GetInventory(InventoryType.Inventory).Slots;
		for (int i = 0; i < slots.Length; i++)
		{
			Item item = slots[i].Item;
			if (item != null && item.ItemID == materialID)
			{
				totalAmount += slots[i].Amount;
			}
		}
		slots = GetInventory(InventoryType.StoneRepository).Slots;
		for (int i = 0; i < slots.Length; i++)
		{
			Item item = slots[i].Item;
			if (item != null && item.ItemID == materialID)
			{
				totalAmount += slots[i].Amount;
			}
		}
		return totalAmount;
	}
	/// <summary>
	/// Spends a material. Merge materials use currency first and take the rest from slots. Example:
	/// needing 10 with 6 in currency uses all 6, then 4 from the first stack found. Returns false
	/// when there is not enough, or when no stack exists.
	/// </summary>
	public bool ConsumeMaterial(int materialId, int amount = 1)
	{
		ItemConfigSO itemConfig = GetItemConfig(materialId);
		if (itemConfig != null && itemConfig.Type == ItemType.Litter)
		{
			if (_GameCoreModel.GameSaveData.GetSharedCurrency(itemConfig.CurrencyType) < amount)
			{
				return false;
			}
			ModifySharedCurrency(itemConfig.CurrencyType, -amount);
			return true;
		}
		if (itemConfig != null && PetCultivationRules.TryGetMergeMaterial(itemConfig.ItemName, out PetMergeMaterialType materialType, out PetMergeMaterialTier materialTier))
		{
			if (GetMaterialAmount(materialId) < amount)
			{
				return false;
			}
			SharedCurrencyType mergeMaterialCurrencyType = PetCultivationRules.GetMergeMaterialCurrencyType(materialType, materialTier);
			int currencyConsumed = Math.Min(mergeMaterialCurrencyType != SharedCurrencyType.None ? _GameCoreModel.GameSaveData.GetSharedCurrency(mergeMaterialCurrencyType) : 0, amount);
			if (currencyConsumed > 0)
			{
				ModifySharedCurrency(mergeMaterialCurrencyType, -currencyConsumed);
				amount -= currencyConsumed;
				if (amount <= 0)
				{
					return true;
				}
			}
		}
		InventorySlot materialSlotIndex = GetMaterialSlotIndex(materialId);
		if (materialSlotIndex == null)
		{
			return false;
		}
		// ConsumeItem carries on into other stacks in the same inventory, but does not cross
		// between the bag and the stone repository.
		ConsumeItem(materialSlotIndex.SlotIdx, materialSlotIndex.InventoryType, amount);
		return true;
	}
	/// <summary>
	/// Handles a drag from thisSlot onto slotMouseOver when it should merge rather than swap. false
	/// means no merge was applied.
	/// </summary>
	public bool TryMergeItem(InventorySlot thisSlot, InventorySlot slotMouseOver)
	{
		// A bag item bound for the stone repository, dropped on the chest, goes to its reserved
		// slot instead. true is returned even when that move is refused.
		if (thisSlot.Item != null && thisSlot.InventoryType == InventoryType.Inventory && slotMouseOver.InventoryType == InventoryType.Repository && GetRepositoryTarget(thisSlot.Item.ItemID) == InventoryType.StoneRepository)
		{
			if (CanSwap(thisSlot, slotMouseOver) && !thisSlot.Item.IsLocked && CheckItemCanAddToInventory(thisSlot.Item.ItemID, thisSlot.Amount, InventoryType.StoneRepository))
			{
				AddItem(thisSlot.Item, thisSlot.Amount, InventoryType.StoneRepository);
				TakeSlotItem(thisSlot, thisSlot.Amount);
			}
			return true;
		}
		if (slotMouseOver.Item == null)
		{
			ItemConfigSO itemConfig = GetItemConfig(thisSlot.Item.ItemID);
			if (itemConfig.MaxStackSize > 1)
			{
				// An empty target takes at most one full stack. Example: 150 of an item with a
				// stack limit of 99 moves 99 and leaves 51.
				int moved = Math.Min(itemConfig.MaxStackSize, thisSlot.Amount);
				slotMouseOver.Amount += moved;
				slotMouseOver.Item = thisSlot.Item;
				ModifyInventoryItemCount(slotMouseOver.InventoryType, 1, slotMouseOver.InventoryIdx);
				thisSlot.Amount -= moved;
				if (thisSlot.Amount <= 0)
				{
					thisSlot.Amount = 0;
					thisSlot.Item = null;
					ModifyInventoryItemCount(thisSlot.InventoryType, -1, thisSlot.InventoryIdx);
				}
				this.SendEvent(new InventorySlotModifyEvent(thisSlot.InventoryType, thisSlot.SlotIdx, 0, true));
				this.SendEvent(new InventorySlotModifyEvent(slotMouseOver.InventoryType, slotMouseOver.SlotIdx, 0, true));
				return true;
			}
		}
		if (slotMouseOver.Item != null && thisSlot.Item.ItemID == slotMouseOver.Item.ItemID)
		{
			ItemConfigSO itemConfig = GetItemConfig(thisSlot.Item.ItemID);
			if (itemConfig.MaxStackSize > 1)
			{
				// With the same item, the target is topped up to its stack limit. Example: a
				// target of 95, a source of 10 and a limit of 99 move 4 and leave 6.
				int moved = Math.Min(itemConfig.MaxStackSize - slotMouseOver.Amount, thisSlot.Amount);
				slotMouseOver.Amount += moved;
				thisSlot.Amount -= moved;
				if (thisSlot.Amount <= 0)
				{
					thisSlot.Amount = 0;
					thisSlot.Item = null;
					ModifyInventoryItemCount(thisSlot.InventoryType, -1, thisSlot.InventoryIdx);
				}
				this.SendEvent(new InventorySlotModifyEvent(thisSlot.InventoryType, thisSlot.SlotIdx, 0, true));
				this.SendEvent(new InventorySlotModifyEvent(slotMouseOver.InventoryType, slotMouseOver.SlotIdx, 0, true));
				return true;
			}
		}
		return false;
	}
	/// <summary>
	/// Rechecks every equipped slot, up to 13 rounds, until no slot changes availability. Each
	/// round removes and re-adds stats slot by slot. When a slot becomes usable or unusable it is
	/// toggled and the scan restarts, since that can change what the offhand accepts. Example:
	/// losing WearTwoHandWithOneHand disables an offhand giant sword next to a sword in one round,
	/// and the next round finds nothing more to change.
	/// </summary>
	public void UpdateEquipItem()
	{
		Inventory inventory = GetInventory(InventoryType.Equipment);
		bool changed = true;
		int maxRounds = 13;
		int round = 0;
		while (changed && round < maxRounds)
		{
			round++;
			changed = false;
			for (int i = 0; i < inventory.Slots.Length; i++)
			{
				if (inventory.Slots[i].Item == null)
				{
					continue;
				}
				EquipmentSlot equipmentSlot = inventory.Slots[i] as EquipmentSlot;
				Equipment equipment = equipmentSlot.Item as Equipment;
				// Stats are removed first, so the slot ends up with its stats added at most once,
				// whichever branch follows.
				_PlayerModel.PlayerStats.RemoveEquipmentStats(equipmentSlot);
				if (CanEquipToSlot(equipmentSlot, equipment) && !equipmentSlot.IsAvaliable)
				{
					equipmentSlot.IsAvaliable = true;
					EquipItem(equipment, equipmentSlot);
					this.SendEvent(new InventorySlotModifyEvent(InventoryType.Equipment, i, 0, false));
					changed = true;
					break;
				}
				if (!CanEquipToSlot(equipmentSlot, equipment) && equipmentSlot.IsAvaliable)
				{
					UnequipItem(equipmentSlot);
					equipmentSlot.IsAvaliable = false;
					this.SendEvent(new InventorySlotModifyEvent(InventoryType.Equipment, i, 0, false));
					changed = true;
					break;
				}
				if (equipmentSlot.IsAvaliable)
				{
					_PlayerModel.PlayerStats.AddEquipmentStats(equipment, equipmentSlot);
				}
			}
		}
	}
	/// <summary>
	/// Picks the slot an item would be auto-equipped into. Potions use the potion slot at their
	/// offset from BloodPotion. Other non-weapon types use their slot type as the index, with a
	/// second ring going to the next slot. Weapons go to the empty offhand when the main hand
	/// allows a second weapon, and otherwise to the main hand.
	/// </summary>
	public InventorySlot GetEquipedSlot(Equipment equipment)
	{
		Inventory inventory = GetInventory(InventoryType.Equipment);
		InventorySlot inventorySlot = inventory.Slots[0];
		InventorySlot offhandSlot = inventory.Slots[1];
		if (equipment.EquipmentType >= EquipmentType.BloodPotion)
		{
			return GetInventory(InventoryType.Potion).Slots[equipment.EquipmentType - EquipmentType.BloodPotion];
		}
		if (equipment.EquipmentType >= EquipmentType.Offhand_Shield)
		{
			int slotIndex = (int)this.GetUtility<ItemUtils>().GetEquipmentSlotType(equipment.EquipmentType);
			// When the first ring slot is taken, the next index is used, even if it is filled as
			// well.
			if (equipment.EquipmentType == EquipmentType.Ring && inventory.Slots[slotIndex].Item != null)
			{
				return inventory.Slots[slotIndex + 1];
			}
			return inventory.Slots[slotIndex];
		}
		if (inventorySlot.Item != null && offhandSlot.Item == null && IsAbleToWearOffHandWeapon(equipment.EquipmentType))
		{
			Equipment mainHandEquipment = inventorySlot.Item as Equipment;
			if (!IsNotAbletoDuelWear(mainHandEquipment.EquipmentType))
			{
				// A crossbow main hand pairs only with another crossbow.
				if (mainHandEquipment.EquipmentType == EquipmentType.Weapon_Crossbow)
				{
					if (equipment.EquipmentType == EquipmentType.Weapon_Crossbow)
					{
						return offhandSlot;
					}
				}
				else if (!IsTwoHandWeapon(mainHandEquipment.EquipmentType) || _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.WearTwoHandWithOneHand))
				{
					return offhandSlot;
				}
			}
		}
		return inventory.Slots[0];
	}
	/// <summary>
	/// The two-handed weapon types. IsSingleHandWeapon below lists the single-handed ones.
	/// </summary>
	public bool IsTwoHandWeapon(EquipmentType equipmentType)
	{
		return equipmentType == EquipmentType.Weapon_GiantSword || equipmentType == EquipmentType.Weapon_Spear || equipmentType == EquipmentType.Weapon_Hammer || equipmentType == EquipmentType.Weapon_Staff || equipmentType == EquipmentType.Weapon_Stick || equipmentType == EquipmentType.Weapon_Bow || equipmentType == EquipmentType.Weapon_GiantCrossbow;
	}
	public bool IsSingleHandWeapon(EquipmentType equipmentType)
	{
		return equipmentType == EquipmentType.Weapon_Sword || equipmentType == EquipmentType.Weapon_Dagger || equipmentType == EquipmentType.Weapon_Crossbow || equipmentType == EquipmentType.Weapon_Flail || equipmentType == EquipmentType.Weapon_Wand;
	}
	/// <summary>
	/// Sword, dagger and crossbow can be worn in the offhand without any special effect.
	/// </summary>
	public bool IsDuelWearSingleHandWeapon(EquipmentType equipmentType)
	{
		if (equipmentType != EquipmentType.Weapon_Sword && equipmentType != EquipmentType.Weapon_Dagger)
		{
			return equipmentType == EquipmentType.Weapon_Crossbow;
		}
		return true;
	}
	public bool IsAbleToWearOffHandWeapon(EquipmentType equipmentType)
	{
		if (!IsDuelWearSingleHandWeapon(equipmentType))
		{
			return CanEquipTwoHandWeaponWithOneHand(equipmentType);
		}
		return true;
	}
	/// <summary>
	/// Main-hand types that never take an offhand weapon in GetEquipedSlot.
	/// </summary>
	public bool IsNotAbletoDuelWear(EquipmentType equipmentType)
	{
		if (equipmentType != EquipmentType.Weapon_Bow && equipmentType != EquipmentType.Weapon_GiantCrossbow && equipmentType != EquipmentType.Weapon_Wand && equipmentType != EquipmentType.Weapon_Staff)
		{
			return equipmentType == EquipmentType.Weapon_Flail;
		}
		return true;
	}
	/// <summary>
	/// Only these four two-handed types can go in the offhand, and only with
	/// WearTwoHandWithOneHand.
	/// </summary>
	public bool CanEquipTwoHandWeaponWithOneHand(EquipmentType equipmentType)
	{
		return _PlayerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.WearTwoHandWithOneHand) && (equipmentType == EquipmentType.Weapon_GiantSword || equipmentType == EquipmentType.Weapon_Spear || equipmentType == EquipmentType.Weapon_Hammer || equipmentType == EquipmentType.Weapon_Stick);
	}
	/// <summary>
	/// Inventory changes are allowed only on the main screen. Anywhere else a modal is shown and
	/// false returned.
	/// </summary>
	public bool CanAdjust()
	{
		if (GameCore.GameState.Value != GameStates.MainScreen)
		{
			SystemManager.instance.ModalWindow.ShowWindow("", new LocalizedString("GameInfoTable", "CanNotChangeInBattle").GetLocalizedString(), null, new LocalizedString("GameInfoTable", "ModalWindowConfirm").GetLocalizedString(), "", "", delegate
			{
				SystemManager.instance.ModalWindow.ClosePanel();
			}, delegate
			{
				SystemManager.instance.ModalWindow.ClosePanel();
			});
			return false;
		}
		return true;
	}
	/// <summary>
	/// ItemCount is a running total that is never recounted. Each place that fills or empties a
	/// slot has to call this exactly once, or checks that rely on ItemCount drift.
	/// </summary>
	public void ModifyInventoryItemCount(InventoryType inventoryType, int modifyCount, int inventoryIdx = 0)
	{
		GetInventory(inventoryType, inventoryIdx).ItemCount += modifyCount;
		this.SendEvent(default(ItemCountModifyEvent));
	}
	/// <summary>
	/// Counts the slots needed to add amount after topping up existing stacks, in the same range
	/// AddItem uses. Example: with a limit of 99, one stack at 90 and 120 to add, 9 fit and 111 are
	/// left. That needs 111/99 = 1 slot plus 1 for the remainder, so 2.
	/// </summary>
	public int GetReqSlotForItem(int itemID, int amount, InventoryType inventoryType)
	{
		Inventory inventory = GetInventory(inventoryType);
		int result = 0;
		ItemConfigSO itemConfig = GetItemConfig(itemID);
		if (itemConfig.Type == ItemType.Litter)
		{
			return result;
		}
		int startIndex = 0;
		int endIndex = inventory.Slots.Length;
		if (inventoryType == InventoryType.Repository)
		{
			startIndex = _PlayerModel.CurRepositoryIdx * 80;
			endIndex = startIndex + 80;
		}
		if (inventoryType == InventoryType.Inventory)
		{
			endIndex = (_GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].UnlockedExtraInventoryCount + 1) * 50;
		}
		if (itemConfig.MaxStackSize > 1)
		{
			for (int i = startIndex; i < endIndex; i++)
			{
				if (inventory.Slots[i].Item != null && inventory.Slots[i].Item.ItemID == itemID)
				{
					if (amount <= itemConfig.MaxStackSize - inventory.Slots[i].Amount)
					{
						return result;
					}
					amount -= itemConfig.MaxStackSize - inventory.Slots[i].Amount;
				}
			}
		}
		int stackLimit = (itemConfig.MaxStackSize > 1) ? itemConfig.MaxStackSize : 1;
		result += amount / stackLimit;
		if (amount % stackLimit != 0)
		{
			result++;
		}
		return result;
	}
	/// <summary>
	/// Flips the item's own lock flag, which is separate from the slot's IsLocked.
	/// </summary>
	public void ModifyItemLockedStage(InventorySlot inventorySlot)
	{
		inventorySlot.Item.IsLocked = !inventorySlot.Item.IsLocked;
		this.SendEvent(new InventorySlotModifyEvent(inventorySlot.InventoryType, inventorySlot.SlotIdx, 0, false));
	}
	/// <summary>
	/// GoldGain_Percent is a full multiplier. A value of 100 leaves the amount unchanged; 150 turns
	/// 40 into 60, rounded. Zero and negative amounts pass through unchanged.
	/// </summary>
	public int GetGoldGainAmount(int amount)
	{
		if (amount <= 0)
		{
			return amount;
		}
		return Mathf.RoundToInt((float)amount * (float)_PlayerModel.PlayerStats.GetStatsValue(StatsType.GoldGain_Percent) * 0.01f);
	}

	/// <summary>
	/// Usable slots: the bag is limited to 50 per unlocked page and the chest to 80 per unlocked
	/// page, never past the array length.
	/// </summary>
	public int GetUnlockedSlotCount(InventoryType type)
	{
		int length = GetInventory(type).Slots.Length;
		if (type == InventoryType.Inventory)
		{
			length = Mathf.Min(length, (_GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx].UnlockedExtraInventoryCount + 1) * 50);
		}
		if (type == InventoryType.Repository)
		{
			length = Mathf.Min(length, (_GameCoreModel.GameSaveData.GameUnlockInfo.UnlockedExtraRepositoryCount + 1) * 80);
		}
		return length;
	}
	/// <summary>
	/// Sets the slot range a batch action covers. That is all usable slots when allPages is set or
	/// for the stone and gem repositories, and the current page otherwise. Example: bag page 1 with
	/// 100 unlocked slots gives 50 to 100. A page past the unlocked ones gives an empty range,
	/// because start is clamped to end.
	/// </summary>
	public void GetBatchRange(InventoryType type, bool allPages, out int start, out int end)
	{
		start = 0;
		end = GetUnlockedSlotCount(type);
		if (allPages || type == InventoryType.StoneRepository || type == InventoryType.GemRepository)
		{
			return;
		}
		int pageSize = type == InventoryType.Inventory ? 50 : 80;
		start = Mathf.Clamp((type == InventoryType.Inventory ? _PlayerModel.CurInventoryIdx : _PlayerModel.CurRepositoryIdx) * pageSize, 0, end);
		end = Mathf.Min(end, start + pageSize);
	}
	/// <summary>
	/// Moves every eligible item in the source range to the target and reports three counts: stacks
	/// moved, stacks left fully or partly behind, and stacks protected by locks. With preview set
	/// it works on copies from InventoryBatchRules.CopyForPreview and sends no events, so the
	/// counts can be shown without changing anything.
	/// </summary>
	public void TransferInventoryBatch(InventoryType sourceType, InventoryType targetType, bool allPages, bool skipLocked, out int moved, out int remaining, out int protectedCount, bool preview = false)
	{
		moved = remaining = protectedCount = 0;
		// Only the bag, chest, stone repository and gem repository take part, only between two
		// different ones, and only on the main screen.
		if (GameCore.GameState.Value != GameStates.MainScreen || sourceType == targetType || !(sourceType is InventoryType.Inventory or InventoryType.Repository or InventoryType.StoneRepository or InventoryType.GemRepository) || !(targetType is InventoryType.Inventory or InventoryType.Repository or InventoryType.StoneRepository or InventoryType.GemRepository))
		{
			return;
		}
		GetBatchRange(sourceType, allPages, out var start, out var end);
		GetBatchRange(targetType, allPages, out var targetStart, out var targetEnd);
		Inventory source = GetInventory(sourceType);
		Inventory destinationSlots = GetInventory(targetType);
		Inventory stoneRepository = GetInventory(InventoryType.StoneRepository);
		var addedCurrency = new Dictionary<SharedCurrencyType, long>();
		if (preview)
		{
			source = InventoryBatchRules.CopyForPreview(source);
			destinationSlots = InventoryBatchRules.CopyForPreview(destinationSlots);
			stoneRepository = InventoryBatchRules.CopyForPreview(stoneRepository);
		}
		for (int sourceIndex = start; sourceIndex < end; sourceIndex++)
		{
			InventorySlot slot = source.Slots[sourceIndex];
			if (slot.Item == null || !slot.IsAvaliable)
			{
				continue;
			}
			// Items the gem repository cannot store are skipped without being counted.
			if (targetType == InventoryType.GemRepository && !CanStoreGem(slot.Item))
			{
				continue;
			}
			// A locked slot is always protected; a locked item is protected only when skipLocked
			// is set.
			if (slot.IsLocked || (skipLocked && slot.Item.IsLocked))
			{
				protectedCount++;
				continue;
			}
			Item item = slot.Item;
			int amount = slot.Amount;
			if (targetType == InventoryType.GemRepository)
			{
				// StoreGem moves the whole stack, or returns -1 when it cannot.
				int targetSlot = StoreGem(slot, destinationSlots);
				if (targetSlot < 0)
				{
					remaining++;
					continue;
				}
				if (!preview)
				{
					ModifyInventoryItemCount(sourceType, -1);
					ModifyInventoryItemCount(targetType, 1);
					this.SendEvent(new InventorySlotModifyEvent(sourceType, sourceIndex, 0, false));
					this.SendEvent(new InventorySlotModifyEvent(targetType, targetSlot, 0, false));
				}
				moved++;
				continue;
			}
			// For stone-bound items, a locked item is protected whatever skipLocked says.
			if (targetType == InventoryType.StoneRepository || (targetType == InventoryType.Repository && GetRepositoryTarget(item.ItemID) == InventoryType.StoneRepository))
			{
				if (item.IsLocked)
				{
					protectedCount++;
					continue;
				}
				bool isMergeMaterial = PetCultivationRules.TryGetMergeMaterial(GetItemConfig(item.ItemID).ItemName, out _, out _);
				if (isMergeMaterial)
				{
					PetCultivationRules.TryGetMergeMaterial(GetItemConfig(item.ItemID).ItemName, out var materialType, out var materialTier);
					var currencyType = PetCultivationRules.GetMergeMaterialCurrencyType(materialType, materialTier);
					// Running totals per currency make several stacks in one batch count together
					// against the cap, rather than each being checked against the saved value.
					if (!addedCurrency.TryGetValue(currencyType, out var currentAmount))
					{
						currentAmount = _GameCoreModel.GameSaveData.GetSharedCurrency(currencyType);
					}
					if (currentAmount + amount > 999999999L)
					{
						remaining++;
						continue;
					}
					addedCurrency[currencyType] = currentAmount + amount;
				}
				Inventory containingSlots = stoneRepository;
				// Other items need a reserved stone-repository slot; without one the stack is
				// skipped and not counted.
				bool hasTargetSlot = isMergeMaterial || Array.Exists(containingSlots.Slots, (InventorySlot s) => s.ReqItemId == item.ItemID);
				if (!hasTargetSlot)
				{
					continue;
				}
				if (!isMergeMaterial && Array.Exists(containingSlots.Slots, (InventorySlot s) => s.ReqItemId == item.ItemID && s.IsLocked))
				{
					protectedCount++;
					continue;
				}
				if (!CheckItemCanAddToInventory(item.ItemID, amount, InventoryType.StoneRepository))
				{
					remaining++;
					continue;
				}
				// Array.Find returns the first reserved slot, the same one IsItemCraftCurrency
				// checks.
				InventorySlot destination = Array.Find(containingSlots.Slots, (InventorySlot s) => s.ReqItemId == item.ItemID);
				if (!isMergeMaterial && (long)destination.Amount + amount > 999999999)
				{
					remaining++;
					continue;
				}
				// In preview the copied destination amount grows, so later stacks in the batch see
				// it. Merge materials are tracked through addedCurrency instead.
				if (!preview)
				{
					AddItem(item, amount, InventoryType.StoneRepository);
					TakeSlotItem(slot, amount);
				}
				else if (!isMergeMaterial)
				{
					destination.Amount += amount;
				}
				moved++;
				continue;
			}
			// Gems leaving the gem repository move one per slot. Other items use their config
			// stack size, at least 1.
			int maxStackSize = sourceType == InventoryType.GemRepository ? 1 : Mathf.Max(1, GetItemConfig(item.ItemID).MaxStackSize);
			// Pass 0 tops up existing stacks and pass 1 uses empty slots. The isEmpty != (pass ==
			// 1) test decides which slots each pass considers.
			for (int pass = 0; pass < 2 && slot.Item != null; pass++)
			{
				for (int targetIndex = targetStart; targetIndex < targetEnd && slot.Item != null; targetIndex++)
				{
					InventorySlot destinationSlot = destinationSlots.Slots[targetIndex];
					bool isEmpty = destinationSlot.Item == null;
					if (isEmpty != (pass == 1) || !destinationSlot.IsAvaliable || !CanSwap(slot, destinationSlot))
					{
						continue;
					}
					int stackMoved = InventoryBatchRules.MoveStack(slot, destinationSlot, maxStackSize);
					// In preview MoveStack still changes the copies, so later items see the filled
					// slots, but counts and events are skipped.
					if (stackMoved == 0 || preview)
					{
						continue;
					}
					if (isEmpty)
					{
						ModifyInventoryItemCount(targetType, 1);
					}
					if (slot.Item == null)
					{
						ModifyInventoryItemCount(sourceType, -1);
					}
					this.SendEvent(new InventorySlotModifyEvent(targetType, targetIndex, 0, false));
				}
			}
			// A stack counts as moved if any of it left, and as remaining if any of it stayed, so
			// a partial move adds to both counts.
			if (slot.Amount < amount)
			{
				moved++;
				if (!preview)
				{
					this.SendEvent(new InventorySlotModifyEvent(sourceType, sourceIndex, 0, false));
				}
			}
			if (slot.Item != null)
			{
				remaining++;
			}
		}
	}
	/// <summary>
	/// Replaces the difficulty stats. The previous entry is removed, and a non-zero difficulty
	/// applies the stats modifier config at 638 plus the difficulty's integer value.
	/// </summary>
	public void ModifyWorldDifficulty(Difficulty difficulty)
	{
		_PlayerModel.WorldDifficulty = difficulty;
		if (_PlayerModel.PlayerStats.DifficultyStatsEntry != null)
		{
			_PlayerModel.PlayerStats.RemoveEffect(_PlayerModel.PlayerStats.DifficultyStatsEntry);
		}
		if (difficulty != 0)
		{
			_PlayerModel.PlayerStats.DifficultyStatsEntry = new StatsEntry(GetStatsModifierConfig(638 + (int)difficulty));
			_PlayerModel.PlayerStats.ApplyEffect(_PlayerModel.PlayerStats.DifficultyStatsEntry);
		}
	}
	/// <summary>
	/// Returns the first empty slot: on the current page for the bag and the chest, anywhere for
	/// other types, and null when there is none.
	/// </summary>
	public InventorySlot GetEmptySlotFromInventory(InventoryType inventoryType)
	{
		Inventory inventory = GetInventory(inventoryType);
		if (inventoryType == InventoryType.Repository)
		{
			int curRepositoryIdx = this.GetModel<PlayerModel>().CurRepositoryIdx;
			for (int i = curRepositoryIdx * 80; i < curRepositoryIdx * 80 + 80; i++)
			{
				if (inventory.Slots[i].Item == null)
				{
					return inventory.Slots[i];
				}
			}
			return null;
		}
		if (inventoryType == InventoryType.Inventory)
		{
			int curInventoryIdx = this.GetModel<PlayerModel>().CurInventoryIdx;
			for (int j = curInventoryIdx * 50; j < curInventoryIdx * 50 + 50; j++)
			{
				if (inventory.Slots[j].Item == null)
				{
					return inventory.Slots[j];
				}
			}
			return null;
		}
		for (int k = 0; k < inventory.Slots.Length; k++)
		{
			if (inventory.Slots[k].Item == null)
			{
				return inventory.Slots[k];
			}
		}
		return null;
	}
	public InventorySlot GetSwitchSkillSlot(SkillStone skillStone)
	{
		Inventory inventory = GetInventory(InventoryType.SkillEquip);
		InventorySlot result = null;
		// Scanning backwards and overwriting means the lowest-index slot that is empty or already
		// holds the same skill wins. Example: [other skill, empty, same skill] returns index 1.
		for (int i = inventory.Slots.Length - 1; i >= 0; i--)
		{
			if (inventory.Slots[i].Item == null)
			{
				result = inventory.Slots[i];
			}
			else if ((inventory.Slots[i].Item as SkillStone).skill.SkillID == skillStone.skill.SkillID)
			{
				result = inventory.Slots[i];
			}
		}
		return result;
	}
	/// <summary>
	/// Fills every pet-shop slot with a new egg priced 900 to 1100, since Random.Range's upper
	/// bound of 101 is exclusive.
	/// </summary>
	public void RefreshEggs()
	{
		HeroSaveData heroSaveData = _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx];
		heroSaveData.PetShopEggs.Clear();
		for (int i = 0; i < heroSaveData.PetShopEggs.Slots.Length; i++)
		{
			Item item = GenerateItem(ItemDB.Egg, 1, heroSaveData.HeroLevel.CurLevel);
			item.Price = 1000 + UnityEngine.Random.Range(-100, 101);
			AddItem(item, 1, InventoryType.PetShop);
		}
	}
	/// <summary>
	/// Returns the first free pet index (-1), or 0 when none is free.
	/// </summary>
	public int GetSwapPetMergedSlotIndex()
	{
		PetShopInfo petShopInfo = _PlayerModel.PetShopInfo;
		for (int i = 0; i < petShopInfo.PetIndexs.Length; i++)
		{
			if (petShopInfo.PetIndexs[i] == -1)
			{
				return i;
			}
		}
		return 0;
	}
	/// <summary>
	/// True when the item's skill, from equipment or a skill stone, has any support gems socketed,
	/// judged by the ItemCount of its gem inventory.
	/// </summary>
	public bool IsItemHasSupportGem(InventorySlot slot)
	{
		if (slot.Item == null)
		{
			return false;
		}
		ItemConfigSO itemConfigSO = GetItemConfig(slot.Item.ItemID);
		Inventory inventory = null;
		if (itemConfigSO.Type == ItemType.Equipment && (slot.Item as Equipment).EquipmentSkill != null)
		{
			inventory = (slot.Item as Equipment).EquipmentSkill.SupportGems;
		}
		if (itemConfigSO.Type == ItemType.SkillStone && (slot.Item as SkillStone).skill != null)
		{
			inventory = (slot.Item as SkillStone).skill.SupportGems;
		}
		if (inventory != null && inventory.ItemCount > 0)
		{
			return true;
		}
		return false;
	}
	/// <summary>
	/// Fills the equipment tooltip. It shows the type, the quality in its color, the tier for gear
	/// that is neither legendary nor a cloak, and potion details. It adds the primary stat, an
	/// offhand requirement hint when the offhand slot would refuse the item, and the trinket hint.
	/// </summary>
	public void ShowEquipmentInfo(EquipmentInformation equipmentInformation, Equipment equipment, bool isShowDetail = false)
	{
		EquipmentConfigSO equipmentConfigSO = GetItemConfig(equipment.ItemID) as EquipmentConfigSO;
		equipmentInformation.EquipmentBaseInfoText.text = new LocalizedString("GameInfoTable", "EquipmentTypeHint").GetLocalizedString() + " : " + new LocalizedString("ItemTable", equipmentConfigSO.EquipmentType.ToString()).GetLocalizedString();
		string color = "#FFFFFF";
		if (equipment.GetQuality() == QualityType.Rare)
		{
			color = "#59BBDB";
		}
		else if (equipment.GetQuality() == QualityType.Epic)
		{
			color = "#DE28A0";
		}
		else if (equipment.GetQuality() == QualityType.Legend)
		{
			color = "#FF9600";
		}
		equipmentInformation.EquipmentBaseInfoText.text += "\n<color=" + color + ">" + new LocalizedString("GameInfoTable", "QualityTypeHint").GetLocalizedString() + " : " + new LocalizedString("ItemTable", equipment.Quality.ToString()).GetLocalizedString() + "</color>";
		if (equipment.Quality == QualityType.Legend || equipment.EquipmentType == EquipmentType.Cloak)
		{
			equipmentInformation.EquipmentBaseInfoText.text += "";
		}
		else
		{
			// The displayed tier counts down from the stored tier: stored 2 shows T5 and stored 6
			// shows T1. Stored 7 would show T0, in a different color.
			equipmentInformation.EquipmentBaseInfoText.text += "\n<color=#" + ((7 - equipment.GetTier() == 0) ? "FF9600" : "00FF5A") + ">" + new LocalizedString("GameInfoTable", "TierHint").GetLocalizedString() + " : T" + (7 - equipment.GetTier()) + "</color>";
		}
		equipmentInformation.EquipmentBaseAttributeText.text = "";
		if (equipment.EquipmentType >= EquipmentType.BloodPotion)
		{
			equipmentInformation.PotionFill.sprite = GetPotionFillSprite(equipment);
			equipmentInformation.PotionFill.gameObject.SetActive(true);
			if (equipment.EquipmentType >= EquipmentType.BloodPotion)
			{
				Potion potion = equipment as Potion;
				equipmentInformation.EquipmentBaseAttributeText.text += new LocalizedString("ItemTable", equipment.ItemName + "_Desc").GetLocalizedString(potion.ResourceRecovery) + "\n";
				// Potion charge values are shown divided by 10 using integer division.
				equipmentInformation.EquipmentBaseAttributeText.text += new LocalizedString("ItemTable", "Potion_Detail").GetLocalizedString(potion.CurrentCharge / 10, potion.ConsumeThreshold / 10, potion.MaxCharge / 10) + "\n";
			}
		}
		if (equipment.PrimaryStats.StatsID != -1)
		{
			equipmentInformation.EquipmentBaseAttributeText.text += GetStatsEntryString(equipment.PrimaryStats, StatsPositionType.Primary, equipment, isShowDetail);
		}
		// CanEquipToSlot is checked against the real offhand slot, so the hint reflects the
		// current main hand and effects.
		if (equipment.EquipmentType == EquipmentType.Offhand_Shield && !CanEquipToSlot(GetInventory(InventoryType.Equipment).Slots[1] as EquipmentSlot, equipment))
		{
			equipmentInformation.EquipmentRequireHint.text = new LocalizedString("GameInfoTable", "ShieldRequireHint").GetLocalizedString();
			equipmentInformation.EquipmentRequireHint.gameObject.SetActive(true);
		}
		else if (equipment.EquipmentType == EquipmentType.Offhand_Magic && !CanEquipToSlot(GetInventory(InventoryType.Equipment).Slots[1] as EquipmentSlot, equipment))
		{
			equipmentInformation.EquipmentRequireHint.text = new LocalizedString("GameInfoTable", "MagicRequireHint").GetLocalizedString();
			equipmentInformation.EquipmentRequireHint.gameObject.SetActive(true);
		}
		else if (equipment.EquipmentType == EquipmentType.Offhand_Quiver && !CanEquipToSlot(GetInventory(InventoryType.Equipment).Slots[1] as EquipmentSlot, equipment))
		{
			equipmentInformation.EquipmentRequireHint.text = new LocalizedString("GameInfoTable", "QuiverRequireHint").GetLocalizedString();
			equipmentInformation.EquipmentRequireHint.gameObject.SetActive(true);
		}
		if (equipment.EquipmentType == EquipmentType.Trinket && equipmentInformation.TrinketHint != null)
		{
			equipmentInformation.TrinketHint.SetActive(true);
		}
	}
	/// <summary>
	/// Shows one text per stats entry and hides the spare texts. Where a text's parent has a
	/// StatsRollView, that view is shown, hidden and bound the same way.
	/// </summary>
	public void ShowStatsEntrys(TextMeshProUGUI[] statsEntryTexts, List<StatsEntry> statsEntries, StatsPositionType statsPositionType, Item item, bool isShowDetail = false)
	{
		for (int i = 0; i < statsEntryTexts.Length; i++)
		{
			StatsRollView statsRollView = statsEntryTexts[i].transform.parent.GetComponent<StatsRollView>();
			if ((bool)statsRollView)
			{
				statsRollView.gameObject.SetActive(i < statsEntries.Count);
				if (i < statsEntries.Count)
				{
					statsRollView.Bind(statsEntries[i], GetStatsModifierConfig(statsEntries[i].StatsID), item is Equipment);
				}
			}
			if (i < statsEntries.Count)
			{
				statsEntryTexts[i].text = GetStatsEntryString(statsEntries[i], statsPositionType, item, isShowDetail);
				statsEntryTexts[i].gameObject.SetActive(true);
			}
			else
			{
				statsEntryTexts[i].gameObject.SetActive(false);
			}
		}
	}
	/// <summary>
	/// Builds the tooltip lines for one stats entry: an optional special-effect line, then one line
	/// per modifier with condition, attribute, modifier word and value. In detail mode, entries
	/// other than primary and chaos also show the tier and the value range for that stat level.
	/// </summary>
	public string GetStatsEntryString(StatsEntry statsEntry, StatsPositionType statsPositionType, Item item, bool isShowDetail = false)
	{
		string result = "";
		StatsModifierConfigSO statsModifierConfig = GetStatsModifierConfig(statsEntry.StatsID);
		if (statsEntry.SpecialEffect != 0)
		{
			result = result + new LocalizedString("AttributeTable", statsEntry.SpecialEffect.ToString()).GetLocalizedString() + "\n";
		}
		for (int i = 0; i < statsEntry.StatsModifiers.Count; i++)
		{
			StatsModifier statsModifier = statsEntry.StatsModifiers[i];
			string conditionText = "";
			if (statsModifier.StatsConditionType != 0)
			{
				conditionText = new LocalizedString("AttributeTable", statsModifier.StatsConditionType.ToString()).GetLocalizedString();
				if ((item.ItemID == ItemDB.AzureScepter || item.ItemID == ItemDB.VioletScepter) && statsModifier.StatsConditionType == StatsConditionType.EquipShield)
				{
					conditionText = "【" + conditionText + "】";
				}
			}
			string attributeText = new LocalizedString("AttributeTable", statsModifier.AttributeType.ToString()).GetLocalizedString();
			string modifierText = new LocalizedString("AttributeTable", statsModifier.ModifierType.ToString()).GetLocalizedString();
			if (statsModifier.Value < 0f)
			{
				// Negative values use the modifier key with an N prefix and show the absolute
				// value.
				modifierText = new LocalizedString("AttributeTable", "N" + statsModifier.ModifierType).GetLocalizedString();
			}
			string valueText = Mathf.Abs(statsModifier.Value).ToString("N0");
			// The range for modifier i uses the config's modifier at the same index, so the entry
			// and config modifier lists must line up. Example: StandardValue 5, StandardDiffValue
			// 2 and StatsLevel 3 give 11 to 13.
			float minValue = statsModifierConfig.statsModifierConfig[i].StandardValue + (float)statsEntry.StatsLevel * statsModifierConfig.statsModifierConfig[i].StandardDiffValue;
			float maxValue = minValue + statsModifierConfig.statsModifierConfig[i].StandardDiffValue;
			if (statsModifier.ModifierType == ModifierType.Multiply || statsModifier.ModifierType == ModifierType.MultiplySeperate)
			{
				// Multiplier values are fractions and are shown as percentages, so 0.15 becomes
				// 15.
				valueText = Mathf.Abs(statsModifier.Value * 100f).ToString("N0");
				minValue *= 100f;
				maxValue *= 100f;
			}
			string rangeText = "";
			minValue = Mathf.RoundToInt(minValue);
			maxValue = Mathf.RoundToInt(maxValue);
			// The tier label is 7 minus the stat level when the item shows tiers, and 0 otherwise.
			// Level 3 shows T4.
			int tier = CanItemShowTier(item) ? (7 - statsEntry.StatsLevel) : 0;
			if (statsModifier.ModifierType == ModifierType.Increase && !statsModifier.AttributeType.ToString().Contains("Percent"))
			{
				// TenTimes stats are scaled by 0.1 and shown with one decimal, so 25 becomes 2.5.
				if (statsModifier.AttributeType.ToString().Contains("TenTimes"))
				{
					valueText = Mathf.Abs(statsModifier.Value * 0.1f).ToString("N1");
					minValue *= 0.1f;
					maxValue *= 0.1f;
				}
				string tierColor = (tier == 0) ? "FF9600" : "000000";
				rangeText = " [<color=#" + tierColor + ">T" + tier + "</color>:" + string.Format(" ({0} - {1})]", minValue, maxValue);
			}
			else
			{
				valueText += "%";
				string tierColor = (tier == 0) ? "FF9600" : "000000";
				rangeText = " [<color=#" + tierColor + ">T" + tier + "</color>:" + string.Format(" ({0}% - {1}%)]", minValue, maxValue);
			}
			if (statsPositionType != StatsPositionType.Primary && statsPositionType != StatsPositionType.Chaos && isShowDetail)
			{
				valueText = valueText + "<color=black>" + rangeText + "</color>";
			}
			result = result + conditionText + attributeText + " " + modifierText + " " + valueText + "\n";
		}
		return result;
	}
	/// <summary>
	/// Tiers are shown only for equipment that is neither legendary nor a cloak.
	/// </summary>
	public bool CanItemShowTier(Item item)
	{
		if (GetItemConfig(item.ItemID).Type != ItemType.Equipment)
		{
			return false;
		}
		if ((item as IHasQuality).GetQuality() == QualityType.Legend)
		{
			return false;
		}
		if ((item as Equipment).EquipmentType == EquipmentType.Cloak)
		{
			return false;
		}
		return true;
	}
	/// <summary>
	/// Reorders pets on the current page of the bag or chest by growth, best first, using mode 0 to
	/// 6 and then the S-growth count. Only unlocked, available pets other than the observed one
	/// move. Their contents are written back into those same slots, so other slots keep their
	/// place.
	/// </summary>
	public void SortPetsByGrowth(InventoryType type, int mode)
	{
		if (GameCore.GameState.Value != GameStates.MainScreen || mode < 0 || mode > 6 || (type != InventoryType.Inventory && type != InventoryType.Repository))
		{
			return;
		}
		GetBatchRange(type, false, out var start, out var end);
		InventorySlot[] petSlots = GetInventory(type).Slots.Skip(start).Take(end - start).Where(delegate(InventorySlot s)
		{
			if (!s.IsLocked && s.IsAvaliable && s.Item is Pet)
			{
				return !s.Item.IsLocked && s.Item != _PlayerModel.CurrentObservePet;
			}
			return false;
		})
			.ToArray();
		// The orderby chain is stable, so pets with equal keys keep their relative order.
		var sortedContents = (from s in petSlots
			orderby PetCultivationRules.GrowthSortValue(((Pet)s.Item).PetStatsGrowthLevels, mode) descending, PetCultivationRules.CountSGrowth(((Pet)s.Item).PetStatsGrowthLevels) descending
			select (s.Item, s.Amount)).ToArray();
		for (int i = 0; i < petSlots.Length; i++)
		{
			petSlots[i].Item = sortedContents[i].Item1;
			petSlots[i].Amount = sortedContents[i].Amount;
		}
		foreach (InventorySlot inventorySlot in petSlots)
		{
			this.SendEvent(new InventorySlotModifyEvent(type, inventorySlot.SlotIdx, 0, false));
		}
	}
	/// <summary>
	/// Sorts the current chest page, or all chest pages, leaving locked and unavailable slots where
	/// they are. When the gem repository is showing, it is sorted too, and with isCurOnly the
	/// method stops there. The stone repository is never sorted.
	/// </summary>
	public void SortRepository(bool isCurOnly = false)
	{
		if (isCurOnly && _PlayerModel.IsOnStoneRepository)
		{
			return;
		}
		if (_PlayerModel.IsOnGemRepository)
		{
			SortGemRepository();
			if (isCurOnly)
			{
				return;
			}
		}
		Inventory inventory = GetInventory(InventoryType.Repository);
		GetBatchRange(InventoryType.Repository, !isCurOnly, out var start, out var end);
		SortUnprotectedSlots(inventory, start, end);
		for (int i = start; i < end; i++)
		{
			this.SendEvent(new InventorySlotModifyEvent(InventoryType.Repository, i, 0, false));
		}
	}
	/// <summary>
	/// Sorts the whole bag array, moving the slot objects themselves, then renumbers SlotIdx. Items
	/// referenced by stored bag indexes are recorded before the sort, so ResetLockIndexs can point
	/// those indexes at the new positions.
	/// </summary>
	public void AutoSort()
	{
		Inventory inventory = GetInventory(InventoryType.Inventory);
		Item[] lockedItems = new Item[6];
		//record the part of item
		if (_PlayerModel.CraftInfo.ItemSlotIndex != -1)
		{
			lockedItems[0] = GetInventory(InventoryType.Inventory).Slots[_PlayerModel.CraftInfo.ItemSlotIndex].Item;
		}
		if (_PlayerModel.PetShopInfo.PetIndexs[0] != -1)
		{
			lockedItems[1] = GetInventory(InventoryType.Inventory).Slots[_PlayerModel.PetShopInfo.PetIndexs[0]].Item;
		}
		if (_PlayerModel.PetShopInfo.PetIndexs[1] != -1)
		{
			lockedItems[2] = GetInventory(InventoryType.Inventory).Slots[_PlayerModel.PetShopInfo.PetIndexs[1]].Item;
		}
		if (_PlayerModel.CraftInfo.CraftMaterialIndex != -1)
		{
			lockedItems[3] = GetInventory(InventoryType.Inventory).Slots[_PlayerModel.CraftInfo.CraftMaterialIndex].Item;
		}
		if (_PlayerModel.MassarceModeInfo.SelectedTicketIndex != -1)
		{
			lockedItems[4] = GetInventory(InventoryType.Inventory).Slots[_PlayerModel.MassarceModeInfo.SelectedTicketIndex].Item;
		}
		if (_PlayerModel.CloakInfo.CloakSlot != null)
		{
			lockedItems[5] = _PlayerModel.CloakInfo.CloakSlot.Item;
		}
		// Array.Sort is not stable, so items that compare equal may swap places from one sort to
		// the next.
		Array.Sort(inventory.Slots, delegate(InventorySlot slot1, InventorySlot slot2)
		{
			return SlotItemCompare(slot1, slot2);
		});
		for (int i = 0; i < inventory.Slots.Length; i++)
		{
			inventory.Slots[i].SlotIdx = i;
			// After renumbering, each slot is matched by reference against the recorded items.
			ResetLockIndexs(lockedItems, inventory.Slots[i]);
			this.SendEvent(new InventorySlotModifyEvent(InventoryType.Inventory, i, inventory.Slots[i].InventoryIdx, false));
		}
	}
	/// <summary>
	/// Sort order: filled slots before empty ones, then by item type, equipment type and item ID.
	/// Skill stones then go by skill ID with higher levels first, and support gems by gem ID with
	/// higher levels first. After that come higher tier, higher quality and finally the larger
	/// stack.
	/// </summary>
	public int SlotItemCompare(InventorySlot slot1, InventorySlot slot2)
	{
		if (slot1.Item == null && slot2.Item == null)
		{
			return 0;
		}
		if (slot2.Item == null)
		{
			return -1;
		}
		if (slot1.Item == null)
		{
			return 1;
		}
		ItemConfigSO itemConfig = GetItemConfig(slot1.Item.ItemID);
		ItemConfigSO itemConfig2 = GetItemConfig(slot2.Item.ItemID);
		if (itemConfig.Type < itemConfig2.Type)
		{
			return -1;
		}
		if (itemConfig.Type > itemConfig2.Type)
		{
			return 1;
		}
		if (itemConfig.Type == ItemType.Equipment)
		{
			Equipment equipment = slot1.Item as Equipment;
			Equipment equipment2 = slot2.Item as Equipment;
			if (equipment.EquipmentType < equipment2.EquipmentType)
			{
				return -1;
			}
			if (equipment.EquipmentType > equipment2.EquipmentType)
			{
				return 1;
			}
		}
		if (itemConfig.ItemID < itemConfig2.ItemID)
		{
			return -1;
		}
		if (itemConfig.ItemID > itemConfig2.ItemID)
		{
			return 1;
		}
		if (itemConfig.Type == ItemType.SkillStone)
		{
			SkillStone skillStone = slot1.Item as SkillStone;
			SkillStone skillStone2 = slot2.Item as SkillStone;
			if (skillStone.skill.SkillID < skillStone2.skill.SkillID)
			{
				return -1;
			}
			if (skillStone.skill.SkillID > skillStone2.skill.SkillID)
			{
				return 1;
			}
			if (skillStone.skill.Level > skillStone2.skill.Level)
			{
				return -1;
			}
			if (skillStone.skill.Level < skillStone2.skill.Level)
			{
				return 1;
			}
		}
		if (itemConfig.Type == ItemType.SupportGem)
		{
			SupportGem supportGem = slot1.Item as SupportGem;
			SupportGem supportGem2 = slot2.Item as SupportGem;
			if (supportGem.SupportGemID < supportGem2.SupportGemID)
			{
				return -1;
			}
			if (supportGem.SupportGemID > supportGem2.SupportGemID)
			{
				return 1;
			}
			if (supportGem.GemLevel > supportGem2.GemLevel)
			{
				return -1;
			}
			if (supportGem.GemLevel < supportGem2.GemLevel)
			{
				return 1;
			}
		}
		if (slot1.Item is IHasTier hasTier && slot2.Item is IHasTier hasTier2)
		{
			if (hasTier.GetTier() > hasTier2.GetTier())
			{
				return -1;
			}
			if (hasTier.GetTier() < hasTier2.GetTier())
			{
				return 1;
			}
		}
		if (slot1.Item is IHasQuality hasQuality && slot2.Item is IHasQuality hasQuality2)
		{
			if (hasQuality.GetQuality() > hasQuality2.GetQuality())
			{
				return -1;
			}
			if (hasQuality.GetQuality() < hasQuality2.GetQuality())
			{
				return 1;
			}
		}
		if (itemConfig.MaxStackSize > 1 && slot1.Amount > slot2.Amount)
		{
			return -1;
		}
		return 0;
	}
	/// <summary>
	/// Moves each stored slot index to the slot whose item matches a recorded one by reference.
	/// Views for the observed pet and the trinket are updated from model state.
	/// </summary>
	public void ResetLockIndexs(Item[] lockedItems, InventorySlot slot)
	{
		if (lockedItems[0] != null && slot.Item == lockedItems[0])
		{
			_PlayerModel.CraftInfo.ItemSlotIndex = slot.SlotIdx;
		}
		if (lockedItems[1] != null && slot.Item == lockedItems[1])
		{
			_PlayerModel.PetShopInfo.PetIndexs[0] = slot.SlotIdx;
		}
		if (lockedItems[2] != null && slot.Item == lockedItems[2])
		{
			_PlayerModel.PetShopInfo.PetIndexs[1] = slot.SlotIdx;
		}
		if (lockedItems[3] != null && slot.Item == lockedItems[3])
		{
			_PlayerModel.CraftInfo.CraftMaterialIndex = slot.SlotIdx;
		}
		if (lockedItems[4] != null && slot.Item == lockedItems[4])
		{
			_PlayerModel.MassarceModeInfo.SelectedTicketIndex = slot.SlotIdx;
		}
		if (lockedItems[5] != null && slot.Item == lockedItems[5])
		{
			CloakView.Instance.SlotIndex = slot.SlotIdx;
		}
		if (_PlayerModel.CurrentObservePet != null && slot.Item == _PlayerModel.CurrentObservePet)
		{
			PetInformationView.instance.SlotIndex = slot.SlotIdx;
		}
		if (_PlayerModel.Trinket != null && slot.Item == _PlayerModel.Trinket)
		{
			TrinketView.Instance.SlotIndex = slot.SlotIdx;
		}
	}
	/// <summary>
	/// Selects the slot whose equipment the cloak will devour. The new slot is locked and the
	/// previously chosen one unlocked, possibly in another inventory. Passing null clears the
	/// selection and only unlocks.
	/// </summary>
	public void SetDevouredEquipment(InventorySlot inventorySlot)
	{
		int unlockedSlotIndex = -1;
		InventoryType inventoryType = InventoryType.Inventory;
		if (_PlayerModel.CloakInfo.ConsumeEquipmentSlot != null)
		{
			unlockedSlotIndex = _PlayerModel.CloakInfo.ConsumeEquipmentSlot.SlotIdx;
			inventoryType = _PlayerModel.CloakInfo.ConsumeEquipmentSlot.InventoryType;
		}
		int lockedSlotIndex = -1;
		InventoryType lockedInventoryType = InventoryType.Inventory;
		if (inventorySlot != null)
		{
			lockedSlotIndex = inventorySlot.SlotIdx;
			lockedInventoryType = inventorySlot.InventoryType;
		}
		_PlayerModel.CloakInfo.ConsumeEquipmentSlot = inventorySlot;
		this.SendEvent(new CloakDevourModifyEvent(inventorySlot));
		ModifyLockedSlotIndex(lockedSlotIndex, unlockedSlotIndex, lockedInventoryType, inventoryType);
	}
	/// <summary>
	/// Only an unlocked legendary that is not a cloak can be devoured, and only when the cloak
	/// allows devouring at the chosen index. The item also needs at least one suffix stat that the
	/// cloak does not already carry in its other devour entries. Those are the suffixes from index
	/// 3 on, except the one being replaced.
	/// </summary>
	public bool CanDevourEquipment(Item item)
	{
		Cloak cloak = _PlayerModel.CloakInfo.CloakSlot?.Item as Cloak;
		if (item == null || item.IsLocked || cloak == null || !cloak.CanDevourEquipment(_PlayerModel.CloakInfo.DevourEquipIndex))
		{
			return false;
		}
		if (GetItemConfig(item.ItemID).Type != ItemType.Equipment || (item as IHasQuality).GetQuality() != QualityType.Legend || (item as Equipment).EquipmentType == EquipmentType.Cloak)
		{
			return false;
		}
		IHasSuffix hasSuffix = item as IHasSuffix;
		List<int> excludedStatsIDs = new List<int>();
		// Cloak suffix entry i+3 is devour slot i. The slot being replaced is left out, so its own
		// stat may be chosen again.
		for (int i = 3; i < cloak.GetSuffixStatsEntries().Count; i++)
		{
			if (i - 3 != _PlayerModel.CloakInfo.DevourEquipIndex)
			{
				excludedStatsIDs.Add(cloak.GetSuffixStatsEntries()[i].StatsID);
			}
		}
		List<int> needStatsIDs = new List<int>();
		for (int j = 0; j < hasSuffix.GetSuffixStatsEntries().Count; j++)
		{
			needStatsIDs.Add(hasSuffix.GetSuffixStatsEntries()[j].StatsID);
		}
		if (this.GetUtility<Utility>().GetRandomTFromArray(needStatsIDs, excludedStatsIDs, out int _) == 0)
		{
			return false;
		}
		return true;
	}
	/// <summary>
	/// Repeats the CanDevourEquipment checks and takes the random suffix stat they pick. It writes
	/// that stat into the cloak's devour slot, upgrades the cloak, consumes the devoured item and
	/// clears the selection.
	/// </summary>
	public void DevourEquipment(InventorySlot slot)
	{
		if (slot != null && CanDevourEquipment(slot.Item))
		{
			Equipment equipment = slot.Item as Equipment;
			Cloak cloak = _PlayerModel.CloakInfo.CloakSlot.Item as Cloak;
			if (equipment == null || cloak == null)
			{
				return;
			}
			IHasSuffix hasSuffix = equipment;
			List<int> excludedStatsIDs = new List<int>();
			for (int i = 3; i < cloak.GetSuffixStatsEntries().Count; i++)
			{
				if (i - 3 != _PlayerModel.CloakInfo.DevourEquipIndex)
				{
					excludedStatsIDs.Add(cloak.GetSuffixStatsEntries()[i].StatsID);
				}
			}
			List<int> needStatsIDs = new List<int>();
			for (int j = 0; j < hasSuffix.GetSuffixStatsEntries().Count; j++)
			{
				needStatsIDs.Add(hasSuffix.GetSuffixStatsEntries()[j].StatsID);
			}
			// This random pick is separate from the one made inside CanDevourEquipment.
			if (this.GetUtility<Utility>().GetRandomTFromArray(needStatsIDs, excludedStatsIDs, out int selectedStatsId) == 0)
			{
				return;
			}
			for (int k = 0; k < hasSuffix.GetSuffixStatsEntries().Count; k++)
			{
				if (selectedStatsId == hasSuffix.GetSuffixStatsEntries()[k].StatsID)
				{
					cloak.DevourEquipment(_PlayerModel.CloakInfo.DevourEquipIndex, hasSuffix.GetSuffixStatsEntries()[k]);
					UpgradeCloak(cloak);
					break;
				}
			}
			// One item is consumed from the devoured slot, and ConsumeFromSlot then releases its
			// lock.
			ConsumeItem(slot.SlotIdx, slot.InventoryType);
			// With the item gone, the selection is cleared and ModifyLockedSlotIndex releases the
			// old slot again.
			SetDevouredEquipment(null);
			this.SendEvent(default(DevourEquipmentEvent));
		}
	}
	/// <summary>
	/// After an upgrade, the name is re-read from config by ID and the transmog is recorded. An
	/// equipped cloak has all equipment stats rebuilt in Remove, Update, Add order.
	/// </summary>
	public void UpgradeCloak(Cloak cloak)
	{
		cloak.Upgrade();
		cloak.ItemName = GetItemConfig(cloak.ItemID).ItemName;
		UnlockEquipTransmog(cloak);
		InventorySlot cloakSlot = _PlayerModel.CloakInfo.CloakSlot;
		if (cloakSlot != null && cloakSlot.Item == cloak)
		{
			if (cloakSlot.InventoryType == InventoryType.Equipment)
			{
				RemoveAllEquipStats();
				UpdateEquipItem();
				AddAllEquipStats();
			}
			this.SendEvent(new InventorySlotModifyEvent(cloakSlot.InventoryType, cloakSlot.SlotIdx, cloakSlot.InventoryIdx, true));
		}
	}
	/// <summary>
	/// Text for the item guide, showing each modifier's possible range instead of a rolled value.
	/// Normal items span six StandardDiffValue steps, while legendaries and cloaks span one. Cloak
	/// primary stats show only the base value.
	/// </summary>
	public string GetGuideStatsEntryString(int statsEntryId, bool isCloak, StatsPositionType statsPositionType, bool isLengary = false)
	{
		string result = "";
		StatsModifierConfigSO statsModifierConfig = GetStatsModifierConfig(statsEntryId);
		if (statsModifierConfig.SpecialEffect != 0)
		{
			result = result + new LocalizedString("AttributeTable", statsModifierConfig.SpecialEffect.ToString()).GetLocalizedString() + "\n";
		}
		for (int i = 0; i < statsModifierConfig.statsModifierConfig.Count; i++)
		{
			StatsModifierConfig modifierConfig = statsModifierConfig.statsModifierConfig[i];
			string conditionText = "";
			if (modifierConfig.StatsConditionType != 0)
			{
				conditionText = new LocalizedString("AttributeTable", modifierConfig.StatsConditionType.ToString()).GetLocalizedString();
			}
			string attributeText = new LocalizedString("AttributeTable", modifierConfig.AttributeType.ToString()).GetLocalizedString();
			string modifierText = new LocalizedString("AttributeTable", modifierConfig.ModifierType.ToString()).GetLocalizedString();
			float minValue = statsModifierConfig.statsModifierConfig[i].StandardValue;
			int diffSteps = (isLengary || isCloak) ? 1 : 6;
			// Example: StandardValue 3 and StandardDiffValue 2 give (3 - 15) for normal gear and
			// (3 - 5) for a legendary.
			float maxValue = minValue + (float)diffSteps * statsModifierConfig.statsModifierConfig[i].StandardDiffValue;
			if (modifierConfig.ModifierType == ModifierType.Multiply || modifierConfig.ModifierType == ModifierType.MultiplySeperate)
			{
				minValue *= 100f;
				maxValue *= 100f;
			}
			minValue = Mathf.RoundToInt(minValue);
			maxValue = Mathf.RoundToInt(maxValue);
			string valueText = "";
			if (modifierConfig.ModifierType == ModifierType.Increase && !modifierConfig.AttributeType.ToString().Contains("Percent"))
			{
				if (modifierConfig.AttributeType == StatsType.HPRegenPerSec_TenTimes || modifierConfig.AttributeType == StatsType.MPRegenPerSec_TenTimes)
				{
					minValue *= 0.1f;
					maxValue *= 0.1f;
				}
				valueText += string.Format("({0} - {1})", minValue, maxValue);
			}
			else
			{
				valueText += string.Format("({0}% - {1}%)", minValue, maxValue);
			}
			if (isCloak && statsPositionType == StatsPositionType.Primary)
			{
				valueText = minValue.ToString();
				if (modifierConfig.ModifierType != ModifierType.Increase || modifierConfig.AttributeType.ToString().Contains("Percent"))
				{
					valueText += "%";
				}
			}
			result = result + conditionText + attributeText + " " + modifierText + " " + valueText + "\n";
		}
		// The stat's faith types are appended on one line.
		string faithText = "";
		for (int j = 0; j < statsModifierConfig.FaithTypes.Count; j++)
		{
			faithText += new LocalizedString("GameInfoTable", statsModifierConfig.FaithTypes[j] + "_FaithType").GetLocalizedString() + " ";
		}
		result += faithText;
		return result;
	}

	/// <summary>
	/// Groups storable gems for the gem repository. Skill stones of level 1 to 20 map to groups 0
	/// to 19, support gems of level 1 to 3 to 20 to 22, and soul stones of level 1 to 20 to 23 to
	/// 42. Anything else gives -1. These are the 43 groups that WithdrawGem and GetWithdrawableGem
	/// accept.
	/// </summary>
	public static int GetGemGroup(Item item)
	{
		if (item is SkillStone skill && skill.skill is { Level: >= 1 and <= ItemManageSystem.MAXSHOPSLOT })
		{
			if (skill.ItemID == ItemDB.SkillStone)
			{
				return skill.skill.Level - 1;
			}
			if (skill.ItemID == ItemDB.SoulStone)
			{
				return 23 + skill.skill.Level - 1;
			}
			return -1;
		}
		if (item is SupportGem supportGem && supportGem.ItemID == ItemDB.SupportGem && supportGem.GemLevel is >= 1 and <= 3)
		{
			return ItemManageSystem.MAXSHOPSLOT + supportGem.GemLevel - 1;
		}
		return -1;
	}

	/// <summary>
	/// Beyond a valid group, only stones whose skill ID is -1 and support gems whose gem ID is -1
	/// can be stored.
	/// </summary>
	internal static bool CanStoreGem(Item item)
	{
		if (GetGemGroup(item) < 0)
		{
			return false;
		}
		if (item is SkillStone skill)
		{
			return skill.skill.SkillID == -1;
		}
		return ((SupportGem)item).SupportGemID == -1;
	}

	/// <summary>
	/// Moves a whole stack into the first empty, unlocked, available slot of the target, growing
	/// the slot array by 32 when none is free. Returns the target index, or -1. It updates neither
	/// ItemCount nor events; the callers do that.
	/// </summary>
	private static int StoreGem(InventorySlot source, Inventory target)
	{
		if (source.IsLocked || !source.IsAvaliable || source.Amount <= 0 || !CanStoreGem(source.Item))
		{
			return -1;
		}
		int targetIndex = Array.FindIndex(target.Slots, s => s.Item == null && !s.IsLocked && s.IsAvaliable);
		if (targetIndex < 0)
		{
			targetIndex = target.Slots.Length;
			// New slots are created with their index, so SlotIdx matches their position.
			Array.Resize(ref target.Slots, targetIndex + 32);
			for (int index = targetIndex; index < target.Slots.Length; index++)
			{
				target.Slots[index] = new InventorySlot(target, index);
			}
		}
		target.Slots[targetIndex].Item = source.Item;
		target.Slots[targetIndex].Amount = source.Amount;
		source.Item = null;
		source.Amount = 0;
		return targetIndex;
	}

	/// <summary>
	/// Deposits a bag item into the gem repository. The slot must be a usable bag slot and the same
	/// object the bag array holds at its SlotIdx, so a slot reference left over from an earlier
	/// layout is refused.
	/// </summary>
	public bool DepositGem(InventorySlot source)
	{
		if (!CanAdjust() || source == null || source.InventoryType != InventoryType.Inventory || source.Item == null || source.Item.IsLocked)
		{
			return false;
		}
		Inventory inventory = GetInventory(InventoryType.Inventory);
		if (source.SlotIdx < 0 || source.SlotIdx >= GetUnlockedSlotCount(InventoryType.Inventory) || !ReferenceEquals(inventory.Slots[source.SlotIdx], source))
		{
			return false;
		}
		Inventory target = GetInventory(InventoryType.GemRepository);
		int targetSlot = StoreGem(source, target);
		if (targetSlot < 0)
		{
			return false;
		}
		ModifyInventoryItemCount(source.InventoryType, -1);
		ModifyInventoryItemCount(InventoryType.GemRepository, 1);
		this.SendEvent(new InventorySlotModifyEvent(source.InventoryType, source.SlotIdx, 0, false));
		this.SendEvent(new InventorySlotModifyEvent(InventoryType.GemRepository, targetSlot, 0, false));
		return true;
	}

	/// <summary>
	/// Takes the first withdrawable gem of a group and moves it into the first bag slot on the
	/// current page that accepts it.
	/// </summary>
	public bool WithdrawGem(int group)
	{
		if (!CanAdjust() || group < 0 || group >= 43)
		{
			return false;
		}
		InventorySlot source = GetWithdrawableGem(group);
		if (source == null)
		{
			return false;
		}
		GetBatchRange(InventoryType.Inventory, false, out var targetStart, out var targetEnd);
		Inventory inventory = GetInventory(InventoryType.Inventory);
		for (int targetIndex = targetStart; targetIndex < targetEnd; targetIndex++)
		{
			InventorySlot target = inventory.Slots[targetIndex];
			if (WithdrawGem(source, source.Item, target))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Returns the first repository slot in the group that holds a stack and is available, with
	/// neither the slot nor the item locked.
	/// </summary>
	public InventorySlot GetWithdrawableGem(int group)
	{
		if (group < 0 || group >= 43)
		{
			return null;
		}
		return Array.Find(GetInventory(InventoryType.GemRepository).Slots, s => s.Item != null && s.Amount > 0 && s.IsAvaliable && !s.IsLocked && !s.Item.IsLocked && GetGemGroup(s.Item) == group);
	}

	/// <summary>
	/// Moves a gem from a repository slot to an empty bag slot on the current page. The expected
	/// item must still be in the source, and both slots must sit at their own index in their
	/// arrays, so a stale drag is refused.
	/// </summary>
	public bool WithdrawGem(InventorySlot source, Item expectedItem, InventorySlot target)
	{
		if (source == null || expectedItem == null || target == null || !CanAdjust() || source.InventoryType != InventoryType.GemRepository || !source.IsAvaliable || !ReferenceEquals(source.Item, expectedItem) || expectedItem.IsLocked || GetGemGroup(expectedItem) < 0 || target.InventoryType != InventoryType.Inventory || target.Item != null || !target.IsAvaliable || !CanSwap(source, target))
		{
			return false;
		}
		InventorySlot[] repositorySlots = GetInventory(InventoryType.GemRepository).Slots;
		InventorySlot[] inventorySlots = GetInventory(InventoryType.Inventory).Slots;
		GetBatchRange(InventoryType.Inventory, false, out var targetStart, out var targetEnd);
		if (source.SlotIdx < 0 || source.SlotIdx >= repositorySlots.Length || !ReferenceEquals(repositorySlots[source.SlotIdx], source) || target.SlotIdx < targetStart || target.SlotIdx >= targetEnd || !ReferenceEquals(inventorySlots[target.SlotIdx], target))
		{
			return false;
		}
		// MoveStack is called with a stack limit of 1; zero moved counts as failure.
		if (InventoryBatchRules.MoveStack(source, target, 1) == 0)
		{
			return false;
		}
		// The target was empty, so the bag always gains one filled slot. The repository loses one
		// only when its stack is now empty.
		ModifyInventoryItemCount(InventoryType.Inventory, 1);
		if (source.Item == null)
		{
			ModifyInventoryItemCount(InventoryType.GemRepository, -1);
		}
		this.SendEvent(new InventorySlotModifyEvent(InventoryType.Inventory, target.SlotIdx, 0, false));
		this.SendEvent(new InventorySlotModifyEvent(InventoryType.GemRepository, source.SlotIdx, 0, false));
		return true;
	}

	/// <summary>
	/// Sorts every gem-repository slot and sends a single event, for index 0.
	/// </summary>
	private void SortGemRepository()
	{
		Inventory inventory = GetInventory(InventoryType.GemRepository);
		SortUnprotectedSlots(inventory, 0, inventory.Slots.Length);
		this.SendEvent(new InventorySlotModifyEvent(InventoryType.GemRepository, 0, 0, false));
	}

	/// <summary>
	/// Sorts only the movable slots in the range, meaning unlocked and available slots with no
	/// locked item. It writes them back into the positions movable slots held, so protected slots
	/// stay where they are. SlotIdx is renumbered for every slot in the range.
	/// </summary>
	private void SortUnprotectedSlots(Inventory storage, int start, int end)
	{
		InventorySlot[] unprotectedSlots = storage.Slots.Skip(start).Take(end - start).Where(s => !s.IsLocked && s.IsAvaliable && s.Item?.IsLocked != true).ToArray();
		Array.Sort(unprotectedSlots, (InventorySlot slot1, InventorySlot slot2) => SlotItemCompare(slot1, slot2));
		int sortedIndex = 0;
		for (int i = start; i < end; i++)
		{
			if (!storage.Slots[i].IsLocked && storage.Slots[i].IsAvaliable && storage.Slots[i].Item?.IsLocked != true)
			{
				storage.Slots[i] = unprotectedSlots[sortedIndex++];
			}
			storage.Slots[i].SlotIdx = i;
		}
	}

	/// <summary>
	/// Created on first use when the save has no list.
	/// </summary>
	public List<BuybackEntry> GetBuybackItems()
	{
		HeroSaveData heroSaveData = _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx];
		return heroSaveData.BuybackItems ?? (heroSaveData.BuybackItems = new List<BuybackEntry>());
	}

	/// <summary>
	/// Puts a sold stack back into the first free, unlocked, usable bag slot for the recorded gold.
	/// error is ActionChanged for the wrong screen or a stale or invalid entry, BuybackNoGold or
	/// BuybackNoSpace on those failures, and empty on success.
	/// </summary>
	public bool TryBuyback(BuybackEntry entry, out string error)
	{
		error = "ActionChanged";
		// The entry must still be in this hero's buyback list, so an entry already restored or
		// pushed out is refused.
		if (GameCore.GameState.Value != GameStates.MainScreen || entry?.Item == null || entry.Amount <= 0 || entry.Gold < 0 || !GetBuybackItems().Contains(entry))
		{
			return false;
		}
		if (_GameCoreModel.GameSaveData.GetSharedCurrency(SharedCurrencyType.Gold) < entry.Gold)
		{
			error = "BuybackNoGold";
			return false;
		}
		Inventory inventory = GetInventory(InventoryType.Inventory);
		for (int i = 0; i < GetUnlockedSlotCount(InventoryType.Inventory); i++)
		{
			InventorySlot slot = inventory.Slots[i];
			if (slot.Item != null || slot.IsLocked)
			{
				continue;
			}
			GetBuybackItems().Remove(entry);
			slot.Item = entry.Item;
			slot.Amount = entry.Amount;
			// Negative gold skips the gain multiplier, so exactly the recorded amount is paid.
			ModifySharedCurrency(SharedCurrencyType.Gold, -entry.Gold);
			ModifyInventoryItemCount(InventoryType.Inventory, 1);
			this.SendEvent(new InventorySlotModifyEvent(InventoryType.Inventory, i, 0, false));
			this.SendEvent(new BuybackChangedEvent());
			error = "";
			return true;
		}
		error = "BuybackNoSpace";
		return false;
	}

	/// <summary>
	/// Splits amount off a bag or chest stack into an empty slot on the same page. amount must be
	/// at least 1, less than the stack and within the stack limit. Example: splitting 10 off 30
	/// leaves 20 in place.
	/// </summary>
	public bool TrySplitStack(InventorySlot source, Item expected, int amount, out string error)
	{
		error = "ActionChanged";
		if (GameCore.GameState.Value != GameStates.MainScreen || source == null || expected == null || !ReferenceEquals(source.Item, expected) || source.IsLocked || expected.IsLocked || (source.InventoryType != InventoryType.Inventory && source.InventoryType != InventoryType.Repository))
		{
			return false;
		}
		Inventory inventory = GetInventory(source.InventoryType);
		if (source.SlotIdx < 0 || source.SlotIdx >= GetUnlockedSlotCount(source.InventoryType) || !ReferenceEquals(inventory.Slots[source.SlotIdx], source))
		{
			return false;
		}
		if (amount < 1 || amount >= source.Amount || amount > GetItemConfig(expected.ItemID).MaxStackSize)
		{
			error = "SplitInvalid";
			return false;
		}
		int pageSize = source.InventoryType == InventoryType.Inventory ? 50 : 80;
		// Page bounds come from the source slot: bag slot 57 searches 50 to 99, limited by the
		// unlocked slot count.
		int pageStart = source.SlotIdx / pageSize * pageSize;
		int pageEnd = Math.Min(pageStart + pageSize, GetUnlockedSlotCount(source.InventoryType));
		for (int i = pageStart; i < pageEnd; i++)
		{
			InventorySlot destination = inventory.Slots[i];
			if (destination.Item != null || destination.IsLocked || !CanSwap(source, destination))
			{
				continue;
			}
			destination.Item = expected.CopyStack();
			destination.Amount = amount;
			source.Amount -= amount;
			ModifyInventoryItemCount(source.InventoryType, 1);
			this.SendEvent(new InventorySlotModifyEvent(source.InventoryType, i, 0, false));
			this.SendEvent(new InventorySlotModifyEvent(source.InventoryType, source.SlotIdx, 0, false));
			error = "";
			return true;
		}
		error = "SplitNoSpace";
		return false;
	}
}
