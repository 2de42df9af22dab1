/*
 * Shows the shared gold amount, read through SharedCurrencyAmountQuery. The text refreshes on
 * enable and on each gold SharedCurrencyModifyEvent, which also plays the optional sound.
 */
using QFramework;
using TMPro;
using UnityEngine;

public class GoldResourceView : MonoBehaviour, IController
{
    public TextMeshProUGUI GoldText;
    public AudioClip GoldModifySound;
    public void Start()
    {   
        this.RegisterEvent<SharedCurrencyModifyEvent>(e => {
            if(e.SharedCurrencyType != SharedCurrencyType.Gold)
            {
                return;
            }
            if(GoldModifySound != null)
            {
                SoundManager.Instance.PlayEffect(GoldModifySound);
            }
            ShowGold(); 
        }).UnRegisterWhenGameObjectDestroyed(this.gameObject);
    }
    /// <summary>
    /// OnEnable runs before Start on first activation, so this gives the initial value. After that,
    /// the event keeps the text current.
    /// </summary>
    private void OnEnable() {
        ShowGold();
    }

    public void ShowGold()
    {
        GoldText.text = this.SendQuery<int>(new SharedCurrencyAmountQuery(SharedCurrencyType.Gold)).ToString();
    }

    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }
}
