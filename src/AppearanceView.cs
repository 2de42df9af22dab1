/*
 * Runs the appearance (transmog) screen: for the selected equipment slot tab it fills
 * AppearanceRoot with pooled buttons, one per unlocked appearance, and lets the player step hair
 * style, eye style and hair color while PlayerOutfit previews each change. All edits go into
 * dictionary copies of the hero save taken in OnEnable, and OnClickConfirm hands them to
 * TransmogSystem. OnDisable reloads the saved transmogs, redraws, reapplies the saved hair, eye
 * and color to PlayerOutfit and calls InitPlayerOutfit, so previews that were never confirmed do
 * not stay on the model.
 */
using System.Collections.Generic;
using QFramework;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Pool;
using UnityEngine.UI;

public class AppearanceView : MonoBehaviour, IController
{
    public GameObject AppearanceSlot;
    public Transform AppearanceRoot;
    public Sprite NoneAppearanceSprite;
    public Sprite[] EmptyAppearanceSprite;
    public List<ToggleEntry> EquipSlotTypeEntries;
    public TextMeshProUGUI HairPartText;
    public TextMeshProUGUI EyePartText;
    public Image ColorImage;

    public PlayerOutfit PlayerOutfit;

    /// <summary>
    /// Released buttons are only deactivated and stay under AppearanceRoot, so the active children
    /// of the root are the buttons currently shown.
    /// </summary>
    private ObjectPool<GameObject> _AppearanceSlotPool;

    private ItemManageSystem _ItemManageSystem;
    private TransmogSystem _TransmogSystem;

    /// <summary>
    /// Tab index from 0 to 7, mapped by GetEquipmentSlotTypeByIdx, of the list last drawn; the
    /// inventory event and ClearTransmog redraw this index.
    /// </summary>
    private int _CurrentEquipSlotIdx;
    /// <summary>
    /// Working transmog choice per slot, changed by clicks and passed on only by OnClickConfirm.
    /// </summary>
    private Dictionary<EquipmentSlotType, EquipTransmogInfo> _EquipTransmogDict;

    /// <summary>
    /// Working hair, eye and hair color indices, bounded by the three setters below.
    /// </summary>
    private Dictionary<PlayerPartType, int> _PlayerPartDict;

    private void Start()
    {
        _ItemManageSystem = this.GetSystem<ItemManageSystem>();
        _TransmogSystem = this.GetSystem<TransmogSystem>();
        // Collection check is on, with default capacity 10 and max size 10000; Get reactivates a
        // button and Release hides it.
        _AppearanceSlotPool = new ObjectPool<GameObject>(() =>
        {
            return Instantiate(AppearanceSlot);
        }, go =>
        {
            go.SetActive(true);
        }, go =>
        {
            go.SetActive(false);
        }, go =>
        {
            Destroy(go);
        }, true, 10, 10000);

        for (int i = 0; i < EquipSlotTypeEntries.Count; i++)
        {
            // Each tab toggle redraws the list for the index it reports.
            EquipSlotTypeEntries[i].OnToggle += SwitchEquipSlotType;
        }

        // Redraw when an equipment slot whose type is the tab on screen changes, because the
        // weapon and offhand marks depend on what is equipped.
        this.RegisterEvent<InventorySlotModifyEvent>(e =>
        {
            if (e.InventoryType == InventoryType.Equipment &&
                (_ItemManageSystem.GetInventory(InventoryType.Equipment,0).Slots[e.SlotIdx] as EquipmentSlot).EquipmentSlotType == GetEquipmentSlotTypeByIdx(_CurrentEquipSlotIdx))
            {
                RefreshAppearanceView(_CurrentEquipSlotIdx);
            }
        }).UnRegisterWhenGameObjectDestroyed(gameObject);

        // Calls the first tab's handler directly so a list is drawn as soon as the view starts.
        EquipSlotTypeEntries[0].OnToggle(EquipSlotTypeEntries[0].ToggleIdx);
    }

    private void OnEnable()
    {
        // New dictionaries are built, so preview edits change these copies and not the
        // dictionaries the query returned.
        _PlayerPartDict = new Dictionary<PlayerPartType, int>(this.SendQuery(new HeroSaveQuery()).PlayerPartDict);
        _EquipTransmogDict = new Dictionary<EquipmentSlotType, EquipTransmogInfo>(this.SendQuery(new HeroSaveQuery()).EquipTransmogDict);

        // Label text is the localized word, a space, and the index, e.g. index 3 gives the hair
        // word followed by " 3".
        HairPartText.text = new LocalizedString("GameInfoTable", "Hair").GetLocalizedString() + " " + _PlayerPartDict[PlayerPartType.Hair].ToString();
        EyePartText.text = new LocalizedString("GameInfoTable", "Eye").GetLocalizedString() + " " + _PlayerPartDict[PlayerPartType.Eye].ToString();
        ColorImage.color = PlayerOutfit.HairColors[_PlayerPartDict[PlayerPartType.HairColor]];
    }

    private void OnDisable()
    {
        // Unconfirmed picks are discarded here by reloading from the save before redrawing.
        _EquipTransmogDict = new Dictionary<EquipmentSlotType, EquipTransmogInfo>(this.SendQuery(new HeroSaveQuery()).EquipTransmogDict);
        RefreshAppearanceView(_CurrentEquipSlotIdx);
        
        Dictionary<PlayerPartType, int> playerPartDict = this.SendQuery(new HeroSaveQuery()).PlayerPartDict;
        PlayerOutfit.SetHairColor(playerPartDict[PlayerPartType.HairColor]);
        // The label is the enum name joined to the index, so Hair with index 3 gives "Hair3".
        PlayerOutfit.SetResolverLabel(PlayerPartType.Hair, PlayerPartType.Hair + playerPartDict[PlayerPartType.Hair].ToString());
        PlayerOutfit.SetResolverLabel(PlayerPartType.Eye, PlayerPartType.Eye + playerPartDict[PlayerPartType.Eye].ToString());
        PlayerOutfit.InitPlayerOutfit();
    }

    public void SwitchEquipSlotType(int idx)
    {
        RefreshAppearanceView(idx);
    }

    public EquipmentSlotType GetEquipmentSlotTypeByIdx(int idx)
    {
        // Any index outside 0 to 7 yields EquipmentSlotTypeMax.
        switch (idx)
        {
            case 0:
                return EquipmentSlotType.Helmet;
            case 1:
                return EquipmentSlotType.Chest;
            case 2:
                return EquipmentSlotType.Gloves;
            case 3:
                return EquipmentSlotType.Legs;
            case 4:
                return EquipmentSlotType.Boots;
            case 5:
                return EquipmentSlotType.Cloak;
            case 6:
                return EquipmentSlotType.Weapon;
            case 7:
                return EquipmentSlotType.Offhand;
            default:
                return EquipmentSlotType.EquipmentSlotTypeMax;
        }
    }

    public void RefreshAppearanceView(int transmogIdx)
    {
        // Only active buttons are released; the inactive ones are already in the pool, and
        // releasing one twice would trip the pool's collection check.
        for (int i = 0; i < AppearanceRoot.childCount; i++)
        {
            if (AppearanceRoot.GetChild(i).gameObject.activeSelf)
            {
                _AppearanceSlotPool.Release(AppearanceRoot.GetChild(i).gameObject);
            }
        }
        EquipmentSlotType equipSlotType = GetEquipmentSlotTypeByIdx(transmogIdx);

        // Each entry of this list becomes one button in list order, which SetSelect depends on.
        EquipmentType equipType = _TransmogSystem.GetTransmogEquipmentType(equipSlotType);
        List<EquipTransmogInfo> equipAppearanceInfoList = _TransmogSystem.GetUnlockedTransmogs(equipType);

        for (int i = 0; i < equipAppearanceInfoList.Count; i++)
        {
            // ItemID -1 uses NoneAppearanceSprite and -2 uses EmptyAppearanceSprite at the tab
            // index, so that array needs an entry for each tab; any other ID uses the item's icon,
            // or its enhanced icon when IsEnhance is set.
            if (equipAppearanceInfoList[i].ItemID == -1)
            {
                InitTransmogSlot(NoneAppearanceSprite, equipAppearanceInfoList[i], equipSlotType);
            }
            else if (equipAppearanceInfoList[i].ItemID == -2)
            {
                InitTransmogSlot(EmptyAppearanceSprite[transmogIdx], equipAppearanceInfoList[i], equipSlotType);
            }
            else
            {
                EquipmentConfigSO equipmentConfig = _ItemManageSystem.GetItemConfig(equipAppearanceInfoList[i].ItemID) as EquipmentConfigSO;
                Sprite sprite = equipAppearanceInfoList[i].IsEnhance ? equipmentConfig.EnhanceItemIcon : equipmentConfig.ItemIcon;
                InitTransmogSlot(sprite, equipAppearanceInfoList[i], equipSlotType);
            }
        }

        _CurrentEquipSlotIdx = transmogIdx;
    }

    public void InitTransmogSlot(Sprite equipmentSprite, EquipTransmogInfo equipAppearanceInfo, EquipmentSlotType equipmentSlotType)
    {
        // Child 1 of a button holds the icon and child 2 is the selection mark, shown when this
        // entry equals the working choice for the slot.
        var heroSaveData = this.SendQuery(new HeroSaveQuery());

        GameObject transmogSlotGameObject = _AppearanceSlotPool.Get();
        transmogSlotGameObject.transform.GetChild(1).GetComponent<Image>().sprite = equipmentSprite;

        transmogSlotGameObject.transform.GetChild(2).gameObject.SetActive(equipAppearanceInfo.Equals(_EquipTransmogDict[equipmentSlotType]));
        // The equipment inventory is indexed by the numeric value of the slot type.
        Equipment equipment = _ItemManageSystem.GetInventory(InventoryType.Equipment, 0).Slots[(int)equipmentSlotType].Item as Equipment;

        // For weapon and offhand with an item equipped, the -1 entry's mark is recomputed when the
        // saved choice is a real item: it shows only if the equipped item's type differs from that
        // saved appearance's type, and the working copy is not consulted.
        if (equipmentSlotType == EquipmentSlotType.Weapon || equipmentSlotType == EquipmentSlotType.Offhand)
        {
            if (equipment != null)
            {
                if (equipAppearanceInfo.ItemID == -1 && heroSaveData.EquipTransmogDict[equipmentSlotType].ItemID != -1)
                {
                    EquipmentType heroAppearanceEquipType = (_ItemManageSystem.GetItemConfig(heroSaveData.EquipTransmogDict[equipmentSlotType].ItemID) as EquipmentConfigSO).EquipmentType;
                    transmogSlotGameObject.transform.GetChild(2).gameObject.SetActive(equipment.EquipmentType != heroAppearanceEquipType);
                }
            }
        }

        // Moving the button last keeps the active buttons in the same order as the unlocked list.
        transmogSlotGameObject.transform.SetParent(AppearanceRoot, false);
        transmogSlotGameObject.transform.SetAsLastSibling();
        // Removes the listener left from the button's previous use before binding this entry.
        transmogSlotGameObject.GetComponent<Button>().onClick.RemoveAllListeners();
        transmogSlotGameObject.GetComponent<Button>().onClick.AddListener(() => OnClickTransmogSlot(equipmentSlotType, equipAppearanceInfo));
    }

    public void OnClickTransmogSlot(EquipmentSlotType equipmentSlotType, EquipTransmogInfo equipAppearanceInfo)
    {
        // Changes only the working copy and the preview label; nothing reaches the save here.
        _EquipTransmogDict[equipmentSlotType] = equipAppearanceInfo;

        PlayerOutfit.SetResolverLabel(equipmentSlotType, PlayerOutfit.GetEquipLabel(equipmentSlotType, equipAppearanceInfo));
        SetSelect(equipmentSlotType, equipAppearanceInfo);
    }

    public void SetSelect(EquipmentSlotType equipmentSlotType, EquipTransmogInfo equipAppearanceInfo)
    {
        // The n-th active button is paired with the n-th unlocked entry, which holds only because
        // RefreshAppearanceView drew the buttons from this same list for this slot type.
        List<EquipTransmogInfo> equipAppearanceInfoList = _TransmogSystem.GetUnlockedTransmogs(_TransmogSystem.GetTransmogEquipmentType(equipmentSlotType));
        int idx = 0;

        for (int i = 0; i < AppearanceRoot.childCount; i++)
        {
            if (AppearanceRoot.GetChild(i).gameObject.activeSelf)
            {
                AppearanceRoot.GetChild(i).GetChild(2).gameObject.SetActive(equipAppearanceInfoList[idx].Equals(equipAppearanceInfo));
                idx++;
            }
        }
    }

    public void OnClickConfirm()
    {
        _TransmogSystem.SetPlayerOutfit(_PlayerPartDict, _EquipTransmogDict);
    }

    public void SetPlayerHairPart(int modifyValue)
    {
        // Hair index stays within 0 to 7; a step that would leave that range is ignored, e.g. at 7
        // a +1 gives 8 and the method returns unchanged.
        if (_PlayerPartDict[PlayerPartType.Hair] + modifyValue >= 8 || 
            _PlayerPartDict[PlayerPartType.Hair] + modifyValue < 0)
            return;

        _PlayerPartDict[PlayerPartType.Hair] += modifyValue;
        HairPartText.text = new LocalizedString("GameInfoTable", "Hair").GetLocalizedString() + " " + _PlayerPartDict[PlayerPartType.Hair].ToString();
        PlayerOutfit.SetResolverLabel(PlayerPartType.Hair, PlayerPartType.Hair + _PlayerPartDict[PlayerPartType.Hair].ToString());
    }

    public void SetPlayerEyePart(int modifyValue)
    {
        // Eye index stays within 0 to 4, with the same rule.
        if (_PlayerPartDict[PlayerPartType.Eye] + modifyValue >= 5 ||
            _PlayerPartDict[PlayerPartType.Eye] + modifyValue < 0)
            return;

        _PlayerPartDict[PlayerPartType.Eye] += modifyValue;
        EyePartText.text = new LocalizedString("GameInfoTable", "Eye").GetLocalizedString() + " " + _PlayerPartDict[PlayerPartType.Eye].ToString();
        PlayerOutfit.SetResolverLabel(PlayerPartType.Eye, PlayerPartType.Eye + _PlayerPartDict[PlayerPartType.Eye].ToString());
    }

    public void SetHairColor(int modifyValue)
    {
        // Color index must stay a valid index into HairColors.
        if (_PlayerPartDict[PlayerPartType.HairColor] + modifyValue >= PlayerOutfit.HairColors.Length ||
            _PlayerPartDict[PlayerPartType.HairColor] + modifyValue < 0)
            return;

        _PlayerPartDict[PlayerPartType.HairColor] += modifyValue;
        ColorImage.color = PlayerOutfit.HairColors[_PlayerPartDict[PlayerPartType.HairColor]];
        PlayerOutfit.SetHairColor(_PlayerPartDict[PlayerPartType.HairColor]);
    }

    public void ClearTransmog()
    {
        // After the system clears, the working copy is reloaded from the save so the redraw shows
        // the cleared state.
        _TransmogSystem.ClearTransmog();
        _EquipTransmogDict = new Dictionary<EquipmentSlotType, EquipTransmogInfo>(this.SendQuery(new HeroSaveQuery()).EquipTransmogDict);
        RefreshAppearanceView(_CurrentEquipSlotIdx);
    }

    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }
}
