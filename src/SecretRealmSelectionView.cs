/*
 * Shows one secret realm option, its challenge type and negative effect, and on selection sends
 * them as a SelectSecretRealmChallengeCommand. SetSecretRealmSelectionTexts must run first,
 * because the selection uses the values it stores.
 */
using QFramework;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Tables;
public class SecretRealmSelectionView : MonoBehaviour,IController
{
    public TextMeshProUGUI SecretRealmChallengeTypeText;
    public TextMeshProUGUI NegativeEffectText;
    SecretRealmChallengeType _SecretRealmChallengeType;
    SecretRealmNegative _SecretRealmNegativeEffect;
	/// <summary>
	/// 设置秘境选择界面的文本
	/// </summary>
	/// <param name="secretRealmChallengeType"></param>
	/// <param name="secretRealmNegativeEffect"></param>
	public void SetSecretRealmSelectionTexts(SecretRealmChallengeType secretRealmChallengeType, SecretRealmNegative secretRealmNegativeEffect)
    {
        _SecretRealmChallengeType = secretRealmChallengeType;
        _SecretRealmNegativeEffect= secretRealmNegativeEffect;
		
		// The key is the enum member's name after SecretRealm_, so each member needs a matching
		// GameInfoTable entry.
		SecretRealmChallengeTypeText.text = new LocalizedString("GameInfoTable", "SecretRealm_"+secretRealmChallengeType).GetLocalizedString();
		// The effect's display name comes from the skill looked up by the effect id, whose
		// SkillName serves as the localization key.
		var skillSO=this.GetModel<GameDBModel>().SkillDB.Skills[secretRealmNegativeEffect.SecretRealmNagetiveEffectId];
		NegativeEffectText.text= new LocalizedString("GameInfoTable", skillSO.SkillName).GetLocalizedString();
	}
	public void OnSelectSecretRealm()
    {
		// Selection is ignored outside the PrepareBattle state.
		if (GameCore.GameState.Value != GameStates.PrepareBattle)
		{
			return;
		}
		this.SendCommand(new SelectSecretRealmChallengeCommand(_SecretRealmChallengeType,_SecretRealmNegativeEffect));
	}
    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }
}
