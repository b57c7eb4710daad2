/*
 * Wraps the game's LazyInput gamepad calls so that once any call throws, every query answers
 * "nothing pressed" from then on. While Owning is set, Intercept copies the frame's pressed keys,
 * held keys and stick direction out of LazyInput's non-public members by reflection and empties
 * them, so the game sees no input. Down, Held, Direction and Consume then answer from those copies
 * instead. Parse and ParseChord turn config key names into GameKey values and modifier-plus-main
 * chords that ChordDown tests, and Nav turns held directions into single steps with timed
 * auto-repeat.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx.Logging;
using HarmonyLib;
using LazyBearTechnology;
using UnityEngine;

namespace GK2ShoppingList
{
    /// <summary>
    /// The pad, through LazyInput, not through Unity. While <see cref="Owning"/>
    /// is set, the game's pressed keys and direction are taken away from it each
    /// frame and only the page in front reads them.
    /// </summary>
    internal static class Pad
    {
        /// <summary>
        /// Set by Fail on the first exception from a game call and never cleared here, so from then
        /// on every public method returns its empty answer.
        /// </summary>
        static bool _broken;

        /// <summary>
        /// Reflection handles on LazyInput's static instance and its pressed, held and direction
        /// members; any of them may stay null if lookup fails, and Intercept then skips that part.
        /// </summary>
        static FieldInfo _fPressed, _fHolded, _fDirection, _fInstance;
        /// <summary>
        /// Makes the lookup happen once only, including when it fails.
        /// </summary>
        static bool _fieldsResolved;
        /// <summary>
        /// This frame's input as taken by Intercept; it is read only while Owning is set.
        /// </summary>
        static Vector2 _dir;
        static readonly List<GameKey> _downs = new List<GameKey>();
        static readonly List<GameKey> _helds = new List<GameKey>();

        /// <summary>The page in front owns the pad while a screen of its own is open.</summary>
        public static bool Owning;

        /// <summary>
        /// Cached public static GameKey fields of GameKey, built once by KeyFields and used for
        /// name lookup and for logging.
        /// </summary>
        static FieldInfo[] _keyFields;
        /// <summary>
        /// Built on first use by ChordDown from ModifierNames; names that do not parse are left
        /// out.
        /// </summary>
        static List<GameKey> _modifiers;
        /// <summary>
        /// Keys that count as modifiers when ExclusivePlain blocks plain chords.
        /// </summary>
        static readonly string[] ModifierNames = new[] { "LeftTrigger", "RightTrigger", "RightBumper" };

        /// <summary>A plain chord does not fire while a modifier is held.</summary>
        public static bool ExclusivePlain;

        /// <summary>
        /// Nav's repeat state: the unscaled time the next repeat may fire and the direction last
        /// reported.
        /// </summary>
        static float _repeatAt;
        static int _lastX, _lastY;

        /// <summary>
        /// The cast to object makes the null test a reference check, whatever equality GameKey
        /// defines; both null and None count as no key.
        /// </summary>
        static bool Missing(GameKey key)
            => (object)key == null || key == GameKey.None;

        public static bool Active
        {
            get
            {
                if (_broken) { return false; }
                try
                {
                    return LazyInput.IsGamepadActive;
                }
                catch (Exception e) { Fail(e); return false; }
            }
        }

        /// <summary>
        /// While owned, the answer comes from the copy, so a key the page has consumed stops
        /// counting for the rest of the frame.
        /// </summary>
        public static bool Down(GameKey key)
        {
            if (_broken || Missing(key)) { return false; }
            if (Owning) { return _downs.Contains(key); }
            try
            {
                return LazyInput.GetKeyDown(key);
            }
            catch (Exception e) { Fail(e); return false; }
        }

        public static bool Held(GameKey key)
        {
            if (_broken || Missing(key)) { return false; }
            if (Owning) { return _helds.Contains(key); }
            try
            {
                return LazyInput.GetKey(key);
            }
            catch (Exception e) { Fail(e); return false; }
        }

        /// <summary>
        /// While owned, only the copies lose the key. Otherwise the game's down and held state is
        /// cleared and WaitForRelease is called, so the game should not act on the same press.
        /// </summary>
        public static void Consume(GameKey key)
        {
            if (_broken || Missing(key)) { return; }
            if (Owning)
            {
                _downs.Remove(key);
                _helds.Remove(key);
                return;
            }
            try
            {
                LazyInput.ClearKeyDown(key);
                LazyInput.ClearKey(key);
                LazyInput.WaitForRelease(key);
            }
            catch (Exception e) { Fail(e); }
        }

        static void ResolveFields()
        {
            if (_fieldsResolved) { return; }
            // The flag is set before the try, so a failed lookup is not retried on every frame.
            _fieldsResolved = true;
            try
            {
                _fInstance = AccessTools.Field(typeof(LazyInput), "instance");
                _fPressed = AccessTools.Field(typeof(LazyInput), "pressedKeys");
                _fHolded = AccessTools.Field(typeof(LazyInput), "holdedKeys");
                _fDirection = AccessTools.Field(typeof(LazyInput), "direction");
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning("Gamepad: input fields not found: " + e.Message);
            }
        }

        /// <summary>Takes this frame's keys and direction from the game while the pad is owned.</summary>
        public static void Intercept(object caller)
        {
            if (_broken) { return; }
            // With a caller given, only the LazyInput instance itself is accepted and calls from
            // other objects return early; if the instance cannot be read, the call goes ahead.
            if (caller != null)
            {
                ResolveFields();
                object instance = null;
                try
                {
                    instance = _fInstance != null ? _fInstance.GetValue(null) : null;
                }
                catch { }
                if (instance != null && caller != instance) { return; }
            }
            if (!Owning)
            {
                // When not owning, leftover copies are dropped once, so stale keys are gone before
                // Owning is next set.
                if (_downs.Count > 0 || _helds.Count > 0)
                {
                    _downs.Clear();
                    _helds.Clear();
                    _dir = Vector2.zero;
                }
                return;
            }
            ResolveFields();
            try
            {
                if (_fInstance == null) { return; }
                object input = _fInstance.GetValue(null);
                if (input == null) { return; }
                // The copies are cleared on each owned frame before filling, so a frame without
                // input leaves them empty.
                _downs.Clear();
                _helds.Clear();
                _dir = Vector2.zero;
                if (_fPressed != null)
                {
                    var pressed = _fPressed.GetValue(input) as List<GameKey>;
                    if (pressed != null && pressed.Count > 0)
                    {
                        _downs.AddRange(pressed);
                        // Emptying the game's own list is what hides the press from the game; the
                        // copy is then the only record of it.
                        pressed.Clear();
                    }
                }
                if (_fHolded != null)
                {
                    var holded = _fHolded.GetValue(input) as List<GameKey>;
                    if (holded != null && holded.Count > 0)
                    {
                        _helds.AddRange(holded);
                        holded.Clear();
                    }
                }
                if (_fDirection != null)
                {
                    // The stored direction is unboxed into _dir, then zeroed so the game gets no
                    // movement this frame.
                    _dir = (Vector2)_fDirection.GetValue(input);
                    _fDirection.SetValue(input, Vector2.zero);
                }
            }
            catch (Exception e) { Fail(e); }
        }

        public static Vector2 Direction()
        {
            if (_broken) { return Vector2.zero; }
            if (Owning) { return _dir; }
            try
            {
                return LazyInput.GetDirection();
            }
            catch (Exception e) { Fail(e); return Vector2.zero; }
        }

        public static string Glyph(GameKey key)
        {
            if (_broken || Missing(key)) { return ""; }
            try
            {
                // An empty or null icon id comes back as "".
                string id = ControllerIconLibrary.GetIconId(key, GameKeyIconType.Default, false);
                return string.IsNullOrEmpty(id) ? "" : id;
            }
            catch (Exception e) { Fail(e); return ""; }
        }

        static FieldInfo[] KeyFields()
        {
            if (_keyFields != null) { return _keyFields; }
            try
            {
                _keyFields = typeof(GameKey).GetFields(BindingFlags.Public | BindingFlags.Static)
                    .Where(f => f.FieldType == typeof(GameKey)).ToArray();
            }
            catch
            {
                _keyFields = new FieldInfo[0];
            }
            return _keyFields;
        }

        /// <summary>
        /// An exact lookup through Enumeration comes first, then a case-insensitive match on field
        /// names. If neither finds the name, a warning lists every known name and the fallback is
        /// returned.
        /// </summary>
        public static GameKey Parse(string name, GameKey fallback)
        {
            if (string.IsNullOrEmpty(name)) { return fallback; }
            name = name.Trim();
            if (name.Length == 0) { return fallback; }
            try
            {
                GameKey byName = Enumeration.GetByStaticFieldName<GameKey>(name);
                if ((object)byName != null) { return byName; }
            }
            catch { }
            foreach (FieldInfo f in KeyFields())
            {
                if (string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase))
                {
                    var key = f.GetValue(null) as GameKey;
                    if ((object)key != null) { return key; }
                }
            }
            Plugin.Log.LogWarning("Gamepad: unknown action '" + name + "', using "
                + ((object)fallback == null ? null : fallback.ToString())
                + ". Known: " + string.Join(", ", KeyFields().Select(f => f.Name).ToArray()));
            return fallback;
        }

        static List<GameKey> Modifiers()
        {
            var result = new List<GameKey>();
            foreach (string n in ModifierNames)
            {
                // GameKey.None as fallback means an unknown name is dropped, after Parse has
                // warned.
                GameKey key = Parse(n, GameKey.None);
                if (!Missing(key)) { result.Add(key); }
            }
            return result;
        }

        /// <summary>"Mod+Mod+Main"; the last part is the main key.</summary>
        public static Chord ParseChord(string spec, string fallbackSpec)
        {
            // "LeftTrigger+A" gives Mods [LeftTrigger] and Main A. A part that does not parse is
            // skipped; if the last part fails, Main stays None and fallbackSpec is parsed instead
            // with no fallback of its own, so it recurses at most once. Empty or "None" returns an
            // empty chord without trying the fallback.
            var chord = new Chord { Spec = spec };
            string s = (spec ?? "").Trim();
            if (s.Length == 0 || string.Equals(s, "None", StringComparison.OrdinalIgnoreCase)) { return chord; }
            string[] parts = s.Split('+');
            for (int i = 0; i < parts.Length; i++)
            {
                GameKey key = Parse(parts[i], GameKey.None);
                if (Missing(key)) { continue; }
                if (i == parts.Length - 1) { chord.Main = key; }
                else { chord.Mods.Add(key); }
            }
            if (Missing(chord.Main) && !string.IsNullOrEmpty(fallbackSpec))
            {
                return ParseChord(fallbackSpec, null);
            }
            return chord;
        }

        /// <summary>
        /// Every modifier must be held and the main key must be down this frame.
        /// </summary>
        public static bool ChordDown(Chord c)
        {
            if (c == null || c.IsNone) { return false; }
            foreach (GameKey mod in c.Mods)
            {
                if (!Held(mod)) { return false; }
            }
            // With ExclusivePlain, a plain chord "A" is false while, say, RightTrigger is held, so
            // "RightTrigger+A" does not also fire "A".
            if (c.Mods.Count == 0 && ExclusivePlain)
            {
                if (_modifiers == null) { _modifiers = Modifiers(); }
                foreach (GameKey mod in _modifiers)
                {
                    if (Held(mod)) { return false; }
                }
            }
            return Down(c.Main);
        }

        public static void ConsumeChord(Chord c)
        {
            if (c == null || c.IsNone) { return; }
            // Only the main key is consumed; the modifiers are left as they are.
            Consume(c.Main);
        }

        public static string Glyphs(Chord c)
        {
            if (c == null || c.IsNone) { return ""; }
            string s = "";
            // Glyph ids are joined with no separator, modifiers first.
            foreach (GameKey mod in c.Mods) { s += Glyph(mod); }
            return s + Glyph(c.Main);
        }

        /// <summary>
        /// One failure turns off all gamepad use for the session and logs why.
        /// </summary>
        static void Fail(Exception e)
        {
            _broken = true;
            Plugin.Log.LogWarning("Gamepad support is off: " + e.Message);
        }

        /// <summary>One step per press, then repeats while held.</summary>
        public static void Nav(out int dx, out int dy)
        {
            // Keys and dpad win over the stick, and left beats right and up beats down when both
            // are held.
            dx = 0;
            dy = 0;
            if (_broken) { return; }
            int x = 0, y = 0;
            if (Held(GameKey.Left) || Held(GameKey.DpadLeft)) { x = -1; }
            else if (Held(GameKey.Right) || Held(GameKey.DpadRight)) { x = 1; }
            if (Held(GameKey.Up) || Held(GameKey.DpadUp)) { y = -1; }
            else if (Held(GameKey.Down) || Held(GameKey.DpadDown)) { y = 1; }
            if (x == 0 && y == 0)
            {
                // The stick counts only past 0.5; positive stick y is up, which is reported as -1.
                Vector2 d = Direction();
                if (d.x < -0.5f) { x = -1; }
                else if (d.x > 0.5f) { x = 1; }
                if (d.y > 0.5f) { y = -1; }
                else if (d.y < -0.5f) { y = 1; }
            }
            if (x == 0 && y == 0)
            {
                // Releasing resets the last direction, so the next press steps at once.
                _lastX = _lastY = 0;
                return;
            }
            if (x != _lastX || y != _lastY)
            {
                // A new direction steps at once; holding it steps again after 0.35 s, then every
                // 0.12 s, e.g. at 0.35, 0.47 and 0.59 s.
                _repeatAt = Time.unscaledTime + 0.35f;
                _lastX = x;
                _lastY = y;
                dx = x;
                dy = y;
                return;
            }
            if (Time.unscaledTime < _repeatAt) { return; }
            _repeatAt = Time.unscaledTime + 0.12f;
            dx = x;
            dy = y;
        }

        /// <summary>
        /// Logs every key down this frame together with the active window's type name; it uses
        /// Down, so while owned it reports the copies.
        /// </summary>
        public static void LogPressed()
        {
            if (_broken) { return; }
            var pressed = new List<string>();
            foreach (FieldInfo f in KeyFields())
            {
                try
                {
                    var key = f.GetValue(null) as GameKey;
                    if (Missing(key)) { continue; }
                    if (Down(key)) { pressed.Add(f.Name); }
                }
                catch { }
            }
            if (pressed.Count == 0) { return; }
            string window = "-";
            try
            {
                LazyWidgetBase active = LazyWindowsStackController.ActiveWindow;
                if (active != null) { window = active.GetType().Name; }
            }
            catch { }
            Plugin.Log.LogInfo("Gamepad down: " + string.Join(", ", pressed.ToArray()) + "   (window: " + window + ")");
        }

        public sealed class Chord
        {
            /// <summary>
            /// Spec keeps the text the chord was parsed from; IsNone is true whenever Main is
            /// missing, even if Mods has entries.
            /// </summary>
            public string Spec;
            public bool IsNone => Missing(Main);
            public readonly List<GameKey> Mods = new List<GameKey>();
            public GameKey Main = GameKey.None;
        }
    }
}
