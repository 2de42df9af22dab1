/*
 * Keeps a TextMeshProUGUI label in step with a localization table entry. It refreshes when enabled
 * and again on each locale change while it stays enabled.
 */
using UnityEngine;
using TMPro;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;

/// <summary>
/// 本地化文本组件，自动处理语言切换
/// </summary>
public class LocalizedTmpText : MonoBehaviour
{
    [SerializeField] public string TableName = "GameInfoTable";
    [SerializeField] public string EntryKey;

    private TextMeshProUGUI _Text;
    private void Awake()
    {
        _Text = GetComponent<TextMeshProUGUI>();
    }

    private void OnEnable(){
        LocalizationSettings.SelectedLocaleChanged += OnLocaleChanged;
        
        RefreshText();
    }

    private void OnDisable()
    {
        LocalizationSettings.SelectedLocaleChanged -= OnLocaleChanged;
    }

    private void OnLocaleChanged(Locale locale)
    {
        RefreshText();
    }

    /// <summary>
    /// 刷新文本内容
    /// </summary>
    public void RefreshText()
    {
        // Fetches the component here when RefreshText runs before Awake has cached it.
        if (_Text == null){
            _Text = GetComponent<TextMeshProUGUI>();
        }

        // If EntryKey is empty, the current text is left unchanged.
        if (_Text != null && !string.IsNullOrEmpty(EntryKey)){
            _Text.text = new LocalizedString(TableName, EntryKey).GetLocalizedString();
        }
    }
}
