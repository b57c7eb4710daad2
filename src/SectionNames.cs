/*
 * Gives the settings-menu blocks readable names in several languages and writes them into the
 * framework's per-language JSON files, found by reflection. Keys and each Names array are
 * parallel: a block's position in Keys picks its name in every language. Title resolves one block
 * name for a language through a chain of fallbacks. Install finds the framework's localization
 * directory and, for each language in Names, creates or patches its file so that every
 * "sections.<key>" entry matches. It rewrites only files whose entries differ and asks the
 * framework to reload when any file was written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GK2ShoppingList
{
    /// Settings-menu block names, built in for several languages and written into the
    /// framework's gk2.shoppinglist\<lang>.json files as "sections.<block>" keys when missing or different.
    internal static class SectionNames
    {
        /// <summary>
        /// Block ids as the menu knows them; the order must match each array in Names.
        /// </summary>
        private static readonly string[] Keys =
        {
            "1 Adding", "2 List window", "3 Town orders", "4 HUD panel", "5 Chest icons", "Gamepad", "Language"
        };

        /// <summary>
        /// Each array holds one name per entry in Keys, in the same order.
        /// </summary>
        private static readonly Dictionary<string, string[]> Names = new Dictionary<string, string[]>
        {
            { "en", new[] { "Adding to the list", "List window", "Town orders", "HUD panel", "Chest icons", "Gamepad", "Language" } },
            { "ru", new[] { "Добавление в список", "Окно списка", "Заказы города", "Панель на экране", "Значки над сундуками", "Геймпад", "Язык" } },
            { "de", new[] { "Zur Liste hinzufügen", "Listenfenster", "Stadtaufträge", "HUD-Panel", "Kisten-Symbole", "Gamepad", "Sprache" } },
            { "fr", new[] { "Ajout à la liste", "Fenêtre de la liste", "Commandes de la ville", "Panneau à l'écran", "Icônes sur les coffres", "Manette", "Langue" } },
            { "es", new[] { "Añadir a la lista", "Ventana de la lista", "Pedidos de la ciudad", "Panel en pantalla", "Iconos sobre los cofres", "Mando", "Idioma" } },
            { "pt_br", new[] { "Adicionar à lista", "Janela da lista", "Pedidos do povoado", "Painel na tela", "Ícones sobre os baús", "Controle", "Idioma" } },
            { "pl", new[] { "Dodawanie do listy", "Okno listy", "Zamówienia miasta", "Panel na ekranie", "Ikony nad skrzyniami", "Pad", "Język" } },
            { "tr", new[] { "Listeye ekleme", "Liste penceresi", "Kasaba siparişleri", "Ekran paneli", "Sandık simgeleri", "Oyun kolu", "Dil" } },
            { "ja", new[] { "リストへの追加", "リストウィンドウ", "町の注文", "画面のパネル", "宝箱のアイコン", "ゲームパッド", "言語" } },
            { "zh_cn", new[] { "添加到清单", "清单窗口", "城镇订单", "屏幕面板", "箱子图标", "手柄", "语言" } },
            { "ko", new[] { "목록에 추가", "목록 창", "마을 주문", "화면 패널", "상자 아이콘", "게임패드", "언어" } },
        };

        public static string Title(string section, string lang)
        {
            // The position in Keys selects the name in every language array.
            int idx = Array.IndexOf(Keys, section);
            if (idx < 0)
            {
                // Unknown block: shown with its leading digits and spaces removed, so "7 Misc"
                // becomes "Misc" and null becomes "".
                return Regex.Replace(section ?? "", @"^\d+\s*", "");
            }
            lang = (lang ?? "en").Trim().ToLowerInvariant();
            // Tries the exact code, then dashes as underscores, then the first two letters:
            // "pt-BR" becomes "pt-br", then "pt_br", which matches.
            foreach (string key in new[] { lang, lang.Replace('-', '_'), lang.Length > 2 ? lang.Substring(0, 2) : lang })
            {
                string[] arr;
                if (key.Length > 0 && Names.TryGetValue(key, out arr) && idx < arr.Length)
                {
                    return arr[idx];
                }
            }
            foreach (KeyValuePair<string, string[]> kv in Names)
            {
                // Last resort before English: any language whose code starts with the first two
                // letters, so "zh" finds "zh_cn".
                if (lang.Length > 1 && kv.Key.StartsWith(lang.Substring(0, 2), StringComparison.Ordinal) && idx < kv.Value.Length)
                {
                    return kv.Value[idx];
                }
            }
            // English has an entry for every key, so idx is always in range here.
            return Names["en"][idx];
        }

        public static void Install()
        {
            try
            {
                Type t = null;
                foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
                {
                    if (a.GetName().Name == "GK2.Framework")
                    {
                        t = a.GetType("GK2.Framework.FrameworkLocalization");
                        break;
                    }
                }
                if (t == null)
                {
                    return;
                }
                // Reload is optional; without GetLocalizationDirectory nothing can be written.
                MethodInfo miDir = t.GetMethod("GetLocalizationDirectory", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, new[] { typeof(string) }, null);
                MethodInfo miReload = t.GetMethod("Reload", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, new[] { typeof(string) }, null);
                if (miDir == null)
                {
                    return;
                }
                string dir = miDir.Invoke(null, new object[] { "gk2.shoppinglist" }) as string;
                if (string.IsNullOrEmpty(dir))
                {
                    return;
                }
                // Ensures the directory exists before files are read or created there.
                Directory.CreateDirectory(dir);

                bool changed = false;
                foreach (KeyValuePair<string, string[]> kv in Names)
                {
                    string file = Path.Combine(dir, kv.Key + ".json");
                    JObject root = null;
                    bool fileChanged;
                    try
                    {
                        if (File.Exists(file))
                        {
                            root = JObject.Parse(File.ReadAllText(file, Encoding.UTF8));
                        }
                    }
                    catch (Exception e)
                    {
                        // A file that cannot be parsed is skipped instead of being replaced, so
                        // its contents are kept.
                        Plugin.Log.LogWarning($"Settings: {file} could not be read, left alone: {e.Message}");
                        continue;
                    }
                    // A missing file starts as an empty object and is always written.
                    fileChanged = root == null;
                    if (root == null)
                    {
                        root = new JObject();
                    }
                    for (int i = 0; i < Keys.Length; i++)
                    {
                        // The JObject indexer uses the whole dotted string as one flat property
                        // name, not a nested path.
                        string path = "sections." + Keys[i];
                        JToken cur = root[path];
                        // Entries that already match are left alone, so an unchanged file is not
                        // rewritten.
                        if (cur == null || (string)cur != kv.Value[i])
                        {
                            root[path] = kv.Value[i];
                            fileChanged = true;
                        }
                    }
                    if (fileChanged)
                    {
                        // Writes UTF-8 without a byte order mark.
                        File.WriteAllText(file, root.ToString(Formatting.Indented), new UTF8Encoding(false));
                        changed = true;
                    }
                }
                // Reloads only when something was written, so the framework picks up the new
                // names.
                if (changed && miReload != null)
                {
                    miReload.Invoke(null, new object[] { "gk2.shoppinglist" });
                }
                if (changed)
                {
                    Plugin.Log.LogInfo($"Settings: wrote the block names to {dir}");
                }
            }
            catch (Exception e)
            {
                // Any other failure is logged and swallowed, so plugin startup continues.
                Plugin.Log.LogInfo("Settings: block names not written (the menu shows the numbers): " + e.Message);
            }
        }
    }
}
