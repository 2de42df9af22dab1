/*
 * Drops cutting stones for an opened chest, one DropItemEvent each at the given position. The
 * count comes from DropLevel and the rarity percent stat.
 */
using QFramework;
using UnityEngine;

public class GoldChestDropCommand : AbstractCommand
{
    public Vector3 BattleUnitPosition;
    public int DropLevel;

    public GoldChestDropCommand(Vector3 battleUnitPosition, int dropLevel)
    {
        BattleUnitPosition = battleUnitPosition;
        DropLevel = dropLevel;
    }

    protected override void OnExecute()
    {
        //******特定宝箱掉落点击宝箱路径******//
        ItemManageSystem itemManageSystem = this.GetSystem<ItemManageSystem>();
        var playerModel = this.GetModel<PlayerModel>();
        //*********掉落数量***********/
        int BaseDropAmount = Mathf.FloorToInt(DropLevel * (1 + playerModel.PlayerStats.GetStatsValue(StatsType.ItemDropRarity_Percent) * 0.01f));
        // The count is in thousandths. DropLevel 300 with a rarity stat of 0 gives 300, so no
        // guaranteed stone and a 300-in-1000 chance of one; DropLevel 500 at rarity 100 gives
        // exactly one.
        int dropItemAmount = BaseDropAmount / 1000;
        int remain = BaseDropAmount % 1000;//余数部分，以概率形式需要增加一个掉落数量
        if (Random.Range(0, 1000) < remain)
        {
            dropItemAmount++;
        }

        //4.金币宝箱
        for(int i=0;i< dropItemAmount; i++)
        {
            // Every stone is generated at level 1, whatever DropLevel is.
            this.SendEvent(new DropItemEvent(BattleUnitPosition, itemManageSystem.GenerateItem(ItemDB.CuttingStone, 1, dropLv: 1)));
        }
    }
}
