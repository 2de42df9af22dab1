public class PetConfigSO : ItemConfigSO
{
    /// <summary>
    /// 宠物对应的单位ID
    /// </summary>
    public int UnitId;
}
