/*
 * Shows one stat as a localized name and a value, and shows a localized description tooltip on
 * hover. Text comes from the "AttributeTable" string table keyed by StatsType names, prefixed by a
 * condition entry when the condition type is not None, and the name is redrawn on every locale
 * change. Values come from a UnitStats given through SetUnitStats or, when none is set, from the
 * player's stats. Entries with IsRefreshBySelf set redraw on every PlayerStatsModifyEvent.
 */
using QFramework;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Localization;
using UnityEngine.Localization.Tables;
using UnityEngine.Localization.Settings;
using TMPro;

//单位属性的词条视图
public class StatsEntryView : MonoBehaviour, IPointerEnterHandler,IPointerExitHandler, IController
{
    public StatsType StatsType;
    public TextMeshProUGUI AttributeNameText;
    public TextMeshProUGUI AttributeValueText;
    public bool IsRefreshBySelf;//是否自己控制刷新

    private UnitStats _UnitStats;//属性值集
    private StatsConditionType _StatsConditionType;
    /// <summary>
    /// Starts as NaN, which never equals any value, so the first SetUnitStats call always draws.
    /// </summary>
    private float _StatsValue = float.NaN;

    void OnEnable()
    {
        // Subscribed while enabled and removed in OnDisable, so a disabled entry never writes
        // text.
        LocalizationSettings.SelectedLocaleChanged += OnLocaleChanged;

        if (AttributeNameText != null)
        {
            OnLocaleChanged(null);
        }
    }

    void OnDisable()
    {
        LocalizationSettings.SelectedLocaleChanged -= OnLocaleChanged;
    }

    void OnLocaleChanged(Locale locale)
    {
        string conditionText = _StatsConditionType == StatsConditionType.None ? "" : new LocalizedString("AttributeTable", _StatsConditionType.ToString()).GetLocalizedString();

        AttributeNameText.text = conditionText + new LocalizedString("AttributeTable", StatsType.ToString()).GetLocalizedString();
    }

    // Start is called before the first frame update
    void Start()
    {
        AttributeNameText.text = new LocalizedString("AttributeTable", StatsType.ToString()).GetLocalizedString();
        if (IsRefreshBySelf)
        {
            ShowAttributeText();
            this.RegisterEvent<PlayerStatsModifyEvent>(e =>
            {
                ShowAttributeText();
            }).UnRegisterWhenGameObjectDestroyed(gameObject);
        }
    }

    public void SetUnitStats(UnitStats unitStats, StatsType statsType)
    {
        _UnitStats = unitStats;
        // Skips the redraw only when the stat type and the last drawn value are both unchanged.
        if(StatsType == statsType && _StatsValue == GetStatsValue(statsType))
        {
            return;
        }
        StatsType = statsType;
        ShowAttributeText();
    }

    public void ShowAttributeText()
    {
        string attributeNameStr = _StatsConditionType == StatsConditionType.None ? "" : new LocalizedString("AttributeTable", _StatsConditionType.ToString()).GetLocalizedString();
        attributeNameStr += new LocalizedString("AttributeTable", StatsType.ToString()).GetLocalizedString();
        
        _StatsValue = GetStatsValue(StatsType);
        string attributeValueStr = _StatsValue.ToString();
        // Stat types whose enum name contains "Percent" get a % suffix, so 25 shows as "25%".
        if (StatsType.ToString().Contains("Percent"))
        {
            attributeValueStr += "%";
        }
        SetText(attributeNameStr, attributeValueStr);
    }

    public int GetStatsValue(StatsType statsType)
    {
        int statsValue;
        if (_UnitStats == null)
        {
            // With no UnitStats assigned, the player's current stats are read.
            statsValue = this.GetSystem<InfoSystem>().GetPlayerStats().GetStatsValue(StatsType);
        }
        else if (StatsType == StatsType.MaxHP || StatsType == StatsType.MaxMP || StatsType == StatsType.MaxShield)
        {
            // The resource maxima come through GetResourceStatsValue and are converted with
            // ToIntClamped.
            statsValue = _UnitStats.GetResourceStatsValue(StatsType).ToIntClamped();
        }
        else
        {
            statsValue = _UnitStats.GetStatsValue(StatsType);
        }
        if(StatsType.ToString().Contains("TenTimes"))
        {
            // Names containing "TenTimes" are divided by ten and rounded up: 123 gives 13 and 5
            // gives 1.
            statsValue = Mathf.CeilToInt(statsValue * 0.1f);
        }
        return statsValue;
    }

    private void SetText(string statsNameStr, string statsValueStr)
    {
        AttributeNameText.text = statsNameStr;
        AttributeValueText.text = statsValueStr;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        string param = "";
        if (_UnitStats == null) {
            // Falls back to the player's stats and keeps them assigned for later calls.
            _UnitStats = this.GetSystem<InfoSystem>().GetPlayerStats();
        }
        // Armor and DodgeValue pass a rate computed at the player's level, formatted as a percent
        // with one decimal, into the description's format argument. Other stats pass an empty
        // string.
        if(StatsType == StatsType.Armor)
        {
            param = this.GetSystem<BattleManageSystem>().CalculateCurrentDefenceRate(_UnitStats.GetStatsValue(StatsType), this.SendQuery(new PlayerLevelQuery())).ToString("P1");
        }
        if (StatsType == StatsType.DodgeValue)
        {
            param = this.GetSystem<BattleManageSystem>().CalculateCurrentDodgeRate(_UnitStats.GetStatsValue(StatsType), this.SendQuery(new PlayerLevelQuery())).ToString("P1");
        }
        CommonToolTip<string>.ShowToolTip(
            new LocalizedString("AttributeTable", StatsType.ToString() + "_StatsDesc").GetLocalizedString(param));
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        CommonToolTip<string>.HideToolTip();
    }

    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }
}
