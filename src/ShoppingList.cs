using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using UnityEngine;

namespace GK2ShoppingList
{
    /// <summary>
    /// One need: an item id, or a tag group id.
    /// IsGroup keeps the icon honest, a group has no item def.
    /// </summary>
    public sealed class Need
    {
        public string Id;
        public int Count;
        public bool IsGroup;
    }

    /// <summary>
    /// A shopping line: a building or a layout, with its needs per one piece
    /// and how many of it are wanted.
    /// </summary>
    public sealed class TaskEntry
    {
        /// <summary>
        /// Kind and Id together identify a line; Find and Add match on both.
        /// </summary>
        [JsonIgnore] public string Key { get { return Kind + ":" + Id; } }
        public string Kind;
        public string Id;
        public string Name;
        public string IconId;
        public string DefId;
        public List<Need> Needs = new List<Need>();
        public int Count;
        /// <summary>The recipe key this line was priced with (GameApi.TownRecipeKey).</summary>
        public string Recipe;
    }

    public sealed class BringLine
    {
        public string Id;
        public bool IsGroup;
        public int Need;
        public int Have;
        /// <summary>
        /// A line with Need 0 counts as done at once.
        /// </summary>
        public bool Done { get { return Have >= Need; } }
    }

    /// <summary>
    /// The whole list, in task order, persisted as JSON. Kind+Id key each entry,
    /// so building the same house twice bumps the count instead of stacking.
    /// </summary>
    public sealed class ShoppingList
    {
        [JsonIgnore] public string FilePath;
        /// <summary>
        /// Bumped on every change so callers can tell the list moved; it is not saved.
        /// </summary>
        [JsonIgnore] public int Revision;

        public int Version = 1;
        public List<TaskEntry> Tasks = new List<TaskEntry>();

        public TaskEntry Find(string kind, string id)
        {
            return Tasks.FirstOrDefault(t => t.Kind == kind && t.Id == id);
        }

        public TaskEntry Add(TaskEntry template, int count)
        {
            TaskEntry hit = Find(template.Kind, template.Id);
            if (hit != null)
            {
                hit.Count += count;
                // An empty template keeps the old needs, so a caller that cannot price the entry
                // does not wipe them.
                if (template.Needs != null && template.Needs.Count > 0)   // refresh after recipe/catalog changes
                { hit.Needs = template.Needs; hit.Recipe = GameApi.TownRecipeKey(template); }
                Changed();
                return hit;
            }
            // The template object itself goes into the list, so the caller must not reuse it for
            // another entry.
            template.Count = count;
            template.Recipe = GameApi.TownRecipeKey(template);
            Tasks.Add(template);
            Changed();
            return template;
        }

        public void SetCount(TaskEntry t, int count)
        {
            // Zero or a negative count drops the line instead of keeping it at 0.
            if (count <= 0) Tasks.Remove(t); else t.Count = count;
            Changed();
        }

        /// <summary>Takes built pieces off a line. False when the kind is not here.</summary>
        public bool Consume(string kind, string id, int count)
        {
            TaskEntry hit = Find(kind, id);
            if (hit == null) return false;
            // At least one piece comes off even when count is 0 or negative.
            SetCount(hit, hit.Count - Math.Max(1, count));
            return true;
        }

        /// <summary>
        /// A building was built: pieces come off the first build line whose id or def id
        /// matches the built object's or definition's id.
        /// </summary>
        public bool ConsumeBuild(string wgoId, string defId, int count)
        {
            // Only the first matching build line loses pieces; a second line for the same building
            // waits until the first is gone.
            TaskEntry hit = Tasks.FirstOrDefault(x => x.Kind == "build" && Same(x, wgoId, defId));
            if (hit == null) return false;
            SetCount(hit, hit.Count - Math.Max(1, count));
            return true;
        }

        // Ids are compared with one trailing _place, _pre, _p or _r taken off.
        private static bool Same(TaskEntry t, string wgoId, string defId)
        {
            return Matches(t.Id, wgoId) || Matches(t.Id, defId) || Matches(t.DefId, defId) || Matches(t.DefId, wgoId);
        }

        private static bool Matches(string a, string b)
        {
            if (string.IsNullOrEmpty(a) || string.IsNullOrEmpty(b)) return false;
            return Trim(a) == Trim(b);
        }

        private static string Trim(string id)
        {
            foreach (string s in new[] { "_place", "_pre", "_p", "_r" })
                if (id.EndsWith(s)) return id.Substring(0, id.Length - s.Length);
            return id;
        }

        public void Remove(TaskEntry t)
        {
            Tasks.Remove(t);
            Changed();
        }

        public void Clear()
        {
            if (Tasks.Count == 0) return;
            Tasks.Clear();
            Changed();
        }

        /// <summary>Lifts an entry above its neighbour, or to the top.</summary>
        public void MoveUp(TaskEntry t, bool toTop = false)
        {
            int i = Tasks.IndexOf(t);
            // -1 (not in the list) and 0 (already on top) both leave the list alone.
            if (i <= 0) return;
            Tasks.RemoveAt(i);
            Tasks.Insert(toTop ? 0 : i - 1, t);
            Changed();
        }

        /// <summary>Moves an entry up to just before the anchor; never down.</summary>
        public void MoveBefore(TaskEntry t, TaskEntry anchor)
        {
            int i = Tasks.IndexOf(t);
            int j = Tasks.IndexOf(anchor);
            // When t sits below the anchor, removing t first leaves the anchor's index as it was,
            // so inserting at j puts t right above it.
            if (i < 0 || j < 0 || i < j) return; // already above the anchor
            Tasks.RemoveAt(i);
            Tasks.Insert(j, t);
            Changed();
        }

        /// <summary>Totals in need order, deduplicated, Have left at 0 for the caller to fill in.</summary>
        public List<BringLine> Aggregate()
        {
            return Aggregate(Tasks);
        }

        /// <summary>The same roll-up for any sequence of entries.</summary>
        public List<BringLine> Aggregate(IEnumerable<TaskEntry> tasks)
        {
            List<string> order = new List<string>();
            Dictionary<string, BringLine> map = new Dictionary<string, BringLine>();
            foreach (TaskEntry t in tasks)
                foreach (Need n in t.Needs)
                {
                    // Needs with no id or a count of 0 or less add no line at all.
                    if (string.IsNullOrEmpty(n.Id) || n.Count <= 0) continue;
                    BringLine line;
                    // Lines are keyed by id alone, so an item and a group with the same id merge
                    // into one line and keep the IsGroup of the first.
                    if (!map.TryGetValue(n.Id, out line))
                    {
                        line = new BringLine { Id = n.Id, IsGroup = n.IsGroup };
                        map.Add(n.Id, line);
                        order.Add(n.Id);
                    }
                    // Per-piece need times wanted count: 4 planks per piece at Count 3 adds 12.
                    line.Need += n.Count * t.Count;
                }
            return order.Select(id => map[id]).ToList();
        }

        private void Changed()
        {
            Revision++;
            // Every change writes to disk at once, on the caller's thread.
            Save();
        }

        public void Save()
        {
            if (string.IsNullOrEmpty(FilePath)) return;
            // The list is small, rewriting the whole file is the atomic way. A
            // write can fail (sandbox, sync, lock), so NOTHING below may escape:
            // it runs on the game's main thread.
            //
            // Strategy, in plain terms:
            //   1. dump the list into a side file (several names, in case one is held)
            //   2. replace shoplist.json with it (a .bak of the old file kept first)
            //   3. tidy up the side files on success
            // If every side file is busy, the list waits in RAM and the copy
            // goes out on the next change.
            string landed = null;
            string json;
            Exception lastErr = null;
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                // If serialising throws, the existing files stay untouched.
                json = JsonConvert.SerializeObject(this, Formatting.Indented);
            }
            catch (Exception ex) { Plugin.Log.LogWarning("Save failed: " + ex.Message); return; }

            foreach (string tmp in SideFiles(FilePath))
            {
                // The first side file that can be written wins; the rest are left alone.
                try { File.WriteAllText(tmp, json); landed = tmp; break; }
                catch (Exception ex) { lastErr = ex; }
            }
            if (landed == null)
            {
                Plugin.Log.LogWarning("Save failed: every side file is busy (" + (lastErr != null ? lastErr.Message : "?") + ")");
                return;
            }
            Exception swapErr = null;
            for (int attempt = 0; attempt < 8; attempt++)
            {
                try
                {
                    // With no main file yet, a move is enough and no .bak is taken.
                    if (!File.Exists(FilePath)) File.Move(landed, FilePath);
                    else
                    {
                        // The backup is best-effort; a failed .bak does not stop the swap.
                        try { File.Copy(FilePath, FilePath + ".bak", true); } catch { }
                        // A copy, not a move, so the side file still holds the data if this
                        // throws; up to 8 tries 25 ms apart block the main thread for about 200 ms
                        // at worst.
                        File.Copy(landed, FilePath, true);
                    }
                    // Also removes side files left by earlier failed saves, which Load would
                    // otherwise weigh as candidates.
                    foreach (string f in SideFiles(FilePath)) { try { if (File.Exists(f)) File.Delete(f); } catch { } }
                    return;
                }
                catch (Exception ex) { swapErr = ex; Thread.Sleep(25); }
            }
            Plugin.Log.LogWarning("Save: the file is busy, the list waits in " + landed + " (" + (swapErr != null ? swapErr.Message : "?") + ")");
        }

        internal static IEnumerable<string> SideFiles(string path)
        {
            yield return path + ".tmp";
            // Gives ".tmp" then ".1.tmp" through ".4.tmp": five side files in all.
            for (int i = 1; i < 5; i++) yield return path + "." + i + ".tmp";
        }

        public static ShoppingList Load(string path)
        {
            // Every copy that exists is a candidate: the main file, the .bak the save
            // keeps, and side files left by a swap that did not go through. The newest
            // readable one wins; only if all fail, start fresh.
            ShoppingList list = null;
            List<string> candidates = new List<string> { path, path + ".bak" };
            foreach (string c in candidates.Concat(SideFiles(path)).Where(File.Exists)
                .OrderByDescending(f => { try { return File.GetLastWriteTimeUtc(f); } catch { return DateTime.MinValue; } }).ToList())
            {
                try
                {
                    list = JsonConvert.DeserializeObject<ShoppingList>(File.ReadAllText(c));
                    if (list != null) { if (c != path) Plugin.Log.LogWarning("Load: the list came from " + c + " (the main file was missing, older or unreadable)"); break; }
                }
                catch (Exception ex) { Plugin.Log.LogWarning("Load failed (" + c + "): " + ex.Message); }
            }
            if (list == null) list = new ShoppingList();
            if (list.Tasks == null) list.Tasks = new List<TaskEntry>();
            // Null entries and lines at a count of 0 or below are dropped, the same rule SetCount
            // keeps.
            list.Tasks.RemoveAll(t => t == null || t.Count <= 0);
            // Aggregate walks Needs with no null check, so every loaded line gets a list.
            foreach (TaskEntry t in list.Tasks) if (t.Needs == null) t.Needs = new List<Need>();
            // Set only after loading, as FilePath is not saved; until then Save does nothing.
            list.FilePath = path;
            return list;
        }
    }
}
