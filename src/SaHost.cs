/*
 * Hosts a settings window for a group of mods inside the running game. Activate binds the window's
 * own config file, builds its own SaMod entry, hooks the game's window stack for a pause-menu
 * button and adds a controller-wheel entry; Deactivate undoes each of these under separate guards.
 * Tick runs once a frame and drives the rest: it flushes delayed config saves, logs key clashes,
 * notices entering and leaving a game, warms resources one step per frame, and toggles the window
 * on its key. Every way of opening the window ends in Show, which needs InGame, creates the window
 * on demand and falls back to the last mod shown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using LazyBearTechnology;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace GK2ShoppingList
{
    internal static class SaHost
    {
        /// <summary>
        /// Gives the config file its name and serves as the guid of the window's own entry.
        /// </summary>
        const string WindowGuid = "gk2.sydavik.settings";
        /// <summary>
        /// Name of the copied pause button, used both to find it again and to remove it.
        /// </summary>
        const string PauseButtonName = "GK2SydaVikPauseButton";
        /// <summary>
        /// Key of the wheel-entry list in AppDomain data; any code in the process reading the same
        /// key sees the same list object.
        /// </summary>
        const string WheelKey = "gk2kit.wheel.v1";

        /// <summary>
        /// Read-only views of the bound settings and the window's own entry; they are null after
        /// Deactivate until Activate runs again.
        /// </summary>
        internal static ConfigEntry<float> Scale { get { return scale; } }
        internal static ConfigEntry<string> LastMod { get { return lastMod; } }
        internal static SaMod SelfMod { get { return self; } }
        internal static string SelfGuid { get { return WindowGuid; } }
        internal static string HostGuid { get { return hostGuid; } }
        internal static Sprite ScrollIcon() { return WheelIcon(); }

        static ConfigFile cfg;
        static ConfigEntry<KeyboardShortcut> key;
        static ConfigEntry<bool> wheelOn, pauseOn;
        static ConfigEntry<float> scale;
        static ConfigEntry<string> lastMod;
        static SaMod self;
        static SaWindowUi win;
        static bool stackHooked;
        /// <summary>
        /// Frame on which the key last toggled the window; a second check in the same frame is
        /// ignored, so one press never opens and closes at once.
        /// </summary>
        static int lastToggleFrame = -1;
        static Dictionary<string, object> wheelEntry;
        static Sprite wheelIcon;
        /// <summary>
        /// Edge detector for InGame. Deactivate does not clear it, so an Activate while a game is
        /// running starts warming at once.
        /// </summary>
        static bool wasInGame;
        /// <summary>
        /// Set the first time the pause hook throws, after which the hook gives up; nothing in this
        /// class clears it.
        /// </summary>
        static bool pauseBroken;
        static string hostGuid = "";
        /// <summary>
        /// Unscaled time at which a pending save is due; -1 means no save is pending.
        /// </summary>
        static float saveDue = -1;
        /// <summary>
        /// Clash messages already logged, so each distinct clash is reported once per process.
        /// </summary>
        static readonly HashSet<string> clashLogged = new HashSet<string>();

        /// <summary>
        /// Binds and saves the config before BuildSelf runs, because BuildSelf captures cfg;
        /// nextClashCheck is reset to 0 so the first Tick only schedules the clash check.
        /// </summary>
        internal static void Activate(SaMod host)
        {
            hostGuid = host.Guid;
            nextClashCheck = 0;
            // The second argument is false, so the file is not saved on creation; the explicit
            // SaveCfg below writes it once all entries are bound.
            cfg = new ConfigFile(Path.Combine(Paths.ConfigPath, WindowGuid + ".cfg"),
                                 false);
            // Changes made in the in-game window are written back a little later, so
            // that dragging a slider does not rewrite the file on every tick.
            cfg.SaveOnConfigSet = false;
            key = cfg.Bind("Window", "Key", new KeyboardShortcut(KeyCode.F7),
                           "Opens and closes the settings window of the SydaVik mods.");
            wheelOn = cfg.Bind("Window", "Wheel", true,
                               "Adds an entry for the window to the Keeper's Lantern controller wheel.");
            pauseOn = cfg.Bind("Window", "PauseMenu", true,
                               "Shows a button for the window in the game's pause menu. Off hides it; the window's key (F7) still opens it.");
            scale = cfg.Bind("Window", "Scale", 1.0f,
                             new ConfigDescription(
                                 "Size of the window: 1 is the largest. Smaller makes the window smaller, not its text.",
                                 new AcceptableValueRange<float>(0.6f, 1.0f)));
            lastMod = cfg.Bind("Window", "LastMod", "", "The mod the window was last open on.");
            // Writes the file now so that every default appears on disk even if nothing is ever
            // changed.
            SaveCfg();
            cfg.SettingChanged += OnCfgChanged;
            // Removing before adding keeps a repeated Activate from subscribing twice.
            Application.quitting -= SaveCfg;
            Application.quitting += SaveCfg;

            self = BuildSelf();
            wheelOn.SettingChanged += OnWheelSetting;
            pauseOn.SettingChanged += OnPauseSetting;

            // If subscribing throws, stackHooked stays false so Deactivate skips the unsubscribe;
            // the window is still reachable by key and wheel.
            try
            {
                LazyWindowsStackController.OnWindowOpened += OnWindowOpened;
                stackHooked = true;
            }
            catch (Exception ex)
            {
                Plugin.Log.LogWarning("Settings window: the pause menu button is off: " + ex.Message);
            }
            if (wheelOn.Value) WheelAdd();
            // warmedOnce is reset so each activation repeats the full warm-up; it starts here only
            // if a game was already entered, otherwise Tick starts it on entry.
            warmedOnce = false;
            warm = null;
            if (wasInGame) WarmPlan();
        }

        /// <summary>
        /// Each teardown step has its own guard so one failure cannot leave later hooks attached; a
        /// pending save is flushed before cfg is dropped.
        /// </summary>
        internal static void Deactivate()
        {
            try { if (win != null) win.Destroy(); } catch { }
            win = null;
            warm = null;
            try { SaToast.Destroy(); } catch { }
            try { SaOverlay.Destroy(); } catch { }
            try { WheelRemove(); } catch { }
            try
            {
                if (wheelOn != null) wheelOn.SettingChanged -= OnWheelSetting;
                if (pauseOn != null) pauseOn.SettingChanged -= OnPauseSetting;
            }
            catch { }
            try { if (stackHooked) LazyWindowsStackController.OnWindowOpened -= OnWindowOpened; }
            catch { }
            stackHooked = false;
            try { RemovePauseButtons(); } catch { }
            try
            {
                Application.quitting -= SaveCfg;
                if (cfg != null) cfg.SettingChanged -= OnCfgChanged;
                if (saveDue >= 0) SaveCfg();
            }
            catch { }
            // With key null, Tick's key handling returns early until the next Activate.
            cfg = null; key = null; wheelOn = null; pauseOn = null; scale = null; lastMod = null;
            self = null;
        }

        /// <summary>
        /// Only the first change after a save sets the deadline, and later changes do not push it
        /// back. Example: changes at 10.0 s and 12.5 s give one save at 13.0 s.
        /// </summary>
        static void OnCfgChanged(object s, SettingChangedEventArgs e)
        {
            if (saveDue < 0) saveDue = Time.unscaledTime + 3.0f;
        }
        static void SaveCfg()
        {
            // The deadline is cleared before writing, so a failed save is logged once and not
            // retried every frame.
            saveDue = -1;
            try { if (cfg != null) cfg.Save(); }
            catch (Exception ex) { Plugin.Log.LogWarning("Settings window: " + WindowGuid + ".cfg not written: " + ex.Message); }
        }

        /// <summary>
        /// Describes the window's own four settings in the same SaMod form the window uses for
        /// listed mods. Keys have the form "Section.Key". Text ids are resolved through SaText at
        /// call time, and an unknown key falls back to the key itself for its label and to empty
        /// for its help.
        /// </summary>
        static SaMod BuildSelf()
        {
            var keys = new[] { "Window.Key", "Window.Wheel", "Window.PauseMenu", "Window.Scale" };
            var labels = new Dictionary<string, string>
            {
                { "Window.Key", "WinKeyLabel" },
                { "Window.Wheel", "WinWheelLabel" },
                { "Window.PauseMenu", "WinPauseLabel" },
                { "Window.Scale", "WinScaleLabel" },
            };
            var helps = new Dictionary<string, string>
            {
                { "Window.Key", "WinKeyHelp" },
                { "Window.Wheel", "WinWheelHelp" },
                { "Window.PauseMenu", "WinPauseHelp" },
                { "Window.Scale", "WinScaleHelp" },
            };
            // Help and Long return the same text; Option passes each value through unchanged;
            // Control gives only Scale a step, and 0.05 over the range 0.6 to 1.0 makes eight
            // steps.
            return new SaMod
            {
                Guid = WindowGuid,
                Version = "",
                Order = 1000,
                Nexus = "",
                FaqPage = "settings",
                Name = () => SaText.T("ThisWindow"),
                Icon = () => SaIcons.Get("sa"),
                Description = () => SaText.T("WinNote"),
                Config = cfg,
                Keys = () => keys,
                Label = k => labels.TryGetValue(k, out var l) ? SaText.T(l) : k,
                Help = k => helps.TryGetValue(k, out var h) ? SaText.T(h) : "",
                Long = k => helps.TryGetValue(k, out var h) ? SaText.T(h) : "",
                Block = s => SaText.T("ThisWindow"),
                Option = (k, v) => v,
                Control = k => k == "Window.Scale"
                    ? new Dictionary<string, object>{{"step", 0.05f}} : null,
            };
        }

        // ----------------------------------------------------------- lifecycle
        internal static bool InGame()
        {
            // True only when the game state is inGame and player data is loaded; any exception
            // counts as not in game.
            try
            {
                var mg = MainGame.Instance;
                return mg != null && mg.gameState == MainGame.GameState.inGame && MainGame.PlayerData != null;
            }
            catch { return false; }
        }

        // Work the window needs on its first opening is done a step per frame, a
        // little after a game is entered, and held back while the window is open.
        static List<Action> warm;
        /// <summary>
        /// Index of the next warm-up step to run.
        /// </summary>
        static int warmNext;
        /// <summary>
        /// Unscaled time before which no warm-up step runs.
        /// </summary>
        static float warmAt;
        /// <summary>
        /// Set by the last warm-up step; after that WarmPlan only plans the overlay step.
        /// </summary>
        static bool warmedOnce;
        /// <summary>
        /// Time of the next clash check; 0 means not yet scheduled since Activate.
        /// </summary>
        static float nextClashCheck;

        /// <summary>
        /// Rebuilds the plan from its start on each call, so steps interrupted by leaving a game
        /// run again on the next entry. Running starts 3 s after the call.
        /// </summary>
        static void WarmPlan()
        {
            warmAt = Time.unscaledTime + 3.0f;
            warmNext = 0;
            var steps = new List<Action>();
            // The overlay is ensured on every entry, even after the full warm-up is done.
            steps.Add(() => SaOverlay.Ensure());
            if (!warmedOnce)
            {
                steps.Add(() => UiKit.Spr("comm-frame_1-border"));
                steps.Add(() => UiKit.Font("small_font"));
                steps.Add(() => UiKit.Font("small_font_bold"));
                steps.Add(() => { foreach (var n in new[] { "left", "right", "up", "down", "diamond" }) UiKit.Shape(n); });
                steps.Add(() => WheelIcon()); // the controller wheel's own icon
                steps.Add(() => SaToast.Prepare());
                foreach (var id in new[] { "sa", "codex", "sl", "tw", "mb", "zpp", "fd" })
                { var t = id; steps.Add(() => SaIcons.Get(t)); }
                foreach (var g in SaKeys.Mods())
                {
                    var m = g;
                    // Reads the mod's Icon and Keys and asks Long for its first key; a mod with no
                    // keys is only read.
                    steps.Add(() => { var _ = m.Icon; var k = m.Keys; if (k.Length > 0) m.Long(k[0]); });
                }
                // Creates the window ahead of time only if nothing has created it yet and the
                // overlay is available.
                steps.Add(() => { if (win == null && SaOverlay.Ensure()) win = new SaWindowUi(SaOverlay.WindowLayer); });
                steps.Add(() => warmedOnce = true);
            }
            warm = steps;
        }

        /// <summary>
        /// Runs one step per call, and none before warmAt or while the window is open. warmNext
        /// advances before the call, so a failing step is logged and skipped rather than retried;
        /// once the index passes the end the plan is dropped. Example: eight steps finish in eight
        /// ticks, and a ninth clears the list.
        /// </summary>
        static void Warm()
        {
            if (warm == null || Time.unscaledTime < warmAt || (win != null && win.IsOpen)) return;
            if (warmNext >= warm.Count) { warm = null; return; }
            try { warm[warmNext++](); }
            catch (Exception e) { Plugin.Log.LogWarning("Settings window: getting ready: " + e.Message); }
        }

        /// <summary>
        /// Groups all key uses by key id and keeps one use per entry E. A use counts only if its
        /// context clashes with a different entry's, and at least two such uses are needed. The
        /// places are sorted ordinally so the same clash always gives the same message and is
        /// logged once.
        /// </summary>
        static void LogClashes()
        {
            try
            {
                // Only entries that use the key and whose contexts overlap.
                foreach (var group in SaKeys.All(SaKeys.Mods()).GroupBy(u => SaKeys.Id(u.Ks)))
                {
                    var all = group.GroupBy(u => u.E).Select(x => x.First()).ToList();
                    var users = all.Where(u => all.Any(o => !ReferenceEquals(o.E, u.E) && SaKeys.CtxClash(u.Context, o.Context))).ToList();
                    if (users.Count < 2) continue;
                    var where = users.Select(u => u.Where).OrderBy(s => s, StringComparer.Ordinal).ToArray();
                    var txt = SaWindowUi.KeyText(users[0].Ks);
                    if (clashLogged.Add(txt + ": " + string.Join(", ", where)))
                        Plugin.Log.LogWarning("Settings window: the key " + txt + " is set for " + string.Join(" and ", where) +
                                              "; one press does all of them. Change one in the settings window (it marks the key in red) or in BepInEx\\config.");
                }
            }
            catch (Exception e) { Plugin.Log.LogWarning("Settings window: key check: " + e.Message); }
        }

        internal static void Tick()
        {
            // Saving and the clash check run even outside a game.
            if (saveDue >= 0 && Time.unscaledTime >= saveDue) SaveCfg();
            if (Time.unscaledTime >= nextClashCheck)
            {
                // After Activate the first pass only schedules; checks then repeat every 5 s.
                // Example: Activate at 20 s gives a first check at 23 s and the next at 28 s.
                bool first = nextClashCheck == 0;
                nextClashCheck = Time.unscaledTime + (first ? 3.0f : 5.0f);
                if (!first) LogClashes();
            }
            bool inGame = InGame();
            if (!inGame)
            {
                // On leaving a game the window is closed and the overlay hidden. Tick then
                // returns, so the warm-up pauses where it is.
                if (wasInGame)
                {
                    wasInGame = false;
                    try { if (win != null && win.IsOpen) win.Close(false); } catch { }
                    SaOverlay.SetActive(false);
                }
                return;
            }
            // On entering a game the overlay is shown and the warm-up is planned again.
            if (!wasInGame)
            {
                wasInGame = true;
                SaOverlay.SetActive(true);
                WarmPlan();
            }
            if (win != null) win.Tick();
            SaToast.Tick();
            Warm();

            if (key == null || Time.frameCount == lastToggleFrame) return;
            if (SaSettings.Capturing()) return;
            if (KeyDown(key.Value) && !Typing())
            {
                // Only closes the window when it is the top one: pressing the key on
                // top of a dialog must close the dialog, not this window.
                if (win != null && win.IsOpen)
                {
                    if (win.IsTop) { lastToggleFrame = Time.frameCount; win.Close(false); }
                }
                else if (CanOpenFromKey())
                {
                    lastToggleFrame = Time.frameCount;
                    Show("", false);
                }
            }
        }

        /// <summary>
        /// True only when the main key goes down this frame and each listed modifier is held. Keys
        /// not listed are not checked, so Ctrl+F7 also fires a plain F7 shortcut. A main key of
        /// None never fires.
        /// </summary>
        static bool KeyDown(KeyboardShortcut s)
        {
            try
            {
                if (s.MainKey == KeyCode.None || !Input.GetKeyDown(s.MainKey)) return false;
                foreach (KeyCode m in s.Modifiers) if (!Input.GetKey(m)) return false;
                return true;
            }
            catch { return false; }
        }

        /// <summary>
        /// True when an active, focused TMP or legacy input field has the selection, or when the
        /// game's input is inactive; an exception counts as not typing.
        /// </summary>
        internal static bool Typing()
        {
            try
            {
                var es = EventSystem.current;
                var go = es != null ? es.currentSelectedGameObject : null;
                if (go != null && go.activeInHierarchy)
                {
                    if (go.GetComponent<TMP_InputField>() != null || go.GetComponent<UnityEngine.UI.InputField>() != null)
                        return true;
                }
                // While the game's own input is off, the key is left alone.
                return !LazyInput.IsInputActive();
            }
            catch { return false; }
        }

        /// <summary>
        /// The key opens the window only when no game window is on the stack, the game is not
        /// paused and player controls are enabled; any exception blocks it.
        /// </summary>
        static bool CanOpenFromKey()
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

        internal static bool Capturing() { return win != null && win.Capturing; }
        internal static bool IsOpen() { return win != null && win.IsOpen; }

        // ------------------------------------------------------------- opening
        internal static bool Toggle()
        {
            if (win != null && win.IsOpen) { win.Close(false); return true; }
            return Show("", false);
        }

        /// <summary>
        /// An already open window just switches to guid; a closed one opens only under the same
        /// gate as the key.
        /// </summary>
        internal static bool Open(string guid)
        {
            if (win != null && win.IsOpen || CanOpenFromKey()) return Show(guid, false);
            return false;
        }

        /// <summary>
        /// An empty guid means the last mod shown, or "" when lastMod is unbound. It returns
        /// whether the window actually ended up open, which OnPauseButton relies on.
        /// </summary>
        static bool Show(string guid, bool fromPause)
        {
            if (!InGame()) return false;
            if (win == null)
            {
                // Without an overlay nothing is created and the call fails.
                if (!SaOverlay.Ensure()) return false;
                SaOverlay.SetActive(true);
                win = new SaWindowUi(SaOverlay.WindowLayer);
            }
            if (string.IsNullOrEmpty(guid)) guid = lastMod != null ? lastMod.Value : "";
            win.Open(guid, fromPause);
            return win.IsOpen;
        }

        // "Return to pause": the pause window was closed on the way in, so the window
        // reopens it on the way out.
        internal static void ReopenPause()
        {
            try
            {
                var w = LazyUI.GetWindow<UIGamePauseWindow>();
                if (w != null) w.Open(null);
            }
            catch (Exception e) { Plugin.Log.LogWarning("Settings window: the pause menu did not reopen: " + e.Message); }
        }

        /// <summary>
        /// Always returns true, whether or not the URL opened.
        /// </summary>
        internal static bool Faq(string page)
        {
            var url = SaSettings.FaqUrl(page);
            SaSettings.OpenUrl(url, "FAQ");
            SaToast.Show(SaText.F("FaqOpened", url));
            return true;
        }

        internal static void OpenNexus(string url)
        {
            SaSettings.OpenUrl(url, "Nexus");
            SaToast.Show(SaText.F("NexusOpened", url));
        }

        // ------------------------------------------------------------ pause button
        static void OnPauseSetting(object s, EventArgs e)
        {
            try
            {
                if (pauseOn.Value)
                {
                    foreach (var w in UnityEngine.Object.FindObjectsByType<UIGamePauseWindow>(
                        FindObjectsInactive.Include, FindObjectsSortMode.None))
                        EnsurePauseButton(w);
                }
                else RemovePauseButtons();
            }
            catch (Exception ex) { Plugin.Log.LogWarning("Settings window: pause menu button: " + ex.Message); }
        }

        /// <summary>
        /// Called for every window the stack opens; non-pause windows are ignored. After the first
        /// exception the hook stops trying.
        /// </summary>
        static void OnWindowOpened(LazyWidgetBase window)
        {
            var pause = window as UIGamePauseWindow;
            if (pause == null || pauseBroken) return;
            try { EnsurePauseButton(pause); }
            catch (Exception e)
            {
                pauseBroken = true;
                Plugin.Log.LogWarning("Settings window: the pause menu button is off: " + e.Message);
            }
        }

        // The game's own pause button, not a guess at its look: the copy is taken from
        // the game, and goes in right after it.
        static void EnsurePauseButton(UIGamePauseWindow pause)
        {
            if (pause == null) return;
            var src = Traverse.Create(pause).Field("settingsBtn").GetValue<LazyButton>();
            if (src == null) return;
            var parent = src.transform.parent;
            var existing = parent.Find(PauseButtonName);
            // With the setting off, any copy is removed, and on a gamepad the navigation focuses
            // its first item again.
            if (pauseOn == null || !pauseOn.Value)
            {
                if (existing != null) { Discard(existing.gameObject); AfterRemove(pause, LazyInput.IsGamepadActive); }
                return;
            }
            // An object of that name without the marker is discarded and built anew.
            if (existing != null && existing.GetComponent<SaPauseMarker>() == null)
            {
                Discard(existing.gameObject);
                existing = null;
            }
            bool changed = false;
            if (existing == null)
            {
                // The copy is made under an inactive staging object, and its element
                // ids are changed before it goes live under the menu.
                var host = new GameObject("GK2SydaVik_Staging", typeof(RectTransform));
                // Instantiating under an inactive parent keeps the copy's components from waking
                // under the source's ids.
                host.SetActive(false);
                host.transform.SetParent(parent, false);
                GameObject go;
                try
                {
                    go = UnityEngine.Object.Instantiate(src.gameObject, host.transform, false);
                    foreach (var b in go.GetComponentsInChildren<LazyButton>(true))
                        if (!string.IsNullOrEmpty(b.LazyUIElementId))
                        {
                            bool was = LazyUIElementManager.TryUnregisterElement(b);
                            // A child named "Button" gets the id "gk2_sydavik_Button"; it is
                            // registered again only if it was registered before.
                            b.LazyUIElementId = "gk2_sydavik_" + b.name;
                            if (was) LazyUIElementManager.TryRegisterElement(b);
                        }
                    go.transform.SetParent(parent, false);
                }
                finally { UnityEngine.Object.DestroyImmediate(host); }
                go.name = PauseButtonName;
                go.AddComponent<SaPauseMarker>();
                // The copy's labels keep the text set below instead of being localized.
                foreach (var l in go.GetComponentsInChildren<LocalizedLabel>(true))
                    l.IgnoreLocalize = true;
                existing = go.transform;
                changed = true;
            }
            var tmp = existing.GetComponentInChildren<TMP_Text>(true);
            if (tmp != null) tmp.text = SaText.T("PauseButton");
            // The copy sits right after the source. Example: a settings button at index 2 puts the
            // copy at 3.
            int want = src.transform.GetSiblingIndex() + 1;
            if (existing.GetSiblingIndex() != want) existing.SetSiblingIndex(want);
            var btn = existing.GetComponent<LazyButton>();
            var mark = existing.GetComponent<SaPauseMarker>();
            // Wired records the onClick object the listener was added to. A fresh copy has Wired
            // null, so its cloned onClick, which carries the source's handlers, is replaced. A
            // button whose event object was swapped out is also wired again.
            if (btn != null && mark != null && !ReferenceEquals(mark.Wired, btn.onClick))
            {
                btn.onClick = new Button.ButtonClickedEvent();
                btn.onClick.AddListener(() => OnPauseButton(pause));
                btn.SetCallbacksIntoGamepadNavigationItem();
                mark.Wired = btn.onClick;
            }
            // Layout and gamepad navigation are refreshed only when a new copy was added.
            if (changed)
            {
                ((RectTransform)pause.transform).RefreshContentFitter();
                var nav = pause.GetComponent<GamepadNavigationController>();
                if (nav != null) nav.ReinitItems(LazyInput.IsGamepadActive, null, null);
            }
        }

        // The window is opened first; the pause menu is left only when it did open.
        static void OnPauseButton(UIGamePauseWindow pause)
        {
            // Show is given fromPause true, so the window knows it was entered from the pause
            // menu.
            if (Show("", true))
            {
                try { pause.Close(); }
                catch (Exception e) { Plugin.Log.LogWarning("Settings window: leaving the pause menu: " + e.Message); }
            }
        }

        /// <summary>
        /// Finds each pause window, inactive ones included, and removes only copies that carry the
        /// marker; gamepad focus is not reset.
        /// </summary>
        static void RemovePauseButtons()
        {
            foreach (var w in UnityEngine.Object.FindObjectsByType<UIGamePauseWindow>(
                FindObjectsInactive.Include, FindObjectsSortMode.None))
            {
                var sib = Traverse.Create(w).Field("settingsBtn").GetValue<LazyButton>();
                var mine = sib != null ? sib.transform.parent.Find(PauseButtonName) : null;
                if (mine != null && mine.GetComponent<SaPauseMarker>() != null)
                {
                    Discard(mine.gameObject);
                    AfterRemove(w, false);
                }
            }
        }

        // Each step in its own guard: a failure of one must not stop the other.
        static void AfterRemove(UIGamePauseWindow pause, bool focusFirst)
        {
            // The cast assumes the pause window's transform is a RectTransform; if not, the guard
            // swallows it and the navigation step still runs.
            try { ((RectTransform)pause.transform).RefreshContentFitter(); }
            catch { }
            try
            {
                var nav = pause.GetComponent<GamepadNavigationController>();
                if (nav != null) nav.ReinitItems(focusFirst, null, null);
            }
            catch (Exception e) { Plugin.Log.LogWarning("Settings window: pause menu after the button went: " + e.Message); }
        }

        // Renamed and deactivated at once, so that a lookup by name does not find it
        // before it is destroyed.
        static void Discard(GameObject go)
        {
            // Destroy only takes effect at the end of the frame, so without the rename a Find in
            // the same frame would still return it.
            go.name = go.name + "_old";
            go.SetActive(false);
            UnityEngine.Object.Destroy(go);
        }

        // ------------------------------------------- controller gear wheel
        static void OnWheelSetting(object s, EventArgs e)
        {
            if (wheelOn.Value) WheelAdd(); else WheelRemove();
        }

        /// <summary>
        /// Gets or creates the shared list under one lock, so racing callers all end up with the
        /// same list.
        /// </summary>
        static List<Dictionary<string, object>> WheelEntries()
        {
            var domain = AppDomain.CurrentDomain;
            lock (typeof(AppDomain))
            {
                var list = domain.GetData(WheelKey) as List<Dictionary<string, object>>;
                if (list == null)
                {
                    list = new List<Dictionary<string, object>>();
                    domain.SetData(WheelKey, list);
                }
                return list;
            }
        }

        /// <summary>
        /// Matches by mod and id rather than by reference, so an entry left from an earlier
        /// activation is replaced instead of doubled.
        /// </summary>
        static bool SameEntry(Dictionary<string, object> e)
        {
            object m, i;
            return e != null && e.TryGetValue("mod", out m) && "SydaVik".Equals(m as string)
                && e.TryGetValue("id", out i) && "settings".Equals(i as string);
        }

        static void WheelAdd()
        {
            try
            {
                // The values are delegates, so the label is translated and the icon loaded when
                // the wheel asks; "open" calls Show with no gate beyond InGame.
                var entry = new Dictionary<string, object>
                {
                    { "mod", "SydaVik" },
                    { "id", "settings" },
                    { "label", (Func<string>)(() => SaText.T("PauseButton")) },
                    { "open", (Action)(() => { try { Show("", false); } catch (Exception e) { Plugin.Log.LogWarning("Settings window: " + e.Message); } }) },
                    { "icon", (Func<Sprite>)WheelIcon },
                };
                var list = WheelEntries();
                lock (list)
                {
                    list.RemoveAll(SameEntry);
                    list.Add(entry);
                }
                wheelEntry = entry;
            }
            catch (Exception e) { Plugin.Log.LogWarning("Settings window: wheel entry not added: " + e.Message); }
        }

        /// <summary>
        /// Removes only the exact entry this class added, by reference; if another WheelAdd
        /// replaced it, nothing else is touched.
        /// </summary>
        static void WheelRemove()
        {
            if (wheelEntry == null) return;
            var list = WheelEntries();
            lock (list) list.Remove(wheelEntry);
            wheelEntry = null;
        }

        /// <summary>
        /// Tries three sprite names in order and caches the first one found. A miss is not cached,
        /// so later calls try again.
        /// </summary>
        static Sprite WheelIcon()
        {
            if (wheelIcon != null) return wheelIcon;
            try
            {
                var sc = LazySingletonSO<EasySpritesCollection>.Instance;
                foreach (var n in new[] { "i_scroll_2", "i_scroll_1", "i_notebook" })
                {
                    if (sc == null || !sc.HasSprite(n)) continue;
                    wheelIcon = sc.GetSprite(n);
                    if (wheelIcon != null) return wheelIcon;
                }
            }
            catch { }
            return null;
        }
    }

    /// <summary>
    /// Tags a pause button copy made by SaHost and remembers the click event its listener was added
    /// to.
    /// </summary>
    internal sealed class SaPauseMarker : MonoBehaviour
    {
        internal Button.ButtonClickedEvent Wired;
    }
}
