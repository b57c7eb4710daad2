// Stand-in for Unity UI (UnityEngine, UnityEngine.UI: canvases, graphics, selectables, scroll views),
// used because the real engine can't be had here.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        float m_ScaleFactor = 1f;
        int m_SortingOrder;
        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }
        public bool overrideSorting { get; set; }
        public bool pixelPerfect { get; set; }
        public float referencePixelsPerUnit { get; set; } = 100f;
        public Canvas rootCanvas
        {
            get { Canvas r = this; for (var t = transform.parent; t != null; t = t.parent) { var c = t.GetComponent<Canvas>(); if (c != null) r = c; } return r; }
        }
        // The root's sortingOrder applies to nested canvases unless they override it.
        public int sortingOrder { get => m_SortingOrder; set => m_SortingOrder = value; }
        internal bool isRootCanvas => rootCanvas == this;
        internal int EffectiveOrder => isRootCanvas || overrideSorting ? m_SortingOrder : rootCanvas.EffectiveOrder;
        public float scaleFactor
        {
            get
            {
                if (!isRootCanvas) return rootCanvas.scaleFactor;
                var cs = GetComponent<UI.CanvasScaler>();
                return cs != null && cs.enabled ? cs.ComputeScale(m_ScaleFactor) : m_ScaleFactor;
            }
            set => m_ScaleFactor = value;
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        // Walks the groups above a GameObject the way Unity combines them.
        internal static void Combine(GameObject go, out float alpha, out bool interactable, out bool blocks)
        {
            alpha = 1f; interactable = true; blocks = true;
            // Every enabled group up to the root is combined, since this stub has no
            // ignoreParentGroups, which in Unity stops the walk at a group that sets it.
            for (var t = go.transform; t != null; t = t.parent)
                foreach (var g in t.gameObject.GetComponents<CanvasGroup>())
                    if (g.enabled) { alpha *= g.alpha; interactable &= g.interactable; blocks &= g.blocksRaycasts; }
        }
    }

    public static class RectTransformUtility
    {
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) => cam == null ? (Vector2)worldPoint : (Vector2)cam.WorldToScreenPoint(worldPoint);
        static Vector3 ScreenToWorld(Camera cam, Vector2 sp) => cam == null ? (Vector3)sp : cam.ScreenToWorldPoint(sp);
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = rect.InverseTransformPoint(ScreenToWorld(cam, screenPoint));
            return true;
        }
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out var lp);
            return rect.rect.Contains(lp);
        }
    }
}

namespace UnityEngine.UI
{
    public class GraphicRaycaster : BaseRaycaster { }

    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
        public enum ScreenMatchMode { MatchWidthOrHeight, Expand, Shrink }
        public ScaleMode uiScaleMode { get; set; }
        public Vector2 referenceResolution { get; set; } = new Vector2(800, 600);
        public ScreenMatchMode screenMatchMode { get; set; }
        public float matchWidthOrHeight { get; set; }
        public float scaleFactor { get; set; } = 1f;
        internal float ComputeScale(float fallback)
        {
            if (uiScaleMode == ScaleMode.ConstantPixelSize) return scaleFactor;
            // ConstantPhysicalSize falls back to the canvas's own scale factor here, whereas Unity
            // derives it from the screen DPI.
            if (uiScaleMode != ScaleMode.ScaleWithScreenSize) return fallback;
            float sx = Screen.width / referenceResolution.x, sy = Screen.height / referenceResolution.y;
            switch (screenMatchMode)
            {
                case ScreenMatchMode.Expand: return Mathf.Min(sx, sy);
                case ScreenMatchMode.Shrink: return Mathf.Max(sx, sy);
                default:
                    double l = Math.Log(sx, 2) + (Math.Log(sy, 2) - Math.Log(sx, 2)) * Mathf.Clamp01(matchWidthOrHeight);
                    return (float)Math.Pow(2, l);
            }
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        Color m_Color = Color.white;
        public virtual Color color { get => m_Color; set => m_Color = value; }
        public virtual bool raycastTarget { get; set; } = true;
        public virtual Material material { get; set; }
        public Canvas canvas => GetComponentInParent<Canvas>(true);
        public RectTransform rectTransform => transform as RectTransform;
        public virtual void SetNativeSize() { }
        // Layout sizes a graphic reports when a layout group or a fitter asks.
        internal virtual float PreferredWidth => -1;
        internal virtual float PreferredHeight => -1;
    }

    public abstract class MaskableGraphic : Graphic
    {
        public bool maskable { get; set; } = true;
    }

    public class Image : MaskableGraphic, ILayoutElement
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public Sprite sprite { get; set; }
        public Type type { get; set; }
        public bool preserveAspect { get; set; }
        public float fillAmount { get => m_Fill; set => m_Fill = Mathf.Clamp01(value); }
        float m_Fill = 1f;
        /// <summary>
        /// The sprite's pixel size is used as is, while Unity divides it by the sprite's
        /// pixelsPerUnit over the canvas's referencePixelsPerUnit, which gives the same result only
        /// when the two match.
        /// </summary>
        public override void SetNativeSize() { if (sprite != null) rectTransform.sizeDelta = sprite.rect.size; }
        /// <summary>
        /// Sliced and Tiled images report 0 here, whereas Unity reports the size of the sprite's
        /// borders for them.
        /// </summary>
        internal override float PreferredWidth => sprite != null && type != Type.Sliced && type != Type.Tiled ? sprite.rect.width : 0;
        internal override float PreferredHeight => sprite != null && type != Type.Sliced && type != Type.Tiled ? sprite.rect.height : 0;
        public float minWidth => 0; public float preferredWidth => PreferredWidth; public float flexibleWidth => -1;
        public float minHeight => 0; public float preferredHeight => PreferredHeight; public float flexibleHeight => -1;
        public int layoutPriority => 0;
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
        public Rect uvRect { get; set; } = new Rect(0, 0, 1, 1);
        public override void SetNativeSize() { if (texture != null) rectTransform.sizeDelta = new Vector2(texture.width, texture.height); }
    }

    public class Mask : UIBehaviour { }
    [RequireComponent(typeof(RectTransform))]
    public class RectMask2D : UIBehaviour
    {
    }

    // ---- selectables ----

    public struct ColorBlock
    {
        public Color normalColor { get; set; }
        public Color highlightedColor { get; set; }
        public Color pressedColor { get; set; }
        public float colorMultiplier { get; set; }
        public static ColorBlock defaultColorBlock => new ColorBlock
        {
            normalColor = Color.white, highlightedColor = new Color(0.96f, 0.96f, 0.96f), pressedColor = new Color(0.78f, 0.78f, 0.78f),
            colorMultiplier = 1,
        };
    }

    public struct Navigation
    {
        [Flags] public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }
        public Mode mode { get; set; }
        public static Navigation defaultNavigation => new Navigation { mode = Mode.Automatic };
    }

    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        public enum Transition { None, ColorTint, SpriteSwap, Animation }
        public bool interactable { get; set; } = true;
        public Transition transition { get; set; } = Transition.ColorTint;
        /// <summary>
        /// colors and transition are only stored by this class, while Unity's Selectable tints
        /// targetGraphic with them as the control is hovered, pressed or disabled.
        /// </summary>
        public ColorBlock colors { get; set; } = ColorBlock.defaultColorBlock;
        public Navigation navigation { get; set; } = Navigation.defaultNavigation;
        public Graphic targetGraphic { get; set; }
        public Image image { get => targetGraphic as Image; set => targetGraphic = value; }
        /// <summary>Stand-in only: true while the pointer is over it / pressing it.</summary>
        public bool IsHovered { get; private set; }
        public bool IsPressed { get; private set; }
        protected override void OnDisable() { IsHovered = IsPressed = false; }
        public virtual bool IsInteractable()
        {
            if (!interactable) return false;
            CanvasGroup.Combine(gameObject, out _, out bool ok, out _);
            return ok;
        }
        public virtual void Select() => EventSystem.current?.SetSelectedGameObject(gameObject);
        public virtual void OnPointerDown(PointerEventData e)
        {
            if (e.button != PointerEventData.InputButton.Left) return;
            if (IsInteractable() && navigation.mode != Navigation.Mode.None) EventSystem.current?.SetSelectedGameObject(gameObject, e);
            IsPressed = true;
        }
        public virtual void OnPointerUp(PointerEventData e) { if (e.button == PointerEventData.InputButton.Left) IsPressed = false; }
        public virtual void OnPointerEnter(PointerEventData e) => IsHovered = true;
        public virtual void OnPointerExit(PointerEventData e) => IsHovered = false;
        public virtual void OnSelect(BaseEventData e) { }
        public virtual void OnDeselect(BaseEventData e) { }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
        /// <summary>
        /// Only a left click invokes onClick here, while Unity's Button also invokes it on a submit
        /// event, such as Return pressed while it is selected.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData e)
        {
            if (e.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable()) onClick.Invoke();
        }
    }

    // Scrolling moves the content inside the viewport and keeps it within bounds (Elastic acts as Clamped).
    public class ScrollRect : UIBehaviour, IScrollHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }
        [Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }
        public RectTransform content { get; set; }
        public RectTransform viewport { get; set; }
        public bool horizontal { get; set; } = true;
        public bool vertical { get; set; } = true;
        public MovementType movementType { get; set; } = MovementType.Elastic;
        /// <summary>
        /// inertia is only stored, and content stops as soon as a drag ends, whereas Unity keeps it
        /// moving and slowing down.
        /// </summary>
        public bool inertia { get; set; } = true;
        public float scrollSensitivity { get; set; } = 1f;
        public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();
        RectTransform View => viewport != null ? viewport : transform as RectTransform;

        Rect ContentInView()
        {
            var c = new Vector3[4];
            content.GetWorldCorners(c);
            Vector3 a = View.InverseTransformPoint(c[0]), b = View.InverseTransformPoint(c[2]);
            return Rect.MinMaxRect(a.x, a.y, b.x, b.y);
        }
        float GetNormalized(int axis)
        {
            if (content == null) return 0;
            Rect v = View.rect, c = ContentInView();
            float cs = c.size[axis], vs = v.size[axis];
            if (cs <= vs) return v.min[axis] > c.min[axis] ? 1 : 0;
            return (v.min[axis] - c.min[axis]) / (cs - vs);
        }
        void SetNormalized(float value, int axis)
        {
            if (content == null) return;
            Rect v = View.rect, c = ContentInView();
            Vector2 ap = content.anchoredPosition;
            ap[axis] += v.min[axis] - value * (c.size[axis] - v.size[axis]) - c.min[axis];
            Move(ap);
        }
        public float horizontalNormalizedPosition { get => GetNormalized(0); set => SetNormalized(value, 0); }
        public float verticalNormalizedPosition { get => GetNormalized(1); set => SetNormalized(value, 1); }
        public Vector2 normalizedPosition => new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition);

        void Move(Vector2 ap)
        {
            if (!horizontal) ap.x = content.anchoredPosition.x;
            if (!vertical) ap.y = content.anchoredPosition.y;
            Vector2 old = content.anchoredPosition;
            content.anchoredPosition = ap;
            if (movementType != MovementType.Unrestricted) content.anchoredPosition += Overshoot();
            if (content.anchoredPosition == old) return;
            onValueChanged.Invoke(normalizedPosition);
        }
        // How far the content must move back to cover the view (or to sit at its top/left when smaller).
        Vector2 Overshoot()
        {
            Rect v = View.rect, c = ContentInView();
            Vector2 off = Vector2.zero;
            for (int ax = 0; ax < 2; ax++)
            {
                if (c.size[ax] <= v.size[ax]) off[ax] = ax == 0 ? v.min[ax] - c.min[ax] : v.max[ax] - c.max[ax];
                else if (c.min[ax] > v.min[ax]) off[ax] = v.min[ax] - c.min[ax];
                else if (c.max[ax] < v.max[ax]) off[ax] = v.max[ax] - c.max[ax];
            }
            return off;
        }
        public virtual void OnScroll(PointerEventData data)
        {
            if (!IsActive() || content == null) return;
            Vector2 d = data.scrollDelta;
            d.y *= -1;
            if (vertical && !horizontal) { if (Mathf.Abs(d.x) > Mathf.Abs(d.y)) d.y = d.x; d.x = 0; }
            if (horizontal && !vertical) { if (Mathf.Abs(d.y) > Mathf.Abs(d.x)) d.x = d.y; d.y = 0; }
            Move(content.anchoredPosition + d * scrollSensitivity);
        }
        public virtual void OnBeginDrag(PointerEventData e) { }
        public virtual void OnDrag(PointerEventData e)
        {
            if (e.button != PointerEventData.InputButton.Left || !IsActive() || content == null) return;
            Vector3 s = content.lossyScale;
            Move(content.anchoredPosition + new Vector2(e.delta.x / (s.x == 0 ? 1 : s.x), e.delta.y / (s.y == 0 ? 1 : s.y)));
        }
        public virtual void OnEndDrag(PointerEventData e) { }
    }
}
