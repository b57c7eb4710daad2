/*
 * Reads the running game's state (save slot, localization, item and building definitions, the
 * sprite atlas, the player's inventory, placed containers, town buildings, quests and dialogue
 * answers) and turns it into plain strings, counts and TaskEntry objects with their Need lists.
 * Nearly every call into game types sits in a try/catch that yields null, 0, "" or an empty list,
 * so callers always get a fallback instead of an exception. UI widgets reach the TaskFrom…
 * builders through WidgetData's reflection read; those builders share ToNeeds for ingredients, and
 * names run through TaskName, CraftName, QuestName, IsRaw and Pretty. Several static caches hold
 * results: group members, icon fallbacks and names until ResetCaches, the container snapshot for 2
 * seconds, town rows for 3 seconds and lost-site days for the session. HaveCount joins backpack
 * and storage counts when the plugin's chest setting is on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using UnityEngine;
using UnityEngine.UI;
using HarmonyLib;

namespace GK2ShoppingList
{
    // Everything that touches game internals lives here, wrapped so that a game update
    // degrades gracefully instead of throwing.
    internal static class GameApi
    {
        /// <summary>
        /// Fallback icon name for quests whose definition has no icon, and for dialogue answers
        /// that need no items.
        /// </summary>
        internal const string QuestIcon = "default_quest_icon";

        /// <summary>
        /// Replaced as a whole at the end of every TownRepairs rebuild with the town building def
        /// ids found on world objects, so readers see the last rebuild's result and an empty set
        /// before the first one.
        /// </summary>
        public static System.Collections.Generic.HashSet<string> BuiltTownIds =
            new System.Collections.Generic.HashSet<string>();

        /// <summary>
        /// True only when the game instance exists, its state is inGame and player data is loaded;
        /// any exception while reading counts as not in game.
        /// </summary>
        public static bool InGame()
        {
            try
            {
                var mg = MainGame.Instance;
                return mg != null && mg.gameState == MainGame.GameState.inGame && MainGame.PlayerData != null;
            }
            catch { return false; }
        }

        // Save-bound identity for this list: the save slot's own name.
        public static string SlotKey()
        {
            try
            {
                // Each step is null-checked so a missing instance or save slot gives null instead
                // of an exception.
                var d = MainGame.Instance != null ? MainGame.Instance.SaveSlotData : null;
                var n = d != null ? d.slotName : null;
                // Null means no save is bound. Example: a slot named "farm_backup_2" yields
                // "farm"; the suffix is removed only at the very end of the name.
                if (string.IsNullOrEmpty(n)) return null;
                // Backup copies of a save ("<name>_backup_N") belong to the same game.
                return System.Text.RegularExpressions.Regex.Replace(n, @"_backup_\d+$", "");
            }
            catch { return null; }
        }

        // The game's own language code; "ru" in the Russian build.
        public static string Lang() => SaLang.Code();
        /// <summary>
        /// A prefix test, so any language code that begins with "ru" counts.
        /// </summary>
        public static bool IsRussian() => SaLang.Code().StartsWith("ru");
        /// <summary>
        /// Returns the localized text only when the key exists, otherwise null, so callers can
        /// chain ?? fallbacks; text that comes back unchanged is caught later by IsRaw.
        /// </summary>
        public static string L(string key)
        {
            try { return LazyBearTechnology.LLBase.HasL(key) ? LazyBearTechnology.LLBase.L(key) : null; }
            catch { return null; }
        }

        /// <summary>
        /// Looks an item up by id in the game's balance data; null for an unknown id or on any
        /// failure.
        /// </summary>
        public static ItemDef ItemDef(string id)
        {
            try { return GameBalance.Me.GetDataOrNull<ItemDef>(id); }
            catch { return null; }
        }

        /// <summary>
        /// For a group need every member's header is read; headers that are empty or equal to the
        /// member id are skipped. If all usable headers match, that name is returned; if they
        /// differ, the first one plus "…". Example: members named "Log" and "Log" give "Log"; "Log"
        /// and "Plank" give "Log…". A group with no usable header, or a single item with no header,
        /// ends at the localized id and then the raw id.
        /// </summary>
        public static string ItemName(string id, bool isGroup)
        {
            if (isGroup)
            {
                string name = null;
                bool same = true;
                foreach (var d in GroupDefs(id))
                {
                    string n = null; try { n = d.GetHeader(); } catch { }
                    if (string.IsNullOrEmpty(n) || n == d.id) continue;
                    if (name == null) name = n;
                    else if (n != name) same = false;
                }
                if (name != null) return same ? name : name + "…";
            }
            // A group id is a group need id, not an item id, so the item lookup is skipped for
            // groups.
            var def = isGroup ? null : ItemDef(id);
            if (def != null) { try { var h = def.GetHeader(); if (!string.IsNullOrEmpty(h)) return h; } catch { } }
            return L(id) ?? id;
        }

        /// <summary>
        /// Def id to the icon name picked when the def's own icon is not in the atlas, including a
        /// miss stored as the def's own icon; cleared by ResetCaches.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<string, string> _itemIcon =
            new System.Collections.Generic.Dictionary<string, string>();

        /// <summary>
        /// A group shows its first member's icon; an empty group or an unknown item gives null.
        /// </summary>
        public static string ItemIcon(string id, bool isGroup)
        {
            if (isGroup)
            {
                var defs = GroupDefs(id);
                return defs.Count > 0 ? ItemIconOf(defs[0]) : null;
            }
            var def = ItemDef(id);
            return def == null ? null : ItemIconOf(def);
        }

        // An item def can point at an icon that is not in the sprite atlas; then a few
        // related sprite names are tried instead.
        private static bool HasSprite(string name)
        {
            // False for an empty name or when the sprite collection cannot be reached.
            try { return !string.IsNullOrEmpty(name) && LazyBearTechnology.LazySingletonSO<LazyBearTechnology.EasySpritesCollection>.Instance.HasSprite(name); }
            catch { return false; }
        }

        /// <summary>
        /// A def whose own icon is in the atlas is answered at once and never cached. Otherwise the
        /// cache is checked, then the candidates are tried in order. Example: def id "plank:2"
        /// whose icon "plank:2" is missing tries "plank", then "i_plank" three times, then
        /// "plank:2_steam". A def with an empty id returns its icon unchecked, since it could not
        /// be cached.
        /// </summary>
        private static string ItemIconOf(ItemDef def)
        {
            var icon = def.iconId;
            if (string.IsNullOrEmpty(def.id) || HasSprite(icon)) return icon;
            string cached;
            if (_itemIcon.TryGetValue(def.id, out cached)) return cached;
            // The id without a trailing ":digits" tier, e.g. "plank:2" becomes "plank".
            var plain = System.Text.RegularExpressions.Regex.Replace(def.id, @":\d+$", "");

            // Candidates, most likely first: the def's own icon minus any ":tier" suffix, then
            // the "i_"+id shapes.
            foreach (var c in new[]
            {
                System.Text.RegularExpressions.Regex.Replace(icon ?? "", @":\d+$", ""),
                "i_" + plain,
                "i_" + System.Text.RegularExpressions.Regex.Replace(plain, @"^cook_", ""),
                "i_" + plain.Replace("_fired", ""),
                icon + "_steam",
            })
                if (HasSprite(c)) { _itemIcon[def.id] = c; return c; }

            // A miss is cached too, so the candidate search runs once per def until ResetCaches;
            // Sprite then returns null for this name.
            _itemIcon[def.id] = icon;
            return icon;
        }

        /// <summary>
        /// Only single items with Star quality and a quality above 0 get a star sprite name, e.g.
        /// quality 2 gives "item_star_2"; groups, empty ids, unknown items and other qualities give
        /// null.
        /// </summary>
        public static string StarIcon(string id, bool isGroup)
        {
            if (isGroup || string.IsNullOrEmpty(id)) return null;
            var def = ItemDef(id);
            try
            {
                return def != null && def.qualityType == global::ItemDef.QualityType.Star && def.quality > 0
                    ? "item_star_" + def.quality : null;
            }
            catch { return null; }
        }

        /// <summary>
        /// HasSprite is checked before GetSprite, so a name missing from the atlas gives null; so
        /// do an empty id and any failure.
        /// </summary>
        public static Sprite Sprite(string iconId)
        {
            if (string.IsNullOrEmpty(iconId)) return null;
            try
            {
                var coll = LazyBearTechnology.LazySingletonSO<LazyBearTechnology.EasySpritesCollection>.Instance;
                return coll.HasSprite(iconId) ? coll.GetSprite(iconId) : null;
            }
            catch { return null; }
        }

        /// <summary>
        /// Group need id to its member defs. Empty results are cached as well, so a failed
        /// expansion is not retried until ResetCaches. Callers receive the cached list itself and
        /// must not modify it.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<ItemDef>> _groupCache =
            new System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<ItemDef>>();

        /// <summary>
        /// A throwaway NeedItemData with count 1 asks the game to expand the group id into its
        /// member defs; on success the game's list is stored as it is.
        /// </summary>
        public static System.Collections.Generic.List<ItemDef> GroupDefs(string groupNeedId)
        {
            System.Collections.Generic.List<ItemDef> cached;
            if (_groupCache.TryGetValue(groupNeedId, out cached)) return cached;
            var res = new System.Collections.Generic.List<ItemDef>();
            try
            {
                var need = new NeedItemData(groupNeedId, 1);
                System.Collections.Generic.List<ItemDef> defs;
                if (need.TryGetGroupItemDefs(out defs) && defs != null) res = defs;
            }
            catch { }
            _groupCache[groupNeedId] = res;
            return res;
        }

        // World objects with an inventory that are not the player's storage.
        private static readonly System.Collections.Generic.HashSet<string> NotStorage =
            new System.Collections.Generic.HashSet<string>
        {
            "survey_wgo",
            "town_supplies", "well_garden_1", "well_garden_2",
        };

        // ---------------------------------------------------------------- backpack
        public static int BackpackCount(string id, bool isGroup)
        {
            try
            {
                // Any failure, including missing player data, counts as 0. A group adds up each
                // member's count, e.g. members with 3 and 2 in the bag give 5.
                var bag = MainGame.PlayerData.Inventory.Data;
                if (bag == null) return 0;
                if (!isGroup) return bag.GetTotalCountInInventory(id, null, false);
                int total = 0;
                foreach (var d in GroupDefs(id))
                    total += bag.GetTotalCountInInventory(d.id, null, false);
                return total;
            }
            catch { return 0; }
        }

        // Items in the backpack (and the bags in it) that look like the wanted one: same icon,
        // same display name or the same id without its ":tier" suffix.
        public static System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, int>> LookAlikes(string id)
        {
            // One entry per distinct look-alike item id with its summed count; an empty list when
            // the wanted id is unknown, the bag is missing or anything fails.
            var res = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, int>>();
            try
            {
                var def = ItemDef(id);
                if (def == null) return res;
                var wantIcon = def.iconId;
                string wantName = null;
                try { wantName = def.GetHeader(); } catch { }
                // Tier-free id used by the third test, e.g. "plank:2" becomes "plank".
                var wantBase = System.Text.RegularExpressions.Regex.Replace(id, @":\d+$", "");
                var seen = new System.Collections.Generic.Dictionary<string, int>();
                var bag = MainGame.PlayerData.Inventory.Data;
                if (bag == null) return res;
                System.Action<Item> look = it =>
                {
                    // The wanted id itself is skipped, so only substitutes are listed.
                    if (it == null || it.IsEmpty || it.id == id) return;
                    var d = it.Definition;
                    if (d == null) return;
                    string header = null;
                    try { header = d.GetHeader(); } catch { }
                    // Any one test is enough. The icon test needs a wanted icon, and the name test
                    // is skipped when the wanted header equals the id (untranslated). Example:
                    // wanting "plank:2" with four "plank:1" in the bag matches on the base "plank"
                    // and adds ("plank:1", 4).
                    bool alike = (!string.IsNullOrEmpty(wantIcon) && d.iconId == wantIcon)
                                 || (!string.IsNullOrEmpty(wantName) && wantName != id && header == wantName)
                                 || System.Text.RegularExpressions.Regex.Replace(it.id, @":\d+$", "") == wantBase;
                    if (!alike) return;
                    int c;
                    seen.TryGetValue(it.id, out c);
                    seen[it.id] = c + it.Count;
                };
                // The backpack and one level of bags inside it are searched; the storage scan goes
                // deeper.
                foreach (var item in bag.Inventory)
                {
                    look(item);
                    if (item != null && item.IsBag)
                        foreach (var inner in item.Inventory) look(inner);
                }
                // Entries come out in dictionary order, not sorted by count.
                foreach (var kv in seen) res.Add(kv);
            }
            catch { }
            return res;
        }

        public static int HaveCount(string id, bool isGroup)
        {
            // Backpack only, unless the plugin exists and its chests setting is on; then every
            // placed container is added.
            int have = BackpackCount(id, isGroup);
            var plugin = Plugin.Instance;
            if (plugin != null && plugin.ChestsCountAsHave.Value) have += StorageCount(id, isGroup);
            return have;
        }

        public static string HaveBreakdown(string id, bool isGroup)
        {
            var plugin = Plugin.Instance;
            // Null when the chests setting is off or the plugin is missing, and when nothing of
            // the item is stored anywhere.
            if (plugin == null || !plugin.ChestsCountAsHave.Value) return null;
            int inBag = BackpackCount(id, isGroup);
            var zones = StorageByZone(id, isGroup);
            if (zones.Count == 0) return null;
            // Only the current zone's stored amount is shown; containers in other zones are left
            // out of this text. Example: 2 in the bag, 5 stored here and 3 elsewhere give the
            // InBag text with 2 and the InHere text with 5, joined by " · ".
            var here = CurrentZoneId();
            int inHere = 0;
            // An empty zone id (outside a zone or on failure) leaves the here count at 0.
            if (here.Length > 0)
                foreach (var z in zones) if (z.Key == here) inHere += z.Value;
            var parts = new System.Collections.Generic.List<string>();
            parts.Add(L10n.F("InBag", inBag));
            parts.Add(L10n.F("InHere", inHere));
            return string.Join(" · ", parts.ToArray());
        }

        public static int StorageCount(string id, bool isGroup)
        {
            // Sums the per-zone totals, which come from a snapshot up to 2 seconds old.
            int total = 0;
            foreach (var z in StorageByZone(id, isGroup)) total += z.Value;
            return total;
        }

        // Stored amounts per zone, largest first.
        public static System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, int>> StorageByZone(string id, bool isGroup)
        {
            // The snapshot maps item id to zone id to count. A group merges its members per zone.
            // Example: member A with 4 in "z1" and member B with 1 in "z1" and 6 in "z2" give
            // [(z2, 6), (z1, 5)]. Zones without an id use the key "".
            var stored = StoredSnapshot();
            var zones = new System.Collections.Generic.Dictionary<string, int>();
            System.Action<string> add = itemId =>
            {
                System.Collections.Generic.Dictionary<string, int> byZone;
                if (itemId == null || !stored.TryGetValue(itemId, out byZone)) return;
                foreach (var kv in byZone)
                {
                    int c;
                    zones[kv.Key] = (zones.TryGetValue(kv.Key, out c) ? c : 0) + kv.Value;
                }
            };
            if (!isGroup) add(id);
            else
                foreach (var d in GroupDefs(id))
                    if (d != null) add(d.id);
            return zones.OrderByDescending(kv => kv.Value).ToList();
        }

        /// <summary>
        /// Localizes "wz_" plus the zone id, falling back to the raw id; an empty id is shown as
        /// the localized "Elsewhere".
        /// </summary>
        public static string ZoneName(string zoneId)
        {
            if (string.IsNullOrEmpty(zoneId)) return L10n.T("Elsewhere");
            return L("wz_" + zoneId) ?? zoneId;
        }

        /// <summary>
        /// Gives "" rather than null when there is no zone or reading fails, so callers can test
        /// Length.
        /// </summary>
        public static string CurrentZoneId()
        {
            try
            {
                var zone = MainGame.PlayerData.CurrentWorldZoneData;
                return zone == null ? "" : (zone.id ?? "");
            }
            catch { return ""; }
        }

        // "+5 Here, +3 <zone> …": the current zone first, then at most maxZones entries.
        public static string StorageText(string id, bool isGroup, int maxZones)
        {
            // The list is freshly built by StorageByZone, so reordering it here leaves the
            // snapshot untouched.
            var zones = StorageByZone(id, isGroup);
            if (zones.Count == 0) return null;
            var here = CurrentZoneId();
            if (here.Length > 0)
            {
                // A move happens only when the current zone is present and not already first.
                int i = zones.FindIndex(z => z.Key == here);
                if (i > 0)
                {
                    var first = zones[i];
                    zones.RemoveAt(i);
                    zones.Insert(0, first);
                }
            }
            // Example: zones [(z2, 6), (z1, 5)] with here = z1 and maxZones 1 become [(z1, 5),
            // (z2, 6)] and give "+5 " plus the localized "Here", then " …" because two zones
            // exceed the limit of one.
            var parts = zones.Take(maxZones)
                .Select(z => "+" + z.Value + " " + (here.Length > 0 && z.Key == here ? L10n.T("Here") : ZoneName(z.Key)))
                .ToList();
            var text = string.Join(", ", parts.ToArray());
            if (zones.Count > maxZones) text += " …";
            return text;
        }

        // ---------------------------------------------------------------- storage
        // Every container the player has placed, read from the save's own world data.
        private static System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, int>> _stored;
        /// <summary>
        /// The age is measured in unscaled time, so the 2-second window still runs while game time
        /// is paused or scaled.
        /// </summary>
        private static float _storedAt = -100f;

        private static System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, int>> StoredSnapshot()
        {
            // Within 2 seconds of the last scan the previous map is reused, so many panels asking
            // in one frame trigger a single scan.
            if (_stored != null && UnityEngine.Time.unscaledTime - _storedAt < 2f) return _stored;
            var map = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, int>>();
            try
            {
                var done = new System.Collections.Generic.HashSet<WgoData>();
                // Walks every scene's world zones marked as containers and the inventories placed
                // in them.
                foreach (var sd in MainGame.Instance.GameSave.worldData.gameSceneDataList)
                {
                    if (sd == null || sd.worldZones == null) continue;
                    foreach (var zone in sd.worldZones)
                    {
                        if (zone == null || !zone.IsContainer) continue;
                        var placed = zone.MultiInventoryWgoDatas;
                        if (placed == null) continue;
                        var zoneId = zone.id ?? "";
                        // Iterates a copy of the placed list, so a change to that list during the
                        // walk cannot break the enumeration.
                        foreach (var w in placed.ToArray())
                        {
                            // Skips listed non-storage objects and any object already counted; the
                            // done set means an object listed under several zones is counted once,
                            // in the first zone met.
                            if (w == null || string.IsNullOrEmpty(w.id) || NotStorage.Contains(w.id) ||
                                !done.Add(w)) continue;
                            // A container that only refers to another one's inventory is
                            // counted there.
                            WGODef wdef = null;
                            try { wdef = w.Definition; } catch { }
                            if (wdef == null) continue;
                            try { if (wdef.hasRefToOtherWgoInventory) continue; } catch { }
                            Inventory inv = null;
                            try { inv = w.Inventory; } catch { }
                            if (inv == null || inv.Data == null) continue;
                            AddStored(inv.Data.Inventory, map, zoneId, 0);
                        }
                    }
                }
            }
            catch (Exception e) { Plugin.LogThrottled("Storage scan failed: " + e.Message); }
            // A scan that fails partway still stores its partial map and timestamp, so callers see
            // partial counts for up to 2 seconds.
            _stored = map;
            _storedAt = UnityEngine.Time.unscaledTime;
            return map;
        }

        // Walk an inventory and the bags inside it, a few levels deep.
        private static void AddStored(System.Collections.Generic.List<Item> items,
                                      System.Collections.Generic.Dictionary<string,
                                          System.Collections.Generic.Dictionary<string, int>> map,
                                      string zone, int depth)
        {
            // Adds each item's count under map[item id][zone]. Items with no definition id or a
            // count of 0 add nothing, but bags are still opened.
            if (items == null) return;
            foreach (var it in items)
            {
                if (it == null || it.IsEmpty) continue;
                string id = null;
                try { id = it.Definition != null ? it.Definition.id : null; } catch { }
                if (!string.IsNullOrEmpty(id) && it.Count > 0)
                {
                    System.Collections.Generic.Dictionary<string, int> zones;
                    if (!map.TryGetValue(id, out zones)) map[id] = zones = new System.Collections.Generic.Dictionary<string, int>();
                    int c;
                    zones[zone] = (zones.TryGetValue(zone, out c) ? c : 0) + it.Count;
                }
                // Bags are opened while depth is below 3, so the top inventory and up to three
                // nested bag levels are counted; a failure inside one bag is swallowed and its
                // siblings are still walked.
                if (depth < 3 && it.IsBag)
                {
                    try { AddStored(it.Inventory, map, zone, depth + 1); } catch { }
                }
            }
        }

        // ------------------------------------------------------------------ tasks

        // The count is the need's own value for the given object; equal ids are merged.
        public static System.Collections.Generic.List<Need> ToNeeds(System.Collections.Generic.IEnumerable<NeedItemData> needs, WgoData wgo)
        {
            // A null sequence gives an empty list.
            var list = new System.Collections.Generic.List<Need>();
            if (needs == null) return list;
            foreach (var n in needs)
            {
                if (n == null) continue;
                bool empty = false; try { empty = n.IsEmpty; } catch { }
                if (empty || string.IsNullOrEmpty(n.id)) continue;
                int c = 0;
                // The count is evaluated for the given object first; if that throws, the raw count
                // expression is evaluated; needs that come out at 0 or less are dropped.
                try { c = n.GetCount(wgo); }
                catch { try { c = n.count != null ? n.count.EvaluateInt() : 0; } catch { c = 0; } }
                if (c <= 0) continue;
                bool group = false; try { group = n.IsGroup; } catch { }
                // A repeated id adds its count to the first entry and keeps that entry's group
                // flag. Example: [log 2, log 3, stone 0] gives [log 5].
                var existing = list.FirstOrDefault(x => x.Id == n.id);
                if (existing != null) existing.Count += c;
                else list.Add(new Need { Id = n.id, Count = c, IsGroup = group });
            }
            return list;
        }

        // ---- Town-building recipes ----
        // A fingerprint of a town building's current recipe, so a stale capture of its needs
        // can be corrected rather than trusted.
        private static string TownRecipeKey(string defId, out System.Collections.Generic.List<Need> needs)
        {
            // Builds the needs from the def's needItems, evaluated without an object; both key and
            // needs are null when the def is missing or reading fails.
            needs = null;
            if (string.IsNullOrEmpty(defId)) return null;
            try
            {
                var def = GameBalance.Me.GetDataOrNull<TownBuildingDef>(defId);
                if (def == null) return null;
                needs = ToNeeds(def.needItems, null);
                return NeedsKey(needs);
            }
            catch { needs = null; return null; }
        }

        /// <summary>
        /// A canonical form that ignores list order: valid needs become "id:count:groupflag",
        /// sorted ordinally and joined with commas. Example: [stone 3, log 2 as group] gives
        /// "log:2:1,stone:3:0". Null or empty input gives ""; repeated ids are not merged.
        /// </summary>
        internal static string NeedsKey(System.Collections.Generic.IEnumerable<Need> needs)
        {
            if (needs == null) return "";
            return string.Join(",", needs.Where(n => n != null && !string.IsNullOrEmpty(n.Id) && n.Count > 0)
                .Select(n => n.Id + ":" + n.Count + ":" + (n.IsGroup ? 1 : 0))
                .OrderBy(s => s, StringComparer.Ordinal).ToArray());
        }

        /// <summary>
        /// Only town tasks have a key; DefId is preferred and Id is the fallback.
        /// </summary>
        internal static string TownRecipeKey(TaskEntry t)
        {
            if (t == null || t.Kind != "town") return null;
            System.Collections.Generic.List<Need> needs;
            return TownRecipeKey(string.IsNullOrEmpty(t.DefId) ? t.Id : t.DefId, out needs);
        }

        // Re-derive each tracked town task's ingredients from the game's CURRENT recipe.
        internal static int RefreshTownNeeds(ShoppingList list)
        {
            // Returns how many tasks had their needs replaced; tasks that are not town tasks, are
            // null, or whose def is gone or has no needs are left alone.
            int changed = 0;
            if (list == null || list.Tasks == null) return 0;
            foreach (var t in list.Tasks)
            {
                if (t == null || t.Kind != "town") continue;
                try
                {
                    System.Collections.Generic.List<Need> fresh;
                    var key = TownRecipeKey(string.IsNullOrEmpty(t.DefId) ? t.Id : t.DefId, out fresh);
                    if (key == null || fresh == null || fresh.Count == 0) continue;
                    // With a stored fingerprint the task is stale when the recipe changed since it
                    // was recorded; without one, its needs are compared with the current recipe
                    // directly.
                    bool stale = t.Recipe != null ? t.Recipe != key : NeedsKey(t.Needs) != key;
                    // The fingerprint is refreshed on every pass, even when the needs are kept.
                    t.Recipe = key;
                    if (!stale) continue;
                    var before = NeedsKey(t.Needs);
                    t.Needs = fresh;
                    changed++;
                    Plugin.Log.LogInfo("Town task " + t.Key + ": ingredients rebuilt from the game's current recipe (was " +
                                       before + ", now " + key + ")");
                }
                catch (Exception e) { Plugin.LogThrottled("Town task recipe: " + e.Message); }
            }
            return changed;
        }

        /// <summary>
        /// Reads a field named "data" through Harmony's Traverse reflection; null when the field is
        /// missing or reading fails. The TaskFrom… builders all start here.
        /// </summary>
        public static object WidgetData(object widget)
        {
            try { return Traverse.Create(widget).Field("data").GetValue(); }
            catch { return null; }
        }

        /// <summary>
        /// A build task is keyed by the world object id, taken from the build data or else the
        /// definition's wgoId; without one there is no task.
        /// </summary>
        public static TaskEntry TaskFromBuildWidget(UIBuildingWidget w)
        {
            var data = WidgetData(w) as UIBuildingWidgetData;
            if (data == null || data.BuildData == null) return null;
            var def = data.BuildData.Definition;
            var wgoId = data.BuildData.WgoId;
            if (string.IsNullOrEmpty(wgoId) && def != null) wgoId = def.wgoId;
            if (string.IsNullOrEmpty(wgoId)) return null;
            System.Collections.Generic.List<NeedItemData> needs = null;
            // The widget's current needs win; the definition's needItems are used when those are
            // missing or empty.
            try { needs = data.GetCurrentNeedItems(); } catch { }
            if (needs == null || needs.Count == 0) { if (def != null) needs = def.needItems; }
            string name = null, icon = null;
            try { name = def != null ? def.GetHeader() : null; } catch { }
            // Name order: definition header, localized object id, raw object id.
            if (string.IsNullOrEmpty(name)) name = L(wgoId) ?? wgoId;
            try { icon = def != null ? def.BuildResultIcon : null; } catch { }
            return new TaskEntry { Kind = "build", Id = wgoId, DefId = def != null ? def.id : null, Name = name, IconId = icon, Needs = ToNeeds(needs, null) };
        }

        public static TaskEntry TaskFromTownBuildingWidget(object w)
        {
            // A town task uses the definition id as both Id and DefId, which is what TownRecipeKey
            // and RefreshTownNeeds read.
            var data = WidgetData(w) as UITownBuildingWidgetData;
            if (data == null) return null;
            var def = data.TownBuildingDef;
            if (def == null || string.IsNullOrEmpty(def.id)) return null;
            // The widget's cells carry the recipe as shown; TownBuildingDef.needItems is only
            // the fallback.
            System.Collections.Generic.List<NeedItemData> items = null;
            try
            {
                var cells = data.CraftItemCellsData;
                if (cells != null && cells.Count > 0)
                {
                    items = new System.Collections.Generic.List<NeedItemData>();
                    foreach (var c in cells)
                        if (c != null && c.currentItem != null) items.Add(c.currentItem);
                }
            }
            catch { }
            // Cells without a current item are skipped, and when no cell gives one the
            // definition's needs are used.
            if (items == null || items.Count == 0) items = def.needItems;
            string name = null, icon = null;
            try { name = def.GetHeader(); } catch { }
            // Name order: definition header, the widget data's name, localized id, raw id; the
            // icon falls back from the build result icon to the definition icon.
            if (string.IsNullOrEmpty(name)) { try { name = data.Name; } catch { } }
            if (string.IsNullOrEmpty(name)) name = L(def.id) ?? def.id;
            try { icon = def.BuildResultIcon; } catch { }
            if (string.IsNullOrEmpty(icon)) { try { icon = def.iconId; } catch { } }
            return new TaskEntry { Kind = "town", Id = def.id, DefId = def.id, Name = name, IconId = icon, Needs = ToNeeds(items, null) };
        }

        // A linked entity can be a craft, a building site or a town building; each becomes
        // a task of its own kind.
        public static TaskEntry TaskFromLinkedEntity(object widget)
        {
            // The "WidgetData" property is tried first and the "data" field second. A craft wins
            // over a building, which wins over a town building; none gives null.
            LinkedEntityWidgetData ld = null;
            try { ld = Traverse.Create(widget).Property("WidgetData").GetValue() as LinkedEntityWidgetData; }
            catch { }
            if (ld == null) ld = WidgetData(widget) as LinkedEntityWidgetData;
            if (ld == null) return null;
            if (ld.CraftDef != null) return TaskFromCraft(ld.CraftDef, null);
            var b = ld.BuildingDef;
            if (b != null && !string.IsNullOrEmpty(b.wgoId))
            {
                string name = null, icon = null;
                try { name = b.GetHeader(); } catch { }
                if (string.IsNullOrEmpty(name)) name = L(b.wgoId) ?? b.wgoId;
                try { icon = b.BuildResultIcon; } catch { }
                return new TaskEntry { Kind = "build", Id = b.wgoId, DefId = b.id, Name = name,
                                       IconId = icon, Needs = ToNeeds(b.needItems, null) };
            }
            var t = ld.TownBuildingDef;
            if (t != null && !string.IsNullOrEmpty(t.id))
            {
                string name = null, icon = null;
                try { name = t.GetHeader(); } catch { }
                if (string.IsNullOrEmpty(name)) name = L(t.id) ?? t.id;
                try { icon = t.BuildResultIcon; } catch { }
                if (string.IsNullOrEmpty(icon)) { try { icon = t.iconId; } catch { } }
                return new TaskEntry { Kind = "town", Id = t.id, DefId = t.id, Name = name,
                                       IconId = icon, Needs = ToNeeds(t.needItems, null) };
            }
            return null;
        }

        /// <summary>
        /// Null without a craft or craft id. The craft id is the task id and DefId is left unset.
        /// </summary>
        public static TaskEntry TaskFromCraft(CraftDef craft, WgoData wgo)
        {
            if (craft == null || string.IsNullOrEmpty(craft.id)) return null;
            string name = null, icon = null;
            try
            {
                // Name order: the resulting item's header, then CraftName when that header is raw
                // or missing, then the prettified craft id.
                var res = craft.TryGetResultingItemDef(true);
                if (res != null) name = res.GetHeader();
            }
            catch { }
            if (IsRaw(name, craft.id)) name = CraftName(craft.id);
            if (string.IsNullOrEmpty(name)) name = Pretty(craft.id);
            // The icon is asked for the given object first, then taken from the resulting item;
            // needs are evaluated against the same object, so counts can depend on the machine.
            try { icon = craft.GetCraftResultIcon(wgo); } catch { }
            if (string.IsNullOrEmpty(icon))
            {
                try { var res = craft.TryGetResultingItemDef(true); if (res != null) icon = res.iconId; }
                catch { }
            }
            return new TaskEntry { Kind = "craft", Id = craft.id, Name = name, IconId = icon,
                Needs = ToNeeds(craft.needItems, wgo) };
        }

        public static TaskEntry TaskFromPreviewCell(UICraftPreviewItemCell cell)
        {
            var data = WidgetData(cell) as UICraftPreviewItemCellData;
            if (data == null) return null;
            // Unknown recipes and tab headers give no task; if that check itself throws, the cell
            // is used anyway.
            try { if (data.IsUnknown || data.IsTab) return null; } catch { }
            return TaskFromCraft(data.CraftDef, data.WgoData);
        }

        public static TaskEntry TaskFromCraftWidget(object widget)
        {
            var data = WidgetData(widget) as UIBaseCraftWidgetData;
            if (data == null) return null;
            var t = TaskFromCraft(data.CraftDefinition, data.WgoData);
            if (t != null)
            {
                try
                {
                    // Include everything the widget currently asks for, not just the standing recipe.
                    var needs = data.GetCurrentNeedItems();
                    // When the widget reports no current needs, the recipe's needs from
                    // TaskFromCraft are kept.
                    if (needs != null && needs.Count > 0) t.Needs = ToNeeds(needs, data.WgoData);
                }
                catch { }
            }
            return t;
        }

        public static TaskEntry TaskFromSelectionWindow(object window)
        {
            var data = WidgetData(window) as UIBaseCraftSelectionWindowData;
            if (data == null) return null;
            var t = TaskFromCraft(data.CraftDefinition, data.WgoData);
            if (t == null) return null;
            try
            {
                // Same override as the craft widget, read from the window's CurrentNeedItems
                // property.
                var needs = data.CurrentNeedItems;
                if (needs != null && needs.Count > 0) t.Needs = ToNeeds(needs, data.WgoData);
            }
            catch { }
            return t;
        }

        public static object OpenCraftSelectionWindow()
        {
            try
            {
                // Returns the first selection window that is active and enabled, or null when none
                // is found or the search fails.
                foreach (var w in UnityEngine.Object.FindObjectsOfType<UIBaseCraftSelectionWindow>())
                    if (w != null && w.isActiveAndEnabled) return w;
            }
            catch { }
            return null;
        }

        // What a repair is made from: the machines it is crafted in. A craft repair may also
        // replace the machine with another world object (replaceWgoId).
        public static System.Collections.Generic.List<string> RepairSources(string kind, string id, out string replacement)
        {
            // Town repairs are "repair_" town buildings; craft repairs are crafts whose id
            // contains "repair" or "blockage". Other kinds, ids or missing data give null. The
            // returned list is a new copy of craftsIn.
            replacement = null;
            if (string.IsNullOrEmpty(id)) return null;
            try
            {
                if (kind == "town" && id.StartsWith("repair_"))
                {
                    var tb = GameBalance.Me.GetDataOrNull<TownBuildingDef>(id);
                    return tb != null && tb.craftsIn != null && tb.craftsIn.Count > 0
                        ? new System.Collections.Generic.List<string>(tb.craftsIn) : null;
                }
                if (kind == "craft" && (id.Contains("repair") || id.Contains("blockage")))
                {
                    var c = GameBalance.Me.GetDataOrNull<CraftDef>(id);
                    if (c == null || c.craftsIn == null || c.craftsIn.Count == 0) return null;
                    // The replacement is reported only when replaceWgoId is non-empty and not "0".
                    if (!string.IsNullOrEmpty(c.replaceWgoId) && c.replaceWgoId != "0") replacement = c.replaceWgoId;
                    return new System.Collections.Generic.List<string>(c.craftsIn);
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// One row of the town list, possibly standing for several building definitions that were
        /// merged into it.
        /// </summary>
        public sealed class TownRepair
        {
            public string Name;
            public string Icon;
            public bool Shop;                       // not a "repair_" building
            public System.Collections.Generic.List<Need> Needs;
            public System.Collections.Generic.List<string> Ids =
                new System.Collections.Generic.List<string>();  // every building id it stands for
        }

        /// <summary>
        /// Rows are reused for 3 seconds of unscaled time unless a rebuild is forced.
        /// </summary>
        private static List<TownRepair> _townRepairs;
        private static float _townRepairsAt = -10f;

        public static List<TownRepair> TownRepairs(bool fresh = false)
        {
            // With fresh set the cache is bypassed. The timestamp is set before the scan, so a
            // scan that fails still caches its partial rows for 3 seconds.
            if (!fresh && _townRepairs != null && UnityEngine.Time.unscaledTime - _townRepairsAt < 3f) return _townRepairs;
            _townRepairsAt = UnityEngine.Time.unscaledTime;
            var res = new List<TownRepair>();
            var built = new System.Collections.Generic.HashSet<string>();
            try
            {
                var gb = GameBalance.Me;

                // Every world object that some town building is crafted in.
                var broken = new System.Collections.Generic.HashSet<string>();
                // Every world object id that appears in any town building's craftsIn list.
                foreach (var tb in gb.townBuildingDefs)
                {
                    if (tb == null || tb.craftsIn == null) continue;
                    foreach (var b in tb.craftsIn) if (b != null) broken.Add(b);
                }

                // Which of those stand in the world, which town buildings are built, and the
                // next level of each built one.
                var present = new System.Collections.Generic.HashSet<string>();
                var frontier = new System.Collections.Generic.List<TownBuildingDef>();
                foreach (var sd in MainGame.Instance.GameSave.worldData.gameSceneDataList)
                {
                    if (sd == null || sd.wgoDataList == null) continue;
                    foreach (var wgo in sd.wgoDataList)
                    {
                        if (wgo == null) continue;
                        // Marks which of those objects actually stand in the saved world.
                        if (wgo.id != null && broken.Contains(wgo.id)) present.Add(wgo.id);
                        TownBuildingDef wd = null;
                        try
                        {
                            var c = wgo.TownBuildingWgoComponent;
                            // A world object carrying a town building component records its
                            // definition as built, and that definition's next level (lvlUpId)
                            // joins the frontier once.
                            wd = c != null && !string.IsNullOrEmpty(c.TownBuildingId) ? c.TownBuildingDef : null;
                        }
                        catch { }
                        if (wd != null && wd.id != null)
                        {
                            built.Add(wd.id);
                            if (!string.IsNullOrEmpty(wd.lvlUpId))
                            {
                                var nx = gb.GetDataOrNull<TownBuildingDef>(wd.lvlUpId);
                                if (nx != null && !frontier.Contains(nx)) frontier.Add(nx);
                            }
                        }
                    }
                }

                var know = MainGame.Instance.GameSave.knowledgeSystem;

                foreach (var tb in gb.townBuildingDefs)
                {
                    // A definition qualifies only when one of its craftsIn objects stands in the
                    // world, it is not locked, and, when it needs unlocking, it is unlocked.
                    if (tb == null || tb.id == null || tb.craftsIn == null || !tb.craftsIn.Any(present.Contains)) continue;
                    if (know != null && know.lockedTownBuildings != null && know.lockedTownBuildings.Contains(tb.id)) continue;
                    if (tb.isNeedsUnlock && (know == null || know.unlockedTownBuildings == null || !know.unlockedTownBuildings.Contains(tb.id))) continue;

                    bool shop = !tb.id.StartsWith("repair_");
                    int type = 0;
                    // The building type is read as an integer; if conversion fails it stays 0, so
                    // a "repair_" building is then left out.
                    try { type = Convert.ToInt32(tb.townBuildingType); } catch { }
                    // Definitions without the "repair_" prefix always become shop rows; "repair_"
                    // ones only when their type is 1.
                    if (shop || type == 1) AddTownRow(res, tb, shop);
                }

                // Next levels of built buildings that are not built yet are added as shop rows;
                // the lock and unlock checks above are not applied to them.
                foreach (var tb in frontier.Where(u => !built.Contains(u.id))) AddTownRow(res, tb, true);
            }
            catch (Exception e) { Plugin.LogThrottled("Town repairs: " + e.Message); }
            // Stored even after a failure, so BuiltTownIds and the rows reflect whatever was
            // collected.
            _townRepairs = res; BuiltTownIds = built;
            return res;
        }

        private static void AddTownRow(List<TownRepair> res, TownBuildingDef tb, bool shop)
        {
            string name = null;
            try { name = tb.GetHeader(); } catch { }
            // Name order: header, localized id when the header is raw, then the prettified id.
            if (IsRaw(name, tb.id)) name = L(tb.id);
            if (string.IsNullOrEmpty(name)) name = Pretty(tb.id);

            // Shop rows merge only with a row already holding this same id, while repair rows
            // merge by display name. Example: "repair_a" and "repair_b" both named "Bridge" give
            // one row with Ids [repair_a, repair_b] that keeps the first one's icon and needs.
            var item = res.FirstOrDefault(r => r.Shop == shop && (shop ? r.Ids.Contains(tb.id) : r.Name == name));
            if (item != null) { if (!item.Ids.Contains(tb.id)) item.Ids.Add(tb.id); return; }

            string icon = null;
            try { icon = tb.BuildResultIcon; } catch { }
            if (string.IsNullOrEmpty(icon)) { try { icon = tb.iconId; } catch { } }

            item = new TownRepair { Name = name, Icon = icon, Shop = shop, Needs = ToNeeds(tb.needItems, null) };
            item.Ids.Add(tb.id);
            res.Add(item);
        }

        // A task for one building id of a town row, with its own copy of the row's needs.
        public static TaskEntry TaskFromTownRepair(TownRepair r, string id)
        {
            // The needs are copied, so editing the task leaves the cached row's list unchanged.
            if (r == null || id == null) return null;
            return new TaskEntry
            {
                Kind = "town",
                Id = id,
                DefId = id,
                Name = r.Name,
                IconId = r.Icon,
                Needs = r.Needs.Select(n => new Need { Id = n.Id, Count = n.Count, IsGroup = n.IsGroup }).ToList(),
            };
        }

        public static bool IsRepair(string kind, string id)
        {
            string rep;
            // Any non-null source list counts as a repair; the replacement is ignored.
            return RepairSources(kind, id, out rep) != null;
        }

        // The game's day count since the start, or 0 outside a game.
        public static int GameDay()
        {
            // Reads the day from the save's environment data; 0 when there is no game or reading
            // fails.
            try { return MainGame.Instance.GameSave.environmentData.day; }
            catch { return 0; }
        }

        // The game day a repair site was first seen gone from the world, kept for the session;
        // asked only while none of a repair's sites stands.
        private static readonly Dictionary<string, int> _siteLost = new Dictionary<string, int>();
        public static int SiteLostDay(string wgoId)
        {
            int day;
            // The first call stores today and later calls return that stored day. Example: first
            // asked on day 12 and again on day 15, both give 12. ResetCaches does not clear this
            // map.
            if (!_siteLost.TryGetValue(wgoId, out day)) _siteLost[wgoId] = day = GameDay();
            return day;
        }

        // Ids of every world object in the current game.
        public static System.Collections.Generic.HashSet<string> WorldWgoIds()
        {
            var set = new System.Collections.Generic.HashSet<string>();
            try
            {
                // Reads every scene's saved object list, not the live scene, skipping entries with
                // empty ids.
                foreach (var sd in MainGame.Instance.GameSave.worldData.gameSceneDataList)
                {
                    if (sd == null || sd.wgoDataList == null) continue;
                    foreach (var wgo in sd.wgoDataList)
                        if (wgo != null && !string.IsNullOrEmpty(wgo.id)) set.Add(wgo.id);
                }
            }
            catch (Exception e) { Plugin.Log.LogWarning("World scan failed: " + e.Message); }
            // A failing scan is logged as a warning and whatever was collected before the failure
            // is returned.
            return set;
        }

        // ------------------------------------------------------ quests ----------
        public static object OpenQuestWindow()
        {
            try
            {
                // First active and enabled quest window, or null.
                foreach (var w in UnityEngine.Object.FindObjectsOfType<UIQuestInfoWindow>())
                    if (w != null && w.isActiveAndEnabled) return w;
            }
            catch { }
            return null;
        }

        public static TaskEntry TaskFromQuestWindow(object window, UnityEngine.GameObject focus = null)
        {
            // Null when the window has no quest data. A quest is chosen in order: the focused
            // object's row, the row under the mouse, the first visible row neither finished nor
            // already tracked, then the window's own quest.
            var data = WidgetData(window) as UIQuestInfoWindowData;
            if (data == null) return null;
            QuestData qd = null;
            try
            {
                var comp = window as UnityEngine.Component;
                var visible = new List<QuestInfoElement>();
                // Only rows that are active in the hierarchy and carry quest data take part.
                if (comp != null)
                    foreach (var q in comp.GetComponentsInChildren<QuestInfoElement>(false))
                        if (q != null && q.gameObject.activeInHierarchy && q.QuestData != null) visible.Add(q);

                // The quest row of the focused object first, then the row under the pointer.
                {
                    if (focus != null)
                    {
                        var f = focus.GetComponentInParent<QuestInfoElement>();
                        // The focused row counts only if it is one of the visible rows.
                        if (f != null && visible.Contains(f)) qd = f.QuestData;
                    }
                    if (qd == null)
                    {
                        var cam = CanvasCamera(comp);
                        foreach (var q in visible)
                        {
                            // The screen-point test needs the canvas camera; see CanvasCamera.
                            if (RectTransformUtility.RectangleContainsScreenPoint(
                                    (RectTransform)q.transform, Input.mousePosition, cam))
                            { qd = q.QuestData; break; }
                        }
                    }
                }
                // Nothing under the pointer: take the first unfinished visible quest that is not
                // tracked yet, and the window's own quest last.
                if (qd == null)
                    foreach (var q in visible)
                    {
                        var cand = q.QuestData;
                        QuestViewStatus vs;
                        // A row whose status cannot be read is skipped rather than chosen.
                        try { vs = cand.ViewStatus; } catch { continue; }
                        if (vs == QuestViewStatus.Finished) continue;
                        if (Plugin.Instance != null && Plugin.Instance.HasTask("quest", cand.id)) continue;
                        qd = cand; break;
                    }
            }
            catch (Exception e) { Plugin.LogThrottled("Quest window blocks: " + e.Message); }
            // After a failure anywhere above, the window's own quest is still used.
            return TaskFromQuest(qd ?? data.QuestData);
        }

        private static UnityEngine.Camera CanvasCamera(UnityEngine.Component c)
        {
            try
            {
                // Screen-space overlay canvases take a null camera in screen-point tests; other
                // render modes use the root canvas's world camera.
                var canvas = c != null ? c.GetComponentInParent<UnityEngine.Canvas>() : null;
                var root = canvas != null ? canvas.rootCanvas : null;
                return root != null && root.renderMode != RenderMode.ScreenSpaceOverlay ? root.worldCamera : null;
            }
            catch { return null; }
        }

        public static TaskEntry TaskFromQuestTreeWidget(object widget)
        {
            var data = WidgetData(widget) as QuestTreeElementWidgetData;
            // Null when the widget has no quest tree data.
            return data != null ? TaskFromQuest(data.questData) : null;
        }

        // Say WHY a quest is being refused instead of tracking a name with no needs.
        public static string QuestRefusal(QuestData qd)
        {
            // Returns a reason text, or null when the quest may be tracked; null also when its
            // status cannot be read.
            if (qd == null) return "no quest";
            QuestViewStatus vs;
            try { vs = qd.ViewStatus; }
            catch { return null; }
            // Unknown and hidden quests share one reason.
            if (vs == QuestViewStatus.Unknown || vs == QuestViewStatus.Hidden) return "not revealed yet";
            if (vs == QuestViewStatus.Finished) return "already completed";
            return null;
        }

        public static TaskEntry TaskFromQuest(QuestData qd)
        {
            // Null without an id or a definition.
            if (qd == null || string.IsNullOrEmpty(qd.id)) return null;
            QuestDef def = null;
            try { def = qd.Definition; } catch { }
            if (def == null) return null;
            var needs = new System.Collections.Generic.List<Need>();
            // A failing requirement read is logged and the quest is still tracked with no needs.
            try { needs = QuestNeeds(def); }
            catch (Exception e) { Plugin.Log.LogWarning("Quest requirements (" + qd.id + "): " + e.Message); }
            var name = QuestName(qd.id);
            string icon = null;
            // The definition's icon, or QuestIcon when it is empty or cannot be read.
            try { icon = !string.IsNullOrEmpty(def.iconId) ? def.iconId : QuestIcon; }
            catch { icon = QuestIcon; }
            return new TaskEntry { Kind = "quest", Id = qd.id, Name = name, IconId = icon, Needs = needs };
        }

        private static string QuestName(string questId)
        {
            // Own title first. When there is none, the first sibling with a title lends it and the
            // name is marked as varying; a sibling with the same title or with no title also marks
            // it as varying.
            var direct = QuestTitle(questId);
            // Sibling quests can share one title; then the quest's needed items are added to
            // its name to tell them apart.
            QuestDef def = null;
            try
            {
                def = System.Linq.Enumerable.FirstOrDefault(GameBalance.Me.questDefs, q => q != null && q.id == questId);
            }
            catch { }
            bool varies = false;
            try
            {
                if (def != null && def.brotherIds != null)
                    foreach (var bro in def.brotherIds)
                    {
                        if (string.IsNullOrEmpty(bro) || bro == questId) continue;
                        var bt = QuestTitle(bro);
                        if (direct == null) { if (bt != null) { direct = bt; varies = true; } }
                        else if (bt == null || bt == direct) varies = true;
                    }
            }
            catch { }
            // With no title from the quest or any sibling, the prettified id is used.
            if (direct == null) return Pretty(questId);
            if (!varies) return direct;

            string[] itemNames = null;
            try
            {
                // Distinct item names of the quest's needs are appended. Example: siblings both
                // titled "Delivery", this one needing logs, gives "Delivery (Log)"; with no needs
                // the plain title stays.
                itemNames = QuestNeeds(def).Select(n => ItemName(n.Id, false)).Distinct()
                    .Where(s => !string.IsNullOrEmpty(s)).ToArray();
            }
            catch { }
            if (itemNames == null || itemNames.Length == 0) return direct;
            return direct + " (" + string.Join(", ", itemNames) + ")";
        }

        // The quest's own text, or its "quest_open_" text when that is missing.
        private static string QuestTitle(string questId)
        {
            // Both lookups are judged against the quest id with IsRaw; null when neither gives
            // real text.
            var raw = L(questId);
            if (!IsRaw(raw, questId)) return raw;
            var open = L("quest_open_" + questId);
            return IsRaw(open, questId) ? null : open;
        }

        // Items a quest needs in order to finish, from its finish check's item requirements.
        private static System.Collections.Generic.List<Need> QuestNeeds(QuestDef def)
        {
            // Empty for a missing definition or finish check.
            var res = new System.Collections.Generic.List<Need>();
            var fc = def != null ? def.finishCheck : null;
            if (fc == null || fc.phraseReqs == null) return res;
            foreach (var req in fc.phraseReqs)
            {
                // Only item requirements with an id and a positive count are kept; the same item
                // met twice adds up, and needs are never group needs.
                if (req == null || req.entity != QuestPhraseRequirement.Entity.item) continue;
                var ic = req.itemCount;
                if (ic == null || string.IsNullOrEmpty(ic.itemId) || ic.count <= 0) continue;
                var ex = res.FirstOrDefault(n => n.Id == ic.itemId);
                if (ex != null) ex.Count += ic.count; else res.Add(new Need { Id = ic.itemId, Count = ic.count });
            }
            return res;
        }

        // ------------------------------------------------------- dialogue answers -----
        // Answers can lock on items or cost items; both lists become the task's needs.
        public static TaskEntry TaskFromAnswer(object option)
        {
            // The option's private "visualData" field is read through Traverse; an option without
            // an id or answer data gives null, and any exception is logged and gives null.
            try
            {
                var comp = option as UnityEngine.Component;
                if (comp == null) return null;
                var visual = Traverse.Create(comp).Field("visualData").GetValue<AnswerVisualData>();
                if (visual == null || string.IsNullOrEmpty(visual.id) || visual.answerData == null) return null;

                var needs = new System.Collections.Generic.List<Need>();
                // Lock and cost requirements are merged.
                foreach (var res in new SmartRes[] { visual.answerData.lockRes, visual.answerData.costRes })
                {
                    if (res == null || res.items == null) continue;
                    foreach (var ic in res.items)
                    {
                        if (ic == null || string.IsNullOrEmpty(ic.itemId) || ic.count <= 0) continue;
                        var ex = needs.FirstOrDefault(n => n.Id == ic.itemId);
                        // The same item in both takes the larger count, not the sum: 3 to unlock
                        // and 2 to pay gives 3.
                        if (ex != null) ex.Count = Math.Max(ex.Count, ic.count);
                        else needs.Add(new Need { Id = ic.itemId, Count = ic.count });
                    }
                }

                // The icon is the first needed item's icon, or QuestIcon when the answer needs
                // nothing.
                return new TaskEntry
                {
                    Kind = "answer",
                    Id = visual.id,
                    Name = AnswerName(visual.id),
                    IconId = needs.Count > 0 ? ItemIcon(needs[0].Id, false) : QuestIcon,
                    Needs = needs,
                };
            }
            catch (Exception e) { Plugin.Log.LogWarning("Dialogue answer: " + e.Message); return null; }
        }
        private static string AnswerName(string id)
        {
            // A raw localization gives the prettified id.
            var n = L(id);
            if (IsRaw(n, id)) return Pretty(id);
            // Removes anything in angle brackets and trims, e.g. "<b>Give</b> coin" becomes "Give
            // coin".
            return System.Text.RegularExpressions.Regex.Replace(n, "<[^>]+>", "").Trim();
        }

        /// <summary>
        /// A one-item task needing a single unit; the name falls back to the id.
        /// </summary>
        public static TaskEntry TaskFromItem(ItemDef def)
        {
            if (def == null) return null;
            string name = null;
            try { name = def.GetHeader(); } catch { }
            return new TaskEntry
            {
                Kind = "item", Id = def.id,
                Name = string.IsNullOrEmpty(name) ? def.id : name,
                IconId = def.iconId,
                Needs = new System.Collections.Generic.List<Need> { new Need { Id = def.id, Count = 1 } },
            };
        }

        // Vendor orders. The key is "<vendor>@<item>"; the name shows the item and the vendor.
        public static string OrderTaskName(string id)
        {
            // An id with no "@", or one starting with it, is treated as a plain item id.
            int i = id != null ? id.IndexOf('@') : -1;
            if (i <= 0) return ItemName(id, false);
            var vid = id.Substring(0, i);
            var oid = id.Substring(i + 1);
            string vendor = null;
            // The vendor's name comes from the first current order with that vendor id, then its
            // localization, then the raw vendor id. Example: "trader@log" gives the item name of
            // "log", " · ", and that vendor's name.
            try { foreach (var o in Orders.Current()) if (o.VendorId == vid) { vendor = o.VendorName; break; } }
            catch { }
            return ItemName(oid, false) + " · " + (vendor ?? L(vid) ?? vid);
        }

        // One name resolver for all panels, cached per language.
        private static readonly System.Collections.Generic.Dictionary<string, string> _nameCache =
            new System.Collections.Generic.Dictionary<string, string>();
        /// <summary>
        /// Language the name cache was filled in; a change clears the cache on the next call.
        /// </summary>
        private static string _nameCacheLang;

        /// <summary>
        /// Cached per task Key. Per-kind lookups run first; every other kind, town included, goes
        /// through ItemName. A raw result falls back to the task's stored name if that is not raw,
        /// then to the prettified id, and that fallback is cached too until the language changes or
        /// ResetCaches.
        /// </summary>
        public static string TaskName(TaskEntry t)
        {
            string lang = null;
            try { lang = LazyBearTechnology.LLBase.CurrentLang; } catch { }
            if (lang != _nameCacheLang) { _nameCache.Clear(); _nameCacheLang = lang; }
            string cached;
            if (_nameCache.TryGetValue(t.Key, out cached)) return cached;
            string name = null;
            try
            {
                if (t.Kind == "build")
                {
                    // Uses the first building definition whose world object id matches the task
                    // id.
                    foreach (var d in GameBalance.Me.buildingDefs)
                    {
                        if (d != null && d.wgoId == t.Id)
                        {
                            name = Clean(d.GetHeader(), d.id);
                            break;
                        }
                    }
                    if (string.IsNullOrEmpty(name)) name = L(t.Id);
                }
                else if (t.Kind == "craft") name = CraftName(t.Id);
                else if (t.Kind == "quest") name = QuestName(t.Id);
                else if (t.Kind == "order") name = OrderTaskName(t.Id);
                else if (t.Kind == "answer") name = AnswerName(t.Id);
                else name = ItemName(t.Id, false);
            }
            catch { }
            // IsRaw also treats null as raw, so a failed lookup and an untranslated key take the
            // same fallback path.
            if (IsRaw(name, t.Id)) name = null;
            if (string.IsNullOrEmpty(name)) { if (!IsRaw(t.Name, t.Id)) name = t.Name; }
            if (string.IsNullOrEmpty(name)) name = Pretty(t.Id);

            _nameCache[t.Key] = name;
            return name;
        }

        /// <summary>
        /// Raw means empty, equal to the id, or one word containing "_" or ":". Examples: null,
        /// "wood_log" and "a:b" are raw; "Wood log" and "Log" are not.
        /// </summary>
        private static bool IsRaw(string name, string id)
        {
            if (string.IsNullOrEmpty(name)) return true;
            if (name == id) return true;
            return name.IndexOf(' ') < 0 && (name.IndexOf('_') >= 0 || name.IndexOf(':') >= 0);
        }

        private static string Clean(string name, string key)
        {
            // Null for raw text, so callers can test for a real name with a null check.
            return IsRaw(name, key) ? null : name;
        }

        // "well_fixed_pump" -> "Well fixed pump"; "rain_catcher:deep" -> "Rain catcher deep"
        private static string Pretty(string id)
        {
            // Only the first character is upper-cased, the rest kept as is; an id made only of
            // separators and spaces returns the id unchanged.
            if (string.IsNullOrEmpty(id)) return "";
            var t = id.Replace(':', ' ').Replace('_', ' ').Trim();
            if (t.Length == 0) return id;
            return char.ToUpper(t[0]) + t.Substring(1);
        }

        // Drops a state suffix ("_broken", "_empty", "_place") or a trailing number from an id.
        private static string TrimState(string id)
        {
            // Only the first matching state suffix is removed; otherwise a trailing "_digits" is
            // cut. Examples: "pump_2" gives "pump"; "pump_" and "_2" stay unchanged, the first
            // having no digits and the second no text before the underscore.
            if (string.IsNullOrEmpty(id)) return id;
            foreach (var suf in new[] { "_broken", "_empty", "_place" })
                if (id.EndsWith(suf)) return id.Substring(0, id.Length - suf.Length);
            int cut = id.LastIndexOf('_');
            if (cut > 0)
            {
                bool digits = cut + 1 < id.Length;
                for (int i = cut + 1; i < id.Length && digits; i++) if (!char.IsDigit(id[i])) digits = false;
                if (digits) return id.Substring(0, cut);
            }
            return id;
        }

        private static string CraftName(string craftId)
        {
            // 1) an explicit entry wins
            // Lookups run in order, and the first one that is not raw wins.
            var raw = L(craftId);
            if (!IsRaw(raw, craftId)) return raw;

            // The text after the first colon is tried as a key, e.g. "mill:flour" tries "flour";
            // the result is still judged against the full craft id.
            int colon = craftId.IndexOf(':');
            if (colon >= 0)
            {
                var r = L(craftId.Substring(colon + 1));
                if (!IsRaw(r, craftId)) return r;
            }

            CraftDef def = null;
            try { def = GameBalance.GetCraftDef(craftId); } catch { }
            // Without a definition only the two key lookups above are tried, and null lets the
            // caller fall back.
            if (def == null) return null;

            // 2) the thing it makes
            try
            {
                var res = def.TryGetResultingItemDef(true);
                if (res != null)
                {
                    var n = Clean(res.GetHeader(), res.id);
                    if (n != null) return n;
                }
            }
            catch { }

            // 3) a recipe whose only ingredient is one item is named after that item
            try
            {
                // Fuel crafts are skipped, and every non-empty ingredient id must be the same one
                // item.
                if (!def.isFuelCraft && def.needItems != null)
                {
                    string one = null;
                    bool homogeneous = true;
                    foreach (var ni in def.needItems)
                    {
                        if (ni == null || string.IsNullOrEmpty(ni.id)) continue;
                        if (one == null) one = ni.id; else if (one != ni.id) { homogeneous = false; break; }
                    }
                    if (homogeneous && one != null)
                    {
                        var n = ItemName(one, false);
                        if (!IsRaw(n, one)) return n;
                    }
                }
            }
            catch { }

            // 4) the machine it is crafted in, with or without its state suffix
            try
            {
                // Machines are tried in order, each first by its own id and then by the id with
                // its state suffix removed.
                if (def.craftsIn != null)
                    foreach (var b in def.craftsIn)
                    {
                        if (string.IsNullOrEmpty(b)) continue;
                        var n = L(b);
                        if (!IsRaw(n, b)) return n;
                        var bt = TrimState(b);
                        n = L(bt);
                        if (!IsRaw(n, bt)) return n;
                    }
            }
            catch { }

            // 5) families of repairs share one name
            try
            {
                // Families are checked in array order; a fragment matches in the craft id or in
                // any machine id.
                foreach (var f in Families)
                {
                    bool fam = craftId.Contains(f.Key);
                    if (!fam && def.craftsIn != null)
                        foreach (var b in def.craftsIn)
                            if (!string.IsNullOrEmpty(b) && b.Contains(f.Key)) { fam = true; break; }
                    if (fam)
                    {
                        var n = L(f.Value);
                        if (!IsRaw(n, f.Value)) return n;
                    }
                }
            }
            catch { }

            // Null tells TaskFromCraft and TaskName to use their own fallbacks.
            return null;
        }

        public static void ResetCaches()
        {
            // Clears only the group, name and icon caches; the storage snapshot, town rows and
            // lost-site days keep their own timing.
            _groupCache.Clear();
            _nameCache.Clear();
            _itemIcon.Clear();
        }

        // Id fragment of a repair family -> the localization key that names the whole family.
        private static readonly System.Collections.Generic.KeyValuePair<string, string>[] Families =
        {
            new System.Collections.Generic.KeyValuePair<string, string>("blockage", "base_blockage_1"),
            new System.Collections.Generic.KeyValuePair<string, string>("pins_repair", "conveyor_place_pin_broken"),
            new System.Collections.Generic.KeyValuePair<string, string>("place_pins", "conveyor_place_pin_broken"),
        };
    }
}
