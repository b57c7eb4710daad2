/*
 * Filters shopping-list rows by the world zones their tasks are crafted or built in. Scan walks
 * the save's scene data, recording each world object id and the zone ids it stands in, and
 * rebuilds after 30 seconds of unscaled time or after Reset. ZonesOf maps a task to zones through
 * its definition's object-id lists and caches the result per task key until the next scan. Filter
 * lives in plugin config and applies only while WhereFilterOn is set; Cycle steps it and Visible
 * applies it. CycleClick turns mouse clicks into forward or back steps.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

namespace GK2ShoppingList
{
    /// <summary>
    /// "What am I short of, HERE": filters list rows by the world zone their
    /// things are crafted or built in, from the zones the save's objects stand in.
    /// </summary>
    internal static class Places
    {
        public static bool On => Plugin.Instance.WhereFilterOn.Value;
        /// <summary>
        /// Null means everywhere; it is also null while the toggle is off, even though the stored
        /// zone stays in config. Setting null stores "".
        /// </summary>
        public static string Filter
        {
            get
            {
                string value = Plugin.Instance.PlaceFilter.Value;
                return On && !string.IsNullOrEmpty(value) ? value : null;
            }
            set { Plugin.Instance.PlaceFilter.Value = value ?? ""; }
        }

        /// <summary>
        /// Object id to zone ids; null until the first scan and after Reset, which forces a rescan.
        /// </summary>
        static Dictionary<string, HashSet<string>> _wgoZones;
        /// <summary>
        /// Ids of every object in the save data, whether or not it has a zone.
        /// </summary>
        static HashSet<string> _standing = new HashSet<string>();

        static float _scannedAt = -100;
        static void Scan()
        {
            // A zone map scanned at 12 s is reused by calls until 42 s.
            if (_wgoZones != null && UnityEngine.Time.unscaledTime - _scannedAt < 30f) { return; }

                // The scan fills fresh collections and swaps them in at the end, so an exception
                // part-way still installs whatever had been gathered.
                var zones  = new Dictionary<string, HashSet<string>>();
                var stands = new HashSet<string>();
            try
            {
                foreach (var sd in MainGame.Instance.GameSave.worldData.gameSceneDataList)
                {
                    if (sd == null || sd.wgoDataList == null) { continue; }
                    foreach (WgoData wgo in sd.wgoDataList)
                    {
                        if (wgo == null || string.IsNullOrEmpty(wgo.id)) { continue; }
                        stands.Add(wgo.id);
                        string zone = null;
                        try
                        {
                            WorldZoneData zoneData = wgo.WorldZoneData;
                            if (zoneData != null && zoneData.Definition != null) { zone = zoneData.Definition.id; }
                        }
                        catch { }
                        // An object without a zone stays in stands but gets no zone entry.
                        if (string.IsNullOrEmpty(zone)) { continue; }
                        HashSet<string> s;
                        if (!zones.TryGetValue(wgo.id, out s)) { zones[wgo.id] = s = new HashSet<string>(); }
                        s.Add(zone);
                    }
                }
            }
            catch (System.Exception e) { Plugin.LogThrottled("Place scan failed: " + e.Message); }
            _wgoZones = zones;
            _standing = stands;
            _scannedAt = UnityEngine.Time.unscaledTime;
            // The task cache is derived from the zone map, so it is emptied with each rescan.
            _taskZones.Clear();
        }

        static readonly HashSet<string> None = new HashSet<string>();
        static readonly Dictionary<string, HashSet<string>> _taskZones = new Dictionary<string, HashSet<string>>();

        static void AddZonesOf(System.Collections.Generic.IEnumerable<string> wgoIds, HashSet<string> into)
        {
            if (wgoIds == null) { return; }
            foreach (string id in wgoIds)
            {
                // Ids absent from the zone map add nothing.
                HashSet<string> z; if (!string.IsNullOrEmpty(id) && _wgoZones.TryGetValue(id, out z)) { into.UnionWith(z); }
            }
        }

        /// <summary>
        /// Every zone a task's things are made or built in. Empty means the
        /// task names no zone.
        /// </summary>
        public static HashSet<string> ZonesOf(TaskEntry t)
        {
            // A null task gets the shared empty set None; cached sets are also returned as they
            // are, not copied.
            if (t == null) { return None; }
            Scan();
            HashSet<string> cached;
            // An unknown Kind or a missing definition caches an empty set too, so the lookup is
            // not repeated until the next rescan.
            if (_taskZones.TryGetValue(t.Key, out cached)) { return cached; }
            var zones = new HashSet<string>();
            try
            {
                var b = GameBalance.Me;
                if (t.Kind == "craft")
                {
                    var def = b.GetDataOrNull<CraftDef>(t.Id);
                    if (def != null) { AddZonesOf(def.craftsIn, zones); }
                }
                else if (t.Kind == "build")
                {
                    BuildingDef def = null;
                    // A build task tries its DefId first, then buildableWgos keyed by its Id.
                    if (!string.IsNullOrEmpty(t.DefId)) { def = b.GetDataOrNull<BuildingDef>(t.DefId); }
                    if (def == null && b.buildableWgos != null) { b.buildableWgos.TryGetValue(t.Id, out def); }
                    if (def != null) { AddZonesOf(def.buildsIn, zones); }
                }
                else if (t.Kind == "town")
                {
                    var def = b.GetDataOrNull<TownBuildingDef>(t.Id);
                    if (def != null) { AddZonesOf(def.craftsIn, zones); }
                }
            }
            catch (System.Exception e) { Plugin.LogThrottled("Place of " + t.Key + ": " + e.Message); }
            // A set that was only partly filled before an exception is cached all the same.
            _taskZones[t.Key] = zones;
            return zones;
        }

        /// <summary>Every zone at least one row of the list looks in.</summary>
        public static List<string> ZonesInList(ShoppingList list)
        {
            var set = new HashSet<string>();
            if (list != null) { foreach (TaskEntry t in list.Tasks) { set.UnionWith(ZonesOf(t)); } }
            // Sorted by display name, not by id.
            return set.OrderBy(z => GameApi.ZoneName(z)).ToList();
        }

        public static List<TaskEntry> Visible(ShoppingList list)
        {
            if (list == null) { return new List<TaskEntry>(); }
            string here = Filter;
            if (here == null) { return list.Tasks.ToList(); }
            // With a zone chosen, rows that name no zone are hidden.
            return list.Tasks.Where(t => ZonesOf(t).Contains(here)).ToList();
        }

        /// <summary>Step the filter one place further: everywhere -> each zone -> everywhere.</summary>
        public static void Cycle(ShoppingList list, int step)
        {
            var all = new List<string> { null };   // null IS everywhere
            all.AddRange(ZonesInList(list));
            var current = Filter;
            // A stored zone no longer in the list is kept right after everywhere, so stepping
            // moves off it rather than jumping.
            if (current != null && !all.Contains(current)) { all.Insert(1, current); }

            int at = all.IndexOf(current); if (at < 0) { at = 0; }
            // Zones [A, B] make all [null, A, B]: from B with step 1, (2+1)%3 gives everywhere;
            // from everywhere with step -1, (-1%3+3)%3 = 2 gives B.
            Filter = all[((at + step) % all.Count + all.Count) % all.Count];
            Plugin.Log.LogInfo("Where: " + (Filter ?? "everywhere"));
        }

        public static string Label
        {
            get
            {
                string z = Filter;
                return L10n.F("Place", z == null ? L10n.T("PlaceAll") : GameApi.ZoneName(z));
            }
        }

        /// <summary>The filter CHOICES only - the FILTERED list belongs in the rebuild key, not here.</summary>
        public static string Sig(ShoppingList list)
        {
            if (list == null) { return ""; }
            string here = Filter;
            // Gives for example "*:A,B" with no filter or "A:A,B" with zone A chosen.
            return (here ?? "*") + ":" + string.Join(",", ZonesInList(list).ToArray());
        }

        /// <summary>Is this object standing in the world RIGHT NOW?</summary>
        public static bool Stands(string wgoId)
        {
            if (string.IsNullOrEmpty(wgoId)) { return false; }
            Scan();
            return _standing.Contains(wgoId);
        }

        /// <summary>
        /// _standing is kept as it is, but the next Scan replaces it because the zone map is null.
        /// </summary>
        public static void Reset() { _wgoZones = null; _taskZones.Clear(); }
    }

    /// <summary>Left click steps forward, right click steps back.</summary>
    internal sealed class CycleClick : MonoBehaviour, IPointerClickHandler
    {
        public System.Action<int> OnStep;
        public void OnPointerClick(PointerEventData e)
        {
            // Clicks without a handler and buttons other than left and right do nothing.
            if (OnStep == null) { return; }
            if (e.button == PointerEventData.InputButton.Left)       { OnStep(1); }
            else if (e.button == PointerEventData.InputButton.Right) { OnStep(-1); }
        }
    }
}
