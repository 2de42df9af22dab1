/*
 * Shows the hero's current level in a text label and, on hover, a localized tooltip with the
 * level, current experience and required experience, all read through the hero save query. Start
 * fills the label once and subscribes to level-up events for as long as the GameObject lives.
 */
using QFramework;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Localization;
using UnityEngine.UI;
using TMPro;

public class LevelInfo : MonoBehaviour, IController, IPointerEnterHandler, IPointerExitHandler
{
    public TextMeshProUGUI LevelText;
    public AudioClip LevelUpSound;
    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        var heroData = this.SendQuery(new HeroSaveQuery());
        CommonToolTip<string>.ShowToolTip(new LocalizedString("GameInfoTable", "ExpRequirement").GetLocalizedString(heroData.HeroLevel.CurLevel, heroData.HeroLevel.CurExp, heroData.HeroLevel.CurRequiedExp));
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        CommonToolTip<string>.HideToolTip();
    }

    void Start()
    {
        LevelText.text = this.SendQuery(new HeroSaveQuery()).HeroLevel.CurLevel.ToString();

        this.RegisterEvent<LevelUpEvent>(e =>
        {
            // The sound plays for every level-up event, including non-player units; only the label
            // refresh is limited to the player.
            SoundManager.Instance.PlayEffect(LevelUpSound);
            if (e.DeployUnitType != DeployUnitType.Player)
            {
                return;
            }
            LevelText.text = this.SendQuery(new HeroSaveQuery()).HeroLevel.CurLevel.ToString();
        }).UnRegisterWhenGameObjectDestroyed(gameObject);
    }
}
