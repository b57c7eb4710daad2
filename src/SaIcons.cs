/*
 * Maps a mod GUID to a short icon id, then loads the matching embedded PNG as a sprite and caches
 * it per id. ForGuid chains IdOf into Get. Get looks for a manifest resource ending in
 * ".icons.sa_<id>.png", decodes it into a point-filtered texture and wraps it in a sprite. A miss
 * or a failure yields null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.IO;
using BepInEx.Logging;
using UnityEngine;

namespace GK2ShoppingList
{
    // GK2SydaVik: mod icons for the settings window's list, embedded as resources and keyed by mod GUID.
    internal static class SaIcons
    {
        // null: the mod has no icon.
        public static string IdOf(string guid)
        {
            // A null guid becomes "", which falls through to default and returns null.
            switch (guid ?? "")
            {
                case "gk2.codex": return "codex";
                case "gk2.shoppinglist": return "sl";
                case "gk2.thoughtfulweek": return "tw";
                case "gk2.movebuilding": return "mb";
                case "gk2.zombieplusplus": return "zpp";
                case "gk2.fasterdoors": return "fd";
                case "gk2.sydavik.settings": return "sa";
                default: return null;
            }
        }

        public static Sprite ForGuid(string guid) { var id = IdOf(guid); return id == null ? null : Get(id); }

        public static Sprite Get(string id)
        {
            if (string.IsNullOrEmpty(id)) { return null; }
            Sprite s;
            // A cached null (an earlier miss or failure) or a destroyed sprite, which Unity
            // compares equal to null, forces a fresh load, so misses are retried on every call.
            if (_cache.TryGetValue(id, out s) && s != null) { return s; }
            s = null;
            try
            {
                var asm = typeof(SaIcons).Assembly;
                var suffix = ".icons.sa_" + id + ".png";
                // Matching on the suffix ignores the resource's namespace prefix, and the first
                // match wins.
                var res = asm.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith(suffix, StringComparison.Ordinal));
                if (res != null)
                {
                    using (var stream = asm.GetManifestResourceStream(res))
                    {
                        var ms = new MemoryStream();
                        stream.CopyTo(ms);
                        // The 2x2 size is a placeholder, since LoadImage resizes the texture to
                        // the PNG's own dimensions.
                        var tex = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                        if (ImageConversion.LoadImage(tex, ms.ToArray()))
                        {
                            tex.filterMode = FilterMode.Point;
                            tex.wrapMode = TextureWrapMode.Clamp;
                            tex.name = "gk2sa_icon_" + id;
                            // The pivot is centred at 100 pixels per unit, so a 32x32 icon spans
                            // 0.32 units.
                            s = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5F, 0.5F), 100F);
                            s.name = tex.name;
                        }
                    }
                }
            }
            catch (Exception e) { Plugin.Log.LogWarning("Settings window: icon " + id + ": " + e.Message); }
            _cache[id] = s;
            return s;
        }

        private static readonly Dictionary<string, Sprite> _cache = new Dictionary<string, Sprite>();
    }
}
