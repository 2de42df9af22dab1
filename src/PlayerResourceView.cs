/*
 * Shows one player resource (HP, MP, Shield, EXP or SoulPoint, chosen by ResourceType) as a fill
 * bar, with optional "current/max" text. ShowResource draws the out-of-battle view from the player
 * model's stats. ShowPlayerUnitResource draws live values from the battle system's player unit.
 * Start caches the player model, subscribes to stat and resource change events, and draws once. A
 * stat change picks the battle or non-battle path by game state, while a resource change event
 * always takes the battle path for the type it names. Hovering the EXP or SoulPoint bar shows a
 * localized tooltip with the numbers.
 */
using TMPro;
using UnityEngine.Localization;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine;
using QFramework;

public class PlayerResourceView : MonoBehaviour, IController, IPointerEnterHandler, IPointerExitHandler
{
    /// <summary>
    /// Selects which resource this view shows; every draw path switches on it.
    /// </summary>
    public ResourceType ResourceType;
    public Image ResourceImage;
    public TextMeshProUGUI ResourceText;
    private PlayerModel _PlayerModel;

    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }

    void Start()
    {
        _PlayerModel = this.GetModel<PlayerModel>();
        this.RegisterEvent<PlayerStatsModifyEvent>(e =>
        {
            if (GameCore.GameState.Value == GameStates.Battle)
                ShowPlayerUnitResource(ResourceType);
            else ShowResource();
        }).UnRegisterWhenGameObjectDestroyed(gameObject);
        this.RegisterEvent<PlayerResourceModifyEvent>(e =>
        {
            // Resource events always go through the battle path, whatever the game state.
            ShowPlayerUnitResource(e.ResourceType);
        }).UnRegisterWhenGameObjectDestroyed(gameObject);
        
        ShowResource();
    }

    public void ShowPlayerUnitResource(ResourceType resourceType)
    {
        // Resource events for any type reach every view, and this filter makes each view react
        // only to its own resource.
        if (resourceType != ResourceType)
            return;
        
        var utility = this.GetUtility<Utility>();
        var superNumberShowType = this.GetModel<GameCoreModel>().GameSaveData.Settings.SuperNumberShowType;
        var heroSaveData = this.SendQuery(new HeroSaveQuery());
        var battleManageSystem = this.GetSystem<BattleManageSystem>();
        var statsManageSystem = this.GetSystem<InfoSystem>();
        var playerStats = statsManageSystem.GetPlayerStats();
        switch (ResourceType)
        {
            case ResourceType.HP:
                // The fill is current HP over max HP from the stats system, so 250 of 1000 gives
                // 0.25. The text's maximum is read from the player model's stats instead.
                ResourceImage.fillAmount =   (battleManageSystem.GetPlayerUnit().CurHp / playerStats.MaxHP).ToFloat();
                if (ResourceText != null)
                {
                    ResourceText.text = utility.GetSuperNumberString(battleManageSystem.GetPlayerUnit().CurHp, superNumberShowType) + "/" + utility.GetSuperNumberString(_PlayerModel.PlayerStats.MaxHP, superNumberShowType); 
                }

                break;
            case ResourceType.MP:
                if (ResourceText != null)
                {
                    ResourceText.text = utility.GetSuperNumberString(battleManageSystem.GetPlayerUnit().CurMp, superNumberShowType) + "/" + utility.GetSuperNumberString(_PlayerModel.PlayerStats.MaxMP, superNumberShowType); 
                }
                // A max MP of zero or less shows an empty bar instead of dividing by it.
                if (playerStats.MaxMP <= 0)
                {
                    ResourceImage.fillAmount = 0;
                }
                else ResourceImage.fillAmount = (battleManageSystem.GetPlayerUnit().CurMp / playerStats.MaxMP).ToFloat();
             
                break;
            case ResourceType.Shield:

                if (ResourceText != null)
                {
                    ResourceText.text = utility.GetSuperNumberString(battleManageSystem.GetPlayerUnit().CurShield, superNumberShowType) + "/" + utility.GetSuperNumberString(playerStats.MaxShield, superNumberShowType); 
                }
                // The same guard applies to shields: a zero max shield leaves the bar empty.
                if (playerStats.MaxShield == (SuperNumber)0)
                {
                    ResourceImage.fillAmount = 0;
                }
                else
                    ResourceImage.fillAmount =  (battleManageSystem.GetPlayerUnit().CurShield / playerStats.MaxShield).ToFloat();
                break;
            case ResourceType.EXP:
                // The float cast makes the division fractional, so 30 of 120 experience gives
                // 0.25.
                ResourceImage.fillAmount = (float)heroSaveData.HeroLevel.CurExp / heroSaveData.HeroLevel.CurRequiedExp;
                break;
            case ResourceType.SoulPoint:
                // The bar shows the unspent share. With 10 soul points and 4 used, the fill is 1 -
                // 0.4 = 0.6.
                ResourceImage.fillAmount = 1 - (float)_PlayerModel.UsedSoulPoint / playerStats.GetStatsValue(StatsType.SoulPoint);
                break;
        }
    }
    
    public void ShowResource()
    {
        var utility = this.GetUtility<Utility>();
        var superNumberShowType = this.GetModel<GameCoreModel>().GameSaveData.Settings.SuperNumberShowType;
        switch (ResourceType)
        {
            case ResourceType.HP:
                // Outside battle, the shown HP is max HP reduced by the HpOccupy_Percent stat. A
                // max of 1000 with 20 occupied gives 1000 × 0.8 = 800.
                SuperNumber tempCurHp = _PlayerModel.PlayerStats.MaxHP * (
                    (SuperNumber)(1 - _PlayerModel.PlayerStats.GetStatsValue(StatsType.HpOccupy_Percent) * 0.01f));
                // The value is clamped between 1 and max HP, so an occupied share over 100 percent
                // still shows 1 HP, and a negative one cannot show more than max.
                SuperNumber curHp = tempCurHp > _PlayerModel.PlayerStats.MaxHP ? _PlayerModel.PlayerStats.MaxHP : 
                    tempCurHp < 1 ? 1 : tempCurHp;
                ResourceImage.fillAmount =curHp.ToFloat() / _PlayerModel.PlayerStats.MaxHP.ToFloat();
                if (ResourceText != null)
                {
                    ResourceText.text = utility.GetSuperNumberString(curHp, superNumberShowType) + "/" + utility.GetSuperNumberString(_PlayerModel.PlayerStats.MaxHP, superNumberShowType); 
                }

                break;
            case ResourceType.MP:
                // Outside battle, MP is always drawn full as max over max.
                ResourceImage.fillAmount = 1;
                if (ResourceText != null)
                {
                    ResourceText.text = utility.GetSuperNumberString(_PlayerModel.PlayerStats.MaxMP, superNumberShowType) + "/" + utility.GetSuperNumberString(_PlayerModel.PlayerStats.MaxMP, superNumberShowType); 
                }

                break;
            case ResourceType.Shield:

                // Outside battle, the shield bar is either empty or full, and its text is hidden
                // when the player has no shield.
                ResourceImage.fillAmount = _PlayerModel.PlayerStats.MaxShield == (SuperNumber)0 ? 0 : 1;
                if (ResourceText != null)
                {
                    ResourceText.gameObject.SetActive(_PlayerModel.PlayerStats.MaxShield != (SuperNumber)0);
                    ResourceText.text = utility.GetSuperNumberString(_PlayerModel.PlayerStats.MaxShield, superNumberShowType) + "/" + utility.GetSuperNumberString(_PlayerModel.PlayerStats.MaxShield, superNumberShowType); 
                }

                break;
            case ResourceType.EXP:
                // This is the same ratio as the battle path, but it queries the hero save twice.
                ResourceImage.fillAmount = (float)this.SendQuery(new HeroSaveQuery()).HeroLevel.CurExp / this.SendQuery(new HeroSaveQuery()).HeroLevel.CurRequiedExp;
                break;
            case ResourceType.SoulPoint:
                // This matches the battle path except that the total comes from the player model's
                // stats, not the stats system.
                ResourceImage.fillAmount = 1 - (float)_PlayerModel.UsedSoulPoint /
                    _PlayerModel.PlayerStats.GetStatsValue(StatsType.SoulPoint);
                break;
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        // Only EXP and SoulPoint have tooltips; other types do nothing on hover, although exit
        // still hides the string tooltip.
        if (ResourceType == ResourceType.EXP)
        {
            var heroSaveData = this.SendQuery(new HeroSaveQuery());
            // The localized string receives the level, the current experience and the required
            // experience as format arguments, in that order.
            CommonToolTip<string>.ShowToolTip(new LocalizedString("GameInfoTable",
                "ExpRequirement").GetLocalizedString(heroSaveData.HeroLevel.CurLevel, heroSaveData.HeroLevel.CurExp, heroSaveData.HeroLevel.CurRequiedExp));
        }

        if (ResourceType == ResourceType.SoulPoint)
        {
            // The format arguments are the remaining soul points, then the total.
            CommonToolTip<string>.ShowToolTip(new LocalizedString("GameInfoTable",
                "SoulPointsHelp").GetLocalizedString(_PlayerModel.PlayerStats.GetStatsValue(StatsType.SoulPoint) - _PlayerModel.UsedSoulPoint,
                _PlayerModel.PlayerStats.GetStatsValue(StatsType.SoulPoint)));
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        CommonToolTip<string>.HideToolTip();
    }
}
