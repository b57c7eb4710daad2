/*
 * Finds and reads the mod's localized Settings text file. FileFor picks the file for a language
 * and caches the choice per folder and language. Lines parses the chosen file once per path and
 * caches the sections. Long looks a section up in the player's language, then in English, then
 * returns "". OpenFile hands the same file to the operating system shell. Both caches live for the
 * whole process, so edits made after the first read are not seen.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace GK2ShoppingList
{
    internal static class SaHelp
    {
        private static readonly Dictionary<string, Dictionary<string, string>> Cache =
            new Dictionary<string, Dictionary<string, string>>();
        private static readonly Regex Head = new Regex(@"\[([^\]]+)\]\s*$", RegexOptions.Compiled);

        /// <summary>
        /// Uses the folder of the loaded assembly, and falls back to BepInEx's plugin path plus
        /// pluginFolder when Location is empty or throws.
        /// </summary>
        public static string ModDir(string pluginFolder)
        {
            try
            {
                var loc = typeof(SaHelp).Assembly.Location;
                if (!string.IsNullOrEmpty(loc)) return Path.GetDirectoryName(loc);
            }
            catch { }
            return Path.Combine(BepInEx.Paths.PluginPath, pluginFolder);
        }

        // A section's text, from the file in the player's language, with the English file behind it
        public static string Long(string dir, string lang, string sectionKey)
        {
            try
            {
                string v;
                var table = Lines(dir, lang);
                if (table != null && table.TryGetValue(sectionKey, out v)) return v;
                var en = Lines(dir, "en");
                if (en != null && en.TryGetValue(sectionKey, out v)) return v;
            }
            catch { }
            return "";
        }

        /// <summary>
        /// The result of Find is cached even when it is null, so a file added later is not picked
        /// up. Two concurrent misses may both call Find; they store the same path.
        /// </summary>
        public static string FileFor(string dir, string lang)
        {
            var ck = dir + "|" + lang;
            string p;
            lock (Found)
                if (Found.TryGetValue(ck, out p))
                    return p;
            p = Find(dir, lang);
            lock (Found) Found[ck] = p;
            return p;
        }

        private static readonly Dictionary<string, string> Found = new Dictionary<string, string>();

        /// <summary>
        /// A null language is treated as "en". For "pt_BR" it tries "pt_br", "pt-br", "pt_br" and
        /// "pt" as Settings.&lt;tag&gt;.txt, then falls back to Settings.txt. Empty tags and tags
        /// starting with "en" go straight to Settings.txt.
        /// </summary>
        private static string Find(string dir, string lang)
        {
            lang = (lang ?? "en").Trim().ToLowerInvariant();
            if (lang.Length > 0 && !lang.StartsWith("en", StringComparison.Ordinal))
            {
                foreach (var tag in new[] { lang, lang.Replace('_', '-'), lang.Replace('-', '_'),
                                            lang.Length > 2 ? lang.Substring(0, 2) : lang })
                {
                    var c = Path.Combine(dir, "Settings." + tag + ".txt");
                    if (File.Exists(c)) return c;
                }
            }
            var en = Path.Combine(dir, "Settings.txt");
            return File.Exists(en) ? en : null;
        }

        // Section -> text. A section header is an unindented line ending in [key]; its text follows on indented lines
        private static Dictionary<string, string> Lines(string dir, string lang)
        {
            var path = FileFor(dir, lang);
            if (path == null) return null;
            lock (Cache)
            {
                Dictionary<string, string> cached;
                if (Cache.TryGetValue(path, out cached)) return cached;
                var parsed = Parse(File.ReadAllText(path, Encoding.UTF8));
                Cache[path] = parsed;
                return parsed;
            }
        }

        /// <summary>
        /// For a line "Title [list.title, extra]" followed by indented lines "  Shows items" and "
        /// to buy", the entry is "list.title" → "Shows items to buy". Headers whose key has no dot
        /// and lines starting "==" are skipped. A blank line ends a section's text, and the first
        /// occurrence of a key wins.
        /// </summary>
        private static Dictionary<string, string> Parse(string text)
        {
            var dict = new Dictionary<string, string>(StringComparer.Ordinal);
            var lines = text.Replace("\r\n", "\n").Split('\n');
            for (int i = 0; i < lines.Length; i++)
            {
                var line = lines[i];
                if (line.Length == 0 || char.IsWhiteSpace(line[0])) continue;
                if (line.StartsWith("==", StringComparison.Ordinal)) continue;
                var m = Head.Match(line);
                if (!m.Success) continue;
                var key = m.Groups[1].Value;
                int comma = key.IndexOf(',');
                var sectionKey = (comma >= 0 ? key.Substring(0, comma) : key).Trim();
                if (sectionKey.IndexOf('.') < 0) continue; // not a section key
                var sb = new StringBuilder();
                int j = i + 1;
                for (; j < lines.Length; j++)
                {
                    var nx = lines[j];
                    if (nx.Length == 0 || !char.IsWhiteSpace(nx[0])) break;
                    if (sb.Length > 0) sb.Append(' ');
                    sb.Append(nx.Trim());
                }
                if (!dict.ContainsKey(sectionKey)) dict[sectionKey] = sb.ToString();
                // Resumes at the line that ended the section, because the loop increment moves
                // onto it.
                i = j - 1;
            }
            return dict;
        }

        /// <summary>
        /// Opens the file with the shell's default program. Returns false if no file exists or the
        /// start fails.
        /// </summary>
        public static bool OpenFile(string dir, string lang)
        {
            try
            {
                var path = FileFor(dir, lang);
                if (path == null) return false;
                Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
                return true;
            }
            catch (Exception ex)
            {
                Plugin.Log.LogWarning("Settings.txt did not open: " + ex.Message);
                return false;
            }
        }
    }
}
