/// <summary>
/// The name of the SkillTable string table.
/// </summary>
public static class SkillTableNames
{
    public const string Name = "SkillTable";
}
