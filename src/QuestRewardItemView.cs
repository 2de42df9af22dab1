/*
 * Shows a single reward of a quest, chosen by RewardItemIndex, as an icon, an amount, and a level
 * label for skill stones and support gems, with an item tooltip on hover. ShowRewardItemView
 * fetches the systems lazily, records which quest it shows and whether that quest is tracked, then
 * fills or hides the slot. The pointer handlers use _QuestSystem and QuestIndex, so
 * ShowRewardItemView must have run before any hover.
 */
using QFramework;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class QuestRewardItemView : MonoBehaviour, IController, IPointerEnterHandler, IPointerExitHandler
{
    /// <summary>
    /// Position of this slot in the quest's parallel RewardItems and RewardItemAmounts arrays. It
    /// is set in the inspector; ShowRewardItemView never changes it.
    /// </summary>
    public int RewardItemIndex = 0;
    public int QuestIndex = 0;
    public Image RewardItemDisplay;
    public TextMeshProUGUI RewardAmountText;
    public TextMeshProUGUI GemLevelText;
    // 组件引用
    private QuestSystem _QuestSystem;
    private ItemManageSystem _ItemManageSystem;
    public bool IsTracked = false;

    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }

    public virtual void OnPointerEnter(PointerEventData eventData)
    {
        Quest curQuest = _QuestSystem.GetQuest(QuestIndex, IsTracked); 
        // An ItemID of -1 marks an empty reward, and no tooltip is shown for it.
        if (curQuest.RewardItems[RewardItemIndex].ItemID == -1)
        {
            return;
        }
        ItemInstruction info = new ItemInstruction(curQuest.RewardItems[RewardItemIndex], InventoryType.Inventory);
        CommonToolTip<ItemInstruction>.ShowToolTip(info);
    }

    public virtual void OnPointerExit(PointerEventData eventData)
    {
        CommonToolTip<ItemInstruction>.HideToolTip();
    }

    public void ShowRewardItemView(int questIndex, bool isTracked)
    {
        // 自身组件获取
        if (_QuestSystem == null) 
        {
            _QuestSystem = this.GetSystem<QuestSystem>();
        }

        if (_ItemManageSystem == null)
        {
            _ItemManageSystem = this.GetSystem<ItemManageSystem>();
        }
        IsTracked = isTracked;
        QuestIndex = questIndex;
        Quest curQuest = _QuestSystem.GetQuest(QuestIndex, isTracked);
        // The slot hides itself when the quest has too few rewards. For example, with 2 rewards
        // and index 2, 2 < 3 is true, so the slot is hidden.
        if (curQuest.RewardItems.Length<RewardItemIndex + 1)
        {
            gameObject.SetActive(false);
            return;
        }
        int curQuestRewardItemID = curQuest.RewardItems[RewardItemIndex].ItemID;
        RewardItemDisplay.sprite = _ItemManageSystem.GetItemConfig(curQuestRewardItemID).ItemIcon;
        // The amount is read from RewardItemAmounts at the same index as the item.
        RewardAmountText.text = curQuest.RewardItemAmounts[RewardItemIndex].ToString();
        ItemConfigSO curItemConfig = _ItemManageSystem.GetItemConfig(curQuestRewardItemID);
        // The label is hidden first, so an ordinary item does not keep a level left over from a
        // previous gem.
        GemLevelText.gameObject.SetActive(false);
        if (curItemConfig.Type == ItemType.SkillStone)
        {
            // The item type in the config decides which concrete type the reward is read as.
            GemLevelText.text = (curQuest.RewardItems[RewardItemIndex] as SkillStone).skill.Level.ToString();
            GemLevelText.gameObject.SetActive(true);
        }
        if (curItemConfig.Type == ItemType.SupportGem)
        {
            GemLevelText.text = (curQuest.RewardItems[RewardItemIndex] as SupportGem).GemLevel.ToString();
            GemLevelText.gameObject.SetActive(true);
        }
        // The slot is re-enabled because an earlier call may have hidden it.
        gameObject.SetActive(true);
    }
}
