using System;
using LazyBearTechnology;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace GK2ShoppingList
{
    // GK2SydaVik: controller pass for the settings window.
    //
    // The mod does NOT own input: it rides GK2's own controller machinery. LazyInput aggregates keyboard,
    // mouse and gamepad into one GameKey map, so GetKeyDown/GetKey/GetDirection see the pad exactly as they
    // see the mouse and keyboard. Any failure turns gamepad support off for the session.
    internal static class SaPad
    {
        public static bool Active
        {
            get
            {
                // Once any call has failed, every query answers "nothing pressed" for the rest of
                // the session.
                if (_broken) { return false; }
                try { return LazyInput.IsGamepadActive; }
                catch (Exception ex) { Fail(ex); return false; }
            }
        }

        public static bool Down(GameKey key)
        {
            if (_broken) { return false; }
            try { return LazyInput.GetKeyDown(key); }
            catch (Exception ex) { Fail(ex); return false; }
        }

        public static bool Held(GameKey key)
        {
            if (_broken) { return false; }
            try { return LazyInput.GetKey(key); }
            catch (Exception ex) { Fail(ex); return false; }
        }

        // A button handled is a button consumed: clear all three query forms and block the key until it is
        // physically released, or it would reach other code this frame or re-fire next frame.
        public static void Consume(GameKey key)
        {
            if (_broken) { return; }
            try
            {
                // All three are cleared: a held-state query alone would still report the press.
                LazyInput.ClearKeyDown(key);
                LazyInput.ClearKey(key);
                LazyInput.WaitForRelease(key);
            }
            catch (Exception ex) { Fail(ex); }
        }

        // The player's current gamepad glyph for a key (empty on any failure).
        public static string Glyph(GameKey key)
        {
            if (_broken) { return ""; }
            try
            {
                var id = ControllerIconLibrary.GetIconId(key, GameKeyIconType.Default, false);
                // A null id from the library becomes "", so callers never see null.
                return string.IsNullOrEmpty(id) ? "" : id;
            }
            catch (Exception ex) { Fail(ex); return ""; }
        }

        // One focus step for the current frame: D-pad or stick, with hold-to-repeat after a short delay.
        // dx = -1/1 left/right (controls in a row), dy = -1/1 = up/down rows. Zero without input.
        public static void Nav(out int dx, out int dy)
        {
            dx = 0;
            dy = 0;
            if (_broken) { return; }
            // Digital: D-pad and the game's arrow bindings. Only when nothing digital is held does the raw
            // stick drive a step, with the same hold-to-repeat cadence.
            int sx = 0, sy = 0;
            // If both directions are held, left (or up on the next line) wins.
            if (Held(GameKey.Left) || Held(GameKey.DpadLeft)) { sx = -1; }
            else if (Held(GameKey.Right) || Held(GameKey.DpadRight)) { sx = 1; }
            if (Held(GameKey.Up) || Held(GameKey.DpadUp)) { sy = -1; }
            else if (Held(GameKey.Down) || Held(GameKey.DpadDown)) { sy = 1; }
            if (sx == 0 && sy == 0)
            {
                var dir = Vector2.zero;
                try { dir = LazyInput.GetDirection(); } catch (Exception ex) { Fail(ex); }
                if (dir.x < -0.5F) { sx = -1; } else if (dir.x > 0.5F) { sx = 1; }
                // The stick's positive y means up, but a row step up is -1, hence the flip. The
                // 0.5 dead zone ignores light drift.
                if (dir.y > 0.5F) { sy = -1; } else if (dir.y < -0.5F) { sy = 1; }
            }
            // Releasing resets the last direction, so the next press steps at once.
            if (sx == 0 && sy == 0) { _lastX = _lastY = 0; return; }
            if (sx != _lastX || sy != _lastY)
            {
                // First step right away, then a 0.35 s pause before repeating every 0.12 s.
                // Holding for 1 s gives steps at 0, 0.35, 0.47, 0.59, 0.71, 0.83 and 0.95 s.
                // Unscaled time keeps the timing when the game is paused.
                _repeatAt = Time.unscaledTime + 0.35F;
                _lastX = sx;
                _lastY = sy;
                dx = sx;
                dy = sy;
                return;
            }
            if (Time.unscaledTime < _repeatAt) { return; }
            _repeatAt = Time.unscaledTime + 0.12F;
            dx = sx;
            dy = sy;
        }

        private static void Fail(Exception e)
        {
            // Logs only once; later failures are silent.
            if (_broken) { return; }
            _broken = true;
            Plugin.Log.LogWarning("Settings window: gamepad support is off: " + e.Message);
        }

        private static bool _broken;
        private static float _repeatAt;
        private static int _lastX, _lastY;
    }
}
