// Stand-in for Unity UI's auto layout (UnityEngine.UI: layout groups, LayoutElement, ContentSizeFitter,
// LayoutRebuilder), used because the real engine can't be had here.
// Layout runs in two passes (widths, then heights), top-down, at the end of each frame and on
// LayoutRebuilder.ForceRebuildLayoutImmediate; preferred sizes are computed bottom-up on demand.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Sizes and places UI children. LayoutUtility reads min, preferred and flexible sizes from the
    /// layout elements on an object, keeps the highest-priority value and caches results during a
    /// pass. Layout groups work out their own sizes from their children and then position those
    /// children, and LayoutRebuilder runs the fitters before the groups at each level.
    /// </summary>
    public interface ILayoutElement
    {
        float minWidth { get; }
        float preferredWidth { get; }
        float flexibleWidth { get; }
        float minHeight { get; }
        float preferredHeight { get; }
        float flexibleHeight { get; }
        int layoutPriority { get; }
    }
    public interface ILayoutIgnorer { bool ignoreLayout { get; } }

    public class LayoutElement : UIBehaviour, ILayoutElement, ILayoutIgnorer
    {
        public bool ignoreLayout { get; set; }
        public float minWidth { get; set; } = -1;
        public float minHeight { get; set; } = -1;
        public float preferredWidth { get; set; } = -1;
        public float preferredHeight { get; set; } = -1;
        public float flexibleWidth { get; set; } = -1;
        public float flexibleHeight { get; set; } = -1;
        public int layoutPriority { get; set; } = 1;
    }

    public static class LayoutUtility
    {
        enum P { Min, Pref, Flex }
        // During one layout pass sizes along the pass's axis don't change what children prefer, so values are cached.
        static Dictionary<(RectTransform, int, P), float> s_Cache;
        internal static void Cache(bool on) => s_Cache = on ? new Dictionary<(RectTransform, int, P), float>() : null;
        static float Get(RectTransform rt, int axis, P p, float fallback)
        {
            if (rt == null) return fallback;
            if (s_Cache != null && s_Cache.TryGetValue((rt, axis, p), out float hit)) return hit;
            float v = Compute(rt, axis, p, fallback);
            if (s_Cache != null) s_Cache[(rt, axis, p)] = v;
            return v;
        }
        static float Compute(RectTransform rt, int axis, P p, float fallback)
        {
            int prio = int.MinValue; float best = fallback;
            foreach (var c in rt.GetComponents<Component>())
            {
                if (!(c is ILayoutElement le) || (c is Behaviour b && !b.isActiveAndEnabled)) continue;
                float v = p switch
                {
                    P.Min => axis == 0 ? le.minWidth : le.minHeight,
                    P.Pref => axis == 0 ? le.preferredWidth : le.preferredHeight,
                    _ => axis == 0 ? le.flexibleWidth : le.flexibleHeight,
                };
                if (v < 0) continue;
                if (le.layoutPriority > prio) { prio = le.layoutPriority; best = v; }
                else if (le.layoutPriority == prio && v > best) best = v;
            }
            return best;
        }
        public static float GetMinSize(RectTransform rt, int axis) => Get(rt, axis, P.Min, 0);
        public static float GetPreferredSize(RectTransform rt, int axis) => Math.Max(GetMinSize(rt, axis), Get(rt, axis, P.Pref, 0));
        public static float GetFlexibleSize(RectTransform rt, int axis) => Get(rt, axis, P.Flex, 0);
        public static float GetPreferredWidth(RectTransform rt) => GetPreferredSize(rt, 0);
        public static float GetPreferredHeight(RectTransform rt) => GetPreferredSize(rt, 1);
        internal static bool Ignored(RectTransform rt)
        {
            foreach (var c in rt.GetComponents<ILayoutIgnorer>()) if (c.ignoreLayout && (!(c is Behaviour b) || b.isActiveAndEnabled)) return true;
            return false;
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour, ILayoutElement
    {
        public RectOffset padding { get; set; } = new RectOffset();
        public TextAnchor childAlignment { get; set; }
        public RectTransform rectTransform => transform as RectTransform;
        protected List<RectTransform> rectChildren
        {
            get
            {
                var l = new List<RectTransform>();
                foreach (Transform t in transform)
                    if (t is RectTransform r && t.gameObject.activeInHierarchy && !LayoutUtility.Ignored(r)) l.Add(r);
                return l;
            }
        }
        internal abstract float Calc(int axis, int what); // 0 min, 1 preferred, 2 flexible
        internal abstract void SetAlong(int axis);
        public virtual float minWidth => Calc(0, 0);
        public virtual float preferredWidth => Calc(0, 1);
        public virtual float flexibleWidth => Calc(0, 2);
        public virtual float minHeight => Calc(1, 0);
        public virtual float preferredHeight => Calc(1, 1);
        public virtual float flexibleHeight => Calc(1, 2);
        public virtual int layoutPriority => 0;
        protected float Pad(int axis) => axis == 0 ? padding.horizontal : padding.vertical;
        protected float Start(int axis) => axis == 0 ? padding.left : padding.top;
        protected float Align(int axis)
        {
            int a = (int)childAlignment;
            return axis == 0 ? (a % 3) * 0.5f : (a / 3) * 0.5f;
        }
        // Places a child at POS from the left (x) or the top (y), anchored to that edge.
        protected static void Place(RectTransform c, int axis, float pos, float size, bool setSize)
        {
            Vector2 mn = c.anchorMin, mx = c.anchorMax;
            // Only this axis of the anchors moves to the left or top edge, whereas Unity's layout
            // groups set both anchor axes to the top-left corner whenever they place a child.
            mn[axis] = mx[axis] = axis == 0 ? 0 : 1;
            c.anchorMin = mn; c.anchorMax = mx;
            if (setSize) { var sd = c.sizeDelta; sd[axis] = size; c.sizeDelta = sd; }
            else size = c.rect.size[axis];
            var ap = c.anchoredPosition;
            ap[axis] = axis == 0 ? pos + size * c.pivot.x : -pos - size * (1 - c.pivot.y);
            c.anchoredPosition = ap;
        }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing { get; set; }
        public bool childForceExpandWidth { get; set; } = true;
        public bool childForceExpandHeight { get; set; } = true;
        public bool childControlWidth { get; set; } = true;
        public bool childControlHeight { get; set; } = true;
        public bool reverseArrangement { get; set; }
        internal abstract bool Vertical { get; }
        bool Control(int axis) => axis == 0 ? childControlWidth : childControlHeight;
        bool Expand(int axis) => axis == 0 ? childForceExpandWidth : childForceExpandHeight;
        void Sizes(RectTransform c, int axis, out float min, out float pref, out float flex)
        {
            if (Control(axis)) { min = LayoutUtility.GetMinSize(c, axis); pref = LayoutUtility.GetPreferredSize(c, axis); flex = LayoutUtility.GetFlexibleSize(c, axis); }
            else { min = pref = c.rect.size[axis]; flex = 0; }
            if (Expand(axis)) flex = Math.Max(flex, 1);
        }
        internal override float Calc(int axis, int what)
        {
            bool main = (axis == 1) == Vertical;
            var kids = rectChildren;
            float total = 0;
            foreach (var c in kids)
            {
                Sizes(c, axis, out float mn, out float pf, out float fx);
                float v = what == 0 ? mn : what == 1 ? Math.Max(mn, pf) : fx;
                total = main ? total + v : Math.Max(total, v);
            }
            if (what == 2) return total;
            if (main && kids.Count > 1) total += spacing * (kids.Count - 1);
            return total + Pad(axis);
        }
        internal override void SetAlong(int axis)
        {
            var kids = rectChildren;
            if (reverseArrangement) kids.Reverse();
            float inner = rectTransform.rect.size[axis] - Pad(axis);
            bool main = (axis == 1) == Vertical;
            if (!main)
            {
                foreach (var c in kids)
                {
                    Sizes(c, axis, out float mn, out float pf, out float fx);
                    float size = Control(axis) ? Mathf.Clamp(inner, mn, fx > 0 ? Math.Max(inner, pf) : pf) : c.rect.size[axis];
                    Place(c, axis, Start(axis) + (inner - size) * Align(axis), size, Control(axis));
                }
                return;
            }
            float sum = 0, flexSum = 0;
            var pref = new float[kids.Count];
            for (int i = 0; i < kids.Count; i++)
            {
                Sizes(kids[i], axis, out float mn, out float pf, out float fx);
                pref[i] = Math.Max(mn, pf); sum += pref[i]; flexSum += fx;
            }
            sum += spacing * Math.Max(0, kids.Count - 1);
            float extra = inner - sum, pos = Start(axis);
            if (extra > 0 && (flexSum == 0 || !Control(axis))) pos += extra * Align(axis);
            for (int i = 0; i < kids.Count; i++)
            {
                // Each child starts at its preferred size even when the inner space is smaller, so
                // children overflow; Unity shrinks them toward their min sizes in proportion to
                // the shortfall. Example: inner 80 with two children of min 30 and preferred 50
                // gives 50 each here, but 40 each in Unity.
                float size = pref[i];
                if (extra > 0 && flexSum > 0 && Control(axis)) { Sizes(kids[i], axis, out _, out _, out float fx); size += extra * fx / flexSum; }
                Place(kids[i], axis, pos, size, Control(axis));
                pos += (Control(axis) ? size : kids[i].rect.size[axis]) + spacing;
            }
        }
    }
    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { internal override bool Vertical => false; }
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { internal override bool Vertical => true; }


    [RequireComponent(typeof(RectTransform))]
    public class ContentSizeFitter : UIBehaviour
    {
        public enum FitMode { Unconstrained, MinSize, PreferredSize }
        public FitMode horizontalFit { get; set; }
        public FitMode verticalFit { get; set; }
        internal void Fit(int axis)
        {
            var mode = axis == 0 ? horizontalFit : verticalFit;
            if (mode == FitMode.Unconstrained) return;
            var rt = (RectTransform)transform;
            float size = mode == FitMode.MinSize ? LayoutUtility.GetMinSize(rt, axis) : LayoutUtility.GetPreferredSize(rt, axis);
            rt.SetSizeWithCurrentAnchors((RectTransform.Axis)axis, size);
        }
    }


    public static class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            if (layoutRoot == null) return;
            bool outer = !s_Running;
            s_Running = true;
            try
            {
                LayoutUtility.Cache(true); Apply(layoutRoot, 0);
                LayoutUtility.Cache(true); Apply(layoutRoot, 1);
            }
            finally { LayoutUtility.Cache(false); if (outer) s_Running = false; }
        }
        static bool s_Running;
        static void Apply(RectTransform rt, int axis)
        {
            if (!rt.gameObject.activeInHierarchy) return;
            foreach (var f in rt.GetComponents<ContentSizeFitter>()) if (f.isActiveAndEnabled) f.Fit(axis);
            foreach (var g in rt.GetComponents<LayoutGroup>()) if (g.isActiveAndEnabled) g.SetAlong(axis);
            foreach (Transform c in rt) if (c is RectTransform r) Apply(r, axis);
        }
        // Runs layout under every root canvas (end of each frame).
        internal static void RebuildAll()
        {
            foreach (var go in Engine.s_GameObjects.ToArray())
            {
                if (go.m_Destroyed || !go.activeInHierarchy) continue;
                var c = go.GetComponent<Canvas>();
                if (c != null && c.isRootCanvas && go.transform is RectTransform rt) ForceRebuildLayoutImmediate(rt);
            }
        }
    }

    // Legacy input field: only its text (typing goes to TMP_InputField).
    public class InputField : Selectable
    {
        public string text { get; set; } = "";
        /// <summary>
        /// This is always false here, while Unity's is true while the field is being edited.
        /// </summary>
        public bool isFocused => false;
    }
}
