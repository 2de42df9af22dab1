/*
 * Draws a value out of a maximum as a slider, an optional current/max label and a trailing buffer
 * image. Each SetValue overload stores the maximum. On a zero maximum it empties the slider, hides
 * the label and returns. Otherwise it shows the label again and sets the slider to the ratio.
 * Update lets the buffer fill slide down toward the slider's fraction.
 */
using QFramework;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ResourceBar : MonoBehaviour,IController
{
    /// <summary>
    /// When false, the label is never touched, not even hidden.
    /// </summary>
    public bool IsShowText=true;
    public Slider ResourceSlider;
    SuperNumber ResourceMaxValue;
    public Image ResourceBuffer;
    public TextMeshProUGUI ResourceText;

    /// <summary>
    /// 设置数值
    /// </summary>
    /// <param name="curValue"></param>
    /// <param name="maxValue"></param>
    public void SetValue(int curValue, int maxValue)
    {
        ResourceMaxValue = maxValue;
        if (maxValue == 0)
        {
            ResourceSlider.value = 0;
            if (IsShowText)
            {
                ResourceText.gameObject.SetActive(false);
            }

            return;
        }
        else
        {
            if (IsShowText&&!ResourceText.gameObject.activeSelf)
            {
                ResourceText.gameObject.SetActive(true);
            }
        }
        // Casting before dividing avoids integer division: 30 of 120 gives 0.25 instead of 0.
        ResourceSlider.value = (float)curValue / (float)maxValue;
        if (IsShowText)
        {
            ResourceText.text = curValue + "/" + ResourceMaxValue;
        }
    }
    public void SetValue(SuperNumber curValue, SuperNumber maxValue)
    {
        ResourceMaxValue = maxValue;
        if (maxValue == 0)
        {
            ResourceSlider.value = 0;
            if (IsShowText)
            {
                ResourceText.gameObject.SetActive(false);
            }

            return;
        }
        else
        {
            if (IsShowText && !ResourceText.gameObject.activeSelf)
            {
                ResourceText.gameObject.SetActive(true);
            }
        }
        // Both the current value and the maximum are formatted by the saved SuperNumberShowType
        // setting.
        var Utility = this.GetUtility<Utility>();
        var SuperNumberShowType = this.GetModel<GameCoreModel>().GameSaveData.Settings.SuperNumberShowType;
        ResourceSlider.value = (curValue / maxValue).ToFloat();
        if (IsShowText)
        {
            ResourceText.text =Utility.GetSuperNumberString(curValue,SuperNumberShowType)+ "/" + Utility.GetSuperNumberString(ResourceMaxValue, SuperNumberShowType);
        }
    }
    public void SetValue(float curValue, float maxValue)
    {
        // Only the rounded maximum is stored. The label below shows just the current value with
        // one decimal, so 12.34 appears as 12.3.
        ResourceMaxValue = Mathf.RoundToInt(maxValue);
        if (maxValue == 0)
        {
            ResourceSlider.value = 0;
            if (IsShowText)
            {
                ResourceText.gameObject.SetActive(false);
            }

            return;
        }
        else
        {
            if (IsShowText && !ResourceText.gameObject.activeSelf)
            {
                ResourceText.gameObject.SetActive(true);
            }
        }
        ResourceSlider.value = curValue / maxValue;
        if (IsShowText)
        {
            ResourceText.text = curValue.ToString("N1");
        }
    }
    public void Update()
    {
        if (ResourceBuffer == null) 
            return;
        // Shrinks by a fixed 0.0002 each frame, so the catch-up speed depends on frame rate (0.012
        // per second at 60 fps). The fill is never raised here.
        if (ResourceBuffer.fillAmount > ResourceSlider.value / ResourceSlider.maxValue) 
        {
            ResourceBuffer.fillAmount -= 0.0002f;
        }
    }
    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }
}
