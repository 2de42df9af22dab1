/*
 * Keeps the battle pet panel in line with the player's data. On Start it numbers each deploy
 * position view by its array index, then shows the pet equip slots and all deploy positions. It
 * refreshes the positions on PetBattle inventory changes, a single position on a deploy position
 * event, and both slots and positions on a talent tree event.
 */
using QFramework;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// 宠物上阵位置修改
/// </summary>
public struct DeployPositionModifyEvent
{
    public int DeployPosition;

    public DeployPositionModifyEvent(int deployPosition)
    {
        DeployPosition = deployPosition;
    }
}

public class PetOnBattleView : MonoBehaviour, IController
{
    public DeployPositionView[] DeployPositionViews;
    public InventorySlotView[] PetEquipSlots;

    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }

    void Start()
    {
        for (int i = 0; i < DeployPositionViews.Length; i++)
        {
            // Each view takes its position from array order, which is how
            // DeployPositionModifyEvent indices address it.
            DeployPositionViews[i].DeployPosition = i;
        }
        ShowBattlePetSlots();
        ShowPetOnBattleView();
        this.RegisterEvent<InventorySlotModifyEvent>((e) =>
       {
           //当Inventory为InventoryType.PetBattle时
           if (e.InventoryType == InventoryType.PetBattle)
           {
               ShowPetOnBattleView();
           }
       }).UnRegisterWhenGameObjectDestroyed(gameObject);

        this.RegisterEvent<DeployPositionModifyEvent>((e) =>
        {
            // Only positions 0 through 8 are refreshed; any other index is ignored.
            if (e.DeployPosition >= 0 && e.DeployPosition <= 8)
            {
                DeployPositionViews[e.DeployPosition].ShowDeployPositionView();
            }
        }).UnRegisterWhenGameObjectDestroyed(gameObject);

        this.RegisterEvent<TalentTreeSetEvent>((e) =>
        {
            ShowBattlePetSlots();
            ShowPetOnBattleView();
        }).UnRegisterWhenGameObjectDestroyed(gameObject);
    }

    /// <summary>
    /// 显示上阵宠物
    /// </summary>
    public void ShowPetOnBattleView()
    {
        for (int i = 0; i < DeployPositionViews.Length; i++)
        {
            DeployPositionViews[i].ShowDeployPositionView();
        }
    }

    /// <summary>
    /// 显示宠物槽位
    /// </summary>
    public void ShowBattlePetSlots()
    {
        for (int i = 0; i < PetEquipSlots.Length; i++)
        {
            // Slot i is shown when i is at most the ExtraPet stat: a value of 1 shows slots 0 and
            // 1, a value of 0 only slot 0.
            PetEquipSlots[i].gameObject.SetActive(i <= this.GetModel<PlayerModel>().PlayerStats.GetStatsValue(StatsType.ExtraPet));
            PetEquipSlots[i].ShowItem();
        }
    }

}
