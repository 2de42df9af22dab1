/// <summary>
/// Event payloads: one carries a main-hand flag, the other a skill-sequence position.
/// </summary>
public struct BaseSkillModifyEvent
{
    public bool IsMainHand;

    public BaseSkillModifyEvent(bool isMainHand)
    {
        IsMainHand = isMainHand;
    }
}

public struct SetSkillSequenceEvent
{
    public int Position;

    public SetSkillSequenceEvent(int position)
    {
        Position = position;
    }
}
