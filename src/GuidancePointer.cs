/*
 * Draws an on-screen pointer from a source UI element to a target one: a highlight frame around
 * the target, a card placed near the source, and, for a short time, a hand, a ghost of the source
 * sprite and dashes moving along a curve between them. Focus sets the pair, and LateUpdate redraws
 * every frame from it, measuring each element's screen rectangle in this object's local space and
 * hiding parts that are inactive, faded out, clipped or off screen. The motion runs for 3.2 s
 * after the pair changes and stops as soon as a mouse button is pressed.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class GuidancePointer : MonoBehaviour
{
    public RectTransform Card, Highlight, Hand, Ghost;
    public RectTransform[] Dashes;
    public CanvasGroup HighlightOpacity;
    public bool Animate = true;
    readonly Vector3[] _corners = new Vector3[4];
    RectTransform _source, _target;
    float _started;
    bool _interacted;

    /// <summary>
    /// The pair and its start time reset only when source or target actually changes, so calling
    /// this every frame with the same pair does not restart the animation.
    /// </summary>
    public void Focus(RectTransform source, RectTransform target)
    {
        if (_source != source || _target != target)
        {
            _source = source; _target = target; _started = Time.unscaledTime; _interacted = false;
            var img = source != null ? source.GetComponent<Image>() : null;
            Ghost.GetComponent<Image>().sprite = img != null ? img.sprite : null;
        }
    }

    /// <summary>
    /// A target counts as visible when it is active, no ancestor CanvasGroup has faded it to near
    /// zero, its rectangle overlaps this object's rectangle, and its center lies inside every
    /// enabled RectMask2D above it.
    /// </summary>
    public bool Visible(RectTransform target)
    {
        if (target == null || !target.gameObject.activeInHierarchy) return false;
        if (target.GetComponentsInParent<CanvasGroup>().Any(group => group.alpha <= .001f)) return false;
        var r = Bounds(target);
        var viewport = ((RectTransform)transform).rect;
        if (!viewport.Overlaps(r)) return false;
        foreach (var mask in target.GetComponentsInParent<RectMask2D>())
            if (mask.isActiveAndEnabled && !Bounds(mask.rectTransform).Contains(r.center)) return false;
        return true;
    }
    /// <summary>
    /// Maps the bottom-left and top-right world corners to screen points using the element's own
    /// canvas camera (none for overlay canvases, the main camera when no canvas is found), then
    /// into this object's local space, so rectangles from different canvases become comparable.
    /// </summary>
    Rect Bounds(RectTransform t)
    {
        t.GetWorldCorners(_corners);
        var canvas = t.GetComponentInParent<Canvas>();
        var camera = canvas == null ? Camera.main : canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : canvas.worldCamera;
        Vector2 a, b;
        RectTransformUtility.ScreenPointToLocalPointInRectangle((RectTransform)transform, RectTransformUtility.WorldToScreenPoint(camera, _corners[0]), null, out a);
        RectTransformUtility.ScreenPointToLocalPointInRectangle((RectTransform)transform, RectTransformUtility.WorldToScreenPoint(camera, _corners[2]), null, out b);
        return Rect.MinMaxRect(a.x, a.y, b.x, b.y);
    }

    void LateUpdate()
    {
        var visible = Card.gameObject.activeSelf && Visible(_target);
        Highlight.gameObject.SetActive(visible);
        var sourceVisible = visible && Visible(_source);
        var animate = sourceVisible && Animate && !_interacted && Time.unscaledTime - _started < 3.2f;
        // Holding either mouse button ends the animation for this pair until Focus is given a new
        // one.
        if (Input.GetMouseButton(0) || Input.GetMouseButton(1)) { _interacted = true; animate = false; }
        Hand.gameObject.SetActive(animate);
        Ghost.gameObject.SetActive(animate && Ghost.GetComponent<Image>().sprite != null);
        foreach (var d in Dashes) d.gameObject.SetActive(animate && _source != _target);
        if (!visible) return;

        // Ten units added to the size pad the highlight by five on every side.
        var t = Bounds(_target); Highlight.anchoredPosition = t.center; Highlight.sizeDelta = t.size + Vector2.one * 10;
        // While animating, opacity pulses between 0.4 and 0.9.
        HighlightOpacity.alpha = Animate ? .65f + .25f * Mathf.Sin(Time.unscaledTime * 3) : .85f;
        var s = sourceVisible ? Bounds(_source) : t;
        var viewport = ((RectTransform)transform).rect; var size = Card.rect.size;
        // The card sits 22 units above the source; if its top would come within 20 units of the
        // viewport top, it flips to below the source.
        var pos = new Vector2(s.center.x, s.yMax + size.y * .5f + 22);
        if (pos.y + size.y * .5f > viewport.yMax - 20) pos.y = s.yMin - size.y * .5f - 22;
        var source = _source != null ? _source : _target;
        var panel = source.GetComponentInParent<UIFunctionPanel>();
        if (panel != null && panel.transform is RectTransform panelRect)
        {
            var panelBounds = Bounds(panelRect);
            // A UI panel lying clearly left of center puts the card to its right, and one clearly
            // right of center puts it to its left. Here clearly means beyond a quarter of the card
            // width from zero.
            if (panelBounds.xMax < -size.x * .25f) pos = new Vector2(panelBounds.xMax + size.x * .5f + 22, s.center.y);
            else if (panelBounds.xMin > size.x * .25f) pos = new Vector2(panelBounds.xMin - size.x * .5f - 22, s.center.y);
        }
        // Clamping keeps a 20-unit margin. With viewport xMin -960 and card width 400, x cannot go
        // below -960 + 200 + 20 = -740.
        pos.x = Mathf.Clamp(pos.x, viewport.xMin + size.x * .5f + 20, viewport.xMax - size.x * .5f - 20);
        pos.y = Mathf.Clamp(pos.y, viewport.yMin + size.y * .5f + 20, viewport.yMax - size.y * .5f - 20);
        Card.anchoredPosition = pos;
        if (!animate) return;
        var a = s.center; var b = t.center;
        // The curve bows upward by 15% of the distance, capped at 120. For points 400 apart the
        // control point sits 60 above the midpoint.
        var control = (a + b) * .5f + Vector2.up * Mathf.Min(120, Vector2.Distance(a, b) * .15f);
        // Each 1.6 s cycle reaches the end of the curve at 1.2 s, and the clamp below holds it
        // there for the remaining 0.4 s.
        var phase = ((Time.unscaledTime - _started) % 1.6f) / 1.2f;
        float progress = Mathf.Clamp01(phase);
        Vector2 point = Curve(a, control, b, progress);
        Ghost.anchoredPosition = point; Hand.anchoredPosition = point;
        for (var i = 0; i < Dashes.Length; ++i)
        {
            // Dashes sit at evenly spaced midpoints; with four dashes they land at 0.125, 0.375,
            // 0.625 and 0.875 along the curve.
            var p = (i + .5f) / Dashes.Length;
            var p1 = Curve(a, control, b, p);
            var p2 = Curve(a, control, b, Mathf.Min(1, p + .01f));
            Dashes[i].anchoredPosition = p1;
            // Each dash is turned along the curve's direction, estimated from a second point 0.01
            // further on.
            Dashes[i].localRotation = Quaternion.Euler(0,0,Mathf.Atan2(p2.y-p1.y,p2.x-p1.x)*Mathf.Rad2Deg);
        }
    }
    /// <summary>
    /// Quadratic Bezier from a through control c to b.
    /// </summary>
    static Vector2 Curve(Vector2 a, Vector2 c, Vector2 b, float t) =>
        (1 - t) * (1 - t) * a + 2 * (1 - t) * t * c + t * t * b;
}
