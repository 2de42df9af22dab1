// The start's scenes: the bag, selling, filters, tooltips and shops (shared/scenes/items.md).
using System;
using System.Linq;
using TMPro;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static partial class Scenes
{
    static void ItemsMain(MainSceneManager hub)
    {
        // The bag is built on core.BagPanel in both the hub and the battle scene, because
        // ItemsMain and ItemsBattle both call ItemsBag with that same panel.
        ItemsBag(core.BagPanel.transform);
        ItemsSplit();
        ItemsChest();
        // Each shop builder gets the transform of that NPC's own panel from the hub. The wares and
        // buttons it makes land under that panel.
        ItemsShop(hub.Shop.NPCPanel.transform);
        ItemsPetShop(hub.PetShop.NPCPanel.transform);
        ItemsBlackMarket(hub.BlackMarket.NPCPanel.transform);
    }

    /// <summary>
    /// The battle scene gets only the bag, the split dialog and the filter on the idle panel. The
    /// chest and the shops are built only by ItemsMain.
    /// </summary>
    static void ItemsBattle(BattleManager battle)
    {
        // The hero's bag in battle, where gear stays as it is.
        ItemsBag(core.BagPanel.transform);
        ItemsSplit();
        ItemsFilter(battle.IdlePanel.transform);
    }

    /// <summary>
    /// The lambdas passed to Prefab fill in each prefab's children before the prefab is stored on
    /// the extra panel manager.
    /// </summary>
    static void ItemsPrefabs(ExtraPanelManager extra)
    {
        extra.DragDisplay = Prefab<DragDisplay>("DragDisplay");
        extra.SideDisplay = Prefab<MouseSideDisplay>("SideDisplay");
        extra.SlotFunctionView = Prefab<SlotFunctionView>("SlotFunctionView", menu =>
        {
            // Entry is a local shorthand. It makes a button under the menu bound to the given
            // handler and returns its GameObject, because the menu's fields hold GameObjects
            // rather than Buttons.
            GameObject Entry(string name, UnityAction click) => BoundButton(name, menu, click).gameObject;
            menu.EquipButton = Entry("Equip", menu.OnClickEquip);
            menu.DecomposeButton = Entry("Decompose", menu.OnClickDecompose);
            menu.SellButton = Entry("Sell", menu.OnClickSell);
            menu.SplitButton = Entry("Split", menu.OnClickSplit);
            menu.ModifyItemLockStageButton = Entry("Lock", menu.OnClickModifyItemLock);
            // The lock entry's label is made as a child of the lock button itself.
            menu.ModifyItemLockStageText = Text("Text", menu.ModifyItemLockStageButton);
        });
        extra.ItemToolTip = Prefab<ItemTooltip>("ItemToolTip", tip =>
        {
            // The tooltip is filled by reflection over its public fields. A new field of a
            // matching type is built without changing this code. Fields of any other type are left
            // untouched.
            foreach (var f in typeof(ItemTooltip).GetFields())
            {
                // Its stat lines (two of each), and the grouped fields it reads as one (equipment,
                // requirement and support gem rows, five gem icons).
                if (f.FieldType == typeof(TextMeshProUGUI[])) f.SetValue(tip, new[] { Text(f.Name + "0", tip), Text(f.Name + "1", tip) });
                else if (f.FieldType.IsValueType && f.FieldType.Assembly == typeof(GameCore).Assembly && !f.FieldType.IsEnum)
                    f.SetValue(tip, ItGroup(f.FieldType, Obj(f.Name, tip).transform));
            }
        });
        extra.ItemConfigToolTip = Prefab<ItemConfigToolTip>("ItemConfigToolTip");
    }

    // A struct of scene references, each a child of root (arrays of five).
    static object ItGroup(Type type, Transform root)
    {
        // The struct comes back boxed, so the SetValue calls below write into that same box, which
        // is then returned. Writes into an unboxed struct copy would be lost.
        object group = Activator.CreateInstance(type);
        foreach (var f in type.GetFields())
        {
            // For an array field, the element type decides what each of its entries is built as.
            Type t = f.FieldType.IsArray ? f.FieldType.GetElementType() : f.FieldType;
            // One makes a bare child for a GameObject type, a child with the component added for a
            // Component type, and otherwise a plain instance. The true argument lets that instance
            // use a non-public constructor.
            object One(string name) => t == typeof(GameObject) ? Obj(name, root) : typeof(Component).IsAssignableFrom(t)
                ? Obj(name, root).AddComponent(t) : Activator.CreateInstance(t, true);
            if (!f.FieldType.IsArray) { f.SetValue(group, One(f.Name)); continue; }
            // Array fields always get five entries, named after the field plus an index. A field
            // Gem, for example, yields children Gem0 to Gem4.
            var all = Array.CreateInstance(t, 5);
            for (int i = 0; i < all.Length; i++) all.SetValue(One(f.Name + i), i);
            f.SetValue(group, all);
        }
        return group;
    }

    static TMP_Dropdown ItDropdown(string name, Component parent, int options)
    {
        var dropdown = Obj(name, parent).AddComponent<TMP_Dropdown>();
        // The options are labelled only by number. With options = 5 they read "0" to "4", so the
        // count just fixes how many choices exist.
        dropdown.options = Enumerable.Range(0, options).Select(i => new TMP_Dropdown.OptionData(i.ToString())).ToList();
        return dropdown;
    }

    // An inventory view of count slots (slot i named names(i)), each with its quality frames; its
    // capacity text hidden unless the view shows it.
    static InventoryView ItInventory(string name, InventoryType type, Component parent, int count, Func<int, string> names)
    {
        var view = Add<InventoryView>(name, parent);
        view.InventoryType = type;
        // CapacityText is always made so the view can write to it. Callers that display it, such
        // as the bag and the repository, activate it afterwards.
        view.CapacityText = Obj("Capacity", view, false).AddComponent<TextMeshProUGUI>();
        view.InventorySlotViews = new InventorySlotView[count];
        // Slot i takes its name from names(i). With i => "Slot" + i, slot 3 is named "Slot3".
        for (int i = 0; i < count; i++) view.InventorySlotViews[i] = Add<InventorySlotView>(names(i), view);
        return view;
    }

    // Page toggles, labelled by number: a real Toggle on each, in one toggle group, which switches
    // the entry (and so the page) when it turns on.
    static ToggleEntry[] ItPages(int count, Component parent)
    {
        var pages = Many<ToggleEntry>(count, "Page", parent);
        var group = Obj("Pages", parent).AddComponent<ToggleGroup>();
        // Each label reads one higher than its index, so page 0 shows "1". Entry ties the entry to
        // its index and to the shared group.
        for (int i = 0; i < count; i++) Text("Label", Entry(pages[i], i, group)).text = (i + 1).ToString();
        return pages;
    }

    // ---- The bag: its pages, the equipment and potion slots, page unlock, search and sort ----
    static void ItemsBag(Transform panel)
    {
        // The bag has 50 slots and five page toggles, and its capacity text is shown.
        var bag = ItInventory("Inventory", InventoryType.Inventory, panel, 50, i => "Slot" + i);
        bag.InventoryToggles = ItPages(5, bag);
        bag.CapacityText.gameObject.SetActive(true);
        // Every index at or above EquipmentSlotTypeMax is named "Ring2". Indices below it take the
        // matching EquipmentSlotType name.
        var equipment = ItInventory("Equipment", InventoryType.Equipment, panel, 13,
            i => i < (int)EquipmentSlotType.EquipmentSlotTypeMax ? ((EquipmentSlotType)i).ToString() : "Ring2");
        // Each equipment slot gets a HoverArea child whose SlotView points back at that slot.
        foreach (var slot in equipment.InventorySlotViews) Add<ExpendInventorySlotArea>("HoverArea", slot).SlotView = slot;
        // The potion bar has two slots: index 0 is BloodPotion and index 1 is MagicPotion.
        ItInventory("Potion", InventoryType.Potion, panel, 2, i => i == 0 ? "BloodPotion" : "MagicPotion");

        var unlock = Add<UnlockInventoryView>("UnlockInventory", panel);
        unlock.InventoryType = InventoryType.Inventory;
        // The extra pages' toggles: the next locked one carries the unlock button.
        unlock.RepositoryToggles = bag.InventoryToggles.Skip(1).ToArray();
        // The unlock button calls TryUnlockInventory on the unlock view itself.
        unlock.UnlockImage = BoundButton("Unlock", unlock, unlock.TryUnlockInventory).gameObject;
        ItSearch(bag, panel);
        // AutoSort is bound straight to core.AutoSort, not to any view.
        BoundButton("AutoSort", panel, core.AutoSort);
    }

    static void ItSearch(InventoryView inventory, Transform parent)
    {
        var search = Add<InventorySearchView>("Search", parent);
        search.Inventory = inventory;
        search.Search = Add<TMP_InputField>("SearchInput", search);
        // The option counts 8, 5, 3 and 7 fix how many choices each filter and the pet sort offer.
        search.TypeFilter = ItDropdown("TypeFilter", search, 8);
        search.QualityFilter = ItDropdown("QualityFilter", search, 5);
        search.LockFilter = ItDropdown("LockFilter", search, 3);
        search.PetSort = ItDropdown("PetSort", search, 7);
        // SortPets is made without a handler here and gets a separate "Text" label child.
        search.SortPets = BoundButton("SortPets", search);
        Text("Text", search.SortPets);
        search.Count = Text("Count", search);
    }

    // The split dialog: always there, so its Awake sets the instance; the dialog itself hidden.
    static void ItemsSplit()
    {
        // The dialog goes under canvas rather than a scene panel, so the same call works in both
        // the hub and the battle scene.
        var split = Add<InventorySplitView>("InventorySplitView", canvas);
        split.Panel = Obj("Panel", split, false);
        split.Amount = Add<TMP_InputField>("Amount", split.Panel.transform);
        split.ItemName = Text("ItemName", split.Panel);
        split.Status = Text("Status", split.Panel);
        // Half, Confirm and Cancel are created with no handler bound here.
        split.Half = BoundButton("Half", split.Panel.transform);
        split.Confirm = BoundButton("Confirm", split.Panel.transform);
        split.Cancel = BoundButton("Cancel", split.Panel.transform);
    }

    // ---- The repository chest: shown in the hub, a click opens and closes its panel ----
    static void ItemsChest()
    {
        var chest = Add<ChestView>("Chest");
        chest.FunctionType = FunctionType.None;
        // The chest's animator is added to its own object, with no controller assigned here.
        chest.NPCAnimator = chest.gameObject.AddComponent<Animator>();
        // The panel's GameObject becomes the chest's NPCPanel, which is the object its click opens
        // and closes.
        var panel = Panel("ChestPanel", UIPanelType.Chest, canvas);
        chest.NPCPanel = panel.gameObject;
        // The currency page first, so that the repository's pages (their toggles) are current at open.
        var stones = ItInventory("StoneRepository", InventoryType.StoneRepository, panel, 24, i => "Slot" + i);
        stones.InventoryToggles = ItPages(1, stones);
        // The repository has 80 slots over eight page toggles. As in the bag, every toggle after
        // the first goes to the unlock view.
        var repository = ItInventory("Repository", InventoryType.Repository, panel, 80, i => "Slot" + i);
        repository.InventoryToggles = ItPages(8, repository);
        repository.CapacityText.gameObject.SetActive(true);
        var unlock = Add<UnlockInventoryView>("UnlockRepository", panel);
        unlock.InventoryType = InventoryType.Repository;
        unlock.RepositoryToggles = repository.InventoryToggles.Skip(1).ToArray();
        unlock.UnlockImage = BoundButton("Unlock", unlock, unlock.TryUnlockRepository).gameObject;
        ItSearch(repository, panel.transform);
        // With IsShop false this batch view drives the repository's own actions: scope, lock,
        // deposit, withdraw and materials.
        var batch = Add<InventoryBatchView>("Batch", panel);
        batch.IsShop = false;
        batch.ScopeButton = BoundButton("Scope", batch);
        batch.LockButton = BoundButton("Lock", batch);
        batch.DepositButton = BoundButton("Deposit", batch);
        batch.WithdrawButton = BoundButton("Withdraw", batch);
        batch.MaterialsButton = BoundButton("Materials", batch);
        // Both sort buttons call the same core method. SortCurrent passes true and SortAll passes
        // false.
        BoundButton("SortCurrent", panel, () => core.TrySortRepository(true));
        BoundButton("SortAll", panel, () => core.TrySortRepository(false));
    }

    // ---- The shop: its wares, the sell area and the sale panel (batch sale, decompose, buyback, presets) ----
    static void ItemsShop(Transform panel)
    {
        var shop = Add<ShopViewController>("ShopViewController", panel);
        // The sell area is a child of the shop controller, and the controller stores its
        // GameObject.
        shop.SoldArea = Add<SoldArea>("SoldArea", shop, false).gameObject;
        // The shop shows 21 wares.
        ItWares("Shop", InventoryType.Shop, 21, panel);
        BoundButton("Refresh", shop, shop.RefreshItems);
        BoundButton("SellAll", shop, shop.SoldAllItemInBag);

        // The chained assignment stores the sale panel on the shop and also keeps it in sale for
        // the lines below.
        var sale = shop.SalePanel = Add<InventorySalePanel>("SalePanel", panel);
        sale.Panel = Obj("Panel", sale, false);
        sale.CloseButton = BoundButton("Close", sale.Panel.transform);
        // Tabs and Pages both hold four entries. Pages, set at the end, are ordered sell,
        // decompose, buyback, presets.
        sale.Tabs = new Button[4];
        for (int i = 0; i < sale.Tabs.Length; i++) sale.Tabs[i] = BoundButton("Tab" + i, sale.Panel.transform);
        // Both batch pages come from ItBatch and differ only in the decompose flag.
        var sell = ItBatch("Sell", sale.Panel.transform, false);
        var decompose = ItBatch("Decompose", sale.Panel.transform, true);

        var buyback = Add<InventoryBuybackView>("Buyback", sale.Panel.transform, false);
        buyback.Owner = sale;
        buyback.Content = Obj("Content", buyback).transform;
        buyback.Count = Text("Count", buyback);
        buyback.Status = Text("Status", buyback);
        buyback.Details = BoundButton("Details", buyback, buyback.ShowDetails);
        buyback.Close = BoundButton("Close", buyback);
        // The lambda fills the row prefab's parts, and GetComponent gives the typed row the
        // buyback view clones from.
        buyback.RowPrefab = Prefab<InventoryBuybackRow>("BuybackRow", row =>
        {
            row.Button = row.gameObject.AddComponent<Button>();
            row.Name = Text("Name", row);
            row.Price = Text("Price", row);
            row.Icon = Obj("Icon", row).AddComponent<Image>();
            // QualityBackground is an Image on the row's root, while Icon is a separate child
            // Image.
            row.QualityBackground = row.gameObject.AddComponent<Image>();
        }).GetComponent<InventoryBuybackRow>();

        var presets = Add<InventoryPresetView>("Presets", sale.Panel.transform, false);
        // The presets view is linked to the sell page's batch view, not the decompose one.
        presets.Batch = sell;
        presets.Owner = sale;
        presets.Presets = ItDropdown("Preset", presets, 5);
        presets.Status = Text("Status", presets);
        presets.Save = BoundButton("Save", presets);
        presets.Load = BoundButton("Load", presets);
        presets.Close = BoundButton("Close", presets);
        sale.Pages = new[] { sell.gameObject, decompose.gameObject, buyback.gameObject, presets.gameObject };
    }

    // A batch sale page: its filters (category, quality, tier range) and the sell button.
    static InventoryBatchView ItBatch(string name, Transform parent, bool decompose)
    {
        // IsShop true marks these pages as the shop's sale pages, unlike the chest's batch view.
        var batch = Add<InventoryBatchView>(name, parent, false);
        batch.IsShop = true;
        batch.IsDecompose = decompose;
        // Option counts are 6 categories, 5 qualities and 8 tiers for each end of the tier range.
        batch.Category = ItDropdown("Category", batch, 6);
        batch.Quality = ItDropdown("Quality", batch, 5);
        batch.TierFrom = ItDropdown("TierFrom", batch, 8);
        batch.TierTo = ItDropdown("TierTo", batch, 8);
        batch.ScopeButton = BoundButton("Scope", batch);
        batch.SellButton = BoundButton("SellButton", batch, batch.RequestSale);
        batch.SelectionOnly = Obj("SelectionOnly", batch).AddComponent<Toggle>();
        // These seven text fields are set by name through reflection, so each name must match a
        // public field of InventoryBatchView. GetField returns null otherwise, and SetValue would
        // then throw.
        foreach (var f in new[] { "ScopeText", "SellText", "Summary", "Hint", "CategoryLabel", "QualityLabel", "TierLabel" })
            typeof(InventoryBatchView).GetField(f).SetValue(batch, Text(f, batch));
        return batch;
    }

    // A shop's wares: an inventory view whose slots each sit under a ShopSlot that shows the price.
    static InventoryView ItWares(string name, InventoryType type, int count, Transform parent)
    {
        // This mirrors ItInventory, except each slot sits under a ShopSlot. The capacity text is
        // made but never shown here.
        var wares = Add<InventoryView>(name, parent);
        wares.InventoryType = type;
        wares.CapacityText = Obj("Capacity", wares, false).AddComponent<TextMeshProUGUI>();
        wares.InventorySlotViews = new InventorySlotView[count];
        for (int i = 0; i < count; i++)
        {
            var ware = Add<ShopSlot>("ShopSlot" + i, wares);
            ware.PriceText = Text("Price", ware);
            // Only special wares show a title; these keep it hidden.
            ware.SpecialItemNameText = Obj("SpecialItemName", ware, false).AddComponent<TextMeshProUGUI>();
            // The same slot view object is stored in the wares' slot array and on its ShopSlot.
            ware.InventorySlot = wares.InventorySlotViews[i] = Add<InventorySlotView>("Slot", ware);
        }
        return wares;
    }

    // ---- The pet shop's eggs (its fusion views are the pets part's) ----
    static void ItemsPetShop(Transform panel)
    {
        // The PetShopView goes on the NPC panel itself and is registered in built. The following
        // lines read it back with GetComponent.
        panel.gameObject.AddComponent<PetShopView>();
        built.Add(panel.GetComponent<PetShopView>());
        // The pet shop offers three egg wares.
        ItWares("PetShop", InventoryType.PetShop, 3, panel);
        BoundButton("RefreshEggs", panel, panel.GetComponent<PetShopView>().RefreshEggs);
    }

    // ---- The black market: one mystery ware per equipment type that drops in the world ----
    static void ItemsBlackMarket(Transform panel)
    {
        // The loop runs over the EquipmentType values from Weapon_Sword up to but not including
        // BloodPotion. Each value gets an entry named "Mystic" plus its enum name.
        for (var type = EquipmentType.Weapon_Sword; type < EquipmentType.BloodPotion; type++)
        {
            var entry = Add<BlackMarketEntryView>("Mystic" + type, panel);
            entry.EquipmentType = type;
            // Every mystery ware gets the same fixed price of 1000.
            entry.Price = 1000;
            entry.ItemNameText = Text("ItemName", entry);
            entry.PriceText = Text("Price", entry);
        }
    }

    // The object at path under root, made (each with a RectTransform) where missing.
    static GameObject ItAt(Component root, string path, bool active = true)
    {
        var t = root.transform;
        // The path is walked one segment at a time, and existing children are reused. Calling with
        // "A/B" and then "A/C" builds one A holding both B and C.
        foreach (var name in path.Split('/'))
        {
            var child = t.Find(name);
            if (child == null)
            {
                var go = Obj(name, t);
                // Each object created here gets a RectTransform so it takes part in UI layout.
                go.AddComponent<RectTransform>();
                child = go.transform;
            }
            t = child;
        }
        // Only the final object's active state is set. Intermediate objects keep whatever state
        // they had.
        t.gameObject.SetActive(active);
        return t.gameObject;
    }

    static T ItAt<T>(Component root, string path, bool active = true) where T : Component
    {
        var go = ItAt(root, path, active);
        // An existing component is reused, so calling twice on one path adds each component type
        // once. EnableButton below gets an Image and a Button this way.
        return go.GetComponent<T>() ?? go.AddComponent<T>();
    }

    // A button with a text child, at path.
    static Button ItLabelled(Component root, string path, bool active = true)
    {
        var button = ItAt<Button>(root, path, active);
        // The label is a TextMeshProUGUI on a child named "Text" under the button.
        ItAt<TextMeshProUGUI>(button, "Text");
        return button;
    }

    // ---- Item filter rules: the idle panel's ItemFilterView, its older toggles and the advanced
    // rule editor (FilterPanelView), laid out at the child paths the views find ----
    static void ItemsFilter(Transform idle)
    {
        // The filter view goes on the idle panel itself and is registered in built.
        var view = idle.gameObject.AddComponent<ItemFilterView>();
        built.Add(view);
        // The "Battle" child is only created and is not stored on the view.
        ItAt(view, "Battle");
        view.ItemFilter = ItAt(view, "ItemFilter");
        // Bound creates a toggle under ItemFilter and adds a persistent listener, so the binding
        // is saved with the scene's serialized data.
        Toggle Bound(string path, UnityAction<bool> changed)
        {
            var toggle = ItAt<Toggle>(view.ItemFilter.transform, path);
            UnityEventTools.AddPersistentListener(toggle.onValueChanged, changed);
            return toggle;
        }
        view.AutoPickItemToggle = Bound("AutoPickItem", view.SetAutoCollect);
        // ItemFilter/GameObject is also the parent of the three toggle paths that follow.
        view.OldFilterContentRoot = ItAt(view, "ItemFilter/GameObject");
        view.SoldFirstToggle = Bound("GameObject/SoldFirst", view.SoldFirst);
        view.DecomposeFirstToggle = Bound("GameObject/DecomposeFirst", view.DecomposeFirst);
        view.ApplyRuleToggle = Bound("GameObject/ApplyRule", view.ApplyFilterRule);
        // This makes 12 material toggles, 3 stone-type toggles and 3 level inputs, all under the
        // old filter content root.
        view.MaterialToggles = Enumerable.Range(0, 12).Select(i => ItAt<Toggle>(view, "ItemFilter/GameObject/Material/Material" + i)).ToArray();
        view.StoneTypeToggles = Enumerable.Range(0, 3).Select(i => ItAt<Toggle>(view, "ItemFilter/GameObject/Stone/Stone" + i)).ToArray();
        view.StoneLevels = Enumerable.Range(0, 3).Select(i => ItAt<TMP_InputField>(view, "ItemFilter/GameObject/Stone/Level" + i)).ToArray();
        view.AddRuleBtn = ItLabelled(view, "ItemFilter/GameObject/Item/GameObject/AdvancedFilterButton");
        // The true argument lets the search include inactive children, so the label ItLabelled
        // made is found even while hidden.
        view.AddRuleText = view.AddRuleBtn.GetComponentInChildren<TextMeshProUGUI>(true);

        // The advanced panel is created inactive. The lines below only create objects at paths,
        // and none of them is stored on a field.
        var panel = view.AdvancedFilterPanel = ItAt<FilterPanelView>(view, "ItemFilter/AdvancedFilterPanel", false);
        ItAt<TextMeshProUGUI>(panel, "Header/Title");
        ItAt<TextMeshProUGUI>(panel, "Footer/Hint");
        ItAt<CanvasGroup>(panel, "Body");
        ItAt(panel, "Body/Sidebar/RuleViewport/Content");
        ItAt<TextMeshProUGUI>(panel, "Body/Sidebar/ListHeader/Count");
        ItAt<TextMeshProUGUI>(panel, "Body/Sidebar/ListHeader/Title");
        ItLabelled(panel, "Body/Sidebar/AddRule");
        // The rule template carries an Image, a Button and a FilterRuleListItem on its root.
        var rule = ItAt(panel, "Body/Sidebar/RuleItemTemplate");
        rule.AddComponent<Image>();
        rule.AddComponent<Button>();
        rule.AddComponent<FilterRuleListItem>();
        ItAt<Image>(rule.transform, "SelectedAccent");
        // EnableButton gets an Image and a Button from two calls on the same path.
        ItAt<Image>(rule.transform, "EnableButton");
        ItAt<Button>(rule.transform, "EnableButton");
        ItAt<Image>(rule.transform, "EnableButton/EnableIcon");
        ItAt<CanvasGroup>(rule.transform, "Summary");
        ItAt<TextMeshProUGUI>(rule.transform, "Summary/Title");
        ItAt<TextMeshProUGUI>(rule.transform, "Summary/Detail");
        ItAt<Button>(rule.transform, "CopyButton");
        ItAt<Button>(rule.transform, "DeleteButton");
        ItAt<TextMeshProUGUI>(panel, "Body/Editor/EmptyState/Text");

        var detail = ItAt<FilterRuleDetailPanel>(panel, "Body/Editor/RuleDetailPanel");
        ItAt<TextMeshProUGUI>(detail, "EditorHeader/Title");
        // Each of the four fields gets a Label text and a labelled Value button. For Tier that
        // gives "TierField/Value/Text".
        foreach (var field in new[] { "Category", "SubType", "Quality", "Tier" })
        {
            ItAt<TextMeshProUGUI>(detail, field + "Field/Label");
            ItLabelled(detail, field + "Field/Value");
        }
        ItLabelled(detail, "ChoiceOptionTemplate");
        ItAt(detail, "ChoicePopupTemplate");
        ItAt<Button>(detail, "ChoiceBlockerTemplate");
        var affix = ItAt<AffixFilterSection>(detail, "AffixSection");
        // Two affix rows are built, for i = 0 and 1. Each has an input, a remove button and its
        // own Suggestions{i} scroll view with an option template.
        for (int i = 0; i < 2; i++)
        {
            ItAt<TMP_InputField>(affix, $"AffixFilterRoot/AffixFilter{i}/AffixInput");
            ItAt<Button>(affix, $"AffixFilterRoot/AffixFilter{i}/RemoveButton");
            ItAt<ScrollRect>(affix, $"Suggestions{i}/ScrollView");
            ItAt<Scrollbar>(affix, $"Suggestions{i}/ScrollView/Scrollbar");
            ItLabelled(affix, $"Suggestions{i}/ScrollView/Viewport/Content/SuggestionOptionTemplate");
        }
        // A single add button serves both affix rows.
        ItAt<Button>(affix, "AffixFilterRoot/AddAffixFilterButton");
    }
}
