/*
 * Drives the skill panel. On Start it numbers each slot view, gives it this panel's view type and
 * refreshes it, then listens for base attack changes and skill equip inventory changes to refresh
 * the affected slot. The main-hand, off-hand and click skill slots are separate children found
 * with GetComponentInChildren. Each time the panel is enabled, the off-hand slot is shown or
 * hidden and both base attack slots refresh.
 */
using QFramework;
using UnityEngine;

public class SkillView : MonoBehaviour, IController
{
    public SkillSlotView[] SkillPanelSlotViews;
    public GameObject MainHandBaseAttackSkill;
    public GameObject OffHandBaseAttackSkill;
    public GameObject ClickSkill;
    public SkillViewType SkillViewType;
    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }
    private void Start()
    {

        for (int i = 0; i < SkillPanelSlotViews.Length; i++)
        {
            // SlotIdx must match the array position, because the InventorySlotModifyEvent handler
            // indexes this array by e.SlotIdx.
            SkillPanelSlotViews[i].SlotIdx = i;
            SkillPanelSlotViews[i].ViewType = this.SkillViewType;
            SkillPanelSlotViews[i].RefreshSkillData();
        }

        this.RegisterEvent<BaseSkillModifyEvent>(e =>
        {
            if (e.IsMainHand)
            {
                var slotView = MainHandBaseAttackSkill.GetComponentInChildren<SkillSlotView>();

                slotView.RefreshSkillData();
            }
            else
            {
                DealWithOffHandSkill();
                // Passing true finds the slot even when the off-hand root is inactive.
                var slotView = OffHandBaseAttackSkill.GetComponentInChildren<SkillSlotView>(true);
                slotView.RefreshSkillData();
            }

        }).UnRegisterWhenGameObjectDestroyed(gameObject);
        this.RegisterEvent<InventorySlotModifyEvent>(e =>
        {
            if (e.InventoryType != InventoryType.SkillEquip)
            {
                return;
            }
            SkillPanelSlotViews[e.SlotIdx].RefreshSkillData();
        }).UnRegisterWhenGameObjectDestroyed(gameObject);
        ClickSkill.GetComponentInChildren<SkillSlotView>().RefreshSkillData();


    }

    private void OnEnable()
    {

        DealWithOffHandSkill();
        var mainSlotView = MainHandBaseAttackSkill.GetComponentInChildren<SkillSlotView>();
        mainSlotView.RefreshSkillData();
    }

    void DealWithOffHandSkill()
    {
        var offHandSkill = this.GetSystem<SkillSystem>().GetOffHandSkillInstance();

        // The off-hand slot is hidden when there is no off-hand skill or its ID is -1. Its slot
        // view is still refreshed below.
        if (offHandSkill == null || offHandSkill.SkillID == -1)
        {
            OffHandBaseAttackSkill.SetActive(false);
        }
        else
        {
            OffHandBaseAttackSkill.SetActive(true);
        }
        var slotView = OffHandBaseAttackSkill.GetComponentInChildren<SkillSlotView>(true);
        slotView.RefreshSkillData();
    }
}
