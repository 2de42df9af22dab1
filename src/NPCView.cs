/*
 * The base clickable NPC in the hub. Hovering turns on an outline through a material float, and
 * the four shop-like types also wave. Leaving turns the outline off. Clicking opens the NPC's
 * panel and hides the intro arrow that MainSceneManager shows on unlock.
 */
using UnityEngine;
using QFramework;
using UnityEngine.EventSystems;

public class NPCView :  MonoBehaviour, IController ,IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
{
    public SpriteRenderer NPCSpriteRenderer;

    public Animator NPCAnimator;

    public GameObject NPCPanel;

    public FunctionType FunctionType;

    public GameObject IntroArrow;

    /// <summary>
    /// The two effects are checked separately, so a missing animator or renderer skips only its own
    /// effect.
    /// </summary>
    public void OnPointerEnter(PointerEventData eventData)
    {
        if (NPCAnimator != null && (FunctionType == FunctionType.Shop || 
                                    FunctionType == FunctionType.PetShop || 
                                    FunctionType == FunctionType.BlackMarket || 
                                    FunctionType == FunctionType.BlackSmith))
        {
            NPCAnimator.SetTrigger("WaveHand");
        }

        if (NPCSpriteRenderer != null)
        {
            // Renderer.material gives this renderer its own material instance, so other NPCs
            // sharing the material keep their outline setting.
            NPCSpriteRenderer.material.SetFloat("_OuterOutlineFade", 1);
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        this.ShowPanel();
    }

    public void ShowPanel()
    {
        // An NPC without a panel ignores clicks.
        if (NPCPanel == null)
        {
            return;
        }

        NPCPanel.SetActive(true);

        // The arrow is hidden the first time the panel opens.
        if (IntroArrow != null && IntroArrow.activeSelf)
        {
            IntroArrow.SetActive(false);
        }
    }

    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (NPCSpriteRenderer == null)
        {
            return;
        }

        NPCSpriteRenderer.material.SetFloat("_OuterOutlineFade", 0);
    }
}
