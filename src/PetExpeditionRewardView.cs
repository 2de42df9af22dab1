/*
 * Fills one expedition reward entry with the item sprite and amount passed in by the caller.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class PetExpeditionRewardView : MonoBehaviour
{
    public int Index;
    public Image RewardItemDisplay;
    public TextMeshProUGUI RewardAmountText;
    public void ShowExpeditionReward(Sprite sprite, int amount)
    {
        RewardItemDisplay.sprite = sprite;
        RewardAmountText.text = amount.ToString();
    }
}
