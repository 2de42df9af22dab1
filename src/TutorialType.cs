/// <summary>
/// Lists the tutorials, starting with BattleTutorial at 0; TutorialMax comes last, so its value,
/// 14, counts the tutorials.
/// </summary>
public enum TutorialType
{
    BattleTutorial = 0,
    SkillTutorial,
    PetTutorial,
    StoryTutorial,
    AdventureTutorial,
    SecretRealmTutorial,
    MassacreTutorial,
    BossFightTutorial,
    AbyssTutorial,
    SkillStoneTutorial,
    SupportGemTutorial,
    SoulSkillTutorial,
    PetFusionTutorial,
    DemonAbyssTutorial,

    TutorialMax
}
