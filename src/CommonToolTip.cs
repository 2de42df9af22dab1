using QFramework;
using UnityEngine;

/// <summary>
/// Base of the tooltips, one per kind of content. The last tooltip of a kind to wake is the one
/// that ShowToolTip fills and shows beside the mouse; HideToolTip hides it. It starts hidden once
/// its Start has run, and ExtraPanelManager gives it the canvas it sits on.
/// </summary>
public abstract class CommonToolTip<T> : MonoBehaviour, IController
{
    private static CommonToolTip<T> _Instance;

    private Canvas _Canvas;

    public static void ShowToolTip(T content)
    {
        if (_Instance == null)
        {
            return;
        }
        _Instance.gameObject.SetActive(true);
        _Instance.SetContent(content);
        _Instance.FollowMouse();
    }

    public static void HideToolTip()
    {
        if (_Instance == null)
        {
            return;
        }
        _Instance.gameObject.SetActive(false);
    }

    public abstract void SetContent(T content);

    public void SetCanvas(Canvas canvas)
    {
        _Canvas = canvas;
    }

    protected void Awake()
    {
        _Instance = this;
    }

    public virtual void Start()
    {
        gameObject.SetActive(false);
    }

    protected void OnDestroy()
    {
        if (_Instance == this)
        {
            _Instance = null;
        }
    }

    private void Update()
    {
        FollowMouse();
    }

    /// <summary>
    /// Puts the tooltip at the mouse, in the space of the canvas it was given.
    /// </summary>
    private void FollowMouse()
    {
        if (_Canvas == null)
        {
            return;
        }
        RectTransform canvasRect = _Canvas.transform as RectTransform;
        Camera camera = _Canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : _Canvas.worldCamera;
        if (RectTransformUtility.ScreenPointToLocalPointInRectangle(canvasRect, Input.mousePosition, camera, out Vector2 localPoint))
        {
            transform.position = canvasRect.TransformPoint(localPoint);
        }
    }

    public IArchitecture GetArchitecture()
    {
        return GameCore.Interface;
    }
}
