using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using HarmonyLib;
using LazyBearTechnology;
using Newtonsoft.Json.Linq;
using UnityEngine.UI;

namespace GK2ShoppingList
{
    // -------------------------------------------------------------
    // Chests near you that hold what the list needs.
    // -------------------------------------------------------------
    //
    // Above every storage chest in range, we draw a little row of the icons
    // it already holds that the checklist wants. At a glance you know which
    // chest to open and which you can walk past.
    //
    // The row stays off a chest that is Almanac's waypoint target or that
    // Codex has located, so it never stacks on their markers. It is only
    // drawn while the player is close, so a base full of chests does not
    // turn into a wall of icons.
    /// <summary>
    /// The icon row above every nearby chest that holds something the checklist wants. Each row is
    /// screen UI, placed by projecting the chest's bounds through the game camera. The patches notice
    /// when a container changes, so its contents are read again.
    /// </summary>
    internal sealed class ChestIcons
    {
        /// <summary>
        /// The live instance of the chest-icon badge the patches reach for. Set when one is constructed and
        /// cleared when it is destroyed, so the patch callbacks are no-ops rather than errors when the badge has
        /// been turned off.
        /// </summary>
        internal static ChestIcons Instance;

        readonly RectTransform _layer;
        List<WgoData> _storages;
        float _storagesAt = -100;

        readonly Dictionary<WgoData, Chest> _near = new Dictionary<WgoData, Chest>();
        readonly Dictionary<Item, Chest> _byContainer = new Dictionary<Item, Chest>();
        readonly HashSet<Item> _playerContainers = new HashSet<Item>();

        // ids the list needs, with their order of need
        Dictionary<string, int> _wanted;
        string _wantedSig;

        float _nextNear;
        bool _marksDirty = true;
        int _lastCount = -1;
        bool _shown;
        float _avoidAt;
        List<Rect> _avoidRects = new List<Rect>();
        readonly Vector3[] _corners = new Vector3[8];

        /// <summary>
        /// WGO ids that look like storage but are never treated as chests here.
        /// </summary>
        static readonly HashSet<string> NotStorage = new HashSet<string>
        {
            "survey_wgo", "town_supplies", "well_garden_1", "well_garden_2",
        };

        /// <summary>
        /// The game's own lookup of a world object's view by its unique id, which yields null
        /// for an object that is not loaded.
        /// </summary>
        static readonly MethodInfo ViewOf =
            AccessTools.Method(AccessTools.TypeByName("GameScene"), "GetWgoViewGlobal", new System.Type[] { typeof(SGuid) });

        // Almanac's waypoint marker is found and asked over. Cached, and guarded
        // so that a wrong guess about names costs nothing but the avoidance.
        static System.Func<SGuid, bool> _isTarget;
        static bool _isTargetProbed;

        // Almanac's current waypoint answer, via a shared record in the AppDomain.
        // Looked up again at most every two seconds.
        static System.Func<string, bool> _recordTarget;
        static float _recordLookAt = -10f;

        // Whether the Codex locate chip is on a chest. Found by name,
        // reflected. It is always false when Codex is not installed.
        static PropertyInfo _eventsProp;
        static bool _eventsProbed;
        static FieldInfo _eventStr;
        const string CodexLocateEvent = "gk2codex_locate_work";

        sealed class Chest
        {
            public WgoData Data;
            public Component View;
            public Bounds Box;
            public HashSet<string> Holds;       // null until it is read again
            public RectTransform Root;      // null until its row is first drawn
            public string Sig;
            public float MarkAt;            // when Codex's mark is next checked
            public bool Marked;
            public readonly List<string> Items = new List<string>();
        }

        /// <summary>
        /// Starts a new badge layer. The patches reach the badge through <see cref="Instance"/>.
        /// </summary>
        /// <param name="layer">The canvas layer the badges are laid out in, already set full screen.</param>
        public ChestIcons(RectTransform layer)
        {
            _layer = layer;
            Instance = this;
        }

        /// <summary>Removes every badge this one made and stops it answering for the whole mod.</summary>
        public void Destroy()
        {
            foreach (Chest c in _near.Values)
            {
                if (c.Root != null) Object.Destroy(c.Root.gameObject);
            }
            _near.Clear();
            _byContainer.Clear();
            _playerContainers.Clear();
            if (Instance == this) Instance = null;
        }



        // -----------------------------------------------------------
        // Patches. A change to a nearby chest's container marks that chest
        // for reading again; a change to the player's own bags rebuilds the
        // wanted set.
        // -----------------------------------------------------------

        internal static void StoragesChanged() { if (Instance != null) Instance._storages = null; }
        internal static void WantedChanged()   { if (Instance != null) Instance._wanted = null; }

        internal static void ContainerChanged(Item container)
        {
            ChestIcons c = Instance;
            if (c == null || container == null) return;
            Chest ch;
            // A chest container is handled first and returns, so a container that is both a
            // chest's and the player's only marks the chest.
            if (c._byContainer.TryGetValue(container, out ch)) { ch.Holds = null; c._marksDirty = true; return; }
            // What the player carries changes what the list still needs.
            if (c._playerContainers.Contains(container)) c._wanted = null;
        }

        internal static void NearbyChanged()
        {
            ChestIcons c = Instance;
            if (c == null) return;
            foreach (Chest ch in c._near.Values) ch.Holds = null;
            c._marksDirty = true;
        }

        /// <summary>Each patch is applied on its own, so one that fails to bind only logs a
        /// warning rather than taking the others with it.</summary>
        internal static void Patch(Harmony h)
        {
            string[] notify = { "AddItemToInventory", "RemoveItemFromInventory",
                                "RemoveItemFromInventoryByUID", "RemoveItemAt",
                                "InsertItemToInventory", "RemoveAllItems",
                                "GetAndRemoveItemWithEnoughDurability" };
            HarmonyMethod itemPost = new HarmonyMethod(typeof(ChestIcons), "ItemPost");
            foreach (MethodInfo m in AccessTools.GetDeclaredMethods(typeof(Item)))
            {
                if (System.Array.IndexOf(notify, m.Name) < 0) continue;
                try { h.Patch(m, postfix: itemPost); }
                catch (System.Exception e) { Plugin.Log.LogWarning("Chest icons patch " + m.Name + ": " + e.Message); }
            }
            try
            {
                MethodInfo m = AccessTools.Method(typeof(Item), "TakeAllItemsExistingInMeFromOtherInventory");
                if (m != null) h.Patch(m, postfix: new HarmonyMethod(typeof(ChestIcons), "TakeAllPost"));
            }
            catch (System.Exception e) { Plugin.Log.LogWarning("Chest icons patch TakeAll: " + e.Message); }

            // An item added through the multi-inventory may land in any nearby
            // chest, so all of them are read again.
            HarmonyMethod nearby = new HarmonyMethod(typeof(ChestIcons), "NearbyPost");
            foreach (MethodInfo m in new[] { AccessTools.Method(typeof(MultiInventory), "AddItem"),
                                             AccessTools.Method(typeof(MultiInventory), "TryAddItem") })
            {
                if (m == null) continue;
                try { h.Patch(m, postfix: nearby); }
                catch (System.Exception e) { Plugin.Log.LogWarning("Chest icons patch " + m.Name + ": " + e.Message); }
            }

            // Collecting a resource drop changes what the player carries, so
            // the wanted set is rebuilt.
            try
            {
                MethodInfo m = AccessTools.Method(typeof(PlayerData), "CollectResDrop");
                if (m != null) h.Patch(m, postfix: new HarmonyMethod(typeof(ChestIcons), "WantedPost"));
            }
            catch (System.Exception e) { Plugin.Log.LogWarning("Chest icons patch CollectResDrop: " + e.Message); }
        }

        static void ItemPost(Item __instance) { try { ContainerChanged(__instance); } catch { } }
        static void TakeAllPost(Item __instance, Item __0) { try { ContainerChanged(__instance); ContainerChanged(__0); } catch { } }
        static void NearbyPost() { try { NearbyChanged(); } catch { } }
        static void WantedPost() { try { WantedChanged(); } catch { } }

        // -----------------------------------------------------------
        // The tick.
        // -----------------------------------------------------------

        /// <summary>
        /// Rebuilds the wanted set when the list changes, finds the nearby chests twice a second,
        /// re-reads the chests marked for it, and lays the icons out.
        /// </summary>
        /// <param name="list">The active checklist, or null when there is none.</param>
        /// <param name="canShow">Whether the game itself is showing the HUD right now.</param>
        /// <param name="uiScale">The game's canvas scale, to convert screen pixels into the layer's units.</param>
        /// <remarks>
        /// The wanted set is keyed on the list's revision and its place filter rather than on
        /// time, so it is rebuilt exactly when something it depends on changes. While the feature
        /// is off, the HUD is hidden or the list is empty, every badge is hidden.
        /// </remarks>
        public void Tick(ShoppingList list, bool canShow, float uiScale)
        {
            if (!Plugin.Instance.ChestIconsOn.Value || !canShow || list == null || list.Tasks.Count == 0)
            {
                // Rows are hidden rather than destroyed, so they come back without a redraw when
                // the HUD or list returns.
                if (_shown) { SetAll(false); _shown = false; }
                return;
            }
            try
            {
                string sig = list.Revision + "|" + Places.Filter;
                // Marking the chests dirty makes every row refilter against the new wanted set
                // without reading any chest's contents again.
                if (_wanted == null || sig != _wantedSig) { _wanted = Wanted(list); _wantedSig = sig; _marksDirty = true; }

                // The nearby scan runs on unscaled time, so it keeps its half-second pace while
                // the game is paused or slowed.
                if (Time.unscaledTime >= _nextNear) { _nextNear = Time.unscaledTime + 0.5f; UpdateNear(); }
                if (_marksDirty) { _marksDirty = false; UpdateMarks(); }
            }
            catch (System.Exception e) { Plugin.LogThrottled("Chest icons: " + e.Message); }

            // _shown is set even when the update above threw, so the rows keep being placed from
            // their last known state.
            _shown = true;
            Place(uiScale);
        }

        void SetAll(bool active)
        {
            foreach (Chest c in _near.Values)
                if (c.Root != null && c.Root.gameObject.activeSelf != active) c.Root.gameObject.SetActive(active);
        }


        // -----------------------------------------------------------
        // What the list wants, and what each chest already holds.
        // -----------------------------------------------------------

        /// <summary>
        /// The distinct item ids the visible tasks still need, mapped to the order in which they
        /// are first needed. Lines already covered by the backpack are skipped, and a group line
        /// adds every item of its group. Also collects the player's own containers.
        /// </summary>
        /// <param name="list">The list whose remaining tasks are read.</param>
        Dictionary<string, int> Wanted(ShoppingList list)
        {
            Dictionary<string, int> map = new Dictionary<string, int>();
            int order = 0;
            foreach (BringLine bl in list.Aggregate(Places.Visible(list)))
            {
                if (bl == null || string.IsNullOrEmpty(bl.Id)) continue;
                // A group line is counted across its whole group, so any mix of group members in
                // the backpack can cover it.
                if (GameApi.BackpackCount(bl.Id, bl.IsGroup) >= bl.Need) continue;   // already in hand

                // Ids are numbered by first appearance only, so an id needed by several lines
                // keeps its earliest order.
                if (!bl.IsGroup) { if (!map.ContainsKey(bl.Id)) map[bl.Id] = order++; continue; }

                foreach (ItemDef def in GameApi.GroupDefs(bl.Id))
                    if (def != null && !string.IsNullOrEmpty(def.id) && !map.ContainsKey(def.id)) map[def.id] = order++;
            }
            _playerContainers.Clear();
            try { AddContainers(MainGame.PlayerData.Inventory.Data, _playerContainers, 0); }
            catch { }
            return map;
        }

        /// <summary>
        /// An item and every bag inside it, up to three bags deep.
        /// </summary>
        static void AddContainers(Item item, HashSet<Item> into, int depth)
        {
            if (item == null) return;
            into.Add(item);
            // Depth starts at zero for the outer container, so it and at most three levels of
            // nested bags are collected.
            if (depth >= 3 || item.Inventory == null) return;
            foreach (Item child in item.Inventory)
                if (child != null && !child.IsEmpty && child.IsBag) AddContainers(child, into, depth + 1);
        }

        // -----------------------------------------------------------
        // The world's storage chests.
        // -----------------------------------------------------------
        /// <summary>
        /// True for the crow nest, and for a definition that is an item output storage with the
        /// drying interaction. A check that throws counts as not an output storage.
        /// </summary>
        /// <param name="def">The chest's definition, which may be null.</param>
        static bool IsOutputStorage(WGODef def)
        {
            if (def != null && def.id == "crow_nest") return true;
            try
            {
                return def.conveyorType == ConveyorElementType.Item_Output_Storage
                    && def.interactionType == WGODef.InteractionType.drying;
            }
            catch { return false; }
        }

        /// <summary>
        /// The world's storage wgos across every scene, loaded or not. Cached for a minute, or
        /// until <see cref="StoragesChanged"/> clears it.
        /// </summary>
        List<WgoData> Storages()
        {
            // The cache lasts sixty seconds of unscaled time; it can also be cleared sooner
            // through StoragesChanged.
            if (_storages != null && Time.unscaledTime - _storagesAt < 60f) return _storages;

            List<WgoData> list = new List<WgoData>();
            foreach (GameSceneData sceneData in MainGame.Instance.GameSave.worldData.gameSceneDataList)
            {
                if (sceneData == null || sceneData.wgoDataList == null) continue;
                foreach (WgoData w in sceneData.wgoDataList)
                {
                    if (w == null || string.IsNullOrEmpty(w.id) || NotStorage.Contains(w.id)) continue;
                    WGODef def = null;
                    try { def = w.Definition; } catch { }
                    if (def == null) continue;

                    if (!def.OpenInMultiInventory && !IsOutputStorage(def)) continue;
                    // A storage that points at another wgo's inventory is skipped, so the same
                    // contents are never shown twice; if the check throws, the storage is kept.
                    try { if (def.hasRefToOtherWgoInventory) continue; } catch { }

                    list.Add(w);
                }
            }
            _storages = list;
            _storagesAt = Time.unscaledTime;
            return list;
        }

        /// <summary>
        /// Decides which storage chests are within range on the ground plane and have a loaded,
        /// active view. A chest newly in range, or whose view changed, gets its bounds measured and
        /// is marked for reading; a chest that left has its row destroyed.
        /// </summary>
        private void UpdateNear()
        {
            Vector3 me;
            try { me = MainGame.PlayerData.position.Value; } catch { return; }

            // The range never goes below one world unit, even when the setting is zero or
            // negative.
            float maxD = Mathf.Max(1f, Plugin.Instance.ChestIconRange.Value);
            float maxD2 = maxD * maxD;

            HashSet<WgoData> live = new HashSet<WgoData>();
            foreach (WgoData data in Storages())
            {
                Vector3 p;
                try { p = data.Position; } catch { continue; }

                float dx = p.x - me.x, dz = p.z - me.z;
                // Distance is measured on the ground plane only, so a chest on a different floor
                // directly overhead still counts as near. With a range of 10, dx 6 and dz 8 give
                // 100, which is just inside.
                if (dx * dx + dz * dz > maxD2) continue;

                Component view = null;
                try { view = ViewOf != null
                    ? ViewOf.Invoke(null, new object[] { data.UniqueId }) as Component : null; }
                catch { }
                if (view == null || !view.gameObject.activeInHierarchy) continue;
                live.Add(data);

                Chest c;
                // A chest whose view changed, for instance after its scene was reloaded, is
                // treated like a new one, since its old bounds and contents may no longer match.
                if (!_near.TryGetValue(data, out c) || c.View != view)
                {
                    // c is null only when the chest was not yet in the dictionary; otherwise the
                    // existing entry, and with it its row, is reused.
                    if (c == null) _near[data] = c = new Chest { Data = data };
                    c.View = view; c.Box = Bounds(view); c.Holds = null; _marksDirty = true;
                }
            }

            List<WgoData> gone = null;
            // Removal is collected first because the dictionary cannot be changed while its keys
            // are being walked.
            foreach (WgoData key in _near.Keys) if (!live.Contains(key)) (gone ?? (gone = new List<WgoData>())).Add(key);
            if (gone != null)
            {
                foreach (WgoData key in gone)
                {
                    Chest c = _near[key];
                    if (c.Root != null) Object.Destroy(c.Root.gameObject);
                    _near.Remove(key);
                }
                _marksDirty = true;
            }
        }

        /// <summary>Looking inside a chest is a walk over its items, so it happens only when a chest
        /// newly comes into range or one of its containers changes, and never per frame.</summary>
        void UpdateMarks()
        {
            // The container map is rebuilt in full each time so that bags moved into or out of a
            // chest, or chests that left range, stop pointing at a stale entry.
            _byContainer.Clear();
            int marked = 0;
            foreach (Chest c in _near.Values)
            {
                Item root = null;
                try { root = c.Data.Inventory != null ? c.Data.Inventory.Data : null; } catch { }
                if (root != null)
                {
                    HashSet<Item> all = new HashSet<Item>();
                    AddContainers(root, all, 0);
                    foreach (Item i in all) _byContainer[i] = c;

                    // Only chests whose holdings were cleared are walked again; the rest keep
                    // their set, and only their shown items are refiltered against the current
                    // wanted set.
                    if (c.Holds == null) { c.Holds = new HashSet<string>(); Read(root.Inventory, c.Holds, 0); }
                }
                c.Items.Clear();
                // Listed in the order the list needs the items, so the most
                // urgent ones are the leftmost.
                if (c.Holds != null && _wanted != null)
                {
                    List<KeyValuePair<string, int>> want = new List<KeyValuePair<string, int>>();
                    foreach (string id in c.Holds)
                    {
                        int order;
                        if (_wanted.TryGetValue(id, out order)) want.Add(new KeyValuePair<string, int>(id, order));
                    }
                    want.Sort((a, b) => a.Value.CompareTo(b.Value));
                    foreach (KeyValuePair<string, int> e in want) c.Items.Add(e.Key);
                }
                if (c.Items.Count > 0) marked++;
            }

            // Logging only when the count changes keeps a steady state from writing a line on
            // every re-read.
            if (marked != _lastCount)
            {
                _lastCount = marked;
                Plugin.Log.LogInfo("Chest icons: " + marked + " of " + _near.Count
                    + " chest(s) nearby hold something the list needs");
            }
        }

        // Every item id held, down to three bags deep.
        static void Read(List<Item> items, HashSet<string> into, int depth)
        {
            if (items == null) return;
            foreach (Item it in items)
            {
                if (it == null || it.IsEmpty) continue;
                string id = null;
                try { id = it.Definition != null ? it.Definition.id : null; } catch { }
                // Stacks with a count of zero are not counted as held.
                if (!string.IsNullOrEmpty(id) && it.Count > 0) into.Add(id);

                // Each nested bag is read in its own guard, so one bag that throws loses only its
                // own contents, not those of the chest.
                if (depth < 3 && it.IsBag) { try { Read(it.Inventory, into, depth + 1); } catch { } }
            }
        }

        /// <summary>
        /// The combined world-space bounds of every renderer in a view, skipping disabled ones and
        /// particle renderers, which are recognised by their type name. Returns a zero bounds at the
        /// view's own position when there are no renderers at all.
        /// </summary>
        /// <param name="v">The game object to measure.</param>
        static Bounds Bounds(Component v)
        {
            bool any = false;
            Bounds b = new Bounds(v.transform.position, Vector3.zero);
            foreach (Renderer r in v.GetComponentsInChildren<Renderer>(false))
            {
                if (r == null || !r.enabled) continue;
                // The type is matched by name so that the particle module is never referenced
                // directly; drifting particles would otherwise stretch the bounds and lift the
                // row.
                if (r.GetType().Name == "ParticleSystemRenderer") continue;
                if (!any) { b = r.bounds; any = true; } else b.Encapsulate(r.bounds);
            }
            return b;
        }

        /// <summary>True when this chest is Almanac's current waypoint target.</summary>
        /// <remarks>
        /// Almanac's shared-record waypoint answer is read first, looked up again at most every two
        /// seconds and compared by the unique id's string. Without it, the marker's own IsTarget is
        /// found by name and cached. The whole check is guarded and returns false on any failure,
        /// so a miss costs only the avoidance.
        /// </remarks>
        /// <param name="data">The chest to check against the current waypoint target.</param>
        static bool IsWaypointTarget(WgoData data)
        {
            if (data == null) return false;
            try
            {
                float now = Time.unscaledTime;
                // The record is looked up again every two seconds so that an Almanac loaded or
                // reloaded later is still picked up; in between, the cached delegate is reused.
                if (now >= _recordLookAt)
                {
                    _recordLookAt = now + 2f;
                    _recordTarget = null;
                    IDictionary<string, object> record =
                        System.AppDomain.CurrentDomain.GetData("gk2.almanac.v1") as IDictionary<string, object>;
                    if (record != null)
                    {
                        bool taken = false;
                        try
                        {
                            // The shared record is locked while it is read, using the dictionary
                            // itself as the lock, so the read does not race another mod that
                            // writes to it.
                            System.Threading.Monitor.Enter(record, ref taken);
                            object contract;
                            if (record.TryGetValue("waypointTarget", out contract))
                                _recordTarget = contract as System.Func<string, bool>;
                        }
                        finally { if (taken) System.Threading.Monitor.Exit(record); }
                    }
                }
                // When the record answers, the reflected fallback below is never tried.
                if (_recordTarget != null) return _recordTarget(data.UniqueId.ToString());
            }
            catch { return false; }
            try
            {
                if (_isTarget == null)
                {
                    // The probe runs once; if it fails, no further lookups are made for the rest
                    // of the session.
                    if (_isTargetProbed) return false;
                    _isTargetProbed = true;
                    if (!BepInEx.Bootstrap.Chainloader.PluginInfos.ContainsKey("gk2.Almanac")) return false;
                    System.Type t = AccessTools.TypeByName("Almanac.Hud.Waypoint");
                    MethodInfo m = t == null ? null
                        : AccessTools.Method(t, "IsTarget", new[] { typeof(SGuid) });
                    if (m == null) return false;
                    _isTarget = (System.Func<SGuid, bool>)System.Delegate.CreateDelegate(
                        typeof(System.Func<SGuid, bool>), m);
                }
                return data != null && _isTarget(data.UniqueId);
            }
            catch { return false; }
        }

        // -----------------------------------------------------------
        // Placing them.
        // -----------------------------------------------------------
        /// <summary>
        /// Moves each marked chest's row to the screen point just above its bounds, redrawing a row
        /// only when its icons, size or row length changed.
        /// </summary>
        /// <param name="uiScale">The canvas scale factor, to convert screen pixels into the layer's own units.</param>
        /// <remarks>
        /// Hides the row rather than destroying it when the chest is off screen, holds nothing
        /// wanted, or is the waypoint target, since all three are common and transient.
        /// </remarks>
        void Place(float uiScale)
        {
            Plugin p = Plugin.Instance;
            if (uiScale <= 0f) uiScale = 1f;
            float size = Mathf.Clamp(p.ChestIconSize.Value, 4f, 64f);
            // One pixel of gap per sixteen pixels of icon, never under one: a size of 32 gives a
            // gap of 2, and a size of 8 still gives 1.
            float gap = Mathf.Max(1f, Mathf.Round(size / 16f));
            int max = Mathf.Clamp(p.ChestIconMax.Value, 1, 8);
            int perRow = Mathf.Clamp(p.ChestIconRow.Value, 1, 8);
            Vector2 nudge = new Vector2(p.ChestIconOffsetX.Value, p.ChestIconOffsetY.Value);

            if (Time.unscaledTime >= _avoidAt)
            {
                // Almanac's rectangles are fetched at most four times a second and shared by every
                // chest in this pass.
                _avoidAt = Time.unscaledTime + 0.25f;
                _avoidRects = Plugin.AlmanacRects();
            }

            foreach (Chest c in _near.Values)
            {
                Vector2 top;
                if (c.Items.Count == 0 || c.View == null || !c.View.gameObject.activeInHierarchy
                    || !TopOnScreen(c.Box, out top)
                    // Almanac draws its own marker on a waypoint target, so
                    // ours stays off it and the two never stack up.
                    || IsWaypointTarget(c.Data))
                {
                    if (c.Root != null && c.Root.gameObject.activeSelf) c.Root.gameObject.SetActive(false);
                    continue;
                }

                int n = Mathf.Min(max, c.Items.Count);
                // The signature includes the size and row length as well as the shown ids, so
                // changing either setting redraws every row without any chest being read again.
                // For three items at size 24 and four per row it reads "a,b,c|24|4".
                string sig = string.Join(",", c.Items.GetRange(0, n).ToArray()) + "|" + size + "|" + perRow;
                if (c.Root == null) c.Root = UiKit.Rect("Chest", _layer);
                // Drawing destroys and recreates every cell, so it runs only when the signature
                // differs; moving the row each frame is just an anchored position write.
                if (c.Sig != sig) { Draw(c, n, size, gap, perRow); c.Sig = sig; }

                c.Root.anchoredPosition = (top / uiScale) + nudge;

                // The row's anchored position is in layer units, but Covers compares against
                // Almanac's rectangles in screen pixels, so both the top point and the nudge are
                // taken back into pixels here. With a scale of 2 and a nudge of (0, 10), the row
                // is tested at top plus (0, 20) pixels.
                bool cover = Covers(c, top + nudge * uiScale, uiScale);    // screen pixels here
                // Toggling only on a change avoids calling SetActive every frame, which would
                // rebuild the canvas even when nothing moved.
                if (c.Root.gameObject.activeSelf == cover) c.Root.gameObject.SetActive(!cover);
            }
        }

        /// <summary>
        /// Whether a row should hide to stay out of the way: true for a chest Codex has located, and
        /// true when the row would overlap one of Almanac's on-screen rectangles (padded by four
        /// pixels). Codex's mark is asked again at most four times a second.
        /// </summary>
        /// <param name="c">The chest's state.</param>
        /// <param name="at">The row's bottom centre in screen pixels.</param>
        /// <param name="uiScale">The canvas scale factor, to scale the row's own size into screen pixels.</param>
        bool Covers(Chest c, Vector2 at, float uiScale)
        {
            if (c.Root == null) return false;

            // Codex locating this chest is asked, not remembered: it lives in
            // the chest's world state and is gone the moment it is cleared there.
            if (Time.unscaledTime >= c.MarkAt)
            {
                // The mark is read at most four times a second per chest, since it means walking
                // the chest's event list by reflection.
                c.MarkAt = Time.unscaledTime + 0.25f;
                c.Marked = HasLocateMark(c.Data);
            }
            if (c.Marked) return true;

            if (_avoidRects.Count == 0) return false;

            // The row's size is in layer units, so it is multiplied by the scale to compare in
            // pixels; the rectangle starts at the bottom centre and extends upward.
            float w = c.Root.sizeDelta.x * uiScale, h = c.Root.sizeDelta.y * uiScale;
            Rect mine = new Rect(at.x - w * 0.5f, at.y, w, h);
            foreach (Rect r in _avoidRects)
                if (mine.Overlaps(new Rect(r.x - 4f, r.y - 4f, r.width + 8f, r.height + 8f))) return true;
            return false;
        }

        /// <summary>
        /// Whether Codex is currently marking this chest as located, read from its event list by
        /// reflection, because Codex is an optional dependency. The property lookup is cached on first
        /// use. Returns false on any failure, which leaves the row visible.
        /// </summary>
        /// <param name="w">The world object to check.</param>
        static bool HasLocateMark(WgoData w)
        {
            try
            {
                if (!_eventsProbed)
                {
                    _eventsProbed = true;
                    _eventsProp = AccessTools.Property(typeof(WgoData), "Events");
                }
                System.Collections.IList events = _eventsProp != null ? _eventsProp.GetValue(w, null) as System.Collections.IList : null;
                if (events == null) return false;
                foreach (object e in events)
                {
                    if (e == null) continue;
                    // The field is looked up from the first event's type and then cached, on the
                    // assumption that every event shares that type.
                    if (_eventStr == null) _eventStr = AccessTools.Field(e.GetType(), "str");
                    if (_eventStr != null && (_eventStr.GetValue(e) as string) == CodexLocateEvent) return true;
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// The little box behind the icons, drawn in the game's own slot art. It is
        /// sized to the icons, wraps to further rows after the configured row length,
        /// and is centred so a one-item row lines up over the chest.
        /// </summary>
        /// <param name="c">The chest whose row this is.</param>
        /// <param name="n">The number of icons to draw, already clamped to the configured maximum.</param>
        /// <param name="size">Each icon's size.</param>
        /// <param name="gap">The gap between adjacent cells.</param>
        /// <param name="perRow">How many icons sit on a row before the next row wraps.</param>
        static void Draw(Chest c, int n, float size, float gap, int perRow)
        {
            RectTransform r = c.Root;
            for (int i = r.childCount - 1; i >= 0; i--) Object.Destroy(r.GetChild(i).gameObject);

            r.anchorMin = r.anchorMax = Vector2.zero;
            // The pivot at the bottom centre makes the anchored position the row's bottom middle,
            // which is the point Covers assumes when it builds the row's rectangle.
            r.pivot = new Vector2(0.5f, 0f);     // centred, resting just above the chest's top

            // Each slot cell sits a little larger than the icon, so the icon
            // fills it instead of floating in padding.
            float cell = size + 2f * Mathf.Round(size / 6f);     // the effective size of a slot cell
            // rows is a ceiling division: five items at four per row give two rows, and four items
            // give exactly one. n is at least one here, since Place never draws an empty row.
            int cols = Mathf.Min(perRow, n), rows = (n + perRow - 1) / perRow;
            r.sizeDelta = new Vector2(cols * cell + (cols - 1) * gap, rows * cell + (rows - 1) * gap);

            for (int i = 0; i < n; i++)
            {
                int row = i / perRow, col = i % perRow;
                // A short last row is centred, so a lone item sits over the chest.
                int inRow = Mathf.Min(perRow, n - row * perRow);
                // Half of the missing columns is added to the column index, so in a four-wide row
                // a last row of one item sits at column 1.5, under the middle of the row above.
                float x = (col + (cols - inRow) * 0.5f) * (cell + gap);
                // y counts upward from the bottom pivot, so the first row is placed highest and
                // later rows wrap below it.
                float y = (rows - 1 - row) * (cell + gap);

                RectTransform cellRt = UiKit.Rect("Cell", r);
                UiKit.Place(cellRt, Vector2.zero, Vector2.zero, new Vector2(x, y), new Vector2(cell, cell));
                UiKit.Img(cellRt, "comm-craft_item_cell", false);

                RectTransform iconRt = UiKit.Rect("Icon", cellRt);
                UiKit.Place(iconRt, new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(size, size));
                UiKit.Icon(iconRt, GameApi.ItemIcon(c.Items[i], false));
            }
        }

        /// <summary>
        /// The screen position just above a chest. False when any of its eight corners is behind
        /// the camera, or the point is too far off screen. The horizontal centre is taken from the
        /// corners' minimum and maximum x, and the height from their highest y.
        /// </summary>
        /// <param name="b">The chest's world-space bounds.</param>
        /// <param name="top">Receives the row's anchor point in screen pixels.</param>
        bool TopOnScreen(Bounds b, out Vector2 top)
        {
            top = Vector2.zero;
            Vector3 mn = b.min, mx = b.max;
            _corners[0] = new Vector3(mn.x, mn.y, mn.z);
            _corners[1] = new Vector3(mx.x, mn.y, mn.z);
            _corners[2] = new Vector3(mn.x, mx.y, mn.z);
            _corners[3] = new Vector3(mx.x, mx.y, mn.z);
            _corners[4] = new Vector3(mn.x, mn.y, mx.z);
            _corners[5] = new Vector3(mx.x, mn.y, mx.z);
            _corners[6] = new Vector3(mn.x, mx.y, mx.z);
            _corners[7] = new Vector3(mx.x, mx.y, mx.z);

            float minX = float.MaxValue, maxX = float.MinValue, maxY = float.MinValue;
            for (int i = 0; i < 8; i++)
            {
                Vector3 s;
                try { s = CameraSystem.WorldToScreenPoint(_corners[i]); } catch { return false; }
                if (s.z < 0) return false;
                if (s.x < minX) minX = s.x;
                if (s.x > maxX) maxX = s.x;
                if (s.y > maxY) maxY = s.y;
            }
            top = new Vector2((minX + maxX) * 0.5f, maxY);
            // The margin lets a row whose anchor sits just past an edge stay drawn while part of
            // it is still visible; the top margin is larger because the row extends upward from
            // the anchor. For a 1920 by 1080 screen, x must lie between -50 and 1970 and y between
            // -50 and 1160.
            return top.x > -50f && top.x < Screen.width + 50f && top.y > -50f && top.y < Screen.height + 80f;
        }
    }
}
