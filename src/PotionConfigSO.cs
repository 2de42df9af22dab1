/// <summary>
/// Potion item config. Charges are in tenths, like the potion's TenTimes stats.
/// </summary>
public class PotionConfigSO : EquipmentConfigSO
{
    /// <summary>
    /// Potion inventory slot index of each potion kind.
    /// </summary>
    public enum SlotID
    {
        HpPotionSlotID,
        MpPotionSlotID,
    }

    /// <summary>
    /// 充能上限
    /// </summary>
    public int MaxCharge;

    /// <summary>
    /// 每次使用消耗的充能
    /// </summary>
    public int ConsumeThreshold;

    /// <summary>
    /// 基础回复 = BaseAdded + BaseMuitiplier * BasePowed ^ 品阶
    /// </summary>
    public float BaseAdded;
    public float BaseMuitiplier;
    public float BasePowed;

    /// <summary>
    /// 使用时添加的Buff
    /// </summary>
    public int BuffID;
}
