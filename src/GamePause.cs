/*
 * Pauses the game by calling MainGame's PauseGame through reflection, and unpauses it later only
 * if this class made that pause. Acquire acts only when the plugin's PauseGame setting is on, the
 * game is in the InGame state and nothing has paused it yet. The _ours flag records the pause, so
 * Release never lifts a pause set elsewhere. Both reflected methods are looked up once and cached.
 * Failures are logged as warnings and never thrown.
 */
using System.Reflection;
using HarmonyLib;
using LazyBearTechnology;
using UnityEngine;

namespace GK2ShoppingList {
    internal static class GamePause {
        /// <summary>
        /// True only from a successful PauseGame call in Acquire until the next Release; a second
        /// Acquire in that span does nothing.
        /// </summary>
        private static bool _ours;
        private static MethodInfo _pause;
        private static MethodInfo _unpause;

        public static void Acquire() {
            if (_ours) {
                return;
            }

            Plugin p = Plugin.Instance;
            if (p == null || p.PauseGame == null || !p.PauseGame.Value) {
                return;
            }

            try {
                MainGame m = MainGame.Instance;
                if (m == null) {
                    return;
                }

                if (m.gameState != MainGame.GameState.InGame) {
                    return;
                }

                // A pause made elsewhere leaves _ours false, so Release will not undo it.
                if (MainGame.IsGamePaused) {
                    return;
                }

                if (_pause == null) {
                    _pause = AccessTools.Method(typeof(MainGame), "PauseGame");
                }

                if (_pause == null) {
                    Plugin.Log.LogWarning("Pause: MainGame.PauseGame not found");
                    return;
                }

                _pause.Invoke(m, null);
                // Set only after Invoke returns; if the call throws, the catch logs it and the
                // flag stays false.
                _ours = true;
            } catch (System.Exception e) {
                Plugin.Log.LogWarning("Pause failed: " + e.Message);
            }
        }

        public static void Release() {
            if (!_ours) {
                return;
            }

            // Cleared before any check, so an open modal window or a failure gives up the pause
            // for good rather than retrying on a later Release.
            _ours = false;

            try {
                // With a modal window open the game stays paused, and this class no longer counts
                // it as its own.
                if (LazyBearTechnology.LazyWindowsStackController.HasAnyModalWindowOpened) {
                    return;
                }

                MainGame m = MainGame.Instance;
                if (m == null || !MainGame.IsGamePaused) {
                    return;
                }

                if (_unpause == null) {
                    _unpause = AccessTools.Method(typeof(MainGame), "UnpauseGame");
                }

                if (_unpause == null) {
                    Plugin.Log.LogWarning("Pause: MainGame.UnpauseGame not found");
                    return;
                }

                _unpause.Invoke(m, null);
            } catch (System.Exception e) {
                Plugin.Log.LogWarning("Unpause failed: " + e.Message);
            }
        }
    }
}
