/*
 * Carries the data that the skill tooltip shows. The first constructor serves the skill pick list
 * and its player level requirement. The second sets ReqPlayerLevel to int.MinValue so it sits
 * below any level, and can store the owner's stats and side.
 */
using QFramework;

public struct SkillInstruction
{
    public UnitStats OwnerStats;
    public SkillInstance SkillInstance;
    public int ReqSkillStoneLevel;
    public int ReqPlayerLevel;
    public bool IsSelectSkill;
    public bool IsPlayer;

    public SkillInstruction(SkillInstance skillInstance, int reqSkillStoneLevel, int reqPlayerLevel,
        bool isSelectSkill = false)
    {
        OwnerStats = null;
        SkillInstance = skillInstance;
        ReqSkillStoneLevel = reqSkillStoneLevel;
        ReqPlayerLevel = reqPlayerLevel;
        IsSelectSkill = isSelectSkill;
        IsPlayer = true;
    }

    public SkillInstruction(SkillInstance skillInstance, int reqSkillStoneLevel, UnitStats skillOwner = null,
        bool isPlayer = true)
    {
        OwnerStats = skillOwner;
        SkillInstance = skillInstance;
        ReqSkillStoneLevel = reqSkillStoneLevel;
        ReqPlayerLevel = int.MinValue;
        IsSelectSkill = false;
        IsPlayer = isPlayer;
    }
}
