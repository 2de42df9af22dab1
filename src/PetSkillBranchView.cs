/*
 * Sets up one pet skill branch toggle for a given pet. It clears the branch image and lets the
 * toggle be used only once the pet reaches the level for this branch's skill type.
 */
using QFramework;
using UnityEngine;
using UnityEngine.UI;

public class PetSkillBranchView : MonoBehaviour, IController
{
    public Image SkillDisplayImage;
    public Toggle SelectedToggle;
    public PetSkillType PetSkillType;

    private ItemManageSystem _ItemManageSystem;

    private void Awake()
    {
        _ItemManageSystem = this.GetSystem<ItemManageSystem>();
    }

    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }

    public void ShowPetSkillView(Pet pet, int i)
    {
        if (_ItemManageSystem == null)
        {
            _ItemManageSystem = this.GetSystem<ItemManageSystem>();
        }

        var config = _ItemManageSystem.GetItemConfig(pet.ItemID);

        SkillDisplayImage.sprite = null;



        int CurLevel = pet.Level.CurLevel;

        // Passive branches unlock at level 15 and active branches at 30, so a level 20 pet gets
        // passive but not active. Any other PetSkillType stays non-interactable.
        if ((PetSkillType == PetSkillType.PassiveSkill && CurLevel >= 15) ||
            (PetSkillType == PetSkillType.ActiveSkill && CurLevel >= 30))
        {
            SelectedToggle.interactable = true;

        }
        else
        {
            SelectedToggle.interactable = false;
        }
    }
}
