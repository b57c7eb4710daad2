using System;
using System.Collections.Generic;
using LazyBearTechnology;
using UnityEngine;
using UnityEngine.UI;

namespace GK2ShoppingList
{
    internal sealed class SaWindowData : LazyWidgetDataBase
    {
        public static readonly SaWindowData Instance = new SaWindowData();
    }

    // GK2SydaVik: GK2's own windowing (LazyWindow) shows the window: its stack and its modal handling
    // apply. Input is GK2's own too: Init() registers this window's GameKey delegates through the window
    // stack. DON'T add an additional per-frame input poll: the delegate and a poll would both act on the
    // same press.
    internal sealed class SaWindowHost : LazyWindow<SaWindowData>
    {
        private Func<bool> _onBack;

        public static SaWindowHost Make(GameObject root, Func<bool> onBack)
        {
            // Without a raycaster on the root, its buttons would get no pointer input.
            if (root.GetComponent<GraphicRaycaster>() == null) { root.AddComponent<GraphicRaycaster>(); }
            var host = root.AddComponent<SaWindowHost>();
            host._onBack = onBack;
            // Must be set before Init(), which registers the window with the stack.
            host.isModalWindow = true;
            host.Init();
            return host;
        }

        public void Show() { if (!IsShown) { Open(SaWindowData.Instance); } }
        /// <summary>
        /// Closes without the close callback, so dismissing from code does not run the back
        /// handler.
        /// </summary>
        public void Dismiss() { if (IsShown) { CloseWithoutCallback(); } }

        protected override void SubscribePermanentEvents()
        {
            LazyWindowsStackController.OnWindowBecameVisibleInStack += StackVisible;
            LazyWindowsStackController.OnWindowBecameHiddenInStack += StackHidden;
        }

        // The widget's own stack bookkeeping is reached via these permanent subscriptions, with a sender
        // filter (both events pass the widget).
        private void StackVisible(LazyWidgetBase window) { if (window == this && IsShown) { OnBecameVisibleInStack(); } }
        private void StackHidden(LazyWidgetBase window) { if (window == this && IsShown) { OnBecameHiddenInStack(); } }

        // Unsubscribe and close the window if it is still shown when its root is destroyed.
        private void OnDestroy()
        {
            LazyWindowsStackController.OnWindowBecameVisibleInStack -= StackVisible;
            LazyWindowsStackController.OnWindowBecameHiddenInStack -= StackHidden;
            // The close may fail during teardown; errors are ignored so destruction goes on.
            try { if (IsShown) { CloseWithoutCallback(); } } catch { }
        }

        protected override bool OnPressedBack()
        {
            try { if (_onBack != null) { _onBack(); } }
            catch (Exception ex) { Plugin.Log.LogWarning("Settings window: back: " + ex.Message); }
            // Always true: Back counts as handled even when the callback is missing or throws.
            return true;
        }

        // The map must be COMPLETE: every GameKey the window answers to is listed, only Back acts.
        protected override Dictionary<GameKey, Func<bool>> GetGameKeyDelegates()
        {
            // Returning false leaves these keys unhandled here, yet listing them keeps them in the
            // window's map.
            Func<bool> no = () => false;
            return new Dictionary<GameKey, Func<bool>>
            {
                { GameKey.Back, OnPressedBack },
                { GameKey.Select, no },
                { GameKey.Left, no },
                { GameKey.Right, no },
                { GameKey.Up, no },
                { GameKey.Down, no },
                { GameKey.DpadLeft, no },
                { GameKey.DpadRight, no },
                { GameKey.DpadUp, no },
                { GameKey.DpadDown, no }
            };
        }

        // Nothing overrides the pad hints: the visible UI is the labeled buttons.
        protected override void PrintTips() { }
        protected override void TestDraw() { }
    }
}
