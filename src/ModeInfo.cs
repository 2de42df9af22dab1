/// <summary>
/// Small value structs passed by copy: one pairs a Massarce ticket with the index it was selected
/// at, and the other names a boss, its difficulty, and the ticket type and count it needs.
/// </summary>
public struct MassarceModeInfo
{
    public MassarceTicket MassarceTicket;
    public int SelectedTicketIndex;

    public MassarceModeInfo(MassarceTicket massarceTicket, int selectedTicketIndex)
    {
        MassarceTicket = massarceTicket;
        SelectedTicketIndex = selectedTicketIndex;
    }
}

public struct BossModeInfo
{
    public int BossId;
    public BossDiffGrad BossDifficulty;
    public int RequiredTicketCount;
    public SharedCurrencyType RequiredTicketType;

    public BossModeInfo(int bossId, BossDiffGrad bossDifficulty, int requiredTicketCount, SharedCurrencyType requiredTicketType)
    {
        BossId = bossId;
        BossDifficulty = bossDifficulty;
        RequiredTicketCount = requiredTicketCount;
        RequiredTicketType = requiredTicketType;
    }
}
