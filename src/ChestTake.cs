/*
 * Puts a mirrored copy of the game's "put similar items" button into the storage header of the
 * open chest window, and on click moves wanted items from the storage inventories into the
 * player's backpack. Tick runs repeatedly. It finds the window, rebuilds the copy when the window
 * or header changes, and hides it while a gamepad is active. Every 0.4 seconds it runs Plan in
 * check mode to decide whether the copy is clickable. Do runs Plan in execute mode, which walks
 * the visible shopping list lines and then the picked pins, and Take moves at most the missing
 * count, limited to what fits in the bag, recording everything in a Result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using LazyBearTechnology;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace GK2ShoppingList
{
    // "Take" next to storage. The button is a copy of the game's own "put similar items" button in the
    // window's storage header, with its pictures mirrored. It takes from the storage what the visible
    // shopping list lines or the picked pins still want, not more than wanted and only what fits in the
    // backpack
    internal sealed class ChestTake
    {
        /// <summary>
        /// the copied button; null while no copy exists
        /// </summary>
        GameObject _btn;
        LazyButton _lazy;
        /// <summary>
        /// the header and window the copy was built for, compared in Tick to tell when a rebuild is
        /// needed
        /// </summary>
        InventoryHeaderWidget _host;
        Component _win;
        /// <summary>
        /// unscaled time of the next availability check; 0 makes the next Tick check at once
        /// </summary>
        float _nextCheck;
        /// <summary>
        /// set when Build fails, so Tick does not retry every frame for the same window and header;
        /// Drop clears it
        /// </summary>
        bool _failed;
        /// <summary>
        /// result of the last check, written into the button's interactable state
        /// </summary>
        bool _canTake = true;
        /// <summary>
        /// static, so the placement log line is written once for all instances unless Diag.On asks
        /// for every build
        /// </summary>
        static bool _builtLogged;

        /// <summary>
        /// what one Plan run found: Shown names every source by its index, From holds the names
        /// actually taken from, Taken holds one entry per id and source moved, AnyInStorage is set
        /// once a wanted id is present, and Full is set when the bag could not take all that was
        /// wanted
        /// </summary>
        private sealed class Result
        {
            public readonly List<string> Shown = new List<string>();
            public readonly List<string> From = new List<string>();
            public readonly List<KeyValuePair<string, int>> Taken = new List<KeyValuePair<string, int>>();
            public bool AnyInStorage;
            public bool Full;
        }

        public ChestTake(RectTransform layer)
        {
            // every window gets the button when it opens, in its storage header, ActiveWindow decides
            // which window is there
        }

        public void Destroy()
        {
            Drop();
        }

        /// <summary>
        /// clears _failed too, so the next Tick that sees a window tries Build again
        /// </summary>
        void Drop()
        {
            if (_btn != null)
            {
                UnityEngine.Object.Destroy(_btn);
            }
            _btn = null;
            _lazy = null;
            _host = null;
            _win = null;
            _failed = false;
        }

        /// <summary>
        /// read on every hover, so a changed key shows without rebuilding; any error reading the
        /// setting falls back to the plain text
        /// </summary>
        static string TipText()
        {
            try
            {
                KeyboardShortcut key = Plugin.Instance.TakeKey.Value;
                if (key.MainKey != KeyCode.None)
                {
                    return Str.TakeButton + " [" + key.ToString() + "]";
                }
            }
            catch
            {
            }
            return Str.TakeButton;
        }

        internal static Component OpenChestWindow()
        {
            try
            {
                UIChestWindow win = LazyWindowsStackController.ActiveWindow as UIChestWindow;
                // only a UIChestWindow that is the active window and active in the hierarchy
                // counts; any exception gives null
                return (win != null && win.gameObject.activeInHierarchy) ? win : null;
            }
            catch
            {
                return null;
            }
        }

        public void Tick(ShoppingList list, bool allowed, float uiScale)
        {
            // the button is only wanted when allowed, the option is on and there is something to
            // take for, list tasks or picked pins
            Component win = (allowed && list != null && Plugin.Instance.ChestTakeOn.Value
                && (list.Tasks.Count > 0 || ForPins()))
                ? OpenChestWindow() : null;
            if (win == null)
            {
                // drops only when something is held, so ticks without a window cost nothing
                if (_btn != null || _win != null)
                {
                    Drop();
                }
                return;
            }

            try
            {
                // the storage side is the window's right multi-inventory widget, read through
                // reflection; its first active header hosts the copy
                InventoryHeaderWidget host = FirstHeader(Traverse.Create(win).Field("rightMultiInventoryWidget").GetValue<MultiInventoryWidget>());
                if (host == null)
                {
                    // no storage side right now, the button is put back when the storage is there again
                    if (_btn != null)
                    {
                        Drop();
                    }
                    return;
                }

                // after a failed Build, _win and _host stay set with _failed true, so no retry
                // happens until the window or header changes and Drop resets _failed
                if (_win != win || _host != host || (_btn == null && !_failed))
                {
                    Drop();
                    _win = win;
                    _host = host;
                    if (!Build(win, host))
                    {
                        _failed = true;
                        return;
                    }
                }
                if (_btn == null)
                {
                    return;
                }

                bool gamepad = LazyInput.IsGamepadActive;
                if (_btn.activeSelf != !gamepad)
                {
                    _btn.SetActive(!gamepad);
                }
                if (gamepad)
                {
                    return;
                }

                // unscaled time keeps the check running when the game's time scale is zero; check
                // mode returns at the first stored wanted item, and a null plan counts as nothing
                // to take
                if (Time.unscaledTime >= _nextCheck)
                {
                    _nextCheck = Time.unscaledTime + 0.4f;
                    _canTake = Plan(win, false) is Result r && r.AnyInStorage;
                }
                if (_lazy != null && _lazy.interactable != _canTake)
                {
                    _lazy.interactable = _canTake;
                }
            }
            catch (Exception e)
            {
                // throttled so a repeating error does not flood the log; the next Tick tries again
                Plugin.LogThrottled("Chest take button: " + e.Message);
            }
        }

        // whether taking for pins is on and any pin is picked
        static bool ForPins()
        {
            Plugin p = Plugin.Instance;
            // each step is null-checked since the plugin or its setting may not exist yet
            return p != null && p.TakeForPins != null && p.TakeForPins.Value && AlmanacPins.Current().Count > 0;
        }

        // the header of the first shown inventory of the widget
        static InventoryHeaderWidget FirstHeader(MultiInventoryWidget w)
        {
            // null when the widget has no drawn inventories or none is active with a header
            if (w == null || w.DrawnInventories == null)
            {
                return null;
            }
            foreach (InventoryWidget iw in w.DrawnInventories)
            {
                if (iw != null && iw.InventoryHeaderWidget != null && iw.gameObject.activeInHierarchy)
                {
                    return iw.InventoryHeaderWidget;
                }
            }
            return null;
        }

        // the game's own "put similar items" button, from the other side's header if it has one, else from
        // this window's storage header; copied as a whole (path, anchors, size) with its pictures mirrored
        bool Build(Component win, InventoryHeaderWidget host)
        {
            // prefers the other side's header as donor, then falls back to the host's own button;
            // without either, Build fails and Tick stops retrying
            InventoryHeaderWidget donor = FirstHeader(Traverse.Create(win).Field("leftMultiInventoryWidget").GetValue<MultiInventoryWidget>()) ?? host;
            LazyButton source = donor.MoveAllSimilarItemsToBagBtn;
            if (source == null)
            {
                donor = host;
                source = host.MoveAllSimilarItemsToBagBtn;
            }
            if (source == null)
            {
                Plugin.Log.LogWarning("Take button: the game's 'put similar items' button was not found; the pad key still works.");
                return false;
            }

            // the exact child path from the donor's header to the button, applied in this window's own
            // header, so the copy is where the game puts the button
            Transform parent = Mapped(source.transform.parent, donor.transform, host.transform);
            // worldPositionStays false keeps the source's local anchors, position and size under
            // the new parent
            GameObject go = UnityEngine.Object.Instantiate(source.gameObject, parent, false);
            go.name = "SLTakeButton";
            LazyButton lazy = go.GetComponent<LazyButton>();

            // the copy keeps the game's listeners, so they are removed and replaced: a click only
            // runs Do and hovering shows this tooltip
            lazy.onClick.RemoveAllListeners();
            lazy.onClick.AddListener(delegate { Do(); });
            lazy.onEnter.RemoveAllListeners();
            lazy.onNotInteractableEnter.RemoveAllListeners();
            lazy.onExit.RemoveAllListeners();
            lazy.onNotInteractableExit.RemoveAllListeners();
            // captured once for the hover closures
            Transform tip = go.transform;
            lazy.onEnter.AddListener(delegate { UITooltip.ShowSimpleInfo(tip, TipText(), Vector2.zero); });
            lazy.onNotInteractableEnter.AddListener(delegate { UITooltip.ShowSimpleInfo(tip, TipText(), Vector2.zero); });
            lazy.onExit.AddListener(delegate { UITooltip.Hide(); });
            lazy.onNotInteractableExit.AddListener(delegate { UITooltip.Hide(); });
            // the copy plays no hover sounds
            lazy.onEnterSound = string.Empty;
            lazy.onNotInteractableEnterSound = string.Empty;

            // mirror the pictures inside the copy, or the copy itself if it has none
            bool mirrored = false;
            // includes inactive children; a negative x scale mirrors, e.g. (1, 1, 1) becomes (-1,
            // 1, 1)
            foreach (Image img in go.GetComponentsInChildren<Image>(true))
            {
                if (img.gameObject == go)
                {
                    continue; // the button's own rect stays; the pictures are mirrored
                }
                Vector3 s = img.rectTransform.localScale;
                img.rectTransform.localScale = new Vector3(-s.x, s.y, s.z);
                mirrored = true;
            }
            if (!mirrored)
            {
                Vector3 s = go.transform.localScale;
                go.transform.localScale = new Vector3(-s.x, s.y, s.z);
            }

            _btn = go;
            _lazy = lazy;
            // forces an availability check on the next Tick instead of waiting up to 0.4 s
            _nextCheck = 0f;
            _canTake = true;
            go.SetActive(!LazyInput.IsGamepadActive);

            if (!_builtLogged || Diag.On)
            {
                _builtLogged = true;
                RectTransform rt = (RectTransform)go.transform;
                string chestId = null;
                // the chest id is only for the log line, so a failed lookup leaves it null
                try
                {
                    UIBaseChestWindowData cd = Traverse.Create(win).Field("data").GetValue<UIBaseChestWindowData>();
                    chestId = cd != null && cd.Chest != null ? cd.Chest.id : null;
                }
                catch
                {
                }
                Plugin.Log.LogInfo("Take button copied into the storage header of " + win.GetType().Name + " (" + chestId
                    + ") from the game's button in " + donor.name + ": anchors " + rt.anchorMin + "-" + rt.anchorMax
                    + ", at " + rt.anchoredPosition + ", size " + rt.sizeDelta + ", picture(s) turned: " + mirrored
                    + "; parts: " + string.Join(", ", go.GetComponentsInChildren<Image>(true)
                        .Select(i => i.name + "=" + (i.sprite != null ? i.sprite.name : "-")).ToArray()));
            }
            return true;
        }

        // the same child path (the sibling index at each level) from the source up to it, under the target
        static Transform Mapped(Transform node, Transform from, Transform to)
        {
            // collects the sibling index at each level from node up to from, then reverses it;
            // e.g. node as child 2 of child 0 of from gives [0, 2], read as
            // to.GetChild(0).GetChild(2); any index missing under the target falls back to the
            // target itself
            List<int> path = new List<int>();
            for (Transform t = node; t != null && t != from; t = t.parent)
            {
                path.Add(t.GetSiblingIndex());
            }
            path.Reverse();
            Transform m = to;
            foreach (int i in path)
            {
                if (i < 0 || i >= m.childCount)
                {
                    return to;
                }
                m = m.GetChild(i);
            }
            return m;
        }

        // the chest's own inventory and the other inventories of the second side, never the bag
        static List<Inventory> Sources(UIBaseChestWindowData data)
        {
            // order matters: Take scans sources in this order and SourceName and Result.Shown use
            // the same indices, with the chest's own inventory first when present; bag widgets and
            // duplicates are left out
            List<Inventory> r = new List<Inventory>();
            if (data.Chest != null && data.Chest.Inventory != null)
            {
                r.Add(data.Chest.Inventory);
            }
            MultiInventoryWidgetData second = data.SecondMultiInventoryData;
            if (second != null && second.inventoriesData != null)
            {
                foreach (InventoryWidgetDataBase x in second.inventoriesData)
                {
                    if (x != null && !(x is BagInventoryWidgetData) && x.Inventory != null && !r.Contains(x.Inventory))
                    {
                        r.Add(x.Inventory);
                    }
                }
            }
            return r;
        }

        /// <summary>
        /// in check mode it returns at the first wanted item found; in execute mode Take never
        /// returns true, so every line and pin is handled; null when the window, plugin, list,
        /// chest data or backpack is missing
        /// </summary>
        static Result Plan(Component win, bool execute)
        {
            Plugin p = Plugin.Instance;
            if (win == null || p == null || p.List == null)
            {
                return null;
            }
            UIBaseChestWindowData data = Traverse.Create(win).Field("data").GetValue<UIBaseChestWindowData>();
            Inventory bag = MainGame.PlayerData != null ? MainGame.PlayerData.Inventory : null;
            if (data == null || bag == null)
            {
                return null;
            }
            List<Inventory> sources = Sources(data);
            Result res = new Result();
            for (int s = 0; s < sources.Count; s++)
            {
                // Shown is filled first so Take can name a source by its index
                res.Shown.Add(SourceName(data, sources, s));
            }

            foreach (BringLine line in p.List.Aggregate(Places.Visible(p.List)))
            {
                // e.g. need 5 while carrying 2 gives missing 3; a group line counts any item of
                // the group and may take any of its ids
                int missing = line.Need - GameApi.BackpackCount(line.Id, line.IsGroup);
                if (missing <= 0)
                {
                    continue;
                }
                List<string> ids = line.IsGroup
                    ? GameApi.GroupDefs(line.Id).Select(d => d.id).ToList()
                    : new List<string> { line.Id };
                if (Take(ids, missing, sources, bag, res, execute))
                {
                    return res; // a check: the button lights as soon as there is anything
                }
            }
            // then what the picked pins still want beyond what is carried
            if (p.TakeForPins != null && p.TakeForPins.Value)
            {
                foreach (AlmanacPins.Need need in AlmanacPins.Current())
                {
                    // pins are handled after the list lines, each wanting its count minus what is
                    // carried
                    int missing = need.Count - AlmanacPins.Carried(need);
                    if (missing > 0 && Take(new List<string>(need.Items), missing, sources, bag, res, execute))
                    {
                        return res;
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// walks the ids in order and, for each, the sources in order until missing reaches 0
        /// </summary>
        static bool Take(List<string> ids, int missing, List<Inventory> sources, Inventory bag, Result res, bool execute)
        {
            foreach (string id in ids)
            {
                ItemDef def = GameBalance.Me.GetData<ItemDef>(id);
                if (def == null)
                {
                    continue;
                }
                for (int s = 0; s < sources.Count && missing > 0; s++)
                {
                    Inventory src = sources[s];
                    bool withChildren = s > 0; // inventories after the chest's own are counted with their children
                    // check mode returns true at the first source holding the id
                    int amount = src.Data.GetTotalCountInInventory(id, null, withChildren);
                    if (amount <= 0)
                    {
                        continue;
                    }
                    res.AnyInStorage = true;
                    if (!execute)
                    {
                        return true; // only checking whether there is anything
                    }
                    // e.g. missing 3, the source holds 10, the bag fits 2: want is 3, fit is 2,
                    // Full is set and 2 are removed
                    int want = Math.Min(missing, amount);
                    // leave what won't fit in the backpack where it is, the backpack's own check is kept
                    int fit = bag.Data.CanAddItemCountToInventory(def, want, true, null, false);
                    if (fit < want)
                    {
                        res.Full = true;
                    }
                    if (fit <= 0)
                    {
                        continue;
                    }
                    int got = 0;
                    // each removed chunk goes to the bag, got counts by how much the chunk shrank
                    foreach (Item chunk in src.RemoveItemById(id, fit, null, null, withChildren))
                    {
                        int before = chunk.Count;
                        bag.AddItemToInventory(chunk, null, false);
                        got += before - chunk.Count;
                        if (chunk.Count > 0)
                        {
                            // the backpack only took part of it, put the rest back instead of deleting it
                            src.AddItemToInventory(chunk, null, false);
                        }
                    }
                    // missing drops by what actually moved; a source is listed in From once
                    if (got > 0)
                    {
                        res.Taken.Add(new KeyValuePair<string, int>(id, got));
                        missing -= got;
                        if (!res.From.Contains(res.Shown[s]))
                        {
                            res.From.Add(res.Shown[s]);
                        }
                    }
                }
                // stops a group line at the ids that already covered it
                if (missing <= 0)
                {
                    break;
                }
            }
            // execute mode always ends here, as does check mode when nothing is found
            return false;
        }

        static string SourceName(UIBaseChestWindowData data, List<Inventory> sources, int s)
        {
            // index 0 uses the chest's id when there is a chest, others their ViewId, with "#" and
            // the index appended so equal names stay apart
            return (s == 0 && data.Chest != null ? data.Chest.id : sources[s].ViewId) + "#" + s;
        }

        // takes what is wanted from the open storage and tells what was taken
        internal static void Do()
        {
            Plugin p = Plugin.Instance;
            try
            {
                Component win = OpenChestWindow();
                if (win == null || p == null || p.List == null)
                {
                    return;
                }
                Result r = Plan(win, true);
                if (r == null)
                {
                    return;
                }
                // one "count name" entry per id and source moved
                string[] taken = r.Taken.Select(kv => kv.Value + " " + GameApi.ItemName(kv.Key, false)).ToArray();
                Plugin.Log.LogInfo("Take from the storage side of " + win.GetType().Name
                    + ": it shows [" + string.Join(", ", r.Shown.ToArray()) + "]"
                    + (taken.Length > 0
                        ? "; took " + string.Join(", ", taken) + " from [" + string.Join(", ", r.From.ToArray()) + "]"
                        : "; took nothing (" + (r.AnyInStorage && r.Full ? "backpack full" : "nothing wanted there") + ")"));
                // nothing moved: the full message is only given when something was in storage and
                // the bag was full
                if (taken.Length == 0)
                {
                    p.Say(r.AnyInStorage && r.Full ? Str.TakeFull : Str.TakeNothing, null);
                    return;
                }
                // the short full note is added when some wanted items stayed behind
                p.Say(Str.TakeDone(string.Join(", ", taken)) + (r.Full ? " " + Str.TakeFullShort : string.Empty), null);
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning("Take from the chest: " + e);
            }
        }
    }
}
