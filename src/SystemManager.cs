/*
 * Keeps one persistent game-wide controller that sets the screen resolution and locale at startup,
 * reacts to player level-ups and gold shortages, and handles pausing, the Escape key, menus and
 * saving. Start claims the static instance or destroys the duplicate, and binds its event handlers
 * to this object's lifetime. PauseGame and ResumeGame share a counter and the saved prior state,
 * so nested pauses resume only after the matching number of resumes. Each frame, Update advances
 * pet expedition rewards outside the start screen and movie, then routes Escape.
 */
using System;
using QFramework;
using Steamworks;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;
using UnityEngine.Localization.Settings;
using UnityEngine.SceneManagement;
using Random = UnityEngine.Random;

public class SystemManager : MonoBehaviour, IController
{
    /// <summary>
    /// Set by the first instance to start, and cleared in OnDestroy only by that same instance.
    /// </summary>
    public static SystemManager instance;
    public GameObject SystemMenu;
    public GameObject SettingsMenu;
    public ModalWindowPanel ModalWindow;
    public int ResolutionIndex;
    public GameStates PreState;
    public TutorialView TutotialManager;
    public SteamAchievement steamAchievement;
    public GameObject EncyclopediaPanel;

    /// <summary>
    /// Counts PauseGame calls not yet matched by ResumeGame; time and state come back only when it
    /// reaches zero.
    /// </summary>
    private int _PauseCount;

    void Start()
    {
        // A later copy destroys itself, so the handlers, locale setup and DontDestroyOnLoad run
        // only once.
        if (instance == null)
        {
            instance = this;
            
            InitResolution();
            this.RegisterEvent<LevelUpEvent>((e) =>
            {
                if (e.DeployUnitType != DeployUnitType.Player)
                {
                    return;
                }

                var heroSaveData = this.SendQuery(new HeroSaveQuery());

                var level = heroSaveData.HeroLevel.CurLevel;
                // Both checks run on every player level-up, so at level 100 the level-20 unlock is
                // requested again too.
                if (level >= 20)
                {
                    steamAchievement.SetAchievementUnlock(Achievement.ACHIEVEMENT_LEVEL_20);
                }

                if (level >= 100)
                {
                    steamAchievement.SetAchievementUnlock(Achievement.ACHIEVEMENT_LEVEL_100);
                }

                var talentTreeSystem = this.GetSystem<TalentTreeSystem>();
                // Each player level-up grants exactly one common talent point.
                talentTreeSystem.AddTalentPoints(1, TalentTreeType.common);
                talentTreeSystem.CheckSteamSpecAchievement(heroSaveData.Career);
            }).UnRegisterWhenGameObjectDestroyed(gameObject);
            
            this.RegisterEvent<GoldNotEnoughEvent>(e =>
            {
                ModalWindow.ShowWindow("", new LocalizedString("GameInfoTable", "GoldNotEnough").GetLocalizedString(),
                    null,
                    new LocalizedString("GameInfoTable", "ModalWindowConfirm").GetLocalizedString(), "", "", () =>
                    {
                        ModalWindow.ClosePanel();
                    }, () => { ModalWindow.ClosePanel(); });
            }).UnRegisterWhenGameObjectDestroyed(gameObject);

            // The saved setting is an index into the available locale list, so it must lie within
            // that list's range.
            LocalizationSettings.SelectedLocale =
                LocalizationSettings.AvailableLocales.Locales[this.GetModel<GameCoreModel>().GameSaveData
                    .Settings
                    .SelectedLocale];

            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    private void OnApplicationQuit()
    {
        this.SendCommand(new SaveGameCommand());
    }

    public void ShowSettingPanel()
    {
        SettingsMenu.SetActive(true);
    }

    public void InitResolution()
    {
        // Picks the largest preset that fits the current screen: a 1920x1200 screen gives index 1
        // (1920x1080), and a screen below 1280x720 keeps index 0.
        ResolutionIndex = 0;
        int[] w = { 1280, 1920, 2560 };
        int[] h = { 720, 1080, 1440 };

        for (var i = 0; i < w.Length; i++)
        {
            if (Screen.width >= w[i] && Screen.height >= h[i])
            {
                ResolutionIndex = i;
            }
        }

        Screen.SetResolution(w[ResolutionIndex], h[ResolutionIndex], Screen.fullScreen);
    }

    public void PauseGame()
    {
        // The prior state is recorded only on the first pause, so a nested pause doesn't overwrite
        // it with Pause.
        if (GameCore.GameState.Value != GameStates.Pause)
        {
            PreState = GameCore.GameState.Value;
        }

        GameCore.GameState.Value = GameStates.Pause;
        
        Time.timeScale = 0f;
        _PauseCount++;
    }

    public void ResumeGame()
    {
        // Resuming does nothing unless the game is currently paused.
        if (GameCore.GameState.Value == GameStates.Pause)
        {
            _PauseCount -= 1;

            // The clamp keeps extra resumes from driving the count below zero.
            _PauseCount = _PauseCount <= 0 ? 0 : _PauseCount;
            
            if (_PauseCount == 0)
            {
                GameCore.GameState.Value = PreState;
                Time.timeScale = 1f;
            }
        }
    }
    public void QuitGame()
    {
        Application.Quit();
    }
    
    public void ShowMenu()
    {
        // The system menu stays unavailable on the start screen and during the opening movie.
        if (GameCore.GameState.Value == GameStates.StartScreen ||
            GameCore.GameState.Value == GameStates.StartMovie) return;

        if (!SystemMenu.activeSelf)
        {
            PauseGame();
            SystemMenu.SetActive(true);
        }
        else
        {
            ResumeGame();
            SystemMenu.SetActive(false);
        }
    }

    private void Update()
    {
        UpdatePetExpeditionOnlineRewards();

        // Keys are ignored while a text field has focus, but expedition rewards above still
        // update.
        if (UIInputFocusUtils.IsTextInputFocused())
        {
            return;
        }

        if (Input.GetKeyDown(KeyCode.Escape) && !this.GetSystem<UIManageSystem>().HasActiveUIPanel && !ExtraWindow.HandlesEscape)
        {
            // Escape closes the settings first, then the encyclopedia, and only then toggles the
            // system menu; an open extra window takes the press first.
            if (SettingsMenu.activeSelf)
            {
                SettingsMenu.SetActive(false);
                return;
            }

            if (EncyclopediaPanel.activeSelf)
            {
                EncyclopediaPanel.SetActive(false);
                return;
            }

            ShowMenu();
        }
    }

    private void UpdatePetExpeditionOnlineRewards()
    {
        if (GameCore.GameState.Value == GameStates.StartScreen ||
            GameCore.GameState.Value == GameStates.StartMovie)
        {
            return;
        }

        this.GetSystem<PetSystem>().UpdatePetExpeditionRewards(DateTime.Now);
    }

    public void BackToStart()
    {
        // This undoes one pause; the start-screen state set next replaces whatever PreState would
        // have restored.
        ResumeGame();
        GameCore.GameState.Value = GameStates.StartScreen;
        SystemMenu.SetActive(false);
        
        // Progress is saved before the fade to the start scene begins.
        this.SendCommand(new SaveGameCommand());
        ScreenSwitchManager.Instance.StartFadeToBlack(SceneType.StartScene);
    }

    public void ShowEncyclopedia()
    {
        EncyclopediaPanel.SetActive(true);
    }

    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }
}
