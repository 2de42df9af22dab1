/*
 * Filters one inventory's slots by name text, type, quality and lock state, dims slots that don't
 * match, and reports the matches on the current page against those in all unlocked slots. Input
 * changes, inventory events for this type and locale changes only set _dirty. LateUpdate rebuilds
 * when that flag is set or when the shown page or the unlocked slot count has changed since the
 * last build. FindNextPage walks the following pages cyclically and opens the first one with a
 * match through the inventory's page toggles. Type option 5, which MatchesFilters gives to pets
 * and eggs, replaces the quality and lock filters with pet growth sorting.
 */
using System;
using QFramework;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;

public class InventorySearchView : MonoBehaviour, IController
{
    public InventoryView Inventory;

    public TMPro.TMP_InputField Search;

    public Button Clear;

    public Button NextPage;

    public TMPro.TMP_Text Count;

    public TMPro.TMP_Dropdown TypeFilter;

    public TMPro.TMP_Dropdown QualityFilter;

    public TMPro.TMP_Dropdown LockFilter;

    public TMPro.TMP_Dropdown PetSort;

    public Button SortPets;

    private ItemManageSystem _items;

    private bool _dirty = true;

    private int _unlockedSlots;

    /// <summary>
    /// -1 makes the first LateUpdate see a page change whatever page is shown.
    /// </summary>
    private int _page = -1;

    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }

    public static bool Matches(string name, string query)
    {
        if (!string.IsNullOrWhiteSpace(query))
        {
            // Case-insensitive substring test on the trimmed query, in which a null name counts as
            // empty. For example, " sw " matches "Sword".
            return (name ?? "").IndexOf(query.Trim(), StringComparison.OrdinalIgnoreCase) >= 0;
        }
        return true;
    }

    private void Start()
    {
        _items = this.GetSystem<ItemManageSystem>();
        Search.onValueChanged.AddListener(delegate
        {
            _dirty = true;
        });
        Clear.onClick.AddListener(delegate
        {
            Search.text = "";
            // 0 means no filter for type, quality and lock alike.
            TypeFilter.value = (QualityFilter.value = (LockFilter.value = 0));
            _dirty = true;
        });
        TMPro.TMP_Dropdown[] filterDropdowns = new TMPro.TMP_Dropdown[3] { TypeFilter, QualityFilter, LockFilter };
        foreach (TMPro.TMP_Dropdown dropdown in filterDropdowns)
        {
            dropdown.onValueChanged.AddListener(delegate
            {
                _dirty = true;
            });
        }
        // Choosing type 5 resets quality and lock to 0. LateUpdate hides both dropdowns for that
        // type, so their values would not be visible there.
        TypeFilter.onValueChanged.AddListener(delegate (int value)
        {
            if (value == 5)
            {
                QualityFilter.value = (LockFilter.value = 0);
            }
        });
        NextPage.onClick.AddListener(FindNextPage);
        if (SortPets != null)
        {
            SortPets.onClick.AddListener(delegate
            {
                // Marks the view dirty so the dims and counts follow the new slot order.
                _items.SortPetsByGrowth(Inventory.InventoryType, PetSort.value);
                _dirty = true;
            });
        }
        this.RegisterEvent<InventorySlotModifyEvent>(delegate (InventorySlotModifyEvent e)
        {
            // Only events for this view's inventory type trigger a rebuild.
            if (e.InventoryType == Inventory.InventoryType)
            {
                _dirty = true;
            }
        }).UnRegisterWhenGameObjectDestroyed(base.gameObject);
    }

    private void OnEnable()
    {
        LocalizationSettings.SelectedLocaleChanged += LocaleChanged;
        _dirty = true;
        RefreshLabels();
    }

    private void OnDisable()
    {
        LocalizationSettings.SelectedLocaleChanged -= LocaleChanged;
        if (Inventory == null)
        {
            return;
        }
        // Clears every dim so the slots look normal once the search view is hidden.
        InventorySlotView[] inventorySlotViews = Inventory.InventorySlotViews;
        foreach (InventorySlotView inventorySlotView in inventorySlotViews)
        {
            if (inventorySlotView.SearchDim != null)
            {
                inventorySlotView.SearchDim.SetActive(value: false);
            }
        }
    }

    private void LocaleChanged(Locale locale)
    {
        _dirty = true;
        RefreshLabels();
    }

    private void RefreshLabels()
    {
        if (TypeFilter == null)
        {
            return;
        }
        for (int i = 0; i < TypeFilter.options.Count; i++)
        {
            TypeFilter.options[i].text = InventoryBatchView.Localize("SearchType" + i);
        }
        for (int j = 0; j < QualityFilter.options.Count; j++)
        {
            QualityFilter.options[j].text = InventoryBatchView.Localize("Quality" + j);
        }
        for (int k = 0; k < LockFilter.options.Count; k++)
        {
            LockFilter.options[k].text = InventoryBatchView.Localize("SearchLock" + k);
        }
        TypeFilter.RefreshShownValue();
        QualityFilter.RefreshShownValue();
        LockFilter.RefreshShownValue();
        if (PetSort != null)
        {
            // Option 0 has its own label. Option l, counting from 1, shows PetStatsGrowthType
            // value l - 1, so option 1 is growth type 0.
            PetSort.options[0].text = InventoryBatchView.Localize("PetSortS");
            for (int l = 1; l < PetSort.options.Count; l++)
            {
                string localizedString = new LocalizedString("GameInfoTable", ((PetStatsGrowthType)(l - 1)).ToString() + "_PetAttrGrowthName").GetLocalizedString();
                PetSort.options[l].text = localizedString + " ↓";
            }
            PetSort.RefreshShownValue();
        }
        if (SortPets != null)
        {
            SortPets.GetComponentInChildren<TMPro.TMP_Text>(true).text = InventoryBatchView.Localize("PetSortPage");
        }
    }

    private int PageSize
    {
        get
        {
            // 50 slots per page for InventoryType.Inventory and 80 for every other type.
            // CurrentPage and the per-page counts rely on this size.
            if (Inventory.InventoryType != InventoryType.Inventory)
            {
                return 80;
            }
            return 50;
        }
    }

    /// <summary>
    /// Taken from the first slot view's real index. With a PageSize of 50 and a first index of 100,
    /// the page is 2.
    /// </summary>
    private int CurrentPage => Inventory.InventorySlotViews[0].GetActualSlotIdx() / PageSize;

    public static bool MatchesFilters(Item item, ItemType type, int category, int quality, int locked)
    {
        // A lock value of 1 keeps only unlocked items, 2 keeps only locked items, and 0 ignores
        // the lock.
        if (item == null || (locked == 1 && item.IsLocked) || (locked == 2 && !item.IsLocked))
        {
            return false;
        }
        // A quality q above 0 keeps only IHasQuality items whose QualityType value is q - 1, so
        // option 1 selects value 0.
        if (quality > 0 && (!(item is IHasQuality qualityItem) || (int)qualityItem.GetQuality() != quality - 1))
        {
            return false;
        }
        // Categories are 1 equipment, 2 skill stones, 3 support gems, 4 craft currency and
        // fragments, 5 pets and eggs, 6 tickets and 7 any other type, while 0 accepts every type.
        return category == 0 || category == ((type == ItemType.Pet || type == ItemType.Egg) ? 5 : ((type == ItemType.Equipment) ? 1 : ((type == ItemType.SkillStone) ? 2 : ((type == ItemType.SupportGem) ? 3 : ((type == ItemType.CraftCurrency || type == ItemType.CraftFragment) ? 4 : ((type != ItemType.Ticket) ? 7 : 6))))));
    }

    private bool Matches(Item item)
    {
        // The type comes from the item config by ItemID, and the name test runs only when search
        // text is present.
        if (item != null && MatchesFilters(item, _items.GetItemConfig(item.ItemID).Type, TypeFilter.value, QualityFilter.value, LockFilter.value))
        {
            if (!string.IsNullOrWhiteSpace(Search.text))
            {
                return Matches(new LocalizedString("ItemTable", item.ItemName + "_Name").GetLocalizedString(), Search.text);
            }
            return true;
        }
        return false;
    }

    private void LateUpdate()
    {
        if (_items == null)
        {
            return;
        }
        int unlockedSlotCount = _items.GetUnlockedSlotCount(Inventory.InventoryType);
        // Skips the rebuild unless the view is dirty or the page or unlocked count has changed,
        // which catches page turns that raise no event.
        if (!_dirty && _page == CurrentPage && _unlockedSlots == unlockedSlotCount)
        {
            return;
        }
        _dirty = false;
        _page = CurrentPage;
        _unlockedSlots = unlockedSlotCount;
        if (PetSort != null && SortPets != null)
        {
            bool petFilter = TypeFilter.value == 5;
            PetSort.gameObject.SetActive(petFilter);
            SortPets.gameObject.SetActive(petFilter);
            QualityFilter.gameObject.SetActive(!petFilter);
            LockFilter.gameObject.SetActive(!petFilter);
        }
        InventorySlot[] slots = _items.GetInventory(Inventory.InventoryType, 0).Slots;
        int totalMatches = 0;
        int pageMatches = 0;
        // With no text and every filter at 0, nothing is counted and no slot is dimmed.
        bool searchActive = !string.IsNullOrWhiteSpace(Search.text) || TypeFilter.value > 0 || QualityFilter.value > 0 || LockFilter.value > 0;
        // Only unlocked slots, from 0 to unlockedSlotCount - 1, are scanned.
        for (int i = 0; i < unlockedSlotCount; i++)
        {
            if (searchActive && Matches(slots[i].Item))
            {
                totalMatches++;
                // totalMatches counts matches in all unlocked slots; pageMatches counts only those
                // on the current page.
                if (i / PageSize == _page)
                {
                    pageMatches++;
                }
            }
        }
        InventorySlotView[] inventorySlotViews = Inventory.InventorySlotViews;
        foreach (InventorySlotView inventorySlotView in inventorySlotViews)
        {
            // Each view reads its real slot index, so the dims follow the page on screen. Empty
            // slots are never dimmed.
            Item item = slots[inventorySlotView.GetActualSlotIdx()].Item;
            if (inventorySlotView.SearchDim != null)
            {
                inventorySlotView.SearchDim.SetActive(searchActive && item != null && !Matches(item));
            }
        }
        Count.text = InventoryBatchView.Localize("SearchCount", pageMatches, totalMatches);
        Clear.interactable = searchActive || Search.text.Length > 0;
        // Enabled only when some match lies off the current page. For example, 3 matches here out
        // of 7 in total enables it.
        NextPage.interactable = totalMatches > pageMatches;
    }

    private void FindNextPage()
    {
        InventorySlot[] slots = _items.GetInventory(Inventory.InventoryType, 0).Slots;
        int unlockedSlotCount = _items.GetUnlockedSlotCount(Inventory.InventoryType);
        // Ceiling division: 120 unlocked slots at 50 per page gives 3 pages.
        int pageCount = (unlockedSlotCount + PageSize - 1) / PageSize;
        // Offsets start at 1 and wrap by modulo, so from page 2 of 3 it checks pages 0 and then 1
        // and never the current page.
        for (int i = 1; i < pageCount; i++)
        {
            int page = (CurrentPage + i) % pageCount;
            // The last page stops at unlockedSlotCount rather than at a full page.
            for (int j = page * PageSize; j < Math.Min(unlockedSlotCount, (page + 1) * PageSize); j++)
            {
                if (Matches(slots[j].Item))
                {
                    // InventoryToggles is indexed by page number here, and turning a toggle on
                    // switches the view to that page.
                    Inventory.InventoryToggles[page].Toggle.isOn = true;
                    _dirty = true;
                    return;
                }
            }
        }
    }
}
