// The start's scenes: the battle screen: click attack, potions, buffs, pets and summons in battle,
// the DPS meter, the idle panel, cooldowns, the return portal (shared/scenes/modes-battle.md 10, 12).
using System;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static partial class Scenes
{
    static void BattleScreenBattle(BattleManager battle)
    {
        IdlePanel(battle);
        foreach (var display in battle.PlayerUnitDisplays) Buffs(display);
        foreach (var display in battle.EnemyUnitDisplays) Buffs(display);
        Buffs(battle.DummyUnitDisplays);
        Potions();
        DpsPanel();
        BattleEnd(battle);
    }

    static void BattleScreenPrefabs(ExtraPanelManager extra)
    {
        extra.BuffTooltip = Prefab<BuffTooltip>("BuffTooltip", tip =>
        {
            tip.BuffNameText = Obj("BuffNameText", tip).AddComponent<TMPro.TextMeshProUGUI>();
            tip.BuffDescriptionText = Obj("BuffDescriptionText", tip).AddComponent<TMPro.TextMeshProUGUI>();
            tip.BuffIcon = Obj("BuffIcon", tip).AddComponent<Image>();
        });
    }

    // Under a unit's display, its buffs: an icon slot per buff (hidden until one comes), whose
    // hover shows the buff's tooltip, with its layer count.
    static void Buffs(BattleUnitDisplay display)
    {
        var buffs = Add<UnitBuffsManager>("Buffs", display);
        buffs.Parent = display;
        buffs.BuffViews = Many<BuffView>(8, "Buff", buffs, false);
        foreach (var view in buffs.BuffViews)
        {
            view.Parent = buffs;
            view.BuffIcon = view.gameObject.AddComponent<Image>();
            view.BuffLayer = Add<TMPro.TextMeshProUGUI>("BuffLayer", view);
        }
    }

    // The two potion slots (HP, MP), used by a click or the Q and E keys; a kill charges them.
    static void Potions()
    {
        var potions = Add<InventoryView>("Potions", canvas);
        potions.InventoryType = InventoryType.Potion;
        potions.CapacityText = Add<TMPro.TextMeshProUGUI>("Capacity", potions, false);
        potions.InventorySlotViews = Many<PotionSlotView>(2, "Potion", potions);
        foreach (var slot in potions.InventorySlotViews) slot.ItemDisplay = Obj("ItemDisplay", slot).AddComponent<Image>();
    }

    // The DPS meter: a button opens its panel (a row per skill under the total, the battle time,
    // dealt or taken); its controller sits above the panel and keeps the battle time while the
    // panel is closed.
    static void DpsPanel()
    {
        var dps = Add<DPSController>("DPS", canvas);
        var panel = Panel("DpsRecord", UIPanelType.DpsRecord, dps);
        BoundButton("DpsBtn", dps, () => panel.gameObject.SetActive(true));
        dps.skillListContent = Obj("List", panel).transform;
        dps.battleTimeText = Add<TMPro.TextMeshProUGUI>("BattleTime", panel);
        dps.logTypeToggle = BoundEntries(2, "LogType", panel);
        dps.detailPanel = Obj("Detail", panel);
        dps.detailText = Add<TMPro.TextMeshProUGUI>("DetailText", dps.detailPanel.transform);
        dps.skillItemPrefab = Prefab("DpsEntry", root =>
        {
            var row = root.AddComponent<DpsEntry>();
            row.skillNameText = Obj("SkillName", root.transform).AddComponent<TMPro.TextMeshProUGUI>();
            row.dpsValueText = Obj("DpsValue", root.transform).AddComponent<TMPro.TextMeshProUGUI>();
            row.barFillImage = Obj("BarFill", root.transform).AddComponent<Image>();
            row.clickButton = root.AddComponent<Button>();
        });
    }

    // After the end: repeat and next (shown by the code as the mode allows), the buttons that open
    // the idle panel with auto repeat or auto next turned on, and the return portal with its hint.
    static void BattleEnd(BattleManager battle)
    {
        battle.RepeatStageButton = BoundButton("RepeatStage", battle, battle.RepeatStage, false);
        battle.NextStageButton = BoundButton("NextStage", battle, battle.EnterNextStage, false);
        var idle = battle.IdlePanel.GetComponentInChildren<IdleBattleView>(true);
        battle.SetAutoRepeatButton = BoundButton("SetAutoRepeat", battle, () => { battle.IdleBtn.SetOn(); idle.AutoRepeatStageToggle.isOn = true; }, false).gameObject;
        battle.SetAutoNextButton = BoundButton("SetAutoNext", battle, () => { battle.IdleBtn.SetOn(); idle.AutoNextStageToggle.isOn = true; }, false).gameObject;
        var portal = Add<ReturnPortal>("ReturnPortal", canvas);
        portal.RotateSpeed = 90;
        portal.PortalRotationTransform = Obj("Portal", portal).AddComponent<RectTransform>();
        UnityEventTools.AddPersistentListener(portal.gameObject.AddComponent<Button>().onClick, battle.ReturnCity);
        battle.ReturnHint = Obj("ReturnHint", portal, false);
    }

    // A Toggle whose click calls the handler with its new value.
    static Toggle BoundToggle(string name, Component parent, UnityAction<bool> changed)
    {
        var toggle = Add<Toggle>(name, parent);
        UnityEventTools.AddPersistentListener(toggle.onValueChanged, changed);
        return toggle;
    }

    // Options 0..count-1, one on at a time: toggle entries whose Toggle's change switches the entry.
    static ToggleEntry[] BoundEntries(int count, string name, Component parent)
    {
        var group = Add<ToggleGroup>(name, parent);
        group.allowSwitchOff = true;
        var entries = Many<ToggleEntry>(count, name, group);
        for (int i = 0; i < count; i++) Entry(entries[i], i, group);
        return entries;
    }

    // The idle button (a switch whose click opens and closes the idle panel) and the panel: the
    // auto next stage and repeat toggles, auto potions and target picks, their thresholds.
    static void IdlePanel(BattleManager battle)
    {
        battle.IdleBtn = Add<SwitchBtn>("IdleBtn", canvas);
        battle.IdleBtn.BtnDisplay = battle.IdleBtn.gameObject.AddComponent<Image>();
        battle.IdleBtn.Button = battle.IdleBtn.gameObject.AddComponent<Button>();
        UnityEventTools.AddPersistentListener(battle.IdleBtn.Button.onClick, battle.IdleBtn.Switch);
        var panel = Panel("IdlePanel", UIPanelType.IdelPanel, canvas);
        battle.IdlePanel = panel.gameObject;
        var idle = Add<IdleBattleView>("IdleBattleView", panel);
        idle.IdleBtn = battle.IdleBtn;
        idle.IdlePanel = panel;
        idle.AutoBattleRoot = Obj("AutoBattle", idle);
        idle.AutoNextStageToggle = BoundToggle("AutoNextStage", idle.AutoBattleRoot.transform, idle.SetAutoNextStage);
        idle.AutoRepeatStageToggle = BoundToggle("AutoRepeatStage", idle.AutoBattleRoot.transform, idle.SetAutoRepeatStage);
        idle.AutoPotoinUseRoot = Obj("AutoPotionUse", idle, false);
        // One entry per AutoUsePotionType value, 0 being off; one per PickTargetType.
        idle.AutoUseHPPotionToggleEntrys = BoundEntries(Enum.GetValues(typeof(AutoUsePotionType)).Length + 1, "HPPotion", idle.AutoPotoinUseRoot.transform);
        idle.AutoUseMPPotionToggleEntrys = BoundEntries(Enum.GetValues(typeof(AutoUsePotionType)).Length + 1, "MPPotion", idle.AutoPotoinUseRoot.transform);
        idle.AutoPickEnemyToggleEntrys = BoundEntries(Enum.GetValues(typeof(PickTargetType)).Length, "PickEnemy", idle);
        idle.CastWithoutTargetToggle = BoundToggle("CastWithoutTarget", idle, idle.ModifyCastWithoutTarget);
        idle.UseHPPotionWithoutHPBuffToggle = BoundToggle("UseHPPotionWithHPBuff", idle.AutoPotoinUseRoot.transform, idle.ModifyUseHPPotionWithoutHPBuff);
        idle.UseMPPotionWithoutMPBuffToggle = BoundToggle("UseMPPotionWithMPBuff", idle.AutoPotoinUseRoot.transform, idle.ModifyUseMPPotionWithoutMPBuff);
        idle.HPUseThresholdRoot = Obj("HPThreshold", idle.AutoPotoinUseRoot.transform);
        idle.HPAutoUseThreholdSlider = BoundSlider("Slider", idle.HPUseThresholdRoot.transform, idle.ModifyHPAutoUseThrehold);
        idle.HPThreholdText = Add<TMPro.TextMeshProUGUI>("HPThreholdText", idle.HPUseThresholdRoot.transform);
        idle.MPUseThresholdRoot = Obj("MPThreshold", idle.AutoPotoinUseRoot.transform);
        idle.MPAutoUseThreholdSlider = BoundSlider("Slider", idle.MPUseThresholdRoot.transform, idle.ModifyMPAutoUseThrehold);
        idle.MPThreholdText = Add<TMPro.TextMeshProUGUI>("MPThreholdText", idle.MPUseThresholdRoot.transform);
        idle.IdleBtnAnim = battle.IdleBtn.gameObject.AddComponent<Animator>();
    }

    // A 0-100 slider whose moves call the handler with the new value.
    static Slider BoundSlider(string name, Component parent, UnityAction<float> changed)
    {
        var slider = Add<Slider>(name, parent);
        slider.maxValue = 100;
        UnityEventTools.AddPersistentListener(slider.onValueChanged, changed);
        return slider;
    }
}
