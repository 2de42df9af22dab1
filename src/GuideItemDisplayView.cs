/*
 * Shows one page out of GuideItemDisplayObjects for the chosen guide item type and quality, hides
 * every other page, and points GuideScrollRect at that page scrolled to the top. Either setter
 * stores its value and redraws, so type and quality can change independently.
 */
using QFramework;
using UnityEngine;
using UnityEngine.UI;

public class GuideItemDisplayView : MonoBehaviour, IController
{
    public GameObject[] GuideItemDisplayObjects;
    public ScrollRect GuideScrollRect;

    public int GuideItemTypeIndex;
    public bool IsLegend;


    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }

    public void SetGuideItemDisplayView(int guideItemType)
    {
        GuideItemTypeIndex = guideItemType;
        ShowGuideItemDisplayView();
    }

    public void SwitchEquipmentQuality(bool isLegend)
    {
        IsLegend = isLegend;

        ShowGuideItemDisplayView();
    }

    public void ShowGuideItemDisplayView()
    {
        // Legendary pages sit 12 after the normal ones: type 2 shows page 2, or page 14 when
        // IsLegend is set.
        int index = IsLegend ? GuideItemTypeIndex + 12 : GuideItemTypeIndex;
        for (int i = 0; i < GuideItemDisplayObjects.Length; i++)
        {
            GuideItemDisplayObjects[i].SetActive(i == index);
        }

        GuideScrollRect.content = GuideItemDisplayObjects[index].transform as RectTransform;
        GuideScrollRect.verticalNormalizedPosition = 1f;
    }
}
