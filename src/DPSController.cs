/*
 * Drives a combat damage meter that reads its data from the statistics manager held by the player
 * model. While a session is active, each frame adds frame time to the manager's battle timer, and
 * every refreshInterval seconds it rebuilds a list of per-skill bars and a text detail panel. Two
 * fields steer both views: _LogType picks dealt (0) or taken (1) records, and SelectSkillId picks
 * the skill whose details are shown, with -1 meaning the overall total. The toggles and the
 * session-start event reset the selection to -1 and redraw both views, while a row click changes
 * the selection and redraws only the detail text. Row objects are pooled in currentItems and
 * reused across refreshes.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using QFramework;
using System;
using System.Linq;
using UnityEngine.Localization;

public class DPSController : MonoBehaviour , IController
{

    [Header("UI References")]
    public Transform skillListContent;
    public GameObject skillItemPrefab;
    public GameObject detailPanel;
    public TextMeshProUGUI detailText;
    public TextMeshProUGUI battleTimeText;
    /// <summary>
    /// Seconds between rebuilds while a session runs; at 0.5 and 60 fps the views redraw about
    /// every 30 frames.
    /// </summary>
    public float refreshInterval = 0.5f;
    /// <summary>
    /// Start wires each entry's OnToggle to OnLogTypeToggleChanged, so the int a toggle passes
    /// becomes _LogType; the array must be assigned, though it may be empty.
    /// </summary>
    public ToggleEntry[] logTypeToggle = null;
    public TMP_Dropdown LogHistoryDropdown;

    private PlayerModel _playerModel;
    private DPSStatisticsManager _dpsManager;
    /// <summary>
    /// Accumulates frame time and is set back to zero on each refresh, so any time past the
    /// interval is dropped rather than carried over.
    /// </summary>
    private float refreshTimer = 0f;
    private int _LogType = 0; // 0: Dealt, 1: Taken
    /// <summary>
    /// Pool of row views in display order; rows past the current entry count are deactivated, never
    /// destroyed.
    /// </summary>
    private List<DpsEntry> currentItems = new List<DpsEntry>();
    private int SelectSkillId = -1; //-1: all
    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }
    void Start()
    {
        _playerModel = this.GetModel<PlayerModel>();
        _dpsManager =  _playerModel.DPSStatisticsManager;
        // On a missing manager it returns before wiring the toggles or the event, and every
        // refresh method then exits early on the same null check.
        if (_dpsManager == null)
        {
            Debug.LogError("DPSStatisticsManager not found in PlayerModel!");
            return;
        }

        _LogType = 0;
        SelectSkillId = -1;
        for (int i = 0; i < logTypeToggle.Length; i++)
        {
            logTypeToggle[i].OnToggle = OnLogTypeToggleChanged;
        }

        // Hides every pooled row before redrawing, so rows from the previous session vanish even
        // when RefreshChart returns early because the battle timer is still zero.
        this.RegisterEvent<StartSessionEvent>(e =>{
            SelectSkillId = -1;
            for(int i = 0; i < currentItems.Count; i++)
            {
                currentItems[i].gameObject.SetActive(false);
            }
            RefreshChart();
            RefreshDetail();
        }).UnRegisterWhenGameObjectDestroyed(gameObject);
        
        RefreshChart();
    }

    void Update()
    {
        // The manager's battle timer is fed from here, and only while a session is active.
        if (_dpsManager == null || !_dpsManager.IsSessionActive)
            return;
        
        _dpsManager.UpdateBattleTimer(Time.deltaTime);
        refreshTimer += Time.deltaTime;
        
        if (refreshTimer >= refreshInterval)
        {
            refreshTimer = 0f;
            RefreshChart();
            RefreshDetail();
        }
    }
    public void OnLogTypeToggleChanged(int value)
    {
        // The selection is reset because a skill id in one log need not be a key in the other
        // log's dictionary, and RefreshDetail indexes that dictionary directly.
        _LogType = value;
        SelectSkillId = -1;
        RefreshChart();
        RefreshDetail();
    }
    /// <summary>
    /// Builds the detail text from _LogType and SelectSkillId; the total shows damage plus overall
    /// DPS for dealt records but only damage for taken ones, while a single skill adds its types
    /// and, for dealt records, its hit count and crit rate.
    /// </summary>
    private void RefreshDetail()
    {
        if (_dpsManager == null) return;

        if (detailPanel != null)
        {
            string info = "";
            if(_LogType == 0)
            {
                if(SelectSkillId == -1)
                {
                    info = $"{GetSkillDisplayName(SelectSkillId)}\n" +
                   $"{new LocalizedString(GameInfoTableNames.Name, GameInfoTableNames.DpsRecordTotalDmg).GetLocalizedString()}: {GetSuperNumberString(_dpsManager.GetCurTotalDamageDealt())}\n" +
                   $"DPS: {GetSuperNumberString(_dpsManager.GetPlayerDealtDPS())}\n";
                }
                else
                {
                // The indexer needs SelectSkillId to still be a key; ids come only from rows built
                // from this same dictionary.
                var record = _dpsManager.GetCurrentSkillDamage()[SelectSkillId];
                string dmgTypes = "";
                // Joins the localized names with ", " between them but not after the last;
                // [Physical, Magical] looks up DMT_Physical and DMT_Magical.
                for(int i = 0; i < record.DamageTypes.Count; i++)
                {
                    dmgTypes += new LocalizedString(GameInfoTableNames.Name, "DMT_" + record.DamageTypes[i].ToString()).GetLocalizedString();
                    if(i < record.DamageTypes.Count - 1)
                    {
                        dmgTypes += ", ";
                    }
                }
                string eleTypes = "";
                for(int i = 0; i < record.ElementTypes.Count; i++)
                {
                    eleTypes += new LocalizedString(GameInfoTableNames.Name, "ELM_" + record.ElementTypes[i].ToString()).GetLocalizedString();
                    if(i < record.ElementTypes.Count - 1)
                    {
                        eleTypes += ", ";
                    }
                }
                // The :p1 format prints the crit ratio as a percentage with one decimal; 3 crits
                // over 8 hits gives 0.375, shown as 37.5 %.
                info = $"{GetSkillDisplayName(SelectSkillId)}\n" +
              $"{new LocalizedString(GameInfoTableNames.Name, GameInfoTableNames.DpsRecordTotalDmg).GetLocalizedString()}: {GetSuperNumberString(_dpsManager.GetSkillTotalDamage(SelectSkillId))}\n" +
              $"DPS: {GetSuperNumberString(_dpsManager.GetSkillDps(SelectSkillId))}\n" +
              $"{new LocalizedString(GameInfoTableNames.Name, GameInfoTableNames.DpsRecordHit).GetLocalizedString()}: {record.HitCnt}\n" +
              $"{new LocalizedString(GameInfoTableNames.Name, GameInfoTableNames.DpsRecordCritRate).GetLocalizedString()}: {(float)record.CrtCnt/(float)record.HitCnt:p1}\n" +
                  $"{new LocalizedString(GameInfoTableNames.Name, GameInfoTableNames.DpsRecordDmgType).GetLocalizedString()}: {dmgTypes}\n" +
                  $"{new LocalizedString(GameInfoTableNames.Name, GameInfoTableNames.DpsRecordEleType).GetLocalizedString()}: {eleTypes}\n";
                }
            }
            else
            {
                if(SelectSkillId == -1)
                {
                    info = $"{GetSkillDisplayName(SelectSkillId)}\n" +
                   $"{new LocalizedString(GameInfoTableNames.Name, GameInfoTableNames.DpsRecordTotalDmg).GetLocalizedString()}: {GetSuperNumberString(_dpsManager.GetCurTotalDamageTaken())}\n";
                }
                else
                {
                var record = _dpsManager.GetTakeSkillDamage()[SelectSkillId];
                string dmgTypes = "";
                for(int i = 0; i < record.DamageTypes.Count; i++)
                {
                    dmgTypes += new LocalizedString(GameInfoTableNames.Name, "DMT_" + record.DamageTypes[i].ToString()).GetLocalizedString();
                    if(i < record.DamageTypes.Count - 1)
                    {
                        dmgTypes += ", ";
                    }
                }

                string eleTypes = "";
                for(int i = 0; i < record.ElementTypes.Count; i++)
                {
                    eleTypes += new LocalizedString(GameInfoTableNames.Name, "ELM_" + record.ElementTypes[i].ToString()).GetLocalizedString();
                    if(i < record.ElementTypes.Count - 1)
                    {
                        eleTypes += ", ";
                    }
                }
                info = $"{GetSkillDisplayName(SelectSkillId)}\n" +
              $"{new LocalizedString(GameInfoTableNames.Name, GameInfoTableNames.DpsRecordTotalDmg).GetLocalizedString()}: {GetSuperNumberString(_dpsManager.GetSkillTakeDamage(SelectSkillId))}\n" +
                  $"{new LocalizedString(GameInfoTableNames.Name, GameInfoTableNames.DpsRecordDmgType).GetLocalizedString()}: {dmgTypes}\n" +
                  $"{new LocalizedString(GameInfoTableNames.Name, GameInfoTableNames.DpsRecordEleType).GetLocalizedString()}: {eleTypes}\n";
                }
            }

            detailText.text = info;
        }
    }
    /// <summary>
    /// Reads the display type from the save settings on every call, so a change to that setting
    /// shows at the next refresh.
    /// </summary>
    string GetSuperNumberString(SuperNumber sn)
    {
        return this.GetUtility<Utility>().GetSuperNumberString(sn, this.GetModel<GameCoreModel>().GameSaveData.Settings.SuperNumberShowType);
    }
    void RefreshChart()
    {
        if (_dpsManager == null) return;

        
        // The mm\:ss format shows only the minutes component, so 3725 seconds (1:02:05) is
        // displayed as 02:05.
        battleTimeText.text = System.TimeSpan.FromSeconds(_dpsManager.BattleTimer).ToString(@"mm\:ss");
        Dictionary<int, BattleRecord> Data;
        if(_LogType == 0)
        {
            Data = _dpsManager.GetCurrentSkillDamage();
        }
        else
        {
            Data = _dpsManager.GetTakeSkillDamage();
        }
        float _battleTimer = _dpsManager.BattleTimer;
        // Returns after the time label is set, so the rows keep whatever state they had before.
        if (_battleTimer <= 0) return;

        var sortedSkillDps = new List<(int skillId, SuperNumber dps, SuperNumber TotalDmg, List<DamageType> damageTypes, List<ElementDamageType> elementTypes)>();
        
        foreach (var kvp in Data)
        {
            // Per-skill DPS is damage over the elapsed battle time; 1200 damage over 40 s gives
            // 30.
            var _dps = kvp.Value.SkillDamage / (double)_battleTimer;
            sortedSkillDps.Add((kvp.Key, _dps, kvp.Value.SkillDamage, kvp.Value.DamageTypes, kvp.Value.ElementTypes));
        }

        // Sorts by total damage, largest first.
        sortedSkillDps.Sort((a, b) => b.TotalDmg.CompareTo(a.TotalDmg));
        // _total becomes the denominator for every row's bar fill, so the total row fills
        // completely.
        SuperNumber _total = 0;
        if(_LogType == 0)
        {
            _total = _dpsManager.GetCurTotalDamageDealt();
            // Inserted after sorting so the total row, with id -1, always stays on top; its DPS
            // comes from the manager rather than from the loop above.
            sortedSkillDps.Insert(0, (-1, _dpsManager.GetPlayerDealtDPS(), _total, new List<DamageType>(), new List<ElementDamageType>()));
        }
        else
        {
            _total = _dpsManager.GetCurTotalDamageTaken();
            sortedSkillDps.Insert(0, (-1, _dpsManager.GetPlayerReceivedDPS(), _total, new List<DamageType>(), new List<ElementDamageType>()));
        }

        for (int index = 0; index < sortedSkillDps.Count; index++)
        {
            var skillInfo = sortedSkillDps[index];
            DpsEntry itemController;

            // Reuses a pooled row when one exists and instantiates the prefab only when the list
            // has grown beyond the pool.
            if (index < currentItems.Count)
            {
                itemController = currentItems[index];
                itemController.gameObject.SetActive(true);
            }
            else
            {
                GameObject itemObj = Instantiate(skillItemPrefab, skillListContent);
                itemController = itemObj.GetComponent<DpsEntry>();
                currentItems.Add(itemController);
            }

            string displayName = GetSkillDisplayName(skillInfo.skillId);
            
            // Passing true for taken records makes the row drop its DPS text.
            itemController.Setup(skillInfo.skillId, displayName, skillInfo.dps, skillInfo.TotalDmg, _total, OnSkillItemClicked, (_LogType == 1), skillInfo.damageTypes, skillInfo.elementTypes);
        }

        // Hides surplus rows left over from a longer earlier list.
        for (int index = sortedSkillDps.Count; index < currentItems.Count; index++)
        {
            currentItems[index].gameObject.SetActive(false);
        }
    }

    void OnSkillItemClicked(int skillId)
    {
        // Clicking the row that is already selected does nothing; a new selection redraws only the
        // detail text, not the chart.
        if (SelectSkillId == skillId)
        {
            return;
        }
        
        SelectSkillId = skillId;
        RefreshDetail();
    }
    /// <summary>
    /// Id -1 maps to the localized total label; other ids use the skill config's SkillName plus
    /// "_Name" as the key into the skill table.
    /// </summary>
    string GetSkillDisplayName(int skillId)
    {
        if(skillId == -1)
        {
            return new LocalizedString(GameInfoTableNames.Name, GameInfoTableNames.DpsRecordTotal).GetLocalizedString();
        }
        var skillSystem = this.GetSystem<SkillSystem>();
        var skillConfig = skillSystem.GetSkillConfig(skillId);
        return new LocalizedString(SkillTableNames.Name, $"{skillConfig.SkillName}_Name").GetLocalizedString();
    }
}
