/*
 * Craft material slot that opens the material picker on left click once a craft item slot is set.
 * It records hover state, shows the material tooltip and starts a drag display of its icon.
 */
using UnityEngine.EventSystems;

public class MaterialSlotView : CraftSlotView, IPointerClickHandler
{
	public CraftMaterialPick CraftMaterialPick;

	protected new void Awake() => base.Awake();

	public override void OnPointerClick(PointerEventData eventData)
	{
		if (eventData.button != PointerEventData.InputButton.Left) return;

		// An item slot index of -1 blocks opening the picker.
		if (_PlayerModel.CraftInfo.ItemSlotIndex == -1) return;
		CraftMaterialPick.gameObject.SetActive(true);
	}

	public override void OnPointerEnter(PointerEventData eventData)
	{
		// The hover flag is set even with no material chosen, but the tooltip only appears when
		// one is.
		_PlayerModel.CraftInfo.IsMouseOverCraftMaterial = true;
		if (_PlayerModel.CraftInfo.CraftMaterialId != -1) CommonToolTip<ItemConfigSO>.ShowToolTip(_ItemManageSystem.GetItemConfig(_PlayerModel.CraftInfo.CraftMaterialId));
	}

	public override void OnPointerExit(PointerEventData eventData)
	{
		_PlayerModel.CraftInfo.IsMouseOverCraftMaterial = false;
		CommonToolTip<ItemConfigSO>.HideToolTip();
	}

	public override void OnBeginDrag(PointerEventData eventData)
	{
		if (_PlayerModel.CraftInfo.CraftMaterialId == -1) return;

		DragDisplay.ShowDragDisplay(DisplayImage.sprite);
	}
}
