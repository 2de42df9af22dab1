/*
 * Builds the crafting preview that lists which stat entries the chosen material could add to the
 * item selected for crafting, in separate prefix, suffix and chaos lists.
 * RefreshItemGuideStatsInfo drives the work: it returns every active row to a shared pool, sets
 * the title and hint objects, then fills each list. For each list, GetFaithInfo decides whether
 * the chosen dust narrows entries by faith, GetStatsIdToShow and GetTargetStatsIds pick the ids,
 * and ShowStats fills pooled rows. All inputs come from PlayerModel.CraftInfo, so it must be set
 * before a refresh.
 */
using System.Collections.Generic;
using QFramework;
using TMPro;
using UnityEngine;
using UnityEngine.Pool;
using UnityEngine.Localization;

public class CraftItemGuideView : MonoBehaviour, IController
{
    public GameObject ItemGuideStats;
    public GameObject PrefixRoot;
    public Transform PrefixStatsRoot;
    public GameObject SuffixRoot;
    public Transform SuffixStatsRoot;
    public GameObject ChaosInfoRoot;
    public GameObject ChaosStatsInfo;
    public GameObject ChaosStoneInfo;
    public GameObject ChaosRoot;
    public Transform ChaosStatsRoot;
    public GameObject DustEffectLost;

    public TextMeshProUGUI TitleText;
    public GameObject ChaosStatsHint;
    public TextMeshProUGUI ChaosEffectText;
    public GameObject NoChaosEffectHint;

    /// <summary>
    /// Rows are cloned from ItemGuideStats and are not reparented on release, so an inactive child
    /// under a stats root is a pooled row and an active one is in use.
    /// </summary>
    private ObjectPool<GameObject> _ItemGuideStatsPool;

    private PlayerModel _PlayerModel;
    private ItemManageSystem _ItemManageSystem;

    /// <summary>
    /// Services and the pool are fetched lazily here, so GetFaithInfo and ShowStats rely on this
    /// method having run first.
    /// </summary>
    public void RefreshItemGuideStatsInfo()
    {
        if (_PlayerModel == null)
        {
            _PlayerModel = this.GetModel<PlayerModel>();
        }

        if (_ItemManageSystem == null)
        {
            _ItemManageSystem = this.GetSystem<ItemManageSystem>();
        }

        if (_ItemGuideStatsPool == null)
        {
            // Collection checks are on, so releasing a row already in the pool throws; the pool
            // starts with room for 10 rows and keeps at most 10000.
            _ItemGuideStatsPool = new ObjectPool<GameObject>(
            () =>
            {
                return Instantiate(ItemGuideStats);
            },
            (gameObject) =>
            {
                gameObject.SetActive(true);
            },
            (gameObject) =>
            {
                gameObject.SetActive(false);
            },
            gameObject =>
            {
                Object.Destroy(gameObject);
            }, true, 10, 10000);
        }

        // With no item selected (-1) the method stops before clearing, so rows from the last
        // refresh stay on screen.
        if (_PlayerModel.CraftInfo.ItemSlotIndex == -1)
        {
            return;
        }

        // Release only deactivates a row and leaves it under the same parent, so childCount stays
        // fixed and indexing by i stays valid; the activeSelf test keeps pooled rows from being
        // released twice.
        for (int i = 0; i < PrefixStatsRoot.childCount; i++)
        {
            if (PrefixStatsRoot.GetChild(i).gameObject.activeSelf)
            {
                _ItemGuideStatsPool.Release(PrefixStatsRoot.GetChild(i).gameObject);
            }
        }

        for (int i = 0; i < SuffixStatsRoot.childCount; i++)
        {
            if (SuffixStatsRoot.GetChild(i).gameObject.activeSelf)
            {
                _ItemGuideStatsPool.Release(SuffixStatsRoot.GetChild(i).gameObject);
            }
        }

        for (int i = 0; i < ChaosStatsRoot.childCount; i++)
        {
            if (ChaosStatsRoot.GetChild(i).gameObject.activeSelf)
            {
                _ItemGuideStatsPool.Release(ChaosStatsRoot.GetChild(i).gameObject);
            }
        }

        // Both chaos stone kinds get the chaos preview title; every other material gets the
        // general one.
        TitleText.text = _PlayerModel.CraftInfo.CraftMaterialId == ItemDB.ChaosStone || _PlayerModel.CraftInfo.CraftMaterialId == ItemDB.AdvanChaosStone ? new LocalizedString("GameInfoTable", "ChaosEffectPreview").GetLocalizedString() : new LocalizedString("GameInfoTable", "EffectPreview").GetLocalizedString();

        Item item = _ItemManageSystem.GetInventory(_PlayerModel.CraftInfo.craftItemInventoryType).Slots[_PlayerModel.CraftInfo.ItemSlotIndex].Item;
        ItemConfigSO itemConfigSO = _ItemManageSystem.GetItemConfig(item.ItemID);

        bool isCloak = itemConfigSO.Type == ItemType.Equipment && (item as Equipment).EquipmentType == EquipmentType.Cloak;

        // Eggs and tickets count as legend even without a quality; isLegend is only passed on to
        // the entry string formatting.
        bool isLegend = item is IHasQuality hasModifier && hasModifier.GetQuality() == QualityType.Legend;
        isLegend |= itemConfigSO.Type == ItemType.Egg || itemConfigSO.Type == ItemType.Ticket;

        // Cleared first because GetStatsIdToShow may switch it on during the prefix or the suffix
        // pass below.
        DustEffectLost.SetActive(false);
        PrefixRoot.SetActive(false);
        if (item is IHasPrefix hasPrefix)
        {
            // true selects the normal dust range for prefixes; the suffix call below passes false
            // for the advanced range.
            GetFaithInfo(out bool isFilterFaith, out FaithType faithType, true);
            List<int> statsIdToShow = GetStatsIdToShow(isFilterFaith, faithType, itemConfigSO.PrefixStatsModifierID, hasPrefix.GetPrefixStatsEntries(), item);
            ShowStats(statsIdToShow, isCloak, isLegend, PrefixRoot, PrefixStatsRoot, StatsPositionType.Prefix);
        }

        SuffixRoot.SetActive(false);
        if (item is IHasSuffix hasSuffix)
        {
            GetFaithInfo(out bool isFilterFaith, out FaithType faithType, false);
            List<int> statsIdToShow = GetStatsIdToShow(isFilterFaith, faithType, itemConfigSO.SuffixStatsModifierID, hasSuffix.GetSuffixStatsEntries(), item);
            ShowStats(statsIdToShow, isCloak, isLegend, SuffixRoot, SuffixStatsRoot, StatsPositionType.Suffix);
        }

        int craftMaterialId = _PlayerModel.CraftInfo.CraftMaterialId;
        // The chaos panel shows only for the two chaos stones; inside it the text, the no-effect
        // hint and the stats or stone info are picked per material and item.
        ChaosInfoRoot.SetActive(craftMaterialId == ItemDB.ChaosStone || craftMaterialId == ItemDB.AdvanChaosStone);
        // Any non-chaos material also falls to the advanced text, but ChaosInfoRoot is hidden in
        // that case.
        ChaosEffectText.text = craftMaterialId == ItemDB.ChaosStone ? new LocalizedString("GameInfoTable", "ChaosStatsInfo").GetLocalizedString() : new LocalizedString("GameInfoTable", "AdvanChaosStatsInfo").GetLocalizedString();
        NoChaosEffectHint.SetActive(craftMaterialId == ItemDB.ChaosStone);
        ChaosStatsInfo.SetActive(item is IHasPrefix || item is IHasSuffix);
        ChaosStoneInfo.SetActive(!(item is IHasPrefix) && !(item is IHasSuffix));
        ChaosStatsHint.SetActive(itemConfigSO.Type == ItemType.Equipment);
        // Hidden here and shown again by ShowStats only if it adds at least one row, which also
        // needs a chaos stone as the material.
        ChaosRoot.SetActive(false);
        if (itemConfigSO.Type == ItemType.Equipment)
        {
            EquipmentType equipmentType = (item as Equipment).EquipmentType;
            List<int> statsIds = new List<int>();
            // Legend equipment gets the legend chaos ids first, then one of two pools by equipment
            // type: types up to Cloak in enum order use ChaosStatsIds, later ones
            // ChaosDefStatsIds.
            if ((item as Equipment).GetQuality() == QualityType.Legend)
            {
                statsIds.AddRange(new List<int>(CraftSystem.LegendChaosStatsIds));
            }
            if (equipmentType <= EquipmentType.Cloak)
            {
                statsIds.AddRange(new List<int>(CraftSystem.ChaosStatsIds));
            }
            else
            {
                statsIds.AddRange(new List<int>(CraftSystem.ChaosDefStatsIds));
            }

            // Chaos rows are never formatted as cloak and always formatted as legend.
            ShowStats(statsIds, false, true, ChaosRoot, ChaosStatsRoot, StatsPositionType.Chaos);
        }

    }

    /// <summary>
    /// Sets isFilterFaith only when the chosen dust matches the slot kind. Prefixes (isNormalDust
    /// true) match normal dust and suffixes match advanced dust. With no dust chosen (id -1), the
    /// outputs keep false and Str.
    /// </summary>
    public void GetFaithInfo(out bool isFilterFaith, out FaithType faithType, bool isNormalDust)
    {
        isFilterFaith = false;
        faithType = FaithType.Str;
        if (_PlayerModel.CraftInfo.CurrentDustCurrencyID != -1)
        {
            SharedCurrencyType sharedCurrencyType = _ItemManageSystem.GetItemConfig(_PlayerModel.CraftInfo.CurrentDustCurrencyID).CurrencyType;

            // Prefixes accept the normal dust currency range, and suffixes accept the advanced
            // dust range.
            if (isNormalDust ? sharedCurrencyType >= SharedCurrencyType.NormalBraveDust && sharedCurrencyType <= SharedCurrencyType.NormalSelfControlDust : sharedCurrencyType >= SharedCurrencyType.AdvancedBraveDust && sharedCurrencyType <= SharedCurrencyType.AdvancedSelfControlDust)
            {
                isFilterFaith = true;
            }
            // The faith index is the currency's offset from a base, modulo 6; for example a normal
            // dust whose enum value is 3 gives (3 - 1) % 6 = 2. When not filtering, faithType
            // becomes enum value 0, which GetTargetStatsIds then ignores.
            faithType = (FaithType)(isFilterFaith ? ((int)sharedCurrencyType - (isNormalDust ? 1 : 7)) % 6 : 0);
        }
    }

    //根据魔力源判断词条ID
    public List<int> GetStatsIdToShow(bool isFilterFaith, FaithType faithType, List<int> oriStatsIds, List<StatsEntry> statsEntries, Item item)
    {
        // By default the config list itself is returned, the same instance, so callers must not
        // change it.
        List<int> tempResultIds = oriStatsIds;
        if (this.GetSystem<CraftSystem>().CanContinueUseMaterial(item))//判断物品是否可以继续使用魔力源
        {

            // Narrows to ids the item lacks, and to the dust's faith when filtering.
            List<int> targetStatsIds = GetTargetStatsIds(oriStatsIds, statsEntries, faithType, isFilterFaith);

            if (targetStatsIds.Count != 0)
            {
                tempResultIds = targetStatsIds;
            }
            else
            {
                // An empty result while filtering shows the lost-effect hint and falls back to the
                // full list; an empty result without filtering also falls back, but with no hint.
                if (isFilterFaith)
                {
                    DustEffectLost.SetActive(true);
                }
            }
        }
        return tempResultIds;

    }

    //获取所需词条ID
    public List<int> GetTargetStatsIds(List<int> statsIds, List<StatsEntry> ownedStatsEntries, FaithType faithType, bool isFilterFaith)
    {
        // Collects the ids the item already carries, e.g. statsIds [4, 7, 9] with owned entries 7
        // and 12 gives [7], leaving [4, 9] as candidates.
        List<int> ownedStatsIds = new List<int>();
        for (int i = 0; i < ownedStatsEntries.Count; i++)
        {
            if (statsIds.Contains(ownedStatsEntries[i].StatsID))
            {
                ownedStatsIds.Add(ownedStatsEntries[i].StatsID);
            }
        }

        List<int> availableStatsIds = new List<int>();
        for (int i = 0; i < statsIds.Count; i++)
        {
            if (!ownedStatsIds.Contains(statsIds[i]))
            {
                // Each candidate's faith list is looked up in StatsModifierDB by id, so when
                // filtering every id in statsIds must exist there.
                if (!isFilterFaith || this.GetModel<GameDBModel>().StatsModifierDB.StatsModifiers[statsIds[i]].FaithTypes.Contains(faithType))
                {
                    availableStatsIds.Add(statsIds[i]);
                }
            }
        }

        return availableStatsIds;
    }

    /// <summary>
    /// Fills statsTransform with one pooled row per id and shows statsRoot only if at least one row
    /// was added; an empty list hides it.
    /// </summary>
    public void ShowStats(List<int> statsIds, bool isCloak, bool isLegend, GameObject statsRoot, Transform statsTransform, StatsPositionType statsPositionType)
    {
        int craftMaterialId = _PlayerModel.CraftInfo.CraftMaterialId;

        // Chaos rows are skipped unless a chaos stone is the material.
        if (statsPositionType == StatsPositionType.Chaos && craftMaterialId != ItemDB.ChaosStone && craftMaterialId != ItemDB.AdvanChaosStone)
        {
            return;
        }
        else
        {
            var inventory = _ItemManageSystem.GetInventory(_PlayerModel.CraftInfo.craftItemInventoryType);

            Item item = inventory.Slots[_PlayerModel.CraftInfo.ItemSlotIndex].Item;

            // While the material can still be used on the item, prefix rows are withheld for
            // refine and chaos stones, and suffix rows for magic and chaos stones. Each early
            // return leaves statsRoot as RefreshItemGuideStatsInfo left it, hidden.
            if (this.GetSystem<CraftSystem>().CanContinueUseMaterial(item))
            {
                if (statsPositionType == StatsPositionType.Prefix && (craftMaterialId == ItemDB.RefineStone || craftMaterialId == ItemDB.ChaosStone || craftMaterialId == ItemDB.AdvanChaosStone))
                {
                    return;
                }

                if (statsPositionType == StatsPositionType.Suffix && (craftMaterialId == ItemDB.MagicStone || craftMaterialId == ItemDB.ChaosStone || craftMaterialId == ItemDB.AdvanChaosStone))
                {
                    return;
                }
            }
        }

        bool isActive = false;

        for (int i = 0; i < statsIds.Count; i++)
        {
            GameObject guideStats = _ItemGuideStatsPool.Get();
            string statsEntryString = _ItemManageSystem.GetGuideStatsEntryString(statsIds[i], isCloak, statsPositionType, isLegend);
            guideStats.GetComponentInChildren<TextMeshProUGUI>(true).text = statsEntryString;
            // false keeps the row's local position, rotation and scale so it lays out under its
            // new parent.
            guideStats.transform.SetParent(statsTransform, false);
            guideStats.SetActive(true);
            isActive = true;
        }

        statsRoot.SetActive(isActive);
    }

    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }
}
