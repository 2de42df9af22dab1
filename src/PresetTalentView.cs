/*
 * Lets the player keep up to ten named talent tree presets in the hero save. It fills a dropdown
 * from HeroSaveData.PresetTalents, and it creates, renames and deletes entries in that list
 * directly. After each change it rebuilds the dropdown and the create and delete buttons from the
 * list. Switching the active tree is handed to TalentTreeSystem.LoadPresetTree. Both input fields
 * raise PlayerModel.IsInputString while focused and clear it when editing ends.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using QFramework;
using System;
using TMPro;
using UnityEngine.Localization;
using System.Collections.Generic;
public class PresetTalentView : MonoBehaviour, IController
{
    public TMP_Dropdown PresetTalentDropDown;
    public GameObject RenamePanel;
    public TMP_InputField RenameInput;
    public GameObject CreateBtn;
    public GameObject DeleteBtn;
    public GameObject NamePresetTreePanel;
    public TMP_InputField NameTalentInput;

    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }

    void Start()
    {
        // 初始化天赋树选项
        RefreshPresetDropDownOptions();
        // 监听天赋树修改事件
        this.RegisterEvent<TalentNodeModifyEvent>(e =>
        {
            var talentSystem = this.GetSystem<TalentTreeSystem>();
        }).UnRegisterWhenGameObjectDestroyed(this.gameObject);
        RenameInput.onSelect.AddListener(OnSelect);
        RenameInput.onEndEdit.AddListener(OnEndEdit);
        NameTalentInput.onSelect.AddListener(OnSelect);
        NameTalentInput.onEndEdit.AddListener(OnEndEdit);
        // Options are filled first so the saved index exists; SetValueWithoutNotify shows the
        // stored selection without raising onValueChanged.
        PresetTalentDropDown.SetValueWithoutNotify(this.SendQuery(new HeroSaveQuery()).SelectPresetTreeIndex);
        RefreshBtns();
    }


    /// <summary>
    /// Option i is the TreeName of PresetTalents[i], so option indices match preset indices only if
    /// this is rerun after every list change.
    /// </summary>
    public void RefreshPresetDropDownOptions()
    {
        PresetTalentDropDown.ClearOptions();
        List<TMP_Dropdown.OptionData> dataList = new List<TMP_Dropdown.OptionData>();
        HeroSaveData save = this.SendQuery(new HeroSaveQuery());
        for (int i = 0; i < save.PresetTalents.Count; i++)
        {
            dataList.Add(new TMP_Dropdown.OptionData(save.PresetTalents[i].TreeName));
        }
        PresetTalentDropDown.AddOptions(dataList);
    }
    public void ClickRename()
    {
        RenamePanel.SetActive(true);
        PresetTalentDropDown.gameObject.SetActive(false);
    }
    public void ConfirmRename()
    {
        RenamePanel.SetActive(false);
        PresetTalentDropDown.gameObject.SetActive(true);
        // The dropdown value is the index of the preset being renamed.
        int index = PresetTalentDropDown.value;
        HeroSaveData save = this.SendQuery(new HeroSaveQuery());
        PresetTalent presetTalent = save.PresetTalents[index];
        presetTalent.TreeName = RenameInput.text;
        // Writing the edited item back keeps the new name if PresetTalent is a value type; for a
        // reference type it is the same object.
        save.PresetTalents[index] = presetTalent;
        RefreshPresetDropDownOptions();
        // Reselects the renamed entry in the rebuilt list without raising onValueChanged.
        PresetTalentDropDown.SetValueWithoutNotify(index);
        RenameInput.text = "";
    }
    public void CancelRename()
    {
        RenamePanel.SetActive(false);
        PresetTalentDropDown.gameObject.SetActive(true);
    }
    public void TryCreatePresetTree()
    {
        NamePresetTreePanel.SetActive(true);
    }
    public void CreatePresetTree()
    {
        HeroSaveData save = this.SendQuery(new HeroSaveQuery());
        // Ten is the preset cap; RefreshBtns hides the create button at the same count.
        if (save.PresetTalents.Count >= 10)
        {
            return;
        }
        PresetTalent presetTalent = new();
        // An empty name falls back to the localized UnknownTree string.
        presetTalent.TreeName = NameTalentInput.text.IsNullOrEmpty() ? (new LocalizedString("GameInfoTable", "UnknownTree")).GetLocalizedString() : NameTalentInput.text;
        presetTalent.TalentTree = new TalentTree(this.GetSystem<TalentTreeSystem>().GetBaseSpec(save.Career));
        // 线性反推天赋树的总点数
        presetTalent.TalentTree.AddPoints(save.ExtraTalentPoints + save.HeroLevel.CurLevel - 1);
        save.PresetTalents.Add(presetTalent);
        RefreshPresetDropDownOptions();
        // Assigning value, unlike SetValueWithoutNotify, raises onValueChanged, so any listener on
        // the dropdown runs for the new last entry.
        PresetTalentDropDown.value = save.PresetTalents.Count - 1; //切换到新创建的天赋树
        NameTalentInput.text = "";
        RefreshBtns();
    }
    //加载预设天赋树
    public void LoadPresetTree(int selectIdx)
    {
        this.GetSystem<TalentTreeSystem>().LoadPresetTree(selectIdx);
    }
    public void DeletePresetTree()
    {
        HeroSaveData save = this.SendQuery(new HeroSaveQuery());
        // At least one preset is kept; the delete button is hidden at the same count.
        if (save.PresetTalents.Count <= 1)
        {
            return;
        }
        // Removes the entry at the saved selection index, not at the dropdown value, and then
        // loads preset 0.
        save.PresetTalents.RemoveAt(save.SelectPresetTreeIndex);
        RefreshPresetDropDownOptions();
        LoadPresetTree(0);
        RefreshBtns();
    }
    public void RefreshBtns()
    {
        HeroSaveData save = this.SendQuery(new HeroSaveQuery());
        CreateBtn.SetActive(save.PresetTalents.Count < 10);
        DeleteBtn.SetActive(save.PresetTalents.Count > 1);
    }

    public void OnSelect(string input)
    {
        this.GetModel<PlayerModel>().IsInputString = true;
    }

    public void OnEndEdit(string input)
    {
        this.GetModel<PlayerModel>().IsInputString = false;
    }
}
