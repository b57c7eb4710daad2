using System.Collections.Generic;
using BepInEx;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace GK2ShoppingList;

/// <summary>Almanac pins: other mods post a set of item needs under the
/// fixed session key below, and we show what you are still short of.
/// A failed read shows nothing rather than breaking the list.</summary>
internal static class AlmanacPins
{
    private const string Key = "gk2.almanac.v1";

    /// <summary>One standing need, as posted: any one of the listed items
    /// counts toward it (Items[0] is the canonical one).</summary>
    internal sealed class Need
    {
        public string[] Items;
        public int Count;
        public string Id => Items[0];
    }

    private static List<Need> _cache = new List<Need>();
    private static float _askAt = -10f;
    private static bool _warned;

    /// <summary>The current needs, re-read at most once a second. Any doubt
    /// - missing key, wrong shape, a throw - reads as "none", loudly once
    /// in the log.</summary>
    internal static List<Need> Current()
    {
        float now = Time.unscaledTime;
        // _askAt starts at -10, so the first call always reads. After that the read happens at
        // most once per second of unscaled time, which keeps running while the game is paused or
        // time-scaled.
        if (now < _askAt) return _cache;
        _askAt = now + 1f;
        _cache = Read();
        return _cache;
    }

    private static List<Need> Read()
    {
        var result = new List<Need>();
        try
        {
            if (!(System.AppDomain.CurrentDomain.GetData(Key) is System.Collections.Generic.IDictionary<string, object> api))
                return result;

            System.Func<bool> on = null;
            System.Func<List<Dictionary<string, object>>> pins = null;
            // Look up the entry points under the shared lock.
            List<Dictionary<string, object>> raw;
            // Only the delegate lookup is done under the shared lock. on() and pinNeeds() are
            // called after it is released.
            lock (api)
            {
                object fn;
                if (api.TryGetValue("on", out fn)) on = fn as System.Func<bool>;
                if (api.TryGetValue("pinNeeds", out fn)) pins = fn as System.Func<List<Dictionary<string, object>>>;
            }

            // If either entry point is missing or has a different delegate type, it reads as no
            // pins, the same as when on() returns false.
            if (on == null || pins == null || !on()) return result;

            raw = pins();
            if (raw == null) return result;

            foreach (Dictionary<string, object> e in raw)
            {
                if (e == null) continue;
                object o;
                string[] items = e.TryGetValue("items", out o) ? o as string[] : null;
                // count must be a boxed int. An entry whose count is a long or another numeric
                // type is skipped.
                if (items != null && e.TryGetValue("count", out o) && o is int c)
                {
                    // Canonical = the item that names the entry. Remaining
                    // items are aliases that count too; dedupe in posted order.
                    var need = new System.Collections.Generic.List<string>();
                    foreach (string s in items)
                        if (!string.IsNullOrEmpty(s) && !need.Contains(s)) need.Add(s);
                    // Entries with no non-empty item names or a count of zero or less are dropped,
                    // so Items is never empty and Id cannot throw.
                    if (need.Count > 0 && c > 0) result.Add(new Need { Items = need.ToArray(), Count = c });
                }
            }
        }
        catch (System.Exception e)
        {
            // Only the first failure is logged. Any needs parsed before the throw are discarded.
            if (!_warned) { _warned = true; Plugin.Log.LogWarning("Almanac pins: " + e.Message + " (shown as none)"); }
            return new List<Need>();
        }
        return result;
    }

    /// <summary>How many the player has already got, summed over all of the
    /// need's items.</summary>
    internal static int Have(Need n)
    {
        int total = 0;
        foreach (string it in n.Items)
            total += GameApi.HaveCount(it, false);
        return total;
    }

    /// <summary>Same as Have, but only what is carried in the backpack.</summary>
    internal static int Carried(Need n)
    {
        int total = 0;
        foreach (string it in n.Items)
            total += GameApi.BackpackCount(it, false);
        return total;
    }
}

/// <summary>Settings migration: moves values saved under older section
/// names (now orphaned in the config file) to their current sections.</summary>
    internal static class CfgMigrate
    {
        public static void Run(BepInEx.Configuration.ConfigFile cfg)
        {
            Carry(cfg, "Hotkeys", "AddModifier", "1 Adding", "AddModifier");
            Carry(cfg, "Hotkeys", "ShiftToTop", "1 Adding", "ShiftToTop");
            Carry(cfg, "General", "SubRecipes", "1 Adding", "SubRecipes");
            Carry(cfg, "Hotkeys", "ToggleWindow", "2 List window", "ToggleWindow");
            Carry(cfg, "Window", "Scale", "2 List window", "Scale");
            Carry(cfg, "General", "CountStorage", "2 List window", "CountStorage");
            Carry(cfg, "General", "WhereFilter", "2 List window", "WhereFilter");
            Carry(cfg, "General", "TownRepairs", "3 Town orders", "TownRepairs");
            Carry(cfg, "Hotkeys", "AddAllOrders", "3 Town orders", "AddAllOrders");
            Carry(cfg, "Hotkeys", "ToggleHud", "4 HUD panel", "ToggleHud");
            foreach (string key in new[] { "OffsetRight", "OffsetTop", "MaxRows", "ByTask", "Scale", "WheelScroll" })
                Carry(cfg, "HUD", key, "4 HUD panel", key);
            foreach (string key in new[] { "Enabled", "Size", "OffsetX", "OffsetY", "Range", "MaxIcons", "IconsPerRow" })
                Carry(cfg, "Chest icons", key, "5 Chest icons", key);
            Carry(cfg, "General", "Language", "Language", "Language");
        }

        private static void Carry(BepInEx.Configuration.ConfigFile cfg,
            string oldSection, string oldKey, string newSection, string newKey)
        {
            try
            {
                var oldDef = new BepInEx.Configuration.ConfigDefinition(oldSection, oldKey);
                var newDef = new BepInEx.Configuration.ConfigDefinition(newSection, newKey);
                var orphans = Orphans(cfg);
                // Only orphaned values move. The new entries pick them up only if they are bound
                // after Run.
                if (orphans != null && orphans.TryGetValue(oldDef, out string val))
                {
                    // A value already stored under the new key wins. The old entry is removed
                    // either way.
                    if (!orphans.ContainsKey(newDef)) orphans[newDef] = val;
                    orphans.Remove(oldDef);
                }
            }
            catch (System.Exception e)
            {
                Plugin.Log.LogWarning("Settings: could not carry " + oldSection + "." + oldKey + " over: " + e.Message);
            }
        }

        private static System.Collections.Generic.Dictionary<BepInEx.Configuration.ConfigDefinition, string> Orphans(
            BepInEx.Configuration.ConfigFile cfg)
        {
            var p = typeof(BepInEx.Configuration.ConfigFile).GetProperty(
                "OrphanedEntries", System.Reflection.BindingFlags.Public
                | System.Reflection.BindingFlags.NonPublic
                | System.Reflection.BindingFlags.Instance);
            // If the property is not found, nothing is moved and nothing is logged.
            if (p == null) return null;
            return p.GetValue(cfg, null) as
                System.Collections.Generic.Dictionary<BepInEx.Configuration.ConfigDefinition, string>;
        }
    }
