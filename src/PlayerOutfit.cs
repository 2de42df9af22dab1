/*
 * Draws the character's look from the hero save. Each equipment slot and each appearance part maps
 * to actions that push one sprite label into one or more SpriteResolvers, and SetWeaponType turns
 * on the one Animator layer that fits the equipped weapon and offhand. InitResolver runs in Awake
 * so the maps exist before Start applies every slot and part once. Start then subscribes to
 * inventory, outfit and appearance events that re-apply the affected labels. A slot's label comes
 * from GetEquipLabel: a transmog look when CanTransmog allows it, otherwise the equipped item's
 * own name. With IsCreateCharacter set, OnEnable and Start apply nothing themselves, and on the
 * start screen the save is picked by HeroSaveSlotIdx.
 */
using QFramework;
using UnityEngine;
using UnityEngine.U2D.Animation;

public class PlayerOutfit : MonoBehaviour,IController
{
    //动画机
    public Animator PlayerAnimator;

    //头盔
    [Header("头盔")]
    public SpriteResolver HelmetResolver;

    //胸甲
    [Header("胸甲")]
    public SpriteResolver ChestResolver;
    /// <summary>
    /// Together with ChestResolver these four resolvers all receive the same Chest label, each
    /// under its own category as set up in InitResolver.
    /// </summary>
    public SpriteResolver LeftArm;
    public SpriteResolver Left2Arm;
    public SpriteResolver RightArm;
    public SpriteResolver Rigth2Arm;

    //手套
    [Header("手套")]
    public SpriteResolver LeftHandResolver;
    public SpriteResolver RightHandResolver;
    //裤子
    [Header("裤子")]
    public SpriteResolver LeftLegResolver;
    /// <summary>
    /// The Legs label is written to both thigh resolvers and to LowerBodyResolver.
    /// </summary>
    public SpriteResolver RightLegResolver;
    public SpriteResolver LowerBodyResolver;
    //脚
    [Header("脚")]
    public SpriteResolver LeftFootResolver;
    /// <summary>
    /// The Boots label is written to both feet and to both little-leg resolvers.
    /// </summary>
    public SpriteResolver RightFootResolver;
    public SpriteResolver LeftLittleLegResolver;
    public SpriteResolver RightLittleLegResolver;

    //披风
    [Header("披风")]
    public SpriteResolver CloakResolver;

    //武器
    [Header("武器")]
    public SpriteResolver LeftHandWeaponResolver;
    /// <summary>
    /// Weapon draws into RightHandWeaponResolver and Offhand into LeftHandWeaponResolver. A bow, or
    /// a staff with no usable offhand, also writes its label into the offhand resolver.
    /// </summary>
    public SpriteResolver RightHandWeaponResolver;

    //发型
    [Header("发型")]
    public SpriteResolver FrontHairResolver;
    /// <summary>
    /// The Hair part label goes to both hair resolvers. The save's HairColor value indexes
    /// HairColors, which tints both hair renderers and MeimaoRenderer.
    /// </summary>
    public SpriteResolver BackHairResolver;
    public SpriteRenderer MeimaoRenderer;
    public Color[] HairColors;

    [Header("眼睛")]
    public SpriteResolver EyeResolver;
    /// <summary>
    /// The Eye part label is applied to both eye resolvers.
    /// </summary>
    public SpriteResolver EyeShoujiResolver;

    //是否创建角色时的展示形象
    public bool IsCreateCharacter;
    
    //存档槽序号
    public int HeroSaveSlotIdx;

    //部位和部件映射  部件类型  分割前方法和默认皮肤类型
    private System.Collections.Generic.Dictionary<EquipmentSlotType, (System.Action<string>[], string)> _SlotResolverMap;

    //部位和部件映射  部件类型  分割前方法和默认皮肤类型
    private System.Collections.Generic.Dictionary<PlayerPartType, (System.Action<string>[], string)> _PartResolverMap;

    /// <summary>
    /// Taken in Awake, after the maps are built; it supplies inventories and the item configs read
    /// for transmog labels.
    /// </summary>
    private ItemManageSystem _ItemManageSystem;
    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }
    public void Awake()
    {
        // Builds both resolver maps first, because Start and every event handler iterate or index
        // them.
        InitResolver();
        _ItemManageSystem = this.GetSystem<ItemManageSystem>();
    }

    private void OnEnable()
    {
        // In the character-creation display the animation layers are not driven from the save
        // here.
        if (IsCreateCharacter)
        {
            return;
        }
        // Runs on every enable, so the layer weights follow the current gear each time the object
        // becomes active again.
        SetWeaponType();
    }

    // Start is called before the first frame update
    void Start()
    {
        if (!IsCreateCharacter)
        {
            // Applies the whole outfit once before subscribing, so later events only have to
            // redraw what changed.
            InitPlayerOutfit();
            this.RegisterEvent<InventorySlotModifyEvent>(e =>
            {
                if (e.InventoryType == InventoryType.Equipment)
                {
                    // The event carries only a slot index, so the slot's EquipmentSlotType is read
                    // from the equipment inventory (index 0) to know which part to redraw.
                    EquipmentSlotType slotType =
                        ((EquipmentSlot)_ItemManageSystem.GetInventory(e.InventoryType, 0).Slots[e.SlotIdx])
                        .EquipmentSlotType;
                    // Slot types without a map entry, such as Ring or Belt, change nothing
                    // visible.
                    if (_SlotResolverMap.ContainsKey(slotType))
                    {
                        SetResolverLabel(slotType, GetEquipLabel(slotType, GetHeroSaveData().EquipTransmogDict[slotType]));
                    }
                    // Weapon and offhand depend on each other through the shared offhand resolver
                    // and the animation layer, so a change to either re-picks the layer and
                    // redraws both.
                    if (slotType == EquipmentSlotType.Weapon || slotType == EquipmentSlotType.Offhand)
                    {
                        SetWeaponType();
                        // Offhand is drawn before Weapon so that a bow or a lone staff, which also
                        // writes into the offhand resolver, has the final say there.
                        SetResolverLabel(EquipmentSlotType.Offhand,
                            GetEquipLabel(EquipmentSlotType.Offhand, GetHeroSaveData().EquipTransmogDict[EquipmentSlotType.Offhand]));
                        SetResolverLabel(EquipmentSlotType.Weapon,
                            GetEquipLabel(EquipmentSlotType.Weapon, GetHeroSaveData().EquipTransmogDict[EquipmentSlotType.Weapon]));
                    }
                }
            }).UnRegisterWhenGameObjectDestroyed(gameObject);

            this.RegisterEvent<PlayerOutfitSetEvent>(e =>
            {
                SetWeaponType();
                //刷新所有皮肤
                foreach (EquipmentSlotType slotType in _SlotResolverMap.Keys)
                {
                    SetResolverLabel(slotType, GetEquipLabel(slotType, GetHeroSaveData().EquipTransmogDict[slotType]));
                }
            }).UnRegisterWhenGameObjectDestroyed(gameObject);

            this.RegisterEvent<PlayerAppearanceSetEvent>(e =>
            {
                foreach (PlayerPartType partType in _PartResolverMap.Keys)
                {
                    // Uses the overload that builds the label from the saved part index.
                    SetResolverLabel(partType);
                }
                // The part loop above runs first and fills in a missing HairColor entry with 0, so
                // indexing PlayerPartDict here does not miss the key.
                SetHairColor(GetHeroSaveData().PlayerPartDict[PlayerPartType.HairColor]);
            }).UnRegisterWhenGameObjectDestroyed(gameObject);
        }
    }

    //初始化角色装备
    public void InitPlayerOutfit()
    {
        // Same sequence as the outfit and appearance event handlers combined: layers, then every
        // slot, then every part and the hair color.
        SetWeaponType();
        //刷新所有皮肤
        foreach (EquipmentSlotType slotType in _SlotResolverMap.Keys)
        {
            SetResolverLabel(slotType, GetEquipLabel(slotType, GetHeroSaveData().EquipTransmogDict[slotType]));
        }
        foreach (PlayerPartType partType in _PartResolverMap.Keys)
        {
            SetResolverLabel(partType);
        }
        SetHairColor(GetHeroSaveData().PlayerPartDict[PlayerPartType.HairColor]);
    }

    /// <summary>
    /// Each entry pairs the actions that write a label into every resolver the slot or part covers,
    /// each under its category, with a default label. For slots, Item2 is the fallback that
    /// GetSlotItemLabel returns when the slot is empty or unavailable. Helmet goes through
    /// SetHelmetLabel rather than a direct resolver call.
    /// </summary>
    public void InitResolver()
    {
        //头盔
        _SlotResolverMap = new()
        {
            {EquipmentSlotType.Helmet,(new System.Action<string>[]{s=>SetHelmetLabel(s)},"Normal") },
            {
                EquipmentSlotType.Chest,
                (
                new System.Action<string>[] {
                    s => {ChestResolver.SetCategoryAndLabel("qugan", s);},
                    s => {LeftArm.SetCategoryAndLabel("zuoshangbi", s);},
                    s => {Left2Arm.SetCategoryAndLabel("zuoxiaobi", s);},
                    s => {RightArm.SetCategoryAndLabel("youshangbi", s);},
                    s => {Rigth2Arm.SetCategoryAndLabel("youxiaobi", s);}
                    }
                ,
                "Normal"
                )
            },
            {
                EquipmentSlotType.Gloves,
                (
                new System.Action<string>[] {
                    s => {LeftHandResolver.SetCategoryAndLabel("zuoquan", s);},
                    s => {RightHandResolver.SetCategoryAndLabel("youquan", s);}
                    }
                ,
                "Normal"
                )
            },
            {
                EquipmentSlotType.Legs,
                (
                new System.Action<string>[] {
                    s => {LeftLegResolver.SetCategoryAndLabel("zuodatui", s);},
                    s => {RightLegResolver.SetCategoryAndLabel("youdatui", s);},
                    s => {LowerBodyResolver.SetCategoryAndLabel("xiashenD", s);}
                    }
                ,
                "Normal"
                )
            },
            {
                EquipmentSlotType.Boots,
                (
                new System.Action<string>[] {
                    s => {LeftFootResolver.SetCategoryAndLabel("zuojiao", s);},
                    s => {RightFootResolver.SetCategoryAndLabel("youjiao", s);},
                    s => {LeftLittleLegResolver.SetCategoryAndLabel("zuoxiaotui", s);},
                    s => {RightLittleLegResolver.SetCategoryAndLabel("youxiaotui", s);}
                    }
                ,
                "Normal"
                )
            },
            {EquipmentSlotType.Cloak,(new System.Action<string>[]{s=>CloakResolver.SetCategoryAndLabel("pifeng", s)},"Normal") },
            {EquipmentSlotType.Offhand,(new System.Action<string>[]{s=>LeftHandWeaponResolver.SetCategoryAndLabel("wuqiR", s)},"Normal") },
            {EquipmentSlotType.Weapon,(new System.Action<string>[]{s=>RightHandWeaponResolver.SetCategoryAndLabel("wuqiL", s)},"Normal") },
        };
        //部件和解析器映射
        _PartResolverMap = new()
        {
            {PlayerPartType.Hair,(
            new System.Action<string>[]
            {
                s => {FrontHairResolver.SetCategoryAndLabel("qianfa", s);},
                s => {BackHairResolver.SetCategoryAndLabel("houfa", s);}
            }
            ,
            "Hair0"
            )},
            {
                PlayerPartType.Eye,
                (
                    new System.Action<string>[]
                    {
                        s => {EyeResolver.SetCategoryAndLabel("yanjing", s);},
                        s => {EyeShoujiResolver.SetCategoryAndLabel("yanjingshouji", s);}
                    }
                    ,
                    "Eye0"
                )
            }
        };
    }

    public void SetHelmetLabel(string label)
    {
        HelmetResolver.SetCategoryAndLabel("toukui", label);
        // Each helmet change switches both hair renderers back on, whatever the label.
        FrontHairResolver.GetComponent<SpriteRenderer>().enabled = true;
        BackHairResolver.GetComponent<SpriteRenderer>().enabled = true;
    }

    /// <summary>
    /// Draws one slot's label across its resolvers, with a weapon case. An empty or unavailable
    /// weapon slot first redraws the offhand. A bow, or a staff with no usable offhand, writes the
    /// given label into the offhand resolver and then draws "Arrow" or "Normal" in the weapon
    /// resolver. Example: a bow with label L gives offhand=L and weapon="Arrow". Slots are fetched
    /// by casting slotType to an index, so EquippedInventory.Slots must follow EquipmentSlotType
    /// order.
    /// </summary>
    public void SetResolverLabel(EquipmentSlotType slotType, string label)
    {
        //武器  当前武器不可用时  转到副手武器
        InventorySlot slot = GetHeroSaveData().EquippedInventory.Slots[(int)slotType];
        if (slot.Item == null || slot.IsAvaliable == false)
        {
            if (slotType == EquipmentSlotType.Weapon)
            {
                // This call cannot loop, because only the Weapon slot recurses and it passes
                // Offhand.
                SetResolverLabel(EquipmentSlotType.Offhand,
                    GetEquipLabel(EquipmentSlotType.Offhand, GetHeroSaveData().EquipTransmogDict[EquipmentSlotType.Offhand]));
            }
        }
        else
        {
            Equipment weapon = slot.Item as Equipment;
            InventorySlot offSlot = GetHeroSaveData().EquippedInventory.Slots[(int)EquipmentSlotType.Offhand];
            // A bow always claims the offhand resolver. A staff claims it only when the offhand
            // slot is empty or unavailable, so a staff with an offhand leaves the offhand's own
            // look in place.
            if (weapon.EquipmentType == EquipmentType.Weapon_Bow ||
                (weapon.EquipmentType == EquipmentType.Weapon_Staff && (offSlot.Item == null || offSlot.IsAvaliable == false)))
            {
                foreach (System.Action<string> action in _SlotResolverMap[EquipmentSlotType.Offhand].Item1)
                {
                    action(label);
                }
                if (weapon.EquipmentType == EquipmentType.Weapon_Staff)
                {
                    label = "Normal";
                }
                if (weapon.EquipmentType == EquipmentType.Weapon_Bow)
                {
                    label = "Arrow";
                }
            }
        }

        // Runs in every case, including after the recursive offhand redraw, so the slot's own
        // resolvers always receive the final label.
        foreach (System.Action<string> action in _SlotResolverMap[slotType].Item1)
        {
            action(label);
        }
    }

    //获取装备外观皮肤
    public string GetEquipLabel(EquipmentSlotType slotType, EquipTransmogInfo equipTransmogInfo)
    {

        // Whenever the transmog cannot be shown, the equipped item's own look, or the slot
        // default, is used instead.
        if (!CanTransmog(slotType, equipTransmogInfo))
        {
            return GetSlotItemLabel(slotType);
        }
        return GetTransmogLabel(equipTransmogInfo);
    }

    //外观在格子里是否能展示
    public bool CanTransmog(EquipmentSlotType slotType, EquipTransmogInfo equipTransmogInfo)
    {
        //饰品部位无外观
        if (slotType == EquipmentSlotType.Ring || slotType == EquipmentSlotType.Trinket || slotType == EquipmentSlotType.Necklace || slotType == EquipmentSlotType.Belt)
        {
            return false;
        }
        // A slot with no transmog entry, or an entry whose ItemID is -1, shows the equipped item.
        if (!GetHeroSaveData().EquipTransmogDict.ContainsKey(slotType) || equipTransmogInfo.ItemID == -1)
        {
            return false;
        }
        InventorySlot slot = GetHeroSaveData().EquippedInventory.Slots[(int)slotType];
        //武器  在可用状态且和外观兵器类型一致才可以
        if (slotType == EquipmentSlotType.Weapon || slotType == EquipmentSlotType.Offhand)
        {
            // A weapon or offhand look shows only over a usable item whose EquipmentType equals
            // that of the transmog item's config. For example, a sword look is not applied over an
            // equipped bow.
            if (slot.Item == null || slot.IsAvaliable == false)
            {
                return false;
            }
            if ((slot.Item as Equipment).EquipmentType != (_ItemManageSystem.GetItemConfig(equipTransmogInfo.ItemID) as EquipmentConfigSO).EquipmentType)
            {
                return false;
            }
            
        }

        return true;
    }

    //获取商品的默认皮肤
    public string GetSlotItemLabel(EquipmentSlotType slotType)
    {
        InventorySlot slot = GetHeroSaveData().EquippedInventory.Slots[(int)slotType];
        if (slot.Item == null || slot.IsAvaliable == false)
        {
            // This default is "Normal" for every slot in the map.
            return _SlotResolverMap[slotType].Item2;
        }
        else
        {
            Equipment slotItem = (slot.Item as Equipment);
            // Items above tier 3 use the "En" label unless they are Legend quality. A non-Legend
            // tier 4 item gives ItemName+"En", a tier 3 item gives ItemName, and a Legend tier 5
            // item gives ItemName.
            bool IsEnhance = slotItem.GetTier() > 3;
            if (slotItem.Quality == QualityType.Legend)
            {
                IsEnhance = false;
            }
            return IsEnhance ? slotItem.ItemName + "En" : slotItem.ItemName;
        }
    }

    //获取外观的皮肤
    public string GetTransmogLabel(EquipTransmogInfo equipTransmogInfo)
    {
        // An ItemID of -2 selects the plain "Normal" look. Any other ID is looked up in the item
        // configs, and "En" is added when the stored entry is marked enhanced.
        if (equipTransmogInfo.ItemID == -2)
        {
            return "Normal";
        }
        else
        {
            string itemName = _ItemManageSystem.GetItemConfig(equipTransmogInfo.ItemID).ItemName;
            return equipTransmogInfo.IsEnhance ? itemName + "En" : itemName;
        }
    }

    //刷新解析器  根据存档中选择的部件更新
    public void SetResolverLabel(PlayerPartType partType)
    {
        // Repairs the save before reading it: a null dictionary, or any missing Hair, Eye or
        // HairColor entry, is set to index 0 in the save object itself.
        HeroSaveData heroSaveData = GetHeroSaveData();
        if (heroSaveData.PlayerPartDict == null)
        {
            heroSaveData.PlayerPartDict = new()
            {
                {PlayerPartType.Hair,0},
                {PlayerPartType.Eye,0},
                {PlayerPartType.HairColor,0},
            };
        }
        if (!heroSaveData.PlayerPartDict.ContainsKey(PlayerPartType.Hair))
        {
            heroSaveData.PlayerPartDict[PlayerPartType.Hair] = 0;
        }
        if (!heroSaveData.PlayerPartDict.ContainsKey(PlayerPartType.Eye))
        {
            heroSaveData.PlayerPartDict[PlayerPartType.Eye] = 0;
        }
        if (!heroSaveData.PlayerPartDict.ContainsKey(PlayerPartType.HairColor))
        {
            heroSaveData.PlayerPartDict[PlayerPartType.HairColor] = 0;
        }
        // The label is the enum name plus the index, so Hair with index 2 gives "Hair2", the same
        // pattern as the "Hair0" and "Eye0" defaults.
        string label = partType.ToString() + heroSaveData.PlayerPartDict[partType].ToString();
        foreach (System.Action<string> action in _PartResolverMap[partType].Item1)
        {
            action(label);
        }
    }

    /// <summary>
    /// Applies a label supplied by the caller to the part's resolvers, without reading or repairing
    /// the save.
    /// </summary>
    public void SetResolverLabel(PlayerPartType partType, string label)
    {
        foreach (System.Action<string> action in _PartResolverMap[partType].Item1)
        {
            action(label);
        }
    }

    public void SetHairColor(int colorIdx)
    {
        // colorIdx must be a valid index into HairColors. The same color tints the front hair, the
        // back hair and MeimaoRenderer.
        FrontHairResolver.GetComponent<SpriteRenderer>().color = HairColors[colorIdx];
        BackHairResolver.GetComponent<SpriteRenderer>().color = HairColors[colorIdx];
        MeimaoRenderer.color = HairColors[colorIdx];
    }

    //获取当前控制的英雄存档
    public HeroSaveData GetHeroSaveData()
    {
        // On the start screen no hero is active yet, so the save is picked directly by
        // HeroSaveSlotIdx.
        if (GameCore.GameState.Value != GameStates.StartScreen)
        {
            return this.SendQuery(new HeroSaveQuery());
        }
        else
        {
            return this.GetModel<GameCoreModel>().GameSaveData.HeroSaveDatas[HeroSaveSlotIdx];
        }
    }

    /// <summary>
    /// Picks exactly one animator layer, in this order. No usable weapon turns all layers off. A
    /// bow picks Bow, whatever the offhand. With no usable offhand, a giant sword or hammer picks
    /// TwoHand, a staff picks Staff, a wand picks Wand, and anything else picks OneHand. With an
    /// offhand, an EquipmentType value of 11 or less picks DuelWear, Offhand_Magic picks Wand, and
    /// anything else picks OneHand.
    /// </summary>
    public void SetWeaponType()
    {
        HeroSaveData heroSaveData = GetHeroSaveData();
        InventorySlot weaponSlot = heroSaveData.EquippedInventory.Slots[(int)EquipmentSlotType.Weapon];
        //关闭互斥动画层
        if (weaponSlot.Item == null || weaponSlot.IsAvaliable == false)
        {
            for (int i = 0; i < PlayerAnimator.layerCount; i++)
            {
                PlayerAnimator.SetLayerWeight(i, 0);
            }
            return;
        }
        Equipment weapon = weaponSlot.Item as Equipment;
        //打开当前互斥动画层
        if (weapon.EquipmentType == EquipmentType.Weapon_Bow)
        {
            SwitchWeaponLayer(WeaponWearType.Bow);
            return;
        }
        InventorySlot offhandSlot = heroSaveData.EquippedInventory.Slots[(int)EquipmentSlotType.Offhand];
        if (offhandSlot.Item == null || offhandSlot.IsAvaliable == false)
        {
            if (weapon.EquipmentType == EquipmentType.Weapon_GiantSword ||
                weapon.EquipmentType == EquipmentType.Weapon_Hammer)
            {
                SwitchWeaponLayer(WeaponWearType.TwoHand);
            }
            else if (weapon.EquipmentType == EquipmentType.Weapon_Staff)
            {
                SwitchWeaponLayer(WeaponWearType.Staff);
            }
            else if (weapon.EquipmentType == EquipmentType.Weapon_Wand)
            {
                SwitchWeaponLayer(WeaponWearType.Wand);
            }
            else
            {
                SwitchWeaponLayer(WeaponWearType.OneHand);
            }
            return;
        }
        Equipment offhand = offhandSlot.Item as Equipment;
        if ((int)offhand.EquipmentType <= 11)
        {
            SwitchWeaponLayer(WeaponWearType.DuelWear);
        }
        else if (offhand.EquipmentType == EquipmentType.Offhand_Magic)
        {
            SwitchWeaponLayer(WeaponWearType.Wand);
        }
        else
        {
            SwitchWeaponLayer(WeaponWearType.OneHand);
        }
    }

    public void SwitchWeaponLayer(WeaponWearType weaponWearType)
    {
        // Clears every layer's weight first, so only one weapon layer can be active at a time.
        for (int i = 0; i < PlayerAnimator.layerCount; i++)
        {
            PlayerAnimator.SetLayerWeight(i, 0);
        }
        // The layer is found by the enum's name, so WeaponWearType.Bow needs a layer named "Bow".
        // If no such layer exists, GetLayerIndex returns -1 and all layers stay at weight 0.
        int layerIdx = PlayerAnimator.GetLayerIndex(weaponWearType.ToString());
        if (layerIdx != -1)
        {
            PlayerAnimator.SetLayerWeight(layerIdx, 1);
        }
    }
}
