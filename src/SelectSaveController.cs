/*
 * Drives the save-selection and character-creation screens. It enables a slot for each stored hero
 * and shows the used-save count against a cap of 50. It also lets the player choose a career,
 * name, season flag and hair, eye and hair-colour parts. The chosen parts live in _PlayerPartDict,
 * which the step buttons change within fixed ranges and mirror to localized labels and the
 * PlayerOutfit preview. The dictionary is then passed to SelectSaveSystem when the save is
 * created.
 */
using System.Collections.Generic;
using QFramework;
using UnityEngine;
using TMPro;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;

/// <summary>
/// Carries the index of a save slot whose data changed; the handler in Start calls InitSaveSlot on
/// that slot.
/// </summary>
public struct SaveSlotModifyEvent
{
    public int SaveSlotIdx;
    public SaveSlotModifyEvent(int saveSlotIdx)
    {
        SaveSlotIdx = saveSlotIdx;
    }
}

/// <summary>
/// Carries the index of a deleted save slot; the handler in Start only refreshes the capacity text.
/// </summary>
public struct DeleteSaveEvent
{
    public int SaveSlotIdx;
    public DeleteSaveEvent(int saveSlotIdx)
    {
        SaveSlotIdx = saveSlotIdx;
    }
}

public class SelectSaveController : MonoBehaviour, IController
{
    public PlayerSpec PickedCareer;
    public SelectSaveSlot[] SaveSlots;
    public TextMeshProUGUI SaveCapacityText;
    public GameObject[] ComfirmPickImgs;
    public SpecInfo SpecInfo;
    public GameObject StartMovie;
    public GameObject SelectPanel;
    public GameObject CreatePanel;
    public TMP_InputField PlayerNameInput;
    public Toggle IsSeasonToggle;
    private SelectSaveSystem _SelectSaveSystem;
    private QuestSystem _QuestSystem;

    public PlayerOutfit PlayerOutfit;
    public TextMeshProUGUI HairPartText;
    public TextMeshProUGUI EyePartText;
    public Image ColorImage;
    /// <summary>
    /// Maps each appearance part to its chosen index; it stays empty until Start fills it with
    /// Hair, Eye and HairColor at 0.
    /// </summary>
    private Dictionary<PlayerPartType, int> _PlayerPartDict = new Dictionary<PlayerPartType, int>();

    private void OnEnable()
    {
        LocalizationSettings.SelectedLocaleChanged += OnLocaleChanged;
        // Called once directly to set the labels now; OnEnable can run before Start, while the
        // dictionary is still empty, and the call then returns early.
        OnLocaleChanged(null);
    }

    private void OnDisable()
    {
        LocalizationSettings.SelectedLocaleChanged -= OnLocaleChanged;
    }

    private void OnLocaleChanged(Locale locale)
    {
        if (!_PlayerPartDict.ContainsKey(PlayerPartType.Hair))
            return;
        HairPartText.text =
            new LocalizedString("GameInfoTable", "Hair").GetLocalizedString()
            + " "
            + _PlayerPartDict[PlayerPartType.Hair];
        EyePartText.text =
            new LocalizedString("GameInfoTable", "Eye").GetLocalizedString()
            + " "
            + _PlayerPartDict[PlayerPartType.Eye];
    }

    private void Start()
    {
        this._SelectSaveSystem = this.GetSystem<SelectSaveSystem>();
        this._QuestSystem = this.GetSystem<QuestSystem>();
        var gameSaveData = this.GetModel<GameCoreModel>();
        // Slots are enabled by index, so SaveSlots needs at least as many entries as
        // HeroSaveDatas; null entries leave their slot unchanged.
        for (int i = 0; i < gameSaveData.GameSaveData.HeroSaveDatas.Length; i++)
        {
            if (gameSaveData.GameSaveData.HeroSaveDatas[i] != null)
            {
                SaveSlots[i].gameObject.SetActive(true);
            }
        }
        // Example text is "3/50"; OnClickCreateCareer uses the same cap of 50.
        this.SaveCapacityText.text = this.SendQuery(new ActiveSaveCountQuery()).ToString() + "/50";
        this.RegisterEvent<DeleteSaveEvent>((e) =>
        {
            this.SaveCapacityText.text = this.SendQuery(new ActiveSaveCountQuery()).ToString() + "/50";
        }).UnRegisterWhenGameObjectDestroyed(gameObject);
        PickCareer(0);
        // Each typed character goes through ValidateCharacter, and names are capped at 12
        // characters.
        this.PlayerNameInput.onValidateInput += this._SelectSaveSystem.ValidateCharacter;
        this.PlayerNameInput.characterLimit = 12;
        // 初始化外观面板
        HairPartText.text =
            new LocalizedString("GameInfoTable", "Hair").GetLocalizedString()
            + " "
            + (0).ToString();
        EyePartText.text =
            new LocalizedString("GameInfoTable", "Eye").GetLocalizedString()
            + " "
            + (0).ToString();
        // Must be filled before SetHairColor(0) below and before any part button runs, because the
        // setters index the dictionary directly.
        _PlayerPartDict = new Dictionary<PlayerPartType, int>
        {
            { PlayerPartType.Hair, 0 },
            { PlayerPartType.Eye, 0 },
            { PlayerPartType.HairColor, 0 },
        };
        this.RegisterEvent<SaveSlotModifyEvent>((e) =>
        {
            this.SaveSlots[e.SaveSlotIdx].InitSaveSlot();
        }).UnRegisterWhenGameObjectDestroyed(gameObject);
        // A step of 0 passes the range check when HairColors is not empty, so this applies colour
        // 0 to the swatch and the outfit.
        this.SetHairColor(0);
    }

    public void PickCareer(int careerIdx)
    {
        // Scales the career index by 7 to get the spec, e.g. index 2 gives (PlayerSpec)14; only
        // the matching confirm image stays active.
        this.PickedCareer = (PlayerSpec)(careerIdx * 7);
        for (int i = 0; i < this.ComfirmPickImgs.Length; i++)
        {
            this.ComfirmPickImgs[i].SetActive(i == careerIdx);
        }
        this.SpecInfo.SwitchCarreer(this.PickedCareer);
    }
    public void ConfirmCreate()
    {
        // Ignores repeat clicks once the start movie has begun, because creation switches the
        // state to StartMovie.
        if (GameCore.GameState.Value == GameStates.StartMovie)
        {
            return;
        }
        // Saves the new hero first, then sets up potions, the first story mission, the character
        // and quests, and only then starts the movie.
        _SelectSaveSystem.CreateNewSave(this.PickedCareer, PlayerNameInput.text, IsSeasonToggle.isOn, _PlayerPartDict);
        this.GetSystem<ItemManageSystem>().InitPotions();
        _QuestSystem.GenerateMission(MissionEnum.StoryStage11);
        this.SendCommand(new InitCharacterCommand());
        this.GetSystem<QuestSystem>().RefreshQuests(QuestRefreshType.Normal);
        GameCore.GameState.Value = GameStates.StartMovie;
        StartMovie.SetActive(true);
    }

    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }

    public void SetPlayerHairPart(int modifyValue)
    {
        // Keeps the hair index in 0..7 and ignores a step that would leave that range, e.g. 7 + 1
        // = 8 is rejected.
        if (_PlayerPartDict[PlayerPartType.Hair] + modifyValue >= 8 || _PlayerPartDict[PlayerPartType.Hair] + modifyValue < 0) return;
        _PlayerPartDict[PlayerPartType.Hair] += modifyValue;
        HairPartText.text =
            new LocalizedString("GameInfoTable", "Hair").GetLocalizedString()
            + " "
            + _PlayerPartDict[PlayerPartType.Hair];
        // The outfit label is the part name plus its index, e.g. "Hair3".
        PlayerOutfit.SetResolverLabel(PlayerPartType.Hair, "Hair" + _PlayerPartDict[PlayerPartType.Hair]);
    }
    public void SetPlayerEyePart(int modifyValue)
    {
        // Keeps the eye index in 0..4 in the same way.
        if (_PlayerPartDict[PlayerPartType.Eye] + modifyValue >= 5 || _PlayerPartDict[PlayerPartType.Eye] + modifyValue < 0) return;
        _PlayerPartDict[PlayerPartType.Eye] += modifyValue;
        EyePartText.text =
            new LocalizedString("GameInfoTable", "Eye").GetLocalizedString()
            + " "
            + _PlayerPartDict[PlayerPartType.Eye];
        PlayerOutfit.SetResolverLabel(PlayerPartType.Eye, "Eye" + _PlayerPartDict[PlayerPartType.Eye]);
    }
    public void SetHairColor(int modifyValue)
    {
        // The colour index is bounded by the length of PlayerOutfit.HairColors.
        if (_PlayerPartDict[PlayerPartType.HairColor] + modifyValue >= PlayerOutfit.HairColors.Length || _PlayerPartDict[PlayerPartType.HairColor] + modifyValue < 0) return;
        _PlayerPartDict[PlayerPartType.HairColor] += modifyValue;
        ColorImage.color = PlayerOutfit.HairColors[_PlayerPartDict[PlayerPartType.HairColor]];
        PlayerOutfit.SetHairColor(_PlayerPartDict[PlayerPartType.HairColor]);
    }

    public void OnClickCreateCareer()
    {
        // At 50 or more saves, a modal reports that the slots are full and both of its buttons
        // just close it; otherwise the create panel replaces the select panel.
        if (this.SendQuery(new ActiveSaveCountQuery()) >= 50)
        {
            SystemManager.instance.ModalWindow.ShowWindow("", new LocalizedString("GameInfoTable", "SaveSlotFull").GetLocalizedString(), null, new LocalizedString("GameInfoTable", "ModalWindowConfirm").GetLocalizedString(), "", "", () =>
            {
                SystemManager.instance.ModalWindow.ClosePanel();
            }, () =>
            {
                SystemManager.instance.ModalWindow.ClosePanel();
            }, null);
        }
        else
        {
            this.SelectPanel.SetActive(false);
            this.CreatePanel.SetActive(true);
        }
    }
}
