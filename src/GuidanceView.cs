/*
 * Drives an on-screen guided-lesson overlay that points the player at the controls needed for each
 * guidance topic. A lesson starts explicitly through OpenHelp or Begin, or automatically from the
 * throttled Update loop. Begin opens the topic's panel, and RefreshLesson then works out the
 * current step, a source and a target RectTransform, and passes them to Show for the card,
 * highlight and pointer. GuidanceCompletedEvent moves a running lesson into a timed result state,
 * and FinishFeedback ends it and may chain straight into PetEquip. The flags _topic, _running,
 * _result, _collapsed and _automatic are shared by every path, and End clears them together.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using QFramework;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Awake keeps only one instance alive, and IController gives the methods below access to the
/// GameCore models, systems and events.
/// </summary>
public class GuidanceView : MonoBehaviour, IController
{
    public GameObject Card; public TextMeshProUGUI TitleText, BodyText, StepText; public Button GoButton, CloseButton, CollapseButton;
    /// <summary>
    /// When Pointer is assigned, it decides target visibility and draws the focus, and LateUpdate's
    /// own highlight placement is skipped.
    /// </summary>
    public GameObject OpenButtonRoot; public Button OpenButton; public RectTransform Highlight; public Canvas OverlayCanvas; public RectTransform DefaultDock, ModeDock; public GuidancePointer Pointer;
    /// <summary>
    /// _source is passed to Pointer.Focus together with the target. _firstStepButton is the button
    /// whose click ends a single-step first-step hint. _warehouseItem holds the item picked for
    /// WarehouseStore so its arrival in the repository can be detected.
    /// </summary>
    private RectTransform _source; private Button _firstStepButton; private Item _warehouseItem;
    /// <summary>
    /// Panels on which a lesson has already been offered or shown. Update drops panels that are no
    /// longer visible, so closing and reopening a panel allows offers there again.
    /// </summary>
    private readonly HashSet<UIPanelType> _offeredPanels = new HashSet<UIPanelType>();
    /// <summary>
    /// _running means a lesson is active, _result means completion feedback is on screen, and
    /// _automatic marks a lesson started by an auto offer. _visitedPanel means the lesson's panel
    /// has been seen, so closing that panel ends the lesson.
    /// </summary>
    private GuidanceTopic? _topic; private bool _running, _result, _collapsed, _automatic, _visitedPanel;
    /// <summary>
    /// Update compares _observedHero and _observedMission with the live hero and mission to detect
    /// a hero switch or a mission change.
    /// </summary>
    private GuidanceAnchor[] _anchors = System.Array.Empty<GuidanceAnchor>(); private HeroSaveData _observedHero; private MissionEnum? _observedMission;
    /// <summary>
    /// All timers use unscaled time, so they keep running while timeScale is zero. _corners is a
    /// reused buffer for LateUpdate.
    /// </summary>
    private float _nextRefresh, _resultUntil, _nextOffer, _lastRefresh; private RectTransform _target; private readonly Vector3[] _corners = new Vector3[4];
    public static GuidanceView Instance { get; private set; }
    public IArchitecture GetArchitecture() => GameCore.Interface;
    public static bool ReplacesLegacy => GuidanceSettings.Current != null && GuidanceSettings.Current.ReplaceLegacyTutorials;
    /// <summary>
    /// A null or empty key gives an empty string. Any other key is looked up synchronously in the
    /// GameInfoTable localization table.
    /// </summary>
    public static string Text(string key) => string.IsNullOrEmpty(key)?"":new UnityEngine.Localization.LocalizedString("GameInfoTable", key).GetLocalizedString();
    private void Awake(){if(Instance!=null&&Instance!=this){Destroy(gameObject);return;}Instance=this;}
    private void Start()
    {
        Card.SetActive(false); Highlight.gameObject.SetActive(false); OpenButtonRoot.SetActive(false);
        // The Go button starts whatever topic is currently held, which is the invitation drawn at
        // the end of Update.
        GoButton.onClick.AddListener(()=>{if(_topic.HasValue)Begin(_topic.Value);});
        CloseButton.onClick.AddListener(Dismiss);
        // Collapsing hides the card but keeps the lesson state, so Update then shows
        // OpenButtonRoot instead.
        CollapseButton.onClick.AddListener(()=>{_collapsed=true;Card.SetActive(false);Highlight.gameObject.SetActive(false);});
        // Reopening resets _nextOffer, so an automatic offer may appear on the next refresh.
        OpenButton.onClick.AddListener(()=>{_collapsed=false;_nextOffer=0;});
        SceneManager.sceneLoaded+=OnSceneLoaded;
        CacheAnchors();
        this.RegisterEvent<GuidanceCompletedEvent>(OnCompleted).UnRegisterWhenGameObjectDestroyed(gameObject);
        this.RegisterEvent<InventorySlotModifyEvent>(OnInventoryChanged).UnRegisterWhenGameObjectDestroyed(gameObject);
        // Using any potion counts as completing the PotionUse topic.
        this.RegisterEvent<UsePotionEvent>(_=>GuidanceProgressStore.Complete(GuidanceTopic.PotionUse)).UnRegisterWhenGameObjectDestroyed(gameObject);
    }
    /// <summary>
    /// sceneLoaded is a static event and must be unsubscribed here, or it would keep calling into a
    /// destroyed view.
    /// </summary>
    private void OnDestroy(){UnbindFirstStepButton();SceneManager.sceneLoaded-=OnSceneLoaded;if(Instance==this)Instance=null;}
    /// <summary>
    /// Anchors from the old scene are gone, so the lesson ends, the offered panels are forgotten
    /// and the anchors are gathered again.
    /// </summary>
    private void OnSceneLoaded(Scene scene, LoadSceneMode mode){End();_offeredPanels.Clear();CacheAnchors();}
    /// <summary>
    /// Inactive anchors are included so panels opened later can still be resolved. Anchor filters
    /// by activeInHierarchy when it looks one up.
    /// </summary>
    private void CacheAnchors()=>_anchors=FindObjectsByType<GuidanceAnchor>(FindObjectsInactive.Include,FindObjectsSortMode.None);
    /// <summary>
    /// Returns the first active anchor with the key. It returns null if there is none or if the
    /// anchor's transform is not a RectTransform.
    /// </summary>
    private RectTransform Anchor(string key)=>_anchors.FirstOrDefault(a=>a!=null&&a.Key==key&&a.gameObject.activeInHierarchy)?.transform as RectTransform;
    private UIFunctionPanel FindPanel(UIPanelType type)=>FindObjectsByType<UIFunctionPanel>(FindObjectsInactive.Include,FindObjectsSortMode.None).FirstOrDefault(p=>p.PanelType==type);
    /// <summary>
    /// Visibility comes from PlayerModel.ActivePanelSet, not from GameObject state.
    /// </summary>
    private bool VisiblePanel(UIPanelType type)=>this.GetModel<PlayerModel>().ActivePanelSet.Contains(type);
    public void OpenHelp(GuidanceTopic topic)
    {
        if(!GuidanceRules.MissionAllows(topic,GuidanceRules.Hero?.CurrentMission?.MissionEnum))return;
        var panelHint=FindObjectsByType<GuidancePanelHint>(FindObjectsSortMode.None).FirstOrDefault(h=>h.Topics.Contains(topic));
        // If an open panel hint lists this topic, its lesson list is shown instead of starting the
        // lesson directly.
        if(panelHint!=null){End();panelHint.OpenLessons();return;}Begin(topic);
    }
    public void SuspendForHelp()=>End();
    public void Begin(GuidanceTopic topic)
    {
        // Nothing starts without settings, interactive lessons, a lesson entry for the topic, a
        // hero and mission permission.
        var settings=GuidanceSettings.Current;if(settings==null||!settings.InteractiveLessons||settings.Find(topic)==null||GuidanceRules.Hero==null)return;if(!GuidanceRules.MissionAllows(topic,GuidanceRules.Hero.CurrentMission?.MissionEnum))return;
        // Battle topics may start in any game state, while every other topic needs the main
        // screen.
        bool battle=topic==GuidanceTopic.BattleClick||topic==GuidanceTopic.PotionUse;
        if(!battle && GameCore.GameState.Value!=GameStates.MainScreen)return;
        UnbindFirstStepButton();
        // _automatic is reset here, and the automatic callers set it again right after Begin
        // returns.
        _topic=topic;_running=true;_result=false;_collapsed=false;_visitedPanel=false;_automatic=false;_warehouseItem=null;
        // First-step topics do not open their panel. They only record it as offered and note
        // whether it is already visible.
        if(GuidanceRules.IsFirstStep(topic))
        {
            _offeredPanels.Add(GuidanceRules.Panel(topic));_visitedPanel=VisiblePanel(GuidanceRules.Panel(topic));RefreshLesson();
            return;
        }
        // A locked topic still runs, but RefreshLesson shows the Guide_Locked text instead of
        // steps.
        if(!GuidanceRules.Unlocked(topic)){RefreshLesson();return;}
        if(!battle)
        {
            _offeredPanels.Add(GuidanceRules.Panel(topic));
            var panel=FindPanel(GuidanceRules.Panel(topic));
            // A topic whose panel cannot be found ends at once.
            if(panel==null){End();return;}
            panel.gameObject.SetActive(true);
            if(GuidanceRules.IsMode(topic))StartCoroutine(SelectModeAfterStart(panel,topic));
            // The inventory is opened next to every panel except RaidEnter.
            if(GuidanceRules.Panel(topic)!=UIPanelType.RaidEnter)FindPanel(UIPanelType.Inventory)?.gameObject.SetActive(true);
            if(GuidanceRules.IsCraft(topic))
            {
                var craft=panel.GetComponent<CraftView>();
                // Craft topics force the first craft mode toggle, index 0, on.
                if(craft!=null){craft.CraftModeToggles[0].GetComponent<Toggle>().isOn=true;craft.SwitchMode(0);}
            }
            _visitedPanel=true;
        }
        // Anchors are gathered again after the panels were switched on, then the first step is
        // drawn.
        CacheAnchors();RefreshLesson();
    }
    private IEnumerator SelectModeAfterStart(UIFunctionPanel panel, GuidanceTopic topic)
    {
        // Waits one frame so the freshly activated panel can initialise before its mode is
        // changed.
        yield return null;
        // Stops if the lesson ended, the topic changed or the panel closed during that frame.
        if(panel==null||!_running||_topic!=topic||!panel.gameObject.activeInHierarchy)yield break;
        var controller=panel.GetComponent<RaidEnterController>();
        // Scans challenge types 0 to 6 and selects the first whose topic matches and that the hero
        // has unlocked. If none qualifies, no mode is selected.
        for(int type=0;controller!=null&&type<7;type++)
            if(GuidanceRules.FromChallenge((ChallengeType)type)==topic&&GuidanceRules.Hero.UnlockedChallengeTypes[type])
            {
                var toggle=controller.ModeToggles[type].GetComponent<Toggle>();
                if(toggle!=null)toggle.isOn=true;
                controller.OnModeButtonClicked(type);break;
            }
    }
    /// <summary>
    /// A dismissal is stored only if the lesson had not already finished, and the next automatic
    /// offer waits 30 seconds.
    /// </summary>
    public void Dismiss(){if(_topic.HasValue&&!_result)GuidanceProgressStore.Get()?.Dismiss(_topic.Value);End();_nextOffer=Time.unscaledTime+30;}
    /// <summary>
    /// End leaves _nextOffer alone, so each caller sets its own cooldown. UI references are
    /// null-checked.
    /// </summary>
    private void End(){UnbindFirstStepButton();_topic=null;_running=false;_result=false;_target=null;_automatic=false;_collapsed=false;_warehouseItem=null;if(OpenButtonRoot!=null)OpenButtonRoot.SetActive(false);if(Card!=null)Card.SetActive(false);if(Highlight!=null)Highlight.gameObject.SetActive(false);if(Pointer!=null)Pointer.Focus(null,null);}
    /// <summary>
    /// Removing the listener keeps an old button from ending a later lesson.
    /// </summary>
    private void UnbindFirstStepButton(){if(_firstStepButton!=null)_firstStepButton.onClick.RemoveListener(FinishFirstStepHint);_firstStepButton=null;}
    /// <summary>
    /// Clicking the highlighted button of a single-step hint ends the hint without marking it
    /// complete, and the next offer waits 8 seconds.
    /// </summary>
    private void FinishFirstStepHint(){if(!_running)return;End();_nextOffer=Time.unscaledTime+8;}

    private void Update()
    {
        if(Time.unscaledTime<_nextRefresh)return;
        // Runs at most every 0.3 seconds. elapsed is the time since the previous run and is used
        // to extend the result timer while the overlay is hidden.
        float elapsed=Time.unscaledTime-_lastRefresh;_lastRefresh=Time.unscaledTime;_nextRefresh=Time.unscaledTime+0.3f;
        var settings=GuidanceSettings.Current;
        _offeredPanels.RemoveWhere(p=>!VisiblePanel(p));
        bool gameplay=GuidanceRules.Hero!=null&&(GameCore.GameState.Value==GameStates.MainScreen||GameCore.GameState.Value==GameStates.Battle);
        // When the hero changes, topics the save data already satisfies are marked complete so
        // they are not offered. For example, any cast-sequence entry of 0 or more completes
        // SkillEquip.
        if(gameplay&&_observedHero!=GuidanceRules.Hero){End();_offeredPanels.Clear();_observedHero=GuidanceRules.Hero;_observedMission=null;var store=GuidanceProgressStore.Get();
            if(_observedHero.SkillCastSequence.Any(i=>i>=0))store.Complete(GuidanceTopic.SkillEquip);
            if(_observedHero.ActiveSoulSkills.Any(SoulReady))store.Complete(GuidanceTopic.SoulSkill);
            if(_observedHero.PetDeployInventory.Slots.Any(s=>s.IsAvaliable&&s.Item is Pet))store.Complete(GuidanceTopic.PetEquip);
            foreach(GuidanceTopic topic in System.Enum.GetValues(typeof(GuidanceTopic)))
                if(GuidanceRules.IsFirstStep(topic)&&GuidanceFirstSteps.KnownCompleted(topic))store.Complete(topic);
        }
        MissionEnum? mission=gameplay?GuidanceRules.Hero.CurrentMission?.MissionEnum:null;
        // After a mission change, topics the new mission allows but the old one did not have their
        // panel removed from the offered set, and the cooldown is cleared so they can be offered
        // at once. After a hero change the old mission is null.
        if(gameplay&&mission!=_observedMission){foreach(GuidanceTopic topic in System.Enum.GetValues(typeof(GuidanceTopic)))if(!GuidanceRules.MissionAllows(topic,_observedMission)&&GuidanceRules.MissionAllows(topic,mission)){_offeredPanels.Remove(GuidanceRules.Panel(topic));_nextOffer=0;}_observedMission=mission;}
        bool modal=SystemManager.instance!=null&&SystemManager.instance.ModalWindow!=null&&SystemManager.instance.ModalWindow.gameObject.activeInHierarchy;
        bool support=SupportGemView.Instance!=null&&SupportGemView.Instance.gameObject.activeInHierarchy;
        // Outside gameplay, or while a modal, the support gem view or the skill pick panel is up,
        // everything is hidden.
        if(settings==null||!gameplay||modal||support||VisiblePanel(UIPanelType.SkillPick))
        {
            // The result deadline moves by the hidden time, so the feedback counts only visible
            // seconds. For example, 0.9 s hidden pushes _resultUntil back 0.9 s.
            if(_result)_resultUntil+=elapsed;
            Card.SetActive(false);Highlight.gameObject.SetActive(false);OpenButtonRoot.SetActive(false);return;
        }
        if(_topic.HasValue&&settings.Find(_topic.Value)==null)End();
        if(_topic.HasValue&&!GuidanceRules.MissionAllows(_topic.Value,mission))End();
        if(_running&&!settings.InteractiveLessons)End();
        // Closing the panel the lesson lives in ends it, with an 8 second cooldown.
        if(_topic.HasValue&&_visitedPanel&&!VisiblePanel(GuidanceRules.Panel(_topic.Value))){End();_nextOffer=Time.unscaledTime+8;return;}
        OpenButtonRoot.SetActive(_collapsed&&(settings.ObjectivePrompts||_running));
        if(_collapsed)return;
        if(_result)
        {
            // The result card stays until _resultUntil, or ends at once if result feedback is off.
            if(!settings.ResultFeedback||Time.unscaledTime>=_resultUntil){FinishFeedback();return;}
            Card.SetActive(true);return;
        }
        // Never interrupt an explicitly opened lesson with a different automatic prompt.
        if(settings.ObjectivePrompts&&settings.InteractiveLessons&&(!_running||_automatic)&&!FindObjectsByType<GuidancePanelHint>(FindObjectsSortMode.None).Any(h=>h.LessonsRoot!=null&&h.LessonsRoot.activeSelf))
        {
            // The first lesson tied to the current mission that can be auto-offered replaces an
            // idle state or an automatic lesson that is not for the current mission.
            var next=settings.Lessons.FirstOrDefault(l=>GuidanceRules.IsCurrentMission(l.Topic,mission)&&CanAutoOffer(l));if(next!=null&& (!_running||!GuidanceRules.IsCurrentMission(_topic.Value,mission))){Begin(next.Topic);_automatic=true;return;}
        }
        if(_running){RefreshLesson();return;}
        if(!settings.ObjectivePrompts||!settings.InteractiveLessons){End();return;}
        // A held invitation is dropped once its topic is no longer eligible or should no longer be
        // offered.
        if(_topic.HasValue&&(!GuidanceRules.Eligible(_topic.Value)||!GuidanceProgressStore.Get().ShouldOffer(_topic.Value)))End();
        // After the cooldown, the first lesson in settings order that can be auto-offered starts,
        // unless a hint's lesson list is open.
        if(!_topic.HasValue&&Time.unscaledTime>=_nextOffer)foreach(var lesson in settings.Lessons){if(!CanAutoOffer(lesson))continue;
            if(FindObjectsByType<GuidancePanelHint>(FindObjectsSortMode.None).Any(h=>h.LessonsRoot!=null&&h.LessonsRoot.activeSelf))continue;
            Begin(lesson.Topic);_automatic=true;return;}
        if(!_topic.HasValue){Card.SetActive(false);return;}
        // A topic held without running is drawn as an invitation with the Go button shown.
        Show(settings.Find(_topic.Value).TitleKey,Text("Guide_Invitation"),"",null,true);
    }
    private bool CanAutoOffer(GuidanceLesson lesson)
    {
        // Mode topics are offered only for the current mission, battle topics need no panel, and
        // the rest are decided by AutoPanelAllows. A discovery topic counts as already offered if
        // any visible panel is in the offered set.
        if(!lesson.Enabled||!GuidanceProgressStore.Get().ShouldOffer(lesson.Topic)||!GuidanceRules.Eligible(lesson.Topic))return false;
        if(GuidanceRules.IsMode(lesson.Topic)){var nextMission=GuidanceRules.Hero.CurrentMission?.MissionEnum;if(!GuidanceRules.IsCurrentMission(lesson.Topic,nextMission))return false;}
        if(lesson.Topic==GuidanceTopic.BattleClick||lesson.Topic==GuidanceTopic.PotionUse)return true;
        var panelType=GuidanceRules.Panel(lesson.Topic);var mission=GuidanceRules.Hero.CurrentMission?.MissionEnum;
        return GuidanceRules.AutoPanelAllows(lesson.Topic,mission,VisiblePanel(panelType),VisiblePanel(UIPanelType.Inventory),_offeredPanels.Contains(panelType)||(GuidanceRules.IsDiscovery(lesson.Topic)&&this.GetModel<PlayerModel>().ActivePanelSet.Any(p=>_offeredPanels.Contains(p))));
    }
    /// <summary>
    /// The card is hidden when the pointer reports the target invisible, and shown when there is no
    /// target. A running lesson with a visible target is marked shown, and every visible panel
    /// joins the offered set.
    /// </summary>
    private void Show(string title,string body,string step,RectTransform target,bool go){TitleText.text=Text(title);BodyText.text=body;StepText.text=step;bool visible=target==null||Pointer==null||Pointer.Visible(target);GoButton.gameObject.SetActive(go);Card.SetActive(visible);_target=target;Highlight.gameObject.SetActive(target!=null);if(Pointer!=null)Pointer.Focus(_source,target);if(_running&&_topic.HasValue&&target!=null&&(Pointer==null||Pointer.Visible(target))){GuidanceProgressStore.Get()?.MarkShown(_topic.Value);_offeredPanels.UnionWith(this.GetModel<PlayerModel>().ActivePanelSet);} }
    private void RefreshLesson()
    {
        // First-step topics are handled by GuidanceFirstSteps, and every other topic works out its
        // step, anchor key and an optional blocker below.
        if(!_topic.HasValue)return;var topic=_topic.Value;var lesson=GuidanceSettings.Current.Find(topic);if(lesson==null){End();return;}
        if(GuidanceRules.IsFirstStep(topic))
        {
            if(VisiblePanel(GuidanceRules.Panel(topic)))_visitedPanel=true;
            // WarehouseStore completes once the remembered item sits in repository inventory 0.
            if(topic==GuidanceTopic.WarehouseStore && _warehouseItem!=null && this.GetSystem<ItemManageSystem>().GetInventory(InventoryType.Repository,0).Slots.Any(s=>s.Item==_warehouseItem)){GuidanceProgressStore.Complete(topic);return;}
            if(GuidanceFirstSteps.KnownCompleted(topic))
            {
                GuidanceProgressStore.Complete(topic);
                return;
            }
            // With no target, the hint goes silent if its panel is still open after being visited.
            // Otherwise it ends with an 8 second cooldown.
            if(!GuidanceFirstSteps.TryTarget(topic,out _source,out RectTransform firstTarget,out int firstStep))
            {
                UnbindFirstStepButton();
                if(_visitedPanel&&VisiblePanel(GuidanceRules.Panel(topic)))
                {
                    Card.SetActive(false);
                    Highlight.gameObject.SetActive(false);
                    if(Pointer!=null)Pointer.Focus(null,null);
                }
                else
                {
                    End();
                    _nextOffer=Time.unscaledTime+8f;
                }
                return;
            }
            if(topic==GuidanceTopic.WarehouseStore && _source!=null){var view=_source.GetComponentInParent<InventorySlotView>();_warehouseItem=view!=null?view.GetInventorySlotInfo(view)?.Item:null;}
            // The step index is clamped into StepKeys. For example, step 5 with 3 keys uses key
            // index 2.
            Show(lesson.TitleKey,Text(lesson.StepKeys[Mathf.Clamp(firstStep,0,lesson.StepKeys.Length-1)]),"",firstTarget,false);
            // Only single-key lessons bind the target's button. Rebinding happens only when the
            // button changes, so no listener is added twice.
            var firstButton=lesson.StepKeys.Length==1?firstTarget.GetComponent<Button>():null;
            if(firstButton!=_firstStepButton)
            {
                UnbindFirstStepButton();
                _firstStepButton=firstButton;
                if(firstButton!=null)firstButton.onClick.AddListener(FinishFirstStepHint);
            }
            return;
        }
        if(!GuidanceRules.Unlocked(topic)){Show(lesson.TitleKey,Text("Guide_Locked"),"",null,false);return;}
        // key names the anchor to point at, and a blocker is a text key shown in place of the step
        // text.
        var hero=GuidanceRules.Hero;_source=null;int step=0;string key="";string blocker=null;
        if(GuidanceRules.IsCraft(topic))
        {
            var model=this.GetModel<PlayerModel>();var items=this.GetSystem<ItemManageSystem>();var craftSystem=this.GetSystem<CraftSystem>();var c=model.CraftInfo;
            // The current craft item is read from the CraftInfo slot index. It is null when the
            // index is outside the inventory.
            var inventory=items.GetInventory(c.craftItemInventoryType,0);var current=c.ItemSlotIndex>=0&&c.ItemSlotIndex<inventory.Slots.Length?inventory.Slots[c.ItemSlotIndex].Item:null;key="craft.item";
            if(GuidanceRules.FindCraftItem(topic,false)==null)blocker="Guide_MissingItem";
            else if(c.CurrentCraftMode!=CraftMode.Polish){blocker="Guide_SwitchPolish";key="craft.mode";}
            else if(GuidanceRules.Matches(current,topic)){
                step=1;key="craft.material";
                if(c.CraftMaterialId>=0&&craftSystem.CanContinueUseMaterial(current))
                {
                    step=2;key="craft.polish";
                    // With no CraftView the price is int.MaxValue, so the missing-gold blocker
                    // appears.
                    var craftView=FindPanel(UIPanelType.BlackSmith)?.GetComponent<CraftView>();var price=craftView!=null?craftView.CurrentCraftPrice:int.MaxValue;
                    if(this.GetModel<GameCoreModel>().GameSaveData.GetSharedCurrency(SharedCurrencyType.Gold)<price)blocker="Guide_MissingGold";
                }
                else if(GuidanceRules.FindCraftItem(topic,true)==null)blocker="Guide_MissingMaterial";
            }
        }
        else switch(topic)
        {
            case GuidanceTopic.SkillEquip:
                // Step 2 if the hero has a skill, 1 if the inventory holds a skill stone with a
                // skill, and 0 otherwise.
                step=GuidanceRules.HasSkill(hero,false)?2:(hero.Inventory.Slots.Any(s=>s.Item is SkillStone st&&st.ItemID==ItemDB.SkillStone&&st.skill.SkillID>=0)?1:0);key=step==0?"inventory.items":step==1?"skill.inventory":"skill.cast";break;
            case GuidanceTopic.SupportGem:
                step=GuidanceRules.HasCompatibleSupport(hero)?1:0;key=step==0?"inventory.items":"skill.support";
                // At step 0 the blocker appears when the inventory has no SupportGem with a
                // negative SupportGemID.
                if(step==0&&!hero.Inventory.Slots.Any(s=>s.Item is SupportGem g&&g.SupportGemID<0))blocker="Guide_SupportRequirements";break;
            case GuidanceTopic.SoulSkill:
                var soul=hero.SkillInventory.Slots.Select(s=>s.Item as SkillStone).FirstOrDefault(s=>s!=null&&s.ItemID==ItemDB.SoulStone&&s.skill.SkillID>=0);
                // Step 0 or 1 depends on whether a soul stone with a skill is in the inventory. An
                // equipped one gives step 2 while its needed auto-cast skill is missing, and step
                // 3 otherwise.
                step=soul==null?(hero.Inventory.Slots.Any(s=>s.Item is SkillStone st&&st.ItemID==ItemDB.SoulStone&&st.skill.SkillID>=0)?1:0):(this.GetSystem<SkillSystem>().GetSkillConfig(soul.skill.SkillID).IsNeedToInsertAutoSkill&&soul.skill.AutoCastSkill==null?2:3);key=step==0?"inventory.items":step==1?"skill.inventory":"skill.soul";break;
            // A negative PetIndexs entry is an empty fusion slot, so the step counts filled slots.
            // An item in merged egg slot 0 shows the result blocker.
            case GuidanceTopic.PetEquip:key="pet.deploy";break;case GuidanceTopic.PetPosition:key="pet.position";break;case GuidanceTopic.PetFusion:{var shop=this.GetModel<PlayerModel>().PetShopInfo.PetIndexs;step=shop[0]<0?0:(shop[1]<0?1:2);key=step==0?"fusion.first":step==1?"fusion.second":"fusion.confirm";if(this.GetSystem<ItemManageSystem>().GetInventory(InventoryType.MergedEgg,0).Slots[0].Item!= null)blocker="Guide_PetFusion_Result";break;}
            // Other topics use "mode." plus the enum name as their anchor key.
            case GuidanceTopic.BattleClick:key="battle.click";break;case GuidanceTopic.PotionUse:key="battle.potion";if(!GuidanceRules.Eligible(topic))blocker="Guide_PotionUnavailable";break;default:key="mode."+topic;break;
        }
        step=Mathf.Clamp(step,0,lesson.StepKeys.Length-1);RectTransform target=Anchor(key);
        if(GuidanceRules.IsCraft(topic)&&step==0&&blocker==null)
        {
            // Craft step 0 points at a visible matching item in the repository, potion or
            // equipment inventories. OrderBy puts repository slots first.
            var itemView=FindObjectsByType<InventorySlotView>(FindObjectsSortMode.None).Where(v=>v.Parent!=null&&(v.Parent.InventoryType==InventoryType.Repository||v.Parent.InventoryType==InventoryType.Potion||v.Parent.InventoryType==InventoryType.Equipment)&&GuidanceRules.Matches(v.GetInventorySlotInfo(v)?.Item,topic)&&(Pointer==null||Pointer.Visible(v.ItemDisplay.rectTransform))).OrderBy(v=>v.Parent.InventoryType==InventoryType.Repository?0:1).FirstOrDefault();
            if(itemView!=null)_source=itemView.ItemDisplay.rectTransform;
        }
        if(topic==GuidanceTopic.SkillEquip&&step==2)
        {var slots=FindObjectsByType<SkillSlotView>(FindObjectsSortMode.None);var skill=slots.FirstOrDefault(s=>s.ViewType==SkillViewType.SkillPanel&&s.GetSkillInstanceInSlot()!=null&&s.GetSkillInstanceInSlot().SkillID>=0&&s.GetSkillInstanceInSlot().SkillType!=SkillType.SoulSkill&&!s.GetSkillInstanceInSlot().IsLocked&&(Pointer==null||Pointer.Visible(s.SkillIcon.rectTransform)));var cast=slots.FirstOrDefault(s=>s.ViewType==SkillViewType.CastSeq&&(s.GetSkillInstanceInSlot()==null||s.GetSkillInstanceInSlot().SkillID<0));if(skill!=null)_source=skill.SkillIcon.rectTransform;if(cast!=null)target=cast.transform as RectTransform;}
        if(topic==GuidanceTopic.SoulSkill&&step>=2)
        {var skill=FindObjectsByType<SkillSlotView>(FindObjectsSortMode.None).FirstOrDefault(s=>{if(s.ViewType!=SkillViewType.SkillPanel||s.SlotIdx<0||s.SlotIdx>=hero.SkillInventory.Slots.Length)return false;if(!(hero.SkillInventory.Slots[s.SlotIdx].Item is SkillStone st)||st.ItemID!=ItemDB.SoulStone)return false;return st.skill.SkillID>=0;});
            // At step 2 the auto-cast slot is preferred, then the soul active toggle, then the
            // slot itself.
            if(skill!=null)target=(step==2&&skill.AutoCastSkillSlot!=null?skill.AutoCastSkillSlot.transform:skill.SoulActiveToggle!=null?skill.SoulActiveToggle.transform:skill.transform) as RectTransform;}
        if(topic==GuidanceTopic.SupportGem&&step==1)
        {int wanted=GuidanceRules.CompatibleSupportIndex(hero,null);var supportView=FindObjectsByType<InventoryView>(FindObjectsSortMode.None).FirstOrDefault(v=>v.InventoryType==InventoryType.SupportGem&&v.CurrentInventoryIdx==wanted);
            // Targets the first free visible slot of the wanted stone's support gem view, or no
            // target if it has none.
            if(supportView!=null){var empty=supportView.GetComponentsInChildren<InventorySlotView>().FirstOrDefault(v=>{var slot=v.GetInventorySlotInfo(v);return slot!=null&&slot.IsAvaliable&&slot.Item==null&&(Pointer==null||Pointer.Visible(v.transform as RectTransform));});target=empty!=null?empty.transform as RectTransform:null;}}
        if(topic==GuidanceTopic.PetEquip){_source=ItemSource(i=>i is Pet);var slot=FindObjectsByType<BattlePetInventorySlotView>(FindObjectsSortMode.None).FirstOrDefault(s=>s.GetInventorySlotInfo(s).IsAvaliable&&s.GetInventorySlotInfo(s).Item==null);if(slot!=null)target=slot.transform as RectTransform;}
        // A position counts as filled when its image has a sprite and non-zero alpha.
        if(topic==GuidanceTopic.PetPosition){var positions=FindObjectsByType<DeployPositionView>(FindObjectsSortMode.None);var filled=positions.FirstOrDefault(p=>p.DeployDisplayImage.sprite!=null&&p.DeployDisplayImage.color.a>0);var empty=positions.FirstOrDefault(p=>p!=filled&&(p.DeployDisplayImage.sprite==null||p.DeployDisplayImage.color.a==0));if(filled!=null)_source=filled.DeployDisplayImage.rectTransform;if(empty!=null)target=empty.transform as RectTransform;}
        if(topic==GuidanceTopic.PetFusion&&step<2)_source=ItemSource(i=>i is Pet&&!i.IsLocked);
        if(topic==GuidanceTopic.SkillEquip&&step<2)_source=ItemSource(i=>i is SkillStone st&&st.ItemID==ItemDB.SkillStone&&(step==0?st.skill.SkillID<0:st.skill.SkillID>=0));
        if(topic==GuidanceTopic.SupportGem)_source=ItemSource(i=>i is SupportGem g&&(step==0?g.SupportGemID<0:GuidanceRules.CompatibleSupportIndex(hero,g)==GuidanceRules.CompatibleSupportIndex(hero,null)));
        if(topic==GuidanceTopic.SoulSkill&&step<2)_source=ItemSource(i=>i is SkillStone st&&st.ItemID==ItemDB.SoulStone&&(step==0?st.skill.SkillID<0:st.skill.SkillID>=0));
        if(topic==GuidanceTopic.PotionUse){int bestSlot=GuidanceRules.UsefulPotionSlot();var potion=FindObjectsByType<PotionSlotView>(FindObjectsSortMode.None).FirstOrDefault(p=>p.SlotIdx==bestSlot);if(potion!=null)target=potion.transform as RectTransform;}
        if(topic==GuidanceTopic.BattleClick){var enemy=FindObjectsByType<BattleUnitDisplay>(FindObjectsSortMode.None).FirstOrDefault(e=>e.BattlePosition.DisplayType==BattleUnitDisplayType.Enemy&&e.GetUnitInstance()!=null&&e.GetUnitInstance().IsAlive);target=enemy!=null?enemy.transform as RectTransform:null;_source=target;}
        // At step 0 of these topics the item itself is the target.
        if(_source!=null&&step==0&&(topic==GuidanceTopic.SkillEquip||topic==GuidanceTopic.SupportGem||topic==GuidanceTopic.SoulSkill))target=_source;
        // Mode topics always point at the EnterButton child of RaidEnter, or at nothing if that
        // panel is missing.
        if(GuidanceRules.IsMode(topic))target=FindPanel(UIPanelType.RaidEnter)?.transform.Find("EnterButton") as RectTransform;
        if(topic==GuidanceTopic.SkillEquip&&step==1)
        {var skillInventory=FindObjectsByType<InventorySlotView>(FindObjectsSortMode.None).FirstOrDefault(s=>s.Parent!=null&&s.Parent.InventoryType==InventoryType.SkillEquip&&s.GetInventorySlotInfo(s).IsAvaliable&&s.GetInventorySlotInfo(s).Item==null);if(skillInventory!=null)target=skillInventory.transform as RectTransform;}
        // A source the pointer cannot see is dropped.
        if(Pointer!=null&&_source!=null&&!Pointer.Visible(_source))_source=null;
        // Step text reads like "2 / 3" for step index 1 with three keys.
        Show(lesson.TitleKey,Text(blocker??lesson.StepKeys[step]),(step+1)+" / "+lesson.StepKeys.Length,target,false);
    }
    private RectTransform ItemSource(System.Func<Item,bool> matches)
    {
        // Returns the first visible, unlocked, matching item in the repository, or null.
        var view=FindObjectsByType<InventorySlotView>(FindObjectsSortMode.None).FirstOrDefault(v=>v.Parent!=null&&v.Parent.InventoryType==InventoryType.Repository&&v.GetInventorySlotInfo(v)?.Item!=null&&!v.GetInventorySlotInfo(v).Item.IsLocked&&matches(v.GetInventorySlotInfo(v).Item)&&(Pointer==null||Pointer.Visible(v.ItemDisplay.rectTransform)));
        return view==null?null:view.ItemDisplay.rectTransform;
    }
    private void LateUpdate()
    {
        // Runs only without a Pointer and places the Highlight over the target's bounds.
        if(Pointer!=null)return;
        if(_collapsed||_target==null||!Card.activeSelf||!Highlight.gameObject.activeSelf)return;
        if(!_target.gameObject.activeInHierarchy){Highlight.gameObject.SetActive(false);return;}
        _target.GetWorldCorners(_corners);var canvas=_target.GetComponentInParent<Canvas>();Camera cam=canvas!=null&&canvas.renderMode!=RenderMode.ScreenSpaceOverlay?canvas.worldCamera:null;
        // Corners 0 and 2 are bottom-left and top-right, converted into the Highlight parent's
        // space. The extra 12 gives 6 units of padding per side, so a 100-wide target yields 112.
        var host=(RectTransform)Highlight.parent;RectTransformUtility.ScreenPointToLocalPointInRectangle(host,RectTransformUtility.WorldToScreenPoint(cam,_corners[0]),null,out var min);RectTransformUtility.ScreenPointToLocalPointInRectangle(host,RectTransformUtility.WorldToScreenPoint(cam,_corners[2]),null,out var max);Highlight.anchoredPosition=(min+max)*0.5f;Highlight.sizeDelta=max-min+new Vector2(12,12);
    }
    /// <summary>
    /// Only the running topic reacts. Feedback lasts 3 seconds, and craft topics show the Detail
    /// line starting with the localized Guide_After text and a colon, or else the last line.
    /// </summary>
    private void OnCompleted(GuidanceCompletedEvent e){if(!_running||_topic!=e.Topic)return;UnbindFirstStepButton();var settings=GuidanceSettings.Current;var done=settings?.Find(e.Topic);if(done==null||!settings.ResultFeedback){FinishFeedback();return;}_running=false;_result=true;_resultUntil=Time.unscaledTime+3;_source=null;string message=Text(done.ResultKey);if(GuidanceRules.IsCraft(e.Topic)&&!string.IsNullOrEmpty(e.Detail)){var lines=e.Detail.Split('\n');message=lines.FirstOrDefault(line=>line.StartsWith(Text("Guide_After")+":"))??lines.Last();}Show(done.TitleKey,message,"",GuidanceRules.IsCraft(e.Topic)?Anchor("craft.item"):_target,false);}
    private void FinishFeedback()
    {
        var settings=GuidanceSettings.Current;
        // An automatic EggHatch lesson chains into PetEquip only when the inventory is visible,
        // PetEquip is offerable, and no current-mission lesson is waiting.
        bool next=_automatic&&_topic==GuidanceTopic.EggHatch&&!_collapsed&&VisiblePanel(UIPanelType.Inventory)&&settings!=null&&settings.ObjectivePrompts&&settings.InteractiveLessons&&settings.Find(GuidanceTopic.PetEquip)!=null&&GuidanceProgressStore.Get().ShouldOffer(GuidanceTopic.PetEquip)&&GuidanceRules.Eligible(GuidanceTopic.PetEquip)&&!settings.Lessons.Any(l=>GuidanceRules.IsCurrentMission(l.Topic,GuidanceRules.Hero.CurrentMission?.MissionEnum)&&CanAutoOffer(l));
        End();_nextOffer=Time.unscaledTime+8;if(next){Begin(GuidanceTopic.PetEquip);_automatic=true;}
    }
    /// <summary>
    /// A soul skill is ready when it has a valid ID and either needs no inserted auto skill or
    /// already has one.
    /// </summary>
    public static bool SoulReady(SkillInstance skill)=>skill!=null&&skill.SkillID>=0&&(!Architecture<GameCore>.Interface.GetSystem<SkillSystem>().GetSkillConfig(skill.SkillID).IsNeedToInsertAutoSkill||skill.AutoCastSkill!=null);
    private void OnInventoryChanged(InventorySlotModifyEvent e)
    {
        var hero = GuidanceRules.Hero; if(hero==null)return;
        if(e.InventoryType==InventoryType.PetBattle && hero.PetDeployInventory.Slots.Any(s=>s.IsAvaliable && s.Item is Pet))
            GuidanceProgressStore.Complete(GuidanceTopic.PetEquip);
        // For support gem events, InventoryIdx selects a stone in the hero's skill inventory and
        // SlotIdx selects a slot in that stone's gem list.
        if(e.InventoryType!=InventoryType.SupportGem||e.InventoryIdx<0||e.InventoryIdx>=hero.SkillInventory.Slots.Length)return;
        if(!(hero.SkillInventory.Slots[e.InventoryIdx].Item is SkillStone st))return;var inv=st.skill.SupportGems;
        // Completes SupportGem once that slot holds a gem with SupportGemID 0 or more.
        if(inv!=null&&e.SlotIdx>=0&&e.SlotIdx<inv.Slots.Length&&inv.Slots[e.SlotIdx].IsAvaliable&&inv.Slots[e.SlotIdx].Item is SupportGem g&&g.SupportGemID>=0)GuidanceProgressStore.Complete(GuidanceTopic.SupportGem);
    }
}
