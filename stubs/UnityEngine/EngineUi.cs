// Stand-in for Unity's UI input handling (the part of UnityEngine that turns the mouse into UI events),
// used because the real engine can't be had here. These Engine members let the host read and act on the UI.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    /// <summary>A text shown on a canvas: its GameObject, its text and its depth below the canvas.</summary>
    public readonly struct UiText
    {
        public readonly GameObject GameObject;
        public readonly string Text;
        public readonly int Depth;
        public UiText(GameObject go, string text, int depth) { GameObject = go; Text = text; Depth = depth; }
        public override string ToString() => new string(' ', Depth * 2) + Text;
    }

    public static partial class Engine
    {
        static GameObject s_Hovered;

        /// <summary>Texts (TMP_Text) under canvases, in hierarchy order: active, enabled, canvas enabled, CanvasGroup alpha above 0.</summary>
        public static List<UiText> VisibleTexts()
        {
            var l = new List<UiText>();
            foreach (var t in s_Roots.ToArray()) Walk(t, null, 0, 1f, l);
            return l;
        }
        static void Walk(Transform t, Canvas canvas, int depth, float alpha, List<UiText> l)
        {
            var go = t.gameObject;
            if (!go.activeSelf) return;
            var c = go.GetComponent<Canvas>();
            if (c != null)
            {
                if (!c.enabled) return;
                if (canvas == null) depth = 0;
                canvas = c;
            }
            foreach (var g in go.GetComponents<CanvasGroup>()) if (g.enabled) alpha *= g.alpha;
            if (alpha <= 0) return;
            if (canvas != null)
                foreach (var comp in go.GetComponents<Graphic>())
                {
                    if (!comp.enabled) continue;
                    string s = (comp as TMPro.TMP_Text)?.text;
                    if (!string.IsNullOrEmpty(s)) l.Add(new UiText(go, s, depth));
                }
            foreach (var ch in t.m_Children.ToArray()) Walk(ch, canvas, canvas != null ? depth + 1 : 0, alpha, l);
        }

        /// <summary>The Nth visible text's GameObject whose text (rich-text tags removed) contains TEXT, ignoring case.</summary>
        public static GameObject FindText(string text, int nth = 1)
        {
            foreach (var t in VisibleTexts())
                if (TMPro.TextMeasure.Plain(t.Text, true).IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0 && --nth == 0) return t.GameObject;
            return null;
        }

        // ---- raycasts ----

        /// <summary>Raycast targets (enabled Graphic with raycastTarget, under an enabled canvas, not blocked by a
        /// CanvasGroup, inside its masks) at a screen point, topmost first.</summary>
        public static List<RaycastResult> RaycastAll(Vector2 screen)
        {
            var hits = new List<(RaycastResult r, int order, int index)>();
            int index = 0;
            foreach (var t in s_Roots.ToArray()) Cast(t, null, screen, hits, ref index);
            hits.Sort((a, b) => a.order != b.order ? b.order.CompareTo(a.order) : b.index.CompareTo(a.index));
            return hits.ConvertAll(h => h.r);
        }
        static void Cast(Transform t, Canvas canvas, Vector2 screen, List<(RaycastResult, int, int)> hits, ref int index)
        {
            var go = t.gameObject;
            if (!go.activeSelf) return;
            var c = go.GetComponent<Canvas>();
            if (c != null) { if (!c.enabled) return; canvas = c; }
            var rt = t as RectTransform;
            Camera cam = canvas != null && canvas.renderMode != RenderMode.ScreenSpaceOverlay ? canvas.rootCanvas.worldCamera : null;
            if (rt != null && canvas != null)
            {
                bool masked = false;
                foreach (var m in go.GetComponents<UIBehaviour>())
                    if ((m is RectMask2D || m is Mask) && m.enabled && !RectTransformUtility.RectangleContainsScreenPoint(rt, screen, cam)) masked = true;
                if (masked) return;
                foreach (var g in go.GetComponents<Graphic>())
                {
                    index++;
                    if (!g.enabled || !g.raycastTarget || !RectTransformUtility.RectangleContainsScreenPoint(rt, screen, cam)) continue;
                    CanvasGroup.Combine(go, out _, out _, out bool blocks);
                    if (!blocks) continue;
                    var r = new RaycastResult { gameObject = go, module = canvas.GetComponent<BaseRaycaster>(), screenPosition = screen, worldPosition = t.position, depth = index, sortingOrder = canvas.EffectiveOrder };
                    hits.Add((r, canvas.EffectiveOrder, index));
                    break;
                }
            }
            foreach (var ch in t.m_Children.ToArray()) Cast(ch, canvas, screen, hits, ref index);
        }
        internal static GameObject RaycastTop(Vector2 screen) { var l = RaycastAll(screen); return l.Count > 0 ? l[0].gameObject : null; }

        /// <summary>The screen point at the centre of a UI element (or the mouse position for a non-UI object).</summary>
        public static Vector2 ScreenCenter(GameObject go)
        {
            if (!(go.transform is RectTransform rt)) return Input.mousePosition;
            var corners = new Vector3[4];
            rt.GetWorldCorners(corners);
            var canvas = go.GetComponentInParent<Canvas>(true);
            Camera cam = canvas != null && canvas.renderMode != RenderMode.ScreenSpaceOverlay ? canvas.rootCanvas.worldCamera : null;
            return RectTransformUtility.WorldToScreenPoint(cam, (corners[0] + corners[2]) * 0.5f);
        }

        // ---- pointer actions ----

        static PointerEventData Pointer(GameObject go, int button)
        {
            Vector2 at = ScreenCenter(go);
            Input.mousePosition = at;
            var rc = new RaycastResult { gameObject = go, screenPosition = at, module = go.GetComponentInParent<Canvas>(true)?.GetComponent<BaseRaycaster>() };
            return new PointerEventData(EventSystems.EventSystem.current)
            {
                button = (PointerEventData.InputButton)button, position = at, pressPosition = at, pointerCurrentRaycast = rc, pointerPressRaycast = rc,
                pointerEnter = go, clickCount = 1, eligibleForClick = true, pointerId = -1 - button,
            };
        }

        /// <summary>Moves the pointer onto GO: IPointerExitHandler for what it leaves, IPointerEnterHandler for GO and its parents (null: leave all).</summary>
        public static void Hover(GameObject go)
        {
            if (s_Hovered == go && go != null) return;
            var data = go != null ? Pointer(go, 0) : new PointerEventData(EventSystems.EventSystem.current) { position = Input.mousePosition };
            var old = new List<GameObject>(); for (var t = s_Hovered ? s_Hovered.transform : null; t != null; t = t.parent) old.Add(t.gameObject);
            var now = new List<GameObject>(); for (var t = go ? go.transform : null; t != null; t = t.parent) now.Add(t.gameObject);
            foreach (var o in old) if (!now.Contains(o)) ExecuteEvents.Execute(o, data, ExecuteEvents.pointerExitHandler);
            s_Hovered = go;
            for (int i = now.Count - 1; i >= 0; i--) if (!old.Contains(now[i])) ExecuteEvents.Execute(now[i], data, ExecuteEvents.pointerEnterHandler);
        }

        static PointerEventData Press(GameObject go, int button)
        {
            Hover(go);
            var data = Pointer(go, button);
            var es = EventSystems.EventSystem.current;
            var selectable = ExecuteEvents.GetEventHandler<ISelectHandler>(go);
            if (es != null && selectable != es.currentSelectedGameObject) es.SetSelectedGameObject(null, data);
            var pressed = ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.pointerDownHandler);
            data.pointerClick = ExecuteEvents.GetEventHandler<IPointerClickHandler>(go);
            data.pointerPress = pressed ?? data.pointerClick;
            data.rawPointerPress = go;
            data.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(go);
            if (data.pointerDrag != null) ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.initializePotentialDrag);
            return data;
        }

        /// <summary>Clicks GO with a mouse button (0 left, 1 right, 2 middle): pointer down, up and click, each sent to
        /// GO or its nearest parent that handles it (Button.onClick and Toggle fire on a left click). True if anything handled it.</summary>
        public static bool Click(GameObject go, int button = 0)
        {
            if (!go || !go.activeInHierarchy) return false;
            var data = Press(go, button);
            bool handled = data.pointerPress != null || data.pointerClick != null;
            if (data.pointerPress != null) ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
            if (data.pointerClick != null && data.eligibleForClick) ExecuteEvents.Execute(data.pointerClick, data, ExecuteEvents.pointerClickHandler);
            return handled;
        }

        /// <summary>Drags GO by (dx, dy) screen pixels in STEPS moves: down, begin drag, drag, up, end drag. True if a drag handler took it.</summary>
        public static bool Drag(GameObject go, float dx, float dy, int steps = 1, int button = 0)
        {
            if (!go || !go.activeInHierarchy) return false;
            var data = Press(go, button);
            var target = data.pointerDrag;
            if (target != null)
            {
                data.eligibleForClick = false;
                data.dragging = true;
                ExecuteEvents.Execute(target, data, ExecuteEvents.beginDragHandler);
                steps = Math.Max(1, steps);
                var step = new Vector2(dx / steps, dy / steps);
                for (int i = 0; i < steps; i++)
                {
                    data.delta = step;
                    data.position += step;
                    Input.mousePosition = data.position;
                    ExecuteEvents.Execute(target, data, ExecuteEvents.dragHandler);
                }
            }
            if (data.pointerPress != null) ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
            if (target != null)
            {
                data.dragging = false;
                ExecuteEvents.Execute(target, data, ExecuteEvents.endDragHandler);
            }
            return target != null;
        }

        /// <summary>Turns the mouse wheel by DY over GO (also sets Input.mouseScrollDelta for this frame): IScrollHandler on GO or its nearest parent.</summary>
        public static bool ScrollOver(GameObject go, float dy)
        {
            if (!go || !go.activeInHierarchy) return false;
            Hover(go);
            var data = Pointer(go, 0);
            data.scrollDelta = new Vector2(0, dy);
            Scroll(dy);
            return ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.scrollHandler) != null;
        }

        /// <summary>Types into the selected TMP_InputField. '\n' submits, '\b' deletes.
        /// False when no input field is selected and focused.</summary>
        public static bool TypeText(string text)
        {
            var sel = EventSystems.EventSystem.current != null ? EventSystems.EventSystem.current.currentSelectedGameObject : null;
            if (sel == null) return false;
            var tmp = sel.GetComponent<TMPro.TMP_InputField>();
            if (tmp == null || !tmp.isFocused) return false;
            tmp.TypeChars(text);
            return true;
        }
    }
}
