/*
 * Wires the player's main HUD buttons to their panels and keeps them in step with game events and
 * hotkeys. Start gives each SwitchBtn on and off actions that show or hide a panel. It subscribes
 * to events that open the bag, turn buttons off when panels close elsewhere, refresh the talent
 * hint and unlock buttons, and it sets initial interactability from save data. Update maps
 * keyboard keys to the same switches. The sort methods forward to ItemManageSystem, asking for
 * confirmation before a full repository sort.
 */
using QFramework;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;


public class PlayerCorePanel : MonoBehaviour, IController
{
    public SwitchBtn BagBtn;
    public GameObject BagPanel;
    public SwitchBtn SkillBtn;
    public GameObject SkillPanel;
    public SwitchBtn TalentBtn;
    public GameObject TalentPanel;
    public SwitchBtn PetBtn;
    public GameObject PetPanel;
    public SwitchBtn MenuBtn;
    public GameObject MenuPanel;
    public SwitchBtn PlayerInfoBtn;
    public GameObject PlayerInfoPanel;
    public SwitchBtn SharedCurrencyBtn;
    public GameObject SharedCurrencyPanel;
    public Button StarMapBtn;
    public Button PetExpeditionBtn;
    public Button EquipmentGuideBtn;

    private UIManageSystem _UIManageSystem;


    void Start()
    {
        _UIManageSystem = this.GetSystem<UIManageSystem>();
        BagBtn.SetOnAction = () => { BagPanel.SetActive(true); };
        // Turning the bag off also turns off the player info and shared currency switches, so
        // closing the bag closes those panels too.
        BagBtn.SetOffAction = () =>
        {
            BagPanel.SetActive(false);
            PlayerInfoBtn.SetOff();
            SharedCurrencyBtn.SetOff();
        };
        // Opening the skill or pet panel clears its new-unlock hint, which the UnlockFunctionEvent
        // handler raises.
        SkillBtn.SetOnAction = () =>
        {
            SkillPanel.SetActive(true);
            SkillBtn.Hint.SetActive(false);
        };
        SkillBtn.SetOffAction = () =>
        {
            SkillPanel.SetActive(false);
        };
        TalentBtn.SetOnAction = () =>
        {
            TalentPanel.SetActive(true);
        };
        TalentBtn.SetOffAction = () =>
        {
            TalentPanel.SetActive(false);
            // Closing the talent panel also hides all spec tree views through SpecTreeViewManager.
            SpecTreeViewManager.Instance.HideAllSpecTreeView();
        };
        PetBtn.SetOnAction = () => { PetPanel.SetActive(true); PetBtn.Hint.SetActive(false); };
        PetBtn.SetOffAction = () => { PetPanel.SetActive(false); };
        MenuBtn.SetOnAction = () => { MenuPanel.SetActive(true); };
        MenuBtn.SetOffAction = () => { MenuPanel.SetActive(false); };
        PlayerInfoBtn.SetOnAction = () => { PlayerInfoPanel.SetActive(true); };
        PlayerInfoBtn.SetOffAction = () => { PlayerInfoPanel.SetActive(false); };
        SharedCurrencyBtn.SetOnAction = () => { SharedCurrencyPanel.SetActive(true); };
        SharedCurrencyBtn.SetOffAction = () =>
        {
            SharedCurrencyPanel.SetActive(false);
        };
        // Evaluates the hint once at start; talent tree and spec unlock events re-run it later.
        ShowTalentHint();

        this.RegisterEvent<TalentTreeSetEvent>(e =>
        {
            ShowTalentHint();
        }).UnRegisterWhenGameObjectDestroyed(gameObject);

        this.RegisterEvent<UIActiveEvent>(e =>
        {
            // Opening any of these shop-like panels or a chest also opens the bag beside it.
            if (e.PanelType == UIPanelType.Shop || e.PanelType == UIPanelType.BlackSmith || e.PanelType == UIPanelType.BlackMarket || e.PanelType == UIPanelType.PetShop || e.PanelType == UIPanelType.Chest)
            {
                BagBtn.SetOn();
            }

        }).UnRegisterWhenGameObjectDestroyed(gameObject);
        // When one of these panels is deactivated by other code, its switch is turned off so the
        // button matches the panel.
        this.RegisterEvent<UIInactiveEvent>(e =>
        {
            if (e.PanelType == UIPanelType.Inventory)
            {
                BagBtn.SetOff();
            }
            if (e.PanelType == UIPanelType.SkillBook)
            {
                SkillBtn.SetOff();
            }
            if (e.PanelType == UIPanelType.PetPanel)
            {
                PetBtn.SetOff();
            }
            if (e.PanelType == UIPanelType.TalentTree)
            {
                TalentBtn.SetOff();
            }
            if (e.PanelType == UIPanelType.PlayerInfo)
            {
                PlayerInfoBtn.SetOff();
            }


        }).UnRegisterWhenGameObjectDestroyed(gameObject);
        this.RegisterEvent<UnlockPlayerSpecEvent>(e =>
        {
            ShowTalentHint();
        }).UnRegisterWhenGameObjectDestroyed(gameObject);
        this.RegisterEvent<UnlockFunctionEvent>(e =>
        {
            if (e.UnlockedFunctionType == FunctionType.SkillBook)
            {
                
                // The hint is raised only on the change from locked to unlocked, so a repeated
                // event for an already enabled button adds no hint.
                if (!SkillBtn.Button.interactable)
                {
                    SkillBtn.Hint.SetActive(true);
                }
                SkillBtn.Button.interactable = true;
            }
            if (e.UnlockedFunctionType == FunctionType.PetEquip)
            {
                if (!PetBtn.Button.interactable)
                {
                    PetBtn.Hint.SetActive(true);
                }
                PetBtn.Button.interactable = true;
            }

        }).UnRegisterWhenGameObjectDestroyed(gameObject);

        // These handlers only enable buttons; nothing in this class disables them again.
        this.RegisterEvent<GuildEntryUnlockEvent>(e =>
        {
            if (e.GuildEntryUnlockType == GuildEntryUnlockType.StarMap)
            {
                StarMapBtn.interactable = true;
            }
            if (e.GuildEntryUnlockType == GuildEntryUnlockType.PetExpedition)
            {
                PetExpeditionBtn.interactable = true;
            }

        }).UnRegisterWhenGameObjectDestroyed(gameObject);

        // Initial state comes from save data. The same indices, 6 and 7, also gate the S and P
        // hotkeys in Update.
        SkillBtn.Button.interactable = this.SendQuery(new HeroSaveQuery()).UnlockedFunctionTypes[6];
        PetBtn.Button.interactable = this.SendQuery(new HeroSaveQuery()).UnlockedFunctionTypes[7];

        StarMapBtn.interactable = this.GetModel<GameCoreModel>().GameSaveData.GameUnlockInfo.UnlockStarMap;
        PetExpeditionBtn.interactable = this.GetModel<GameCoreModel>().GameSaveData.GameUnlockInfo.UnlockPetExpedition;
    }

    /// <summary>
    /// Shows the talent hint when the selected preset tree or either career tree has unspent
    /// points, or when the unlocked maximum spec level is above the current spec's level. Otherwise
    /// it hides the hint.
    /// </summary>
    public void ShowTalentHint()
    {
        var system = this.GetSystem<TalentTreeSystem>();
        var heroSaveData = this.SendQuery(new HeroSaveQuery());
        if (system.GetSelectedPresetTree().HasAvailablePoints() || heroSaveData.LevelOneCareerTalentTree.HasAvailablePoints() || heroSaveData.LevelTwoCareerTalentTree.HasAvailablePoints()
            || system.GetUnlockedMaxSpecLevel() > system.GetSpecLevel(system.GetPlayerSpec()))
        {
            TalentBtn.ShowHint();
        }
        else
        {
            TalentBtn.HideHint();
        }
    }

    private void Update()
    {
        if (this.GetModel<PlayerModel>().IsInputString || UIInputFocusUtils.IsTextInputFocused())
        {
            return;
        }

        if (Input.GetKeyDown(KeyCode.I))
        {
            BagBtn.Switch();
        }
        // The skill and pet hotkeys require their unlock flags, and Z requires the expedition
        // unlock. I, T, C and G always fire.
        if (Input.GetKeyDown(KeyCode.S) && this.SendQuery(new HeroSaveQuery()).UnlockedFunctionTypes[6])
        {
            SkillBtn.Switch();
        }
        if (Input.GetKeyDown(KeyCode.P) && this.SendQuery(new HeroSaveQuery()).UnlockedFunctionTypes[7])
        {
            PetBtn.Switch();
        }
        if (Input.GetKeyDown(KeyCode.T))
        {
            TalentBtn.Switch();
        }

        if (Input.GetKeyDown(KeyCode.C))
        {
            PlayerInfoBtn.Switch();
        }

        if (Input.GetKeyDown(KeyCode.G))
        {
            EquipmentGuideBtn.onClick.Invoke();
        }
        if (Input.GetKeyDown(KeyCode.Z) && this.GetModel<GameCoreModel>().GameSaveData.GameUnlockInfo.UnlockPetExpedition)
        {
            PetExpeditionBtn.onClick.Invoke();
        }

    }

    public void AutoSort()
    {
        var system = this.GetSystem<ItemManageSystem>();
        system.AutoSort();
    }

    public void TrySortRepository(bool isCurOnly)
    {
        // A current-only sort runs at once. A full repository sort first asks a yes/no question
        // and sorts only on yes.
        if (isCurOnly)
        {
            SortRepository(isCurOnly);
            return;
        }

        var locString = new LocalizedString("GameInfoTable", "IsSortRepository");
        SystemManager.instance.ModalWindow.ShowWindow("", locString.GetLocalizedString(), null, new LocalizedString("GameInfoTable", "ModalWindowYes").GetLocalizedString(),
            new LocalizedString("GameInfoTable", "ModalWindowNo").GetLocalizedString(),
            "", () =>
            {
                SortRepository(isCurOnly);
                SystemManager.instance.ModalWindow.ClosePanel();
            }, () =>
            {
                SystemManager.instance.ModalWindow.ClosePanel();
            }, null
                );
    }

    public void SortRepository(bool isCurOnly)
    {
        var system = this.GetSystem<ItemManageSystem>();
        system.SortRepository(isCurOnly);
    }

    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }
}
