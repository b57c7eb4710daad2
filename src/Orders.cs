using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace GK2ShoppingList
{
    /// <summary>
    /// One vendor order as the vendors screen shows it, already counted: what the game
    /// has credited, and how much of the item stands on town pallets in the warehouse
    /// and the cellar together.
    /// </summary>
    internal sealed class OrderInfo
    {
        public int Slot;                 // index in the game's list of current orders
        public string VendorId;
        public string VendorName;        // the vendor's localized name
        public Sprite Portrait;          // the vendor definition's icon
        public string ItemId;
        public int Need;
        public int Delivered;            // what the game has credited to the order
        public int OnPallets;            // items on town pallets in the warehouse and cellar
        public bool Urgent;
        public bool Finished;
        public int Reward;               // happiness, from the definition

        // A normal order counts both the credited part and what stands on pallets;
        // an urgent one counts the pallets only.
        public int Progress { get { return Finished ? Need : (Urgent ? OnPallets : Delivered + OnPallets); } }
        public bool Done { get { return Finished || Progress >= Need; } }
        // Not finished yet, but enough is counted to fill it.
        public bool WaitingForCount { get { return !Finished && Progress >= Need; } }
        /// <summary>
        /// Never below 0, even when pallets hold more than the order asks.
        /// </summary>
        public int Left { get { return Math.Max(0, Need - Progress); } }
    }

    internal static class Orders
    {
        /// <summary>The id of the order day.</summary>
        public const string OrderDay = "day_pride";

        private const string WarehouseZone = "warehouse";
        private const string CellarZone = "warehouse_cellar";
        public const int WeekLength = 6;

        /// <summary>Every day id the game lists (LazyConsts.ConstDefs.AllDays).</summary>
        public static string[] DayIds()
        {
            try { return LazyConsts.ConstDefs.AllDays ?? new string[0]; }
            catch { return new string[0]; }
        }

        /// <summary>1..6, the value the game compares days by (ConstDef.Get(...).IntValue).</summary>
        public static int DayNumberOf(string dayId)
        {
            if (string.IsNullOrEmpty(dayId)) return -1;
            try
            {
                ConstDef def = ConstDef.Get(dayId);
                if (def == null) return -1;
                int n = def.IntValue;
                // Any value outside 1..6 counts as no day, so Week and DaysUntil leave it out.
                return n >= 1 && n <= WeekLength ? n : -1;
            }
            catch { return -1; }
        }

        /// <summary>The game's CurrentDayNumber, or -1 when there is none.</summary>
        public static int Today()
        {
            try { EnvironmentData env = Env(); return env != null ? env.CurrentDayNumber : -1; }
            catch { return -1; }
        }

        public static string TodayId()
        {
            int n = Today();
            if (n < 0) return null;
            foreach (string id in DayIds()) if (DayNumberOf(id) == n) return id;
            return null;
        }

        /// <summary>The day ids in week order, missing ones left out.</summary>
        public static List<string> Week()
        {
            // Slot by the game's own 1..6 number, not by list position. A day with no
            // number stays out.
            List<string> week = new List<string>();
            // Index 0 stays unused so slots line up with the 1-based day numbers; two ids with one
            // number keep the last one seen.
            string[] slots = new string[WeekLength + 1];
            foreach (string id in DayIds())
            {
                int n = DayNumberOf(id);
                if (n >= 1 && n <= WeekLength) slots[n] = id;
            }
            for (int n = 1; n <= WeekLength; n++) if (slots[n] != null) week.Add(slots[n]);
            return week;
        }

        public static int DaysUntil(string dayId)
        {
            int today = Today(), day = DayNumberOf(dayId);
            if (today < 0 || day < 0) return -1;
            // Adding WeekLength keeps the C# remainder non-negative: today 5 and day 2 gives (-3 %
            // 6 + 6) % 6 = 3.
            return ((day - today) % WeekLength + WeekLength) % WeekLength;
        }

        /// <summary>
        /// True on the order day only; -1 when either day is unknown never equals 0.
        /// </summary>
        public static bool OrderDayToday() { return DaysUntil(OrderDay) == 0; }

        public static string DayIcon(string dayId)
        {
            if (string.IsNullOrEmpty(dayId)) return "";
            try { return UIExtensions.FontIcon(dayId); } catch { return ""; }
        }

        private static EnvironmentData Env()
        {
            MainGame mg = MainGame.Instance;
            GameSave save = mg != null ? mg.GameSave : null;
            return save != null ? save.environmentData : null;
        }

        /// <summary>
        /// Today's orders, read off the game's own list. Slot is the index in that list.
        /// </summary>
        public static List<OrderInfo> Current()
        {
            List<OrderInfo> list = new List<OrderInfo>();
            try
            {
                MainGame mg = MainGame.Instance;
                GameSave save = mg != null ? mg.GameSave : null;
                VendorSystem sys = save != null ? save.vendorSystem : null;
                if (sys == null) return list;
                List<ValueTuple<VendorOrderData, Vendor>> raw = sys.GetCurrentOrders();
                if (raw == null) return list;

                // i stays the index in the game's list even when entries are skipped, so Slot may
                // have gaps.
                for (int i = 0; i < raw.Count; i++)
                {
                    VendorOrderData data = raw[i].Item1;
                    Vendor vendor = raw[i].Item2;
                    if (data == null) continue;
                    VendorOrderDef def = null;
                    try { def = data.Definition; } catch { }
                    // Orders with no definition or no item id are left out entirely.
                    if (def == null || string.IsNullOrEmpty(def.itemId)) continue;

                    OrderInfo info = new OrderInfo
                    {
                        Slot = i,
                        ItemId = def.itemId,
                        Need = def.count,
                        Urgent = def.isUrgent,
                        Finished = data.State == VendorOrderState.Finished,
                        Delivered = Delivered(data),
                        // the city's own pallets only
                        OnPallets = OnPallets(def.itemId),
                        Reward = Reward(def),
                        VendorName = vendor != null ? VendorName(vendor) : null,
                        Portrait = vendor != null ? Portrait(vendor) : null
                    };
                    if (vendor != null) info.VendorId = vendor.id;
                    list.Add(info);
                }
            }
            catch (Exception ex) { Plugin.Log.LogWarning("Orders: " + ex.Message); }
            return list;
        }

        /// <summary>How much the game has credited to the order (order.Count), read once.</summary>
        private static int Delivered(VendorOrderData data)
        {
            // A negative count from the game reads as 0.
            try { return Math.Max(0, data.Count); }
            catch { return 0; }
        }

        private static int Reward(VendorOrderDef def)
        {
            try { return def.happinessReward != null ? def.happinessReward.EvaluateInt() : 0; }
            catch { return 0; }
        }

        /// <summary>
        /// Items of this exact id on town pallets in the warehouse and the cellar zones.
        /// </summary>
        public static int OnPallets(string itemId)
        {
            int total = 0;
            try
            {
                WorldData w = MainGame.WorldData;
                if (w == null) return 0;
                total += Count(w.GetWorldZoneDataById(WarehouseZone), itemId);
                total += Count(w.GetWorldZoneDataById(CellarZone), itemId);
            }
            catch { }
            return total;
        }

        private static int Count(WorldZoneData zone, string itemId)
        {
            try { return zone == null ? 0 : zone.CountItemsOnTownPalettes(itemId); }
            catch { return 0; }
        }

        /// <summary>
        /// The vendor's name for the game's own language. A localization miss comes
        /// back as the key itself, which is worth less than saying nothing.
        /// </summary>
        public static string VendorName(Vendor vendor)
        {
            if (vendor == null) return null;
            string id = vendor.id;
            string name = GameApi.L(id);
            // The localizer gives back the key itself on a miss, so that counts as no name.
            if (!string.IsNullOrEmpty(name) && name != id) return name;
            // Fall back to the name of the vendor's town building at its current tier,
            // or its first one.
            try
            {
                // Tier 0 or below is treated as tier 1, so the first matching building is chosen.
                int want = Math.Max(1, vendor.CurTier);
                List<TownBuildingDef> defs = GameBalance.Me.townBuildingDefs;
                if (defs != null)
                {
                    string any = null, atTier = null;
                    int seen = 0;
                    foreach (TownBuildingDef d in defs)
                    {
                        if (d == null || d.vendorId != id) continue;
                        seen++;
                        if (any == null) any = d.id;
                        // Tier N picks the Nth building for this vendor in list order; with fewer
                        // buildings than the tier, the first one is used.
                        if (seen == want) { atTier = d.id; break; }
                    }
                    string key = atTier ?? any;
                    if (key != null)
                    {
                        string named = GameApi.L(key);
                        if (!string.IsNullOrEmpty(named) && named != key) return named;
                    }
                }
            }
            catch { }
            // Only when nothing else has a name does the raw vendor id come back.
            return id;
        }

        private static Sprite Portrait(Vendor vendor)
        {
            try { VendorDef def = vendor.Definition; return def != null ? def.Icon : null; }
            catch { return null; }
        }

        /// <summary>The ids the game asks for on its order screen (unlockedVendorsForOrders).</summary>
        public static List<string> UnlockedVendors()
        {
            try
            {
                MainGame mg = MainGame.Instance;
                GameSave save = mg != null ? mg.GameSave : null;
                KnowledgeSystem k = save != null ? save.knowledgeSystem : null;
                List<string> l = k != null ? k.unlockedVendorsForOrders : null;
                // A copy, so callers cannot change the game's list through it.
                return l != null ? new List<string>(l) : new List<string>();
            }
            catch { return new List<string>(); }
        }
    }
}
