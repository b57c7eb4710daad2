/*
 * Shows a short message pill that rises, fades and hides itself, and forwards left-button pointer
 * input to callbacks. Notice keeps its own timer, so its owner calls Show once and then Tick each
 * frame until the pill deactivates. PanelDrag passes raw per-frame screen deltas, while BarDrag
 * turns the pointer position into a 0-to-1 fraction down its own rect.
 */
using System;
using LazyBearTechnology;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace GK2ShoppingList
{
    /// <summary>
    /// One-line transient message on a plate pill, fading and rising from the point where it was
    /// shown.
    /// </summary>
    internal sealed class Notice
    {
        private readonly RectTransform _layer, _root;
        private readonly CanvasGroup _group;
        private readonly Image _icon;
        private readonly TextMeshProUGUI _text;
        private Vector2 _at;
        /// <summary>
        /// Unscaled seconds of the last Show, so the animation still runs while game time is paused
        /// or slowed.
        /// </summary>
        private float _shownAt = -10f;
        /// <summary>
        /// With these values the pill stays fully opaque for 0.9 s, fades to zero by 1.2 s, and
        /// rises 8 units over that time.
        /// </summary>
        private const float Life = 1.2f, Fade = 0.3f, Rise = 8f;

        public Notice(RectTransform layer)
        {
            _layer = layer;
            _root = UiKit.Rect("ShoppingListNotice", layer);
            _root.anchorMin = _root.anchorMax = Vector2.zero;
            // With bottom-left anchors and a bottom-centre pivot, anchoredPosition places the
            // pill's bottom-centre.
            _root.pivot = new Vector2(0.5f, 0f);
            UiKit.Img(_root, UiKit.SprPlate);
            _group = _root.gameObject.AddComponent<CanvasGroup>();
            // The pill ignores raycasts so it never swallows clicks meant for controls beneath it.
            _group.blocksRaycasts = false;
            _group.interactable = false;
            var h = _root.gameObject.AddComponent<HorizontalLayoutGroup>();
            h.padding = new RectOffset(6, 9, 3, 3);
            h.spacing = 4;
            h.childAlignment = TextAnchor.MiddleLeft;
            h.childControlWidth = true;
            h.childControlHeight = true;
            h.childForceExpandWidth = false;
            h.childForceExpandHeight = false;
            var fit = _root.gameObject.AddComponent<ContentSizeFitter>();
            fit.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
            fit.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            var iconR = UiKit.Rect("Icon", _root);
            var le = iconR.gameObject.AddComponent<LayoutElement>();
            le.preferredWidth = le.minWidth = 18f;
            le.preferredHeight = le.minHeight = 18f;
            _icon = UiKit.Icon(iconR);
            _text = UiKit.Text(UiKit.Rect("Text", _root), "", "small_font", UiKit.CountOk,
                TextAlignmentOptions.MidlineLeft, 16f);
            _root.gameObject.SetActive(false);
        }

        /// <summary>`screen` is where the interaction happened; null centres on the layer.</summary>
        public void Show(string text, string iconId, Vector2? screen)
        {
            if (_root == null) return;
            _text.text = text ?? "";
            UiKit.SetIcon(_icon, iconId);
            _icon.gameObject.SetActive(_icon.sprite != null);
            var size = _layer.rect.size;
            Vector2 local;
            // A null camera is the one used for a screen-space overlay canvas; without a point, or
            // if conversion fails, the pill goes to the horizontal centre, 28 units up.
            _at = (screen.HasValue &&
                   RectTransformUtility.ScreenPointToLocalPointInRectangle(_layer, screen.Value, null, out local))
                ? local + new Vector2(0f, 14f)
                : new Vector2(size.x * 0.5f, 28f);
            _root.gameObject.SetActive(true);
            _root.SetAsLastSibling();
            // Rebuilding now gives _root.rect the new text's width before Tick clamps the position
            // with it.
            LayoutRebuilder.ForceRebuildLayoutImmediate(_root);
            _shownAt = Time.unscaledTime;
            Tick();
        }

        public void Tick()
        {
            if (_root == null || !_root.gameObject.activeSelf) return;
            float age = Time.unscaledTime - _shownAt;
            if (age > Life)
            {
                _root.gameObject.SetActive(false);
                return;
            }

            // Example: at age 1.05 the alpha is (1.2 - 1.05) / 0.3 = 0.5.
            _group.alpha = age < Life - Fade ? 1f : Mathf.Clamp01((Life - age) / Fade);
            var size = _layer.rect.size;
            float half = _root.rect.width * 0.5f + 4f;
            // Keeps the pill plus a 4-unit margin inside the layer, or centres it if the layer is
            // too narrow; a 100-wide pill in a 1000-wide layer gets half 54, so x is clamped to
            // 54..946.
            float cx = size.x > half * 2f ? Mathf.Clamp(_at.x, half, size.x - half) : size.x * 0.5f;
            float y = Mathf.Clamp(_at.y + Rise * Mathf.Min(1f, age / Life), 4f,
                Mathf.Max(4f, size.y - _root.rect.height - 4f));
            _root.anchoredPosition = new Vector2(Mathf.Round(cx), Mathf.Round(y));
        }

        public void Destroy()
        {
            if (_root != null) UnityEngine.Object.Destroy(_root.gameObject);
        }
    }

    /// <summary>Panel title-bar drag; reports each frame's screen delta.</summary>
    internal sealed class PanelDrag : MonoBehaviour, IDragHandler
    {
        public Action<Vector2> Move;

        public void OnDrag(PointerEventData e)
        {
            // Only the left button moves the panel.
            if (Move != null && e.button == PointerEventData.InputButton.Left) Move(e.delta);
        }
    }

    /// <summary>
    /// The HUD bar as its own pointer surface: `OnAt(fraction)` up the bar's height (0 top).
    /// </summary>
    internal sealed class BarDrag : MonoBehaviour, IPointerDownHandler, IDragHandler
    {
        public Action<float> OnAt;

        /// <summary>
        /// Reporting on press as well as drag lets a single click set the value.
        /// </summary>
        public void OnPointerDown(PointerEventData e) { Report(e); }

        public void OnDrag(PointerEventData e) { Report(e); }

        private void Report(PointerEventData e)
        {
            if (OnAt == null || e.button != PointerEventData.InputButton.Left) return;
            var tr = (RectTransform)transform;
            Vector2 local;
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(tr, e.position, e.pressEventCamera,
                out local)) return;
            var r = tr.rect;
            // A collapsed bar would divide by zero.
            if (r.height <= 0f) return;
            // Example: on a 200-tall bar, a point 50 below the top reports 0.25.
            OnAt(Mathf.Clamp01((r.yMax - local.y) / r.height));
        }
    }
}
