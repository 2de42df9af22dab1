/*
 * Shows a dropped item in the world, lets it be picked up by mouse hover or automatically, and
 * removes it after a 20-second lifetime. Awake caches the item system. Start subscribes to
 * item-count changes and creates the countdown timer, which Update advances each frame and which
 * starts a looping fade in the last 5 seconds. Hover and successful auto pickup both run the
 * PickUpItem coroutine, which adds the item to the inventory and then flies the object to
 * PlayerTransform before destroying it. When auto pickup is refused, the idle options decide
 * whether the item is left alone, decomposed or sold, and _IsPickedUp keeps any drop from being
 * handled twice.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using QFramework;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using Random = UnityEngine.Random;

/// <summary>
/// 掉落物的展示
/// </summary>
public class DropItemView : MonoBehaviour, IController
{
    public SpriteRenderer ItemSpriteRenderer;
    public Item ItemInstance;
    public Transform PlayerTransform;
    public GameObject PickUpEffect;
    /// <summary>
    /// Must be true before hover pickup works; nothing in this class sets it.
    /// </summary>
    public bool IsDropComplete = false;
    public TextMeshProUGUI ItemNameText;
    public AudioClip PickUpSound;

    /// <summary>
    /// Set as soon as a pickup, decomposition or sale begins, so later hover or auto-pickup calls
    /// return early.
    /// </summary>
    private bool _IsPickedUp = false;
    private ItemManageSystem _ItemManageSystem;
    private Sequence _PickupSequence;
    /// <summary>
    /// Not assigned in this class; OnDestroy kills it if it was set.
    /// </summary>
    public Sequence DropSeqence;
    private CountDownTimer _DestoryCountDownTimer;
    private Sequence _SpriteAlphaChangeSequence;
    public IArchitecture GetArchitecture() => GameCore.Interface;

    public void Awake()
    {
       // Cached in Awake so GenerateItemEffect and the pickup paths can use it even when they are
       // called before Start.
       _ItemManageSystem = this.GetSystem<ItemManageSystem>(); 
    }

    private void Start()
    {
        // 监听道具数量变化的事件，做一些数据的特殊处理。
        this.RegisterEvent<ItemCountModifyEvent>(e =>
        {
            // Every drop alive when any item count changes re-reads the save and tries
            // AutoPickUpItem, so turning on AutoCollectRewards takes effect at the next change.
            var saveData = this.SendQuery(new HeroSaveQuery());
            if (saveData.IdleOptionInfo.AutoCollectRewards)
            {
                AutoPickUpItem();
            }
        }).UnRegisterWhenGameObjectDestroyed(gameObject);
        // 启动掉落物20秒销毁倒计时
        _DestoryCountDownTimer = new CountDownTimer(false, 20f, () =>
        {
            // When the 20 seconds run out the drop destroys itself, and OnDestroy then kills its
            // tweens.
            Destroy(gameObject);
        },
        (lifeTime, total) =>
        {
            // 剩余5秒播放图片闪烁特效
            if (total - lifeTime < 5f && _SpriteAlphaChangeSequence == null)
            {
                // Created once, guarded by the null check, once total minus lifeTime falls below
                // 5, e.g. total 20 with lifeTime above 15.
                _SpriteAlphaChangeSequence = DOTween.Sequence();
                _SpriteAlphaChangeSequence.Append(ItemSpriteRenderer.DOFade(1f, 0.2f));
                _SpriteAlphaChangeSequence.Append(ItemSpriteRenderer.DOFade(0.2f, 1f));
                // Fades to full in 0.2 s, then to 0.2 alpha over 1 s; a loop count of -1 with yoyo
                // repeats until OnDestroy kills it.
                _SpriteAlphaChangeSequence.SetLoops(-1, LoopType.Yoyo);
            }
        });

    }

    private void Update()
    {
        // Start always runs before the first Update, so the timer exists here.
        _DestoryCountDownTimer.UpdateCountDownTimer(Time.deltaTime);
    }

    private void OnMouseEnter()
    {
        // Hover is ignored until the drop is marked complete, and again once a pickup has started.
        if(!IsDropComplete)
            return;
        if(_IsPickedUp)
            return;
        // If one more unit does not fit in the chosen inventory, the drop stays on the ground and
        // the next hover tries again.
        var inventoryType = _ItemManageSystem.GetPickupInventoryType(ItemInstance.ItemID);
        if (_ItemManageSystem.CheckItemCanAddToInventory(ItemInstance.ItemID, 1, inventoryType))
        {
            StartCoroutine(PickUpItem(inventoryType));
        }
    }

    public IEnumerator PickUpItem(InventoryType inventoryType = InventoryType.Inventory)
    {
        // 添加道具到背包中
        _IsPickedUp = true;
        // The item enters the inventory before the fly-to-player animation, so the inventory
        // changes at once even if the object is destroyed mid-flight.
        _ItemManageSystem.AddItem(ItemInstance, 1, inventoryType);
        // 掉落道具拾取的表现
        // 物品移动向玩家位置
        _PickupSequence = DOTween.Sequence();
        // The player's position is read once here, so the item flies to where the player stood;
        // the cubic ease-in speeds it up toward the end of the 1 second.
        _PickupSequence.Append(transform.DOMove(PlayerTransform.position, 1).SetEase(Ease.InCubic));
        yield return _PickupSequence.WaitForCompletion();
        // 捡起来后播放声音
        SoundManager.Instance.PlayEffect(PickUpSound);
        // 后销毁自身
        transform.DOKill();

        Destroy(gameObject);
    }
    
    /// <summary>
    /// 掉落物展示
    /// </summary>
    public void GenerateItemEffect()
    {
        // Hidden first so that only the legendary-equipment case below shows it.
        PickUpEffect.SetActive(false);
        if (ItemInstance == null)
            return;
        var itemConfigSO = _ItemManageSystem.GetItemConfig(ItemInstance.ItemID);
        // 设置掉落物名称
        string skillLevelString = "";
        // Skill stones and support gems get a level prefix, e.g. a level 3 gem shows "Lv.3 "
        // before its localized name.
        if (itemConfigSO.Type == ItemType.SkillStone)
        {
            var skillStone = (SkillStone)ItemInstance;
            skillLevelString = "Lv." + skillStone.skill.Level + " ";
        }
        if (itemConfigSO.Type == ItemType.SupportGem)
        {
            var supportGem = (SupportGem)ItemInstance;
            skillLevelString = "Lv." + supportGem.GemLevel + " ";
        }
        // The name key is the config's ItemName plus "_Name" in the ItemTable table.
        ItemNameText.text = skillLevelString + new LocalizedString("ItemTable", itemConfigSO.ItemName + "_Name").GetLocalizedString();
        // 如果是传奇装备则做一个特殊的展示
        if (itemConfigSO.Type == ItemType.Equipment && ((Equipment)ItemInstance).Quality == QualityType.Legend)
            PickUpEffect.SetActive(true);
    }
    
    public void AutoPickUpItem()
    {
        // Called on every item-count event, so this guard stops a drop from being handled again.
        if (_IsPickedUp)
            return;
        var inventoryType = _ItemManageSystem.GetPickupInventoryType(ItemInstance.ItemID);
        // 通过过滤器的物品可以直接自动捡起来
        if (IsPassFilter() && _ItemManageSystem.CheckItemCanAddToInventory(ItemInstance.ItemID, 1, inventoryType))
        {
            // Items that pass the filter and fit go through the normal animated pickup.
            StartCoroutine(PickUpItem(inventoryType));
        }
        else
        {
            var saveData = this.SendQuery(new HeroSaveQuery());
            // With None, the item stays on the ground and _IsPickedUp stays false, so a later
            // event can retry.
            if(saveData.IdleOptionInfo.ItemOperationType == ItemOperationType.None)
                return;
            // Marked before decomposing or selling so no other path handles this drop.
            _IsPickedUp = true;
            // 不能捡起来则需要只能的卖出或者分解
            if (saveData.IdleOptionInfo.ItemOperationType == ItemOperationType.DecomposeFirst)
            {
                int refineMaterialId = -1;
                int refineMaterialCount = 0;
                // 不能获取分解物品则进行出售
                if (_ItemManageSystem.CanDecomposeItem(ItemInstance, ref refineMaterialId, ref refineMaterialCount))
                {
                    var material = _ItemManageSystem.GenerateItem(refineMaterialId, 1);
                    _ItemManageSystem.AddItem(material, refineMaterialCount);
                    Destroy(gameObject);
                    return;
                }
            }

            // Reached for any option other than None when no decomposition happened: the item's
            // Price is added to shared gold.
            _ItemManageSystem.ModifySharedCurrency(SharedCurrencyType.Gold, ItemInstance.Price);
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Returns false only when an idle filter rejects the item; item types not listed in the switch
    /// always pass, and so do equipment and eggs while ApplyFilterRules is off.
    /// </summary>
    public bool IsPassFilter()
    {
        var idleOptionInfo = this.SendQuery(new HeroSaveQuery()).IdleOptionInfo;
        var itemConfigSO = _ItemManageSystem.GetItemConfig(ItemInstance.ItemID);
        switch (itemConfigSO.Type)
        {
            case ItemType.SkillStone:
            case ItemType.SupportGem:
            {
                // Index 0 for the SkillStone id, 1 for the SupportGem id and 2 for any other id of
                // these two types; the level comes from the gem level or the skill level.
                int filterIdx = ItemInstance.ItemID == ItemDB.SkillStone ? 0 : 
                    ItemInstance.ItemID == ItemDB.SupportGem ? 1 : 2;
                int itemLevel = itemConfigSO.Type == ItemType.SupportGem ? (ItemInstance as SupportGem).GemLevel : 
                    (ItemInstance as SkillStone).skill.Level;
                // Passes when the type flag is on and the level meets the minimum, e.g. a level
                // filter of 5 rejects a level 4 stone and accepts level 5.
                return idleOptionInfo.StoneTypeFilters[filterIdx] && 
                       !(idleOptionInfo.StoneLevelFilters[filterIdx] > itemLevel);
            }
            case ItemType.CraftCurrency:
            {
                // Pet merge materials pass whatever the material filters say.
                if (PetCultivationRules.TryGetMergeMaterial(itemConfigSO.ItemName,
                        out PetMergeMaterialType mergeMaterialType, out PetMergeMaterialTier mergeMaterialTier))
                    return true;
                int filterIdx = this.GetUtility<ItemUtils>().GetMaterialFilterIdx(ItemInstance.ItemID);
                // A missing filter array, or an index past its end, counts as a pass.
                return idleOptionInfo.MaterialFilters == null ||
                       filterIdx >= idleOptionInfo.MaterialFilters.Length ||
                       idleOptionInfo.MaterialFilters[filterIdx];
            }
            case ItemType.Equipment:
            case ItemType.Egg:
                if (idleOptionInfo.ApplyFilterRules)
                {
                    var filterManager = this.GetUtility<FilterManager>();
                    // The new rule list takes priority when it is not empty.
                    if (idleOptionInfo.FilterRules != null && idleOptionInfo.FilterRules.Count > 0)
                        return filterManager.IsPassFilter(ItemInstance, _ItemManageSystem, idleOptionInfo.FilterRules);
                    // Otherwise the old item rules are converted together with the stone and
                    // material filters; if both rule lists are empty or null, the item fails.
                    return idleOptionInfo.ItemFilterRules != null && idleOptionInfo.ItemFilterRules.Count > 0 &&
                           filterManager.IsPassFilter(ItemInstance, _ItemManageSystem,
                               filterManager.MigrateFromOldFormat(
                                   idleOptionInfo.ItemFilterRules,
                                   idleOptionInfo.StoneLevelFilters,
                                   idleOptionInfo.StoneTypeFilters,
                                   idleOptionInfo.MaterialFilters));
                }
                break;
        }
        return true;
    }

    private void OnDestroy()
    {
        // Kills the sequences so no tween keeps running on the components of a destroyed object.
        _PickupSequence?.Kill();
        DropSeqence?.Kill();
        _SpriteAlphaChangeSequence?.Kill();
    }
}
