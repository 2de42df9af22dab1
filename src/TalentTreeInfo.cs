/*
 * Writes two localized labels, total talent points and points left, each as a translated hint
 * followed by its number.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Localization;

public class TalentTreeInfo : MonoBehaviour
{
    public TextMeshProUGUI TotalTalentPointsText;
    public TextMeshProUGUI TalentPointsLeftText;

    public void UpdateTalentPoints(int totalTalentPoints, int talentPointsLeft)
    {
        // No separator is added between hint and number, so any spacing has to come from the table
        // text.
        TotalTalentPointsText.text = new LocalizedString("GameInfoTable", "TotalPointsHint").GetLocalizedString() + totalTalentPoints;
        TalentPointsLeftText.text = new LocalizedString("GameInfoTable", "LeftPointsHint").GetLocalizedString()
                                    + talentPointsLeft;
    }
}
