/*
 * Data asset for one unit type: identity, prefab, base stats, the IDs of its basic attacks and
 * cast skills, wait times before attacking and casting, its target-picking strategy and an
 * optional ticket item.
 */
using UnityEngine;

public class UnitConfigSO : ScriptableObject
{
    public int UnitID;                          //单位的ID
    public string UnitName;                     //单位名字
    public GameObject UnitPrefab;               //单位预制体
    public UnitStatsConfig Stats;               //单位属性列表结构
    public int[] BaseAttackIds;                 //单位普攻技能ID
    public int[] CastSkillIds;                  //单位技能ID
    public float AttackDelay;                   //攻击等待时间   
    public float CastDelay;                     //技能等待时间
    public PickTargetType PickTargetType;       //规定了拉取目标时的挑选策略
    public ItemConfigSO TicketItem;             //可能拥有的入场券 
}
