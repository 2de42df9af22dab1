/*
 * Draws one talent node and turns pointer input into TalentTreeSystem calls. RefreshNodeDisplay
 * picks the border sprite and tint from unlock state, available points and the active-endpoint
 * counts of the node's connect lines. It draws the chosen stat icon on unlocked attribute nodes
 * and applies filter highlighting last. Lines count their unlocked endpoints in ActiveNodeCnt,
 * which InitConnectLineStatus and SetConnectLineStatus adjust. Clicks learn or reset the talent
 * unless the node is in preview mode, and hovering shows the stats modifier tooltip.
 */
using System.Collections.Generic;
using QFramework;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Localization;
public class TalentNodeView : MonoBehaviour, IController, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
{
    public int TalentID;
    public Image Border;
    public Image NodeDisplay;
    public GameObject AttributePickObj;
    public TalentTreeType talentTreeType;
    public Sprite BorderInactive;
    public Sprite BorderCanActive;
    public Sprite BorderActive;
    /// <summary>
    /// Lines attached through AddConnectLine; a line may also be attached to the node at its other
    /// end.
    /// </summary>
    private List<ConnectLineView> ConnectLines = new();
    private TalentTreeSystem _TalentTreeSystem;
    private bool _IsPreview = false;
    public TalentTreeView FilterTree { get; set; }

    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }
    public void Awake()
    {
        _TalentTreeSystem = this.GetSystem<TalentTreeSystem>();
    }
    public void AddConnectLine(ConnectLineView connectLine)
    {
        ConnectLines.Add(connectLine);
    }
    public void RefreshNodeDisplay()
    {
        // Awake does not run on inactive objects, so the system is fetched here if this is called
        // first.
        if (null == _TalentTreeSystem) _TalentTreeSystem = this.GetSystem<TalentTreeSystem>();
        bool isUnlocked = _TalentTreeSystem.GetTalentTree(talentTreeType).IsNodeUnlocked(TalentID);
        if (Border)
        {
            Border.sprite = isUnlocked ? BorderActive : BorderInactive;
            Border.color = Color.white;
        }
        NodeDisplay.color = isUnlocked ? Color.white : Color.grey;
        if (!isUnlocked && _TalentTreeSystem.GetTalentTree(talentTreeType).HasAvailablePoints())//当边框不可激活时，检查是否可以激活边框连接线上，当前已点亮的节点，修改边框颜色，如果边框被激活则显示白色
        {
            // A locked node with points left counts as activatable when any attached line has an
            // unlocked endpoint: a line with ActiveNodeCnt 1 gives BorderCanActive and white, all
            // lines at 0 give BorderInactive and grey.
            bool hasActiveNode = false;
            if (_TalentTreeSystem.GetTalentTree(talentTreeType).HasAvailablePoints())
                foreach (var connectLine in ConnectLines)
                {
                    if (connectLine.ActiveNodeCnt >= 1)
                    {
                        hasActiveNode = true;
                        break;
                    }
                }
            if (Border)
            {
                Border.sprite = hasActiveNode ? BorderCanActive : BorderInactive;
            }
            NodeDisplay.color = hasActiveNode ? Color.white : Color.grey;
        }
        // 属性天赋点特判，且必须为激活状态下绘制属性图标
        var nodeCfg = _TalentTreeSystem.GetTalentNodeConfig(TalentID);
        if (isUnlocked && nodeCfg.NodeType == NodeType.Attribute)
        {
            // Unlocked attribute nodes show the icon of the stat chosen for this node in
            // AttributePicks.
            var modifierCfg = _TalentTreeSystem.GetStatsModifierConfig((int)this.GetModel<PlayerModel>().TalentTree.AttributePicks[TalentID]);
            NodeDisplay.sprite = modifierCfg.Icon;
        }
        // Highlighting runs last, so a filtered node shows the red active border over any state
        // set above.
        if (FilterTree != null && FilterTree.IsNodeFiltered(TalentID))
        {
            HilightNode();
        }
    }
    public void SetConnectLineStatus(bool isUnlocked)
    {
        if (ConnectLines.Count == 0) return;
        foreach (var connectLine in ConnectLines)//检查该连接线的两端节点是否有激活的，如果有则修改状态
        {
            // Each unlock adds one and each lock removes one, so every call must match a real
            // state change to keep the count equal to the line's unlocked endpoints.
            connectLine.ActiveNodeCnt += isUnlocked ? 1 : -1;
            connectLine.SetLineStatus(_TalentTreeSystem.GetTalentTree(talentTreeType).HasAvailablePoints());
        }
    }

    /// <summary>
    /// Redraws lines after a change in available points without touching the counts.
    /// </summary>
    public void RefreshConnectLineStatus()
    {
        if (ConnectLines.Count == 0) return;
        foreach (var connectLine in ConnectLines)
        {
            connectLine.SetLineStatus(_TalentTreeSystem.GetTalentTree(talentTreeType).HasAvailablePoints());
        }
    }

    public void InitConnectLineStatus(bool isUnlocked)
    {
        if (null == _TalentTreeSystem) _TalentTreeSystem = this.GetSystem<TalentTreeSystem>();
        if (ConnectLines.Count == 0) return;
        foreach (var connectLine in ConnectLines)
        {
            // Only adds, for the initial build; calling it again for the same state counts the
            // node twice.
            connectLine.ActiveNodeCnt += isUnlocked ? 1 : 0;
            connectLine.SetLineStatus(_TalentTreeSystem.GetTalentTree(talentTreeType).HasAvailablePoints());
        }
    }

    public void SetTalentTree(TalentTreeType type)
    {
        this.talentTreeType = type;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (_IsPreview) return;
        if (eventData.button == PointerEventData.InputButton.Left)
        {
            var nodeCfg = _TalentTreeSystem.GetTalentNodeConfig(TalentID);
            // An unlockable attribute node opens the stat pick panel instead of learning directly;
            // every other left click goes to LearnTalent.
            if (nodeCfg.NodeType == NodeType.Attribute && _TalentTreeSystem.CanUnlockTalent(nodeCfg, _TalentTreeSystem.GetTalentTree(talentTreeType)))
            {
                AttributePickObj?.SetActive(true);
            }
            else
            {
                _TalentTreeSystem.LearnTalent(TalentID, talentTreeType);
            }
        }
        // Right click resets the talent; preview mode blocks both buttons.
        if (eventData.button == PointerEventData.InputButton.Right)
        {
            _TalentTreeSystem.ResetTalent(TalentID, talentTreeType);
        }
    }


    public void OnPointerEnter(PointerEventData eventData)
    {
        TalentNodeConfigSO config = _TalentTreeSystem.GetTalentNodeConfig(TalentID);
        // Attribute nodes show the stat picked for them; other nodes show their fixed
        // StatsModifierID, where -1 means none.
        if (config.NodeType == NodeType.Attribute)
        {
            var attributeType = _TalentTreeSystem.GetAttributeType(TalentID);
            CommonToolTip<StatsModifierConfigSO>.ShowToolTip(_TalentTreeSystem.GetStatsModifierConfig((int)attributeType));
            return;
        }
        else
        {
            int statsModifierID = config.StatsModifierID;
            if (statsModifierID != -1)
            {
                CommonToolTip<StatsModifierConfigSO>.ShowToolTip(_TalentTreeSystem.GetStatsModifierConfig(statsModifierID));
                return;
            }
        }
        // Null makes TalentTooltip show the localized NotImplement title with an empty
        // description.
        CommonToolTip<StatsModifierConfigSO>.ShowToolTip(null);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        CommonToolTip<StatsModifierConfigSO>.HideToolTip();
    }

    public void SetPreview(bool isPreview)
    {
        _IsPreview = isPreview;
    }
    /// <summary>
    /// A red tint on the active border sprite marks nodes matching the filter.
    /// </summary>
    public void HilightNode()
    {
        if (Border)
        {
            Border.sprite = BorderActive;
            Border.color = Color.red;
        }
        NodeDisplay.color = Color.white;
    }
}
