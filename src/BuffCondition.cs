/// <summary>
/// Buff requirement of a damage effect: the buff and how many of its layers count or are spent.
/// </summary>
[System.Serializable]
public class BuffCondition
{
    public int BuffID;
    public bool IsCostBuffLayer;    //是否消耗Buff层数
    public LayerType LayerType;     //层数的计算方式
    public int LayerCnt;            //LayerType为Multi时的层数
}
