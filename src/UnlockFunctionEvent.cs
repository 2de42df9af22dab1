/// <summary>
/// Carries which function was unlocked for the hero.
/// </summary>
public struct UnlockFunctionEvent
{
    public FunctionType UnlockedFunctionType;

    public UnlockFunctionEvent(FunctionType unlockedFunctionType)
    {
        UnlockedFunctionType = unlockedFunctionType;
    }
}
