/// <summary>
/// What happens when a buff's time runs out.
/// </summary>
public enum BuffEndType
{
    Remove,         //时间结束时移除
    ReduceLayer,    //时间结束时减少一层并重新计时
}
