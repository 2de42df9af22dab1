/*
 * Displays the talent tree named by currentTalentTreeType and lets the player edit, confirm or
 * cancel it, with pan and zoom on the common tree. Awake wires each node view to its connect lines
 * from node config. OnEnable initialises the tree in TalentTreeSystem and redraws it. Start
 * subscribes to system events that redraw nodes, points and buttons as edits arrive. Edits to
 * nodes that were unlocked in the saved tree are collected in _ResetNodes and priced in gold;
 * OnConfirm pays and saves, while OnCancel reverts. A text filter fills a set of matching node ids
 * that node views query through IsNodeFiltered.
 */
using System.Collections.Generic;
using QFramework;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.Localization;
using UnityEngine.UI;

public class TalentTreeView : MonoBehaviour, IController, IScrollHandler, IPointerDownHandler, IDragHandler
{
    /// <summary>
    /// Ids of nodes unlocked in the saved tree that the pending edit has removed or given a
    /// different attribute pick. Each one adds to the gold cost of confirming, and the set is
    /// emptied on confirm, cancel and disable.
    /// </summary>
    private HashSet<int> _ResetNodes = new HashSet<int>();

    /// <summary>
    /// Node ids matching the current filter text; stays empty while no filter is active, so
    /// IsNodeFiltered then returns false for every node.
    /// </summary>
    private HashSet<int> _FilteredNodeIds = new HashSet<int>();

    /// <summary>
    /// Indexed by talent id minus the tree's start node id, so the array must be ordered by id,
    /// beginning at the tree's first node.
    /// </summary>
    public TalentNodeView[] TalentNodeViews;

    /// <summary>
    /// Indexed by the numbers listed in each node config's ConnectLines.
    /// </summary>
    public ConnectLineView[] TalentConnectLines;

    public TalentTreeInfo TalentTreeInfo;
    public GameObject ConfirmPanel;

    public TalentTreeType currentTalentTreeType;

    [ConditionalField(nameof(currentTalentTreeType), TalentTreeType.common)]
    public float zoomSpeed = 0.02f; // Adjust zoom sensitivity
    [ConditionalField(nameof(currentTalentTreeType), TalentTreeType.common)]
    public float minScale = 0.4f; // Minimum zoom scale
    [ConditionalField(nameof(currentTalentTreeType), TalentTreeType.common)]
    public float maxScale = 2.5f; // Maximum zoom scale
    [ConditionalField(nameof(currentTalentTreeType), TalentTreeType.common)]
    public Image SpecImage;
    [ConditionalField(nameof(currentTalentTreeType), TalentTreeType.common)]
    public Button LevelOneSpecTalentTreeButton;
    [ConditionalField(nameof(currentTalentTreeType), TalentTreeType.common)]
    public Button LevelTwoSpecTalentTreeButton;
    [ConditionalField(nameof(currentTalentTreeType), TalentTreeType.common)]
    public Button SwitchSpecButton;

    [ConditionalField(nameof(currentTalentTreeType), TalentTreeType.common)]
    public TalentFilterView TalentFilterView;
    /// <summary>
    /// While true the tree is only shown: edit and set events are ignored, and the info panel and
    /// reset button stay hidden.
    /// </summary>
    public bool IsPreview = false;
    [ConditionalField(nameof(currentTalentTreeType), TalentTreeType.common)]
    public GameObject SwitchSpecIntro;
    public TextMeshProUGUI GoldNeed;
    public GameObject ResetSpecBtn;
    public PlayerSpec Spec;
    public bool IsNodeFiltered(int nodeId) => _FilteredNodeIds.Contains(nodeId);
    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }
    
    public GameObject PresetTalentTreeView;
    
    
    public GameObject TalentShareView;

    private RectTransform rectTransform;

    private Canvas canvas;

    /// <summary>
    /// Difference between the anchored position and the pointer in parent space at pointer down; it
    /// is added back on drag so the tree keeps the point where it was grabbed.
    /// </summary>
    private Vector2 offset;

    private TalentTreeSystem _TalentTreeSystem;

    private PlayerModel _PlayerModel;

    /// <summary>
    /// True only after FilterAllTalents ran with non-blank input; RefreshFilterMatches checks it to
    /// decide whether to fill the filter set.
    /// </summary>
    private bool _FilterActive = false;
    /// <summary>
    /// Runs before OnEnable, which needs the system reference and the connect lines set up here
    /// before it can draw the tree.
    /// </summary>
    void Awake()
    {
        _PlayerModel = this.GetModel<PlayerModel>();
        _TalentTreeSystem = this.GetSystem<TalentTreeSystem>();
        rectTransform = GetComponent<RectTransform>();
        canvas = GetComponentInParent<Canvas>();
        if (TalentFilterView != null)
        {
            TalentFilterView.Tree = this;
        }

        // Each node gets a back reference for filter checks and one ConnectLineView for each index
        // in its config; an index past the end of TalentConnectLines throws here.
        for (int i = 0; i < TalentNodeViews.Length; i++)
        {
            TalentNodeViews[i].FilterTree = this;
            TalentNodeConfigSO config = _TalentTreeSystem.GetTalentNodeConfig(TalentNodeViews[i].TalentID);
            for (int j = 0; j < config.ConnectLines.Count; j++)
            {
                TalentNodeViews[i].AddConnectLine(TalentConnectLines[config.ConnectLines[j]]);
            }
            TalentNodeViews[i].SetTalentTree(currentTalentTreeType);
        }
    }
    
    void Start()
    {
        // Only the common tree has a spec image.
        if (currentTalentTreeType == TalentTreeType.common)
        {
            SpecImage.sprite = _TalentTreeSystem.GetPlayerSpecConfig(_PlayerModel.Spec).SpecDetail;
        }
        // These registrations last until the GameObject is destroyed, so handlers also receive
        // events while the view is disabled; the checks below skip other tree types and preview
        // mode.
        this.RegisterEvent<TalentNodeModifyEvent>(e =>
        {
            if (e.TalentTreeType != currentTalentTreeType || IsPreview) return;
            // On career trees the event is dropped unless the tree's PlayerCareer equals this
            // view's Spec.
            if (currentTalentTreeType == TalentTreeType.LevelOneCareer ||
                currentTalentTreeType == TalentTreeType.LevelTwoCareer)
            {
                if ((_TalentTreeSystem.GetTalentTree(currentTalentTreeType) as CareerTalentTree).PlayerCareer != Spec)
                    return;
            }
            // Filter matches are recomputed first so the node redraws below use them.
            RefreshFilterMatches();
            ModifyResetNodes(e.TalentID);
            int startNodeId = GetTalentConfigStartNodeID(e.TalentTreeType);
            UpdateTalentPoints(_TalentTreeSystem.GetTalentTree(currentTalentTreeType));
            
            // Example: on the StarMap tree the start id is 2004, so talent 2010 maps to
            // TalentNodeViews[6].
            int nodeInDictID = e.TalentID - startNodeId;
            TalentNodeViews[nodeInDictID].SetConnectLineStatus(_TalentTreeSystem.GetTalentTree(currentTalentTreeType).IsNodeUnlocked(e.TalentID));
            TalentNodeViews[nodeInDictID].RefreshNodeDisplay();

            // With at most one point left, every unlocked node and each node connected to it is
            // redrawn; otherwise only the changed node's connections are redrawn.
            if (_TalentTreeSystem.GetTalentTree(currentTalentTreeType).GetAvailablePoints() <= 1)
            {   
                for (int i = 0; i < _TalentTreeSystem.GetTalentTree(currentTalentTreeType).UnlockedNodeIDs.Count; i++)
                {
                    nodeInDictID = _TalentTreeSystem.GetTalentTree(currentTalentTreeType).UnlockedNodeIDs[i] - startNodeId;
                    TalentNodeViews[nodeInDictID].RefreshConnectLineStatus();
                    TalentNodeViews[nodeInDictID].RefreshNodeDisplay();

                    TalentNodeConfigSO nodeConfig = _TalentTreeSystem.GetTalentNodeConfig(_TalentTreeSystem.GetTalentTree(currentTalentTreeType).UnlockedNodeIDs[i]);
                    for (int j = 0; j < nodeConfig.Connections.Count; j++)
                    {
                        nodeInDictID = nodeConfig.Connections[j] - startNodeId;
                        TalentNodeViews[nodeInDictID].RefreshNodeDisplay();
                    }
                }
            }
            else
            {
                TalentNodeConfigSO nodeConfig = _TalentTreeSystem.GetTalentNodeConfig(e.TalentID);
                for (int j = 0; j < nodeConfig.Connections.Count; j++)
                {
                    nodeInDictID = nodeConfig.Connections[j] - startNodeId;
                    TalentNodeViews[nodeInDictID].RefreshNodeDisplay();
                }
            }
            // The panel shows while the edited tree differs from the saved one. The preset and
            // share views are hidden while it shows and shown again when it hides.
            ConfirmPanel.SetActive(_TalentTreeSystem.GetTalentTree(currentTalentTreeType).IsDifferent(_TalentTreeSystem.GetSavedTalentTree(currentTalentTreeType)));
            if (PresetTalentTreeView != null)
            {
                PresetTalentTreeView.SetActive(!ConfirmPanel.activeSelf);
            }

            if (TalentShareView != null)
            {
                TalentShareView.SetActive(!ConfirmPanel.activeSelf);
            }
        }).UnRegisterWhenGameObjectDestroyed(gameObject);
        
        // A spec switch changes the image and which career buttons apply.
        this.RegisterEvent<SwitchPlayerSpecEvent>(e =>
        {
            if (currentTalentTreeType == TalentTreeType.common)
            {
                SpecImage.sprite = _TalentTreeSystem.GetPlayerSpecConfig(this.GetModel<PlayerModel>().Spec).SpecDetail;
            }
            UpdateCareerSpecButtons();
            UpdateResetSpecButton();
        }).UnRegisterWhenGameObjectDestroyed(gameObject);
        this.RegisterEvent<UnlockPlayerSpecEvent>(e =>
        {
            UpdateCareerSpecButtons();
            UpdateResetSpecButton();
        }).UnRegisterWhenGameObjectDestroyed(gameObject);
        // A career reset redraws every node, not just one.
        this.RegisterEvent<ResetSpecTreeEvent>(e =>
        {
            if (currentTalentTreeType == TalentTreeType.LevelOneCareer ||
                currentTalentTreeType == TalentTreeType.LevelTwoCareer)
            {
                RefreshTreeDisplay(_TalentTreeSystem.GetTalentTree(currentTalentTreeType));
                UpdateResetSpecButton();
            }
        }).UnRegisterWhenGameObjectDestroyed(gameObject);
        this.RegisterEvent<TalentTreeSetEvent>(e =>
        {
            if (e.TalentTreeType != currentTalentTreeType || IsPreview) return;
            RefreshTreeDisplay(_TalentTreeSystem.GetTalentTree(e.TalentTreeType));
            UpdateTalentPoints(_TalentTreeSystem.GetTalentTree(e.TalentTreeType));
            UpdateResetSpecButton();
        }).UnRegisterWhenGameObjectDestroyed(gameObject);
        UpdateCareerSpecButtons();
        UpdateResetSpecButton();
        // Outside the main screen the preset and share views start hidden; OnDisable applies the
        // same rule.
        if (PresetTalentTreeView != null && GameCore.GameState.Value != GameStates.MainScreen)
        {
            PresetTalentTreeView.SetActive(false);
        }

        if (TalentShareView != null && GameCore.GameState.Value != GameStates.MainScreen)
        {
            TalentShareView.SetActive(false);
        }
    }

    /// <summary>
    /// Called after each node edit. A node counts only if it was unlocked in the saved tree. It is
    /// added when the current tree no longer has it, or, for an attribute node, when its pick
    /// differs from the saved pick. It is removed once it matches again. Nodes absent from the
    /// saved tree never enter the set.
    /// </summary>
    public void ModifyResetNodes(int talentID)
    {
        BaseTalentTree currentTree = _TalentTreeSystem.GetTalentTree(currentTalentTreeType);
        BaseTalentTree savedTree = _TalentTreeSystem.GetSavedTalentTree(currentTalentTreeType);
        if (savedTree.UnlockedNodeIDs.Contains(talentID)) {
            if (_TalentTreeSystem.GetTalentNodeConfig(talentID).NodeType == NodeType.Attribute && (currentTree as TalentTree).AttributePicks.ContainsKey(talentID)) {
                if ((currentTree as TalentTree).AttributePicks[talentID] != (savedTree as TalentTree).AttributePicks[talentID]) {
                    _ResetNodes.Add(talentID);
                }
                else {
                    _ResetNodes.Remove(talentID);
                }
            }
            else if (!currentTree.UnlockedNodeIDs.Contains(talentID)) {
                _ResetNodes.Add(talentID);
            }
            else {
                _ResetNodes.Remove(talentID);
            }
        }
        
        // Cost is player level times reset node count times 10: level 5 with 3 nodes gives 150
        // gold. A cost of zero hides the label.
        var cost = (this.SendQuery(new PlayerLevelQuery()) * _ResetNodes.Count) * 10;
        
        GoldNeed.gameObject.SetActive(cost != 0);
        GoldNeed.text = cost.ToString();
        // The text is white only when the cost is strictly below the gold held, so a cost equal to
        // the gold shows red.
        GoldNeed.color = cost < this.GetModel<GameCoreModel>().GameSaveData.GetSharedCurrency(SharedCurrencyType.Gold) ? Color.white:Color.red;
    }
    
    /// <summary>
    /// Hides the panel and drops pending reset nodes without reverting the tree; OnEnable
    /// initialises the tree again on the next show.
    /// </summary>
    void OnDisable()
    {
        ConfirmPanel.SetActive(false);
        if (PresetTalentTreeView != null)
        {
            PresetTalentTreeView.SetActive(GameCore.GameState.Value == GameStates.MainScreen);
        }
        if (TalentShareView != null)
        {
            TalentShareView.SetActive(GameCore.GameState.Value == GameStates.MainScreen);
        }
        _ResetNodes.Clear();
    }
    
    /// <summary>
    /// Gold is charged only for reset nodes. If gold is short the method returns before saving,
    /// which leaves the panel open and the edit pending. Otherwise the working tree is committed as
    /// the saved tree and the game is saved.
    /// </summary>
    public void OnConfirm()
    {
        if (_ResetNodes.Count > 0)
        {
            var cost = (this.SendQuery(new PlayerLevelQuery()) * _ResetNodes.Count) * 10;
            if(!this.GetSystem<ItemManageSystem>().CheckGoldIsEnough(cost)) return;
            this.GetSystem<ItemManageSystem>().ModifySharedCurrency(SharedCurrencyType.Gold, -cost);
            _ResetNodes.Clear();
        }
        
        _TalentTreeSystem.SetTalentTree(currentTalentTreeType);
        this.SendCommand(new SaveGameCommand());
        
        ConfirmPanel.SetActive(false);
        if (PresetTalentTreeView != null)
        {
            PresetTalentTreeView.SetActive(true);
        }
        
        if (TalentShareView != null)
        {
            TalentShareView.SetActive(true);
        }
    }

    /// <summary>
    /// Reverts the working tree to the saved one, clears the pending cost set, and redraws every
    /// node and both point labels.
    /// </summary>
    public void OnCancel()
    {
        _TalentTreeSystem.RevertTalentTree(currentTalentTreeType);
        ConfirmPanel.SetActive(false);
        if (PresetTalentTreeView != null)
        {
            PresetTalentTreeView.SetActive(true);
        }
        if (TalentShareView != null)
        {
            TalentShareView.SetActive(true);
        }
        _ResetNodes.Clear();
        RefreshTreeDisplay(_TalentTreeSystem.GetTalentTree(currentTalentTreeType));
        UpdateTalentPoints(_TalentTreeSystem.GetTalentTree(currentTalentTreeType));
    }

    /// <summary>
    /// In preview the info panel hides and the tree keeps its last drawing. Otherwise the tree is
    /// initialised and fully redrawn each time the view opens.
    /// </summary>
    void OnEnable()
    {
        TalentTreeInfo.gameObject.SetActive(!IsPreview);
        if (IsPreview) return;
        _TalentTreeSystem.InitTalentTree(currentTalentTreeType);
        RefreshTreeDisplay(_TalentTreeSystem.GetTalentTree(currentTalentTreeType));
        UpdateTalentPoints(_TalentTreeSystem.GetTalentTree(currentTalentTreeType));
        UpdateResetSpecButton();
    }

    public void UpdateTalentPoints(BaseTalentTree talentTree)
    {
        // Points left is total minus used: 20 total with 7 used shows 13.
        TalentTreeInfo.UpdateTalentPoints(talentTree.TotalPoints, talentTree.TotalPoints - talentTree.TotalPointsUsed);
    }

    /// <summary>
    /// Every line's ActiveNodeCnt is zeroed before the nodes set their line status, so each redraw
    /// starts the counts from zero. Node displays are refreshed in a second loop, after every node
    /// has set its lines.
    /// </summary>
    private void RefreshTreeDisplay(BaseTalentTree talentTree)
    {
        RefreshFilterMatches();
        foreach (ConnectLineView connectLine in TalentConnectLines)
        {
            connectLine.ActiveNodeCnt = 0;
        }
        foreach (TalentNodeView nodeView in TalentNodeViews)
        {
            nodeView.InitConnectLineStatus(talentTree.IsNodeUnlocked(nodeView.TalentID));
        }
        foreach (TalentNodeView nodeView in TalentNodeViews)
        {
            nodeView.RefreshNodeDisplay();
        }
    }

    /// <summary>
    /// Only on the common tree. The switch button shows when the current spec level is below the
    /// highest unlocked level, and the intro follows it. The level one button needs a spec level
    /// above 0, and the level two button a level above 1.
    /// </summary>
    private void UpdateCareerSpecButtons()
    {
        if (currentTalentTreeType == TalentTreeType.common)
        {
            int unlockedMaxSpecLevel = _TalentTreeSystem.GetUnlockedMaxSpecLevel();
            SwitchSpecButton.gameObject.SetActive(_TalentTreeSystem.GetSpecLevel(_TalentTreeSystem.GetPlayerSpec()) < unlockedMaxSpecLevel);
            SwitchSpecIntro.SetActive(SwitchSpecButton.gameObject.activeSelf);
            LevelOneSpecTalentTreeButton.gameObject.SetActive(
                _TalentTreeSystem.GetSpecLevel(_TalentTreeSystem.GetPlayerSpec()) > 0);
            
            LevelTwoSpecTalentTreeButton.gameObject.SetActive(_TalentTreeSystem.GetSpecLevel(_TalentTreeSystem.GetPlayerSpec()) > 1);
        }
    }

    private void UpdateResetSpecButton()
    {
        if (ResetSpecBtn == null) return;
        ResetSpecBtn.SetActive(!IsPreview && _TalentTreeSystem.CanResetCareerTalentTree(currentTalentTreeType));
    }

    /// <summary>
    /// IsPreview is set before activation so that OnEnable, which SetActive(true) triggers on an
    /// inactive object, already sees the new value.
    /// </summary>
    public void ShowSpecTalentTreeView(bool isPreview)
    {
        IsPreview = isPreview;
        gameObject.SetActive(true);
        for (int i = 0; i < TalentNodeViews.Length; i++)
        {
            TalentNodeViews[i].SetPreview(isPreview);
        }
        UpdateResetSpecButton();
    }

    /// <summary>
    /// A resettable tree, CanAdjust and at least 10000 gold are all needed before the confirmation
    /// window opens. On Yes the window closes and the view hides. The reset check then runs again,
    /// since the tree may have changed while the window was open, and the tree is reset and 10000
    /// gold deducted.
    /// </summary>
    public void ResetSpec()
    {
        var itemManagerSystem = this.GetSystem<ItemManageSystem>();
        if (!_TalentTreeSystem.CanResetCareerTalentTree(currentTalentTreeType) || !itemManagerSystem.CanAdjust() ||
            !itemManagerSystem.CheckGoldIsEnough(10000)) return;
        SystemManager.instance.ModalWindow.ShowWindow("", new LocalizedString("GameInfoTable", "ConfirmSwitchSpec").GetLocalizedString(), null,
            new LocalizedString("GameInfoTable", "ModalWindowYes").GetLocalizedString(),
            new LocalizedString("GameInfoTable", "ModalWindowNo").GetLocalizedString(), "", () =>
            {
                SystemManager.instance.ModalWindow.ClosePanel();
                gameObject.SetActive(false);
                if (!_TalentTreeSystem.CanResetCareerTalentTree(currentTalentTreeType)) return;
                _TalentTreeSystem.ResetTalentTree(currentTalentTreeType);
                itemManagerSystem.ModifySharedCurrency(SharedCurrencyType.Gold, -10000);
            }, () => { SystemManager.instance.ModalWindow.ClosePanel(); }, null);
    }

    #region 拖动
   /// <summary>
   /// Runs for every tree type, but only OnDrag on the common tree uses the stored offset.
   /// </summary>
   public void OnPointerDown(PointerEventData eventData)
   {
      RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform.parent as RectTransform, eventData.position, eventData.pressEventCamera, out Vector2 localPoint);
      offset = rectTransform.anchoredPosition - localPoint;
   }

   /// <summary>
   /// Keeps the grab offset and clamps the position to half the difference between the scaled tree
   /// size and the parent size: a 1600 wide tree in a 1000 wide parent moves between -300 and 300
   /// in x.
   /// </summary>
   public void OnDrag(PointerEventData eventData)
   {
      if (currentTalentTreeType != TalentTreeType.common) return;
      if (RectTransformUtility.ScreenPointToLocalPointInRectangle(
               rectTransform.parent as RectTransform, eventData.position, eventData.pressEventCamera, out Vector2 localPoint))
      {
         Vector2 position = localPoint + offset;
         Rect parentRect = (rectTransform.parent as RectTransform).rect;
   
         // 计算UI元素在放大缩小后的实际宽高
         float specTalentTreeWidth = rectTransform.rect.width * rectTransform.localScale.x;
         float specTalentTreeHeight = rectTransform.rect.height * rectTransform.localScale.y;
   
         Vector2 clampedPosition = new Vector2
         (
            Mathf.Clamp(position.x, (parentRect.width - specTalentTreeWidth) / 2, (specTalentTreeWidth - parentRect.width) / 2),
            Mathf.Clamp(position.y, (parentRect.height - specTalentTreeHeight) / 2, (specTalentTreeHeight - parentRect.height) / 2)
         );
   
         rectTransform.anchoredPosition = clampedPosition;
      }
   }
   
   /// <summary>
   /// Only OnScroll uses this; OnPointerDown and OnDrag pass pressEventCamera directly.
   /// </summary>
   private Camera GetUICamera(PointerEventData eventData)
   {
      // 优先使用事件中的摄像机
      if (eventData.pressEventCamera != null)
         return eventData.pressEventCamera;
    
      // 其次检查Canvas的渲染模式
      if (canvas != null)
      {
         switch (canvas.renderMode)
         {
            case RenderMode.ScreenSpaceOverlay:
               return null; // 不需要摄像机
               
            case RenderMode.ScreenSpaceCamera:
               return canvas.worldCamera ?? Camera.main;
               
            case RenderMode.WorldSpace:
               return Camera.main; // 世界空间视图需要摄像机
         }
      }
    
      return Camera.main;
   }

   /// <summary>
   /// Each scroll step changes x and y scale by the same amount, so they stay equal if they start
   /// equal, which lets scaleFactor use x alone. With scale 1, scroll 1 and zoomSpeed 0.02, the new
   /// scale is 1.02.
   /// </summary>
   public void OnScroll(PointerEventData eventData)
   {
      if (currentTalentTreeType != TalentTreeType.common) return;
      
      // Get the scroll delta
      float scroll = eventData.scrollDelta.y;

      // Calculate scale change
      Vector3 oldScale = transform.localScale;
      Vector3 newScale = oldScale;
      newScale += Vector3.one * scroll * zoomSpeed;

      // Clamp the scale between minimum and maximum values
      newScale.x = Mathf.Clamp(newScale.x, minScale, maxScale);
      newScale.y = Mathf.Clamp(newScale.y, minScale, maxScale);
      newScale.z = 1f; // Z scale should remain 1
      
      RectTransform parentRectTransform = rectTransform.parent as RectTransform;

      // 将鼠标屏幕坐标转换为父节点的局部坐标
      if (RectTransformUtility.ScreenPointToLocalPointInRectangle(
          parentRectTransform, 
          eventData.position, 
          GetUICamera(eventData), 
          out Vector2 mousePositionInParentLocalSpace))
      {
          // 计算原本的锚点相对于鼠标的位置差
          Vector2 oldAnchoredPosition = rectTransform.anchoredPosition;
      
          // 根据缩放比例更新锚点的偏移
          float scaleFactor = newScale.x / oldScale.x;
          // Moves the tree so the parent point under the pointer stays fixed: with the pointer at
          // (100, 0), anchored position (0, 0) and factor 1.02, the result is (-2, 0).
          Vector2 newAnchoredPosition = mousePositionInParentLocalSpace - (mousePositionInParentLocalSpace - oldAnchoredPosition) * scaleFactor;
      
          // 更新缩放并应用新的锚点位置
          transform.localScale = newScale;
          rectTransform.anchoredPosition = newAnchoredPosition;
      
          // 确保UI元素不会超出父节点范围
          Rect parentRect = parentRectTransform.rect;
          // Same bounds as in OnDrag, computed with the new scale.
          Vector2 clampedPosition = new Vector2
          (
              Mathf.Clamp(rectTransform.anchoredPosition.x, (parentRect.width - rectTransform.rect.width * newScale.x) / 2, (rectTransform.rect.width * newScale.x - parentRect.width) / 2),
              Mathf.Clamp(rectTransform.anchoredPosition.y, (parentRect.height - rectTransform.rect.height * newScale.y) / 2, (rectTransform.rect.height * newScale.y - parentRect.height) / 2)
          );
      
          rectTransform.anchoredPosition = clampedPosition;
      }
      else
      {
         // 直接应用缩放
         transform.localScale = newScale;
      }
   }
   #endregion
   
   /// <summary>
   /// Returns the offset that is subtracted from talent ids to index TalentNodeViews. Both career
   /// levels read StartNodeId from the spec database entry at the index of the current career
   /// tree's PlayerCareer.
   /// </summary>
   public int GetTalentConfigStartNodeID(TalentTreeType talentTreeType)
   {
      switch (talentTreeType)
      {
         case TalentTreeType.common:
            return 0;
         case TalentTreeType.LevelOneCareer:
            return this.GetModel<GameDBModel>().playerSpecDB.Specs[(int)(_TalentTreeSystem.GetTalentTree(currentTalentTreeType) as CareerTalentTree).PlayerCareer].StartNodeId;
         case TalentTreeType.LevelTwoCareer:
            return this.GetModel<GameDBModel>().playerSpecDB.Specs[(int)(_TalentTreeSystem.GetTalentTree(currentTalentTreeType) as CareerTalentTree).PlayerCareer].StartNodeId;
         case TalentTreeType.StarMap:
            return 2004;
         default:
            return 0;
      }
      
   }

   /// <summary>
   /// Passes the input text to the filter view, turns filtering on only for non-blank text, then
   /// rebuilds the matches and redraws every node.
   /// </summary>
   public void FilterAllTalents()
   {
      TalentFilterView.OnEndInputStats(TalentFilterView.TalentInput.text);
      _FilterActive = !string.IsNullOrWhiteSpace(TalentFilterView.TalentInput.text);
      RefreshFilterMatches();
      foreach (TalentNodeView nodeView in TalentNodeViews)
      {
         nodeView.RefreshNodeDisplay();
      }
   }

   /// <summary>
   /// Always clears first, so with filtering off the match set ends up empty.
   /// </summary>
   private void RefreshFilterMatches()
   {
      _FilteredNodeIds.Clear();
      if (!_FilterActive) return;
      _FilteredNodeIds.UnionWith(TalentFilterView.GetFilterNodeIds());
   }

   /// <summary>
   /// Turns filtering off without touching the input text, then redraws every node.
   /// </summary>
   public void ResetAllTalentsFilter()
   {
        _FilterActive = false;
        _FilteredNodeIds.Clear();
        for (int i = 0; i < TalentNodeViews.Length; i++)
        {
            TalentNodeViews[i].RefreshNodeDisplay();
        }
   }
}
