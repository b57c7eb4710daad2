/*
 * Registers Shopping List with the shared settings window and answers that window's later
 * questions about this mod's settings. Join stores the plugin and hands over an SaMod whose
 * delegates point at the static methods here, so the window calls back into them whenever it draws
 * or edits a line. The answers rest on one cached, sorted list of Def entries built from Build and
 * matched to the BepInEx config by a "Section.Key" string. Labels, help and option names are
 * translated through T on every call, so a language change shows on the next read. Join must run
 * before any callback, because Keys and EntryOf read the stored plugin's Config.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Bootstrap;
using HarmonyLib;
using GK2;
using Object = UnityEngine.Object;

namespace GK2ShoppingList
{
    // Settings window join for Shopping List: the parts that talk to *this* mod live here.
    // The window itself is shared between the mods; what a line shows and what a question
    // about it is answered with is supplied here, so the shared code never needs to know a
    // mod's class or file names: a function maps the question onto the matching shopping-list call.

    internal static class SaLink
    {
        /// <summary>
        /// Folder name given to SaHelp.ModDir both for the directory passed in Join and for the
        /// long help lookup, so the two always point at the same place.
        /// </summary>
        const string Folder = "GK2ShoppingList";

        /// <summary>
        /// Set by Join and read through its Config by Keys and EntryOf; before Join, Keys would
        /// throw and EntryOf would return null.
        /// </summary>
        static BaseUnityPlugin _plugin;
        /// <summary>
        /// Built once by Defs and never rebuilt; null only means it has not been built yet.
        /// </summary>
        static List<Def> _defs;
        /// <summary>
        /// Filled on the first Keys call and returned unchanged on every call after that.
        /// </summary>
        static string[] _keys;

        /// <summary>
        /// The language code is read from ExtLoc on every call rather than stored, so texts follow
        /// a language change at once.
        /// </summary>
        static string Lang() { return ExtLoc.Lang(); }
        /// <summary>
        /// Passes the English text itself, with the current language, to FwText.At; every label,
        /// help line and option name here goes through it.
        /// </summary>
        static string T(string en) { return FwText.At(en, Lang()); }

        /// <summary>
        /// openOwn is handed on unchanged as the window's way to open this mod's own window.
        /// </summary>
        internal static void Join(BaseUnityPlugin plugin, Action openOwn)
        {
            // Must be stored before SaSettings.Join, since the callbacks registered there read
            // this plugin's Config.
            _plugin = plugin;
            // Name and Description are functions, so each read gets the current translation;
            // Master is null, so no setting is named as the mod-wide switch, and Applied is not
            // set, so no change callback is registered.
            SaSettings.Join(plugin, new SaMod
            {
                Guid = "gk2.shoppinglist",
                Version = "0.11.0",
                Order = 20,
                Nexus = "https://www.nexusmods.com/graveyardkeeper2/mods/45",
                FaqPage = "shopping-list",
                Name = () => "Shopping List",
                Description = Describe,
                Config = plugin.Config,
                Dir = SaHelp.ModDir(Folder),
                Keys = Keys,
                Label = Label,
                Help = Help,
                Long = LongHelp,
                Block = Block,
                Option = Option,
                Control = Control,
                Icon = () => SaIcons.Get("sl"),
                Master = null,
                OpenOwn = openOwn,
            });
        }

        /// <summary>
        /// Run through T on each call, so the description follows the current language.
        /// </summary>
        static string Describe()
        {
            return T("A shopping list kept per save slot: add recipes, buildings, quests and town "
                + "orders; it crosses off by itself and adds up across tasks. Shows what to bring "
                + "on a panel, in a window and over chests.");
        }


        // ------------------------------------------------ the list of settings -

        sealed class Def
        {
            /// <summary>
            /// Sec and Key must match a section and key bound in the plugin's config, or Keys
            /// leaves the entry out of the window.
            /// </summary>
            public readonly string Sec, Key;
            public readonly Func<string> Label, Help;     // text in the mod's current language
            /// <summary>
            /// Position inside the section; entries with equal values keep the order Build yields
            /// them in, because OrderBy is stable.
            /// </summary>
            public readonly int Order;
            /// <summary>
            /// Increment Control offers for a number; 0, the default, means no step is offered.
            /// </summary>
            public readonly float Step;

            public Def(string sec, string key, Func<string> label, Func<string> help, int order = 0, float step = 0f)
            {
                Sec = sec;
                Key = key;
                Label = label;
                Help = help;
                Order = order;
                Step = step;
            }

            /// <summary>
            /// Combined id used wherever the window names a setting: "4 HUD panel" and "Scale" give
            /// "4 HUD panel.Scale"; EntryOf splits it again at the last dot, so a key must not
            /// contain a dot.
            /// </summary>
            public string SK { get { return Sec + "." + Key; } }
        }

        /// <summary>
        /// The leading space lets it be appended straight after a gamepad help sentence; translated
        /// on each read.
        /// </summary>
        static string names { get { return " " + T("Button names: see Settings.txt."); } }

        /// <summary>
        /// Gamepad choices for Control's pick list; "None" comes first, and entries joined with "+"
        /// name a chord of two inputs.
        /// </summary>
        static readonly string[] PadChoices = {
            "None",
            "RightStick", "LeftStick", "RightBumper", "RightTrigger", "LeftTrigger",
            "RightTrigger+RightStick", "RightTrigger+LeftStick", "LeftTrigger+RightStick",
            "LeftTrigger+LeftStick", "LeftTrigger+RightBumper",
            "Fold", "Inventory", "ChangeWeapon", "Map", "QuestTree",
            "TechTree", "Inspirations", "Plant", "StartResurrection", "AlchemyBoost",
            "SaveImport", "AcceptVendorDeal", "MoveAllItemsFromPlayer", "MoveAllItemsToPlayer",
            "EndPrefight", "AttackFocus", "FoldAdditionalInfo", "PrevSubTab", "NextSubTab",
            "CharacterWindow", "Rotate",
        };

        /// <summary>
        /// The empty first entry is the follow-the-game choice, which Option shows as FollowGame;
        /// the others are shown as raw codes.
        /// </summary>
        static readonly string[] LanguageChoices = {
            "", "en", "ru", "de", "fr", "es", "pt-br", "pl", "tr", "ja", "zh-cn", "ko",
        };

        /// <summary>
        /// An exception from Build is logged as a warning instead of propagating, and the result is
        /// cached either way, so Build is never run a second time.
        /// </summary>
        static List<Def> Defs()
        {
            if (_defs != null) return _defs;
            var list = new List<Def>();
            try { list.AddRange(Build()); }
            catch (Exception e) { Plugin.Log.LogWarning("Settings window: the settings list failed: " + e.Message); }
            // Ordinal order puts the numbered sections first, "1 Adding" through "5 Chest icons",
            // then "Gamepad" and "Language". Within Gamepad, Order gives AddKey 0, WindowKey 1,
            // HudKey 2, ClearKey 3, ForceL3 4 and TakeKey 5, so ForceL3 is listed before TakeKey
            // although Build yields it last.
            _defs = list.OrderBy(d => d.Sec, StringComparer.Ordinal).ThenBy(d => d.Order).ToList();
            return _defs;
        }

        static string[] Keys()
        {
            if (_keys != null) return _keys;
            var have = new HashSet<string>(_plugin.Config.Keys.Select(k => k.Section + "." + k.Key));
            // Keeps Defs order and only ids that exist in the config: a config entry with no Def
            // is not shown, and a Def with no bound entry is dropped.
            _keys = Defs().Where(d => have.Contains(d.SK)).Select(d => d.SK).ToArray();
            return _keys;
        }

        /// <summary>
        /// Linear search by combined id; null when nothing matches, which Label, Help and Control
        /// each handle.
        /// </summary>
        static Def Find(string sk) { return Defs().FirstOrDefault(d => d.SK == sk); }

        static string Label(string sk)
        {
            var d = Find(sk);
            // An unknown id is shown as itself, so "Foo.Bar" stays "Foo.Bar" and the line still
            // has a label.
            return d == null ? sk : d.Label();
        }

        static string Help(string sk)
        {
            var d = Find(sk);
            // An unknown id gets an empty help line rather than null.
            return d == null ? "" : d.Help();
        }

        static string LongHelp(string sk)
        {
            // The full help text is taken from the mod's folder for the current language and
            // looked up by combined id.
            return SaHelp.Long(SaHelp.ModDir(Folder), Lang(), sk);
        }

        /// <summary>
        /// A section name such as "4 HUD panel" becomes a title in the current language through
        /// SectionNames.
        /// </summary>
        static string Block(string section) { return SectionNames.Title(section, Lang()); }

        // The bridge, not the file: another mod may have changed this key since the game read it.
        static ConfigEntryBase EntryOf(string sk)
        {
            try
            {
                int dot = sk.LastIndexOf('.');
                // Splitting at the last dot turns "4 HUD panel.Scale" into section "4 HUD panel"
                // and key "Scale". An id with no dot makes Substring throw, and that, like any
                // other failed lookup, ends in null through the catch.
                return _plugin.Config[new ConfigDefinition(sk.Substring(0, dot), sk.Substring(dot + 1))];
            }
            catch { return null; }
        }

        // What a value is called in the list: Language prints its codes as they are, next to a
        // Follow the game line; every other value goes through the translation.
        static string Option(string sk, string value)
        {
            // Ordinal suffix test, so a Language key in any section takes this path; a null or
            // empty value means follow the game.
            if (sk.EndsWith(".Language", StringComparison.Ordinal))
                return string.IsNullOrEmpty(value) ? SaText.T("FollowGame") : value;
            // Every other value is translated by its text key.
            return T(OptionKey(sk, value));
        }

        // A list with named choices for the gamepad bindings and one for its Language; a step
        // for the numbers that have one.
        // The list always contains what is set now, even when another mod wrote a value that is not in this one's list.
        static Dictionary<string, object> Control(string sk)
        {
            Def d = Find(sk);
            ConfigEntryBase e = EntryOf(sk);
            // No control when either the Def or the live config entry is missing.
            if (d == null || e == null) return null;
            // Only string settings get a pick list; a Gamepad or Language entry of any other type
            // falls through to the step check.
            if (e.SettingType == typeof(string))
            {
                bool pad = d.Sec == "Gamepad";
                bool language = d.Key == "Language";
                if (pad || language)
                {
                    var options = new List<string>(pad ? PadChoices : LanguageChoices);
                    // Read from the live entry; a null value counts as the empty string, which for
                    // Language is the follow-the-game choice.
                    string now = Convert.ToString(e.BoxedValue) ?? "";
                    // Inserting at the front means a foreign value such as "Foo" on Gamepad.AddKey
                    // gives "Foo", "None", "RightStick" and so on, while a value already listed
                    // keeps its place.
                    if (!options.Contains(now)) options.Insert(0, now);
                    return new Dictionary<string, object>
                    {
                        ["kind"] = "choice",
                        ["options"] = options.ToArray(),
                    };
                }
            }
            // Steps here are 0.05 for the two Scale settings and 1 for counts, sizes and offsets;
            // anything with step 0 gets no control at all.
            if (d.Step > 0) return new Dictionary<string, object> { ["step"] = d.Step };
            return null;
        }

        // The text key a value is shown with; for now every value is its own key.
        static string OptionKey(string sk, string value)
        {
            return value;
        }

        /// <summary>
        /// Lazy iterator, read once by Defs. The numbers after the two texts are Order and Step; an
        /// entry that leaves them out gets 0 for both, which sorts it first in its section and
        /// offers no step.
        /// </summary>
        static IEnumerable<Def> Build()
        {
            // 1 Adding to list.
            yield return new Def("1 Adding", "AddModifier",
                () => T("Add to the list: hold + right click"),
                () => T("Hold this and right-click a recipe to add it to the list."));
            yield return new Def("1 Adding", "ShiftToTop",
                () => T("Shift adds to the top"),
                () => T("Holding Shift as well (Ctrl+Shift+right click) puts the recipe at the top of the list."), 1);
            yield return new Def("1 Adding", "SubRecipes",
                () => T("Crafts for ingredients"),
                () => T("Shows a \"+\" next to a missing ingredient that can be crafted; it puts that craft on the list."), 2);

            // 2 List window.
            yield return new Def("2 List window", "ToggleWindow",
                () => T("Open the list"),
                () => T("Opens and closes the shopping list window."));
            // A step of 0.05 on a scale where 1 matches the game's own windows.
            yield return new Def("2 List window", "Scale",
                () => T("Window size"),
                () => T("Size of the list window. 1 is the size of the game's own windows."), 1, 0.05f);
            yield return new Def("2 List window", "CountStorage",
                () => T("Count your chests"),
                () => T("Next to a missing ingredient, show how many more lie in your chests and storages (+N)."), 2);
            yield return new Def("2 List window", "WhereFilter",
                () => T("\"Where\" filter"),
                () => T("Shows the \"Where\" filter on the panel and in the window, to see only what can be done in one place."), 3);
            yield return new Def("2 List window", "ChestsCountAsHave",
                () => T("Chests of every place count as have"),
                () => T("Count what lies in your chests, in every place, as \"have\" (the have/need counter and the panel), not only the backpack. Off by default: a workbench only draws from the chests of its own place. With it on, a note next to the counter says how much is carried and how much lies where you stand."), 4);

            // 3 Town orders.
            yield return new Def("3 Town orders", "TownRepairs",
                () => T("Town repairs and shops"),
                () => T("The Orders tab also lists what can be raised in town now - repairs of ruined houses and shops for the free sites - with what each takes and a \"+\" that puts it on the list."));
            yield return new Def("3 Town orders", "AddAllOrders",
                () => T("Add all town orders"),
                () => T("Adds every open town order to the list. Not set by default."), 1);

            // 4 HUD panel.
            yield return new Def("4 HUD panel", "ToggleHud",
                () => T("Collapse the panel"),
                () => T("Collapses and expands the HUD panel."));
            yield return new Def("4 HUD panel", "ByTask",
                () => T("Group by task"),
                () => T("The HUD panel lists ingredients under the task they belong to instead of one total list."), 1);
            // A step of 1 keeps the row count a whole number.
            yield return new Def("4 HUD panel", "MaxRows",
                () => T("Rows on the panel"),
                () => T("How many ingredient rows the HUD panel shows."), 2, 1f);
            // Shares the key "Scale" with the list window; the section prefix keeps "2 List
            // window.Scale" and "4 HUD panel.Scale" apart.
            yield return new Def("4 HUD panel", "Scale",
                () => T("Panel size"),
                () => T("Size of the HUD panel. 1 is the size of the game's own UI."), 3, 0.05f);
            yield return new Def("4 HUD panel", "WheelScroll",
                () => T("Scroll with the wheel"),
                () => T("The mouse wheel over the HUD panel scrolls it."), 4);
            yield return new Def("4 HUD panel", "OffsetRight",
                () => T("Offset from the right"),
                () => T("Panel position, in game UI pixels. Dragging the panel's header changes these two."), 5, 1f);
            yield return new Def("4 HUD panel", "OffsetTop",
                () => T("Offset from the top"),
                () => T("Panel position, in game UI pixels. Dragging the panel's header changes these two."), 6, 1f);

            // 5 Chest icons.
            yield return new Def("5 Chest icons", "Enabled",
                () => T("Icons over chests"),
                () => T("Small icons over the chests in this place that hold something the list still needs (an ingredient you don't carry enough of)."));
            yield return new Def("5 Chest icons", "Size",
                () => T("Icon size"),
                () => T("Size of the icons over the chests, in game UI pixels."), 1, 1f);
            yield return new Def("5 Chest icons", "Range",
                () => T("Range (distance to the chest)"),
                () => T("Only chests this close to you get icons, in game world units."), 2, 1f);
            yield return new Def("5 Chest icons", "MaxIcons",
                () => T("Icons per chest"),
                () => T("At most this many icons over one chest, in the list's order."), 3, 1f);
            yield return new Def("5 Chest icons", "IconsPerRow",
                () => T("Icons per row"),
                () => T("How many icons stand side by side over a chest; the rest go in rows above."), 4, 1f);
            yield return new Def("5 Chest icons", "OffsetX",
                () => T("Shift sideways"),
                () => T("Moves the icons sideways from the middle of the chest's top, in game UI pixels (negative: to the left)."), 5, 1f);
            yield return new Def("5 Chest icons", "OffsetY",
                () => T("Shift up"),
                () => T("Moves the icons up from the chest's top, in game UI pixels (negative: down onto the chest)."), 6, 1f);
            yield return new Def("5 Chest icons", "TakeButton",
                () => T("Take what the list needs (button in the chest window)"),
                () => T("Shows a button in the storage header of an open chest's window that moves what the list still needs from the chests shown there into the backpack (never more than is missing, never more than fits)."), 7);
            // Shares the key "TakeKey" with the Gamepad entry; the combined ids "5 Chest
            // icons.TakeKey" and "Gamepad.TakeKey" keep the two apart.
            yield return new Def("5 Chest icons", "TakeKey",
                () => T("Take what the list needs: key (chest window)"),
                () => T("Keyboard key that does the same as the button while a chest window is open (the button's tooltip shows it). Not read while you type in a text field. Leave it empty to turn the key off."), 8);
            yield return new Def("5 Chest icons", "TakeForPins",
                () => T("Also take for Almanac pins"),
                () => T("The take button and key also take what Almanac's pins still need, after the list's own needs (each pin need on its own, never added to the list's amounts). Off: only what the list needs."), 9);

            // Gamepad.
            yield return new Def("Gamepad", "AddKey",
                () => T("Add to the list"),
                () => T("Gamepad action that adds the focused recipe to the list, by the game's own name for it (RightStick, Fold, RightTrigger+RightStick for a chord...). Turn Log pad input on to see which actions each button of your pad sends.") + names);
            yield return new Def("Gamepad", "WindowKey",
                () => T("Open the list"),
                () => T("Gamepad action that opens and closes the list window.") + names, 1);
            yield return new Def("Gamepad", "HudKey",
                () => T("Collapse the panel"),
                () => T("Gamepad action that collapses and expands the HUD panel.") + names, 2);
            yield return new Def("Gamepad", "ClearKey",
                () => T("Clear the list"),
                () => T("Gamepad action that clears the whole list: the first press asks, a second press within 4 seconds clears.") + names, 3);
            yield return new Def("Gamepad", "TakeKey",
                () => T("Take what the list needs"),
                () => T("Gamepad action that, in an open chest window, moves what the list needs from the chest into the backpack. None leaves it unbound.") + names, 5);
            // Unlike the other Gamepad entries, its help line gets no button-names note.
            yield return new Def("Gamepad", "ForceL3",
                () => T("Use L3 with the Keeper's Lantern wheel"),
                () => T("The bindings that use the left stick press are off while another mod's Keeper's Lantern wheel is installed (it opens on any L3 hold, over the list). Turn this on to keep them."), 4);

            // Language.
            yield return new Def("Language", "Language",
                () => T("Language"),
                () => T("Language of this mod's texts: a code such as en, ru, pt-br, zh_cn, or your own with a file in the mod's Localization folder. Empty follows the game."));
        }
    }
}
