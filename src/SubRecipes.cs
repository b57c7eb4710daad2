using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;

namespace GK2ShoppingList
{
    /// Finds the crafts that make an item a list task needs.
    ///
    /// Every craft is listed once per item it gives, with its yield; for a needed item we
    /// take the best craft that can be made right now: not hidden, not blacklisted, unlocked
    /// where it needs unlocking, and whose stand is one that can be reached.
    internal static class SubRecipes
    {
        /// One way of making an item.
        private sealed class Way
        {
            public CraftDef Craft;
            public int      Yield;      // how many one craft gives
        }

        /// itemId -> the crafts that can make it (yield >= 1)
        private static Dictionary<string, List<Way>> _madeBy;
        // craftId -> the one item it makes, or null.  A craft's recipe never changes while
        // the game is running, so the answer is cached.
        private static readonly Dictionary<string, KeyValuePair<string, int>?> _finished =
            new Dictionary<string, KeyValuePair<string, int>?>();

        /// Build the index once; crafts do not change while the game is running.
        private static void Index()
        {
            // The index is built once and kept until Reset clears it.
            if (_madeBy != null) return;
            Dictionary<string, List<Way>> madeBy = new Dictionary<string, List<Way>>();
            try
            {
                foreach (CraftDef c in GameBalance.Me.craftDefs)
                {
                    if (c == null || string.IsNullOrEmpty(c.id)) continue;
                    // Crafts whose ids mark them as tests, repairs or blockage clearing are never
                    // offered as a way of making something.
                    if (c.id.StartsWith("test") || c.id.Contains("repair") || c.id.Contains("blockage")) continue;

                    Dictionary<string, int> outs = new Dictionary<string, int>();
                    CollectOutput(c.outputItems, outs);
                    if (outs.Count == 0)
                    {
                        // No listed outputs: fall back to the item the craft results in.
                        try
                        {
                            ItemDef only = c.TryGetResultingItemDef(false);
                            if (only != null) outs[only.id] = 1;
                        }
                        catch { }
                    }
                    // An item the craft both needs and gives back is not counted as made by it;
                    // otherwise a craft could be chosen to make its own input.
                    if (c.needItems != null)
                        foreach (NeedItemData n in c.needItems)
                            if (n != null && n.id != null) outs.Remove(n.id);

                    foreach (KeyValuePair<string, int> o in outs)
                    {
                        List<Way> l;
                        if (!madeBy.TryGetValue(o.Key, out l)) madeBy[o.Key] = l = new List<Way>();
                        // Yield is at least 1, so the division in CraftsNeeded never divides by
                        // zero.
                        l.Add(new Way { Craft = c, Yield = Math.Max(1, o.Value) });
                    }
                }
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning("Sub-recipe index failed: " + e.Message);
            }
            // Set even after a failure, so a half-built index is kept and the build is not retried
            // every call.
            _madeBy = madeBy;
        }

        /// The item ids a craft can give, whatever the dice decide, with the best
        /// quantity.
        private static void CollectOutput(OutputItems o, Dictionary<string, int> outs)
        {
            if (o == null) return;
            if (o.chanceOutputItems != null)
                foreach (ChanceOutputItem ci in o.chanceOutputItems) AddOut(ci, outs);
            if (o.groupChanceOutputItems != null)
                foreach (GroupChanceOutputItem g in o.groupChanceOutputItems)
                    if (g != null && g.chanceItems != null)
                        foreach (ChanceOutputItem ci in g.chanceItems) AddOut(ci, outs);
        }

        /// <summary><c>true</c> when this craft may be made now: it is not a
        /// hidden or blacklisted craft, and its stand is a place somebody can reach.</summary>
        private static bool CanMake(CraftDef c)
        {
            try
            {
                if (c.isHidden) return false;                 // never offered to players
                KnowledgeSystem k = MainGame.Instance.GameSave.knowledgeSystem;
                if (k == null) return false;
                // Blacklisted crafts are switched off.
                if (k.blackListCrafts != null && k.blackListCrafts.Contains(c.id)) return false;
                // A craft that needs unlocking counts only once it is unlocked.
                if (c.isNeedsUnlock && (k.unlockedCrafts == null || !k.unlockedCrafts.Contains(c.id))) return false;
                // Places.Stands decides which stands count as reachable; a craft with no stand
                // list can never be made.
                return c.craftsIn != null && System.Linq.Enumerable.Any(c.craftsIn, Places.Stands);
            }
            catch { return false; }
        }

        /// The craft to use when you need an item: the one that gives the most and is one you
        /// can reach, the one with fewer parts first on a tie.  Null if there is none left.
        private static Way Best(string itemId)
        {
            Index();
            List<Way> ways;
            // Ids with ':' name a group, not one item, and have no craft.
            if (string.IsNullOrEmpty(itemId) || itemId.Contains(":") ||
                !_madeBy.TryGetValue(itemId, out ways))
                return null;
            // Most yield first, then fewest ingredient kinds; of two crafts giving 3 and 2, the 3
            // wins whatever its parts.
            return ways.Where(w => CanMake(w.Craft)).OrderByDescending(w => w.Yield).ThenBy(w => w.Craft.needItems?.Count ?? 0).FirstOrDefault();
        }

        /// How many of 'itemId' the craft tasks already in this list will make.
        /// '0' for an item nothing makes.
        private static int Planned(ShoppingList list, string itemId)
        {
            int total = 0;
            List<Way> ways;
            // Called only after Best has built the index, so _madeBy is set here.
            if (!_madeBy.TryGetValue(itemId, out ways)) return 0;
            foreach (TaskEntry t in list.Tasks)
            {
                if (t.Kind != "craft") continue;
                Way w = System.Linq.Enumerable.FirstOrDefault(ways, x => x.Craft.id == t.Id);
                // Any craft task counts if it is one of the ways of making the item, not only the
                // best one; 2 tasks of a craft giving 3 plan 6.
                if (w != null) total += w.Yield * t.Count;
            }
            return total;
        }

        /// How many crafts of the best recipe for 'itemId' you need to have that many of it,
        /// counting how much the tasks need across the whole list. '0' if nothing makes it,
        /// or there are enough already.
        public static int CraftsNeeded(ShoppingList list, string itemId, bool isGroup, out CraftDef craft)
        {
            craft = null;
            if (list == null || isGroup) return 0;
            Way w = Best(itemId);
            if (w == null) return 0;

            // What the whole list asks for, and what the backpack and the boxes already have.
            int need = 0;
            foreach (TaskEntry t in list.Tasks)
                foreach (Need n in t.Needs)
                    if (n.Id == itemId && !n.IsGroup) need += n.Count * t.Count;
            // Example: need 10, backpack 2, boxes 5, planned 0 gives short 3.
            int have = GameApi.BackpackCount(itemId, false), shortfall = need - have - GameApi.StorageCount(itemId, false) - Planned(list, itemId);
            if (shortfall <= 0) return 0;

            craft = w.Craft;
            // Ceiling division: 8 short with a yield of 3 gives 3 crafts.
            return (shortfall + w.Yield - 1) / w.Yield;       // rounded up to whole crafts
        }

        /// Put enough crafts of the best recipe for 'itemId' into the list, in front of 'before',
        /// or of the first task that needs the item when 'before' is null.
        public static void Add(ShoppingList list, string itemId, TaskEntry before)
        {
            CraftDef best;
            int crafts = CraftsNeeded(list, itemId, false, out best);
            if (crafts <= 0 || best == null) return;

            TaskEntry add = GameApi.TaskFromCraft(best, null);
            if (add == null) return;
            // No task given: the first one in the list that needs this item.
            if (before == null) before = System.Linq.Enumerable.FirstOrDefault(list.Tasks, x => System.Linq.Enumerable.Any(x.Needs, z => z.Id == itemId));
            Plugin.Instance.AddTask(add, crafts);
            // The task is looked up again after adding, since AddTask may merge it into an
            // existing entry for the same craft.
            TaskEntry made = list.Find(add.Kind, add.Id);
            if (made != null && before != null) list.MoveBefore(made, before);
            Plugin.Log.LogInfo("Sub-recipe: " + best.id + " x" + crafts + " for " + itemId +
                (before != null ? " before " + before.Key : ""));
        }

        /// What one of a craft is for when — and only when — it has a known single
        /// output: item id and how many it nets.  Null otherwise (a repair, a gamble
        /// whose result is not one item, a fuel craft).  The answer is cached (Reset() clears it).
        public static KeyValuePair<string, int>? FinishedItem(string craftId)
        {
            if (string.IsNullOrEmpty(craftId)) return null;
            KeyValuePair<string, int>? cached;
            // A null result is cached too, so crafts with no single output are not worked out
            // again.
            if (_finished.TryGetValue(craftId, out cached)) return cached;
            KeyValuePair<string, int>? result = null;
            try
            {
                CraftDef c = GameBalance.GetCraftDef(craftId);
                // A replaceWgoId other than empty or "0" means the craft changes an object and
                // gives no item.
                if (c != null && !c.isFuelCraft && !GameApi.IsRepair("craft", craftId) &&
                    (string.IsNullOrEmpty(c.replaceWgoId) || c.replaceWgoId == "0"))
                {
                    Dictionary<string, int> outs = new Dictionary<string, int>();
                    bool chancy = false, byPool = false;
                    OutputItems o = c.outputItems;
                    if (o != null)
                    {
                        if (o.groupChanceOutputItems != null && o.groupChanceOutputItems.Count > 0)
                            chancy = true;                       // one of several groups; the game picks it
                        if (o.chanceOutputItems != null)
                            foreach (ChanceOutputItem ci in o.chanceOutputItems)
                            {
                                if (ci == null || string.IsNullOrEmpty(ci.id)) continue;
                                if (ci.HasMinValueExpression) { chancy = true; continue; }   // rare / special pool
                                // A listing whose chance is an expression is skipped; if it was
                                // the only kind of listing the craft counts as chancy.
                                if (ci.chance.HasExpression) { byPool = true; continue; }    // told apart below
                                int n = 1;
                                try { if (ci.count != null) n = Math.Max(1, ci.count.EvaluateInt()); } catch { n = 1; }
                                int prev;
                                // Unlike AddOut, repeated listings of one item are summed here:
                                // two listings of 1 give 2.
                                outs[ci.id] = outs.TryGetValue(ci.id, out prev) ? prev : 0;
                                outs[ci.id] = outs[ci.id] + n;       // several listings, one item
                            }
                    }
                    // Only expression-chance listings and nothing else: the output is not known,
                    // so no fallback item is guessed.
                    if (outs.Count == 0 && byPool) chancy = true;
                    if (outs.Count == 0 && !chancy)
                    {
                        // No listed outputs: fall back to the item the craft results in.
                        try { ItemDef only = c.TryGetResultingItemDef(false); if (only != null) outs[only.id] = 1; }
                        catch { }
                    }
                    if (c.needItems != null)
                        foreach (NeedItemData n in c.needItems)
                            if (n != null && n.id != null) outs.Remove(n.id);   // what the craft gives back is not its output
                    // Exactly one remaining item, and no chance involved; anything else gives
                    // null.
                    if (!chancy && outs.Count == 1)
                    {
                        KeyValuePair<string, int> kv = System.Linq.Enumerable.First(outs);
                        if (!kv.Key.Contains(":"))           // "group:item" is not a single item
                            result = new KeyValuePair<string, int>(kv.Key, Math.Max(1, kv.Value));
                    }
                }
            }
            catch { result = null; }
            _finished[craftId] = result;
            return result;
        }

        /// For a new game: the index and the cache are rebuilt from the balance data.
        public static void Reset() { _madeBy = null; _finished.Clear(); }

        /// Record one chance listing with its count, keeping the larger count when the
        /// item is listed more than once.
        private static void AddOut(ChanceOutputItem ci, Dictionary<string, int> outs)
        {
            if (ci == null || string.IsNullOrEmpty(ci.id)) return;
            int count = 1;
            try { if (ci.count != null) count = Math.Max(1, ci.count.EvaluateInt()); }
            catch { count = 1; }
            int prev;
            // Counts from several chance listings are not summed; the biggest one stands, as that
            // is the most one craft can give.
            outs[ci.id] = outs.TryGetValue(ci.id, out prev) ? Math.Max(prev, count) : count;
        }
    }
}
