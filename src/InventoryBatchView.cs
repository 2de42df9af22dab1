/*
 * A Unity panel that runs batch actions over inventory slots in one of two modes. As a shop view
 * it previews, then sells or decomposes, the bag items that match category, quality, tier and an
 * optional drag selection; otherwise it moves items between the bag and the current storage.
 * Settings live in PlayerPrefs under a prefix picked by IsDecompose, and changes mark the view
 * dirty so LateUpdate rebuilds it. Each action first shows a modal with a plan and checks the
 * state again on confirm. The static SalePreview set and the _active view let other code read the
 * preview and forward drag painting through Paint.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QFramework;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;

/// <summary>
/// Implements the QFramework capability interfaces so the view can get systems and models and send
/// or register events. GetArchitecture binds all of them to GameCore.
/// </summary>
public class InventoryBatchView : MonoBehaviour,IController,IBelongToArchitecture,ICanSendCommand,ICanGetSystem,ICanGetModel,ICanRegisterEvent,ICanSendQuery,ICanGetUtility,ICanSendEvent
{
    /// <summary>
    /// _active is the shop view enabled most recently, and the static members read through it.
    /// SalePreview is shared and rebuilt on each shop Refresh. _paintAdd fixes whether the current
    /// drag adds or removes items.
    /// </summary>
    private static InventoryBatchView _active; private bool _paintAdd, _painting; public static readonly HashSet<Item> SalePreview=new HashSet<Item>(); public bool IsShop,IsDecompose;
    /// <summary>
    /// True only when a shop view is active, has a SelectionOnly toggle and that toggle is on.
    /// </summary>
    public static bool IsSelecting => _active != null && _active.SelectionOnly != null && _active.SelectionOnly.isOn;
    /// <summary>
    /// _selected holds Item references, not slots, so a selection still applies to an item that
    /// moves to another slot.
    /// </summary>
    public Toggle SelectionOnly; public TMP_Text SelectionLabel; private string PrefKey => IsDecompose ? "InventoryDecompose." : "InventoryBatch.";private readonly HashSet<Item> _selected=new HashSet<Item>(); private bool _allPages,_skipLocked=true,_started,_dirty=true;
/// <summary>
/// Prefers the newer key+"Value" entry and otherwise falls back to the legacy key shifted up by
/// one. For example, a legacy 3 becomes 4, and with no keys at all defaultTier is used. The result
/// is clamped to 0..7.
/// </summary>
public static int LoadTierSetting(string key, int defaultTier) {
    int legacy = PlayerPrefs.HasKey(key) ? Mathf.Clamp(PlayerPrefs.GetInt(key), 0, 6)+1 : defaultTier;
    return Mathf.Clamp(PlayerPrefs.GetInt(key+"Value", legacy), 0, 7);
}
    public Button ScopeButton,LockButton,DepositButton,WithdrawButton,MaterialsButton,SellButton; public TMP_Dropdown Category,Quality,TierFrom,TierTo;
    public TMP_Text ScopeText,LockText,DepositText,WithdrawText,MaterialsText,SellText,Summary,Hint,CategoryLabel,QualityLabel,TierLabel;
    /// <summary>
    /// _pageKey packs the page indices, the repository flags and the unlocked slot counts into one
    /// int, so LateUpdate sees any change to them.
    /// </summary>
    private ItemManageSystem _items;private PlayerModel _player;private int _pageKey;
public IArchitecture GetArchitecture() { return Architecture<GameCore>.Interface; }
public static string Localize(string key, params object[] arguments)=>new LocalizedString("GameInfoTable", "InventoryBatch_"+key).GetLocalizedString(arguments);
    void Start()
    {
        _items=this.GetSystem<ItemManageSystem>();_player=this.GetModel<PlayerModel>();
        // Flipping selection-only mode drops the current selection and ends any drag.
        if(SelectionOnly!=null) SelectionOnly.onValueChanged.AddListener(_=>{_selected.Clear();_painting=false;_dirty=true;});
        // The all-pages setting uses a different key for selling than for transfers, while
        // skip-locked defaults to on.
        _allPages=PlayerPrefs.GetInt(PrefKey+(IsShop?"SellAllPages":"TransferAllPages"),0)==1;_skipLocked=PlayerPrefs.GetInt(PrefKey+"SkipLocked",1)==1;
        ScopeButton.onClick.AddListener(()=>{_allPages=!_allPages;SaveSettings();});
        if(IsShop)
        {
// Saved values are clamped to the dropdown ranges. Quality defaults to 2 in decompose mode and to
// 1 for selling.
Category.SetValueWithoutNotify(Mathf.Clamp(PlayerPrefs.GetInt(PrefKey+"Category",0),0,5));
Quality.SetValueWithoutNotify(Mathf.Clamp(PlayerPrefs.GetInt(PrefKey+"Quality",IsDecompose?2:1),0,4));
            int from=LoadTierSetting(PrefKey+"TierFrom",0),to=LoadTierSetting(PrefKey+"TierTo",7);
            // TierTo is raised to at least TierFrom, so a saved range is never loaded inverted.
            TierFrom.SetValueWithoutNotify(from);TierTo.SetValueWithoutNotify(Mathf.Max(from,to));
            Category.onValueChanged.AddListener(_=>SaveSettings());Quality.onValueChanged.AddListener(_=>SaveSettings());
            // Each tier dropdown pushes the other one so that from stays at or below to.
            // SetValueWithoutNotify keeps the other listener from firing.
            TierFrom.onValueChanged.AddListener(value=>{if(TierTo.value<value)TierTo.SetValueWithoutNotify(value);SaveSettings();});
            TierTo.onValueChanged.AddListener(value=>{if(TierFrom.value>value)TierFrom.SetValueWithoutNotify(value);SaveSettings();});SellButton.onClick.AddListener(RequestSale);
        }
        else
        {
            LockButton.onClick.AddListener(()=>{_skipLocked=!_skipLocked;SaveSettings();});
            DepositButton.onClick.AddListener(()=>Transfer(false,false));
            WithdrawButton.onClick.AddListener(()=>Transfer(true,false));
            MaterialsButton.onClick.AddListener(()=>Transfer(false,true));
        }
        // Any slot change marks the view dirty. The listener is removed when the GameObject is
        // destroyed.
        this.RegisterEvent<InventorySlotModifyEvent>(_=>_dirty=true).UnRegisterWhenGameObjectDestroyed(gameObject);
        // _started is set here because OnEnable and locale callbacks can run before Start, when
        // the dropdowns and systems are not ready yet.
        _started=true;RefreshLabels();Refresh();
    }

    void OnEnable()
    {
        // Only shop views take the static _active role used by Paint and IsSelecting.
        if(IsShop)_active=this;
        LocalizationSettings.SelectedLocaleChanged+=OnLocaleChanged;
        _dirty=true;if(_started)RefreshLabels();
    }

    void OnDisable()
    {
        LocalizationSettings.SelectedLocaleChanged-=OnLocaleChanged;
        if(!IsShop)return;
        if(_active==this)_active=null;
        // Leaving the shop clears the selection and the shared preview, then notifies listeners so
        // that preview highlights disappear.
        _selected.Clear();_painting=false;SalePreview.Clear();if(_started)this.SendEvent<InventorySalePreviewEvent>();
    }

    private void OnLocaleChanged(UnityEngine.Localization.Locale _)
    {
        if(_started){RefreshLabels();_dirty=true;}
    }
    void LateUpdate()
    {
        // A drag ends as soon as the mouse button is released, even before Start has run.
        if(!Input.GetMouseButton(0))_painting=false;
        if(!_started)return;
        // Example: bag page 1, repository page 2, stone repository on, 30 unlocked bag slots and
        // 50 unlocked repository slots give 1+20+100+30000+5000000 = 5030121.
        int key=_player.CurInventoryIdx + _player.CurRepositoryIdx*10 + (_player.IsOnStoneRepository?100:0) +
            (_player.IsOnGemRepository?200:0) + _items.GetUnlockedSlotCount(InventoryType.Inventory)*1000 +
            _items.GetUnlockedSlotCount(InventoryType.Repository)*100000;
        if(_dirty||key!=_pageKey){_pageKey=key;Refresh();}
    }
    void SaveSettings()
    {
        // Writes every setting for the current mode, then relabels and refreshes at once so the
        // change shows immediately.
        PlayerPrefs.SetInt(PrefKey+(IsShop?"SellAllPages":"TransferAllPages"),_allPages?1:0);
        if(IsShop)
        {
            PlayerPrefs.SetInt(PrefKey+"Category",Category.value);PlayerPrefs.SetInt(PrefKey+"Quality",Quality.value);
            PlayerPrefs.SetInt(PrefKey+"TierFromValue",TierFrom.value);
            PlayerPrefs.SetInt(PrefKey+"TierToValue",TierTo.value);
        }
        else PlayerPrefs.SetInt(PrefKey+"SkipLocked",_skipLocked?1:0);
        PlayerPrefs.Save();RefreshLabels();Refresh();
    }
    string Scope=>Localize(_allPages?"AllPages":"CurrentPage");
    /// <summary>
    /// The gem repository wins when both flags are set, and plain Repository is used when neither
    /// is.
    /// </summary>
    InventoryType CurrentStorage=>_player.IsOnGemRepository?InventoryType.GemRepository:_player.IsOnStoneRepository?InventoryType.StoneRepository:InventoryType.Repository;
    void RefreshLabels()
    {
        if(SelectionLabel!=null)SelectionLabel.text=Localize("DragSelect");
        ScopeText.text=Localize("Scope",Scope);
        if(IsShop)
        {
            // Option texts are replaced by localized strings keyed by index. RefreshShownValue
            // then updates the visible caption.
            for(int i=0;i<Category.options.Count;i++)Category.options[i].text=Localize("Category"+i);
            for(int i=0;i<Quality.options.Count;i++)Quality.options[i].text=Localize("Quality"+i);
            Category.RefreshShownValue();Quality.RefreshShownValue();
            CategoryLabel.text=Localize("CategoryLabel");QualityLabel.text=Localize("QualityLabel");TierLabel.text=Localize("TierLabel");Hint.text=Localize("DragSelectHint");
        }
        else
        {
            LockText.text=Localize(_skipLocked?"SkipLockedOn":"SkipLockedOff");DepositText.text=Localize("Deposit");
            WithdrawText.text=Localize("Withdraw");MaterialsText.text=Localize("Materials");Hint.text=Localize("TransferHint");
        }
    }

    /// <summary>
    /// The shared sale rule runs first, then the drag-selection filter. In decompose mode the item
    /// is cast to Equipment, and quality 0 is rejected.
    /// </summary>
    bool Matches(InventorySlot slot)
    {
        if(!InventoryBatchRules.MatchesSale(slot,Category.value,Quality.value,TierFrom.value,TierTo.value) ||
            SelectionOnly != null && SelectionOnly.isOn && !_selected.Contains(slot.Item)) return false;
        if(!IsDecompose || (int)((Equipment)slot.Item).Quality > 0) return true;
        return false;
    }
    public static void Paint(InventorySlot slot,bool begin)
    {
        // Accepts only bag slots that pass MatchesSale with category 0, quality 0 and tiers 0
        // through 7.
        if(!IsSelecting || slot == null || slot.InventoryType != InventoryType.Inventory || !InventoryBatchRules.MatchesSale(slot,0,0,0,7)) return;
        if(begin)
        {
            // The first slot of a drag sets its direction: an unselected item starts adding and a
            // selected one starts removing, so the whole drag toggles one way.
            _active._paintAdd=!_active._selected.Contains(slot.Item);
            _active._painting = true;
        }
        // Slots entered without begin change the selection only while a drag is active.
        if(!_active._painting)return;
        if(_active._paintAdd)_active._selected.Add(slot.Item);
        else _active._selected.Remove(slot.Item);
        _active._dirty=true;
    }
    private long _gold;
    void Refresh()
    {
        _dirty=false;
        if(IsShop)
        {
            SalePreview.Clear();
            _gold = 0;
            // GetBatchRange gives the half-open slot range [start, end) for the current page or
            // for all pages.
            _items.GetBatchRange(InventoryType.Inventory,_allPages,out int start,out int end);
            var slots=_items.GetInventory(InventoryType.Inventory).Slots;
            int count=0;
            for(int i=start;i<end;i++)if(Matches(slots[i]))
            {SalePreview.Add(slots[i].Item);_gold+=_items.GetGoldGainAmount(slots[i].Item.Price);count++;}
            // Caps the preview so that the current gold plus the preview is at most 999999999.
            // With 999999000 already held, the preview shows at most 999.
            _gold=Math.Min(_gold,999999999L-this.GetModel<GameCoreModel>().GameSaveData.GetSharedCurrency(SharedCurrencyType.Gold));
            SellText.text=count==0?Localize("NoMatches"):Localize(IsDecompose?"DecomposePreview":"SalePreview",count,_gold);
            SellButton.interactable=count>0
                ;
            Summary.text=Localize("PreviewHint",Scope);
            this.SendEvent<InventorySalePreviewEvent>();return;
        }
        // While the stone repository is open, Deposit checks only for materials.
        bool materials=_player.IsOnStoneRepository;
        Hint.text=Localize(_player.IsOnGemRepository?"GemTransferHint":"TransferHint");
        Summary.text=Capacity(InventoryType.Inventory)+"   |   "+Capacity(CurrentStorage);
        DepositButton.interactable=HasSource(InventoryType.Inventory,materials,_player.IsOnGemRepository);
        MaterialsButton.interactable=HasSource(InventoryType.Inventory,true);
        WithdrawButton.interactable=HasSource(CurrentStorage);
    }

    /// <summary>
    /// Returns true at the first slot in range that could move. It skips empty, unavailable and
    /// locked slots, and item-locked slots when _skipLocked is on. With gemsOnly, items CanStoreGem
    /// rejects are also skipped.
    /// </summary>
    bool HasSource(InventoryType type,bool materialsOnly=false,bool gemsOnly=false)
    {
        _items.GetBatchRange(type,_allPages,out int start,out int end);
        var slots=_items.GetInventory(type).Slots;
        for(int i=start;i<end;i++)
        {
            var slot=slots[i];
            if(slot.Item == null || !slot.IsAvaliable || slot.IsLocked)
                continue;
            if(_skipLocked && slot.Item.IsLocked)
                continue;
            if(gemsOnly && !ItemManageSystem.CanStoreGem(slot.Item))continue;
            if(!materialsOnly)return true;
            // For materials, an item counts if it is a pet merge material or an unlocked stone
            // slot is reserved for its ID. It must also fit into the stone repository and must not
            // be item-locked, even when skipping is off.
            if(PetCultivationRules.TryGetMergeMaterial(_items.GetItemConfig(slot.Item.ItemID).ItemName,out _,out _) ||
                Array.Exists(_items.GetInventory(InventoryType.StoneRepository).Slots,s=>s.ReqItemId==slot.Item.ItemID && !s.IsLocked))
            {
                if(_items.CheckItemCanAddToInventory(slot.Item.ItemID,slot.Amount,InventoryType.StoneRepository) && !slot.Item.IsLocked)return true;
            }
        }
        return false;
    }

string Capacity(InventoryType type)
{
    // Gem storage ignores pages: it reports the total amount across all slots and the number of
    // distinct gem groups.
    if(type==InventoryType.GemRepository){
        var gems=_items.GetInventory(type).Slots.Where(s=>s.Item != null);
        return Localize("GemCapacity",gems.Sum(s=>(long)s.Amount),gems.Select(s=>ItemManageSystem.GetGemGroup(s.Item)).Distinct().Count());}
    _items.GetBatchRange(type,_allPages,out int start,out int end);
    int used=0;var slots=_items.GetInventory(type).Slots;
    for(int i=start;i<end;i++)if(slots[i].Item!=null)used++;
    // Other storages count occupied slots in the batch range against the range size. For example,
    // range 20..40 with 13 items gives 13 of 20.
    return Localize(type==InventoryType.Repository?"StorageCapacity":type==InventoryType.Inventory?"BagCapacity":"MaterialCapacity",used,end-start);
}

    void Transfer(bool withdraw,bool materials)
    {
        if(!_items.CanAdjust())return;
        var storage=materials?InventoryType.StoneRepository:CurrentStorage;
        var source=withdraw?storage:InventoryType.Inventory;
        var target=withdraw?InventoryType.Inventory:storage;
        // The final true runs the transfer as a dry run that only reports the planned move, skip
        // and full counts shown in the preview.
        _items.TransferInventoryBatch(source,target,_allPages,_skipLocked,out int plannedMove,out int plannedSkip,out int plannedFull
            ,true);
        InventorySlot[] sourceSlots=_items.GetInventory(source).Slots;
        InventorySlot[] targetSlots=_items.GetInventory(target).Slots;
        // Copies of the slot arrays record the current slot order, because the live arrays are
        // compared against them on confirm.
        InventorySlot[] sourceOrder=sourceSlots.ToArray();
        InventorySlot[] targetOrder=targetSlots.ToArray();
        InventorySlot[] stoneSlots=_items.GetInventory(InventoryType.StoneRepository).Slots;
        // Distinct keeps each slot once when the stone repository is also the source or the
        // target.
        var watched=sourceSlots.Concat(targetSlots).Concat(stoneSlots).Distinct().ToArray();
        // Records item, amount, slot lock and item lock per watched slot, so any change made while
        // the modal is open can be detected.
        var snapshots=watched.Select(s=>(s.Item,s.Amount,s.IsLocked,item:s.Item?.IsLocked == true)).ToArray();
        int bagPage=_player.CurInventoryIdx,storagePage=_player.CurRepositoryIdx;
        int sourceCount=_items.GetUnlockedSlotCount(source),targetCount=_items.GetUnlockedSlotCount(target);
        bool allPages=_allPages,skipLocked=_skipLocked;
        var modal=SystemManager.instance.ModalWindow;
        modal.ShowWindow("",Localize("TransferPreview",plannedMove,plannedSkip,plannedFull),
            null,Localize("TransferConfirm"),Localize("Cancel"),"",
            ()=>{modal.ClosePanel();if(!isActiveAndEnabled||!_items.CanAdjust())return;
                // The open-storage check is skipped for materials, whose target is always the
                // stone repository. Any other difference aborts with ActionChanged and leaves the
                // plan unexecuted.
                if(!materials&&storage!=CurrentStorage||sourceSlots!=_items.GetInventory(source).Slots || targetSlots!=_items.GetInventory(target).Slots ||
                    !sourceSlots.SequenceEqual(sourceOrder) || !targetSlots.SequenceEqual(targetOrder) ||
                    sourceCount!=_items.GetUnlockedSlotCount(source) || targetCount!=_items.GetUnlockedSlotCount(target) || allPages!=_allPages || skipLocked!=_skipLocked ||
                    bagPage!=_player.CurInventoryIdx || storagePage!=_player.CurRepositoryIdx ||
                    watched.Where((s,i)=>s.Item!=snapshots[i].Item || s.Amount!=snapshots[i].Amount ||
                    s.IsLocked!=snapshots[i].IsLocked || (s.Item?.IsLocked==true)!=snapshots[i].item).Any())
                {Hint.text=Localize("ActionChanged");return;}
                // The real run passes false. _allPages and _skipLocked are known to equal the
                // captured values because of the check above.
                _items.TransferInventoryBatch(source,target,_allPages,_skipLocked,out int moved,out int skipped,out int full
                    ,false);
                CommonToolTip<ItemInstruction>.HideToolTip();Refresh();
                Hint.text=Localize("TransferResult",moved,skipped,full);},
            ()=>{modal.ClosePanel();},null);
}
    public bool SavePreset(int index)
    {
        // Only slots 2 to 4 can be saved. Slots 0 and 1 are fixed presets built in LoadPreset.
        if(!IsShop || index<2 || index>4)return false;
        string key=PrefKey+"Preset"+index+".";
        PlayerPrefs.SetInt(key+"Category",Category.value);PlayerPrefs.SetInt(key+"Quality",Quality.value);
        PlayerPrefs.SetInt(key+"FromValue",TierFrom.value);PlayerPrefs.SetInt(key+"ToValue",TierTo.value);
        PlayerPrefs.SetInt(key+"AllPages",_allPages?1:0);PlayerPrefs.Save();return true;
    }
    public bool LoadPreset(int index)
    {
        if(!IsShop || index<0 || index>4)return false;
        string key=PrefKey+"Preset"+index+".";
        // Built-in presets 0 and 1 use category 0, quality index+1, tiers from 0 (or 5 for preset
        // 1) to 7, and the current page only. Slots 2 to 4 fail if they were never saved.
        if(index>=2 && !PlayerPrefs.HasKey(key+"Category"))return false;
        Category.SetValueWithoutNotify(index<2
            ?0:Mathf.Clamp(PlayerPrefs.GetInt(key+"Category"),0,5));
        Quality.SetValueWithoutNotify(index<2
            ?index+1:Mathf.Clamp(PlayerPrefs.GetInt(key+"Quality"),0,4));
        // Saved presets read tiers through LoadTierSetting, so older "From" and "To" keys are
        // shifted up by one.
        int from=index<2 ? (index==0 ? 0 : 5) : LoadTierSetting(key+"From",1);
        TierFrom.SetValueWithoutNotify(from);TierTo.SetValueWithoutNotify(index<2
            ?7:Mathf.Max(from,LoadTierSetting(key+"To",7)));_allPages=index>=2 && PlayerPrefs.GetInt(key+"AllPages")==1;SaveSettings();return true;
    }
    public void RequestSale()
    {
        // Refresh runs first so that SalePreview and _gold match the bag at request time.
        if(!_started || !IsShop || !isActiveAndEnabled || !_items.CanAdjust())return;Refresh();
        if(SalePreview.Count==0)return;
        // Each candidate pairs a slot with the item it held when the sale was requested.
        List<KeyValuePair<InventorySlot,Item>> candidates=new List<KeyValuePair<InventorySlot,Item>>();
        _items.GetBatchRange(InventoryType.Inventory,_allPages,out int start,out int end);
        var slots=_items.GetInventory(InventoryType.Inventory).Slots;
        for(int i=start;i<end;i++)if(Matches(slots[i])){
        candidates.Add(new KeyValuePair<InventorySlot,Item>(slots[i],slots[i].Item));}
        var modal=SystemManager.instance.ModalWindow;
        // The gold shown is the capped _gold from Refresh.
        string message=Localize(IsDecompose?"DecomposeConfirmation":"SaleConfirmation",Scope,candidates.Count,_gold);
        modal.ShowWindow("",message,null,
            Localize(IsDecompose?"Decompose":"Sell"),Localize("Cancel"),"",()=>{modal.ClosePanel();
                // Gold is read at confirm time, so the reported gain is the real difference after
                // selling.
                if(!isActiveAndEnabled || !_items.CanAdjust())return;
                int sold=0;
                int gold=this.GetModel<GameCoreModel>().GameSaveData.GetSharedCurrency(SharedCurrencyType.Gold);
                foreach(var entry in candidates)
                    if(entry.Key.Item==entry.Value && Matches(entry.Key))
                    {
                        if(IsDecompose)
                        {
                            // CanDecomposeItem fills in the replacement item ID and its quantity.
                            // Items that cannot be decomposed are skipped.
                            int replacement=0,quantity=0;if(!_items.CanDecomposeItem(entry.Value,ref replacement,ref quantity,InventoryType.Inventory))continue;
                            // One replacement item is generated, one unit is consumed from the
                            // source slot, and then quantity copies of the result are added to the
                            // bag.
                            var result=_items.GenerateItem(replacement,1,1,0);_items.ConsumeItem(entry.Key.SlotIdx,InventoryType.Inventory,1);
                            _items.AddItem(result,quantity,InventoryType.Inventory);
                        }else _items.SellItem(entry.Key);_selected.Remove(entry.Value);sold++;
                    }
                CommonToolTip<ItemInstruction>.HideToolTip();Refresh();
                // The decompose result reports done and skipped counts. The sale result reports
                // the count sold and the gold gained.
                Summary.text=IsDecompose?Localize("DecomposeResult",sold,candidates.Count-sold):Localize("SaleResult",sold,
                    this.GetModel<GameCoreModel>().GameSaveData.GetSharedCurrency(SharedCurrencyType.Gold)-gold);},
            ()=>{modal.ClosePanel();});
    }
}

public class InventoryBuybackRow:MonoBehaviour
{
    /// <summary>
    /// Entry is NonSerialized, so Unity does not save it with the component and it is set in code.
    /// </summary>
    public Button Button;public TMP_Text Name,Price;public Image Icon,QualityBackground;public Sprite[] QualitySprites;[NonSerialized]public BuybackEntry Entry;
}
