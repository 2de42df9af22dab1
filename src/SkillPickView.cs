/*
 * Opens the skill pick panel on the toggle tab that matches the hero's career and the held stone
 * type. HidePickView clears the shared pick state in DragDisplay's mouse data before hiding the
 * panel.
 */
using QFramework;
using UnityEngine;
using UnityEngine.UI;

public class SkillPickView : MonoBehaviour, IController
{
    public Toggle[] SkillPickToggles;

    void Start()
    {
        ShowPickView();
    }

    public void ShowPickView()
    {
        this.gameObject.SetActive(true);

        int toggleIdx = 0;

        PlayerSpec playerSpec = this.SendQuery(new HeroSaveQuery()).Career;

        if (DragDisplay.instance.MouseData.SkillStoneStoneToPickSkill.ItemID == ItemDB.SkillStone)
        {
            // For example, career 12 gives 1*2 = 2, plus 1 because 12 % 7 = 5 > 3, so tab 3. Soul
            // stones use career / 7, and other items keep tab 0.
            toggleIdx = ((int)playerSpec / 7) * 2;
            if ((int)playerSpec % 7 > 3)
            {
                toggleIdx += 1;
            }
        }
        else if (DragDisplay.instance.MouseData.SkillStoneStoneToPickSkill.ItemID == ItemDB.SoulStone)
        {
            toggleIdx = ((int)playerSpec / 7);
        }

        SkillPickToggles[toggleIdx].isOn = true;
    }

    public void HidePickView()
    {
        DragDisplay.instance.MouseData.SkillStoneStoneToPickSkill = null;
        DragDisplay.instance.MouseData.IsPickingSkill = false;
        DragDisplay.instance.MouseData.InventorySlotViewMouseOver = null;
        this.gameObject.SetActive(false);
    }


    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }
}
