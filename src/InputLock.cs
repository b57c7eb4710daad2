/*
 * Blocks keyboard and mouse input by turning off every enabled Rewired controller map of all
 * players, then turns back on exactly those maps. Acquire and Release pair through _held, so
 * repeated calls do nothing. After one failed Acquire, later calls still mark the lock held but
 * disable nothing.
 */
using System.Collections.Generic;
using Rewired;

namespace GK2ShoppingList {
    internal sealed class InputLock {
        /// <summary>
        /// Only maps this lock switched off; maps already disabled are never added, so Release
        /// leaves them off.
        /// </summary>
        private readonly List<ControllerMap> _disabled = new List<ControllerMap>();
        private bool _held;
        private bool _broken;

        public void Acquire() {
            if (_held) {
                return;
            }

            // Set before any work, so Release still pairs up when Rewired isn't ready or the lock
            // is broken; the list is then empty.
            _held = true;
            if (_broken) {
                return;
            }

            try {
                _disabled.Clear();
                if (!ReInput.isReady) {
                    return;
                }

                foreach (Player p in ReInput.players.AllPlayers) {
                    if (p == null) {
                        continue;
                    }
                    foreach (ControllerType t in new[] { ControllerType.Keyboard, ControllerType.Mouse }) {
                        foreach (ControllerMap m in p.controllers.maps.GetAllMaps(t)) {
                            if (m != null && m.enabled) {
                                m.enabled = false;
                                _disabled.Add(m);
                            }
                        }
                    }
                }
            } catch (System.Exception e) {
                // Maps disabled before the exception stay in _disabled and are still restored on
                // Release.
                _broken = true;
                Plugin.Log.LogWarning("Input lock failed: " + e.Message);
            }
        }

        public void Release() {
            if (!_held) {
                return;
            }

            _held = false;
            foreach (ControllerMap m in _disabled) {
                try {
                    // Each map gets its own try, so one failing map does not stop the rest from
                    // being restored.
                    m.enabled = true;
                } catch {
                }
            }
            _disabled.Clear();
        }
    }
}
