using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using UnityEngine;

namespace GK2ShoppingList
{
    // The diagnostics log: an off-by-default switch in the mod's config. While it is on, Log and
    // Once write their lines to the mod's log, and the shared records this mod takes part in are
    // reported when they come or go.
    internal static class Diag
    {
        static ConfigEntry<bool> _on;
        static string[] _keys = new string[0];
        static string _tag = "";
        static readonly HashSet<string> _once = new HashSet<string>();
        static readonly Dictionary<string, bool> _present = new Dictionary<string, bool>();
        static float _nextCheck;

        public static bool On { get { return _on != null && _on.Value; } }

        public static void Bind(ConfigFile config)
        {
            _on = config.Bind("Diagnostics", "Enabled", false,
                Cm.D("Writes diagnostic lines to the BepInEx log (for bug reports). Off by default.", "Diagnostics log", 0, true));
        }

        // The AppDomain records (by key) this mod shares with others, and how the lines name it.
        public static void Own(string[] keys, string mod, string id)
        {
            _keys = keys ?? new string[0];
            _tag = mod + "/" + id;
        }

        public static void Start()
        {
            _present.Clear();
            Check();
        }

        public static void Tick()
        {
            if (Time.unscaledTime < _nextCheck) return;
            _nextCheck = Time.unscaledTime + 5f;
            Check();
        }

        static void Check()
        {
            if (!On) return;
            foreach (var key in _keys)
            {
                bool now = AppDomain.CurrentDomain.GetData(key) != null;
                bool was;
                if (_present.TryGetValue(key, out was) && was == now) continue;
                _present[key] = now;
                Log("shared record " + key + (now ? " is there" : " is not there"));
            }
        }

        public static void Log(string text)
        {
            if (On) Plugin.Log.LogInfo("[diag " + _tag + "] " + text);
        }

        // Logs a line once per key for the session.
        public static void Once(string key, string text)
        {
            if (On && _once.Add(key)) Log(text);
        }
    }
}
