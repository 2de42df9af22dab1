/*
 * Fills the main HUD's skill slots and, in battle, their cooldown overlays. Start numbers the
 * cast-sequence slots, marks their view type and refreshes the base-attack and click slots. It
 * also subscribes to events: talent changes rebuild the extra cast slots, base-skill changes
 * refresh the matching hand, and cooldown changes update the overlays. Slots past the fourth are
 * shown only when the player has the MoreSkillSlot special effect.
 */
using System;
using DG.Tweening;
using QFramework;
using UnityEngine;

// Main HUD Info View
public class MainInfoView : MonoBehaviour, IController
{
    public SkillSlotView MainHandBaseAttackSlotView;
    public SkillSlotView OffHandBaseAttackSlotView;
    public SkillSlotView ClickSkillSlotView;
    public SkillSlotView[] CastSeqSlotViews;
    public SkillCoolDownDisplay ClickAttackSkillCoolDown;
    public SkillCoolDownDisplay[] SkillCastSeqCoolDowns;
    public bool IsBattle;

    private GameCoreModel _GameCoreModel;

    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }

    void Start()
    {
        _GameCoreModel = this.GetModel<GameCoreModel>();

        for (var i = 0; i < CastSeqSlotViews.Length; i++)
        {
            // Index and view type are assigned before the refresh calls here and in
            // UpdateCastSeqSkillSlot; inactive slots are skipped in this loop.
            CastSeqSlotViews[i].SlotIdx = i;
            CastSeqSlotViews[i].ViewType = SkillViewType.CastSeq;
            if (CastSeqSlotViews[i].gameObject.activeSelf)
            {
                CastSeqSlotViews[i].RefreshSkillData();
            }
        }

        UpdateCastSeqSkillSlot();

        this.RegisterEvent<TalentTreeSetEvent>(e =>
        {
            UpdateCastSeqSkillSlot();
        }).UnRegisterWhenGameObjectDestroyed(gameObject);

        this.RegisterEvent<BaseSkillModifyEvent>(e =>
        {
            if (e.IsMainHand)
            {
                MainHandBaseAttackSlotView.RefreshSkillData();
            }
            else
            {
                OffHandBaseAttackSlotView.RefreshSkillData();
            }
        }).UnRegisterWhenGameObjectDestroyed(gameObject);

        ClickSkillSlotView.RefreshSkillData();
        MainHandBaseAttackSlotView.RefreshSkillData();
        var skill = this.GetSystem<SkillSystem>().GetOffHandSkillInstance();
        // The off-hand slot is refreshed only when an off-hand skill exists and its ID is not -1.
        if (skill != null && skill.SkillID != -1)
        {
            OffHandBaseAttackSlotView.RefreshSkillData();
        }

        // Register cooldown modify event
        if (IsBattle)
        {
            this.RegisterEvent<SkillCooldownModifyEvent>(e =>
            {
                // An index of -1 routes to the click-attack overlay, and any other index selects
                // the cast-sequence overlay at that position.
                if (e.SkillIdx == -1) // Base attack skill
                {
                    ClickAttackSkillCoolDown.SetCooldown(e.CurrentCooldownPercent);
                }
                else
                {
                    SkillCastSeqCoolDowns[e.SkillIdx].SetCooldown(e.CurrentCooldownPercent);
                }
            }).UnRegisterWhenGameObjectDestroyed(gameObject);
        }
    }

    public void UpdateCastSeqSkillSlot()
    {
        var playerModel = this.GetModel<PlayerModel>();
        var canSetMore = playerModel.PlayerStats.SpecialEffects.Contains(SpecialEffectType.MoreSkillSlot);
        // Starting at 4 leaves the first four slots untouched. The slot's parent object is toggled
        // so the whole frame hides with it.
        for (var i = 4; i < CastSeqSlotViews.Length; i++)
        {
            CastSeqSlotViews[i].transform.parent.gameObject.SetActive(canSetMore);
            if (canSetMore)
            {
                CastSeqSlotViews[i].RefreshSkillData();
            }
        }
    }

    public void ShowPetTutorial()
    {
        if (GuidanceView.ReplacesLegacy)
        {
            return;
        }
        // Entry 2 of the tutorial flags stands for the pet tutorial and is set after starting it,
        // so it runs once per save. Nothing happens when the guidance view replaces the legacy
        // tutorials.
        if (!_GameCoreModel.GameSaveData.IsTutorialUsed[2])
        {
            SystemManager.instance.TutotialManager.InitTutorial(TutorialType.PetTutorial);
            _GameCoreModel.GameSaveData.IsTutorialUsed[2] = true;
        }
    }
}
