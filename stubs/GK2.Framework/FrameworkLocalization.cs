// Stand-in for GK2.Framework's localization (another mod): the current language, each mod's
// folder of <lang>.json text files under the framework's plugin folder, and their reload.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace GK2.Framework;

public static class FrameworkLocalization
{
    private static string _language = "en";
    // mod id -> language code -> key -> text
    private static readonly Dictionary<string, Dictionary<string, Dictionary<string, string>>> _texts =
        new Dictionary<string, Dictionary<string, Dictionary<string, string>>>(StringComparer.OrdinalIgnoreCase);

    /// <summary>The game's language code; null while the framework plugin is not loaded. The host sets it.</summary>
    public static string CurrentLanguage
    {
        get => FrameworkPlugin.Instance == null ? null : _language;
        set => _language = string.IsNullOrEmpty(value) ? "en" : value;
    }

    /// <summary>
    /// BepInEx/plugins/GK2.Framework/Localization/&lt;modId&gt;; null for an id that is no plain
    /// folder name or while the framework plugin is not loaded.
    /// </summary>
    public static string GetLocalizationDirectory(string modId)
    {
        if (FrameworkPlugin.Instance == null || string.IsNullOrWhiteSpace(modId) || modId == "." || modId == ".."
            || modId.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            return null;
        return Path.Combine(BepInEx.Paths.PluginPath, "GK2.Framework", "Localization", modId);
    }

    /// <summary>Reads the mod's &lt;lang&gt;.json files (flat "key": "text" objects) again.</summary>
    public static void Reload(string modId)
    {
        string dir = GetLocalizationDirectory(modId);
        if (dir == null) return;
        var byLang = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
        if (Directory.Exists(dir))
            foreach (string file in Directory.GetFiles(dir, "*.json"))
            {
                try
                {
                    byLang[Path.GetFileNameWithoutExtension(file)] =
                        JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file));
                }
                catch (Exception e)
                {
                    FrameworkPlugin.Log.LogWarning($"Localization: {file} not read: {e.Message}");
                }
            }
        _texts[modId] = byLang;
        FrameworkPlugin.Log.LogInfo($"Localization: {modId} reloaded ({byLang.Count} languages)");
    }

    /// <summary>Stand-in only: a mod's text in CurrentLanguage (also tried with '-' as '_'), else English, else null.</summary>
    public static string Get(string modId, string key)
    {
        if (modId == null || key == null || !_texts.TryGetValue(modId, out var byLang)) return null;
        string lang = CurrentLanguage ?? "en";
        foreach (string code in new[] { lang, lang.Replace('-', '_'), "en" })
            if (byLang.TryGetValue(code, out var table) && table.TryGetValue(key, out string text))
                return text;
        return null;
    }
}
