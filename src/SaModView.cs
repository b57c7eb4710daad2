using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace GK2ShoppingList
{
    // A read-only view of a registered mod's record: its metadata, its config file and the optional
    // callbacks it offers the settings window (labels, help texts, per-control state, applied hook).
    internal sealed class SaModView
    {
        public Dictionary<string, object> E;
        public string Guid;
        public static SaModView Of(string guid, Dictionary<string, object> e) => new SaModView { Guid = guid, E = e };
        T F<T>(string k) where T : class => SaSettings.Field<T>(E, k);

        /// <summary>
        /// A missing callback, a null result or an exception all fall back to the GUID as the name.
        /// </summary>
        public string Name { get { try { var f = F<Func<string>>("name"); return f != null ? f() ?? Guid : Guid; } catch { return Guid; } } }
        public string Description { get { try { var f = F<Func<string>>("description"); return f != null ? f() ?? "" : ""; } catch { return ""; } } }
        public string Version => F<string>("version") ?? "";
        public string Nexus => F<string>("nexus") ?? "";
        public string FaqPage => F<string>("faqPage") ?? "";
        public string Master => F<string>("master");
        public string Dir => F<string>("dir") ?? "";
        public ConfigFile Config => F<ConfigFile>("config");
        /// <summary>
        /// Locked because the record dictionary is shared with its owner. A missing or non-int
        /// order gives 999.
        /// </summary>
        public int Order { get { try { lock (E) { object o; return E.TryGetValue("order", out o) && o is int ? (int)o : 999; } } catch { return 999; } } }
        public Action OpenOwn => F<Action>("openOwn");
        public Sprite Icon { get { try { var f = F<Func<Sprite>>("icon"); return f != null ? f() : null; } catch { return null; } } }
        public string[] Keys { get { try { var f = F<Func<string[]>>("keys"); return f != null ? f() ?? new string[0] : new string[0]; } catch { return new string[0]; } } }
        /// <summary>
        /// These lookups never throw. Each falls back to the raw key, section or value, or "", when
        /// the mod supplies nothing.
        /// </summary>
        public string Label(string sk) { try { var f = F<Func<string, string>>("label"); return f != null ? f(sk) ?? sk : sk; } catch { return sk; } }
        public string Help(string sk) { try { var f = F<Func<string, string>>("help"); return f != null ? f(sk) ?? "" : ""; } catch { return ""; } }
        public string Long(string sk) { try { var f = F<Func<string, string>>("long"); return f != null ? f(sk) ?? "" : ""; } catch { return ""; } }
        public string Block(string section) { try { var f = F<Func<string, string>>("block"); return f != null ? f(section) ?? section : section; } catch { return section; } }
        public string Option(string sk, string v) { try { var f = F<Func<string, string, string>>("option"); return f != null ? f(sk, v) ?? v : v; } catch { return v; } }

        // A control's optional state record; null when the mod declares none.
        public Dictionary<string, object> Control(string sk) { try { var f = F<Func<string, Dictionary<string, object>>>("control"); return f != null ? f(sk) : null; } catch { return null; } }
        // A control's context key ("" when none is declared): a binding only clashes with bindings that
        // overlap in the same context.
        public string Context(string sk) { try { var c = Control(sk); object o; return c != null && c.TryGetValue("context", out o) && o is string ? (string)o : ""; } catch { return ""; } }

        // Tells the mod that one of its settings was changed, so it can apply what it owns.
        public void Applied(string sk)
        {
            // The mod's exception is logged, not passed on, so one failing mod does not break the
            // window.
            try { var f = F<Action<string>>("applied"); if (f != null) { f(sk); } }
            catch (Exception e) { Plugin.Log.LogWarning("Settings window: " + Guid + " applied " + sk + ": " + e.Message); }
        }
        // This mod's own config entry for a "Section.Key" string, or null.
        public ConfigEntryBase Entry(string sk)
        {
            try
            {
                var cf = Config;
                if (cf == null || sk == null) { return null; }
                // The last dot splits section from key, so the section may contain dots. "A.B.C"
                // gives section "A.B" and key "C". d <= 0 rejects strings without a dot or
                // starting with one.
                int d = sk.LastIndexOf('.');
                if (d <= 0) { return null; }
                var def = new ConfigDefinition(sk.Substring(0, d), sk.Substring(d + 1));
                return cf.ContainsKey(def) ? cf[def] : null;
            }
            catch { return null; }
        }
    }
}
