/// <summary>
/// How a reapplied buff renews its duration (BuffInstance.AddDuration).
/// </summary>
public enum BuffRenewType
{
    RefreshDuration,    //重置为新的持续时间
    AddDuration,        //在剩余时间上叠加
}
