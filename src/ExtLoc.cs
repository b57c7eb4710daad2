using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace GK2ShoppingList
{
    // The mod's language: the Language setting when it is set, otherwise the game's. Texts of the
    // player's own come from Localization/<code>.json in the mod's folder, an object that maps an
    // L10n key or an English text to its translation; they win over the built-in tables.
    internal static class ExtLoc
    {
        public static string Override;

        static readonly Dictionary<string, Dictionary<string, string>> Files =
            new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

        public static string Lang()
        {
            string o = (Override ?? "").Trim();
            return o.Length > 0 ? o : GameApi.Lang();
        }

        public static bool TryGet(string key, out string text) { return TryGet(Lang(), key, out text); }

        public static bool TryGet(string lang, string key, out string text)
        {
            text = null;
            var table = Table(lang);
            return key != null && table != null && table.TryGetValue(key, out text) && !string.IsNullOrEmpty(text);
        }

        // The file for the code as written, else for its two-letter base ("pt-br" -> "pt"); read
        // once per code.
        static Dictionary<string, string> Table(string lang)
        {
            lang = (lang ?? "").Trim();
            if (lang.Length == 0) return null;
            lock (Files)
            {
                Dictionary<string, string> t;
                if (Files.TryGetValue(lang, out t)) return t;
                string dir = Path.Combine(SaHelp.ModDir("GK2ShoppingList"), "Localization");
                foreach (var code in new[] { lang, lang.Length > 2 ? lang.Substring(0, 2) : lang })
                {
                    string path = Path.Combine(dir, code + ".json");
                    if (t != null || !File.Exists(path)) continue;
                    try { t = JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path)); }
                    catch (Exception e) { Plugin.Log.LogWarning("Localization file " + path + ": " + e.Message); }
                }
                Files[lang] = t;
                return t;
            }
        }
    }
}
