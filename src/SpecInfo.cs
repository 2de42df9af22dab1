/*
 * Panel for a career's specialisations. These are the consecutive PlayerSpec values starting at
 * BaseSpec, one per icon. SwitchCarreer sets the base and selects its first spec. SelectSpecInfo
 * highlights one spec, loads its background, name and description, and toggles the preview and
 * confirm buttons. Unlock events and confirmed switches refresh which icons are marked selectable
 * through TalentTreeSystem.CanSwitchToCareer, and locale changes re-run the current selection so
 * the texts reload.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using QFramework;
using UnityEngine.Localization.Settings;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.Localization.Tables;
using UnityEngine.Localization;


public class SpecInfo : MonoBehaviour, IController
{
    public Image SpecInfoBg;
    public Image[] SpecIcons;
    public GameObject[] SpecInfoSelect;
    public GameObject[] SelectableIcons;
    public TextMeshProUGUI SpecInfoName;
    public TextMeshProUGUI SpecInfoDesc;
    public Button PreviewTalentsButton;
    public Button ConfirmSwitchButton;
    public PlayerSpec BaseSpec;
    public PlayerSpec PickedCareerSpec;

    private TalentTreeSystem _TalentTreeSystem;

    void OnEnable()
    {
        LocalizationSettings.SelectedLocaleChanged += OnLocaleChanged;
    }

    void OnDisable()
    {
        LocalizationSettings.SelectedLocaleChanged -= OnLocaleChanged;
    }
    void OnLocaleChanged(Locale locale)
    {
        // The picked spec's offset from BaseSpec is its icon index. For example, base value 7 and
        // picked value 9 reselect index 2.
        SelectSpecInfo((int)PickedCareerSpec - (int)BaseSpec);
    }
    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }

    private void Awake()
    {
        _TalentTreeSystem = this.GetSystem<TalentTreeSystem>();
        // On the start screen no base spec is chosen here, so BaseSpec keeps its serialized value.
        if (GameCore.GameState.Value != GameStates.StartScreen)
        {
            SwitchCarreer(_TalentTreeSystem.GetBaseSpec(this.SendQuery(new HeroSaveQuery()).Career));
        }
        UpdateSelectableIcons();
    }

    private void Start()
    {
        // The handler is removed when this GameObject is destroyed.
        this.RegisterEvent<UnlockPlayerSpecEvent>((e) =>
        {
            UpdateSelectableIcons();
            ConfirmSwitchButton.gameObject.SetActive(_TalentTreeSystem.CanSwitchToCareer(PickedCareerSpec));
        }).UnRegisterWhenGameObjectDestroyed(gameObject);
    }
    public void SelectSpecInfo(int specIdx)
    {
        for (int i = 0; i < SpecInfoSelect.Length; i++)
        {
            SpecInfoSelect[i].SetActive(i == specIdx);
        }
        // Enum arithmetic: the picked spec is BaseSpec offset by specIdx.
        PickedCareerSpec = BaseSpec + specIdx;
        SpecInfoBg.sprite = _TalentTreeSystem.GetPlayerSpecConfig(PickedCareerSpec).SpecDetail;
        // The preview button is hidden whenever the spec's enum value is a multiple of 7.
        PreviewTalentsButton.gameObject.SetActive((int)PickedCareerSpec % 7 != 0);

        // Name and description are filled when each asynchronous lookup completes, not during this
        // call.
        LocalizationSettings.StringDatabase.GetLocalizedStringAsync("GameInfoTable", PickedCareerSpec.ToString() + "_SpecName").Completed += (AsyncOperationHandle<string> handle) =>
        {
            SpecInfoName.text = handle.Result;
        };
        LocalizationSettings.StringDatabase.GetLocalizedStringAsync("GameInfoTable", PickedCareerSpec.ToString() + "_SpecDesc").Completed += (AsyncOperationHandle<string> handle) =>
        {
            SpecInfoDesc.text = handle.Result;
        };

        ConfirmSwitchButton.gameObject.SetActive(_TalentTreeSystem.CanSwitchToCareer(PickedCareerSpec));
    }

    public void SwitchCarreer(PlayerSpec pickedCareer)
    {
        // If Awake has not yet set the system, it is fetched here.
        if (_TalentTreeSystem == null)
        {
            _TalentTreeSystem = this.GetSystem<TalentTreeSystem>();
        }
        BaseSpec = pickedCareer;
        for (int i = 0; i < SpecIcons.Length; i++)
        {
            // Icon i shows the configured icon of spec BaseSpec + i.
            SpecIcons[i].sprite = _TalentTreeSystem.GetPlayerSpecConfig(BaseSpec + i).SpecIcon;
        }
        SelectSpecInfo(0);
    }
    public void OnConfirmSwitchPlayerSpec()
    {
        // After the switch, the icons are refreshed, the confirm button is hidden and the panel
        // closes itself.
        _TalentTreeSystem.SwitchPlayerSpec(PickedCareerSpec);
        UpdateSelectableIcons();
        ConfirmSwitchButton.gameObject.SetActive(false);
        gameObject.SetActive(false);
    }

    public void ShowLevelOneSpecTalentView(bool isPreview)
    {
        if (_TalentTreeSystem == null)
        {
            _TalentTreeSystem = this.GetSystem<TalentTreeSystem>();
        }
        // A preview shows the picked spec. Otherwise it shows the career stored in the saved
        // level-one tree, which is cast to CareerTalentTree.
        PlayerSpec specToView = isPreview ? PickedCareerSpec : (_TalentTreeSystem.GetSavedTalentTree(TalentTreeType.LevelOneCareer) as CareerTalentTree).PlayerCareer;
        SpecTreeViewManager.Instance.ShowSpecTreeView(specToView, isPreview);
    }

    public void ShowLevelTwoSpecTalentView(bool isPreview)
    {
        if (_TalentTreeSystem == null)
        {
            _TalentTreeSystem = this.GetSystem<TalentTreeSystem>();
        }
        // Same as the level-one view, but reads the saved level-two career tree.
        PlayerSpec specToView = isPreview ? PickedCareerSpec : (_TalentTreeSystem.GetSavedTalentTree(TalentTreeType.LevelTwoCareer) as CareerTalentTree).PlayerCareer;
        SpecTreeViewManager.Instance.ShowSpecTreeView(specToView, isPreview);
    }

    void UpdateSelectableIcons()
    {
        for (int i = 0; i < SelectableIcons.Length; i++)
        {
            // Marker i is on only when switching to spec BaseSpec + i is allowed.
            SelectableIcons[i].SetActive(_TalentTreeSystem.CanSwitchToCareer(BaseSpec + i));
        }
    }

}
