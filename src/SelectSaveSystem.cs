/*
 * A QFramework system that keeps hero saves in the GameCoreModel's slot array and the chosen slot
 * index in the PlayerModel. Both models are fetched in OnInit, which must run before any other
 * method. It creates, selects, deletes and swaps slots, sending events for deletes and swaps, and
 * also filters the characters typed into a name field.
 */
using System.Collections.Generic;
using QFramework;
using UnityEngine.Localization.Settings;

public class SelectSaveSystem : AbstractSystem
{
    private GameCoreModel _GameCoreModel;
    private PlayerModel _PlayerModel;
    protected override void OnInit()
    {
        _GameCoreModel = this.GetModel<GameCoreModel>();
        _PlayerModel = this.GetModel<PlayerModel>();
    }

    /// <summary>
    /// 输入字段合法性验证回调函数
    /// </summary>
    /// <param name="text">当前文本</param>
    /// <param name="charIndex">字符索引</param>
    /// <param name="addedChar">要添加的字符</param>
    /// <returns>允许的字符或0表示拒绝</returns>
    public char ValidateCharacter(string text, int charIndex, char addedChar)
    {
        if (IsValidCharacter(addedChar))
        {
            return addedChar;
        }
        else
        {
            return '\0';// 返回null字符表示不允许输入
        }
    }
    
    private bool IsValidCharacter(char c)
    {
        // 允许英文字符、数字和下划线
        if (c >= 'a' && c <= 'z' || c >= 'A' && c <= 'Z' || c >= '0' && c <= '9' || c == '_')
            return true;

        // 允许中文字符（Unicode范围）
        if (c >= 0x4E00 && c <= 0x9FA5)
            return true;
        
        // Korean letters are accepted only when the selected locale's code is exactly "ko". With
        // no selected locale, characters outside the ranges above are rejected.
        var locale = LocalizationSettings.SelectedLocale;
        if (locale != null)
        {
            if (locale.Identifier.Code == "ko")
            {
                // 支持韩文
                if (c >= 0xAC00 && c <= 0xD7A3 ||  // 韩文音节
                    c >= 0x1100 && c <= 0x11FF ||  // 韩文字母
                    c >= 0x3130 && c <= 0x318F ||  // 兼容字母
                    c >= 0xA960 && c <= 0xA97F ||  // 补充A
                    c >= 0xD7B0 && c <= 0xD7FF)    // 补充B
                {
                    return true;
                }
            }
        }
        

        // 不允许的特殊符号和标点
        return false;
    }


    /// <summary>
    /// 创建新存档
    /// </summary>
    /// <param name="career">职业</param>
    public void CreateNewSave(PlayerSpec career, string name,bool isSeason,Dictionary<PlayerPartType, int> playerPartDict)
    {
        // Slots are scanned in order, and the first null one is filled and selected. For example,
        // with slots [save, null, null] the new save goes to index 1. If every slot is full,
        // nothing is created and the selection stays unchanged.
        for (int i = 0; i < _GameCoreModel.GameSaveData.HeroSaveDatas.Length; i++)
        {
            if(_GameCoreModel.GameSaveData.HeroSaveDatas[i] == null)
            {
                _GameCoreModel.GameSaveData.HeroSaveDatas[i] = new HeroSaveData(career, name, isSeason, playerPartDict);
                _PlayerModel.SelectSaveIdx = i;
                    return;
            }
        }
    }

    /// <summary>
    /// 选择存档槽
    /// </summary>
    /// <param name="slotIdx">存档槽索引</param>
    public void SelectSave(int slotIdx)
    {
        _PlayerModel.SelectSaveIdx = slotIdx;
    }

    /// <summary>
    /// There is no bounds or null check here, and clearing a slot that is already empty still sends
    /// DeleteSaveEvent.
    /// </summary>
    public void DeleteSave(int slotIdx)
    {
        _GameCoreModel.GameSaveData.HeroSaveDatas[slotIdx] = null;
        this.SendEvent(new DeleteSaveEvent(slotIdx));
    }

    /// <summary>
    /// Swapping with an empty slot is allowed. If the two indices are equal, that slot gets two
    /// modify events.
    /// </summary>
    public void SwapSaveSlot(int slot1Idx, int slot2Idx)
    {
        HeroSaveData tempSave = _GameCoreModel.GameSaveData.HeroSaveDatas[slot1Idx];
        _GameCoreModel.GameSaveData.HeroSaveDatas[slot1Idx] = _GameCoreModel.GameSaveData.HeroSaveDatas[slot2Idx];
        _GameCoreModel.GameSaveData.HeroSaveDatas[slot2Idx] = tempSave;
        
        this.SendEvent(new SaveSlotModifyEvent(slot1Idx));
        this.SendEvent(new SaveSlotModifyEvent(slot2Idx));
    }
}
