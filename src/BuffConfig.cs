/*
 * Serializable data record for one buff: its id, name and type, timed or permanent lifetime, layer
 * cap, cooldown, renew and end rules, removal triggers and display flags.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class BuffConfig 
{
    public int BuffID;
    public string BuffName;
    public BuffType BuffType;
    public float Duration; //有限时间的BUFF配置项
    public bool IsPermanent;
    public int MaxLayer;
    
    //共用的配置项
    public float BuffCoolDown;
    public BuffRenewType RenewType;
    public BuffEndType EndType;
    public GameObject BuffEffectObj;
    public List<EventBuffTriggerType> BuffRemoveTriggerTypes;
    public bool IsBuff;
    public bool IsHideOnDisplay;
}
