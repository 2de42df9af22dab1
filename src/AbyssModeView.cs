/*
 * Lets the player pick which abyss floor to enter, for either the normal or the demon abyss
 * depending on a flag. The choice is written straight into the selected hero save by one of three
 * paths: typing into the input field, stepping with buttons through ModifyAbyssFloor, or jumping
 * to the unlocked maximum. Each path clamps to 1 through the unlocked floor, then calls
 * UpdateAbyssFloorView to redraw the text and button states. The normal mode also shows the abyss
 * ticket count and keeps it current through the shared-currency event.
 */
using DG.Tweening;
using QFramework;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class AbyssModeView : MonoBehaviour, IController
{
    public TextMeshProUGUI CurrentAbyssFloorText;
    public TextMeshProUGUI AbyssTicketAmountText;
    public Button PreFloorBtn;
    public Button NextFloorBtn;
    public Button CurrentMaxFloorButton;
    public TMP_InputField AbyssLayerInputField;
    public bool IsDemonAbyss;

    private GameCoreModel _GameCoreModel;
    private PlayerModel _PlayerModel;

    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }

    void Awake()
    {
        _GameCoreModel = this.GetModel<GameCoreModel>();
        _PlayerModel = this.GetModel<PlayerModel>();
        // Typed floors are clamped, so entering 0 gives 1 and entering 12 with 8 unlocked gives 8.
        // The refresh then rewrites the field with the clamped value.
        AbyssLayerInputField.onEndEdit.AddListener(input =>
        {
            var si = _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx];
            var inputInt = input.ToInt();
            var maxValue = si.UnlockedAbyssFloor;
            if (IsDemonAbyss)
            {
                maxValue = si.UnlockedDemonAbyssFloor;
            }
            inputInt = Mathf.Clamp(inputInt, 1, maxValue);
            if (IsDemonAbyss)
            {
                si.SelectedDemonAbyssFloor = inputInt;
            }
            else
            {
                si.SelectedAbyssFloor = inputInt;
            }
            UpdateAbyssFloorView();
        });
    }

    private void Start()
    {
        if (!IsDemonAbyss)
        {
            // Tickets belong only to the normal abyss, so the demon variant leaves this text
            // untouched.
            AbyssTicketAmountText.text = _GameCoreModel.GameSaveData.GetSharedCurrency(SharedCurrencyType.AbyssTicket).ToString();
        }
        UpdateAbyssFloorView();
        this.RegisterEvent<SharedCurrencyModifyEvent>(e =>
        {
            if (e.SharedCurrencyType == SharedCurrencyType.AbyssTicket && !IsDemonAbyss)
            {
                AbyssTicketAmountText.text = _GameCoreModel.GameSaveData.GetSharedCurrency(SharedCurrencyType.AbyssTicket).ToString();
            }
        }).UnRegisterWhenGameObjectDestroyed(gameObject);
    }

    public void UpdateAbyssFloorView()
    {
        var si = _GameCoreModel.GameSaveData.HeroSaveDatas[_PlayerModel.SelectSaveIdx];
        var selectedFloor = IsDemonAbyss ? si.SelectedDemonAbyssFloor : si.SelectedAbyssFloor;
        var unlockedFloor = IsDemonAbyss ? si.UnlockedDemonAbyssFloor : si.UnlockedAbyssFloor;
        AbyssLayerInputField.text = selectedFloor.ToString();
        // The buttons mirror the clamp bounds: previous is disabled at floor 1, and next and max
        // are disabled once the selection equals the unlocked floor.
        PreFloorBtn.interactable = selectedFloor > 1;
        NextFloorBtn.interactable = selectedFloor < unlockedFloor;
        CurrentMaxFloorButton.interactable = !(selectedFloor == unlockedFloor);
    }

    public void ModifyAbyssFloor(int modifyValue)
    {
        // A modifyValue of 0 means jump to the highest unlocked floor. Any other value is a step,
        // e.g. selected 3 with -1 becomes 2, and 3 with +5 and 6 unlocked becomes 6.
        var si = this.SendQuery(new HeroSaveQuery());
        // Select Max floor btn
        if (modifyValue == 0)
        {
            if (IsDemonAbyss)
            {
                si.SelectedDemonAbyssFloor = si.UnlockedDemonAbyssFloor;
            }
            else
            {
                si.SelectedAbyssFloor = si.UnlockedAbyssFloor;
            }
        }
        else
        {
            if (IsDemonAbyss)
            {
                si.SelectedDemonAbyssFloor = Mathf.Clamp(si.SelectedDemonAbyssFloor + modifyValue, 1, si.UnlockedDemonAbyssFloor);
            }
            else
            {
                si.SelectedAbyssFloor = Mathf.Clamp(si.SelectedAbyssFloor + modifyValue, 1, si.UnlockedAbyssFloor);
            }
        }
        UpdateAbyssFloorView();
    }
}
