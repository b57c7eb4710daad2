/*
 * Turns a pasted blueprint string into a LayoutInfo and then into a shopping line. Parse decodes
 * the text, counts the pieces per id and tallies the power pieces. Price then looks up each id's
 * building, adds up its needs times the piece count, and notes locked and unpriced pieces. ToTask
 * should get the same text that was parsed, since IdOf hashes that text into the line's id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GK2ShoppingList
{
    /// <summary>
    /// A Factorio-style blueprint string. The text starts with GK2BP1: followed by
    /// base64 of a JSON document:
    ///   {"v":1, "n":"name", "p":[{"i":"conveyor_cell"}, ...]}
    /// One entry per piece. Every piece is priced by its building's needs.
    /// </summary>
    internal static class Layout
    {
        public const string Prefix = "GK2BP1:";

        public static bool LooksLike(string text)
        {
            return !string.IsNullOrEmpty(text) && text.TrimStart().StartsWith(Prefix, StringComparison.Ordinal);
        }

        /// <summary>Fail soft: a string that is not ours gets an Error instead of an exception.</summary>
        public static LayoutInfo Parse(string text)
        {
            LayoutInfo info = new LayoutInfo();
            try
            {
                // Every whitespace character is dropped, including inside the base64, so wrapped
                // or indented pastes still decode. Null becomes empty and fails the prefix check.
                string payload = new string((text ?? "").Where(c => !char.IsWhiteSpace(c)).ToArray());
                if (!payload.StartsWith(Prefix, StringComparison.Ordinal)) { info.Error = "not a blueprint"; return info; }
                // Bad base64 or bad JSON throws here, and the catch turns the exception message
                // into Error.
                JObject doc = JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(payload.Substring(Prefix.Length))));
                // A missing "v" reads as version 0 and is rejected as "version 0".
                int version = doc["v"] == null ? 0 : (int)doc["v"];
                if (version != 1) { info.Error = "version " + version; return info; }
                info.Name = (string)doc["n"];
                JArray pieces = doc["p"] as JArray;
                if (pieces == null) { info.Error = "no pieces"; return info; }
                int n;
                foreach (JToken piece in pieces)
                {
                    string id = (string)piece["i"];
                    // Entries without an id are skipped and never counted. Three conveyor_cell
                    // entries give Counts["conveyor_cell"] = 3 and Pieces = 3.
                    if (string.IsNullOrEmpty(id)) continue;
                    info.Pieces++;
                    info.Counts[id] = info.Counts.TryGetValue(id, out n) ? n + 1 : 1;
                }
                // A list made only of id-less entries is treated like an empty one.
                if (info.Pieces == 0) { info.Error = "no pieces"; return info; }
                foreach (KeyValuePair<string, int> e in info.Counts)
                    if (PowerPieces.Contains(e.Key)) info.Power += e.Value;
                Price(info);
            }
            catch (Exception ex) { info.Error = ex.Message; }
            return info;
        }

        /// <summary>Pieces that count toward the layout's power total.</summary>
        internal static readonly HashSet<string> PowerPieces = new HashSet<string>
        {
            "conveyor_cell", "conveyor_cell_underground", "conveyor_cell_station", "conveyor_splitter"
        };

        /// <summary>The building for a piece id, tried as its _place_p, _cp and _p versions, then bare.</summary>
        internal static BuildingDef DefFor(string pieceId)
        {
            try
            {
                List<BuildingDef> defs = GameBalance.Me.buildingDefs;
                // The first match wins. For "conveyor_cell" the order is conveyor_cell_place_p,
                // conveyor_cell_cp, conveyor_cell_p, then conveyor_cell itself.
                foreach (string suffix in new[] { "_place_p", "_cp", "_p", "" })
                {
                    string id = pieceId + suffix;
                    foreach (BuildingDef def in defs) if (def != null && def.id == id) return def;
                }
            }
            catch { }
            // Any lookup failure also yields null, which Price counts as unpriced.
            return null;
        }

        private static void Price(LayoutInfo info)
        {
            KnowledgeSystem knowledge = null;
            // Without a knowledge system, no piece is marked locked.
            try { knowledge = MainGame.Instance.GameSave.knowledgeSystem; } catch { }
            foreach (KeyValuePair<string, int> e in info.Counts)
            {
                BuildingDef def = DefFor(e.Key);
                // Unpriced counts pieces, not distinct ids.
                if (def == null) { info.Unpriced += e.Value; continue; }
                bool locked = false;
                try
                {
                    // The && binds tighter than the ||. A building is locked when the unlocked
                    // list is missing or lacks it, or when the locked list names it.
                    if (def.isNeedsUnlock && knowledge != null)
                        locked = knowledge.unlockedBuildings == null || !knowledge.unlockedBuildings.Contains(def.id)
                                 || knowledge.lockedBuildings != null && knowledge.lockedBuildings.Contains(def.id);
                }
                catch { }
                // Locked pieces are still priced, so their needs stay in the total.
                if (locked) info.Locked += e.Value;
                foreach (Need need in GameApi.ToNeeds(def.needItems, null))
                {
                    // Needs merge on Id and IsGroup together, so an item and a group with the same
                    // id stay separate. A need of 2 on a building with 5 pieces adds 10.
                    Need sum = info.Needs.FirstOrDefault(x => x.Id == need.Id && x.IsGroup == need.IsGroup);
                    if (sum != null) sum.Count += need.Count * e.Value;
                    else info.Needs.Add(new Need { Id = need.Id, IsGroup = need.IsGroup, Count = need.Count * e.Value });
                }
            }
        }

        /// <summary>FNV-1a of the payload, stable across runs; one list entry per layout.</summary>
        public static string IdOf(string text)
        {
            // The whitespace is stripped exactly as in Parse, so reformatted copies of one
            // blueprint share an id. The prefix is part of the hash, and the uint multiply wraps
            // around.
            uint h = 2166136261u;
            string payload = new string((text ?? "").Where(c => !char.IsWhiteSpace(c)).ToArray());
            for (int i = 0; i < payload.Length; i++) { h ^= payload[i]; h *= 16777619u; }
            return h.ToString("x8");
        }

        public static TaskEntry ToTask(LayoutInfo info, string text)
        {
            string icon = null;
            try { BuildingDef c = DefFor("conveyor_cell"); icon = c != null ? c.BuildResultIcon : null; }
            catch { }
            // If conveyor_cell has no usable icon, the bronze_gear item icon is used instead.
            if (string.IsNullOrEmpty(icon)) icon = GameApi.ItemIcon("bronze_gear", false);
            string name = string.IsNullOrEmpty(info.Name) ? L10n.T("LayoutName") : info.Name;
            // Needs holds the total for the whole layout, so the line's Count counts whole
            // layouts. The list is the same instance that info holds.
            return new TaskEntry
            {
                Kind = "layout",
                Id = IdOf(text),
                Name = name + " · " + string.Format(L10n.T("LayoutPieces"), info.Pieces)
                    + (info.Power > 0 ? " · " + string.Format(L10n.T("LayoutPower"), info.Power) : ""),
                IconId = icon,
                Needs = info.Needs
            };
        }
    }
}
