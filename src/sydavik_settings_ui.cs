/*
 * Runs a settings window for a set of mods inside a Unity game under BepInEx. Activate binds the
 * window's own config file and builds an SaMod entry describing it. It hooks the game's window
 * stack so a pause menu button is added, and publishes an entry into a wheel list shared through
 * the AppDomain; Deactivate undoes each of these in its own try. Tick drives everything
 * time-based: it flushes delayed config writes, logs key clashes every five seconds, hides the
 * window and overlay on leaving the game, and toggles the window on the shortcut. All state is
 * static, and the window object is only created lazily by Show.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using LazyBearTechnology;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace GK2ShoppingList
{
    /// The settings window, and the things it does outside its own rectangle: the shortcut, the Keeper's
    /// Lantern wheel entry, the game's pause menu, the FAQ and the Nexus page.
    internal static class SaHost
    {
        /// <summary>
        /// Serves as the Guid of the window's own SaMod entry and names it in log messages; the
        /// config file name in Activate is written out separately with the same text.
        /// </summary>
        private const string WindowGuid = "gk2.sydavik.settings";
        /// <summary>
        /// The pause button clone is found by this name under the settings button's parent, which
        /// is why Discard renames a clone it is throwing away.
        /// </summary>
        private const string PauseButtonName = "GK2SydaVikPauseButton";
        /// <summary>
        /// Name of the AppDomain data slot; any assembly reading the same name gets the same list
        /// object.
        /// </summary>
        private const string WheelKey = "gk2kit.wheel.v1";

        private static ConfigFile _cfg;
        private static ConfigEntry<KeyboardShortcut> _key;
        private static ConfigEntry<bool> _wheelOn, _pauseOn;
        private static ConfigEntry<float> _scale;
        private static ConfigEntry<string> _lastMod;
        private static SaMod _self;
        private static SaWindowUi _win;
        private static bool _stackHooked;
        /// <summary>
        /// Remembers the InGame result of the previous Tick, so entering and leaving the game act
        /// only once, on the change.
        /// </summary>
        private static bool _wasInGame;
        /// <summary>
        /// Frame of the last shortcut toggle; -1 never equals Time.frameCount, so the first press
        /// is never blocked.
        /// </summary>
        private static int _lastToggleFrame = -1;

        // The wheel entry this window added to the process-wide list (gk2kit.wheel.v1), if any.
        private static Dictionary<string, object> _wheelEntry;
        private static Sprite _wheelIcon;

        // The mod that brought this window on.
        private static string _hostGuid = "";

        // Writing the config file is postponed a moment after a change (see OnCfgChanged).
        private static float _saveDue = -1f;

        internal static ConfigEntry<float> Scale { get { return _scale; } }
        internal static ConfigEntry<string> LastMod { get { return _lastMod; } }
        internal static SaMod SelfMod { get { return _self; } }
        internal static string SelfGuid { get { return WindowGuid; } }
        /// The mod that brought this window on.
        internal static string HostGuid { get { return _hostGuid; } }

        internal static Sprite ScrollIcon() { return WheelIcon(); }

        /// <summary>
        /// Order matters here: entries are bound before SaveCfg so the file gets their defaults,
        /// and BuildSelf runs after _cfg is set because its Config field captures it. Resetting
        /// _nextClashCheck to zero makes the next Tick take the timer-only first pass again.
        /// </summary>
        internal static void Activate(SaMod host)
        {
            _hostGuid = host.Guid;
            _nextClashCheck = 0f;
            // The second argument is saveOnInit; with it false nothing is written until SaveCfg
            // below, after all Bind calls.
            _cfg = new ConfigFile(System.IO.Path.Combine(Paths.ConfigPath, "gk2.sydavik.settings.cfg"), false);
            // With automatic saving off, every later change goes through OnCfgChanged and the
            // delayed write instead.
            _cfg.SaveOnConfigSet = false;
            _key = _cfg.Bind("Window", "Key", new KeyboardShortcut(KeyCode.F7), "Opens and closes the settings window of the SydaVik mods.");
            _wheelOn = _cfg.Bind("Window", "Wheel", true, "Adds an entry for the window to the Keeper's Lantern controller wheel.");
            _pauseOn = _cfg.Bind("Window", "PauseMenu", true, "Shows a button for the window in the game's pause menu. Off hides it; the window's key (F7) still opens it.");
            // BepInEx clamps values outside 0.6 to 1.0 through the AcceptableValueRange.
            _scale = _cfg.Bind("Window", "Scale", 1f, new ConfigDescription("Size of the window: 1 is the largest. Smaller makes the window smaller, not its text.", new AcceptableValueRange<float>(0.6f, 1.0f)));
            _lastMod = _cfg.Bind("Window", "LastMod", "", "The mod the window was last open on.");
            SaveCfg();
            _cfg.SettingChanged += OnCfgChanged;
            // Removing before adding keeps a second Activate from registering SaveCfg twice on
            // quit.
            Application.quitting -= SaveCfg;
            Application.quitting += SaveCfg;
            _self = BuildSelf();
            _wheelOn.SettingChanged += OnWheelSetting;
            _pauseOn.SettingChanged += OnPauseSetting;
            // Subscribing is wrapped because the game's type may fail to load; the pause button is
            // then off, but the window, wheel and shortcut still work.
            try
            {
                LazyWindowsStackController.OnWindowOpened += OnWindowOpened;
                _stackHooked = true;
            }
            catch (Exception e) { Plugin.Log.LogWarning("Settings window: the pause menu button is off: " + e.Message); }
            if (_wheelOn.Value) WheelAdd();
        }

        /// <summary>
        /// Unwinds Activate roughly in reverse. Nulling the config entries at the end makes Tick's
        /// _key check stop shortcut handling, and makes Show fall back to an empty mod guid.
        /// </summary>
        internal static void Deactivate()
        {
            // Nothing below may throw out of the cleanup.
            try { if (_win != null) _win.Destroy(); } catch { }
            _win = null;
            try { SaToast.Destroy(); } catch { }
            try { SaOverlay.Destroy(); } catch { }
            try { WheelRemove(); } catch { }
            try
            {
                if (_wheelOn != null) _wheelOn.SettingChanged -= OnWheelSetting;
                if (_pauseOn != null) _pauseOn.SettingChanged -= OnPauseSetting;
            }
            catch { }
            try { if (_stackHooked) LazyBearTechnology.LazyWindowsStackController.OnWindowOpened -= OnWindowOpened; } catch { }
            _stackHooked = false;
            try { RemovePauseButtons(); } catch { }
            try
            {
                Application.quitting -= SaveCfg;
                if (_cfg != null) _cfg.SettingChanged -= OnCfgChanged;
                if (_saveDue >= 0f) SaveCfg(); // a change still waiting in the delay
            }
            catch { }
            _cfg = null; _key = null; _wheelOn = null; _pauseOn = null; _scale = null; _lastMod = null; _self = null;
        }

        // ----- the configuration file -------------------------------------------------------------
        // A change is written a few seconds later instead of at once, so a drag is saved once.

        private static void OnCfgChanged(object s, SettingChangedEventArgs e)
        {
            // Only the first change sets the deadline, and later changes do not push it back. A
            // change at t=10 and another at t=12 are both written at t=13.
            if (_saveDue < 0f) _saveDue = Time.unscaledTime + 3f;
        }

        private static void SaveCfg()
        {
            // The deadline is cleared before writing, so a failing Save is logged once and not
            // retried on every Tick.
            _saveDue = -1f;
            try { if (_cfg != null) _cfg.Save(); }
            catch (Exception e) { Plugin.Log.LogWarning("Settings window: " + WindowGuid + ".cfg not written: " + e.Message); }
        }

        // ----- the window's own entries -----------------------------------------------------------
        private static SaMod BuildSelf()
        {
            // Each key is "Section.Key" as bound in Activate; the Label and Help lookups fall back
            // to the raw key and to an empty string for anything else.
            var keys = new[] { "Window.Key", "Window.Wheel", "Window.PauseMenu", "Window.Scale" };
            var labels = new Dictionary<string, string> {
                { "Window.Key", "WinKeyLabel" }, { "Window.Wheel", "WinWheelLabel" },
                { "Window.PauseMenu", "WinPauseLabel" }, { "Window.Scale", "WinScaleLabel" }
            };
            var helps = new Dictionary<string, string> {
                { "Window.Key", "WinKeyHelp" }, { "Window.Wheel", "WinWheelHelp" },
                { "Window.PauseMenu", "WinPauseHelp" }, { "Window.Scale", "WinScaleHelp" }
            };
            // Long reuses the help texts, and Control gives only Window.Scale a step of 0.05,
            // which is nine values from 0.6 to 1.0.
            return new SaMod
            {
                Guid = WindowGuid,
                Name = () => SaText.T("ThisWindow"),
                Version = "",
                Order = 1000,
                Icon = () => SaIcons.Get("sa"),
                Nexus = "",
                FaqPage = "settings",
                Description = () => SaText.T("WinNote"),
                Config = _cfg,
                Keys = () => keys,
                Label = k => { string id; return labels.TryGetValue(k, out id) ? SaText.T(id) : k; },
                Help = k => { string id; return helps.TryGetValue(k, out id) ? SaText.T(id) : ""; },
                Long = k => { string id; return helps.TryGetValue(k, out id) ? SaText.T(id) : ""; },
                Block = s => SaText.T("ThisWindow"),
                Option = (k, v) => v,
                Control = k => k == "Window.Scale" ? new Dictionary<string, object> { { "step", 0.05f } } : null
            };
        }

        // ----- lifecycle with the level -----------------------------------------------------------
        internal static bool InGame()
        {
            // Any exception, for instance while MainGame is not yet set up, counts as not in game.
            try
            {
                var mg = MainGame.Instance;
                return mg != null && mg.gameState == MainGame.GameState.InGame && MainGame.PlayerData != null;
            }
            catch { return false; }
        }

        // Actions on the same key whose contexts clash; each clash is logged once per session.
        private static readonly HashSet<string> _clashLogged = new HashSet<string>();

        private static void LogClashes()
        {
            try
            {
                // Groups every key use across the mods by key id, then keeps one use per
                // ConfigEntry, so an entry listed twice does not clash with itself.
                foreach (var group in SaKeys.All(SaKeys.Mods()).GroupBy(u => SaKeys.Id(u.Ks)))
                {
                    var all = group.GroupBy(u => u.E).Select(x => x.First()).ToList();               // one per ConfigEntry
                    // A use is risky when some other entry on the same key has a context that
                    // SaKeys.CtxClash reports as clashing with it.
                    var risky = all.Where(u => all.Any(o => o.E != u.E && SaKeys.CtxClash(u.Context, o.Context))).ToList();
                    // A lone binding, or several whose contexts never clash, is not reported.
                    if (risky.Count < 2) continue;
                    // Ordinal sorting makes the same set of names give the same text every time,
                    // which the dedupe set below relies on.
                    var names = risky.Select(u => u.Where).OrderBy(s => s, StringComparer.Ordinal).ToArray();
                    var key = SaWindowUi.KeyText(risky[0].Ks);
                    // HashSet.Add returns false for text already seen, so each clash is logged
                    // once per session, however often the check runs.
                    if (_clashLogged.Add(key + ": " + string.Join(", ", names)))
                        Plugin.Log.LogWarning("Settings window: the key " + key + " is set for " + string.Join(" and ", names) +
                            "; one press does all of them. Change one in the settings window (it marks the key in red) or in BepInEx\\config.");
                }
            }
            catch (Exception e) { Plugin.Log.LogWarning("Settings window: key check: " + e.Message); }
        }

        private static float _nextClashCheck;

        internal static void Tick()
        {
            if (_saveDue >= 0f && Time.unscaledTime >= _saveDue) SaveCfg();
            // Example: when Activate runs at t=20, the Tick at t=20 only sets the timer to 23. The
            // Tick at t=23 checks and sets 28, and checks follow every five seconds after that.
            if (Time.unscaledTime >= _nextClashCheck)
            {
                var first = _nextClashCheck == 0f;
                _nextClashCheck = Time.unscaledTime + (first ? 3f : 5f);
                if (!first) LogClashes(); // the first pass only sets the timer
            }

            // On leaving the game the window is closed and the overlay hidden once; after that
            // Tick returns early until InGame is true again.
            if (!InGame())
            {
                if (_wasInGame)
                {
                    _wasInGame = false;
                    try { if (_win != null && _win.IsOpen) _win.Close(false); } catch { }
                    SaOverlay.SetActive(false);
                }
                return;
            }
            if (!_wasInGame)
            {
                _wasInGame = true;
                SaOverlay.SetActive(true);
            }

            if (_win != null) _win.Tick();
            SaToast.Tick();

            // GetKeyDown stays true for the whole frame, so without this guard a second Tick in
            // the same frame would close the window it just opened, or the reverse.
            if (_key == null || Time.frameCount == _lastToggleFrame) return;
            // The key is ignored while SaSettings is capturing a shortcut, and while the player is
            // typing.
            if (SaSettings.Capturing() || !KeyDown(_key.Value) || Typing()) return;
            // An open window closes on the key only when it is on top; a closed window opens only
            // where CanOpenFromKey allows it.
            if (_win != null && _win.IsOpen)
            {
                if (!_win.IsTop) return; // not the window on top: let it be
                _lastToggleFrame = Time.frameCount;
                _win.Close(false);
            }
            else if (CanOpenFromKey())
            {
                _lastToggleFrame = Time.frameCount;
                Show("", false);
            }
        }

        /// <summary>
        /// Needs the main key pressed this frame and each listed modifier held. Keys not listed are
        /// not checked, so Ctrl+Shift+F7 also matches a Ctrl+F7 shortcut; a main key of None never
        /// fires.
        /// </summary>
        private static bool KeyDown(KeyboardShortcut s)
        {
            try
            {
                if (s.MainKey == KeyCode.None || !Input.GetKeyDown(s.MainKey)) return false;
                foreach (var m in s.Modifiers)
                    if (!Input.GetKey(m)) return false;
                return true;
            }
            catch { return false; }
        }

        // True while the player is typing somewhere (an input field is selected, or the game's input is off).
        internal static bool Typing()
        {
            try
            {
                var es = EventSystem.current;
                var g = es != null ? es.currentSelectedGameObject : null;
                // Only a selected, active object with a TMP or legacy input field counts; a
                // selected button does not.
                if (g != null && g.activeInHierarchy
                    && (g.GetComponent<TMP_InputField>() != null || g.GetComponent<InputField>() != null))
                    return true;
                return !LazyInput.IsInputActive();
            }
            catch { return false; }
        }

        // Opening from the key is only offered where the player is free: no other window up, no pause,
        // controls on.
        private static bool CanOpenFromKey()
        {
            try
            {
                if (LazyWindowsStackController.ActiveWindow != null) return false;
                if (MainGame.IsGamePaused) return false;
                var pc = MainGame.PlayerController;
                return pc != null && pc.IsControlsEnabled;
            }
            catch { return false; }
        }

        internal static bool Capturing() { return _win != null && _win.Capturing; }
        internal static bool IsOpen() { return _win != null && _win.IsOpen; }
        /// <summary>
        /// Unlike Open and the key, Toggle skips CanOpenFromKey, so it can open the window over
        /// other windows or a pause; Show still needs InGame.
        /// </summary>
        internal static bool Toggle() { if (_win != null && _win.IsOpen) { _win.Close(false); return true; } return Show("", false); }
        /// <summary>
        /// With the window open this only switches it to the given mod; with it closed, the same
        /// conditions as the shortcut apply.
        /// </summary>
        internal static bool Open(string guid) { return (_win != null && _win.IsOpen || CanOpenFromKey()) && Show(guid, false); }

        /// <summary>
        /// Creates the window on the first successful call, on the overlay's window layer, and
        /// returns false if the overlay cannot be set up. The result is whether the window ended up
        /// open.
        /// </summary>
        private static bool Show(string guid, bool fromPause)
        {
            if (!InGame()) return false;
            if (_win == null)
            {
                if (!SaOverlay.Ensure()) return false;
                SaOverlay.SetActive(true);
                _win = new SaWindowUi(SaOverlay.WindowLayer);
            }
            // An empty guid reopens the mod last shown, or passes "" once the config is gone.
            if (string.IsNullOrEmpty(guid)) guid = _lastMod != null ? _lastMod.Value : "";
            _win.Open(guid, fromPause);
            return _win.IsOpen;
        }

        internal static void ReopenPause()
        {
            try
            {
                var pause = LazyUI.GetWindow<UIGamePauseWindow>();
                if (pause != null) pause.Open();
            }
            catch (Exception e) { Plugin.Log.LogWarning("Settings window: the pause menu did not reopen: " + e.Message); }
        }

        /// <summary>
        /// Returns true and shows the toast even when OpenURL threw; the failure only reaches the
        /// log.
        /// </summary>
        internal static bool Faq(string page)
        {
            var url = SaSettings.FaqUrl(page);
            try { Application.OpenURL(url); } catch (Exception e) { Plugin.Log.LogWarning("FAQ: " + e.Message); }
            SaToast.Show(SaText.F("FaqOpened", url));
            return true;
        }

        internal static void OpenNexus(string url)
        {
            try { Application.OpenURL(url); } catch (Exception e) { Plugin.Log.LogWarning("Nexus: " + e.Message); }
            SaToast.Show(SaText.F("NexusOpened", url));
        }

        // ----- the pause menu button --------------------------------------------------------------
        private static void OnPauseSetting(object s, EventArgs e)
        {
            try
            {
                if (_pauseOn.Value)
                    foreach (var pause in Object.FindObjectsByType<UIGamePauseWindow>(FindObjectsInactive.Include, FindObjectsSortMode.None))
                        EnsurePauseButton(pause);
                else
                    RemovePauseButtons();
            }
            catch (Exception ex) { Plugin.Log.LogWarning("Settings window: pause menu button: " + ex.Message); }
        }

        // Set after the first failure; the button is then left off for the session.
        private static bool _pauseBroken;

        private static void OnWindowOpened(LazyWidgetBase window)
        {
            var pause = window as UIGamePauseWindow;
            if (pause == null || _pauseBroken) return;
            try { EnsurePauseButton(pause); }
            catch (Exception e) { _pauseBroken = true; Plugin.Log.LogWarning("Settings window: the pause menu button is off: " + e.Message); }
        }

        // A clone of the game's settings button, placed right after it, with its own click listener.
        private static void EnsurePauseButton(UIGamePauseWindow pause)
        {
            if (pause == null) return;
            // Traverse reads the pause window's private settingsBtn field; if it is missing or
            // null nothing is done.
            var mine = Traverse.Create(pause).Field("settingsBtn").GetValue<LazyButton>();
            if (mine == null) return;
            var row = mine.transform.parent; // the group the buttons sit in
            var clone = row.Find(PauseButtonName);
            // Switched off: a clone is discarded and the navigation rebuilt, focusing the first
            // item only while a gamepad is active.
            if (_pauseOn == null || !_pauseOn.Value)
            {
                if (clone != null) { Discard(clone.gameObject); AfterRemove(pause, LazyInput.IsGamepadActive); }
                return;
            }
            if (clone != null && clone.GetComponent<SaPauseMarker>() == null)
            {
                // Not one of ours: taken away and built anew.
                Discard(clone.gameObject);
                clone = null;
            }

            var created = false;
            if (clone == null)
            {
                // Built in an inactive holder, so the clone does not run its start-up before it is in place.
                var holder = new GameObject("GK2SydaVik_Staging", typeof(RectTransform));
                // The holder is deactivated before parenting, so the clone under it starts
                // inactive.
                holder.SetActive(false);
                holder.transform.SetParent(row, false);
                GameObject go;
                try
                {
                    go = Object.Instantiate(mine.gameObject, holder.transform, false);
                    // Our own id, so the clone does not carry the same one as the game's button.
                    foreach (var b in go.GetComponentsInChildren<LazyButton>(true))
                    {
                        if (!string.IsNullOrEmpty(b.LazyUIElementId))
                        {
                            // An element registered under the old id is unregistered and
                            // registered again under the new one; one that was never registered
                            // stays unregistered.
                            var wasRegistered = LazyUIElementManager.TryUnregisterElement(b);
                            b.LazyUIElementId = "gk2_sydavik_" + b.name;
                            if (wasRegistered) LazyUIElementManager.TryRegisterElement(b);
                        }
                    }
                    go.transform.SetParent(row, false);
                }
                finally { Object.DestroyImmediate(holder); }
                go.name = PauseButtonName;
                go.AddComponent<SaPauseMarker>();
                // The label is taken out of the game's localizing so the text set below is not
                // replaced.
                foreach (var lbl in go.GetComponentsInChildren<LocalizedLabel>(true)) lbl.IgnoreLocalize = true;
                clone = go.transform;
                created = true;
            }

            var text = clone.GetComponentInChildren<TMP_Text>(true);
            if (text != null) text.text = SaText.T("PauseButton");
            // The position is checked on every call, not only on creation, and put back right
            // after the settings button if anything moved it.
            var idx = mine.transform.GetSiblingIndex() + 1;
            if (clone.GetSiblingIndex() != idx) clone.SetSiblingIndex(idx);

            var btn = clone.GetComponent<LazyButton>();
            var mark = clone.GetComponent<SaPauseMarker>();
            // A fresh click event with only our listener, wired once.
            if (btn != null && mark != null && mark.Wired != btn.onClick)
            {
                btn.onClick = new Button.ButtonClickedEvent();
                btn.onClick.AddListener(() => OnPauseButton(pause));
                // Called after the event is replaced, so the gamepad navigation item gets the
                // callbacks of the new event.
                btn.SetCallbacksIntoGamepadNavigationItem();
                mark.Wired = btn.onClick;
            }

            // Layout and navigation are refreshed only when a button was built; a moved or rewired
            // button does not trigger it.
            if (created)
            {
                // The panel's size and the gamepad navigation follow the new button.
                UIExtensions.RefreshContentFitter((RectTransform)pause.transform);
                var nav = pause.GetComponent<GamepadNavigationController>();
                if (nav != null) nav.ReinitItems(LazyInput.IsGamepadActive, null, null);
            }
        }

        private static void OnPauseButton(UIGamePauseWindow pause)
        {
            // The pause menu is closed only if the window actually opened; fromPause is passed on
            // so the window knows where it came from.
            if (Show("", true))
            {
                try { pause.Close(); } catch (Exception e) { Plugin.Log.LogWarning("Settings window: leaving the pause menu: " + e.Message); }
            }
        }

        /// <summary>
        /// Searches inactive pause windows too, and skips an object with the right name but no
        /// SaPauseMarker.
        /// </summary>
        private static void RemovePauseButtons()
        {
            foreach (var pause in Object.FindObjectsByType<UIGamePauseWindow>(FindObjectsInactive.Include, FindObjectsSortMode.None))
            {
                var mine = Traverse.Create(pause).Field("settingsBtn").GetValue<LazyButton>();
                var row = mine != null ? mine.transform.parent : null;
                var clone = row != null ? row.Find(PauseButtonName) : null;
                if (clone == null || clone.GetComponent<SaPauseMarker>() == null) continue;
                Discard(clone.gameObject);
                AfterRemove(pause, false);
            }
        }

        // After the button went: the panel's size and the gamepad navigation are rebuilt.
        private static void AfterRemove(UIGamePauseWindow pause, bool focusFirst)
        {
            // Separate tries, so the navigation rebuild still runs when the content fitter fails.
            try { UIExtensions.RefreshContentFitter((RectTransform)pause.transform); } catch { }
            try
            {
                var nav = pause.GetComponent<GamepadNavigationController>();
                if (nav != null) nav.ReinitItems(focusFirst, null, null);
            }
            catch (Exception e) { Plugin.Log.LogWarning("Settings window: pause menu after the button went: " + e.Message); }
        }

        // Renamed and switched off at once, so nothing finds it again before it is destroyed.
        private static void Discard(GameObject go)
        {
            // Object.Destroy waits until the end of the frame; until then the new name and
            // inactive state keep row.Find and the marker check from treating this object as the
            // live button.
            go.name += "_old";
            go.SetActive(false);
            Object.Destroy(go);
        }

        // ----- the Keeper's Lantern wheel ---------------------------------------------------------
        private static void OnWheelSetting(object s, EventArgs e)
        {
            if (_wheelOn.Value) WheelAdd();
            else WheelRemove();
        }

        // The list is shared through the AppDomain: List<Dictionary<string,object>> with mod/id/label/open/icon.
        private static List<Dictionary<string, object>> WheelEntries()
        {
            // Locking on typeof(AppDomain) gives every assembly the same lock object, so two
            // callers cannot both create and store a list.
            var do_ = AppDomain.CurrentDomain;
            lock (typeof(AppDomain))
            {
                var got = do_.GetData(WheelKey) as List<Dictionary<string, object>>;
                if (got != null) return got;
                got = new List<Dictionary<string, object>>();
                do_.SetData(WheelKey, got);
                return got;
            }
        }

        /// <summary>
        /// Matches by the mod and id strings, not by reference, so an entry with the same pair is
        /// found whichever code added it.
        /// </summary>
        private static bool SameEntry(Dictionary<string, object> e)
        {
            object m, id;
            return e != null && e.TryGetValue("mod", out m) && "SydaVik".Equals(m as string)
                && e.TryGetValue("id", out id) && "settings".Equals(id as string);
        }

        /// <summary>
        /// Any entry with the same mod and id is dropped before this one is added, so repeated
        /// calls leave a single entry.
        /// </summary>
        private static void WheelAdd()
        {
            try
            {
                // By delegate, not by value: the label is asked fresh at every use.
                var entry = new Dictionary<string, object>
                {
                    { "mod", "SydaVik" }, { "id", "settings" },
                    { "label", (Func<string>)(() => SaText.T("PauseButton")) },
                    { "open", (Action)(() => { try { Show("", false); } catch (Exception ex) { Plugin.Log.LogWarning("Settings window: " + ex.Message); } }) },
                    { "icon", (Func<Sprite>)WheelIcon }
                };
                var list = WheelEntries();
                lock (list)
                {
                    list.RemoveAll(SameEntry);
                    list.Add(entry);
                }
                // Kept by reference for WheelRemove, which removes only this exact dictionary.
                _wheelEntry = entry;
            }
            catch (Exception e) { Plugin.Log.LogWarning("Settings window: wheel entry not added: " + e.Message); }
        }

        private static void WheelRemove()
        {
            // Does nothing when no entry was added or it was already removed.
            if (_wheelEntry == null) return;
            var list = WheelEntries();
            // List.Remove compares dictionaries by reference, so an entry that later replaced this
            // one in the list stays.
            lock (list) list.Remove(_wheelEntry);
            _wheelEntry = null;
        }

        /// <summary>
        /// Tries the sprite ids in the listed order and caches the first one found; a null result
        /// is not cached, so the lookup is tried again on the next call.
        /// </summary>
        private static Sprite WheelIcon()
        {
            if (_wheelIcon != null) return _wheelIcon;
            try
            {
                var es = LazySingletonSO<EasySpritesCollection>.Instance;
                foreach (var id in new[] { "i_scroll_2", "i_scroll_1", "i_notebook" })
                    if (es != null && es.HasSprite(id)) { _wheelIcon = es.GetSprite(id); if (_wheelIcon != null) return _wheelIcon; }
            }
            catch { }
            return null;
        }
    }

    /// Marks the pause menu button as ours and holds the click event it was wired with.
    internal sealed class SaPauseMarker : MonoBehaviour
    {
        /// <summary>
        /// The click event this button was wired with, compared by reference in EnsurePauseButton
        /// to tell whether onClick was replaced.
        /// </summary>
        internal UnityEngine.UI.Button.ButtonClickedEvent Wired;
    }
}
