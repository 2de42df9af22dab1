/*
 * A singleton panel of support gem toggles, shown while a support gem slot is being filled and
 * hidden again afterwards.
 */
using UnityEngine;
using UnityEngine.UI;

public class SupportGemView : MonoBehaviour
{

    public static SupportGemView Instance { get; private set; }

    public Toggle[] SupportGemToggles;

    void Awake()
    {
        // A second instance destroys itself so that Instance keeps the first one. The first
        // instance starts hidden.
        if (Instance != null)
        {
            Destroy(gameObject);
            gameObject.SetActive(false);
            return;
        }


        Instance = this;
        gameObject.SetActive(false);
    }
    /// <summary>
    ///  展示选择技能的界面
    /// </summary>
    public void ShowPickView()
    {

        ExtraPanelManager.Instance.HideAllSkillPickViews();
        gameObject.SetActive(true);
        // Gem levels start at 1, so level 1 selects toggle 0.
        SupportGemToggles[DragDisplay.instance.MouseData.SupportGemToPick.GemLevel - 1].isOn = true;
    }

    public void HidePickView()
    {

        // Clears the pick state in the mouse data so that no slot stays marked as being filled.
        DragDisplay.instance.MouseData.InventorySlotViewMouseOver = null;
        DragDisplay.instance.MouseData.SupportGemToPick = null;
        DragDisplay.instance.MouseData.IsPickingSkill = false;
        gameObject.SetActive(false);
    }

    public void OnDestroy()
    {
        if (Instance == this)
            Instance = null;
    }
}
