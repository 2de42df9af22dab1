/*
 * Drives the settings panel. It builds the language, resolution and damage-number dropdowns, loads
 * sliders and toggles from GameSaveData.Settings, and writes user changes back while applying them
 * to sound, screen and locale. Start is a coroutine that waits for localization to initialise
 * before reading locales. _GameCoreModel is assigned only in Start, so it doubles as a ready flag
 * that RefreshLocalizedOptions and OnEnable check. Several setters, such as SetTierHide,
 * SetVFXBlock and the number-hide ones, are not subscribed here and must be wired to their
 * controls elsewhere.
 */
using System.Collections;
using QFramework;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;

/// <summary>
/// 设置其他设置和快捷设置都是操作这个脚本
/// </summary>
public class Settings : MonoBehaviour, IController
{
    public TMP_Dropdown LanguageDropdown;
    public TMP_Dropdown ResolutionDropdown;
    public TMP_Dropdown DamageNumTypeDropdown;
    public Slider musicSlider;
    public Slider sfxSlider;
    public ToggleEntry CameraShakeToggle;
    public ToggleEntry FullScreenToggle;
    public Toggle[] NumTextToggles;
    public ToggleEntry VFXToggle;
    public Toggle HideTierToggle;
    private GameCoreModel _GameCoreModel;
    private bool _IsFullScreen;
    private int[] _ResolutionWidths = {1280, 1920, 2560};
    private int[] _ResolutionHeights = {720, 1080, 1440};
    IEnumerator Start()
    {
        _GameCoreModel = this.GetModel<GameCoreModel>();
        // The current mode is cached so that changing the resolution keeps fullscreen or windowed
        // as it was.
        _IsFullScreen = Screen.fullScreen;
        // Wait for the localization system to initialize, loading Locales, preloading, etc.
        yield return LocalizationSettings.InitializationOperation;
        
        var options = new System.Collections.Generic.List<TMP_Dropdown.OptionData>();
        int selectedOption = 0;
        for (int i = 0; i < LocalizationSettings.AvailableLocales.Locales.Count; i++)
        {
            var locale = LocalizationSettings.AvailableLocales.Locales[i];
            // Finds the dropdown row for the active locale; if none matches, row 0 is selected.
            if (LocalizationSettings.SelectedLocale == locale)
            {
                selectedOption = i;
            }
            options.Add(new TMP_Dropdown.OptionData(locale.LocaleName));
        }
        LanguageDropdown.options = options;
        LanguageDropdown.value = selectedOption;
        // The listener is added after the value is set, so the initial selection does not trigger
        // LocaleSelected.
        LanguageDropdown.onValueChanged.AddListener(LocaleSelected);
        var Resolution = new[]{"1280x720","1920x1080","2560x1440"};
        options = new System.Collections.Generic.List<TMP_Dropdown.OptionData>();
        for (int i = 0; i < Resolution.Length; i++)
        {
            options.Add(new TMP_Dropdown.OptionData(Resolution[i]));
        }
        ResolutionDropdown.options = options;
        // The value is set before the listener is added, so opening the panel does not re-apply
        // the resolution.
        ResolutionDropdown.value =SystemManager.instance.ResolutionIndex;
        ResolutionDropdown.onValueChanged.AddListener(ResolutionSelected);
        // Needed here because OnEnable ran before _GameCoreModel was set and skipped its refresh.
        RefreshLocalizedOptions(LocalizationSettings.SelectedLocale);
        DamageNumTypeDropdown.onValueChanged.AddListener(DmgNumTypesSelected);
        // Sliders are filled before their listeners exist, so loading does not save the values
        // straight back.
        musicSlider.value = _GameCoreModel.GameSaveData.Settings.MusicVolume;
        sfxSlider.value = _GameCoreModel.GameSaveData.Settings.SfxVolume;
        CameraShakeToggle.Toggle.isOn = _GameCoreModel.GameSaveData.Settings.IsCameraShakeDisabled;
        CameraShakeToggle.Toggle.onValueChanged.AddListener(SetCameraShake);
        musicSlider.onValueChanged.AddListener(SetMusicVolume);
        sfxSlider.onValueChanged.AddListener(SetSfxVolume);
        // These isOn assignments do notify any listeners attached to the toggles outside this
        // script.
        NumTextToggles[0].isOn = _GameCoreModel.GameSaveData.Settings.IsHideHealNum;
        NumTextToggles[1].isOn = _GameCoreModel.GameSaveData.Settings.IsHideNorAtkNum;
        NumTextToggles[2].isOn = _GameCoreModel.GameSaveData.Settings.IsHideCritNum;
        // The two toggles are set without notify, so SetVFXBlock and SetTierHide do not fire on
        // load.
        VFXToggle.Toggle.SetIsOnWithoutNotify(_GameCoreModel.GameSaveData.Settings.IsBlockVFX);
        HideTierToggle.SetIsOnWithoutNotify(_GameCoreModel.GameSaveData.Settings.IsHideTier);
        FullScreenToggle.Toggle.isOn = Screen.fullScreen;
        FullScreenToggle.Toggle.onValueChanged.AddListener(SetFullScreen);
    }

    void OnEnable()
    {
        LocalizationSettings.SelectedLocaleChanged += RefreshLocalizedOptions;
        // On the first enable Start has not run yet. Later re-enables refresh in case the locale
        // changed while the panel was disabled.
        if (_GameCoreModel!=null)
        {
            RefreshLocalizedOptions(LocalizationSettings.SelectedLocale);
        }
    }
    void OnDisable()
    {
        LocalizationSettings.SelectedLocaleChanged -= RefreshLocalizedOptions;
    }
    void RefreshLocalizedOptions(Locale locale)
    {
        // Locale change events can arrive before Start has finished setting up.
        if (_GameCoreModel == null)
        {
            return;
        }
        // Keys looked up in GameInfoTable. Their order must match the SuperNumberShowType values,
        // because the enum's integer value is used as the dropdown row.
        var optionTables = new[]{"DmgNumTypeEnglish", "DmgNumTypeChinese", "DmgNumTypeScientific" };
        var options = new System.Collections.Generic.List<TMP_Dropdown.OptionData>();
        foreach (var optionTable in optionTables)
        {
            options.Add(new TMP_Dropdown.OptionData(new LocalizedString("GameInfoTable", optionTable).GetLocalizedString()));
        }
        
        DamageNumTypeDropdown.options = options;
        // Written without notify, so a refresh does not save the value back.
        DamageNumTypeDropdown.SetValueWithoutNotify((int)_GameCoreModel.GameSaveData.Settings.SuperNumberShowType);
        DamageNumTypeDropdown.RefreshShownValue();
        // Select the item in the dropdown to correspond to the active language
        LanguageDropdown.SetValueWithoutNotify(LocalizationSettings.AvailableLocales.Locales.IndexOf(locale));
        LanguageDropdown.RefreshShownValue();
    }

    void LocaleSelected(int index)
    {
        // Setting SelectedLocale raises SelectedLocaleChanged, which rebuilds the localized
        // dropdown labels.
        LocalizationSettings.SelectedLocale = LocalizationSettings.AvailableLocales.Locales[index];
        // The saved value is the position in AvailableLocales, not a locale code.
        _GameCoreModel.GameSaveData.Settings.SelectedLocale = index;
    }

    void ResolutionSelected(int index)
    {
        SystemManager.instance.ResolutionIndex = index;
        // The same index selects width and height, and the cached fullscreen mode is kept.
        Screen.SetResolution(_ResolutionWidths[index], _ResolutionHeights[index],_IsFullScreen);
    }
    private void DmgNumTypesSelected(int index)
    {
        _GameCoreModel.GameSaveData.Settings.SuperNumberShowType = (SuperNumberShowType)index;
    }

    public void SetMusicVolume(float volume)
    {
        SoundManager.Instance.SetMusicVolume(volume);
        // The raw slider value goes to SoundManager, but it is saved rounded to an int; for
        // example, 37.6 is stored as 38.
        _GameCoreModel.GameSaveData.Settings.MusicVolume = Mathf.RoundToInt(volume);
    }

    public void SetSfxVolume(float volume)
    {
        SoundManager.Instance.SetEffectVolume(volume);
        _GameCoreModel.GameSaveData.Settings.SfxVolume = Mathf.RoundToInt(volume);
    }

    public void SetFullScreen(bool isFullScreen)
    {
        _IsFullScreen = isFullScreen;
        // The stored ResolutionIndex is reused, so only the fullscreen mode changes.
        Screen.SetResolution(_ResolutionWidths[SystemManager.instance.ResolutionIndex], _ResolutionHeights[SystemManager.instance.ResolutionIndex], _IsFullScreen);
    }
    
    public void SetCameraShake(bool isOn)
    {
        // The save field means disabled, so a toggle that is on turns camera shake off.
        _GameCoreModel.GameSaveData.Settings.IsCameraShakeDisabled = isOn;
    }

    public void SetTierHide(bool isHide)
    {
        _GameCoreModel.GameSaveData.Settings.IsHideTier = isHide;
        // The setting is saved before InfoSystem is told to apply it.
        this.GetSystem<InfoSystem>().SetHideTier();
    }

    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }

    public void SetHealNumHide(bool isOn)
    {
        _GameCoreModel.GameSaveData.Settings.IsHideHealNum = isOn;
    }

    public void SetNorAtkNumHide(bool isOn)
    {
        _GameCoreModel.GameSaveData.Settings.IsHideNorAtkNum = isOn;
    }

    public void SetCritNumHide(bool isOn)
    {
        _GameCoreModel.GameSaveData.Settings.IsHideCritNum = isOn;
    }
    
    public void SetVFXBlock(bool isOn)
    {
        _GameCoreModel.GameSaveData.Settings.IsBlockVFX = isOn;
        // The flag is saved first, then InfoSystem applies the VFX setting.
        this.GetSystem<InfoSystem>().SetVFX();
    }
}
