/*
 * Runs a BepInEx plugin that keeps a per-save-slot shopping list of game tasks (recipes, quests,
 * answers, town builds and repairs, orders, pasted layouts) and shows it on its own screen-space
 * overlay. Awake binds every setting, runs one-time setting migrations, applies the Harmony
 * patches and hooks into the language and wheel helpers. Each frame, Update calls Tick, which
 * loads the list for the current slot, takes done tasks off it, builds the overlay once a game UI
 * canvas exists, and then reads keyboard, mouse and gamepad bindings before ticking the window,
 * HUD panel, chest icons, take button and notices. Game hooks call the On… methods, such as
 * OnCraftStarted, OnCraftEnded and OnBuilt, which consume tasks from the shared List. The static
 * Hovered fields name the game widgets under the pointer, and the add paths read them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using LazyBearTechnology;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace GK2ShoppingList
{
    /// <summary>
    /// The soft dependency lets the plugin load with or without the framework plugin present. The
    /// version here and the Version constant are separate literals, so both need changing together.
    /// </summary>
    [BepInPlugin(Guid, "GK2 Shopping List", "0.11.0")]
    [BepInDependency(Framework.FrameworkGuid, BepInDependency.DependencyFlags.SoftDependency)]
    public sealed class Plugin : BaseUnityPlugin
    {
        public const string Guid = "gk2.shoppinglist";
        public const string Version = "0.11.0";

        /// <summary>
        /// Set first thing in Awake. Static helpers such as LogThrottled and ForgetSlot write
        /// through it, so they assume Awake has already run.
        /// </summary>
        internal static ManualLogSource Log;
        /// <summary>
        /// Set in Awake and cleared in OnDestroy only while it still points at this instance.
        /// ForgetSlot reaches the running plugin through it.
        /// </summary>
        internal static Plugin Instance;

        /// <summary>
        /// Every entry below is bound in Awake and stays null before Awake runs.
        /// </summary>
        internal ConfigEntry<KeyboardShortcut> ToggleWindowKey;
        internal ConfigEntry<KeyboardShortcut> ToggleHudKey;
        internal ConfigEntry<KeyboardShortcut> AddModifierKey;
        internal ConfigEntry<KeyboardShortcut> AddOrdersKey;
        internal ConfigEntry<KeyboardShortcut> TakeKey;
        internal ConfigEntry<float> HudOffsetX;
        internal ConfigEntry<float> HudOffsetY;
        internal ConfigEntry<int> HudMaxRows;
        internal ConfigEntry<bool> HudCollapsed;
        /// <summary>
        /// Read only when ListTab is bound, to pick ListTab's default value. The window itself
        /// opens on ListTab.
        /// </summary>
        internal ConfigEntry<bool> ListByTask;
        internal ConfigEntry<bool> HudByTask;
        internal ConfigEntry<int> ListTab;
        internal ConfigEntry<float> WindowScale;
        internal ConfigEntry<float> HudScale;
        internal ConfigEntry<bool> CountStorage;
        internal ConfigEntry<bool> ChestsCountAsHave;
        internal ConfigEntry<string> PlaceFilter;
        internal ConfigEntry<bool> SubRecipesOn;
        internal ConfigEntry<bool> WhereFilterOn;
        internal ConfigEntry<bool> WheelScroll;
        internal ConfigEntry<bool> ShiftToTop;
        internal ConfigEntry<bool> TownRepairsOn;
        internal ConfigEntry<bool> ChestIconsOn;
        internal ConfigEntry<float> ChestIconSize;
        internal ConfigEntry<float> ChestIconOffsetX;
        internal ConfigEntry<float> ChestIconOffsetY;
        internal ConfigEntry<float> ChestIconRange;
        internal ConfigEntry<int> ChestIconMax;
        internal ConfigEntry<int> ChestIconRow;

        /// <summary>
        /// The list for the loaded slot. It is null until EnsureListLoaded has run, and again after
        /// ForgetSlot drops the loaded slot, so every user checks it for null.
        /// </summary>
        internal ShoppingList List;
        /// <summary>
        /// Key of the slot whose list is loaded: the game's slot name, or "default" before the game
        /// names one.
        /// </summary>
        private string _loadedSlot;
        /// <summary>
        /// While true, EnsureListLoaded starts an empty list instead of reading a file. It goes
        /// false once the game names a slot.
        /// </summary>
        internal static bool NewGamePending;
        /// <summary>
        /// Keeps a pending new game from making a second empty list on later once-a-second checks
        /// before the slot is named.
        /// </summary>
        private bool _newGameListMade;

        private ListWindow _window;
        private HudPanel _hud;
        private ChestIcons _chests;
        private ChestTake _take;
        /// <summary>
        /// Last seen "game language|override" pair. A change to either rebuilds the window, the
        /// panel and the notice.
        /// </summary>
        private string _uiLang;
        /// <summary>
        /// Unscaled time of the next slot check, so the slot is looked up at most once a second.
        /// </summary>
        private float _nextSlotCheck;
        /// <summary>
        /// Whether the HUD panel was shown this frame. Say uses it to choose between a panel toast
        /// and a free notice.
        /// </summary>
        private bool _hudShown;

        /// <summary>
        /// Unscaled time at which pending setting changes are written to disk; -1 means nothing is
        /// pending.
        /// </summary>
        private float _cfgSaveDue = -1f;
        /// <summary>
        /// Per chord spec, the last logged L3 state bits and hub text, so DiagL3 writes only when
        /// something changes.
        /// </summary>
        private readonly Dictionary<string, KeyValuePair<int, string>> _l3Seen =
            new Dictionary<string, KeyValuePair<int, string>>();

        // --- Gamepad ---------------------------------------------------------------
        internal ConfigEntry<string> PadAddKey;
        internal ConfigEntry<string> PadWindowKey;
        internal ConfigEntry<string> PadClearKey;
        internal ConfigEntry<string> PadHudKey;
        internal ConfigEntry<string> PadTakeKey;
        internal ConfigEntry<bool> ChestTakeOn;
        internal ConfigEntry<bool> TakeForPins;
        /// <summary>
        /// Turns on Pad.LogPressed every frame in TickGamepad.
        /// </summary>
        internal ConfigEntry<bool> PadLogInput;
        /// <summary>
        /// Copied into Pad.ExclusivePlain at the start of every TickGamepad.
        /// </summary>
        internal ConfigEntry<bool> PadExclusive;
        internal ConfigEntry<bool> PadForceL3;
        // The open-the-list default: left trigger + right bumper (L2 + R1).
        public const string DefaultPadWindow = "LeftTrigger+RightBumper";
        /// <summary>
        /// Parsed chords cached beside the config strings they came from. The properties below
        /// parse again only when the string has changed.
        /// </summary>
        private Pad.Chord _padAddChord, _padWindowChord, _padClearChord, _padHudChord;
        private string _padAddName, _padWindowName, _padClearName, _padHudName;
        private Pad.Chord _padTakeChord;
        private string _padTakeName;
        /// <summary>
        /// Unscaled time until which a second clear press empties the list; -10 means disarmed.
        /// </summary>
        private float _clearKeyArmedUntil = -10f;

        // --- Tasks taken off the list on their own -----------------------------------
        // task key -> when it was first seen done (debounce for a just-finished
        // item that has not reached the backpack yet)
        private readonly Dictionary<string, float> _itemSince = new Dictionary<string, float>();
        /// <summary>
        /// "task key|window" pairs already logged by BlockedNote. Nothing removes entries, so each
        /// pair is logged once per session.
        /// </summary>
        private readonly HashSet<string> _blockedNoted = new HashSet<string>();
        /// <summary>
        /// Unscaled time of the next SweepItems pass.
        /// </summary>
        private float _nextItemSweep;

        // craftId -> how many runs were already taken off the list when they were started.
        private readonly Dictionary<string, int> _paidAtStart = new Dictionary<string, int>();

        // --- Town repairs taken off the list when the site asks no more -------------
        // A repair craft that ends schedules a sweep about two seconds later; the sweep
        // takes off the repairs the world no longer asks for and the town builds that stand.
        float _sweepDue = -1f;
        /// <summary>
        /// Ids of repair crafts whose run ended since the last sweep. Cleared at the end of every
        /// sweep and when a new list appears.
        /// </summary>
        readonly HashSet<string> _repairsEnded = new HashSet<string>();
        /// <summary>
        /// The list the repair sweep last saw. A different reference means a new game or a load.
        /// </summary>
        ShoppingList _sweptList;

        // --- Our own Canvas, over the game's UI ---------------------------------------
        GameObject _overlay;
        /// <summary>
        /// The overlay's canvas. Its scaleFactor is also passed to the chest icons and the take
        /// button.
        /// </summary>
        Canvas _overlayCanvas;
        /// <summary>
        /// Parent of the chest icons and the take button. It sits at the bottom-left with zero
        /// size, and FitOverlay never moves it.
        /// </summary>
        RectTransform _chestLayer;
        RectTransform _hudLayer;
        RectTransform _windowLayer;
        RectTransform _noticeLayer;
        Notice _notice;
        Canvas _sampleCanvas;
        /// <summary>
        /// Reused buffer for GetWorldCorners in FitOverlay, so no array is allocated each frame.
        /// </summary>
        readonly Vector3[] _corners = new Vector3[4];
        /// <summary>
        /// Starts at -1 so the first FitOverlay always sets and logs a scale.
        /// </summary>
        float _lastScale = -1f;

        // What the pointer is over in the game's windows.
        internal static object HoveredBuild, HoveredCraftCell, HoveredCraftWidget, HoveredTownBuilding, HoveredLinked,
            HoveredQuestNode, HoveredAnswer;
        /// <summary>
        /// Set by Application.quitting. OnDestroy then only saves and skips the teardown.
        /// </summary>
        static bool _quitting;

        // Windows covering the screen, where the HUD is hidden (names of game windows).
        static readonly HashSet<string> BigWindows = new HashSet<string>
        {
            "CharacterWindow", "UIGamePauseWindow", "UIMainMenuWindow", "UIGameSettingsWindow",
            "UIGameBindingSettingsWindow", "UIMapWindow", "UISaveSlotsWindow",
            "UISaveSlotsWindowLimited", "UIDialogWindow", "UICreditsWindow", "UITutorialWindow",
        };

        // Window types by whether another mod built them.
        static readonly Dictionary<Type, bool> _foreign = new Dictionary<Type, bool>();

        // When the inventory key last closed the list window.
        internal static float ClosedByInventoryKeyAt = -10f;
        /// <summary>
        /// Handler kept as a named method so Awake can unsubscribe it before subscribing.
        /// </summary>
        static void OnQuitting() => _quitting = true;

        /// <summary>
        /// Writes pending setting changes at most once per scheduled save. The due time is reset
        /// before Config.Save, so a failing save is logged once and not retried every frame. Called
        /// from Update when the delay has passed, and from OnDestroy.
        /// </summary>
        void FlushConfig()
        {
            if (_cfgSaveDue < 0f) return;
            _cfgSaveDue = -1f;
            try { Config.Save(); } catch (Exception ex) { Log.LogWarning("Config save: " + ex.Message); }
        }

        /// <summary>
        /// Order matters here. Log and Instance come first because later steps log. The settings
        /// are bound before the one-time migrations that read them. The Harmony patches and the
        /// outside registrations come last, once all settings exist.
        /// </summary>
        void Awake()
        {
            Log = Logger;
            // Removing before adding leaves at most one subscription, even if Awake runs again.
            Application.quitting -= OnQuitting;
            Application.quitting += OnQuitting;
            Instance = this;

            CfgMigrate.Run(Config);
            // Saving on every set is turned off and replaced by a delayed save. A change at t=10
            // schedules a save at t=13, and further changes before then do not move it, so a burst
            // of edits writes the file once.
            Config.SaveOnConfigSet = false;
            Config.SettingChanged += (s, e) => { if (_cfgSaveDue < 0f) _cfgSaveDue = Time.unscaledTime + 3f; };
            ToggleWindowKey = Config.Bind("2 List window", "ToggleWindow", new KeyboardShortcut(KeyCode.F2),
                Cm.D("Open/close the shopping list window.", "Open the list", 0));
            ToggleHudKey = Config.Bind("4 HUD panel", "ToggleHud", new KeyboardShortcut(KeyCode.F2, KeyCode.LeftShift),
                Cm.D("Collapse/expand the HUD panel.", "Collapse the panel", 0));
            AddOrdersKey = Config.Bind("3 Town orders", "AddAllOrders", KeyboardShortcut.Empty,
                Cm.D("Adds every open town order to the list. Not set by default.", "Add all town orders", 1));
            AddModifierKey = Config.Bind("1 Adding", "AddModifier", new KeyboardShortcut(KeyCode.LeftControl),
                Cm.D("Hold this and right-click a recipe in a craft/build window to add it to the list.",
                    "Add to the list: hold + right click", 0));
            HudOffsetX = Config.Bind("4 HUD panel", "OffsetRight", 6f,
                Cm.D("Distance from the right screen edge, in game UI pixels.", "Offset from the right", 5,
                    range: new AcceptableValueRange<float>(0f, 2000f)));
            HudOffsetY = Config.Bind("4 HUD panel", "OffsetTop", 36f,
                Cm.D("Distance from the top screen edge, in game UI pixels.", "Offset from the top", 6,
                    range: new AcceptableValueRange<float>(0f, 2000f)));
            HudMaxRows = Config.Bind("4 HUD panel", "MaxRows", 8,
                Cm.D("Maximum ingredient rows shown on the HUD panel.", "Rows on the panel", 2,
                     range: new AcceptableValueRange<int>(1, 20)));
            HudCollapsed = Config.Bind("HUD", "Collapsed", false, Cm.D("HUD panel collapsed to its header.", "Panel collapsed", 0, true, null, false));
            HudByTask = Config.Bind("4 HUD panel", "ByTask", true,
                Cm.D("HUD panel groups ingredients under the task they belong to, like the window's \"By task\" tab (false: one total list). Task headers count against MaxRows.",
                    "Group by task", 1));
            ListByTask = Config.Bind("Window", "ByTask", true, Cm.D("List window shows ingredients grouped by task (false: one total list).", "Group by task (old setting)", 0, true, null, false));
            CountStorage = Config.Bind("2 List window", "CountStorage", true,
                Cm.D("Next to a missing ingredient, show how many more lie in your chests and storages (\"+N\"). The have/need counter itself stays the backpack.",
                    "Count your chests", 2));
            ChestsCountAsHave = Config.Bind("2 List window", "ChestsCountAsHave", false,
                Cm.D("Count what lies in your chests, in every place, as \"have\" (the have/need counter and the panel), not only the backpack. Off by default: a workbench only draws from the chests of its own place. With it on, a note next to the counter says how much is carried and how much lies where you stand.",
                    "Chests of every place count as have", 4));
            WindowScale = Config.Bind("2 List window", "Scale", 0.85f,
                Cm.D("Size of the list window: 1 is the size of the game's own windows. The window is kept on screen.", "Window size", 1,
                    range: new AcceptableValueRange<float>(0.5f, 1.5f)));
            HudScale = Config.Bind("4 HUD panel", "Scale", 0.8f,
                Cm.D("Size of the HUD panel: 1 is the size of the game's own UI.", "Panel size", 3,
                    range: new AcceptableValueRange<float>(0.5f, 1.5f)));
            // The old ByTask flag only picks the default. True gives tab 1 (by task), false gives
            // tab 0 (total). Once a Tab value is stored, that stored value wins.
            ListTab = Config.Bind("Window", "Tab", ListByTask.Value ? 1 : 0, Cm.D("Which tab the list window opens on: 0 total, 1 by task, 2 town orders.", "Opening tab (0 total, 1 by task, 2 orders)", 0, true, new AcceptableValueRange<int>(0, 2), false));
            SubRecipesOn = Config.Bind("1 Adding", "SubRecipes", true,
                Cm.D("Shows a \"+\" next to a missing ingredient that can be crafted; it puts that craft on the list.", "Crafts for ingredients", 2));
            TownRepairsOn = Config.Bind("3 Town orders", "TownRepairs", true,
                Cm.D("The Orders tab also lists what can be raised in town now - repairs of ruined houses and shops for the free sites - with what each takes and a \"+\" that puts it on the list.", "Town repairs and shops", 0));
            WhereFilterOn = Config.Bind("2 List window", "WhereFilter", true,
                Cm.D("Shows the \"Where\" filter on the panel and in the window, to see only what can be done in one place.", "\"Where\" filter", 3));
            WheelScroll = Config.Bind("4 HUD panel", "WheelScroll", true,
                Cm.D("The mouse wheel over the HUD panel scrolls it.", "Scroll with the wheel", 4));
            ChestIconsOn = Config.Bind("5 Chest icons", "Enabled", true,
                Cm.D("Small icons over the chests in this place that hold something the list still needs (an ingredient you don't carry enough of).",
                    "Icons over chests", 0));
            ChestIconSize = Config.Bind("5 Chest icons", "Size", 12f,
                Cm.D("Size of the icons over the chests, in game UI pixels.", "Icon size", 1,
                    range: new AcceptableValueRange<float>(6f, 40f)));
            ChestIconOffsetX = Config.Bind("5 Chest icons", "OffsetX", 0f,
                Cm.D("Moves the icons sideways from the middle of the chest's top, in game UI pixels (negative: to the left).", "Shift sideways", 5,
                     range: new AcceptableValueRange<float>(-80f, 80f)));
            ChestIconOffsetY = Config.Bind("5 Chest icons", "OffsetY", 0f,
                Cm.D("Moves the icons up from the chest's top, in game UI pixels (negative: down onto the chest).", "Shift up", 6,
                     range: new AcceptableValueRange<float>(-80f, 80f)));
            ChestIconRange = Config.Bind("5 Chest icons", "Range", 10f,
                Cm.D("Only chests this close to you get icons, in game world units.", "Range (distance to the chest)", 2,
                    range: new AcceptableValueRange<float>(2f, 40f)));
            ChestIconMax = Config.Bind("5 Chest icons", "MaxIcons", 3,
                Cm.D("At most this many icons over one chest, in the list's order.", "Icons per chest", 3,
                    range: new AcceptableValueRange<int>(1, 8)));
            ChestIconRow = Config.Bind("5 Chest icons", "IconsPerRow", 3,
                Cm.D("How many icons stand side by side over a chest; the rest go in rows above (the first icons in the top row).", "Icons per row", 4,
                    range: new AcceptableValueRange<int>(1, 8)));
            ChestTakeOn = Config.Bind("5 Chest icons", "TakeButton", true,
                Cm.D("Shows a button in the storage header of an open chest's window that moves what the list still needs from the chests shown there into the backpack (never more than is missing, never more than fits).", "Take what the list needs (button in the chest window)", 7));
            TakeKey = Config.Bind("5 Chest icons", "TakeKey", new KeyboardShortcut(KeyCode.X),
                Cm.D("Keyboard key that does the same as the take button while a chest window is open (the button's tooltip shows it). Not read while you type in a text field. Empty turns it off. The game binds no X in a window.",
                    "Take what the list needs: key (chest window)", 8));
            TakeForPins = Config.Bind("5 Chest icons", "TakeForPins", false,
                Cm.D("The take button and key also take what Almanac's pins still need, after the list's own needs (each pin need on its own, never added to the list's amounts). Off: only what the list needs.", "Also take for Almanac pins", 9));
            ShiftToTop = Config.Bind("1 Adding", "ShiftToTop", true,
                Cm.D("Holding Shift as well (Ctrl+Shift+right click) puts the recipe at the top of the list.", "Shift adds to the top", 1));
            PlaceFilter = Config.Bind("Window", "Where", "", Cm.D("The \"Where\" filter of the panel and the window: a zone id (morgue, yard...) or empty for everywhere. Changed in the game by clicking \"Where\".", "Where", 0, true, null, false));

            PadAddKey = Config.Bind("Gamepad", "AddKey", "RightStick",
                Cm.D("Gamepad: press this with a recipe focused in a craft or build window to add it to the list (a LazyInput GameKey name).", "Add to the list", 0));
            PadClearKey = Config.Bind("Gamepad", "ClearKey", "LeftTrigger+RightStick",
                Cm.D("Gamepad: clears the whole list. The first press asks, a second press within 4 seconds clears (a LazyInput GameKey name or a chord, \"None\" to leave it unbound).", "Clear the list", 3));
            PadHudKey = Config.Bind("Gamepad", "HudKey", "RightTrigger+LeftStick",
                Cm.D("Gamepad: collapses and expands the HUD panel (a LazyInput GameKey name or a chord, \"None\" to leave it unbound).", "Collapse the panel", 2));
            PadWindowKey = Config.Bind("Gamepad", "WindowKey", DefaultPadWindow,
                Cm.D("Gamepad: opens and closes the shopping list window (a LazyInput GameKey name or a chord, \"None\" to leave it unbound).", "Open the list", 1));
            PadTakeKey = Config.Bind("Gamepad", "TakeKey", "None",
                Cm.D("Gamepad: in an open chest window, moves what the list needs from the chest into the backpack (a LazyInput GameKey name or a chord, \"None\" to leave it unbound).", "Take what the list needs", 5));
            PadForceL3 = Config.Bind("Gamepad", "ForceL3", false,
                Cm.D("Keep the left stick press (L3) bindings on even when another mod's Keeper's Lantern wheel is installed. By default they are off then: the wheel opens on any L3 hold and would open over the list.",
                    "Use L3 with the Keeper's Lantern wheel", 4));
            PadExclusive = Config.Bind("Gamepad", "ExclusivePlain", true,
                Cm.D("When on, a binding without a chord stays quiet while L2, R2 or R1 is held, so another mod can use that same button as a chord (\"RightTrigger+RightStick\"). Off by default: a pad that reports a trigger as permanently held would silence the binding completely.",
                    "Leave chords alone", 10, internalOnly: true));
            PadLogInput = Config.Bind("Gamepad", "LogInput", false, Cm.D("Gamepad: write every pressed key and the open window to the log, to help pick bindings.", "Log pad input", 0, internalOnly: true));

            // Chords on by default - applied once.
            var flag = Config.Bind<bool>("Internal", "ChordsDefaultApplied", false,
                Cm.D("Set once \"Leave chords alone\" has been switched on by default.", "Chords default applied", 0, true, null, false));
            // Runs once per config file. After the flag is stored, a player who turns
            // ExclusivePlain off keeps it off.
            if (!flag.Value)
            {
                if (!PadExclusive.Value) PadExclusive.Value = true;
                flag.Value = true;
            }
            // Open the list on L2 + R1 (was L3). Once, over a stored left-stick spec only -
            // a changed binding is the player's own and stays.
            var migrated = Config.Bind<bool>("Internal", "WindowChordApplied", false,
                Cm.D("Set once the \"Open the list\" gamepad default has moved from L3 to a chord.", "Window chord applied", 0, true, null, false));
            if (!migrated.Value)
            {
                // Only an exact "LeftStick" after trimming moves, in any case. " leftstick "
                // becomes the new chord, while "LeftStick+RightBumper" or any other binding stays
                // as the player set it.
                if (string.Equals((PadWindowKey.Value ?? "").Trim(), "LeftStick", StringComparison.OrdinalIgnoreCase))
                {
                    PadWindowKey.Value = DefaultPadWindow;
                    Log.LogInfo("Gamepad: \"Open the list\" was the old default (LeftStick); it is now " + DefaultPadWindow + " (L2 + R1)");
                }
                migrated.Value = true;
            }

            // The Harmony id is the plugin Guid. OnDestroy unpatches by that same id.
            var harmony = new Harmony(Guid);
            Patches.Apply(harmony);
            ChestIcons.Patch(harmony);

            var language = Config.Bind("Language", "Language", "",
                Cm.D("Language of this mod's texts: a code such as en, ru, pt-br, zh_cn, or your own with a file in the mod's Localization folder. Empty follows the game.",
                     "Language", 0));
            // Applied now and on every later change of the setting, so the mod's texts switch
            // language without a restart.
            ExtLoc.Override = language.Value;
            language.SettingChanged += (s, e) => ExtLoc.Override = language.Value;

            Diag.Bind(Config);
            Diag.Own(new[] { "gk2.sydavik.settings.v1" }, "Shopping List", "list");

            // Registers with the framework plugin when it is present. It is only a soft
            // dependency.
            Framework.TryRegister(this);
            // The list can be opened from the wheel as well as from the direct bindings.
            SaLink.Join(this, OpenList);
            // The label is passed as a function, so it is looked up each time it is needed and
            // follows the current language.
            Wheel.Add(() => L10n.T("WheelOpen"), OpenList);
            Log.LogInfo("GK2 Shopping List " + Version + " loaded");
        }

        /// <summary>
        /// When diagnostics are on, evaluates L3Off for the window and HUD chords so their L3 state
        /// is logged once at startup. The results are thrown away, and any exception is swallowed.
        /// </summary>
        void Start()
        {
            Diag.Start();
            if (Diag.On)
            {
                try
                {
                    L3Off(PadWindow);
                    L3Off(PadHud);
                }
                catch { }
            }
        }

        /// <summary>
        /// The config flush check runs before Tick and outside its try, so settings still get saved
        /// while Tick keeps failing. Exceptions from Tick are logged through LogThrottled, so a
        /// fault that repeats every frame is written at most once per 10 seconds per message start.
        /// </summary>
        void Update()
        {
            Diag.Tick();
            if (_cfgSaveDue >= 0f && Time.unscaledTime >= _cfgSaveDue) FlushConfig();
            try { Tick(); }
            catch (Exception ex) { LogThrottled("Update: " + ex); }
        }

        /// <summary>
        /// Per-frame driver. It keeps the list loaded and swept, makes sure the overlay exists,
        /// then handles input and ticks every UI part. The sweeps run before EnsureUi, so tasks are
        /// still taken off while no game canvas has been found.
        /// </summary>
        private void Tick()
        {
            // Outside a game, the window closes, the panel and the take button are told to hide,
            // and the overlay goes inactive. The sample canvas is forgotten so EnsureUi looks for
            // a fresh one in the next game.
            if (!GameApi.InGame())
            {
                if (_window != null && _window.IsOpen) _window.Close();
                _hud?.Tick(null, false, true);
                _take?.Tick(null, false, 1f);
                if (_overlay != null && _overlay.activeSelf) _overlay.SetActive(false);
                _sampleCanvas = null;
                return;
            }
            if (_overlay != null && !_overlay.activeSelf) _overlay.SetActive(true);
            // The slot lookup is throttled to once a second. In between, the loaded List is used
            // as it is.
            if (Time.unscaledTime >= _nextSlotCheck)
            {
                _nextSlotCheck = Time.unscaledTime + 1f;
                EnsureListLoaded();
            }
            SweepRepairs();
            SweepItems();
            SyncOrderTasks();
            if (!EnsureUi()) return;
            // A change of the game language or of the mod's own language setting rebuilds the
            // window, the panel and the notice so their texts are made again. The window reopens
            // if it was open. The chest icons and the take button are not rebuilt.
            string uiLang = GameApi.Lang() + "|" + ExtLoc.Override;
            if (_uiLang != null && uiLang != _uiLang)
            {
                bool wasOpen = _window.IsOpen;
                _window.Destroy();
                _hud.Destroy();
                _notice?.Destroy();
                _hud = new HudPanel(_hudLayer);
                _notice = new Notice(_noticeLayer);
                _window = new ListWindow(_windowLayer);
                if (wasOpen) _window.Open();
            }
            _uiLang = uiLang;

            bool keysBlocked = KeysBlocked(); // text field focused or another mod's window on top?
            if (!keysBlocked)
            {
                // The HUD toggle is checked before the window toggle, and the else means one press
                // acts on only one of them.
                if (Hotkey.Down(ToggleHudKey, ToggleWindowKey, AddOrdersKey)) HudCollapsed.Value = !HudCollapsed.Value;
                else if (Hotkey.Down(ToggleWindowKey, ToggleHudKey, AddOrdersKey)) _window.Toggle();
            }
            // The game's inventory key closes the open window as well.
            if (_window.IsOpen && Input.GetKeyDown(KeyCode.Tab)) CloseForInventoryKey();
            if (!keysBlocked && Hotkey.Down(AddOrdersKey, ToggleHudKey, ToggleWindowKey)) AddAllOrders();
            // The take key acts only while the list window is closed and a chest window is open.
            if (!keysBlocked && ChestTakeOn.Value && !_window.IsOpen && Hotkey.Down(TakeKey))
                if (ChestTake.OpenChestWindow() != null) ChestTake.Do();
            if (!keysBlocked && AddChordDown()) TryAddHovered();
            TickGamepad();

            _window.Tick(List);
            _window.TickGamepad();
            // No panel while a window covers the screen, a fight, or the UI is hidden
            _hudShown = !_window.IsOpen && !BigGameWindowOpen() && !GameHudHidden() && !HudInFight();
            _hud.Tick(List, _hudShown, HudCollapsed.Value);
            // Chest icons only while no game window is open.
            _chests?.Tick(List, !_window.IsOpen && !GameWindowOpen() && !GameHudHidden() && !HudInFight(),
                _overlayCanvas != null ? _overlayCanvas.scaleFactor : 1f);
            // With no overlay canvas, a scale of 1 is passed.
            _take?.Tick(List, !_window.IsOpen,
                _overlayCanvas != null ? _overlayCanvas.scaleFactor : 1f);
            _notice?.Tick();
        }

        /// <summary>
        /// True when the top window is one of the full-screen names or belongs to another assembly.
        /// Windows of this mod's own assembly also count as foreign here; only the diagnostic line
        /// skips them. Any exception reads as "no window".
        /// </summary>
        static bool BigGameWindowOpen()
        {
            try
            {
                var top = LazyWindowsStackController.ActiveWindow;
                bool hit = top != null && (BigWindows.Contains(top.GetType().Name) || IsForeignWindow(top));
                if (hit && Diag.On && IsForeignWindow(top) && top.GetType().Assembly != typeof(Plugin).Assembly)
                    Diag.Once("hud-hidden:" + top.GetType().FullName,
                        "HUD panel hidden under a window of another mod: " + top.GetType().FullName
                        + " (" + top.GetType().Assembly.GetName().Name + ")");
                return hit;
            }
            catch { return false; }
        }

        /// <summary>
        /// Keys are blocked while a TextMeshPro or legacy input field holds the selection, so
        /// typing never fires bindings. They are also blocked while another mod's window is on top,
        /// unless the list window is open. An exception reads as "not blocked".
        /// </summary>
        bool KeysBlocked()
        {
            try
            {
                var es = EventSystem.current;
                GameObject sel = es != null ? es.currentSelectedGameObject : null;
                if (sel != null && sel.activeInHierarchy)
                    if (sel.GetComponent<TMP_InputField>() != null || sel.GetComponent<InputField>() != null) return true;
                var top = LazyWindowsStackController.ActiveWindow;
                return top != null && (_window == null || !_window.IsOpen) && IsForeignWindow(top);
            }
            catch { return false; }
        }

        /// <summary>A window the game did not build - a window of another mod. Windows from the
        /// game's own assembly and from the LazyInput assembly are counted with the game.</summary>
        internal static bool IsForeignWindow(object window)
        {
            if (window == null) return false;
            var t = window.GetType();
            if (_foreign.TryGetValue(t, out var f)) return f;
            f = t.Assembly != typeof(UICraftWindow).Assembly
                && t.Assembly != typeof(LazyInput).Assembly;
            _foreign[t] = f;
            return f;
        }

        /// <summary>
        /// True while the window stack has a top window whose object is active in the hierarchy.
        /// </summary>
        static bool GameWindowOpen()
        {
            try
            {
                var top = LazyWindowsStackController.ActiveWindow;
                return top != null && top.gameObject.activeInHierarchy;
            }
            catch { return false; }
        }

        // The two Almanac lists of the game HUD.
        static RectTransform _almanacOverview, _almanacPins;
        /// <summary>
        /// Finds the child "AlmanacQuestOverview" under the game HUD's rightUpGroup field.
        /// </summary>
        internal static RectTransform AlmanacOverview() => AlmanacList("rightUpGroup", "AlmanacQuestOverview", ref _almanacOverview);
        /// <summary>
        /// Finds the child "AlmanacPinList" under the game HUD's leftUpGroup field.
        /// </summary>
        internal static RectTransform AlmanacPins() => AlmanacList("leftUpGroup", "AlmanacPinList", ref _almanacPins);

        /// <summary>
        /// Reads the group object from a private HUD field and finds the named child in it. The
        /// result is cached once it is found. A destroyed cached transform compares equal to null
        /// under Unity's rules, so it is looked up again. This needs _gameHud, which only
        /// GameHudHidden finds, so it returns null until that has run.
        /// </summary>
        static RectTransform AlmanacList(string groupField, string child, ref RectTransform cache)
        {
            try
            {
                if (cache != null) return cache;
                if (_gameHud == null) return null;
                var group = Traverse.Create(_gameHud).Field(groupField).GetValue<GameObject>();
                return cache = group != null ? group.transform.Find(child) as RectTransform : null;
            }
            catch { return null; }
        }

        /// <summary>Screen rectangles of the open Almanac lists.</summary>
        internal static List<Rect> AlmanacRects()
        {
            // Holds at most two rectangles: the overview and the pins, each only while active and
            // with a known screen rectangle. A failure on one list skips only that one.
            var rects = new List<Rect>(2);
            foreach (var rt in new[] { AlmanacOverview(), AlmanacPins() })
                try { if (rt != null && rt.gameObject.activeInHierarchy && UiKit.TryScreenRect(rt, out var r)) rects.Add(r); }
                catch { }
            return rects;
        }

        // --- The game's own UI mode ----------------------------------------------
        static HUD _gameHud;
        /// <summary>
        /// Unscaled time of the next search for the HUD.
        /// </summary>
        static float _hudProbeAt;

        // When the game's HUD is switched off (object inactive or its canvas disabled), the
        // panel goes too. A probed null is retried at most once a second (the HUD does not
        // exist at the menu).
        static bool GameHudHidden()
        {
            try
            {
                if (_gameHud == null && Time.unscaledTime >= _hudProbeAt)
                {
                    _hudProbeAt = Time.unscaledTime + 1f;
                    // FindObjectsOfTypeAll also returns assets that are not in any scene. The
                    // valid-scene test keeps only a HUD that lives in a loaded scene.
                    _gameHud = Resources.FindObjectsOfTypeAll<HUD>().FirstOrDefault(h => h != null && h.gameObject.scene.IsValid());
                }
                if (_gameHud == null) return false;
                if (!_gameHud.gameObject.activeInHierarchy) return true;
                // The canvas is a private field read through Traverse. A missing canvas reads as
                // "not hidden".
                var canvas = Traverse.Create(_gameHud).Field("canvas").GetValue<Canvas>();
                return canvas != null && !canvas.enabled;
            }
            catch { return false; }
        }

        /// <summary>True while the game's HUD is in its battle mode.</summary>
        static bool HudInFight()
        {
            // False when the HUD has not been found yet or reading its mode throws.
            try { return _gameHud != null && _gameHud.Mode == HUDMode.Battle; }
            catch { return false; }
        }

        /// <summary>True while the configured add-modifier key is held. A left Ctrl, Alt or Shift
        /// also matches its right twin.</summary>
        internal bool AddModifierHeld()
        {
            // Only the shortcut's main key counts; its modifiers are ignored. Configured
            // LeftControl also accepts RightControl, but configured RightControl accepts only
            // RightControl.
            var key = AddModifierKey.Value.MainKey;
            if (Input.GetKey(key)) return true;
            if (key == KeyCode.LeftControl) return Input.GetKey(KeyCode.RightControl);
            if (key == KeyCode.LeftAlt) return Input.GetKey(KeyCode.RightAlt);
            return key == KeyCode.LeftShift && Input.GetKey(KeyCode.RightShift);
        }

        /// <summary>
        /// True only on the frame the right button goes down, so one click adds one task.
        /// </summary>
        bool AddChordDown() => AddModifierHeld() && Input.GetMouseButtonDown(1);

        /// <summary>True while the add gesture is live: the modifier held and the right button
        /// pressed, held or released this frame.</summary>
        internal bool AddChordActive()
            => AddModifierHeld() && (Input.GetMouseButton(1) || Input.GetMouseButtonDown(1) || Input.GetMouseButtonUp(1));

        /// <summary>
        /// True only for a live Unity component whose object is active in the hierarchy. A
        /// destroyed component or a non-component object gives false.
        /// </summary>
        static bool Alive(object o) => (o as Component) != null && ((Component)o).gameObject.activeInHierarchy;

        // --- Gamepad -----------------------------------------------------------
        Pad.Chord PadTake
        {
            get
            {
                // Parses again only when the stored string differs from the last one parsed.
                // "None" is the fallback spec passed to Pad.ParseChord.
                if (_padTakeName != PadTakeKey.Value) { _padTakeName = PadTakeKey.Value; _padTakeChord = Pad.ParseChord(_padTakeName, "None"); }
                return _padTakeChord;
            }
        }

        Pad.Chord PadClear
        {
            get
            {
                // Same lazy re-parse as PadTake. The clear chord also falls back to "None".
                if (_padClearName != PadClearKey.Value) { _padClearName = PadClearKey.Value; _padClearChord = Pad.ParseChord(_padClearName, "None"); }
                return _padClearChord;
            }
        }

        Pad.Chord PadHud
        {
            get
            {
                // Same lazy re-parse. The HUD chord's default "RightTrigger+LeftStick" names the
                // left stick, so L3Off can silence it.
                if (_padHudName != PadHudKey.Value) { _padHudName = PadHudKey.Value; _padHudChord = Pad.ParseChord(_padHudName, "None"); }
                return _padHudChord;
            }
        }

        Pad.Chord PadAdd
        {
            get
            {
                // The add chord falls back to "RightStick" instead of "None".
                if (_padAddName != PadAddKey.Value) { _padAddName = PadAddKey.Value; _padAddChord = Pad.ParseChord(_padAddName, "RightStick"); }
                return _padAddChord;
            }
        }

        Pad.Chord PadWindow
        {
            get
            {
                // Falls back to DefaultPadWindow, the L2 + R1 chord.
                if (_padWindowName != PadWindowKey.Value) { _padWindowName = PadWindowKey.Value; _padWindowChord = Pad.ParseChord(_padWindowName, DefaultPadWindow); }
                return _padWindowChord;
            }
        }

        /// <summary>True when this binding must not listen because it names the left stick
        /// press (L3) and a Keeper's Lantern wheel hub is present, unless the ForceL3 setting
        /// keeps it on.</summary>
        bool L3Off(Pad.Chord c)
        {
            // Only specs that mention LeftStick anywhere are checked. "RightTrigger+LeftStick" is
            // checked, while "LeftTrigger+RightBumper" returns false at once. When the hub check
            // throws, the binding stays on.
            if (c == null || c.IsNone || c.Spec == null || c.Spec.IndexOf("LeftStick", StringComparison.OrdinalIgnoreCase) < 0)
                return false;
            bool force = PadForceL3 != null && PadForceL3.Value;
            string host = null;
            bool off;
            try
            {
                bool hub = HubPresent(out host);
                off = !force && hub;
            }
            catch { off = false; }
            if (Diag.On) DiagL3(c.Spec, off, force, host);
            return off;
        }

        // The wheel hub's record in the app domain: host, wheelOn (a switch) and the candidate
        // list. It is read through untyped interfaces; nothing is written here.
        static bool HubPresent(out string what)
        {
            // Reads the hub record that the app domain holds under "gk2kit.hub.v1". With a host
            // entry, an empty host gives false ("none left"), and otherwise the wheelOn switch
            // decides. Without a host, any listed candidate counts as present. For example, a
            // record with no host and two candidates returns true with "not elected yet, 2
            // candidate(s)".
            what = "no record";
            var rec = AppDomain.CurrentDomain.GetData("gk2kit.hub.v1") as System.Collections.IDictionary;
            if (rec == null) return false;
            Func<bool> on = null;
            bool on_set = false;
            // Locks the record itself while its entries are read.
            lock (rec)
            {
                if (rec.Contains("host"))
                {
                    var h = rec["host"] as string;
                    what = string.IsNullOrEmpty(h) ? null : h;
                    if (what == null) { what = "none left"; return false; }
                    on = rec.Contains("wheelOn") ? rec["wheelOn"] as Func<bool> : null;
                    on_set = true;
                }
                else
                {
                    var cands = rec.Contains("candidates") ? rec["candidates"] as System.Collections.IList : null;
                    int n = 0;
                    if (cands != null)
                    {
                        // The candidate list is locked separately, only for as long as its count
                        // is read.
                        lock (cands) n = cands.Count;
                    }
                    what = n > 0 ? "not elected yet, " + n + " candidate(s)" : "record without candidates";
                    return n > 0;
                }
            }
            // The switch is read outside the record's lock.
            if (on_set && on != null)
            {
                // A switch that throws counts as on.
                bool gate = true;
                // A switch that returns false marks the wheel as off, so the L3 bindings stay on.
                try { gate = on(); } catch { gate = true; }
                if (!gate)
                {
                    what = "wheel off";
                    return false;
                }
            }
            return true;
        }

        // Logged once per binding and situation.
        void DiagL3(string spec, bool off, bool forced, string host)
        {
            // Bit 1 means off and bit 2 means forced. For example, a binding that is off and not
            // forced stores 1. Nothing is logged while the bits and the host text match the last
            // entry for that spec.
            int key = (off ? 1 : 0) | (forced ? 2 : 0);
            KeyValuePair<int, string> seen;
            if (_l3Seen.TryGetValue(spec, out seen) && seen.Key == key && seen.Value == host) return;
            _l3Seen[spec] = new KeyValuePair<int, string>(key, host);
            Diag.Log("L3 binding " + spec + " is " + (off
                ? "OFF: a Keeper's Lantern hub is there (" + host + ") and the setting \"Use L3 with the wheel\" is off"
                : (forced ? "ON: forced by the setting (hub: " + host + ")" : "ON: no Keeper's Lantern hub (" + host + ")")));
        }

        /// <summary>
        /// Checks the gamepad actions in priority order: window, clear, HUD, take, then add. The
        /// first one that fires consumes its chord and returns, so one press triggers one action
        /// per frame. The add action is skipped while the list window is open.
        /// </summary>
        void TickGamepad()
        {
            if (PadLogInput.Value) Pad.LogPressed();
            // Copied every frame, so a changed setting takes effect without a restart.
            Pad.ExclusivePlain = PadExclusive.Value;
            if (!Pad.Active) return;

            if (!L3Off(PadWindow) && Pad.ChordDown(PadWindow))
            {
                Pad.ConsumeChord(PadWindow);
                _window.Toggle();
                return;
            }
            if (Pad.ChordDown(PadClear))
            {
                Pad.ConsumeChord(PadClear);
                PressClearKey();
                return;
            }
            if (!L3Off(PadHud) && Pad.ChordDown(PadHud))
            {
                Pad.ConsumeChord(PadHud);
                HudCollapsed.Value = !HudCollapsed.Value;
                return;
            }
            if (ChestTakeOn.Value && ChestTake.OpenChestWindow() != null && Pad.ChordDown(PadTake))
            {
                Pad.ConsumeChord(PadTake);
                ChestTake.Do();
                return;
            }
            if (_window.IsOpen) return;
            // Add whatever the focused element is for - a recipe or a quest. When nothing
            // is recognized, the key is left to the game.
            if (Pad.ChordDown(PadAdd))
            {
                // Returning without consuming the chord leaves the press to the game's pre-battle
                // build window.
                if (InPrefight()) return;
                var task = FocusedTask();
                if (task == null)
                {
                    Log.LogInfo("Gamepad add: nothing recognizable is focused - the key is left to the game");
                    return;
                }
                // The chord is consumed only once a task was found. Otherwise the game still sees
                // the press.
                Pad.ConsumeChord(PadAdd);
                AddFocused(task);
            }
        }

        /// <summary>
        /// Two-step clear. The first press arms it for ListWindow.ConfirmTime and asks; a second
        /// press before that time runs out clears the list. Pressed at t=100, a second press before
        /// 100 + ConfirmTime clears, and a later press arms it again. An empty list disarms and
        /// just reports that the list is cleared.
        /// </summary>
        void PressClearKey()
        {
            if (List == null) return;
            if (List.Tasks.Count == 0)
            {
                _clearKeyArmedUntil = -10f;
                Say(Str.ListCleared);
                return;
            }
            if (Time.unscaledTime < _clearKeyArmedUntil)
            {
                _clearKeyArmedUntil = -10f;
                Log.LogInfo("Clear all (pad): " + List.Tasks.Count + " task(s) removed");
                List.Clear();
                Say(Str.ListCleared);
            }
            else
            {
                _clearKeyArmedUntil = Time.unscaledTime + ListWindow.ConfirmTime;
                Say(Str.ClearConfirm(List.Tasks.Count));
            }
        }

        // A build window of the pre-battle stage is open (its fight buttons show): the pad
        // add action is left to the game there.
        static bool InPrefight()
        {
            // Looks through every active building window for an active fightButtonsContainer, a
            // private field read through Traverse. Any exception reads as "not in the pre-battle
            // stage".
            try
            {
                foreach (var w in Resources.FindObjectsOfTypeAll<UIBuildingWindow>())
                    if (w != null && w.gameObject.activeInHierarchy)
                    {
                        var box = Traverse.Create(w).Field("fightButtonsContainer").GetValue<GameObject>();
                        if (box != null && box.activeInHierarchy) return true;
                    }
            }
            catch { }
            return false;
        }

        /// <summary>The task of whatever the gamepad focuses right now: a hovered dialogue
        /// option, then the focused widget (craft, grid cell, build, town, quest tree), then
        /// the open craft selection window and the open quest window. Every probe is read-only.</summary>
        TaskEntry FocusedTask()
        {
            // Remembers the focused object so the quest-window lookup below can use it.
            GameObject focusedGo = null;
            if (Alive(HoveredAnswer))
            {
                var byAnswer = GameApi.TaskFromAnswer(HoveredAnswer);
                if (byAnswer != null) return byAnswer;
            }
            try
            {
                // Each widget probe returns at its first task. A probe that finds the component
                // but no task falls through to the next kind.
                var nav = FocusedNavItem();
                if (nav != null)
                {
                    var go = nav.gameObject;
                    focusedGo = go;
                    var craft = ComponentUp(go, "UICraftWidget");
                    if (craft != null) { var t = GameApi.TaskFromCraftWidget(craft); if (t != null) return t; }
                    var cell = go.GetComponentInParent<UICraftPreviewItemCell>();
                    if (cell != null) { var t = GameApi.TaskFromPreviewCell(cell); if (t != null) return t; }
                    var build = go.GetComponentInParent<UIBuildingWidget>();
                    if (build != null) { var t = GameApi.TaskFromBuildWidget(build); if (t != null) return t; }
                    var town = ComponentUp(go, "UITownBuildingWidget");
                    if (town != null) { var t = GameApi.TaskFromTownBuildingWidget(town); if (t != null) return t; }
                    var quest = ComponentUp(go, "QuestTreeElementWidget");
                    if (quest != null) { var t = GameApi.TaskFromQuestTreeWidget(quest); if (t != null) return t; }
                }
            }
            catch (Exception ex) { Log.LogWarning("Gamepad add: " + ex.Message); }
            // The window fallbacks run even when a probe above threw, because the exception is
            // only logged.
            var task = GameApi.TaskFromSelectionWindow(GameApi.OpenCraftSelectionWindow());
            if (task == null) task = GameApi.TaskFromQuestWindow(GameApi.OpenQuestWindow(), focusedGo);
            return task;
        }

        void AddFocused(TaskEntry t)
        {
            // Quests and answers that ask for nothing are refused with a notice. Recipes with no
            // needs are still added, always at the bottom of the list.
            if ((t.Kind == "quest" || t.Kind == "answer") && t.Needs.Count == 0)
            {
                Log.LogInfo("Quest " + t.Id + " asks for no items; not added");
                Say(t.Kind == "answer" ? Str.AnswerNoItems : Str.QuestNoItems);
                return;
            }
            AddTask(t, 1);
        }

        /// <summary>The focused gamepad navigation item among the active ones (the last one
        /// found wins). An item whose focus cannot be read is skipped.</summary>
        static GamepadNavigationItem FocusedNavItem()
        {
            // Every active item is read, so when several report focus the last one in the
            // enumeration is returned.
            GamepadNavigationItem pick = null;
            foreach (var it in Resources.FindObjectsOfTypeAll<GamepadNavigationItem>())
                if (it != null && it.gameObject.activeInHierarchy)
                {
                    bool focused;
                    try { focused = it.IsFocused; }
                    catch { continue; }
                    if (focused) pick = it;
                }
            return pick;
        }

        /// <summary>
        /// First component of the given game type on the object or its parents, by type name.
        /// </summary>
        static object ComponentUp(GameObject go, string typeName)
        {
            // Walks from the object up through its parents and matches the short type name only,
            // not the namespace. This lets game types be found without referencing them.
            for (var t = go.transform; t != null; t = t.parent)
                foreach (var c in t.GetComponents<Component>())
                    if (c != null && c.GetType().Name == typeName) return c;
            return null;
        }

        void TryAddHovered()
        {
            // A dialogue option under the pointer comes first, then the other hovered widgets,
            // then the open windows.
            TaskEntry t = null;
            // The pointer order differs from the gamepad one. A linked entity is checked here, and
            // the open craft selection window comes before a hovered quest tree node.
            if (Alive(HoveredAnswer)) t = GameApi.TaskFromAnswer(HoveredAnswer);
            if (t == null && Alive(HoveredLinked)) t = GameApi.TaskFromLinkedEntity(HoveredLinked);
            if (t == null && Alive(HoveredCraftCell)) t = GameApi.TaskFromPreviewCell((UICraftPreviewItemCell)HoveredCraftCell);
            if (t == null && Alive(HoveredCraftWidget)) t = GameApi.TaskFromCraftWidget(HoveredCraftWidget);
            if (t == null && Alive(HoveredBuild)) t = GameApi.TaskFromBuildWidget((UIBuildingWidget)HoveredBuild);
            if (t == null && Alive(HoveredTownBuilding)) t = GameApi.TaskFromTownBuildingWidget(HoveredTownBuilding);
            if (t == null) t = GameApi.TaskFromSelectionWindow(GameApi.OpenCraftSelectionWindow());
            if (t == null && Alive(HoveredQuestNode)) t = GameApi.TaskFromQuestTreeWidget(HoveredQuestNode);
            if (t == null) t = GameApi.TaskFromQuestWindow(GameApi.OpenQuestWindow(), null);
            if (t == null) { Log.LogInfo("Add: nothing under the cursor that can go on the list"); return; }
            if (t.Needs.Count == 0)
            {
                // Quests and answers that ask for nothing are skipped; recipes are added anyway.
                if (t.Kind == "quest" || t.Kind == "answer")
                {
                    Log.LogInfo("Quest " + t.Id + " asks for no items; not added");
                    Say(t.Kind == "answer" ? Str.AnswerNoItems : Str.QuestNoItems);
                    return;
                }
                Log.LogInfo("Recipe " + t.Key + " has no ingredients; added anyway");
            }
            // Shift (with the add chord) puts it at the top of the list.
            AddTaskAt(t, 1, TopModifierHeld());
        }

        /// <summary>True while Shift is held, or Alt when Shift is the configured add modifier itself.</summary>
        bool TopModifierHeld()
        {
            // With ShiftToTop off, nothing goes to the top. When Shift is itself the add modifier,
            // Alt takes its place. With a LeftShift modifier, Shift+Alt+right click adds to the
            // top, and with LeftControl it is Ctrl+Shift+right click.
            if (!ShiftToTop.Value) return false;
            var key = AddModifierKey.Value.MainKey;
            if (key == KeyCode.LeftShift || key == KeyCode.RightShift) return Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt);
            return Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
        }

        /// <summary>
        /// The game's inventory key closes the open window as well; the time is noted.
        /// </summary>
        internal bool CloseForInventoryKey()
        {
            // Returns false when nothing was open. The noted time is stored in a static field.
            if (_window == null || !_window.IsOpen) return false;
            _window.Close();
            ClosedByInventoryKeyAt = Time.unscaledTime;
            return true;
        }

        /// <summary>
        /// Adds at the bottom of the list.
        /// </summary>
        internal void AddTask(TaskEntry t, int count) => AddTaskAt(t, count, false);

        internal void AddTaskAt(TaskEntry t, int count, bool toTop)
        {
            // The notice and the log show the entry's count after List.Add, taken from the entry
            // it returns, not the count passed in.
            if (List == null) return;
            var e = List.Add(t, count);
            if (toTop) List.MoveUp(e, true);
            Log.LogInfo("Added " + e.Key + " -> x" + e.Count + (toTop ? " (top)" : ""));
            Say((toTop ? Str.AddedTop : Str.Added) + GameApi.TaskName(e) + " ×" + e.Count, e.IconId);
        }

        /// <summary>Add a layout pasted as text (GK2 Layout planner results window): a task
        /// 'layout' whose needs are the layout's materials from the library. Returns
        /// false when the text is not a layout (the caller's message stays).</summary>
        public bool AddLayout(string text)
        {
            // A text that does not look like a layout gets the "LayoutNone" notice. A layout with
            // a parse error or zero pieces gets "LayoutBad". Both return false without adding
            // anything. A valid layout that has unpriced or locked pieces is added and also gets a
            // note.
            if (List == null) return false;
            if (!Layout.LooksLike(text))
            {
                Say(L10n.T("LayoutNone"));
                return false;
            }
            var info = Layout.Parse(text);
            if (info.Error != null || info.Pieces == 0)
            {
                Log.LogWarning("Layout: " + info.Error);
                Say(L10n.T("LayoutBad"));
                return false;
            }
            AddTask(Layout.ToTask(info, text), 1);
            if (info.Unpriced > 0 || info.Locked > 0)
                Say(string.Format(L10n.T("LayoutNote"), info.Unpriced, info.Locked));
            return true;
        }

        /// <summary>A layout was pasted into the world: once every piece is in, its task is done.</summary>
        public bool LayoutPasted(string text, int pasted, int total)
        {
            // Acts only when every piece is in (pasted >= total > 0) and the text looks like a
            // layout. It then consumes one "layout" task with the layout's id and returns whether
            // that consume succeeded.
            if (List == null || total <= 0 || pasted < total || !Layout.LooksLike(text)) return false;
            string id = Layout.IdOf(text);
            if (!List.Consume("layout", id, 1)) return false;
            Log.LogInfo("Layout pasted (" + pasted + " of " + total + "), task " + id + " done");
            return true;
        }

        // Item and craft tasks whose item is at hand are taken off the list, a second after
        // the last window closes.
        void SweepItems()
        {
            // Runs at most twice a second. With no item or craft tasks on the list, the pending
            // timers are dropped.
            if (List == null || Time.unscaledTime < _nextItemSweep) return;
            _nextItemSweep = Time.unscaledTime + 0.5f;
            if (!List.Tasks.Any(t => t.Kind == "item" || t.Kind == "craft"))
            {
                _itemSince.Clear();
                return;
            }
            // The list window or any game window holds back every removal, so an item that was
            // just made is not counted while its window is still open.
            bool windowOpen = (_window != null && _window.IsOpen) || GameWindowOpen();
            // Iterates over a copy because List.Remove runs inside the loop.
            foreach (var t in List.Tasks.Where(x => x.Kind == "item" || x.Kind == "craft").ToList())
            {
                string itemId;
                bool isGroup;
                int want;
                if (t.Kind == "item")
                {
                    var need = t.Needs.FirstOrDefault();
                    // A zero or missing count counts as 1. A need of 3 with a task count of 2
                    // wants 6; a task with no needs wants its own count of its own id.
                    want = need != null ? Math.Max(1, need.Count) * Math.Max(1, t.Count) : Math.Max(1, t.Count);
                    itemId = need != null ? need.Id : t.Id;
                    isGroup = need != null && need.IsGroup;
                }
                else
                {
                    // A craft with no finished item on record cannot be judged and stays on the
                    // list. Otherwise it wants the item's amount per run times the runs: 2 per run
                    // for 3 runs wants 6.
                    var made = SubRecipes.FinishedItem(t.Id);
                    if (!made.HasValue)
                    {
                        _itemSince.Remove(t.Key);
                        continue;
                    }
                    itemId = made.Value.Key;
                    isGroup = false;
                    want = made.Value.Value * Math.Max(1, t.Count);
                }
                // How much HaveCount reports for the item or group is compared with the wanted
                // amount.
                bool enough = GameApi.HaveCount(itemId, isGroup) >= want;
                if (enough && windowOpen) BlockedNote(t);
                if (!enough || windowOpen)
                {
                    _itemSince.Remove(t.Key);
                    continue;
                }
                float since;
                // Debounce. The first pass that finds enough with no window open stamps the time.
                // A later pass at least 1 second after that stamp removes the task. Any pass that
                // sees too little or an open window clears the stamp. At 0.5 second passes,
                // removal comes about 1 to 1.5 seconds after the last window closes.
                if (!_itemSince.TryGetValue(t.Key, out since))
                    _itemSince[t.Key] = Time.unscaledTime;
                else if (Time.unscaledTime - since >= 1f)
                {
                    _itemSince.Remove(t.Key);
                    List.Remove(t);
                    Log.LogInfo((t.Kind == "craft" ? "Craft task done: " + t.Id + " - " + itemId + " x" + want : "Item task done: " + t.Id + " x" + want)
                        + " is in the backpack" + (ChestsCountAsHave.Value ? " or the chests" : ""));
                }
            }
        }

        void BlockedNote(TaskEntry t)
        {
            // Names the blocking window: the list window first, then the top game window's type
            // name, or "a window" when that cannot be read.
            string what = _window != null && _window.IsOpen ? "the list window" : null;
            if (what == null)
            {
                try
                {
                    var top = LazyWindowsStackController.ActiveWindow;
                    what = top != null ? top.GetType().Name : "a window";
                }
                catch { what = "a window"; }
            }
            if (_blockedNoted.Add(t.Key + "|" + what))
                Log.LogInfo((t.Kind == "craft" ? "Craft task " : "Item task ") + t.Id + " is complete but waits: " + what
                    + " is open (it goes a second after the last window closes)");
        }

        /// <summary>
        /// Add a layout from the clipboard text.
        /// </summary>
        internal bool AddLayoutFromClipboard()
        {
            // A clipboard read that throws leaves the text null, and AddLayout gets that null.
            string text = null;
            try { text = GUIUtility.systemCopyBuffer; } catch { }
            return AddLayout(text);
        }

        internal void Say(string text, string iconId = null)
        {
            // While the HUD panel is shown, or there is no notice object, the text appears as a
            // toast on the panel. Otherwise a notice shows it next to the mouse, or with a null
            // position while a gamepad is active.
            if (_hudShown || _notice == null) { _hud?.Toast(text); return; }
            _notice.Show(text, iconId, Pad.Active ? (Vector2?)null : (Vector2)Input.mousePosition);
        }

        /// <summary>
        /// Matches kind and id exactly. A null list gives false.
        /// </summary>
        internal bool HasTask(string kind, string id)
            => List != null && List.Tasks.Any(t => t.Kind == kind && t.Id == id);

        /// <summary>Add one repair of a town order: the first of its ids not already on the list.</summary>
        internal void AddTownRepair(GameApi.TownRepair r)
        {
            // Adds the first of the repair's ids not yet on the list. With ids [a, b] and a
            // already on the list, b is added; with both on the list nothing happens.
            if (r == null) return;
            string id = r.Ids.FirstOrDefault(x => !HasTask("town", x));
            if (id == null) return;
            var t = GameApi.TaskFromTownRepair(r, id);
            if (t != null) AddTask(t, 1);
        }

        /// <summary>How many of the repair's ids are on the list right now.</summary>
        internal int OnList(GameApi.TownRepair r)
            => r == null ? 0 : r.Ids.Count(x => HasTask("town", x));

        // --- Automatic task completion -----------------------------------------

        internal void OnCraftStarted(string craftId, int count)
        {
            // A repair takes the whole task off at once.
            if (GameApi.IsRepair("craft", craftId)) count = int.MaxValue;
            // The runs taken off at the start are remembered, so their ends take nothing off again.
            if (List != null && List.Consume("craft", craftId, count))
            {
                // Logged only when Consume returned true for this craft.
                Log.LogInfo("Craft started: " + craftId + " x" + count);
                // Repairs consume with int.MaxValue and are not counted, because their end goes
                // through the repair sweep instead.
                if (count != int.MaxValue)
                {
                    // Adds up per craft. A start of 3 followed by a start of 2 stores 5, and
                    // OnCraftEnded takes one run off this count per end.
                    int paid; _paidAtStart[craftId] = (_paidAtStart.TryGetValue(craftId, out paid) ? paid : 0) + count;
                }
            }
        }

        /// <summary>
        /// Clearing the hover first keeps the next add from reading an option that belongs to the
        /// dialogue just closed.
        /// </summary>
        internal void OnAnswerChosen(string answerId)
        {
            // The chosen answer may have opened a new window right away - the hovered
            // marker belongs to the old one.
            HoveredAnswer = null;
            // An answer task comes off whole, however many were on the list.
            if (List != null && !string.IsNullOrEmpty(answerId) && List.Consume("answer", answerId, int.MaxValue))
                Log.LogInfo("Answer given: " + answerId);
        }

        /// <summary>
        /// A quest task comes off whole when the quest closes.
        /// </summary>
        internal void OnQuestClosed(string questId)
        {
            if (List != null && List.Consume("quest", questId, int.MaxValue))
                Log.LogInfo("Quest closed: " + questId);
        }

        // A town building started: a repair takes its whole task off, anything else one.
        internal void OnTownBuilt(string id)
        {
            // A repair started in town takes its whole task off. Any other building takes one off.
            int count = GameApi.IsRepair("town", id) ? int.MaxValue : 1;
            if (List != null && List.Consume("town", id, count))
                Log.LogInfo("Town building started: " + id);
        }

        // A repair whose site has been gone this many in-game days, with nothing standing,
        // is taken off the list as well.
        const int SiteGoneDays = 180;
        /// <summary>
        /// A craft id with this prefix names a town task by the rest of the id, as OnCraftEnded and
        /// SweepRepairs read it.
        /// </summary>
        const string TownCraftPrefix = "town_building_craft:";

        /// <summary>
        /// A new list waits 5 seconds before it is judged. Otherwise a pass runs only when
        /// _sweepDue has come, as set by a new list or a repair craft's end. Town builds that now
        /// stand come off the list. Repairs and town-craft tasks come off when their target object
        /// exists, when a repair ended and none of its sources stands, or when every source has
        /// been gone for SiteGoneDays.
        /// </summary>
        void SweepRepairs()
        {
            if (List == null) return;
            // The comparison is by reference, so a newly loaded or made list always restarts the
            // wait and drops ended repairs from the old list.
            if (!ReferenceEquals(List, _sweptList))
            {
                // A new list (new game, load): wait a moment before judging it.
                _sweptList = List;
                _repairsEnded.Clear();
                _sweepDue = Time.unscaledTime + 5f;
            }
            // Runs once per scheduled time, then waits for a new one.
            if (_sweepDue < 0f || Time.unscaledTime < _sweepDue) return;
            _sweepDue = -1f;
            // Town builds on the list that the world holds now are done.
            if (List.Tasks.Any(t => t.Kind == "town" && t.Id != null && !t.Id.StartsWith("repair_")))
            {
                // TownRepairs(true) is called before BuiltTownIds is read in the loop that
                // follows.
                GameApi.TownRepairs(true);
                foreach (var t in List.Tasks.ToList())
                    if (t.Kind == "town" && t.Id != null && !t.Id.StartsWith("repair_") && GameApi.BuiltTownIds.Contains(t.Id))
                    {
                        List.Remove(t);
                        Log.LogInfo("Town building stands, taken off the list: " + t.Key);
                    }
            }
            // On game day 400 the horizon is 220. A source lost on day 220 or earlier counts as
            // gone long enough.
            int horizon = GameApi.GameDay() - SiteGoneDays;
            HashSet<string> alive = null;
            foreach (var t in List.Tasks.ToList())
            {
                bool repair = t.Kind == "town" && GameApi.IsRepair("town", t.Id);
                // Only town repairs and tasks whose id carries the town-craft prefix pass on.
                // Other tasks, plain town builds included, are skipped.
                if (!repair && !t.Id.StartsWith(TownCraftPrefix)) continue; // town builds: handled above
                string wgoId;
                // Returns the task's source object ids, with the target object id through the out
                // parameter.
                var src = GameApi.RepairSources(t.Kind, t.Id, out wgoId);
                if (src == null) continue; // nothing on file: kept, cannot judge it
                // The world's object ids are read at most once per pass, and only when some task
                // has sources on record.
                if (alive == null) alive = GameApi.WorldWgoIds();
                bool stands = src.Any(alive.Contains);
                // A task comes off when its target object exists, or when one of its repair runs
                // ended this pass and none of its sources stands.
                if ((wgoId != null && alive.Contains(wgoId)) || (!stands && _repairsEnded.Contains(t.Id)))
                {
                    List.Remove(t);
                    Log.LogInfo("Repair done, taken off the list: " + t.Key);
                    continue;
                }
                // Long-gone site: every source has been gone for SiteGoneDays with nothing standing.
                if (!(repair || _repairsEnded.Contains(t.Id) || t.Id.StartsWith("repair_"))) continue;
                if (stands || !src.All(x => GameApi.SiteLostDay(x) <= horizon)) continue;
                List.Remove(t);
                Log.LogInfo("Site gone for " + SiteGoneDays + " days (never built around), taken off the list: " + t.Key);
            }
            // Ended repairs count only for the pass that follows them.
            _repairsEnded.Clear();
        }

        /// <summary>
        /// Places and the storage list are reset before any task is matched, even when no list is
        /// loaded. On a miss, every task key is logged.
        /// </summary>
        internal void OnBuilt(string wgoId, string defId)
        {
            // A building placed may change the places and the storages: ask again.
            Places.Reset();
            ChestIcons.StoragesChanged();
            if (List == null) return;
            if (List.ConsumeBuild(wgoId, defId, 1))
                Log.LogInfo("Built: " + wgoId + " (" + defId + ")");
            else
                Log.LogInfo("Built " + wgoId + " (" + defId + ") - no task matched. List: " + string.Join(", ", List.Tasks.Select(t => t.Key).ToArray()));
        }

        /// <summary>
        /// Called once a second from Tick. During a new game, one empty list is made and bound to
        /// whatever key stands now, first "default". Once the game names a slot, the list is bound
        /// to that slot's file and saved, and the pending flag ends. Otherwise the list is loaded
        /// from disk only when the slot key changes or no list is held.
        /// </summary>
        private void EnsureListLoaded()
        {
            string slot = GameApi.SlotKey();
            // One list file per save slot; before the game names a slot, "default" is used.
            string key = slot ?? "default";
            if (NewGamePending)
            {
                if (!_newGameListMade)
                {
                    List = new ShoppingList();
                    _newGameListMade = true;
                    GameApi.ResetCaches();
                    Log.LogInfo("New game: starting an empty list");
                }
                // Binding to a new key moves the file path, bumps Revision and saves at once. A
                // "default" list then becomes, for example, the named slot's file on the next
                // check after the slot appears.
                if (key != _loadedSlot)
                {
                    _loadedSlot = key;
                    List.FilePath = PathFor(key);
                    List.Revision++;
                    List.Save();
                    Log.LogInfo("New game list bound to slot '" + key + "' (" + List.FilePath + ")");
                }
                // Once the game names the slot, the new game's list is bound for good.
                if (slot != null) { NewGamePending = false; _newGameListMade = false; }
                return;
            }
            // Same slot with a list already held: nothing to do.
            if (key == _loadedSlot && List != null) return;
            _loadedSlot = key;
            List = ShoppingList.Load(PathFor(key));
            // A freshly loaded list starts at revision 1.
            List.Revision = 1;
            // The town tasks are refreshed against the world, and the list is saved only when
            // something changed. A failure is logged, and the load still goes on.
            try { if (GameApi.RefreshTownNeeds(List) > 0) List.Save(); }
            catch (Exception ex) { Log.LogWarning("Town tasks: " + ex.Message); }
            GameApi.ResetCaches();
            Places.Reset();
            ChestIcons.StoragesChanged();
            ChestIcons.WantedChanged();
            Log.LogInfo("List for slot '" + key + "': " + List.Tasks.Count + " tasks (" + List.FilePath + ")");
        }

        /// <summary>
        /// The path is &lt;persistentDataPath&gt;/ShoppingList/&lt;sanitized slot&gt;.json.
        /// </summary>
        static string PathFor(string slot) => Path.Combine(Path.Combine(Application.persistentDataPath, "ShoppingList"), Sanitize(slot) + ".json");

        /// <summary>The game deleted this save slot: drop the list file to match, so a deleted
        /// slot does not leave a list behind for the next save made in that slot.</summary>
        internal static void ForgetSlot(string slotName)
        {
            // Deletes the slot's list file, its .bak and the side files ShoppingList names for
            // that path. When that slot is loaded, both the slot key and the list are dropped, so
            // the next once-a-second check loads it again. Any failure is only logged.
            try
            {
                if (string.IsNullOrEmpty(slotName)) return;
                string path = PathFor(slotName);
                foreach (var f in new[] { path, path + ".bak" }.Concat(ShoppingList.SideFiles(path)))
                    if (File.Exists(f))
                    {
                        File.Delete(f);
                        Log.LogInfo("Save slot deleted, dropped its list: " + f);
                    }
                var inst = Instance;
                if (inst != null && inst._loadedSlot == slotName)
                {
                    inst._loadedSlot = null; // the next tick loads the same slot again
                    inst.List = null;
                }
            }
            catch (Exception ex)
            {
                Log.LogWarning("Could not drop the list of a deleted slot: " + ex.Message);
            }
        }

        /// <summary>
        /// Every character the platform forbids in file names becomes '_'. Where '/' is forbidden,
        /// "a/b" becomes "a_b".
        /// </summary>
        private static string Sanitize(string s)
        {
            foreach (var c in Path.GetInvalidFileNameChars()) s = s.Replace(c, '_');
            return s;
        }

        /// <summary>Create (once) our overlay, sized after the game's UI canvas.</summary>
        private bool EnsureUi()
        {
            // Fast path once everything exists: only the fit is refreshed each frame.
            if (_overlay != null && _window != null && _hud != null && _sampleCanvas != null)
            {
                FitOverlay();
                return true;
            }
            if (_sampleCanvas == null)
            {
                // The game's building window provides the reference canvas. Only an instance in a
                // loaded scene counts, not a prefab. Until one exists, no overlay is made and Tick
                // stops after the sweeps.
                var sample = Resources.FindObjectsOfTypeAll<UIBuildingWindow>().FirstOrDefault(w => w != null && w.gameObject.scene.IsValid());
                _sampleCanvas = sample != null ? sample.GetComponent<Canvas>() : null;
                if (_sampleCanvas == null) return false;
            }
            if (_overlay == null)
            {
                // A rebuild drops any window, panel or notice left over, and resets UiKit before
                // new objects are made.
                _window?.Destroy(); _hud?.Destroy(); _notice?.Destroy();
                _window = null; _hud = null; _notice = null;
                UiKit.Reset();
                _overlay = new GameObject("GK2ShoppingList_Overlay", typeof(RectTransform));
                // The overlay survives scene loads. Tick hides it while no game is running.
                DontDestroyOnLoad(_overlay);
                _overlayCanvas = _overlay.AddComponent<Canvas>();
                _overlayCanvas.renderMode = RenderMode.ScreenSpaceOverlay;
                _overlayCanvas.sortingOrder = 30000; // above the game's HUD canvas
                _overlayCanvas.pixelPerfect = false;
                _overlayCanvas.referencePixelsPerUnit = _sampleCanvas.referencePixelsPerUnit;
                _overlay.AddComponent<GraphicRaycaster>();
                _chestLayer = UiKit.Rect("ChestLayer", _overlay.transform);
                // The chest layer sits at the bottom-left origin with zero size and is left out of
                // the fit.
                _chestLayer.anchorMin = _chestLayer.anchorMax = _chestLayer.pivot = Vector2.zero;
                _chestLayer.anchoredPosition = Vector2.zero;
                _chestLayer.sizeDelta = Vector2.zero;
                _chests?.Destroy();
                _chests = new ChestIcons(_chestLayer);
                _take?.Destroy();
                _take = new ChestTake(_chestLayer);
                _hudLayer = UiKit.Rect("HudLayer", _overlay.transform);
                _windowLayer = UiKit.Rect("WindowLayer", _overlay.transform);
                _noticeLayer = UiKit.Rect("NoticeLayer", _overlay.transform);
                foreach (var l in new[] { _hudLayer, _windowLayer, _noticeLayer })
                {
                    // The three layers anchor and pivot at the bottom-left, so FitOverlay's
                    // anchoredPosition is the bottom-left corner of the game UI's area.
                    l.anchorMin = Vector2.zero; l.anchorMax = Vector2.zero; l.pivot = Vector2.zero;
                }
                // The fit comes before the panels are made, so they start in a sized layer.
                FitOverlay();
                _hud = new HudPanel(_hudLayer);
                _window = new ListWindow(_windowLayer);
                _notice = new Notice(_noticeLayer);
                Log.LogInfo("UI overlay built. Game UI canvas: " + _sampleCanvas.renderMode + ", refPPU "
                    + _sampleCanvas.referencePixelsPerUnit);
            }
            return _window != null && _hud != null;
        }

        /// <summary>Keep the overlay at the game UI's logical size: scaleFactor = screen / logical.
        /// A game canvas that does not roughly span the screen falls back to a plain
        /// zoom-and-center fit.</summary>
        private void FitOverlay()
        {
            // Finds the screen area the game canvas covers. Without a camera, or for an overlay
            // canvas, that is the whole screen; otherwise it is the corners projected through the
            // camera. An area outside 50% to 105% of the screen in either direction is replaced by
            // the logical size zoomed to fit and centered. A 1280x720 logical UI on a 1920x1200
            // screen gives zoom min(1.5, 1.67) = 1.5, an area of 1920x1080 starting at (0, 60),
            // and a scale of 1.5.
            if (_sampleCanvas == null || _overlayCanvas == null) return;
            var src = (RectTransform)_sampleCanvas.transform;
            var cam = _sampleCanvas.worldCamera != null ? _sampleCanvas.worldCamera : Camera.main;
            float w = src.rect.width, h = src.rect.height;
            if (w <= 1f || h <= 1f) { w = 960f; h = 540f; } // unknown logical size: the UI's usual one
            Vector2 min, max;
            if (_sampleCanvas.renderMode == RenderMode.ScreenSpaceOverlay || cam == null)
            {
                min = Vector2.zero;
                max = new Vector2(Screen.width, Screen.height);
            }
            else
            {
                src.GetWorldCorners(_corners);
                var bl = (Vector2)cam.WorldToScreenPoint(_corners[0]);
                var tr = (Vector2)cam.WorldToScreenPoint(_corners[2]);
                min = Vector2.Min(bl, tr); max = Vector2.Max(bl, tr);
            }
            var size = max - min;
            bool fits = size.x > Screen.width * 0.5f && size.x < Screen.width * 1.05f
                     && size.y > Screen.height * 0.5f && size.y < Screen.height * 1.05f;
            if (!fits)
            {
                float z = Mathf.Min(Screen.width / w, Screen.height / h);
                size = new Vector2(w * z, h * z);
                min = (new Vector2(Screen.width, Screen.height) - size) * 0.5f;
            }
            // The scale comes from height alone, so the logical height always fills the area's
            // height.
            float scale = size.y / h;
            // The scale is set and logged only when it moves by more than 0.001.
            if (Mathf.Abs(scale - _lastScale) > 0.001f)
            {
                _lastScale = scale;
                _overlayCanvas.scaleFactor = scale;
                Log.LogInfo("UI scale " + scale.ToString("0.###") + " (" + size.x + "x" + size.y
                    + " px for " + w + "x" + h + ")");
            }
            // Screen rect → the overlay's scaled space.
            foreach (var layer in new[] { _hudLayer, _windowLayer, _noticeLayer })
            {
                if (layer == null) continue;
                // anchoredPosition is in the scaled canvas space, so the screen offset is divided
                // by the scale. A screen offset of (0, 60) at scale 1.5 becomes (0, 40).
                layer.anchoredPosition = min / scale;
                layer.sizeDelta = new Vector2(w, h);
            }
        }

        /// <summary>
        /// Used by the wheel and the outside link. It does nothing before the UI exists or outside
        /// a game.
        /// </summary>
        private void OpenList() { if (_window != null && GameApi.InGame()) _window.Open(); }

        /// <summary>
        /// The list and the config are saved first, even on quit. The teardown after that runs only
        /// when the plugin is destroyed while the game keeps running: it removes the wheel entry,
        /// destroys the window and take button, unpatches by Guid, and destroys the overlay. Each
        /// step is guarded, so one failure does not stop the rest.
        /// </summary>
        private void OnDestroy()
        {
            try { if (List != null) List.Save(); } catch { }
            FlushConfig();
            // On game quit nothing more is torn down.
            if (_quitting) return;
            Wheel.Remove();
            try { if (_window != null) _window.Destroy(); } catch { }
            try { _take?.Destroy(); } catch { }
            try { new Harmony(Guid).UnpatchAll(Guid); } catch (Exception ex) { Log.LogWarning("Unpatch: " + ex.Message); }
            try { if (_overlay != null) Destroy(_overlay); } catch { }
            if (Instance == this) Instance = null;
        }

        // --- Small logging helper ----------------------------------------------
        internal static void LogThrottled(string msg)
        {
            // Messages sharing their first 80 characters count as one. A repeat within 10 seconds
            // of the last logged copy is dropped, so two exceptions with the same opening but
            // different stack traces are throttled together.
            string key = msg.Length > 80 ? msg.Substring(0, 80) : msg;
            if (_logTimes.TryGetValue(key, out float last) && Time.unscaledTime - last < 10f) return;
            _logTimes[key] = Time.unscaledTime;
            Log.LogWarning(msg);
        }
        static readonly Dictionary<string, float> _logTimes = new Dictionary<string, float>();

        // --- Town orders: keep the order tasks in step with the open orders ---------
        static readonly Dictionary<string, string> _orderSeen = new Dictionary<string, string>();
        /// <summary>
        /// Unscaled time of the next order sync, at most once a second.
        /// </summary>
        float _nextOrderSync;

        /// <summary>
        /// An order task's id joins vendor and item with '@': vendor "v1" and item "i2" give
        /// "v1@i2".
        /// </summary>
        static string OrderTaskId(string vendorId, string itemId) => vendorId + "@" + itemId;

        public bool AddTownOrder(string vendorId, string itemId)
        {
            // The order has to be open, meaning present in Orders.Current and not done. An order
            // already on the list is only announced, and its count is left as it is. A new one is
            // added with count max(1, Left), so an order with 0 left still adds 1.
            if (List == null || string.IsNullOrEmpty(vendorId) || string.IsNullOrEmpty(itemId)) return false;
            var order = Orders.Current().FirstOrDefault(x => x.VendorId == vendorId && x.ItemId == itemId && !x.Done);
            if (order == null)
            {
                Log.LogInfo("Add order: no open order " + vendorId + " / " + itemId);
                return false;
            }
            string id = OrderTaskId(vendorId, itemId);
            var existing = List.Find("order", id);
            if (existing != null)
            {
                Say(Str.Added + GameApi.TaskName(existing) + " ×" + existing.Count, existing.IconId);
                return true;
            }
            var task = new TaskEntry
            {
                Kind = "order", Id = id, Name = GameApi.ItemName(itemId, false), IconId = GameApi.ItemIcon(itemId, false),
                Needs = new List<Need> { new Need { Id = itemId, Count = 1 } }
            };
            AddTask(task, Math.Max(1, order.Left));
            return true;
        }

        internal void AddAllOrders()
        {
            // Skips empty, done, exhausted and vendorless orders, and those already on the list.
            // Each new one is added with its Left count. The notice reports how many were added,
            // or that all were already there, or that there were none.
            if (List == null) return;
            try
            {
                int added = 0, already = 0;
                foreach (var o in Orders.Current())
                {
                    if (o == null || o.Done || o.Left <= 0 || string.IsNullOrEmpty(o.VendorId)) continue;
                    string id = OrderTaskId(o.VendorId, o.ItemId);
                    if (List.Find("order", id) != null) { already++; continue; }
                    var task = new TaskEntry
                    {
                        Kind = "order", Id = id, Name = GameApi.ItemName(o.ItemId, false), IconId = GameApi.ItemIcon(o.ItemId, false),
                        Needs = new List<Need> { new Need { Id = o.ItemId, Count = 1 } }
                    };
                    var e = List.Add(task, o.Left);
                    Log.LogInfo("Added " + e.Key + " -> x" + e.Count + " (all orders)");
                    added++;
                }
                Log.LogInfo("Add all orders: " + added + " added, " + already + " already on the list");
                Say(added > 0 ? Str.OrdersAdded(added) : already > 0 ? Str.OrdersAlready : Str.OrdersNone);
            }
            catch (Exception ex) { Log.LogWarning("Add all orders: " + ex.Message); }
        }

        /// <summary>
        /// True when an order task with this vendor and item is on the list.
        /// </summary>
        public bool HasTownOrder(string vendorId, string itemId)
            => List != null && List.Find("order", OrderTaskId(vendorId, itemId)) != null;

        void SyncOrderTasks()
        {
            // At most once a second, and only while order tasks exist. It needs the game's vendor
            // system. The first loop logs an order's state line only when it differs from the last
            // one logged for that order. The second loop removes tasks whose order is gone, done
            // or has nothing left, and sets each remaining task's count to what is left: an order
            // with 5 left and a task at 3 is set to 5.
            if (List == null || Time.unscaledTime < _nextOrderSync) return;
            _nextOrderSync = Time.unscaledTime + 1f;
            if (!List.Tasks.Any(t => t.Kind == "order")) return;
            try
            {
                var mg = MainGame.Instance;
                if (mg == null || mg.GameSave == null || mg.GameSave.vendorSystem == null) return;
                var orders = Orders.Current();
                foreach (var o in orders)
                {
                    var et = List.Find("order", OrderTaskId(o.VendorId, o.ItemId));
                    string here = "delivered " + o.Delivered + ", on pallets " + o.OnPallets + ", need " + o.Need
                        + (o.Urgent ? ", urgent" : "") + (o.Finished ? ", finished" : "")
                        + " -> shows " + o.Progress + "/" + o.Need
                        + (et != null ? ", list task " + et.Count : ", not on the list")
                        + ", in backpack " + GameApi.BackpackCount(o.ItemId, false);
                    string prev;
                    string key = o.VendorId + "@" + o.ItemId;
                    if (!_orderSeen.TryGetValue(key, out prev) || prev != here) { _orderSeen[key] = here; Plugin.Log.LogInfo("Order " + key + ": " + here); }
                }
                foreach (var t in List.Tasks.Where(x => x.Kind == "order").ToList())
                {
                    var o = orders.FirstOrDefault(x => OrderTaskId(x.VendorId, x.ItemId) == t.Id && !x.Done);
                    if (o == null || o.Left <= 0) { List.Remove(t); Log.LogInfo("Order off the list (all on the pallets, done or gone): " + t.Id); continue; }
                    if (o.Left != t.Count) List.SetCount(t, o.Left);
                }
            }
            catch (Exception ex) { LogThrottled("Order sync: " + ex.Message); }
        }

        /// <summary>
        /// A town-craft end removes its town task. A craft not on the list forgets its paid runs. A
        /// repair end schedules a sweep. Otherwise, a run paid at its start only lowers that count,
        /// and a run with no start seen consumes one run.
        /// </summary>
        internal void OnCraftEnded(string craftId)
        {
            if (List == null || string.IsNullOrEmpty(craftId)) return;
            // A town building craft has ended: its town task is done.
            if (craftId.StartsWith(TownCraftPrefix))
            {
                Places.Reset();
                // The town task id is the craft id without the prefix: "town_building_craft:x"
                // looks up town task "x".
                var ent = List.Find("town", craftId.Substring(TownCraftPrefix.Length));
                if (ent == null) return;
                List.Remove(ent);
                Log.LogInfo("Town building finished, taken off the list: " + ent.Key);
                return;
            }
            if (List.Find("craft", craftId) == null) { _paidAtStart.Remove(craftId); return; }
            // A repair's run has ended: the sweep checks it against the world shortly.
            if (GameApi.IsRepair("craft", craftId))
            {
                _repairsEnded.Add(craftId);
                // A sweep about 2 seconds out. An earlier time already scheduled is kept.
                float due = Time.unscaledTime + 2f;
                if (_sweepDue < 0f || due < _sweepDue) _sweepDue = due;
                return;
            }
            // Runs already taken off when they were started take nothing off when they end.
            if (_paidAtStart.TryGetValue(craftId, out int paid) && paid > 0)
            {
                // Started once with 3 runs, the first three ends lower the count to 0, and a
                // fourth end then consumes one run from the list.
                _paidAtStart[craftId] = paid - 1;
                return;
            }
            // No start seen for this run: its end takes one run off the list.
            List.Consume("craft", craftId, 1);
            Log.LogInfo("Craft ended with no start press seen: " + craftId + " - one run off the list");
        }
    }
}
