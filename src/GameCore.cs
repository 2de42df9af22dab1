/*
 * Sets up the QFramework architecture by registering each model, system and utility in Init, and
 * exposes the game's current state as a static bindable value.
 */
using QFramework;

public class GameCore : Architecture<GameCore>
{
    protected override void Init()
    {
        RegisterModel(new GameCoreModel());
        RegisterModel(new PlayerModel());
        RegisterModel(new BattleStatsModel());
        RegisterModel(new GameDBModel());
        RegisterSystem(new BattleManageSystem());
        RegisterSystem(new TalentTreeSystem());
        RegisterSystem(new ItemManageSystem());
        RegisterSystem(new SkillSystem());
        RegisterSystem(new SelectSaveSystem());
        RegisterSystem(new BuffSystem());
        RegisterSystem(new CraftSystem());
        RegisterSystem(new PetSystem());
        RegisterSystem(new QuestSystem());
        RegisterSystem(new UIManageSystem());
        RegisterSystem(new InfoSystem());
        RegisterSystem(new TransmogSystem());
        RegisterUtility(new SaveUtils());
        RegisterUtility(new Utility());
        RegisterUtility(new BattleUtils());
        RegisterUtility(new ItemUtils());
        RegisterUtility(new FilterManager());
    }

    /// <summary>
    /// Static, so it lives outside the architecture instance; anything bound to it is notified of
    /// changes, starting from StartScreen.
    /// </summary>
    public static BindableProperty<GameStates> GameState = new BindableProperty<GameStates>(GameStates.StartScreen);
}
