/*
 * Fills the guide detail panel for one equipment config: icon, localized name, an optional base
 * attribute line, an optional base equipment name, and rows of stat texts. All stat rows come from
 * one pool and are parented into the Prefix, Suffix or Fixedfix scroll contents. Legendary items
 * list only suffix stats, under Fixedfix; other items list prefix and suffix stats. Rows go back
 * to the pool only in OnDisable, which is why showing toggles the panel off and on first.
 */
using QFramework;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Tables;
using UnityEngine.Pool;
using UnityEngine.UI;

public class GuideItemInfoView : MonoBehaviour, IController
{
    public Image DisplayImage;
    public GameObject BaseEquipmentItemEntry;
    public TextMeshProUGUI BaseEquipmentItemText;
    public TextMeshProUGUI NameText;
    public TextMeshProUGUI BaseAttributeText;
    public GameObject PrefixContent;
    public GameObject SuffixContent;
    public GameObject FixedfixContent;
    public GameObject PrefixContentRoot;
    public GameObject FixedfixContentRoot;
    public GameObject StatsEntryPrefab;
    public IObjectPool<GameObject> StatsEntryPool;

    private ItemManageSystem _ItemManageSystem;

    private void Awake()
    {
        _ItemManageSystem = this.GetSystem<ItemManageSystem>();
        // Collection check is on, with capacity 10 and max 10000.
        StatsEntryPool = new ObjectPool<GameObject>(CreateItem, OnGet, OnRelease, OnDestroyItem, true, 10, 10000);
    }

    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }

    public void ShowGuideItemInfoView(EquipmentConfigSO equipmentConfig)
    {
        // Hidden first, so the last item's rows go back to the pool.
        gameObject.SetActive(false);
        gameObject.SetActive(true);
        DisplayImage.sprite = equipmentConfig.ItemIcon;

        NameText.text = new LocalizedString("GameInfoTable", "EquipmentNameHint").GetLocalizedString() + new LocalizedString("ItemTable", equipmentConfig.ItemName + "_Name").GetLocalizedString();
        // Every optional section starts hidden and is shown only when it has content.
        BaseAttributeText.gameObject.SetActive(false);
        PrefixContentRoot.SetActive(false);
        FixedfixContentRoot.SetActive(false);
        // A PrimaryStatsID of -1 means there is no base attribute line.
        if (equipmentConfig.PrimaryStatsID != -1)
        {
            BaseAttributeText.text = new LocalizedString("GameInfoTable", "BaseAttriHint").GetLocalizedString() + _ItemManageSystem.GetGuideStatsEntryString(equipmentConfig.PrimaryStatsID, equipmentConfig.EquipmentType == EquipmentType.Cloak, StatsPositionType.Primary,false);
            BaseAttributeText.gameObject.SetActive(true);
        }

        /* 显示基础装备部分 */
        if (equipmentConfig.BaseEquipmentId == -1)
        {
            BaseEquipmentItemEntry.SetActive(false);
        }
        else
        {
            EquipmentConfigSO baseEquipmentConfig = _ItemManageSystem.GetItemConfig(equipmentConfig.BaseEquipmentId) as EquipmentConfigSO;
            BaseEquipmentItemText.text = new LocalizedString("GameInfoTable", "BaseEquipmentHint").GetLocalizedString() + new LocalizedString("ItemTable", baseEquipmentConfig.ItemName + "_Name").GetLocalizedString();
            BaseEquipmentItemEntry.SetActive(true);
        }

        // Legendary items show suffix stats in the fixed section with the last text argument true;
        // other items pass false.
        if (equipmentConfig.IsLegendary)
        {
            if (equipmentConfig.SuffixStatsModifierID.Count > 0)
            {
                FixedfixContentRoot.SetActive(true);
                for (int i = 0; i < equipmentConfig.SuffixStatsModifierID.Count; i++)
                {
                    var entry = StatsEntryPool.Get();
                    entry.GetComponentInChildren<TextMeshProUGUI>().text = _ItemManageSystem.GetGuideStatsEntryString(equipmentConfig.SuffixStatsModifierID[i],
                                                                                                                        equipmentConfig.EquipmentType == EquipmentType.Cloak, 
                                                                                                                        StatsPositionType.Suffix,
                                                                                                                        true);
                    // Reparented after Get, since a reused row may still sit under another
                    // section's content from an earlier item.
                    entry.transform.SetParent(FixedfixContent.GetComponent<ScrollRect>().content, false);
                }
            }
        }
        else
        {
            //有普通词条才设置
            if (equipmentConfig.PrefixStatsModifierID.Count > 0)
            {
                PrefixContentRoot.SetActive(true);
                for (int i = 0; i < equipmentConfig.PrefixStatsModifierID.Count; i++)
                {
                    var entry = StatsEntryPool.Get();
                    entry.GetComponentInChildren<TextMeshProUGUI>().text = _ItemManageSystem.GetGuideStatsEntryString(equipmentConfig.PrefixStatsModifierID[i],
                                                                                                                        equipmentConfig.EquipmentType == EquipmentType.Cloak, 
                                                                                                                        StatsPositionType.Prefix,
                                                                                                                        false);
                    entry.transform.SetParent(PrefixContent.GetComponent<ScrollRect>().content, false);
                }
            }

            if (equipmentConfig.SuffixStatsModifierID.Count > 0)
            {
                // Suffix rows switch on PrefixContentRoot as well.
                PrefixContentRoot.SetActive(true);
                for (int i = 0; i < equipmentConfig.SuffixStatsModifierID.Count; i++)
                {
                    var entry = StatsEntryPool.Get();
                    entry.GetComponentInChildren<TextMeshProUGUI>().text = _ItemManageSystem.GetGuideStatsEntryString(equipmentConfig.SuffixStatsModifierID[i],
                                                                                                                        equipmentConfig.EquipmentType == EquipmentType.Cloak, 
                                                                                                                        StatsPositionType.Suffix,
                                                                                                                        false);
                    entry.transform.SetParent(SuffixContent.GetComponent<ScrollRect>().content, false);
                }
            }
        }
    }

    /// <summary>
    /// Only active children are released, because inactive ones are already in the pool. Hiding the
    /// panel is the only thing that returns rows.
    /// </summary>
    private void OnDisable()
    {
        // Release only deactivates a row, so the child count and indices stay the same while
        // looping.
        for (int i = 0; i < FixedfixContent.GetComponent<ScrollRect>().content.childCount; i++)
        {
            if (FixedfixContent.GetComponent<ScrollRect>().content.GetChild(i).gameObject.activeSelf)
            {
                StatsEntryPool.Release(FixedfixContent.GetComponent<ScrollRect>().content.GetChild(i).gameObject);
            }
        }

        for (int i = 0; i < PrefixContent.GetComponent<ScrollRect>().content.childCount; i++)
        {
            if (PrefixContent.GetComponent<ScrollRect>().content.GetChild(i).gameObject.activeSelf)
            {
                StatsEntryPool.Release(PrefixContent.GetComponent<ScrollRect>().content.GetChild(i).gameObject);
            }
        }


        for (int i = 0; i < SuffixContent.GetComponent<ScrollRect>().content.childCount; i++)
        {
            if (SuffixContent.GetComponent<ScrollRect>().content.GetChild(i).gameObject.activeSelf)
            {
                StatsEntryPool.Release(SuffixContent.GetComponent<ScrollRect>().content.GetChild(i).gameObject);
            }
        }
    }

    private GameObject CreateItem()
    {
        // New rows start under the Fixedfix content and inactive; OnGet activates them and the
        // show code moves them to their section.
        var item = Instantiate(StatsEntryPrefab, FixedfixContent.GetComponent<ScrollRect>().content, false);
        item.SetActive(false);
        return item;
    }

    private void OnGet(GameObject gameObject)
    {
        gameObject.SetActive(true);
    }

    private void OnRelease(GameObject gameObject)
    {
        gameObject.SetActive(false);
    }

    private void OnDestroyItem(GameObject gameObject)
    {
        Destroy(gameObject);
    }

    private void OnDestroy()
    {
        // Destroys the rows still held inactive by the pool.
        StatsEntryPool.Clear();
    }
}
