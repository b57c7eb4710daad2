/*
 * Registers the plugin's settings and description with an optional mod framework, without making
 * that framework a hard requirement. TryRegister checks for the framework's assembly by simple
 * name among those already loaded. Only if it finds it does it call Register, which alone touches
 * framework types. Register skips work if a mod with the same id is already listed. Otherwise it
 * hands a fresh Entry and the plugin's BepInEx config to the framework. The framework then calls
 * Entry.OnRegister, which declares every setting by section, key, default, label and help text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using BepInEx;
using BepInEx.Configuration;
using GK2.Framework;
using UnityEngine;

namespace GK2ShoppingList
{
    // Framework registration. The plugin stays a plain BepInEx plugin: the
    // Framework is an optional dependency, looked for at runtime, and the
    // loaded assembly is never named directly, so the plugin still loads
    // without it - and on clients without the framework installed.
    internal static class Framework
    {
        /// <summary>
        /// Matches the id given in Entry's dependency list. Kept as a const so the declaration and
        /// any lookup by id use the same text.
        /// </summary>
        public const string FrameworkGuid = "ru.garsatro.gk2.framework";

        /// <summary>
        /// Any failure is reduced to an info log line, so a missing or mismatched framework never
        /// stops the plugin from loading. Only assemblies loaded at the moment of the call are
        /// seen, so this has to run after the framework has had its chance to load.
        /// </summary>
        public static void TryRegister(BaseUnityPlugin plugin)
        {
            // The try also covers the call to Register: type or member load errors raised when
            // Register is compiled surface here and are caught by the same handler.
            try
            {
                // Plain text, not FrameworkApi: the framework assembly may be absent,
                // and this class is loaded on every client regardless.
                if (!AppDomain.CurrentDomain.GetAssemblies().Any(
                        a => a.GetName().Name == "GK2.Framework"))
                    return;

                // Kept in its own method so that the framework types it uses are only resolved if
                // this line is reached.
                Register(plugin);
            }
            catch (Exception e)
            {
                // Logged at Info rather than as an error, since running without the framework is
                // an expected setup.
                Plugin.Log.LogInfo("Mod Framework not used: " + e.Message);
            }
        }

        /// <summary>
        /// NoInlining keeps Register's body, and its references to framework types, out of
        /// TryRegister. Otherwise they could be resolved while TryRegister itself is compiled,
        /// before the assembly check has run.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void Register(BaseUnityPlugin plugin)
        {
            // Guards against double registration: if any registered mod already reports this id,
            // ignoring case, nothing below runs. So repeated TryRegister calls register once. Null
            // entries or null metadata are skipped instead of throwing. The id here must stay
            // equal to the one in Entry's metadata, or the guard stops matching.
            foreach (var mod in FrameworkApi.Mods)
                if (mod != null && mod.Metadata != null
                    && string.Equals(mod.Metadata.Id, "gk2.shoppinglist",
                        StringComparison.OrdinalIgnoreCase))
                    return;

            // Runs before RegisterMod and only on the path that actually registers, so it is
            // skipped whenever the mod is already listed.
            SectionNames.Install();
            // A new Entry is created per successful registration. The config passed is the
            // plugin's own BepInEx config file.
            FrameworkApi.RegisterMod(new Entry(), plugin.Config);
            Plugin.Log.LogInfo("Registered in GK2 Mod Framework");
        }

        /// <summary>
        /// Describes this mod to the framework. Metadata and dependencies are built once per
        /// instance and returned as the same objects on every read.
        /// </summary>
        private sealed class Entry : Gk2ModBase
        {
            /// <summary>
            /// The first argument is the id that the loop in Register compares against.
            /// </summary>
            private readonly Gk2ModMetadata _meta = new Gk2ModMetadata(
                "gk2.shoppinglist",
                "GK2 Shopping List",
                "Mod Author",
                "0.11.0",
                FwText.L("A shopping list kept per save slot: add recipes, buildings, quests and town orders; it crosses off by itself and adds up across tasks. Shows what to bring on a panel, in a window and over chests."),
                false, false);

            /// <summary>
            /// A single dependency, on the framework itself, using the shared FrameworkGuid
            /// constant.
            /// </summary>
            private readonly IReadOnlyList<Gk2ModDependency> _deps =
                new[] { new Gk2ModDependency(FrameworkGuid, "0.1.0", "0.2.0", false) };

            public override Gk2ModMetadata Metadata { get { return _meta; } }
            public override IReadOnlyList<Gk2ModDependency> Dependencies { get { return _deps; } }

            /// <summary>
            /// Each setting is identified by its section and key, so "Scale" under "2 List window"
            /// and under "4 HUD panel" are two separate entries. Renaming a section or key creates
            /// a new entry rather than carrying the old value over. The last argument of each call
            /// counts 0, 1, 2... within its section.
            /// </summary>
            public override void OnRegister(Gk2ModContext context)
            {
                var settings = context.Settings;

                // A KeyboardShortcut built from one key has no modifiers, so the default here is
                // Left Control alone.
                settings.AddKeybind("1 Adding", "AddModifier",
                    new KeyboardShortcut(KeyCode.LeftControl), FwText.L("Add to the list: hold + right click"),
                    FwText.L("Hold this and right-click a recipe to add it to the list."), 0);
                settings.AddToggle("1 Adding", "ShiftToTop", true, FwText.L("Shift adds to the top"),
                    FwText.L("Holding Shift as well (Ctrl+Shift+right click) puts the recipe at the top of the list."), 1);
                settings.AddToggle("1 Adding", "SubRecipes", true, FwText.L("Crafts for ingredients"),
                    FwText.L("Shows a \"+\" next to a missing ingredient that can be crafted; it puts that craft on the list."), 2);

                // Plain F2, without modifiers. ToggleHud below uses F2 with Left Shift as a
                // modifier, so the two defaults differ only by Shift.
                settings.AddKeybind("2 List window", "ToggleWindow",
                    new KeyboardShortcut(KeyCode.F2), FwText.L("Open the list"),
                    FwText.L("Opens and closes the shopping list window."), 0);
                // Float slider with default 0.85, range 0.5 to 1.5 and a 0.05 step.
                settings.AddFloatSlider("2 List window", "Scale", 0.85f, 0.5f, 1.5f,
                    FwText.L("Window size"), FwText.L("Size of the list window. 1 is the size of the game's own windows."), 0.05f, 1);
                settings.AddToggle("2 List window", "CountStorage", true,
                    FwText.L("Count your chests"), FwText.L("Next to a missing ingredient, show how many more lie in your chests and storages (+N)."), 2);
                settings.AddToggle("2 List window", "WhereFilter", true,
                    FwText.L("\"Where\" filter"), FwText.L("Shows the \"Where\" filter on the panel and in the window, to see only what can be done in one place."), 3);
                settings.AddToggle("2 List window", "ChestsCountAsHave", false,
                    FwText.L("Chests of every place count as have"), FwText.L("Count what lies in your chests, in every place, as \"have\" (the have/need counter and the panel), not only the backpack. Off by default: a workbench only draws from the chests of its own place. With it on, a note next to the counter says how much is carried and how much lies where you stand."), 4);

                settings.AddToggle("3 Town orders", "TownRepairs", true,
                    FwText.L("Town repairs and shops"), FwText.L("The Orders tab also lists what can be raised in town now - repairs of ruined houses and shops for the free sites - with what each takes and a \"+\" that puts it on the list."), 0);
                // KeyboardShortcut.Empty leaves the action unbound until the player sets a key, as
                // the help text says.
                settings.AddKeybind("3 Town orders", "AddAllOrders",
                    KeyboardShortcut.Empty, FwText.L("Add all town orders"),
                    FwText.L("Adds every open town order to the list. Not set by default."), 1);

                settings.AddKeybind("4 HUD panel", "ToggleHud",
                    new KeyboardShortcut(KeyCode.F2, KeyCode.LeftShift),
                    FwText.L("Collapse the panel"), FwText.L("Collapses and expands the HUD panel."), 0);
                settings.AddToggle("4 HUD panel", "ByTask", true, FwText.L("Group by task"),
                    FwText.L("The HUD panel lists ingredients under the task they belong to instead of one total list."), 1);
                // Int slider: default 8 rows, range 1 to 20, step 1, order 2.
                settings.AddIntSlider("4 HUD panel", "MaxRows", 8, 1, 20,
                    FwText.L("Rows on the panel"), FwText.L("How many ingredient rows the HUD panel shows."), 1, 2);
                settings.AddFloatSlider("4 HUD panel", "Scale", 0.8f, 0.5f, 1.5f,
                    FwText.L("Panel size"), FwText.L("Size of the HUD panel. 1 is the size of the game's own UI."), 0.05f, 3);
                settings.AddToggle("4 HUD panel", "WheelScroll", true,
                    FwText.L("Scroll with the wheel"), FwText.L("The mouse wheel over the HUD panel scrolls it."), 4);
                // Both offsets allow 0 to 2000 with a step of 1. The help text says dragging the
                // panel header writes these same two values.
                settings.AddFloatSlider("4 HUD panel", "OffsetRight", 6f, 0f, 2000f,
                    FwText.L("Offset from the right"), FwText.L("Panel position, in game UI pixels. Dragging the panel's header changes these two."), 1f, 5);
                settings.AddFloatSlider("4 HUD panel", "OffsetTop", 36f, 0f, 2000f,
                    FwText.L("Offset from the top"), FwText.L("Panel position, in game UI pixels. Dragging the panel's header changes these two."), 1f, 6);

                settings.AddToggle("5 Chest icons", "Enabled", true,
                    FwText.L("Icons over chests"), FwText.L("Small icons over the chests in this place that hold something the list still needs (an ingredient you don't carry enough of)."), 0);
                settings.AddFloatSlider("5 Chest icons", "Size", 12f, 6f, 40f,
                    FwText.L("Icon size"), FwText.L("Size of the icons over the chests, in game UI pixels."), 1f, 1);
                settings.AddFloatSlider("5 Chest icons", "Range", 10f, 2f, 40f,
                    FwText.L("Range (distance to the chest)"), FwText.L("Only chests this close to you get icons, in game world units."), 1f, 2);
                // Three icons per chest by default, in a range of 1 to 8. IconsPerRow has the same
                // range, so with both at their defaults the icons fit in one row.
                settings.AddIntSlider("5 Chest icons", "MaxIcons", 3, 1, 8,
                    FwText.L("Icons per chest"), FwText.L("At most this many icons over one chest, in the list's order."), 1, 3);
                settings.AddIntSlider("5 Chest icons", "IconsPerRow", 3, 1, 8,
                    FwText.L("Icons per row"), FwText.L("How many icons stand side by side over a chest; the rest go in rows above."), 1, 4);
                settings.AddFloatSlider("5 Chest icons", "OffsetX", 0f, -80f, 80f,
                    FwText.L("Shift sideways"), FwText.L("Moves the icons sideways from the middle of the chest's top, in game UI pixels (negative: to the left)."), 1f, 5);
                settings.AddFloatSlider("5 Chest icons", "OffsetY", 0f, -80f, 80f,
                    FwText.L("Shift up"), FwText.L("Moves the icons up from the chest's top, in game UI pixels (negative: down onto the chest)."), 1f, 6);
                settings.AddToggle("5 Chest icons", "TakeButton", true,
                    FwText.L("Take what the list needs (button in the chest window)"), FwText.L("Shows a button in the storage header of an open chest's window that moves what the list still needs from the chests shown there into the backpack (never more than is missing, never more than fits)."), 7);
                // Default key X. The help text notes that an empty binding turns the key off.
                settings.AddKeybind("5 Chest icons", "TakeKey",
                    new KeyboardShortcut(KeyCode.X), FwText.L("Take what the list needs: key (chest window)"),
                    FwText.L("Keyboard key that does the same as the button while a chest window is open (the button's tooltip shows it). Not read while you type in a text field. Leave it empty to turn the key off."), 8);
                settings.AddToggle("5 Chest icons", "TakeForPins", false,
                    FwText.L("Also take for Almanac pins"), FwText.L("The take button and key also take what Almanac's pins still need, after the list's own needs (each pin need on its own, never added to the list's amounts). Off: only what the list needs."), 9);

                // Shared suffix appended to every gamepad description below. The leading space
                // separates it from the sentence it follows.
                string padHelp = " " + FwText.L("Button names: see Settings.txt.");
                // Gamepad bindings are free text rather than keybinds. A value names one game
                // action or a chord of two joined by "+", and "None" leaves the action unbound, as
                // TakeKey's default does.
                settings.AddText("Gamepad", "AddKey", "RightStick",
                    FwText.L("Add to the list"), FwText.L("Gamepad action that adds the focused recipe to the list, by the game's own name for it (RightStick, Fold, RightTrigger+RightStick for a chord...). Turn Log pad input on to see which actions each button of your pad sends.") + padHelp,
                    0);
                settings.AddText("Gamepad", "WindowKey", "LeftTrigger+RightBumper",
                    FwText.L("Open the list"), FwText.L("Gamepad action that opens and closes the list window.") + padHelp,
                    1);
                settings.AddText("Gamepad", "HudKey", "RightTrigger+LeftStick",
                    FwText.L("Collapse the panel"), FwText.L("Gamepad action that collapses and expands the HUD panel.") + padHelp,
                    2);
                settings.AddText("Gamepad", "ClearKey", "LeftTrigger+RightStick",
                    FwText.L("Clear the list"), FwText.L("Gamepad action that clears the whole list: the first press asks, a second press within 4 seconds clears.") + padHelp,
                    3);
                // Order 5 while ForceL3 below takes 4, so display order follows these numbers
                // rather than the order of the calls.
                settings.AddText("Gamepad", "TakeKey", "None",
                    FwText.L("Take what the list needs"), FwText.L("Gamepad action that, in an open chest window, moves what the list needs from the chest into the backpack. None leaves it unbound.") + padHelp,
                    5);
                settings.AddToggle("Gamepad", "ForceL3", false,
                    FwText.L("Use L3 with the Keeper's Lantern wheel"), FwText.L("The bindings that use the left stick press are off while another mod's Keeper's Lantern wheel is installed (it opens on any L3 hold, over the list). Turn this on to keep them."), 4);

                // Empty default: the help text says an empty value follows the game's language.
                settings.AddText("Language", "Language", "", FwText.L("Language"),
                    FwText.L("Language of this mod's texts: a code such as en, ru, pt-br, zh_cn, or your own with a file in the mod's Localization folder. Empty follows the game."), 0);
            }

            /// <summary>
            /// Action names in the same form as the gamepad text defaults: "None" first, then
            /// single actions, then chords of a trigger and a stick joined by "+".
            /// </summary>
            private static readonly string[] PadChoices =
            {
                "None",
                "RightStick", "LeftStick", "RightBumper", "RightTrigger", "LeftTrigger",
                "RightTrigger+RightStick", "RightTrigger+LeftStick",
                "LeftTrigger+RightStick", "LeftTrigger+LeftStick",
                "Fold", "Inventory", "ChangeWeapon", "Map", "QuestTree", "TechTree",
                "Inspirations", "Plant", "StartResurrection", "AlchemyBoost",
                "SaveImport", "AcceptVendorDeal", "MoveAllItemsFromPlayer",
                "MoveAllItemsToPlayer", "EndPrefight", "AttackFocus",
                "FoldAdditionalInfo", "PrevSubTab", "NextSubTab",
            };
        }
    }
}
