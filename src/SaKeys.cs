using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace GK2ShoppingList
{
    // Hotkey conflict detection over a FLAT set of entries from every registered mod: collisions in any mod
    // are warned about.
    internal static class SaKeys
    {
        // Registered mods followed by the settings window itself, so one flat pipeline serves every mod.
        public static List<SaModView> Mods()
        {
            var list = new List<SaModView>();
            try
            {
                var root = SaSettings.Root(false);
                var mods = root != null ? SaSettings.Field<Dictionary<string, Dictionary<string, object>>>(root, "mods") : null;
                if (mods != null)
                {
                    // Copied under the registry's lock, so later iteration works on this snapshot.
                    lock (mods)
                    {
                        foreach (var kv in mods)
                        {
                            if (kv.Value != null) { list.Add(SaModView.Of(kv.Key, kv.Value)); }
                        }
                    }
                }
                // GK2SydaVik: the settings window is a registered mod too.
                if (SaHost.SelfMod != null) { list.Add(SaModView.Of(SaHost.SelfGuid, SaSettings.RecordOf(SaHost.SelfMod))); }
            }
            catch { }
            return list;
        }

        internal sealed class Use
        {
            public SaModView Mod;
            public string SK;
            public ConfigEntryBase E;
            public KeyboardShortcut Ks;
            public string Where => (Mod.Guid == SaHost.SelfGuid ? "the settings window" : Mod.Name) + " (" + SK + ")";
            public string Label { get { try { return Mod.Keys.Contains(SK) ? Mod.Label(SK) : SK; } catch { return SK; } } }
            // The control's declared context ("" when none): entries only clash when their contexts overlap.
            public string Context = "";
        }

        internal static bool IsModifier(KeyCode k)
            => k == KeyCode.LeftShift || k == KeyCode.RightShift || k == KeyCode.LeftControl || k == KeyCode.RightControl
            || k == KeyCode.LeftAlt || k == KeyCode.RightAlt || k == KeyCode.LeftCommand || k == KeyCode.RightCommand;

        public static string Id(KeyboardShortcut ks)
        {
            // Modifiers are sorted, so their order does not matter. Unity's KeyCodes make
            // Ctrl+Shift+F and Shift+Ctrl+F both "304+306|102". Left and right modifiers stay
            // distinct.
            var m = string.Join("+", ks.Modifiers.Select(x => ((int)x).ToString(System.Globalization.CultureInfo.InvariantCulture)).OrderBy(s => s, StringComparer.Ordinal).ToArray());
            return m + "|" + ((int)ks.MainKey).ToString();
        }

        // Context overlap test: empty = unknown -> overlap.
        public static bool CtxClash(string a, string b) { a = a ?? ""; b = b ?? ""; return a.Length == 0 || b.Length == 0 || a == b; }

        // Every keyboard shortcut in every mod's config, harvested straight from the registered ConfigFiles.
        public static List<Use> All(List<SaModView> mods)
        {
            var all = new List<Use>();
            foreach (var m in mods)
            {
                ConfigFile cf = null;
                try { cf = m.Config; } catch { }
                if (cf == null) { continue; }
                List<ConfigDefinition> defs;
                // The keys are copied first so the entry lookups below work from a fixed list. A
                // failing mod is skipped whole.
                try { defs = cf.Keys.ToList(); } catch { continue; }
                foreach (var d in defs)
                {
                    try
                    {
                        var e = cf[d];
                        if (e == null || e.SettingType != typeof(KeyboardShortcut)) { continue; }
                        var ks = (KeyboardShortcut)e.BoxedValue;
                        // An unbound shortcut or one whose main key is only a modifier is never
                        // reported as a clash.
                        if (ks.MainKey == KeyCode.None || IsModifier(ks.MainKey)) { continue; }
                        var sk = d.Section + "." + d.Key;
                        all.Add(new Use { Mod = m, SK = sk, E = e, Ks = ks, Context = m.Context(sk) });
                    }
                    catch { }
                }
            }
            return all;
        }

        // Conflicts: same combination, different entry, overlapping context.
        public static Dictionary<ConfigEntryBase, List<Use>> Clashes(List<Use> all)
        {
            var result = new Dictionary<ConfigEntryBase, List<Use>>();
            // An entry seen through several mods is still ONE entry, so uses are grouped per ENTRY, not per mod.
            foreach (var g in all.GroupBy(x => Id(x.Ks)))
            {
                // Several uses of the same entry collapse to the first one seen, so an entry never
                // clashes with itself.
                var u = g.GroupBy(x => x.E).Select(x => x.First()).ToList();
                if (u.Count < 2) { continue; }
                foreach (var a in u)
                {
                    // Each side of a clash gets its own result entry listing the others, so both
                    // ends get a warning.
                    var others = u.Where(o => o.E != a.E && CtxClash(a.Context, o.Context)).ToList();
                    // Entries whose only matches are in other contexts stay out of the result.
                    if (others.Count > 0) { result[a.E] = others; }
                }
            }
            return result;
        }
    }
}
