/*
 * One selectable dust entry in the picker. It shows the dust's icon and held count, hides itself
 * when that dust is not available, and shows a lock overlay when there is not enough of it.
 * Clicking an unlocked entry sets that dust in the craft system and closes the parent picker.
 */
using UnityEngine.EventSystems;
using UnityEngine.Localization;
using QFramework;

public class DustMaterialPickSlotView : CraftMaterialPickSlotView
{
	public int PickSlotIndex;

	PlayerModel _PlayerModel;
	CraftSystem _CraftSystem;
	ItemManageSystem _ItemManageSystem;

	void Awake()
	{
		_CraftSystem = this.GetSystem<CraftSystem>();
		_ItemManageSystem = this.GetSystem<ItemManageSystem>();
		DisplayeImage.sprite = _ItemManageSystem.GetItemConfig(MaterialID).ItemIcon;
	}

	public override void OnPointerClick(PointerEventData eventData)
	{
		// The lock overlay doubles as the click guard, so insufficient dust can never be chosen.
		if (LockedImage.gameObject.activeSelf) return;

		_CraftSystem.SetDust(MaterialID);
		Parent.gameObject.SetActive(false);
		CommonToolTip<ItemConfigSO>.HideToolTip();
	}

	public override void UpdatePickSlot(int count)
	{
		// Fetched lazily so the refresh still works if it runs before Awake has filled these
		// fields.
		if (_PlayerModel == null) _PlayerModel = this.GetModel<PlayerModel>();
		if (_CraftSystem == null) _CraftSystem = this.GetSystem<CraftSystem>();

		gameObject.SetActive(_CraftSystem.IsDustAvailable(MaterialID));
		LockedImage.gameObject.SetActive(!_CraftSystem.IsDustEnough(MaterialID));
		CountText.text = count.ToString();
	}

	public override void OnPointerEnter(PointerEventData eventData) => CommonToolTip<ItemConfigSO>.ShowToolTip(_ItemManageSystem.GetItemConfig(MaterialID));

	public override void OnPointerExit(PointerEventData eventData) => CommonToolTip<ItemConfigSO>.HideToolTip();
}
