/*
 * Shows one active soul skill slot: the skill's icon, an optional auto-cast skill icon, and a
 * radial energy bar, plus a tooltip on hover. A parent calls SetView with a skill ID, which stores
 * it and pulls the skill instance and its config from SkillSystem. Two event handlers registered
 * in Start keep the slot current: one redraws the icons when an auto-cast skill is assigned, and
 * one refills the bar from the PlayerModel energy pool. Awake must run before SetView, because
 * RefreshSoulAutoCastSkill relies on _SkillSystem.
 */
using QFramework;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Pairs a soul skill ID with an active flag.
/// </summary>
public struct ModifySoulSkillActiviable
{
    public int ActiveSoulSkillID;
    public bool IsActive;
    public ModifySoulSkillActiviable( int activeSoulSkillID, bool isActive)
    {
        ActiveSoulSkillID = activeSoulSkillID;
        IsActive = isActive;
    }
}
public class ActiveSoulSkillSlotView : MonoBehaviour, IController, IPointerEnterHandler, IPointerExitHandler
{
    public Image SoulSkillDisplay;
    public Image SoulAutoCastSkillProgress;
    public Image SoulAutoCastSkill;
    public int SoulSkillID = 0;
    private PlayerModel _PlayerModel;
    private SkillSystem _SkillSystem;
    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }

    private void Awake()
    {
        _PlayerModel = this.GetModel<PlayerModel>();
        _SkillSystem = this.GetSystem<SkillSystem>();
    }

    void Start()
    {
        this.RegisterEvent<AutoCastSkillEnergyPoolModifyEvent>(e =>
        {
            // The key check avoids a missing-key lookup, and the null check skips slots with no
            // auto-cast skill. The fill is EnergyPool / 10000, so a pool of 2500 shows a
            // quarter-full bar.
            if (_PlayerModel.AutoCastSkillInstances.ContainsKey(SoulSkillID) && _PlayerModel.AutoCastSkillInstances[SoulSkillID].AutoCastSkill!=null)
            {
                SoulAutoCastSkillProgress.fillAmount = _PlayerModel.AutoCastSkillInstances[SoulSkillID].EnergyPool / 10000f;
            }
        }).UnRegisterWhenGameObjectDestroyed(gameObject);
        this.RegisterEvent<SetSoulAutoCastSkillEvent>((e => 
        { 
            RefreshSoulAutoCastSkill();
        })).UnRegisterWhenGameObjectDestroyed(gameObject);
    }

    public void SetView(int skillID)
    {
        SoulSkillID = skillID;
        RefreshSoulAutoCastSkill();
    }

    public void RefreshSoulAutoCastSkill()
    {
        SkillInstance curActiveSoulSkillInst = _SkillSystem.GetActiveSoulSkill(SoulSkillID);
        // If there is no active skill for this ID, the slot keeps whatever it showed before.
        if (curActiveSoulSkillInst == null)
        {
            return;
        }
        SkillConfigSO curActiveSoulSkillInstConfig = _SkillSystem.GetSkillConfig(curActiveSoulSkillInst.SkillID);
        SoulSkillDisplay.sprite = curActiveSoulSkillInstConfig.SkillIcon;
        SoulAutoCastSkill.gameObject.SetActive(curActiveSoulSkillInst.AutoCastSkill != null);
        SoulAutoCastSkillProgress.sprite = curActiveSoulSkillInstConfig.SkillIcon;
        // When the config says an auto skill must be inserted, the progress bar is shown and the
        // main icon is dimmed to alpha 50 of 255, which is about 20% opacity.
        SoulAutoCastSkillProgress.gameObject.SetActive(curActiveSoulSkillInstConfig.IsNeedToInsertAutoSkill);
        SoulSkillDisplay.color = new Color32(255,255,255, curActiveSoulSkillInstConfig.IsNeedToInsertAutoSkill? (byte)50: (byte)255);
        if (curActiveSoulSkillInst.AutoCastSkill != null)
        {
            SoulAutoCastSkill.sprite = _SkillSystem.GetSkillConfig(curActiveSoulSkillInst.AutoCastSkill.SkillID).SkillIcon;
            // A newly assigned auto-cast skill starts with an empty bar, and later energy events
            // fill it.
            SoulAutoCastSkillProgress.fillAmount = 0;
        }
    }
    
    public void OnPointerEnter(PointerEventData eventData)
    {
        SkillInstruction info = new (_SkillSystem.GetActiveSoulSkill(SoulSkillID),int.MinValue,int.MinValue, false);
        // The tooltip is built from the same active soul skill instance that the slot displays.
        CommonToolTip<SkillInstruction>.ShowToolTip(info);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        CommonToolTip<SkillInstruction>.HideToolTip();
    }
}
