/*
 * A difficulty picker panel. Start shows the saved selection and the lock state of each level.
 * PickDifficulty changes only the local choice, and only to unlocked levels. ConfirmPickDifficulty
 * sends the choice as a command and hides the panel, so nothing is committed before confirmation.
 */
using QFramework;

using UnityEngine;

public class DifficultManageView : MonoBehaviour, IController
{
    public DifficultEntry[] DifficultEntries;

    public Difficulty SelectDifficulty;

    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }

    /// <summary>
    /// The argument is both an index into the unlock array and a Difficulty value. A locked pick is
    /// ignored without any message.
    /// </summary>
    public void PickDifficulty(int difficult)
    {
        var heroSaveData = this.SendQuery(new HeroSaveQuery());

        if (heroSaveData.UnlockedDifficultyLevels[difficult])
        {
            SelectDifficulty = (Difficulty)difficult;
            for (int i = 0; i < DifficultEntries.Length; i++)
            {
                DifficultEntries[i].SetSelectStatus(i == difficult);
            }
        }
    }

    public void Start()
    {
        var heroSaveData = this.SendQuery(new HeroSaveQuery());
        SelectDifficulty = heroSaveData.SelectedDifficulty;
        for (int i = 0; i < DifficultEntries.Length; i++)
        {
            DifficultEntries[i].SetSelectStatus(i == (int)SelectDifficulty);
        }
        // This loop runs over the unlock array's length, so DifficultEntries needs at least that
        // many items.
        for (int i = 0; i < heroSaveData.UnlockedDifficultyLevels.Length; i++)
        {
            DifficultEntries[i].SetLockStatus(heroSaveData.UnlockedDifficultyLevels[i]);
        }
    }

    public void ConfirmPickDifficulty()
    {
        this.SendCommand(new PickDifficultyCommand(SelectDifficulty));

        gameObject.SetActive(false);
    }
}
