/*
 * Shell of the guide page: each enable shows the cover and hides both the display list and
 * GuideItem; choosing a type sets up the display view, hides the cover and shows the list.
 */
using QFramework;
using UnityEngine;

public class GuideItemView : MonoBehaviour, IController
{
    public GameObject GuideCover;
    public GuideItemDisplayView GuideItemDisplayView;
    public GameObject GuideItem;

    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }

    private void OnEnable()
    {
        GuideCover.SetActive(true);
        GuideItemDisplayView.gameObject.SetActive(false);
        GuideItem.SetActive(false);
    }

    public void SetAndShowGuideItemDisplayView(int guideItemType)
    {
        GuideItemDisplayView.SetGuideItemDisplayView(guideItemType);
        GuideCover.SetActive(false);
        GuideItemDisplayView.gameObject.SetActive(true);
    }
}
