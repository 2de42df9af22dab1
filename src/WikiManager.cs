/*
 * Shows one localized wiki entry picked through groups of toggles. Start subscribes each toggle to
 * the handler for its group. A title toggle selects its category's first toggle and shows that
 * category's first entry; a content toggle's index picks a key from its group's array. SetContent
 * remembers the key, so OnEnable and locale changes redraw the same entry in the current language.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;


public class WikiManager : MonoBehaviour
{
    public ToggleEntry[] TitleToggles;
    public ToggleEntry[] ContentTogglesDmg;
    public ToggleEntry[] ContentTogglesDef;
    public ToggleEntry[] ContentTogglesStatus;
    public ToggleEntry[] ContentTogglesOther;
    public TextMeshProUGUI ContentText;
    
    /// <summary>
    /// Last shown key; starts on the first damage entry.
    /// </summary>
    private string _contentKey = "WikiAttackType_Desc";
    
    /// <summary>
    /// On first enable this runs before Start. The locale subscription is removed in OnDisable, so
    /// a disabled panel does not redraw on a locale change.
    /// </summary>
    void OnEnable()
    {
        LocalizationSettings.SelectedLocaleChanged += OnLocaleChanged;
        SetContent(_contentKey);
    }

    void OnDisable()
    {
        LocalizationSettings.SelectedLocaleChanged -= OnLocaleChanged;
    }

    void OnLocaleChanged(Locale locale)
    {
        SetContent(_contentKey);
    }

    void SetContent(string key)
    {
        _contentKey = key;
        // Entries are looked up by key in the GameInfoTable string table.
        ContentText.text = new LocalizedString("GameInfoTable", key).GetLocalizedString();
    }

    void Start()
    {
        // Subscriptions are added once here and are not removed anywhere in this class.
        for (int i = 0; i < TitleToggles.Length; i++)
        {
            TitleToggles[i].OnToggle += SwitchOnTitleToggle;
        }
        for (int i = 0; i < ContentTogglesDmg.Length; i++)
        {
            ContentTogglesDmg[i].OnToggle += SwitchOnDmgToggle;
        }

        for (int i = 0; i < ContentTogglesDef.Length; i++)
        {
            ContentTogglesDef[i].OnToggle += SwitchOnDefToggle;
        }

        for (int i = 0; i < ContentTogglesStatus.Length; i++)
        {
            ContentTogglesStatus[i].OnToggle += SwitchOnStatusToggle;
        }
        for (int i = 0; i < ContentTogglesOther.Length; i++)
        {
            ContentTogglesOther[i].OnToggle += SwitchOnOtherToggle;
        }

        SetContent("WikiAttackType_Desc");
    }

    public void SwitchOnTitleToggle(int idx)
    {
        // The index follows TitleToggles order: 0 damage, 1 defence, 2 status, 3 other; any other
        // index does nothing. Each case shows the same key as entry 0 of that category's array.
        switch (idx)
        {
            case 0:
                ContentTogglesDmg[0].Toggle.Select();
                SetContent("WikiAttackType_Desc");
                break;
            case 1:
                ContentTogglesDef[0].Toggle.Select();
                SetContent("WikiShield_Desc");
                break;
            case 2:
                ContentTogglesStatus[0].Toggle.Select();
                SetContent("WikiInjure_Desc");
                break;
            case 3:
                ContentTogglesOther[0].Toggle.Select();
                SetContent("WikiPotion_Desc");
                break;
        }
    }

    public void SwitchOnDmgToggle(int idx)
    {
        // Key order must match ContentTogglesDmg order; an index beyond these 21 keys throws
        // IndexOutOfRangeException.
        var strings = new[]
        {
            "WikiAttackType_Desc",
            "WikiIgnite_Desc",
            "WikiThunder_Desc",
            "WikiFreeze_Desc",
            "WikiDark_Desc",
            "WikiIgnorResist_Desc",
            "WikiBleed_Desc",
            "WikiPoison_Desc",
            "WikiStun_Desc",
            "WikiSweep_Desc",
            "WikiSplash_Desc",
            "WikiExplode_Desc",
            "WikiPenet_Desc",
            "WikiBounce_Desc",
            "WikiArea_Desc",
            "WikiTerrain_Desc",
            "WikiArmorBreak_Desc",
            "WikiProjectile_Desc",
            "WikiCri_Desc",
            "WikiAccu_Desc",
            "WikiThorns_Desc"
        };
     SetContent(strings[idx]);
    }

    public void SwitchOnDefToggle(int idx)
    {
        // Key order must match ContentTogglesDef order; there are 10 keys.
        var strings = new[]
        {
            "WikiShield_Desc",
            "WikiArmor_Desc",
            "WikiDodge_Desc",
            "WikiBlock_Desc",
            "WikiDeflect_Desc",
            "WikiStunResist_Desc",
            "WikiHpRegen_Desc",
            "WikiLifeSteal_Desc",
            "WikiEleDR_Desc",
            "WikiEleResist_Desc"
        };
        SetContent(strings[idx]);
    }

    public void SwitchOnStatusToggle(int idx)
    {
        // Key order must match ContentTogglesStatus order; there are 9 keys.
        var strings = new[]
        {
            "WikiInjure_Desc",
            "WikiHealthy_Desc",
            "WikiHightMana_Desc",
            "WikiLowMana_Desc",
            "WikiSurrounded_Desc",
            "WikiSolo_Desc",
            "WikiRage_Desc",
            "WikiKeenEye_Desc",
            "WikiMagicSurge_Desc"
        };
        SetContent(strings[idx]);
    }

    public void SwitchOnOtherToggle(int idx)
    {
        // Key order must match ContentTogglesOther order; there are 14 keys.
        var strings = new[]
        {
           "WikiPotion_Desc",
           "WikiTier_Desc",
           "WikiSkillStone_Desc",
           "WikiSupStone_Desc",
           "WikiSoulStone_Desc",
           "WikiDust_Desc",
           "WikiEgg_Desc",
           "WikiIncrease_Desc",
           "WikiMultiply_Desc",
           "WikiMultiplyMore_Desc",
           "WikiDecrease_Desc",
           "WikiReduce_Desc",
           "WikiMultiplyLess_Desc",
           "WikiCloak_Desc",
        };
        SetContent(strings[idx]);
    }
}
