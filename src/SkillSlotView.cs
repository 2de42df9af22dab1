/*
 * A Unity UI slot that shows one skill instance, picked by ViewType and SlotIdx, with its icon, an
 * optional name and level panel, and lock, unavailable and resource-lack overlays. It gets the
 * skill system in Awake, subscribes to QFramework events in Start and to locale changes while
 * enabled, and each handler redraws through RefreshSkillData only when the event concerns this
 * view. Drag and drop between slots rewrites the cast sequence or the soul auto-cast slots. The
 * drop target comes from the shared DragDisplay mouse-over field, which OnPointerEnter sets and
 * OnPointerExit clears; hovering also shows a skill tooltip.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;
using QFramework;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;


public class SkillSlotView : MonoBehaviour, IController, IPointerExitHandler, IPointerEnterHandler, IBeginDragHandler, IDragHandler, IEndDragHandler  {
	public Image SkillIcon;
	/// <summary>
	/// Meaning depends on ViewType: for BaseAttack 0 is the click skill, 1 the main hand and any
	/// other value the off hand; for CastSeq it is a sequence position; other types pass it to
	/// their skill system lookup.
	/// </summary>
	public int SlotIdx;
	public SkillViewType ViewType;
	public bool IsShowEquipInfo;

	public GameObject SkillEquipInfo;
	public TextMeshProUGUI SkillName;
	public TextMeshProUGUI SkillLevel;
	public GameObject AutoCastSkillSlot;
	public Toggle SoulActiveToggle;
	public GameObject LockedImage;
	public GameObject UnavaliableImage;
	public GameObject ResourceLackIamge;

	/// <summary>
	/// Cached in Awake; RefreshSkillData fetches it again if it is still null.
	/// </summary>
	SkillSystem _SkillSystem;
	/// <summary>
	/// QFramework root through which GetSystem, GetModel, SendQuery and RegisterEvent resolve.
	/// </summary>
	public IArchitecture GetArchitecture() {
		return GameCore.Interface;
	}
	public void Awake ()  {
		_SkillSystem = this.GetSystem<SkillSystem>();
	}

	/// <summary>
	/// Only enabled slots follow locale changes, and OnEnable does not refresh, so a slot disabled
	/// during a change keeps its old name until another refresh.
	/// </summary>
	void OnEnable() {
		LocalizationSettings.SelectedLocaleChanged += OnLocaleChanged;
	}

	void OnDisable() {
		LocalizationSettings.SelectedLocaleChanged -= OnLocaleChanged;
	}
	void OnLocaleChanged(Locale locale) {
		this.RefreshSkillData();
	}
	
	public void Start() {
		this.RegisterEvent<SetSkillSequenceEvent> (
			(e)=> {
				if(ViewType == SkillViewType.CastSeq)
					if(e.Position == SlotIdx)
						RefreshSkillData();			
			}
		).UnRegisterWhenGameObjectDestroyed(gameObject);

		this.RegisterEvent<ModifySkillLockEvent> (
			(e)=> {
				if(ViewType == SkillViewType.SkillPanel)
					if(e.SlotIdx == SlotIdx)
						RefreshSkillData();
				
				// e.SlotIdx is resolved with GetSkillInstance, the same lookup SkillPanel slots
				// use, so a sequence slot matches by SkillID rather than by index.
				if(ViewType == SkillViewType.CastSeq)
					if(GetSkillInstanceInSlot() != null && _SkillSystem.GetSkillInstance(e.SlotIdx).SkillID == GetSkillInstanceInSlot().SkillID)
						RefreshSkillData();
			}
		).UnRegisterWhenGameObjectDestroyed(gameObject);

		this.RegisterEvent<SetSoulAutoCastSkillEvent> (
			(e)=> {
				if(ViewType == SkillViewType.SoulAutoCastSkill)
					if(e.SoulSkillIndex == SlotIdx)	
						RefreshSkillData();
			}
		).UnRegisterWhenGameObjectDestroyed(gameObject);	

		this.RegisterEvent<ModifySoulSkillActiviable> (
			(e)=> {
				if(ViewType == SkillViewType.SkillPanel)
					RefreshSkillData();
			}
		).UnRegisterWhenGameObjectDestroyed(gameObject);
		
		this.RegisterEvent<PlayerStatsModifyEvent> (
			(e)=> {
				if(ViewType == SkillViewType.CastSeq || ViewType == SkillViewType.SoulAutoCastSkill) return;
				RefreshSkillData();	
			}
		).UnRegisterWhenGameObjectDestroyed(gameObject);

		// Only these three view types show the resource-lack overlay, so only they react to
		// resource changes.
		this.RegisterEvent<PlayerResourceModifyEvent> (
			(e)=> {
				if(ViewType == SkillViewType.CastSeq || ViewType == SkillViewType.TrinketSkill || ViewType == SkillViewType.BaseAttack)
					RefreshResLackImage();
			}
		).UnRegisterWhenGameObjectDestroyed(gameObject);
	}

	/// <summary>
	/// SkillPanel and any type not tested here fall through to GetSkillInstance; a TrinketSkill
	/// slot yields null while no trinket is equipped.
	/// </summary>
	public SkillInstance GetSkillInstanceInSlot() {
		if(ViewType == SkillViewType.BaseAttack) {
			if(SlotIdx == 0) 
				return _SkillSystem.GetClickSkillInstance();
			if(SlotIdx == 1)
				return _SkillSystem.GetMainHandSkillInstance();
			return _SkillSystem.GetOffHandSkillInstance();
		}
		if(ViewType == SkillViewType.CastSeq)
			return _SkillSystem.GetSkillInstanceFromSequence(SlotIdx);
		if(ViewType == SkillViewType.PetSkill) 
			return _SkillSystem.GetPetSkillInstance(SlotIdx);
		if(ViewType == SkillViewType.SoulAutoCastSkill) 
			return _SkillSystem.GetSoulAutoCastSkillEffectInstance(SlotIdx);
		if(ViewType == SkillViewType.TrinketSkill) {
			if(this.GetModel<PlayerModel>().Trinket != null)
				return this.GetModel<PlayerModel>().Trinket.EquipmentSkill;
			else
				return null;
		}

		return _SkillSystem.GetSkillInstance(SlotIdx);
	}

	/// <summary>
	/// A slot is empty when its instance is null or has SkillID -1; then the icon and every overlay
	/// are hidden and nothing else is drawn. The instance is resolved again on each
	/// GetSkillInstanceInSlot call.
	/// </summary>
	public void RefreshSkillData() {
		// Hidden first so it stays off for empty slots and for views without IsShowEquipInfo.
		if(SkillEquipInfo != null) SkillEquipInfo.SetActive(false);
		if(_SkillSystem == null) _SkillSystem = this.GetSystem<SkillSystem>();
		if(GetSkillInstanceInSlot() == null || GetSkillInstanceInSlot().SkillID == -1) {
			SkillIcon.sprite = null;
			SkillIcon.gameObject.SetActive(false);
			if(LockedImage != null)
				LockedImage.SetActive(false);
			if(UnavaliableImage != null)
				UnavaliableImage.SetActive(false);
			if(ResourceLackIamge != null)
				ResourceLackIamge.SetActive(false);
			return;
		}

		SkillConfigSO baseSkillInfo = _SkillSystem.GetSkillConfig(GetSkillInstanceInSlot().SkillID);

		if(IsShowEquipInfo) {
			SkillEquipInfo.SetActive(true);

            // The key is the config SkillName plus "_Name" in the SkillTable table, e.g.
            // "Fireball" gives "Fireball_Name".
            var SkillNameLocatString =  new LocalizedString("SkillTable",baseSkillInfo.SkillName + "_Name");
			SkillName.text = SkillNameLocatString.GetLocalizedString();
			int curLevel = GetSkillInstanceInSlot().Level;
			int realLevel = GetSkillInstanceInSlot().RealLevel;
			SkillLevel.text = string.Format("Lv.{0}", curLevel);
			// A boosted level replaces the base one in highlight colour: Level 3 with RealLevel 5
			// shows "Lv.5"; RealLevel 3 or lower shows plain "Lv.3".
			if (realLevel > curLevel)
				SkillLevel.text = string.Format("<color=#EEFF78>Lv.{0}</color>", realLevel);

			AutoCastSkillSlot.SetActive(baseSkillInfo.IsNeedToInsertAutoSkill);
			SoulActiveToggle.gameObject.SetActive(baseSkillInfo.IsNeedToActivate);
			// Without notify, so syncing the state does not invoke the toggle's change listeners.
			SoulActiveToggle.SetIsOnWithoutNotify(_SkillSystem.IsSoulSkillActive(GetSkillInstanceInSlot().SkillID));
		}
		if(ViewType == SkillViewType.SkillPanel) {
			// Locked and usable shows LockedImage, locked and unusable shows UnavaliableImage,
			// unlocked hides both.
			if(LockedImage != null)
				LockedImage.SetActive(GetSkillInstanceInSlot().IsLocked && _SkillSystem.CanUseSkillInstance(GetSkillInstanceInSlot()));
			if(UnavaliableImage != null)
				UnavaliableImage.SetActive(GetSkillInstanceInSlot().IsLocked && !_SkillSystem.CanUseSkillInstance(GetSkillInstanceInSlot()));
		}
		if(ViewType == SkillViewType.CastSeq) {
			// No null check here or in RefreshResLackImage, so CastSeq slots need UnavaliableImage
			// assigned, and CastSeq, TrinketSkill and BaseAttack slots need ResourceLackIamge.
			UnavaliableImage.SetActive(GetSkillInstanceInSlot().IsLocked && !_SkillSystem.CanUseSkillInstance(GetSkillInstanceInSlot()));
		}

		if(ViewType == SkillViewType.CastSeq || ViewType == SkillViewType.TrinketSkill || ViewType == SkillViewType.BaseAttack)
			RefreshResLackImage();
		SkillIcon.gameObject.SetActive(true);
		SkillIcon.sprite = baseSkillInfo.SkillIcon;
	}

	public void RefreshResLackImage() {
		ResourceLackIamge.SetActive(!_SkillSystem.IsResEnough(GetSkillInstanceInSlot()));
	}
	
	/// <summary>
	/// When adjustments are not allowed the toggle is put back to its previous state. Turning on
	/// leaves it on only if the skill is usable and TryActiveSoulSkill succeeds; the &amp;&amp;
	/// skips the attempt for unusable skills. Turning off does not touch the toggle.
	/// </summary>
	public void ActiveSoulSkill(bool active) {
		
		if(!this.GetSystem<ItemManageSystem>().CanAdjust()) {
			SoulActiveToggle.SetIsOnWithoutNotify(!active);
			return;
		}

		if(active) 
			SoulActiveToggle.SetIsOnWithoutNotify(_SkillSystem.CanUseSkillInstance(GetSkillInstanceInSlot()) && _SkillSystem.TryActiveSoulSkill(SlotIdx));
		else
			_SkillSystem.DeactiveSoulSkill(GetSkillInstanceInSlot());
	}


	/// <summary>
	/// Drags start only from slots that are not BaseAttack or PetSkill, not empty, not soul skills
	/// and not locked panel slots.
	/// </summary>
	public void OnBeginDrag(PointerEventData eventData) {
		if(ViewType == SkillViewType.BaseAttack || ViewType == SkillViewType.PetSkill) return;
		if(GetSkillInstanceInSlot() == null) return;
		if(GetSkillInstanceInSlot().SkillType == SkillType.SoulSkill) return;
		if(GetSkillInstanceInSlot().IsLocked && ViewType == SkillViewType.SkillPanel) return;
		DragDisplay.ShowDragDisplay(SkillIcon.sprite, null, null, "");
	}

	public void OnDrag(PointerEventData eventData) {
		// The display is active only after OnBeginDrag showed it, so rejected drags do nothing
		// here; z is zeroed to keep it on the UI plane.
		if(DragDisplay.instance.gameObject.activeSelf) {
            Vector3 pos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            pos.z=0;
            DragDisplay.instance.transform.position=pos;
        }
	}
	
	/// <summary>
	/// Same guards as OnBeginDrag, so only a drag that showed the display hides it and acts.
	/// </summary>
	public void OnEndDrag(PointerEventData eventData) {
		if(ViewType == SkillViewType.BaseAttack || ViewType == SkillViewType.PetSkill){ 
			return;
		}
		if(GetSkillInstanceInSlot() == null) return;
		if(GetSkillInstanceInSlot().SkillType == SkillType.SoulSkill) return;
		if(GetSkillInstanceInSlot().IsLocked && ViewType == SkillViewType.SkillPanel) return;
		DragDisplay.HideDragDisplay();
		// Checked after hiding, so a blocked drop still clears the drag image.
		if(!this.GetSystem<ItemManageSystem>().CanAdjust()) return;
		SkillSlotView skillSlotView = DragDisplay.instance.MouseData.SkillSlotViewMouseOver;

		if(ViewType == SkillViewType.SkillPanel) {
			if(skillSlotView == null) return;

			// If this panel skill is already in the sequence, its position i is switched with the
			// target: sequence {4, 7, -1} with panel slot 7 dropped on position 0 gives i = 1 and
			// SwitchSkillCast(1, 0). If the target held a locked skill, position i is then set to
			// -1.
			if(skillSlotView.ViewType == SkillViewType.CastSeq) {
				var heroSaveData=this.SendQuery(new HeroSaveQuery());
				var skillCastSequence = heroSaveData.SkillCastSequence;
				for(int i = 0; i < skillCastSequence.Length; i ++) {
					if(skillCastSequence[i] == SlotIdx) {
						bool lockFlag = skillSlotView.GetSkillInstanceInSlot() != null && skillSlotView.GetSkillInstanceInSlot().IsLocked;
						_SkillSystem.SwitchSkillCast(i, skillSlotView.SlotIdx);
						if(lockFlag) _SkillSystem.SetSkill(i, -1);
						return;
					}
				}
				// Not yet in the sequence: the target position is set to this panel index.
				_SkillSystem.SetSkill(skillSlotView.SlotIdx, SlotIdx);
			}
			if(skillSlotView.ViewType == SkillViewType.SoulAutoCastSkill) {
				if(!_SkillSystem.CanSetAutoCastSkill(skillSlotView.SlotIdx, GetSkillInstanceInSlot())) return;
				_SkillSystem.SetSoulAutoCastSkillInstance(skillSlotView.SlotIdx, GetSkillInstanceInSlot());
			}
		}
		else if(ViewType == SkillViewType.SoulAutoCastSkill) {
			// Dropping an auto-cast skill outside any slot clears this auto-cast slot.
			if(skillSlotView == null) {
				_SkillSystem.SetSoulAutoCastSkillInstance(SlotIdx, null);
				return;
			}
			// Swapped only when each skill is allowed in the other's slot.
			if(skillSlotView.ViewType == SkillViewType.SoulAutoCastSkill &&
				_SkillSystem.CanSetAutoCastSkill(SlotIdx, skillSlotView.GetSkillInstanceInSlot()) && 
				_SkillSystem.CanSetAutoCastSkill(skillSlotView.SlotIdx, GetSkillInstanceInSlot()))
				_SkillSystem.SwitchSoulAutoSkillInstance(SlotIdx, skillSlotView.SlotIdx);
		}
		else { 
			//如果拖拽到了非技能栏，或者技能已锁定并且拖拽位置不符合，则移除。
			if(skillSlotView == null || skillSlotView.ViewType != SkillViewType.CastSeq ||
			   (GetSkillInstanceInSlot().IsLocked && this != skillSlotView)) {
				// This branch handles CastSeq and TrinketSkill views; SetSkill with -1 empties
				// this slot.
				_SkillSystem.SetSkill(SlotIdx, -1);
			}
			else if(skillSlotView.ViewType == SkillViewType.CastSeq) {
				bool lockFlag = skillSlotView.GetSkillInstanceInSlot() != null && skillSlotView.GetSkillInstanceInSlot().IsLocked;
				// A locked skill switched into this slot is then cleared with -1.
				_SkillSystem.SwitchSkillCast(skillSlotView.SlotIdx, SlotIdx);
				if(lockFlag) _SkillSystem.SetSkill(SlotIdx, -1);
			}
			RefreshSkillData();
		}
	}

	public void OnPointerEnter(PointerEventData eventData)	
    {   
		// Set before anything else so the dragged slot's OnEndDrag can read this slot as its drop
		// target.
		DragDisplay.instance.MouseData.SkillSlotViewMouseOver = this;
		if(GetSkillInstanceInSlot() != null && GetSkillInstanceInSlot().SkillID != -1) {
			if(ViewType == SkillViewType.PetSkill) {
				// Pet tooltips use the stats of the pet shown in PetInformationView; other types
				// pass int.MinValue instead.
				UnitStats petStats = this.GetSystem<PetSystem>().GetPetStats(PetInformationView.instance.SlotIndex, PetInformationView.instance.InventoryType);
				CommonToolTip<SkillInstruction>.ShowToolTip(new SkillInstruction(GetSkillInstanceInSlot(), int.MinValue, petStats, false));
			}
			else {
				CommonToolTip<SkillInstruction>.ShowToolTip(new SkillInstruction(GetSkillInstanceInSlot(), int.MinValue, int.MinValue, false));
			}
		}
     
    }
    public void OnPointerExit(PointerEventData eventData)
    {  
		// Cleared on exit, so a drop outside every slot reads a null target and takes the removal
		// paths.
		DragDisplay.instance.MouseData.SkillSlotViewMouseOver = null;
		CommonToolTip<SkillInstruction>.HideToolTip();  
    }
}
