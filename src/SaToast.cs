using System;
using TMPro;
using UnityEngine;

namespace GK2ShoppingList
{
    /// The window's own toast.
    internal static class SaToast
    {
        private static RectTransform _root;
        private static TextMeshProUGUI _text;
        private static float _until;

        public static void Show(string text)
        {
            try
            {
                // An empty text shows nothing and leaves any current toast as it is.
                if (string.IsNullOrEmpty(text)) return;
                if (!SaOverlay.Ensure()) return;
                SaOverlay.SetActive(true);
                Prepare();
                if (_root == null) return;
                _text.text = text;
                _root.gameObject.SetActive(true);
                // The toast stays up for 7 s of unscaled time, so a pause does not stop the
                // countdown.
                _until = Time.unscaledTime + 7f;
            }
            catch (Exception e) { Plugin.Log.LogWarning("Settings window: toast: " + e.Message); }
        }

        // Builds the toast hidden ahead of its first use (the warm-up calls it).
        public static void Prepare()
        {
            try
            {
                if (!SaOverlay.Ensure()) return;
                if (_root == null)
                {
                    _root = UiKit.Rect("Toast", SaOverlay.ToastLayer);
                    _root.anchorMin = new Vector2(.5f, 0f);
                    _root.anchorMax = new Vector2(.5f, 0f);
                    _root.pivot = new Vector2(.5f, 0f);
                    _root.anchoredPosition = new Vector2(0f, 26f);
                    _root.sizeDelta = new Vector2(760f, 30f);
                    UiKit.Img(_root, UiKit.SprPlate);
                    _text = UiKit.Text(UiKit.Stretch(UiKit.Rect("T", _root), 10f, 0f, 10f, 0f), "", "small_font",
                        UiKit.Gold, TextAlignmentOptions.Center, 14f);
                    _root.gameObject.SetActive(false);
                }
            }
            catch (Exception e) { Plugin.Log.LogWarning("Settings window: toast: " + e.Message); }
        }

        public static void Tick()
        {
            if (_root != null && _root.gameObject.activeSelf && Time.unscaledTime > _until)
                _root.gameObject.SetActive(false);
        }

        public static void Destroy()
        {
            // Only the references are dropped. The objects themselves are expected to go with the
            // overlay.
            _root = null; _text = null;
        }
    }
}
