/// <summary>
/// Names four talent tree kinds: common, two career levels and star map.
/// </summary>
public enum TalentTreeType
{
    common, 
    LevelOneCareer, 
    LevelTwoCareer,
    StarMap
}
