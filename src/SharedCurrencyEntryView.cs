/*
 * Shows the amount of the one shared currency set in the inspector. It queries the amount on Start
 * and again whenever a SharedCurrencyModifyEvent names that currency.
 */
using QFramework;
using TMPro;
using UnityEngine;

public class SharedCurrencyEntryView : MonoBehaviour,IController
{
    public SharedCurrencyType SharedCurrencyType;
    public TextMeshProUGUI CurrencyAmountText;

    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }

    public void Start()
    {
        this.RegisterEvent<SharedCurrencyModifyEvent>(e =>
        {
            // Events for other currencies are ignored, so each entry redraws only for its own
            // type.
            if (e.SharedCurrencyType == SharedCurrencyType)
            {
                ShowEntryView();
            }
        }).UnRegisterWhenGameObjectDestroyed(gameObject);

        ShowEntryView();
    }

    public void ShowEntryView()
    {
        CurrencyAmountText.text = this.SendQuery(new SharedCurrencyAmountQuery(SharedCurrencyType)).ToString();
    }
}
