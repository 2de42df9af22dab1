/// <summary>
/// The name of the GameInfoTable string table and the keys that code reads from it by constant.
/// Each key constant holds its own name.
/// </summary>
public static class GameInfoTableNames
{
    public const string Name = "GameInfoTable";

    public const string DpsRecordTotal = nameof(DpsRecordTotal);
    public const string DpsRecordTotalDmg = nameof(DpsRecordTotalDmg);
    public const string DpsRecordHit = nameof(DpsRecordHit);
    public const string DpsRecordCritRate = nameof(DpsRecordCritRate);
    public const string DpsRecordDmgType = nameof(DpsRecordDmgType);
    public const string DpsRecordEleType = nameof(DpsRecordEleType);
    public const string IsDecomposeItemWithSupportGems = nameof(IsDecomposeItemWithSupportGems);
    public const string ModalWindowYes = nameof(ModalWindowYes);
    public const string ModalWindowNo = nameof(ModalWindowNo);
}
