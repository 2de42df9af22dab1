/*
 * Saves the chosen difficulty on the hero, applies it to ItemManageSystem's world difficulty and
 * broadcasts it in a PickDifficultyEvent; InitCharacterCommand applies the saved value again on
 * load.
 */
using QFramework;

public struct PickDifficultyEvent
{
    public Difficulty SelectDifficulty;
    
    public PickDifficultyEvent(Difficulty difficulty)
    {
        this.SelectDifficulty = difficulty;
    }
}
public class PickDifficultyCommand : AbstractCommand
{
    public Difficulty SelectDifficulty;

    public PickDifficultyCommand(Difficulty difficulty)
    {
        this.SelectDifficulty = difficulty;
    }
    
    protected override void OnExecute()
    {
        var heroData = this.SendQuery(new HeroSaveQuery());
        heroData.SelectedDifficulty = SelectDifficulty;
        this.GetSystem<ItemManageSystem>().ModifyWorldDifficulty(SelectDifficulty);
        this.SendEvent(new PickDifficultyEvent(SelectDifficulty));
    }
}
