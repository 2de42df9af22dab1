/*
 * Shows a countdown bar: SetCountDownValue reactivates the bar if hidden, sets the slider value
 * and, when IsShowText is on, prints the time with one decimal, e.g. 3.46 as 3.5.
 */
using TMPro;
using UnityEngine;
using UnityEngine.PlayerLoop;
using UnityEngine.UI;

public class ProgressBar : MonoBehaviour
{
    public Slider ProgressSlider;
    public TextMeshProUGUI ProgressText;
    public bool IsShowText = true;

    public void SetCountDownValue(float percentage,float CoundDownTime)
    {
        if (!this.gameObject.activeSelf)
        {
            this.gameObject.SetActive(true);
        }
        ProgressSlider.value = percentage;
        if (IsShowText)
        {
            ProgressText.text = CoundDownTime.ToString("N1");
        }
        
    }
}
