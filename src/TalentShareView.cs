/*
 * Moves talent trees in and out as share codes. Export writes PlayerModel.TalentTree's serialized
 * text into a panel, and import hands the pasted code to TalentTreeSystem, showing a localized
 * error in a modal window on failure. Copying puts the export text on the system clipboard, and
 * the button label then reads Copied for two seconds, counted down in Update. Both input fields
 * raise PlayerModel.IsInputString while focused.
 */
using QFramework;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;

public class TalentShareView : MonoBehaviour, IController
{
    public GameObject ExportTreePanel;
    public GameObject ImportTreePanel;
    public TMP_InputField ExportTreeText;
    public TextMeshProUGUI CopyButtonLabel;
    public TMP_InputField ImportTreeInput;
    public TMP_InputField ExportTreeInput;

    private PlayerModel _PlayerModel;
    private bool _IsCopied = false;
    private float _CopyResetTimer = 0f;
    private const float _CopyResetDelay = 2f;

    void Start()
    {
        _PlayerModel = this.GetModel<PlayerModel>();
        ImportTreeInput.onSelect.AddListener(OnSelect);
        ImportTreeInput.onEndEdit.AddListener(OnEndEdit);
        ExportTreeInput.onSelect.AddListener(OnSelect);
        ExportTreeInput.onEndEdit.AddListener(OnEndEdit);
        
    }
    
    /// <summary>
    /// Closing both panels on disable means the view reopens with no panel left showing.
    /// </summary>
    void OnDisable()
    {
        ExportTreePanel.SetActive(false);
        ImportTreePanel.SetActive(false);
    }
    
    void Update()
    {
        // 复制按钮状态恢复计时器
        if (_IsCopied)
        {
            // Update does not run while the component is disabled, so the countdown pauses then.
            _CopyResetTimer -= Time.deltaTime;
            if (_CopyResetTimer <= 0f)
            {
                _IsCopied = false;
                // 恢复按钮文本为原始状态
                if (CopyButtonLabel != null)
                {
                    CopyButtonLabel.text = new LocalizedString("GameInfoTable", "CopyShareCode").GetLocalizedString(); // 原始文本
                }
            }
        }
    }

    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }
    public void OnExportTreeClicked()
    {
        var serializedTree = _PlayerModel.TalentTree.Export();
        ExportTreeText.text = serializedTree;
        ExportTreePanel.SetActive(true);
    }
    public void OnImportTreeClicked()
    {
        string code = ImportTreeInput.text;
        // On failure, errorMsg is used as a GameInfoTable key, and the import panel stays open so
        // the code can be edited.
        if (!this.GetSystem<TalentTreeSystem>().ImportTalentTree(code, out string errorMsg))
        {
            SystemManager.instance.ModalWindow.ShowWindow(
                "",
                new LocalizedString("GameInfoTable", errorMsg).GetLocalizedString(),
                null,
                new LocalizedString("GameInfoTable", "ModalWindowConfirm").GetLocalizedString(),
                "",
                "",
                () => SystemManager.instance.ModalWindow.ClosePanel(),
                () => SystemManager.instance.ModalWindow.ClosePanel()
            );
            return;
        }
        ImportTreePanel.SetActive(false);
    }

    public void OnCopyExportCode()
    {
        // An empty export text is not copied and leaves the label unchanged.
        if (string.IsNullOrEmpty(ExportTreeText.text))
        {
            return;
        }
        GUIUtility.systemCopyBuffer = ExportTreeText.text;
        // 更换按钮文本及状态
        if (CopyButtonLabel != null)
        {
            CopyButtonLabel.text = new LocalizedString("GameInfoTable", "Copied").GetLocalizedString();
        }
        // 启动计时器
        _IsCopied = true;
        // Each copy restarts the full two-second delay.
        _CopyResetTimer = _CopyResetDelay;
    }
    
    public void OnSelect(string input)
    {
        this.GetModel<PlayerModel>().IsInputString = true;
    }

    public void OnEndEdit(string input)
    {
        this.GetModel<PlayerModel>().IsInputString = false;
    }
}
