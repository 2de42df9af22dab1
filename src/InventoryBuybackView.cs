/*
 * Lists the entries that can be bought back, with one pooled row for each, and lets the player buy
 * one back either through a confirmation dialog or at once while Control is held. A
 * BuybackChangedEvent, enabling the view or a locale change only sets _dirty. LateUpdate then
 * reloads _entries from ItemManageSystem, keeps the selection valid and calls RefreshRows, so
 * several changes in one frame cost a single rebuild. Rows are created on demand and never
 * destroyed, and surplus rows are hidden with their Entry cleared. Start must run before any
 * rebuild, because LateUpdate does nothing while _items is null.
 */
using System.Collections.Generic;
using QFramework;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;

public class InventoryBuybackView : MonoBehaviour, IController
{
    public InventoryBuybackRow RowPrefab;

    public Transform Content;

    public TMPro.TMP_Text Count;

    public InventorySalePanel Owner;

    public TMPro.TMP_Text Status;

    public Button Details;

    public Button Close;

    private ItemManageSystem _items;

    /// <summary>
    /// Holds either one of _entries or null, because LateUpdate falls back to the first entry when
    /// the old selection leaves the list.
    /// </summary>
    private BuybackEntry _selected;

    private readonly List<BuybackEntry> _entries = new List<BuybackEntry>();

    /// <summary>
    /// Starts true so the first LateUpdate after Start builds the list.
    /// </summary>
    private bool _dirty = true;

    /// <summary>
    /// Row pool in which row i shows _entries[i]. It only grows, so its size is the largest entry
    /// count seen so far.
    /// </summary>
    private readonly List<InventoryBuybackRow> _rows = new List<InventoryBuybackRow>();

    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }

    private void Start()
    {
        _items = this.GetSystem<ItemManageSystem>();
        Close.onClick.AddListener(Owner.Close);
        // The handler only marks the view dirty, and the rebuild waits for the next LateUpdate.
        this.RegisterEvent<BuybackChangedEvent>(delegate
        {
            _dirty = true;
        }).UnRegisterWhenGameObjectDestroyed(base.gameObject);
    }

    private void OnEnable()
    {
        LocalizationSettings.SelectedLocaleChanged += LocaleChanged;
        _dirty = true;
        if (Status != null)
        {
            Status.text = "";
        }
    }

    private void OnDisable()
    {
        LocalizationSettings.SelectedLocaleChanged -= LocaleChanged;
        // ShowDetails leaves the tooltip open, so it is closed here when the view goes away.
        HideDetails();
    }

    private void LocaleChanged(Locale locale)
    {
        _dirty = true;
        Status.text = "";
    }

    private void LateUpdate()
    {
        if (!_dirty || _items == null)
        {
            return;
        }
        _dirty = false;
        _entries.Clear();
        _entries.AddRange(_items.GetBuybackItems());
        // With a null selection and a non-empty list this picks entry 0, and with an empty list
        // the selection stays null.
        if (!_entries.Contains(_selected))
        {
            _selected = ((_entries.Count == 0) ? null : _entries[0]);
        }
        RefreshRows();
    }

    private static string ItemName(BuybackEntry entry)
    {
        // Looks up the key ItemName + "_Name" in ItemTable for the current locale.
        return new LocalizedString("ItemTable", entry.Item.ItemName + "_Name").GetLocalizedString();
    }

    private void RefreshRows()
    {
        Count.text = InventoryBatchView.Localize("BuybackCount", _entries.Count);
        // With 3 rows and 5 entries, two rows are instantiated. With 5 rows and 3 entries none
        // are, and the loop below hides rows 3 and 4.
        while (_rows.Count < _entries.Count)
        {
            InventoryBuybackRow row = Object.Instantiate(RowPrefab, Content);
            // The closure captures the row, not an entry, so a click acts on whatever entry the
            // row holds at the moment it is pressed.
            row.Button.onClick.AddListener(delegate
            {
                _selected = row.Entry;
                Status.text = "";
                HideDetails();
                // Re-runs RefreshRows so Details.interactable follows the new selection before the
                // purchase is requested.
                RefreshRows();
                RequestBuyback(row.Entry);
            });
            _rows.Add(row);
        }
        for (int i = 0; i < _rows.Count; i++)
        {
            InventoryBuybackRow row = _rows[i];
            row.gameObject.SetActive(i < _entries.Count);
            row.Entry = ((i < _entries.Count) ? _entries[i] : null);
            if (row.Entry != null)
            {
                row.Name.text = ItemName(row.Entry);
                row.Icon.sprite = _items.GetItemSlotSprite(row.Entry.Item);
                Image qualityBackground = row.QualityBackground;
                Sprite[] qualitySprites = row.QualitySprites;
                int qualityIndex;
                // Items without IHasQuality use sprite 0. For the others, the QualityType value
                // indexes QualitySprites, so that array needs a sprite for every quality value.
                if (!(row.Entry.Item is IHasQuality item))
                {
                    qualityIndex = 0;
                }
                else
                {
                    QualityType quality = item.GetQuality();
                    qualityIndex = (int)quality;
                }
                qualityBackground.sprite = qualitySprites[qualityIndex];
                row.Price.text = InventoryBatchView.Localize("BuybackPrice", row.Entry.Gold);
                row.Button.interactable = true;
            }
        }
        Details.interactable = _selected != null;
    }

    private void RequestBuyback(BuybackEntry entry)
    {
        if (entry != null)
        {
            // Holding either Control key skips the confirmation and buys at once.
            if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
            {
                Buyback(entry);
                return;
            }
            ModalWindowPanel modal = SystemManager.instance.ModalWindow;
            // The message gets the item name, amount and gold. The yes callback buys and then
            // closes the window, while the no callback only closes it.
            modal.ShowWindow("", InventoryBatchView.Localize("BuybackConfirm", ItemName(entry), entry.Amount, entry.Gold), null, new LocalizedString("GameInfoTable", "ModalWindowYes").GetLocalizedString(), new LocalizedString("GameInfoTable", "ModalWindowNo").GetLocalizedString(), "", delegate
            {
                Buyback(entry);
                modal.ClosePanel();
            }, delegate
            {
                modal.ClosePanel();
            }, null);
        }
    }

    private void Buyback(BuybackEntry entry)
    {
        string failureKey;
        // On failure the out failureKey is used as the localization key for the message.
        Status.text = InventoryBatchView.Localize(_items.TryBuyback(entry, out failureKey) ? "BuybackSuccess" : failureKey);
        HideDetails();
    }

    public void ShowDetails()
    {
        if (_selected != null)
        {
            // Shows the selected item's tooltip in the Shop inventory context.
            CommonToolTip<ItemInstruction>.ShowToolTip(new ItemInstruction(_selected.Item, InventoryType.Shop));
        }
    }

    public void HideDetails()
    {
        if (Application.isPlaying)
        {
            CommonToolTip<ItemInstruction>.HideToolTip();
        }
    }
}
