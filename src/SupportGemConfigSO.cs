/*
 * Data asset for one support gem: its ID, rarity level, name, icon and the skill tags it requires.
 */
using System.Collections.Generic;
using UnityEngine;

public class SupportGemConfigSO : ScriptableObject
{
    public int SupportGemID;   //大辅助宝石拥有独特的int值ID
    public int GemLevel;        //大辅助宝石等级，1为普通宝石，2为稀有宝石，3为神级宝石

    public string SupportGemName;
    public Sprite SupportGemIcon;
    public List<SkillTag> RequireTag;   //辅助宝石限制技能标签
}
