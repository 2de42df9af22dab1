/*
 * One save-slot card on the save selection screen, bound to the hero save at slotIdx in the game
 * model. On enable it fills the name, level, localized career name, outfit preview and season mark
 * from that save. It refreshes the career text when the locale changes. Buttons rename the hero,
 * delete the save after a confirmation dialog, or select it and fade to the main scene. A
 * left-button drag shows the shared drag display, and slots report hover through its
 * MouseOverSaveSlotIdx. Dropping while over a slot asks the save system to swap the two slots.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using QFramework;
using UnityEngine.EventSystems;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;


public class SelectSaveSlot : MonoBehaviour, IController, IPointerEnterHandler, IPointerExitHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    public int slotIdx;
    public TextMeshProUGUI LevelText;
    public TextMeshProUGUI SaveCareerText;
    public TMP_InputField PlayerNameInput;
    public TextMeshProUGUI PlayerNameText;
    public GameObject RenamePanel;

    public PlayerOutfit PlayerOutfit;
    public Camera Camera;
    public RawImage PlayerDisplay;
    public GameObject SeasonCharacterMark;
    public GameObject SwapMask;

    private SelectSaveSystem _SelectSaveSystem;

    /// <summary>
    /// Unity runs Awake before OnEnable, so the system reference and the slot's render texture
    /// exist before the first InitSaveSlot.
    /// </summary>
    public void Awake()
    {
        _SelectSaveSystem = this.GetSystem<SelectSaveSystem>();
        // Typed characters pass through the save system's validator, and names are capped at 12
        // characters.
        PlayerNameInput.onValidateInput += _SelectSaveSystem.ValidateCharacter;
        PlayerNameInput.characterLimit = 12;
        PlayerOutfit.HeroSaveSlotIdx = slotIdx;

        // The assigned target texture is cloned, so this slot's camera and RawImage share a copy
        // of their own rather than the original asset.
        RenderTexture rt = Instantiate(Camera.targetTexture);
        Camera.targetTexture = rt;
        PlayerDisplay.texture = rt;
    }

    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }

    public void OnEnable()
    {
        LocalizationSettings.SelectedLocaleChanged += OnLocaleChanged;
        InitSaveSlot();
    }

    void OnDisable()
    {
        LocalizationSettings.SelectedLocaleChanged -= OnLocaleChanged;
    }
    void OnLocaleChanged(Locale locale)
    {
        // A null entry for this slot leaves the career text unchanged.
        var saveData = this.GetModel<GameCoreModel>().GameSaveData.HeroSaveDatas[slotIdx];
        if (saveData != null)
        {
            SaveCareerText.text = new LocalizedString("GameInfoTable", saveData.Career.ToString() + "_SpecName").GetLocalizedString();
        }
        
    }
    public void InitSaveSlot()
    {
        // The save at slotIdx is read without a null check, so the slot must hold a save whenever
        // it is enabled.
        var saveData = this.GetModel<GameCoreModel>().GameSaveData.HeroSaveDatas[slotIdx];

        PlayerNameText.text = saveData.PlayerName;
        PlayerNameInput.text = saveData.PlayerName;
        // Example: a hero at level 5 shows "Lv. 5".
        LevelText.text = "Lv. " + saveData.HeroLevel.CurLevel;
        // The key is the career enum name plus "_SpecName", looked up in GameInfoTable.
        SaveCareerText.text = new LocalizedString("GameInfoTable", saveData.Career.ToString() + "_SpecName").GetLocalizedString();

        PlayerOutfit.gameObject.SetActive(true);
        PlayerOutfit.InitPlayerOutfit();

        SeasonCharacterMark.SetActive(saveData.IsSeason);

        // Clears any swap mask left over from a drag.
        SwapMask.SetActive(false);
    }

    public void Rename()
    {
        // The input panel replaces the name text until the rename is confirmed or cancelled.
        RenamePanel.SetActive(true);
        PlayerNameText.gameObject.SetActive(false);
    }
    public void ConfirmRename()
    {
        // The typed name goes straight into the in-memory save data; this method sends no save
        // command.
        this.GetModel<GameCoreModel>().GameSaveData.HeroSaveDatas[slotIdx].PlayerName = PlayerNameInput.text;
        PlayerNameText.text = PlayerNameInput.text;
        RenamePanel.SetActive(false);
        PlayerNameText.gameObject.SetActive(true);
    }
    public void CancelRename()
    {
        RenamePanel.SetActive(false);
        PlayerNameText.gameObject.SetActive(true);
    }

    public void SelectSave()
    {
        // The save system marks this slot before InitCharacterCommand runs, and only then does the
        // fade to the main scene begin.
        _SelectSaveSystem.SelectSave(slotIdx);
        this.SendCommand(new InitCharacterCommand());

        ScreenSwitchManager.Instance.StartFadeToBlack(SceneType.MainScene);
    }

    public void DeleteSaveSlot()
    {
        SystemManager.instance.ModalWindow.ShowWindow("", new LocalizedString("GameInfoTable", "ConfirmToDeleteSave").GetLocalizedString(),
            null, new LocalizedString("GameInfoTable", "ModalWindowYes").GetLocalizedString(), new LocalizedString("GameInfoTable", "ModalWindowNo").GetLocalizedString(), "", () =>
        {
            // Only the Yes callback deletes. It removes the save, hides this card, sends
            // SaveGameCommand and closes the dialog; No only closes it.
            _SelectSaveSystem.DeleteSave(slotIdx);
            gameObject.SetActive(false);
            this.SendCommand(new SaveGameCommand());
            SystemManager.instance.ModalWindow.ClosePanel();
        }, () =>
        {
            SystemManager.instance.ModalWindow.ClosePanel();
        }, null);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        // All three drag callbacks ignore every button except the left one.
        if (eventData.button != PointerEventData.InputButton.Left)
        {
            return;
        }
        // The display and mask are hidden before the drop target is checked, so a drop outside
        // every slot simply cancels.
        SaveSlotDragDisplay.HideDisplay();
        SwapMask.SetActive(false);
        // -1 means the pointer is over no slot. OnPointerExit sets it, and OnPointerEnter stores
        // the hovered slot's index.
        if (SaveSlotDragDisplay.instance.MouseOverSaveSlotIdx == -1)
        {
            return;
        }

        _SelectSaveSystem.SwapSaveSlot(slotIdx, SaveSlotDragDisplay.instance.MouseOverSaveSlotIdx);
    }

    public void OnDrag(PointerEventData eventData)
    {
        // Position updates stop once the drag display is hidden.
        if (eventData.button != PointerEventData.InputButton.Left || !SaveSlotDragDisplay.instance.gameObject.activeSelf)
        {
            return;
        }
        // The mouse is mapped through the main camera, and z is set to 0 so the display stays on
        // the world plane.
        Vector3 worldPosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        worldPosition.z = 0;

        SaveSlotDragDisplay.instance.transform.position = worldPosition;
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        if (eventData.button != PointerEventData.InputButton.Left)
        {
            return;
        }
        SwapMask.SetActive(true);
        // The drag display copies this card's texture, texts and season mark so it mirrors the
        // card being dragged.
        SaveSlotDragDisplay.ShowDragDisplay(PlayerDisplay.texture, PlayerNameText.text, SaveCareerText.text, LevelText.text, SeasonCharacterMark.activeSelf);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        SaveSlotDragDisplay.instance.MouseOverSaveSlotIdx = -1;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        SaveSlotDragDisplay.instance.MouseOverSaveSlotIdx = slotIdx;
    }
}
