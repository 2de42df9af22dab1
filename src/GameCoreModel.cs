/*
 * Loads the game save through SaveUtils on init and records the local time the game was entered.
 */
using System;
using QFramework;

public class GameCoreModel : AbstractModel
{
    public GameSaveData GameSaveData { get; set; }

    public DateTime GameEnterTime { get; set; }

    protected override void OnInit()
    {
        GameSaveData = this.GetUtility<SaveUtils>().LoadGame();
        GameEnterTime = DateTime.Now;
    }
}
