/*
 * Craft-panel slot for the dust currency. It shows the selected dust's icon, the held amount and a
 * localized consumable amount, and flags when dust cannot be picked or is insufficient. A left
 * click opens the dust picker. It stays in sync through CraftItemModifyEvent, and a
 * CurrentDustCurrencyID of -1 means no dust is selected, which hides both texts.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Localization;
using QFramework;

public class DustSlotView : MaterialSlotView
{
	public TextMeshProUGUI DustConsumeAmountText;
	public GameObject UnavailableImage;
	public TextMeshProUGUI DustAmountText;

	/// <summary>
	/// Forwards to the base Awake, which is hidden rather than overridden, so the base setup still
	/// runs.
	/// </summary>
	protected new void Awake() => base.Awake();

	void Start()
	{
		UpdateDustConsumeAmountText();

		// Material changes refresh only the overlay and dust changes only the icon, while the
		// consume text is refreshed on every event kind.
		this.RegisterEvent<CraftItemModifyEvent>(e =>
		{
			if (e.CraftItemType == CraftItemType.Material) UpdateUnavailableImage();
			if (e.CraftItemType == CraftItemType.Dust) UpdateDustDisplay(e.ItemInfo);
			UpdateDustConsumeAmountText();
		})
		.UnRegisterWhenGameObjectDestroyed(gameObject);
	}

	public override void OnPointerClick(PointerEventData eventData)
	{
		if (eventData.button != PointerEventData.InputButton.Left) return;

		if (_CraftSystem.CanPickDust()) CraftMaterialPick.gameObject.SetActive(true);
	}

	public void UpdateDustConsumeAmountText()
	{
		if (_PlayerModel.CraftInfo.CurrentDustCurrencyID != -1)
		{
			DustConsumeAmountText.text = new LocalizedString("GameInfoTable", "CanConsumeDustAmount").GetLocalizedString(_CraftSystem.GenerateDustConsumeAmount());
			DustConsumeAmountText.gameObject.SetActive(true);

			DustAmountText.text = this.SendQuery(new SharedCurrencyAmountQuery(_ItemManageSystem.GetItemConfig(_PlayerModel.CraftInfo.CurrentDustCurrencyID).CurrencyType)).ToString();
			DustAmountText.gameObject.SetActive(true);
		}
		else
		{
			DustConsumeAmountText.gameObject.SetActive(false);
			DustAmountText.gameObject.SetActive(false);
		}
	}

	public void UpdateDustDisplay(int dustId)
	{
		// With no dust the icon is hidden, and its old sprite is left in place until a dust is set
		// again.
		if (dustId == -1)
		{
			DisplayImage.gameObject.SetActive(false);
			return;
		}
		DisplayImage.sprite = _ItemManageSystem.GetItemConfig(dustId).ItemIcon;
		DisplayImage.gameObject.SetActive(true);
	}

	/// <summary>
	/// The overlay shows if either check fails, for example when a dust is chosen but the held
	/// amount is too low.
	/// </summary>
	public void UpdateUnavailableImage() => UnavailableImage.SetActive(!_CraftSystem.CanPickDust() || !_CraftSystem.IsDustEnough(_PlayerModel.CraftInfo.CurrentDustCurrencyID));

	public override void OnPointerEnter(PointerEventData eventData)
	{
		if (_PlayerModel.CraftInfo.CurrentDustCurrencyID < 0) return;

		CommonToolTip<ItemConfigSO>.ShowToolTip(_ItemManageSystem.GetItemConfig(_PlayerModel.CraftInfo.CurrentDustCurrencyID));
	}

	public override void OnPointerExit(PointerEventData eventData) => CommonToolTip<ItemConfigSO>.HideToolTip();

	/// <summary>
	/// Empty override, so dragging the dust slot does nothing, unlike a material slot.
	/// </summary>
	public override void OnBeginDrag(PointerEventData eventData) { }
}
