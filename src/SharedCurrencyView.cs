/*
 * Scrolls the shared currency list back to the top each time the view is enabled.
 */
using QFramework;
using UnityEngine;
using UnityEngine.UI;

public class SharedCurrencyView : MonoBehaviour, IController
{
    public ScrollRect SharedCurrencyScroll;
    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }
    private void OnEnable()
    {
        // A ScrollRect vertical position of 1 is the top and 0 is the bottom.
        SharedCurrencyScroll.verticalNormalizedPosition = 1;
    }
}
