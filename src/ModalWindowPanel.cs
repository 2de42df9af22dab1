/*
 * Runs a reusable modal dialog. ShowWindow fills the header, content and footer widgets, chooses
 * which parts are visible, stores the three click callbacks and then activates the panel's
 * GameObject. Confirm, Cancel and Alternative invoke whatever callbacks the latest ShowWindow call
 * stored, so each call replaces the earlier ones. ClosePanel and ShowPanel only toggle the
 * GameObject.
 */
using System;
using QFramework;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 全局通用模态窗口面板。
/// </summary>
public class ModalWindowPanel : MonoBehaviour
{
    /// <summary>
    /// ShowWindow uses these references without null checks, so they must be assigned in the
    /// Inspector.
    /// </summary>
    [Header("Header")]
    [SerializeField] private Transform _HeaderTransform;
    [SerializeField] private TextMeshProUGUI _HeaderText;

    [Header("Content")]
    [SerializeField] private Transform _ContentTransform;
    [SerializeField] private Transform _VerticalLayoutGroupTransform;
    [SerializeField] private Image _ContentImg;
    [SerializeField] private TextMeshProUGUI _ContentText;

    [Header("Footer")]
    [SerializeField] private Transform _FooterTransform;
    [SerializeField] private Button _ConfirmButton;
    [SerializeField] private TextMeshProUGUI _ConfirmText;
    [SerializeField] private Button _CancelButton;
    [SerializeField] private TextMeshProUGUI _CancelText;
    [SerializeField] private Button _AlternativeButton;
    [SerializeField] private TextMeshProUGUI _AlternativeText;

    /// <summary>确认回调。</summary>
    private Action _OnConfirm;

    /// <summary>取消回调。</summary>
    private Action _OnCancel;

    /// <summary>额外功能按钮回调。</summary>
    private Action _OnAlternative;

    /// <summary>
    /// 确认按钮点击回调。
    /// </summary>
    public void Confirm()
    {
        // Only runs the stored callback and does not hide the panel, so the callback has to call
        // ClosePanel if the dialog should close.
        _OnConfirm?.Invoke();
    }

    /// <summary>
    /// 取消按钮点击回调。
    /// </summary>
    public void Cancel()
    {
        _OnCancel?.Invoke();
    }

    /// <summary>
    /// 额外功能按钮点击回调。
    /// </summary>
    public void Alternative()
    {
        _OnAlternative?.Invoke();
    }

    /// <summary>
    /// 关闭模态窗口。
    /// </summary>
    public void ClosePanel()
    {
        gameObject.SetActive(false);
    }

    public void ShowPanel() => gameObject.SetActive(true);

    /// <summary>
    /// 显示窗口。头部为空时隐藏头部，取消按钮文案为空时隐藏取消按钮。
    /// </summary>
    /// <param name="header">窗口标题</param>
    /// <param name="content">正文内容,支持富文本</param>
    /// <param name="contentImg">内容图片（可选）</param>
    /// <param name="confirmText">确认按钮文案</param>
    /// <param name="cancelText">取消按钮文案（可选)</param>
    /// <param name="alternativeText">额外按钮文案</param>
    /// <param name="onConfirm">点击确认回调</param>
    /// <param name="onCancel">点击取消回调</param>
    /// <param name="onAlternative">点击额外按钮回调（可选，填写则显示额外按钮）</param>
    public void ShowWindow(string header, string content, Sprite contentImg, string confirmText, string cancelText, string alternativeText, Action onConfirm, Action onCancel, Action onAlternative = null)
    {
        var hasHeader = !string.IsNullOrEmpty(header);
        // The text is written even when the header is hidden.
        _HeaderText.text = header;
        _HeaderTransform.gameObject.SetActive(hasHeader);

        // The sprite is replaced only when one is given. A null hides the image but leaves the
        // previous sprite on it.
        if (contentImg != null)
        {
            _ContentImg.gameObject.SetActive(true);
            _ContentImg.sprite = contentImg;
        }
        else
        {
            _ContentImg.gameObject.SetActive(false);
        }

        _ContentText.text = content;
        _ContentTransform.gameObject.SetActive(true);

        // Visibility depends on the callback, not the text. For example, alternativeText "More"
        // with a null onAlternative keeps the button hidden.
        var showAlternativeButton = onAlternative != null;
        _AlternativeText.text = alternativeText;
        _OnAlternative = onAlternative;
        _AlternativeButton.gameObject.SetActive(showAlternativeButton);

        // The button is hidden only when onConfirm is null and confirmText is exactly "". A null
        // confirmText is not equal to "", so it still shows the button.
        var showConfirmButton = onConfirm != null || confirmText != "";
        _ConfirmText.text = confirmText;
        _OnConfirm = onConfirm;
        _ConfirmButton.gameObject.SetActive(showConfirmButton);

        // Unlike confirm, this depends on the text alone. onCancel is stored even when the button
        // is hidden.
        var showCancelButton = !string.IsNullOrEmpty(cancelText);
        _CancelText.text = cancelText;
        _OnCancel = onCancel;
        _CancelButton.gameObject.SetActive(showCancelButton);

        _FooterTransform.gameObject.SetActive(true);

        // Activation comes last, so every widget is configured before the panel appears.
        ShowPanel();
    }

}
