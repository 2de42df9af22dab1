// The start's scenes: the blacksmith, cloak, trinket, transmog and the skill book (shared/scenes/craft-skills.md).
using System;
using System.Linq;
using TMPro;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    /// <summary>
    /// Builds the hub's craft pieces in a fixed order: the blacksmith's craft view, the skill book
    /// inside core's skill panel, the HUD without battle cooldowns, the transmog panel, then the
    /// chest's gem page. The gem page searches built for the Chest panel and is skipped when none
    /// is there, so that panel has to be built before this call.
    /// </summary>
    static void CraftMain(MainSceneManager hub)
    {
        CraftViewPanel(hub.BlackSmith.NPCPanel.transform);
        SkillBookPanel(core.SkillPanel.transform);
        MainInfoHud(false);
        TransmogPanel();
        GemStoragePage();
    }

    /// <summary>
    /// The battle scene gets the HUD with cooldown displays (MainInfoHud(true)) and the active soul
    /// skill view on the canvas.
    /// </summary>
    static void CraftBattle(BattleManager battle)
    {
        MainInfoHud(true);
        // The active soul skills, one pooled slot each.
        var soul = Add<ActiveSoulSkillView>("ActiveSoulSkillView", canvas);
        // The view gets only the slot prefab; no slot instance is added here.
        soul.SoulSkillPrefab = Prefab<ActiveSoulSkillSlotView>("ActiveSoulSkillSlot");
    }

    static void CraftPrefabs(ExtraPanelManager extra)
    {
        // The support pick prefab has three GemLevel toggles and an entry per listed gem id. The
        // tag filter is added last, after every entry exists.
        extra.SupportPickView = Prefab("SupportPickView", root =>
        {
            var view = root.AddComponent<SupportGemView>();
            view.SupportGemToggles = Placeholders.Array<Toggle>(3, "GemLevel", view);
            // The level-1 gems the pick view offers.
            foreach (int id in new[] { 13, 16, 19, 23, 24, 50 })
                Add<SupportPickEntry>("Gem" + id, view).SupportId = id;
            CraftTagFilter(view);
        });
        // The active pick has twelve tabs and four starting skills; the soul pick below has six
        // tabs and one skill.
        extra.SkillPickViewPrefab = SkillPickPrefab("SkillPickView", 12, new[] { SkillDB.HeavySlash, SkillDB.FireBall, SkillDB.IceArrow, SkillDB.SummonDevilDog });
        extra.SoulSkillPickViewPrefab = SkillPickPrefab("SoulSkillPickView", 6, new[] { SkillDB.PetTraining });
        extra.CloakView = Prefab<CloakView>("CloakView", view =>
        {
            // The four out arguments write straight into the view's fields, so name, icon, quality
            // image and info are set before the stat roots below.
            CraftItemInfo(view, out view.CloakName, out view.CloakIcon, out view.QualityIamge, out view.CloakInfo);
            view.PrefixRoot = Obj("Prefix", view);
            // This makes two prefix lines and five suffix lines; the trinket view below builds two
            // and four. Each line is a StatsRollView child named Prefix0, Prefix1 and so on, and
            // only its Text is kept in the array.
            view.PrefixStats = CraftRollLines("Prefix", 2, view.PrefixRoot);
            view.SuffixRoot = Obj("Suffix", view);
            view.SuffixStats = CraftRollLines("Suffix", 5, view.SuffixRoot);
            view.CloakLevelText = CraftPart<TextMeshProUGUI>("LevelText", view);
            view.CloakExpText = CraftPart<TextMeshProUGUI>("ExpText", view);
            view.StatsToSelectRoot = Obj("StatsToSelect", view, false);
            // Three choice texts, each a Text under a Choice0 to Choice2 object inside
            // StatsToSelectRoot, which is passed false like the devour root.
            view.StatsToSelectTexts = Enumerable.Range(0, 3).Select(i =>
                CraftPart<TextMeshProUGUI>("Text", Obj("Choice" + i, view.StatsToSelectRoot.transform).transform)).ToArray();
            // The level's new stat offered (three choices, picked by SelectStats), the devour panel and its button.
            view.SelectNewStatsBtn = BoundButton("SelectNewStats", view, view.InitBaseStatsChoices).gameObject;
            view.DevourEquipmentRoot = Obj("Devour", view, false);
            // The single devour slot view is not assigned to any field of the cloak view here.
            Add<CloakDevourSlotView>("DevourSlot", view.DevourEquipmentRoot.transform);
            BoundButton("DevourButton", view.DevourEquipmentRoot.transform, view.DevourEquipment);
            // DevourEquipBtns holds the inner Button objects, not their DevourSlot0 and
            // DevourSlot1 parents; both levels are passed false.
            view.DevourEquipBtns = Enumerable.Range(0, 2).Select(i =>
                Obj("Button", Obj("DevourSlot" + i, view, false).transform, false)).ToArray();
        });
        extra.TrinketView = Prefab<TrinketView>("TrinketView", view =>
        {
            // The trinket uses the same item info as the cloak, written into the trinket's own
            // name, icon, quality and info fields.
            CraftItemInfo(view, out view.TrinketName, out view.TrinketIcon, out view.QualityIamge, out view.TrinketInfo);
            view.PrefixRoot = Obj("Prefix", view);
            view.PrefixStats = CraftRollLines("Prefix", 2, view.PrefixRoot);
            view.SuffixRoot = Obj("Suffix", view);
            view.SuffixStats = CraftRollLines("Suffix", 4, view.SuffixRoot);
            // Adds one trinket skill slot at index 0 with its name and level shown, then five
            // support gem slots under inventory index 18.
            view.TrinketSkill = SkillSlotOf("TrinketSkill", view, SkillViewType.TrinketSkill, 0, true);
            SkillGems(view, 18);
        });
    }

    // A part of a view: a child holding a T, given no placeholders (Add's parts get them).
    static T CraftPart<T>(string name, Component parent) where T : Component =>
        Obj(name, parent).AddComponent<T>();

    // The item panels' common part: name, icon, quality and the base info.
    static void CraftItemInfo(Component view, out TextMeshProUGUI name, out Image icon, out Image quality, out EquipmentInformation info)
    {
        name = CraftPart<TextMeshProUGUI>("Name", view);
        icon = CraftPart<Image>("Icon", view);
        quality = CraftPart<Image>("Quality", view);
        // The info object is created here and filled with children of the same view. TrinketHint
        // is a plain GameObject passed false, not a component like the others.
        info = new EquipmentInformation
        {
            PotionFill = CraftPart<Image>("PotionFill", view),
            EquipmentBaseInfoText = CraftPart<TextMeshProUGUI>("BaseInfo", view),
            EquipmentBaseAttributeText = CraftPart<TextMeshProUGUI>("BaseAttribute", view),
            EquipmentRequireHint = CraftPart<TextMeshProUGUI>("RequireHint", view),
            TrinketHint = Obj("TrinketHint", view, false),
        };
    }

    // Stat lines, each text under a StatsRollView whose template row shows the roll's range.
    static TextMeshProUGUI[] CraftRollLines(string name, int count, GameObject parent) => Enumerable.Range(0, count).Select(i =>
    {
        // With name "Suffix" and count 5, this makes Suffix0 to Suffix4 under parent, each with
        // its own template row and text.
        var roll = CraftPart<StatsRollView>(name + i, parent.transform);
        // The template is a Slider with a Range text under it. It is switched off at once so the
        // template itself stays hidden.
        roll.RowTemplate = CraftPart<Slider>("Roll", roll);
        CraftPart<TextMeshProUGUI>("Range", roll.RowTemplate);
        roll.RowTemplate.gameObject.SetActive(false);
        // The array keeps only the Text of each line; the roll view and its template are not
        // returned.
        return CraftPart<TextMeshProUGUI>("Text", roll);
    }).ToArray();

    // A skill pick view: its tabs (the stone's tab is turned on) and an entry per skill offered.
    static GameObject SkillPickPrefab(string name, int tabs, int[] skills) => Prefab<SkillPickView>(name, view =>
    {
        // Placeholders.Array makes one toggle per tab: 12 for the skill pick and 6 for the soul
        // skill pick.
        view.SkillPickToggles = Placeholders.Array<Toggle>(tabs, "Tab", view);
        foreach (int id in skills)
        {
            // There is one entry per id in skills, named Skill plus the id. An empty array would
            // leave the view with only its tabs and the filter.
            var entry = Add<SkillPickEntry>("Skill" + id, view);
            entry.SkillId = id;
            entry.ReqPlayerLevel = 1;
        }
        // The filter comes after the entries, as in the support pick view.
        CraftTagFilter(view);
    });

    // The tag filter over a pick view's entries: its dropdown (with the picked tag in its caption)
    // and the count of entries shown.
    static void CraftTagFilter(Component view)
    {
        // The filter sits on the view's own GameObject; its dropdown and Count text are children
        // of the view.
        var filter = view.gameObject.AddComponent<PickTagFilter>();
        filter.Tags = CraftPart<TMP_Dropdown>("Tags", view);
        // The caption is a child of the dropdown and is assigned as its captionText, the text
        // TMP_Dropdown uses to show the picked option.
        filter.Tags.captionText = CraftPart<TextMeshProUGUI>("Caption", filter.Tags);
        filter.Count = CraftPart<TextMeshProUGUI>("Count", view);
    }

    // A skill slot; IsShowEquipInfo shows the skill's name and level (in SkillEquipInfo).
    static SkillSlotView SkillSlotOf(string name, Component parent, SkillViewType type, int idx, bool info = false)
    {
        // ViewType and SlotIdx say which skill the slot shows. For example, the HUD's click slot
        // is BaseAttack 0 and the trinket's slot is TrinketSkill 0.
        var slot = Add<SkillSlotView>(name, parent);
        slot.ViewType = type;
        slot.SlotIdx = idx;
        slot.IsShowEquipInfo = info;
        slot.SkillIcon = CraftPart<Image>("Icon", slot);
        // The Name and Level texts go under Info, which is passed false, so they share its
        // visibility.
        slot.SkillEquipInfo = Obj("Info", slot, false);
        slot.SkillName = CraftPart<TextMeshProUGUI>("Name", slot.SkillEquipInfo.transform);
        slot.SkillLevel = CraftPart<TextMeshProUGUI>("Level", slot.SkillEquipInfo.transform);
        // The soul toggle is hidden from the start. Its listener is added with UnityEventTools, an
        // editor API that stores it as a persistent listener saved with the object.
        slot.SoulActiveToggle = CraftPart<Toggle>("SoulActive", slot);
        slot.SoulActiveToggle.gameObject.SetActive(false);
        UnityEventTools.AddPersistentListener(slot.SoulActiveToggle.onValueChanged, slot.ActiveSoulSkill);
        // AutoCast is created, but no component is added to it here.
        slot.AutoCastSkillSlot = Obj("AutoCast", slot, false);
        return slot;
    }

    // An InventoryView over the slots given; the scene sets no capacity text on it.
    static InventoryView SkillInventory(string name, Component parent, InventoryType type, int idx, InventorySlotView[] slots)
    {
        // The view is built with Obj plus AddComponent rather than Add; the caller supplies slots
        // that are already made.
        var view = Obj(name, parent).AddComponent<InventoryView>();
        view.InventoryType = type;
        view.CurrentInventoryIdx = idx;
        // The toggle array is empty rather than null, so this view gets no tabs.
        view.InventoryToggles = new ToggleEntry[0];
        view.InventorySlotViews = slots;
        // Each slot gets a back-reference to this view, so none of the slots passed in may be
        // null.
        foreach (var slot in slots) slot.Parent = view;
        return view;
    }

    // The support gems of skill idx (0-9 the skill book's slots, 10-12 click, main and off hand, 18 the trinket).
    static InventoryView SkillGems(Component parent, int idx)
    {
        // Five gem slots, Gem0 to Gem4, go under a Gems child, and the GemView sits under the same
        // Gems object. For example, the skill book's row 3 calls this with idx 3.
        var gems = Obj("Gems", parent);
        var slots = Enumerable.Range(0, 5).Select(i => Add<InventorySlotView>("Gem" + i, gems.transform)).ToArray();
        return SkillInventory("GemView", gems.transform, InventoryType.SupportGem, idx, slots);
    }

    // ---- the skill book: the stones (0-5 active, 6-9 soul), their skills and gems, the hands' skills ----
    static void SkillBookPanel(Transform panel)
    {
        // Each of the ten rows holds a Stone, a Slot with that row's index, and a gem view with
        // the same index.
        var view = Add<SkillView>("SkillView", panel);
        view.SkillViewType = SkillViewType.SkillPanel;
        // stones collects the Stone slots so that one SkillEquip inventory can own all ten after
        // the loop. Building it earlier would leave nulls in the array and throw when Parent is
        // set.
        var stones = new InventorySlotView[10];
        view.SkillPanelSlotViews = new SkillSlotView[10];
        for (int i = 0; i < 10; i++)
        {
            var row = Obj("Skill" + i, view).transform;
            stones[i] = Add<InventorySlotView>("Stone", row);
            view.SkillPanelSlotViews[i] = SkillSlotOf("Slot", row, SkillViewType.SkillPanel, i, true);
            SkillGems(row, i);
        }
        SkillInventory("SkillEquip", view, InventoryType.SkillEquip, 0, stones);
        // Local helper for the three hand rows: a BaseAttack slot at idx with info shown, and gems
        // at 10 plus idx, so click, main hand and off hand get 10, 11 and 12. Only the row objects
        // are stored on the SkillView, not their slot views.
        GameObject Hand(string name, int idx)
        {
            var hand = Obj(name, view);
            SkillSlotOf("Slot", hand.transform, SkillViewType.BaseAttack, idx, true);
            SkillGems(hand.transform, 10 + idx);
            return hand;
        }
        view.ClickSkill = Hand("ClickSkill", 0);
        view.MainHandBaseAttackSkill = Hand("MainHand", 1);
        view.OffHandBaseAttackSkill = Hand("OffHand", 2);
    }

    // The HUD's skills: click and hand attacks and the cast order (slots 4-5 shown by MoreSkillSlot,
    // each under its own parent); in battle the cooldowns over them.
    static void MainInfoHud(bool battle)
    {
        // The HUD is added to the canvas in both scenes; IsBattle records which scene it is in.
        var info = Add<MainInfoView>("MainInfoView", canvas);
        info.IsBattle = battle;
        info.ClickSkillSlotView = SkillSlotOf("ClickSkill", info, SkillViewType.BaseAttack, 0);
        info.MainHandBaseAttackSlotView = SkillSlotOf("MainHand", info, SkillViewType.BaseAttack, 1);
        info.OffHandBaseAttackSlotView = SkillSlotOf("OffHand", info, SkillViewType.BaseAttack, 2);
        // Six Cast parents, Cast0 to Cast5, each hold one CastSeq slot with index i. The cooldowns
        // below are added to these parents, not to the slots.
        var casts = Enumerable.Range(0, 6).Select(i => Obj("Cast" + i, info)).ToArray();
        info.CastSeqSlotViews = casts.Select((c, i) => SkillSlotOf("Slot", c.transform, SkillViewType.CastSeq, i)).ToArray();
        // Outside battle the HUD stops here, with no cooldown displays.
        if (!battle) return;
        info.ClickAttackSkillCoolDown = Add<SkillCoolDownDisplay>("Cooldown", info.ClickSkillSlotView);
        // One cooldown goes under each cast parent, in the same order as CastSeqSlotViews; the
        // hand slots get none.
        info.SkillCastSeqCoolDowns = casts.Select(c => Add<SkillCoolDownDisplay>("Cooldown", c.transform)).ToArray();
    }

    // ---- the blacksmith's craft view ----
    static void CraftViewPanel(Transform panel)
    {
        var view = Add<CraftView>("CraftView", panel);
        // Local helper that adds any CraftSlotView subtype and sets its type and parent. It
        // returns the base type, hence the casts on the next two lines.
        CraftSlotView Slot<T>(string name, CraftItemType type) where T : CraftSlotView
        {
            var slot = Add<T>(name, view);
            slot.CraftItemType = type;
            slot.Parent = view;
            return slot;
        }
        view.CraftSlotView = Slot<CraftSlotView>("CraftSlot", CraftItemType.Item);
        view.MaterialSlotView = (MaterialSlotView)Slot<MaterialSlotView>("MaterialSlot", CraftItemType.Material);
        view.DustSlotView = (DustSlotView)Slot<DustSlotView>("DustSlot", CraftItemType.Dust);
        // Only the item and material slots are craft targets; the dust slot is left out.
        view.CraftTargetObjects = new[] { view.CraftSlotView.gameObject, view.MaterialSlotView.gameObject };

        // The pickers: a slot per craft currency (14-25) and stone upgrade material (26-28); a slot per dust (29-40).
        var pick = Add<CraftMaterialPick>("MaterialPick", view, false);
        // Twelve consecutive ids starting at ItemDB.MagicStone, one slot each, named Pick plus the
        // id.
        pick.CraftMaterialPickSlots = Enumerable.Range(ItemDB.MagicStone, 12).Select(id => MaterialPickSlot<CraftMaterialPickSlotView>(pick, id)).ToArray();
        // Three more slots: i = 0, 1, 2 gives ids from SkillStoneUpgradeMaterialLv1 up to it plus
        // 2, with currency types stepped the same way. The callback also sets each slot's Parent
        // to the pick.
        pick.StoneUpgradeMaterialPickSlots = Enumerable.Range(0, 3).Select(i => MaterialPickSlot<CraftMaterialPickSlotView>(pick, ItemDB.SkillStoneUpgradeMaterialLv1 + i, s =>
        {
            s.Parent = pick;
            s.StoneUpgradeMateiralType = SharedCurrencyType.SkillStoneUpgradeMaterialLv1 + i;
        })).ToArray();
        // The material slot holds this picker, which was passed false when it was added.
        view.MaterialSlotView.CraftMaterialPick = pick;
        var dust = Add<DustMaterialPick>("DustPick", view, false);
        // Dust uses the same layout, with twelve ids from NormalBraveDust and a stone upgrade
        // array that is empty, not null.
        dust.CraftMaterialPickSlots = Enumerable.Range(ItemDB.NormalBraveDust, 12).Select(id => MaterialPickSlot<DustMaterialPickSlotView>(dust, id)).ToArray();
        dust.StoneUpgradeMaterialPickSlots = new CraftMaterialPickSlotView[0];
        view.DustSlotView.CraftMaterialPick = dust;

        // Four stats entries whose StatsEntryIndex matches their place in the array, 0 to 3.
        view.StatsEntrys = Many<CraftStatsEntrySelectView>(4, "StatsEntry", view);
        for (int i = 0; i < 4; i++) view.StatsEntrys[i].StatsEntryIndex = i;
        // The guidance anchor in SystemLate picks the Polish toggle by (int)CraftMode.Polish, so
        // this array's order must follow CraftMode.
        view.CraftModeToggles = Many<ToggleEntry>(3, "Mode", view);
        for (int i = 0; i < 3; i++)
        {
            var entry = view.CraftModeToggles[i];
            entry.ToggleIdx = i;
            entry.Toggle = CraftPart<Toggle>("Toggle", entry);
            UnityEventTools.AddPersistentListener(entry.Toggle.onValueChanged, entry.SwitchOnToggle);
        }
        view.PolishButton = BoundButton("Polish", view, view.OnClickPolish);
        view.RefineButton = BoundButton("Refine", view, view.OnClickRefine);
        view.DecomposeView = Obj("Decompose", view, false);
        for (int q = 0; q < 4; q++)
        {
            // q is copied because the lambda would otherwise capture the single loop variable, and
            // every button would see its final value, 4. With the copy, DecomposeBelow2 calls
            // DecomposeQualityAndBelow(2).
            int quality = q;
            BoundButton("DecomposeBelow" + q, view.DecomposeView.transform, () => view.DecomposeQualityAndBelow(quality));
        }
        view.CraftSuccessLight = Effect("CraftSuccessLight");
        view.ShowNiceStatsToggle = CraftPart<Toggle>("ShowNiceStats", view);
        UnityEventTools.AddPersistentListener(view.ShowNiceStatsToggle.onValueChanged, view.ModifyShowNiceStatsTip);
        // SwitchBtn and its Button share one GameObject, and the Button's click calls the
        // SwitchBtn's Switch.
        view.ItemStatsPreviewBtn = Add<SwitchBtn>("ItemStatsPreview", view);
        view.ItemStatsPreviewBtn.Button = view.ItemStatsPreviewBtn.gameObject.AddComponent<Button>();
        UnityEventTools.AddPersistentListener(view.ItemStatsPreviewBtn.Button.onClick, view.ItemStatsPreviewBtn.Switch);

        // The preview of the stats the material may add, a pooled row per stat.
        var guide = view.ItemStatsPanel = Add<CraftItemGuideView>("ItemStatsPanel", view, false);
        guide.ItemGuideStats = Prefab("ItemGuideStats", root => Obj("Text", root.transform).AddComponent<TextMeshProUGUI>());
        // Local helper that writes a hidden group root to the out field and returns the transform
        // of its Stats child, where the rows go.
        Transform Group(string name, out GameObject root)
        {
            root = Obj(name, guide, false);
            return Obj("Stats", root.transform).transform;
        }
        // Prefix, Suffix and Chaos each get both a root and its Stats transform from one call.
        guide.PrefixStatsRoot = Group("Prefix", out guide.PrefixRoot);
        guide.SuffixStatsRoot = Group("Suffix", out guide.SuffixRoot);
        guide.ChaosStatsRoot = Group("Chaos", out guide.ChaosRoot);
    }

    /// <summary>
    /// Builds a pick slot named Pick plus the id. build runs after MaterialID is set, so a callback
    /// can read it; a null build is skipped.
    /// </summary>
    static T MaterialPickSlot<T>(CraftMaterialPick pick, int id, Action<T> build = null) where T : CraftMaterialPickSlotView
    {
        var slot = Add<T>("Pick" + id, pick);
        slot.MaterialID = id;
        build?.Invoke(slot);
        return slot;
    }

    // ---- the chest's gem page: a count and a withdraw button per gem group (GetGemGroup), shown by a
    // button in the chest and hidden by another ----
    static void GemStoragePage()
    {
        // Only built is searched, so the chest panel must be built earlier. If none is found, no
        // page is added and neither button exists.
        var chest = built.OfType<UIFunctionPanel>().FirstOrDefault(p => p.PanelType == UIPanelType.Chest);
        if (chest == null) return;
        var gems = Add<GemStorageView>("GemStorage", chest, false);
        // Makes 43 buttons, Group0 to Group42. Quantities is built from Slots in the same order,
        // so Quantities[g] is the text under Slots[g].
        gems.Slots = Enumerable.Range(0, 43).Select(g => CraftPart<Button>("Group" + g, gems)).ToArray();
        gems.Quantities = gems.Slots.Select(b => CraftPart<TextMeshProUGUI>("Quantity", b)).ToArray();
        // The open button sits in the chest and the close button inside the page; both switch the
        // same page's active state.
        BoundButton("GemPage", chest, () => gems.gameObject.SetActive(true));
        BoundButton("GemPageClose", gems, () => gems.gameObject.SetActive(false));
    }

    // ---- the transmog panel, opened by the wardrobe in the hub, over the hero's figure there ----
    static void TransmogPanel()
    {
        var panel = Panel("TransmogPanel", UIPanelType.Transmog, canvas);
        // No code opens it: a button beside the core panel's other panel openers does.
        Opener("TransmogBtn", panel);
        var view = Add<AppearanceView>("AppearanceView", panel);
        // An outfit already in built is reused; a new PlayerOutfit is added only when there is
        // none.
        view.PlayerOutfit = built.OfType<PlayerOutfit>().FirstOrDefault() ?? Add<PlayerOutfit>("PlayerOutfit");
        view.AppearanceRoot = Obj("Appearances", view).transform;
        // A look: a button, its frame, the look's icon (child 1) and the picked mark (child 2).
        view.AppearanceSlot = Prefab("AppearanceSlot", root =>
        {
            // The children are made in the order Frame, Icon, Picked, which gives them indices 0,
            // 1 and 2; changing this order moves the icon and the mark.
            root.AddComponent<Button>();
            Obj("Frame", root.transform);
            Obj("Icon", root.transform).AddComponent<Image>();
            Obj("Picked", root.transform, false);
        });
        // Eight empty sprites, matching the eight slot-type toggles below.
        view.EmptyAppearanceSprite = Placeholders.Array<Sprite>(8, "Empty", view);
        view.EquipSlotTypeEntries = Many<ToggleEntry>(8, "SlotType", view).ToList();
        // Wired the same way as the craft modes: ToggleIdx is i, and a persistent listener calls
        // SwitchOnToggle.
        for (int i = 0; i < 8; i++)
        {
            var entry = view.EquipSlotTypeEntries[i];
            entry.ToggleIdx = i;
            entry.Toggle = CraftPart<Toggle>("Toggle", entry);
            UnityEventTools.AddPersistentListener(entry.Toggle.onValueChanged, entry.SwitchOnToggle);
        }
        // Each pair of buttons steps the same setter by -1 or +1.
        BoundButton("HairPrev", view, () => view.SetPlayerHairPart(-1));
        BoundButton("HairNext", view, () => view.SetPlayerHairPart(1));
        BoundButton("EyePrev", view, () => view.SetPlayerEyePart(-1));
        BoundButton("EyeNext", view, () => view.SetPlayerEyePart(1));
        BoundButton("ColorPrev", view, () => view.SetHairColor(-1));
        BoundButton("ColorNext", view, () => view.SetHairColor(1));
        BoundButton("Confirm", view, view.OnClickConfirm);
        BoundButton("Clear", view, view.ClearTransmog);
    }
}
