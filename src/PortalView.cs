/*
 * The portal to the raid entry panel. Start shows the intro arrow when the current mission is
 * mission 0 and not yet complete. Hovering speeds the shader's _speed to 3, and leaving returns it
 * to 0.7. Clicking hides the arrow and opens the panel.
 */
using QFramework;
using UnityEngine;
using UnityEngine.EventSystems;

public class PortalView : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IController, IPointerClickHandler
{
    /// <summary>
    /// The float is set on this Material asset itself, so every renderer using it changes together.
    /// </summary>
    public Material PortalMaterial;

    public GameObject IntroArrow;

    public GameObject RaidEnterPanel;

    public void Start()
    {
        var heroSaveData = this.SendQuery(new HeroSaveQuery());
        // The property pattern also fails when CurrentMission is null, which leaves the arrow
        // hidden.
        if (heroSaveData.CurrentMission is { MissionEnum: 0, IsMissionComplete: false })
        {
            IntroArrow.SetActive(true);
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        PortalMaterial.SetFloat("_speed", 3.0f);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        PortalMaterial.SetFloat("_speed", 0.7f);
    }

    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // A click hides the arrow whatever the mission state is.
        IntroArrow.SetActive(false);
        RaidEnterPanel.SetActive(true);
    }
}
