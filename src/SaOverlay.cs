using System.Linq;
using BepInEx.Logging;
using UnityEngine;

namespace GK2ShoppingList
{
    // GK2SydaVik: our own top canvas, the peer of GK2Codex's overlay.
    //
    // A canvas of our own, sorted above the game's window canvases, so our windows are never veiled by other
    // windows and draw over everything else on screen.
    internal static class SaOverlay
    {
        public static RectTransform WindowLayer { get { return _windowLayer; } }
        public static RectTransform ToastLayer { get { return _toastLayer; } }
        public static bool Built { get { return _go != null; } }

        /// <summary>
        /// Returns false while no UIBuildingWindow exists in a loaded scene to copy settings from,
        /// so the caller has to retry later. Once built, each call only re-fits to the current
        /// screen.
        /// </summary>
        public static bool Ensure()
        {
            if (_go != null && _sample != null) { Fit(); return true; }
            if (_sample == null)
            {
                // FindObjectsOfTypeAll also returns prefabs and assets. A valid scene limits it to
                // a live window.
                var w = Resources.FindObjectsOfTypeAll<UIBuildingWindow>()
                    .FirstOrDefault(x => x != null && x.gameObject.scene.IsValid());
                _sample = w != null ? w.GetComponent<Canvas>() : null;
                if (_sample == null) { return false; }
            }
            if (_go == null)
            {
                _go = new GameObject("GK2SydaVik_SettingsOverlay", typeof(RectTransform));
                // The overlay survives scene loads; only Destroy() removes it.
                Object.DontDestroyOnLoad(_go);
                _canvas = _go.AddComponent<Canvas>();
                _canvas.renderMode = RenderMode.ScreenSpaceOverlay;
                // Must stay above the game's window canvases, or its windows get covered.
                _canvas.sortingOrder = 30001;
                _canvas.pixelPerfect = false;
                _canvas.referencePixelsPerUnit = _sample.referencePixelsPerUnit;
                _go.AddComponent<UnityEngine.UI.GraphicRaycaster>();

                // Windows and toasts go under their own children, so a window never draws over the toasts.
                _windowLayer = UiKit.Rect("WindowLayer", _go.transform);
                _toastLayer = UiKit.Rect("ToastLayer", _go.transform);
                foreach (var r in new[] { _windowLayer, _toastLayer })
                {
                    r.anchorMin = Vector2.zero;
                    r.anchorMax = Vector2.zero;
                    r.pivot = Vector2.zero;
                }
                // Forces Fit to assign scaleFactor on the first pass.
                _lastScale = -1f;
                Fit();
            }
            return true;
        }

        // Our coordinates are the sample canvas's rect (960x540 when it has none yet), so a host-built panel
        // keeps its exact pixel geometry. The layers are anchored in the bottom-left corner at 0,0.
        public static void Fit()
        {
            if (_sample == null || _canvas == null) { return; }
            var srt = (RectTransform)_sample.transform;
            var srtCam = _sample.worldCamera != null ? _sample.worldCamera : Camera.main;
            float w, h;
            if (srt.rect.width > 1f && srt.rect.height > 1f) { w = srt.rect.width; h = srt.rect.height; }
            else { w = 960f; h = 540f; }

            // Where the sample canvas puts its rect on the screen.
            Vector2 o, max;
            if (_sample.renderMode == RenderMode.ScreenSpaceOverlay || srtCam == null)
            {
                o = Vector2.zero;
                max = new Vector2(Screen.width, Screen.height);
            }
            else
            {
                srt.GetWorldCorners(Corners);
                var p0 = (Vector2)srtCam.WorldToScreenPoint(Corners[0]);
                var p2 = (Vector2)srtCam.WorldToScreenPoint(Corners[2]);
                // Min/Max normalise the corners, so the origin and size do not depend on which way
                // the camera maps them.
                o = Vector2.Min(p0, p2);
                max = Vector2.Max(p0, p2);
            }
            var span = max - o;
            // A measurement that does not roughly cover the screen is meaningless for our top canvas: fall back
            // to the whole screen, preserving aspect.
            if (!(span.x > Screen.width * 0.5f && span.x < Screen.width * 1.05f
                && span.y > Screen.height * 0.5f && span.y < Screen.height * 1.05f))
            {
                var fs = Mathf.Min(Screen.width / w, Screen.height / h);
                span = new Vector2(w * fs, h * fs);
                o = (new Vector2(Screen.width, Screen.height) - span) * 0.5f;
            }
            // Example: a 1080-pixel-high span over h = 540 gives ss = 2, so one canvas unit is two
            // pixels.
            var ss = span.y / h;
            // The 0.001 tolerance keeps a steady scale from being reassigned on every call.
            if (Mathf.Abs(ss - _lastScale) > 0.001f) { _lastScale = ss; _canvas.scaleFactor = ss; }

            foreach (var l in new[] { _windowLayer, _toastLayer })
            {
                if (l == null) { continue; }
                // anchoredPosition is in canvas units, which the scale factor multiplies, so the
                // pixel offset is divided by ss. In the fallback example, (320, 0) becomes (160,
                // 0).
                l.anchoredPosition = o / ss;
                // The layers always take the sample's own units (for example 960x540), whatever
                // the screen size.
                l.sizeDelta = new Vector2(w, h);
            }
        }

        public static void SetActive(bool on)
        {
            if (_go != null && _go.activeSelf != on) { _go.SetActive(on); }
        }

        // Destroying the canvas takes the child rects with it: forget all.
        public static void Destroy()
        {
            // Errors are swallowed so the fields below are always reset. The next Ensure() then
            // rebuilds from scratch.
            try { if (_go != null) { Object.Destroy(_go); } } catch { }
            _go = null;
            _canvas = null;
            _sample = null;
            _windowLayer = null;
            _toastLayer = null;
            _lastScale = -1f;
        }

        private static GameObject _go;
        private static Canvas _canvas, _sample;
        private static RectTransform _windowLayer, _toastLayer;
        private static float _lastScale = -1f;
        private static readonly Vector3[] Corners = new Vector3[4];
    }
}
