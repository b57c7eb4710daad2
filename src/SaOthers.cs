/*
 * Holds two fixed tables of mods for the Other mods tab, plus a check of whether a given GUID is
 * loaded. Each Info turns a page number into a full mod-page address by appending it to one fixed
 * base. IsInstalled looks the GUID up directly in the BepInEx Chainloader's plugin table and turns
 * any exception into false.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using BepInEx;
using BepInEx.Bootstrap;
using GK2;

namespace GK2ShoppingList
{
    // The mods shown in the settings window's Other mods tab, each with its GUID, name,
    // description key and Nexus page.

    static class SaOthers
    {
        /// <summary>
        /// Plain record in which Url is the only derived field.
        /// </summary>
        internal sealed class Info
        {
            public string Guid, Name, DescKey, Url;
            /// <summary>
            /// The number is appended unchanged: 45 gives the fixed base followed by "45", and it
            /// is never checked.
            /// </summary>
            public Info(string guid, string name, string descKey, int nexus)
            { Guid = guid; Name = name; DescKey = descKey; Url = "https://www.nexusmods.com/graveyardkeeper2/mods/" + nexus; }
        }

        /// <summary>
        /// A lookup that throws, for example on a null GUID, counts as not installed rather than
        /// failing the caller.
        /// </summary>
        internal static bool IsInstalled(string guid)
        {
            // The lookup is exact, so case matters: the GUIDs in Melletor keep their capitals.
            try { return Chainloader.PluginInfos.ContainsKey(guid); } catch { return false; }
        }

        /// <summary>
        /// This mod appears here as "gk2.shoppinglist" with number 45, the same GUID SaLink joins
        /// the window with.
        /// </summary>
        internal static readonly Info[] Ours =
        {
            new Info("gk2.codex", "Codex", "codex", 49),
            new Info("gk2.shoppinglist", "Shopping List", "shoppinglist", 45),
            new Info("gk2.movebuilding", "Move Buildings", "movebuilding", 57),
            new Info("gk2.thoughtfulweek", "Thoughtful Week", "thoughtfulweek", 112),
            new Info("gk2.fasterdoors", "Faster Doors", "fasterdoors", 173),
            new Info("gk2.zombieplusplus", "Zombie++", "zombieplusplus", 225),
        };

        /// <summary>
        /// These GUIDs keep mixed case, so each must be spelled exactly as the mod registers it;
        /// DescKey repeats the part after "gk2.".
        /// </summary>
        internal static readonly Info[] Melletor =
        {
            new Info("gk2.Almanac", "Almanac", "Almanac", 343),
            new Info("gk2.UnofficialPatch", "Unofficial Patch", "UnofficialPatch", 295),
            new Info("gk2.ZombieChores", "Zombie Chores", "ZombieChores", 371),
            new Info("gk2.StockLimits", "Stock Limits", "StockLimits", 186),
            new Info("gk2.BuildTools", "Build Tools", "BuildTools", 246),
            new Info("gk2.StorageAccess", "Storage Access", "StorageAccess", 262),
            new Info("gk2.SmartBags", "Smart Bags", "SmartBags", 261),
            new Info("gk2.ZombieCare", "Zombie Care", "ZombieCare", 354),
            new Info("gk2.ClerkDesk", "Clerk Desk", "ClerkDesk", 276),
            new Info("gk2.ReporterDesk", "Reporter Desk", "ReporterDesk", 277),
            new Info("gk2.CarouselVeterans", "Carousel Veterans", "CarouselVeterans", 258),
            new Info("gk2.NoSleepNoTomorrow", "No Sleep, No Tomorrow", "NoSleepNoTomorrow", 159),
            new Info("gk2.SortedChests", "Sorted Chests", "SortedChests", 389),
            new Info("gk2.KeyboardComfort", "Keyboard Comfort", "KeyboardComfort", 396),
            new Info("gk2.BattleComfort", "Battle Comfort", "BattleComfort", 397),
        };
    }
}
