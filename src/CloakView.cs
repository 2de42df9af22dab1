/*
 * Runs a single shared cloak panel. ShowCloakInfo stores the chosen inventory slot in
 * PlayerModel.CloakInfo.CloakSlot, records its type and index, and passes the new and previous
 * positions to ModifyLockedSlotIndex. InitCloakInfo then fills in every display and activates the
 * panel. While the cloak has fewer than three suffix entries, InitBaseStatsChoices rolls candidate
 * stats stored on the cloak and SelectStats adds one of them. After that point it opens the devour
 * panel for a suffix index instead. OnDisable releases the slot and clears CloakSlot, so every
 * method that reads CloakSlot.Item needs ShowCloakInfo to have run first.
 */
using System.Collections.Generic;
using QFramework;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

public class CloakView : MonoBehaviour, IController
{
    public TextMeshProUGUI CloakName;
    public Image CloakIcon;

    public GameObject PrefixRoot;
    public TextMeshProUGUI[] PrefixStats;
    public GameObject SuffixRoot;
    public TextMeshProUGUI[] SuffixStats;

    public Sprite[] Quality;
    public Image QualityIamge;

    public EquipmentInformation CloakInfo;
    public GameObject SelectNewStatsBtn;

    public TextMeshProUGUI[] StatsToSelectTexts;
    public GameObject StatsToSelectRoot;


    public GameObject DevourEquipmentRoot;
    /// <summary>
    /// -1 means no slot is shown. ShowCloakInfo hands the previous value on as the old index, and
    /// OnDisable puts -1 back.
    /// </summary>
    public int SlotIndex = -1;
    public Slider CloakExpProgress;
    public TextMeshProUGUI CloakExpText;
    public TextMeshProUGUI CloakLevelText;
    public GameObject[] DevourEquipBtns;

    public TextMeshProUGUI CloakQualityText;

    private PlayerModel _PlayerModel;
    private ItemManageSystem _ItemManageSystem;

    private InventoryType _InventoryType;
    public static CloakView Instance;

    /// <summary>
    /// The first instance becomes Instance and caches the model and system. Any later instance
    /// destroys its own GameObject.
    /// </summary>
    private void Awake()
    {
        if(Instance == null)
        {
            Instance = this;
            _PlayerModel = this.GetModel<PlayerModel>();
            _ItemManageSystem = this.GetSystem<ItemManageSystem>();
        }
        else
        {
            Destroy(gameObject);
            return;
        }

        // The panel starts hidden. This deactivation runs OnDisable once with no cloak slot and
        // delays Start, along with its event registration, until the panel is first activated.
        gameObject.SetActive(false);
    }

    private void Start()
    {
        // After each devour, the panel refreshes and closes the devour section once the
        // parameterless CanDevourEquipment() returns false.
        this.RegisterEvent<DevourEquipmentEvent>(e =>
        {
            InitCloakInfo();
            //消耗完了隐藏吞噬界面
            if(!(_PlayerModel.CloakInfo.CloakSlot.Item as Cloak).CanDevourEquipment())
            {
                HideDevourPanel();
            }
        }).UnRegisterWhenGameObjectDestroyed(gameObject);
    }

    private void OnDisable()
    {
        HideStatsChoices();
        HideDevourPanel();
        // Passes -1 as the new index and the current slot as the old one, so no slot stays
        // recorded as shown.
        _ItemManageSystem.ModifyLockedSlotIndex(-1, SlotIndex, InventoryType.Inventory, _InventoryType);
        _PlayerModel.CloakInfo.CloakSlot = null;
        SlotIndex = -1;
    }

    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }

    public static void ShowCloakInfo(InventoryType inventoryType, int slotIndex)
    {

        // Slots[slotIndex] is read without a range check, so the caller must pass a valid index
        // for that inventory.
        Instance._PlayerModel.CloakInfo.CloakSlot = Instance._ItemManageSystem.GetInventory(inventoryType).Slots[slotIndex];
        var newCloak = Instance._PlayerModel.CloakInfo.CloakSlot.Item;
        var old = Instance._InventoryType;
        var oldIndex = Instance.SlotIndex;
        Instance._InventoryType = inventoryType;
        Instance.SlotIndex = slotIndex;
        // The old type and index were captured before being overwritten, so both the previous and
        // the new position reach the system.
        Instance._ItemManageSystem.ModifyLockedSlotIndex(slotIndex, oldIndex, inventoryType, old);
       
        Instance.InitCloakInfo();
        Instance.HideDevourPanel();
        Instance.StatsToSelectRoot.SetActive(false);
    }

    public void InitCloakInfo()
    {
        // Requires CloakSlot to be set and to hold a Cloak.
        var cloak = (_PlayerModel.CloakInfo.CloakSlot.Item as Cloak);
        EquipmentConfigSO configSO = Instance._ItemManageSystem.GetItemConfig(cloak.ItemID) as EquipmentConfigSO;
        // The localization key is the config's ItemName plus "_Name", looked up in the "ItemTable"
        // table.
        Instance.CloakName.text = new LocalizedString("ItemTable", configSO.ItemName + "_Name").GetLocalizedString();
        Instance.CloakIcon.sprite = Instance._ItemManageSystem.GetItemSlotSprite(cloak);
        // The quality enum value indexes the Quality sprite array, so the sprites must follow the
        // enum order.
        Instance.QualityIamge.sprite = Instance.Quality[(int)cloak.GetQuality()];

        // The float cast avoids integer division. For example, Exp 30 against 120 required gives a
        // slider value of 0.25 and the text "30/120".
        Instance.CloakExpProgress.value = (cloak.Exp / (float)cloak.GetRequiredExp());
        Instance.CloakExpText.text = cloak.Exp + "/" + cloak.GetRequiredExp();
        // Level 7 and above show "max" instead of a number.
        Instance.CloakLevelText.text = cloak.Level >= 7 ? "max" : cloak.Level.ToString();

        //基础信息
        Instance._ItemManageSystem.ShowEquipmentInfo(Instance.CloakInfo, cloak);

        // 词缀信息
        Instance.PrefixRoot.SetActive(false);
        // Each section root is hidden first and shown again only when the cloak implements that
        // interface.
        var prefix = cloak as IHasPrefix;
        if (prefix != null)
        {
            Instance._ItemManageSystem.ShowStatsEntrys(Instance.PrefixStats, prefix.GetPrefixStatsEntries(), StatsPositionType.Prefix, cloak);
            Instance.PrefixRoot.SetActive(true);
        }
        // 后缀信息
        Instance.SuffixRoot.SetActive(false);
        var suffix = cloak as IHasSuffix;
        if (suffix != null)
        {
            Instance._ItemManageSystem.ShowStatsEntrys(Instance.SuffixStats, suffix.GetSuffixStatsEntries(), StatsPositionType.Suffix, cloak);
            Instance.SuffixRoot.SetActive(true);
        }

        //吞噬信息的初始化(只有到达当前可吞噬数后才能显示出吞噬按钮)
        Instance.RefreshDevourEquipBtns();
        //额外词缀的信息的初始化
        Instance.SelectNewStatsBtn.SetActive(cloak.CanGetNewStats(Instance.GetMaxSuffixCount()));

        // Activating here also reopens the panel when this is called from the devour event handler
        // or from SelectStats.
        Instance.gameObject.SetActive(true);
    }

    public int GetMaxSuffixCount()
    {
        return (_PlayerModel.CloakInfo.CloakSlot.Item as Cloak).GetMaxSuffixCount();
    }

    //初始化这件护石额外3个词缀的候选
    public void InitBaseStatsChoices()
    {
        // With fewer than three suffix entries this takes the stat-choice path; otherwise it opens
        // the devour panel.
        var cloak = _PlayerModel.CloakInfo.CloakSlot.Item as Cloak;
        //初始化StatsToSelect
        if(cloak.GetSuffixStatsEntries().Count < 3)
        {
            // Candidates are rolled only while StatsToSelect is empty, so reopening the choice
            // shows the same ones.
            if(cloak.StatsToSelect.Count == 0)
            {
                List<int> ids = new();
                //防具
                EquipmentConfigSO armor = _ItemManageSystem.GetItemConfig(cloak.ItemID) as EquipmentConfigSO;
                //额外3个后缀预备选择前缀或者后缀
                var poolOfStats = cloak.GetPrefixStatsEntries().Count < 2 ? armor.PrefixStatsModifierID : armor.SuffixStatsModifierID;
                //已有词缀不再出现
                var exclude = new List<int>();
                // The pool and the exclusion list both switch on whether prefixes number fewer
                // than two. Prefix slots are filled first, and IDs the cloak already has are never
                // offered again.
                var list = cloak.GetPrefixStatsEntries().Count < 2 ? cloak.GetPrefixStatsEntries() : cloak.GetSuffixStatsEntries();
                for (int i = 0; i < list.Count; i++)
                {
                    exclude.Add(list[i].StatsID);
                }
                // Makes three draws. A draw whose call returns 0 is skipped, so fewer than three
                // candidates can result. Each drawn ID is added to exclude, which keeps the
                // candidates distinct.
                for (int i = 0; i < 3; i++)
                {
                    if (Instance.GetUtility<Utility>().GetRandomTFromArray(poolOfStats, exclude, out int stats) != 0)
                    {
                        ids.Add(stats);
                        exclude.Add(stats);
                    }
                }
                for (int i = 0; i < ids.Count; i++)
                {
                    cloak.StatsToSelect.Add(new StatsEntry(_ItemManageSystem.GetStatsModifierConfig(ids[i]), 0));
                }
            }
            ShowStatsChoices();
            return;
        }

        // For example, 4 suffix entries give devour index 1.
        int devourIndex = cloak.SuffixStats.Count - 3;
        ShowDevourEquipPanel(devourIndex);
    }
    public void ShowStatsChoices()
    {
        var cloak = _PlayerModel.CloakInfo.CloakSlot.Item as Cloak;
        var stats = cloak.StatsToSelect;
        // Texts beyond the number of candidates have their parent object hidden.
        for (int i = 0; i < StatsToSelectTexts.Length; i++)
        {
            if (i < stats.Count)
            {

                StatsToSelectTexts[i].text = _ItemManageSystem.GetStatsEntryString(
                stats[i], StatsPositionType.Prefix, cloak);
                StatsToSelectTexts[i].transform.parent.gameObject.SetActive(true);
            }
            else
            {
                StatsToSelectTexts[i].transform.parent.gameObject.SetActive(false);
            }
        }


        StatsToSelectRoot.SetActive(true);
    }
    public void SelectStats(int index)
    {
        var cloak = _PlayerModel.CloakInfo.CloakSlot?.Item as Cloak;
        // A closed panel or an AddNewStats call that returns false leaves everything unchanged.
        if(cloak == null || !cloak.AddNewStats(index))
        {
            return;
        }
        // The cloak is upgraded before the panel is rebuilt from its new state.
        _ItemManageSystem.UpgradeCloak(cloak);
        StatsToSelectRoot.SetActive(false);
        SelectNewStatsBtn.SetActive(cloak.CanGetNewStats(GetMaxSuffixCount()));
        //重新初始化
        InitCloakInfo();
    }

    public void DevourEquipment()
    {
        // Nothing happens without a consume slot. The UI refresh is left to the
        // DevourEquipmentEvent handler registered in Start.
        if(_PlayerModel.CloakInfo.ConsumeEquipmentSlot == null)
        {
            return;
        }
        _ItemManageSystem.DevourEquipment(_PlayerModel.CloakInfo.ConsumeEquipmentSlot);
    }

    public void ShowDevourEquipPanel(int devourIndex)
    {
        var cloak = _PlayerModel.CloakInfo.CloakSlot?.Item as Cloak;

        if(cloak == null || !cloak.CanDevourEquipment(devourIndex))
        {
            return;
        } 

        DevourEquipmentRoot.SetActive(true);
        // DevourEquipIndex is set only when the panel actually opens. HideDevourPanel resets it to
        // -1.
        _PlayerModel.CloakInfo.DevourEquipIndex = devourIndex;
    }

    //隐藏正在显示的词缀选择页面
    public void HideStatsChoices()
    {
        StatsToSelectRoot.SetActive(false);
        // This guard is needed because OnDisable, including the call caused by Awake, can run with
        // no slot.
        if(_PlayerModel.CloakInfo.CloakSlot != null)
        {
            SelectNewStatsBtn.SetActive((_PlayerModel.CloakInfo.CloakSlot.Item as Cloak).CanGetNewStats(GetMaxSuffixCount()));
        }
    }

    public void RefreshDevourEquipBtns()
    {
        var cloak = _PlayerModel.CloakInfo.CloakSlot.Item as Cloak;
        //刷新已经解开的吞噬按钮
        for (int i = 0; i < Instance.DevourEquipBtns.Length; i++)
        {
            // Only the first GetMaxSuffixCount() − 3 buttons can appear; a maximum of 5 allows
            // buttons 0 and 1. A button's parent stays visible if suffix i+3 already exists or a
            // devour is possible now. The button itself shows only when a devour is possible.
            if(i < GetMaxSuffixCount() - 3)
            {
                var can = cloak.CanDevourEquipment(i);
                Instance.DevourEquipBtns[i].transform.parent.gameObject.SetActive(
                    i + 3 < cloak.SuffixStats.Count || can);
                Instance.DevourEquipBtns[i].SetActive(can); 
            }
            else
            {
                Instance.DevourEquipBtns[i].SetActive(false);
            }
        }
    }

    public void HideDevourPanel()
    {
        DevourEquipmentRoot.SetActive(false);
        _PlayerModel.CloakInfo.DevourEquipIndex = -1;
    }
}
