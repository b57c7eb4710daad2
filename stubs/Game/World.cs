// Stand-in for the game's running state (the game and its save, the world's zones and objects,
// inventories, the player, quests, vendors and save slots), used because the game can't be had
// here. GameSim builds it from game.json.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

public class MainGame
{
    public enum GameState { mainMenu, loading, inGame }

    public static MainGame Instance { get; internal set; }
    public static PlayerData PlayerData { get; internal set; }
    public static WorldData WorldData => Instance != null && Instance.GameSave != null ? Instance.GameSave.worldData : null;
    public static bool IsGamePaused { get; internal set; }
    public static PlayerController PlayerController { get; internal set; } = new PlayerController();

    public GameState gameState = GameState.mainMenu;
    public SaveSlotData SaveSlotData { get; internal set; }
    public GameSave GameSave { get; internal set; }

    // A new game: the world as game.json has it, in a save slot of its own.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void StartNewGame()
    {
        GameSim.BuildWorld();
        int n = 1;
        while (SaveSystem.SaveSlotDataList.Any(s => s.slotName == "slot" + n)) n++;
        SaveSlotData = new SaveSlotData { slotName = "slot" + n };
        SaveSystem.SaveSlotDataList.Add(SaveSlotData);
        gameState = GameState.inGame;
    }
}

public class PlayerController
{
    public bool IsControlsEnabled = true;
}

public class SaveSlotData
{
    public string slotName;
}

public static class SaveSystem
{
    public static List<SaveSlotData> SaveSlotDataList { get; } = new List<SaveSlotData>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool Remove(SaveSlotData slotData)
    {
        return slotData != null && SaveSlotDataList.Remove(slotData);
    }
}

public class GameSave
{
    public WorldData worldData = new WorldData();
    public KnowledgeSystem knowledgeSystem = new KnowledgeSystem();
    public EnvironmentData environmentData = new EnvironmentData();
    public VendorSystem vendorSystem = new VendorSystem();
    internal readonly List<QuestData> quests = new List<QuestData>();
}

public class KnowledgeSystem
{
    public List<string> unlockedVendorsForOrders = new List<string>();
    public List<string> lockedTownBuildings = new List<string>();
    public List<string> unlockedTownBuildings = new List<string>();
    public List<string> blackListCrafts = new List<string>();
    public List<string> unlockedCrafts = new List<string>();
    public List<string> unlockedBuildings = new List<string>();
    public List<string> lockedBuildings = new List<string>();
    private List<string> knownMixCrafts = new List<string>();
    internal List<string> KnownMixes => knownMixCrafts;
}

public class EnvironmentData
{
    public int day = 1;                                    // days since the start
    public int CurrentDayNumber => (day - 1) % 6 + 1;      // the day of the six-day week
}

public class WorldData
{
    public List<GameSceneData> gameSceneDataList = new List<GameSceneData>();

    public WorldZoneData GetWorldZoneDataById(string id)
        => gameSceneDataList.SelectMany(s => s.worldZones).FirstOrDefault(z => z.id == id);

    internal IEnumerable<WgoData> AllWgos => gameSceneDataList.SelectMany(s => s.wgoDataList);
}

public class GameSceneData
{
    public string id;
    public List<WgoData> wgoDataList = new List<WgoData>();
    public List<WorldZoneData> worldZones = new List<WorldZoneData>();
}

public class WorldZoneData
{
    public string id;
    public bool IsContainer = true;
    public List<WgoData> MultiInventoryWgoDatas = new List<WgoData>();
    public WorldZoneDef Definition => GameBalance.Me.GetDataOrNull<WorldZoneDef>(id);

    // Items put out on the town's pallets in this zone.
    public int CountItemsOnTownPalettes(string itemId)
    {
        int n = 0;
        foreach (var w in MultiInventoryWgoDatas)
            if (w.id != null && w.id.StartsWith("town_palette") && w.Inventory != null)
                n += w.Inventory.Data.GetTotalCountInInventory(itemId, null, true);
        return n;
    }
}

[Serializable]
public struct SGuid : IEquatable<SGuid>
{
    readonly string _value;
    public SGuid(string value) { _value = value; }
    public bool Equals(SGuid other) => _value == other._value;
    public override bool Equals(object obj) => obj is SGuid g && Equals(g);
    public override int GetHashCode() => _value != null ? _value.GetHashCode() : 0;
    public override string ToString() => _value ?? "";
}

public class TownBuildingWgoComponent
{
    public string TownBuildingId;
    public TownBuildingDef TownBuildingDef => GameBalance.Me.GetDataOrNull<TownBuildingDef>(TownBuildingId);
}

public class CraftElementBase
{
    public string CraftId;
    public int count = 1;
}

// One object placed in the world.
public class WgoData
{
    public string id;
    public SGuid UniqueId;
    public Vector3 Position;
    public Inventory Inventory;
    public WorldZoneData WorldZoneData;
    public TownBuildingWgoComponent TownBuildingWgoComponent;
    public WGODef Definition => GameBalance.Me.GetDataOrNull<WGODef>(id);

    // A craft in this object has finished: its result goes into the backpack.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnCraftEnd(CraftElementBase craft)
    {
        var def = craft != null ? GameBalance.GetCraftDef(craft.CraftId) : null;
        if (def == null || MainGame.PlayerData == null) return;
        foreach (var o in def.outputItems.chanceOutputItems)
            if (!string.IsNullOrEmpty(o.id))
                MainGame.PlayerData.CollectResDrop(new Item(o.id, o.count.EvaluateInt() * Math.Max(1, craft.count)));
    }
}

// A stack of items, or a container (backpack, chest, bag) whose Inventory lists its stacks.
public class Item
{
    public string id;
    public int Count;
    public int Size;                                         // slots, for a container
    public List<Item> Inventory = new List<Item>();

    public Item(string id, int count) { this.id = id; Count = count; }

    public ItemDef Definition => GameBalance.Me.GetDataOrNull<ItemDef>(id);
    public bool IsEmpty => string.IsNullOrEmpty(id) || Count <= 0;
    public bool IsBag { get { var d = Definition; return d != null && d.bagSlots > 0; } }

    static int StackOf(ItemDef d) => d == null ? 1 : d.bagSlots > 0 ? 1 : Math.Max(1, d.stackSize);

    public int GetTotalCountInInventory(string itemId, Func<Item, bool> filter, bool withChildren)
    {
        int n = 0;
        foreach (var it in Inventory)
        {
            if (it == null || it.IsEmpty) continue;
            if (it.id == itemId && (filter == null || filter(it))) n += it.Count;
            if (withChildren && it.IsBag) n += it.GetTotalCountInInventory(itemId, filter, true);
        }
        return n;
    }

    // How many of count would fit: room left in stacks of the item, then free slots.
    public int CanAddItemCountToInventory(ItemDef def, int count, bool stack, Item except, bool ignoreBags)
    {
        if (def == null || count <= 0) return 0;
        int per = StackOf(def), room = 0;
        foreach (var it in Inventory)
            if (it != null && !it.IsEmpty && it.id == def.id && it != except) room += Math.Max(0, per - it.Count);
        int free = Math.Max(0, Size - Inventory.Count(i => i != null && !i.IsEmpty));
        room += free * per;
        return Math.Min(count, room);
    }

    // Adds what fits and takes it off the given stack; true when all of it went in.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool AddItemToInventory(Item item, Item from, bool silent)
    {
        if (item == null || item.IsEmpty) return false;
        int fit = CanAddItemCountToInventory(item.Definition, item.Count, true, null, false);
        if (fit <= 0) return false;
        int left = fit, per = StackOf(item.Definition);
        foreach (var it in Inventory)
        {
            if (left <= 0) break;
            if (it == null || it.IsEmpty || it.id != item.id || it.Count >= per) continue;
            int put = Math.Min(left, per - it.Count);
            it.Count += put; left -= put;
        }
        Inventory.RemoveAll(i => i == null || i.IsEmpty);
        while (left > 0)
        {
            int put = Math.Min(left, per);
            var stack = new Item(item.id, put) { Size = item.Size, Inventory = item.IsBag ? item.Inventory : new List<Item>() };
            Inventory.Add(stack);
            left -= put;
        }
        item.Count -= fit;
        return item.Count <= 0;
    }

    // Takes up to count of an item out, from the stacks and, with children, from the bags inside.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public List<Item> RemoveItemFromInventory(string itemId, int count, bool withChildren)
    {
        var taken = new List<Item>();
        foreach (var it in Inventory)
        {
            if (count <= 0) break;
            if (it == null || it.IsEmpty || it.id != itemId) continue;
            int n = Math.Min(count, it.Count);
            it.Count -= n; count -= n;
            taken.Add(new Item(itemId, n) { Size = it.Size, Inventory = it.Count == 0 ? it.Inventory : new List<Item>() });
        }
        Inventory.RemoveAll(i => i == null || i.IsEmpty);
        if (withChildren && count > 0)
            foreach (var bag in Inventory.Where(i => i.IsBag).ToList())
            {
                if (count <= 0) break;
                var inner = bag.RemoveItemFromInventory(itemId, count, true);
                count -= inner.Sum(i => i.Count);
                taken.AddRange(inner);
            }
        return taken;
    }
}

// An inventory of the world: a container item and the name of what shows it.
public class Inventory
{
    public Item Data;
    public string ViewId;

    public Inventory(string viewId, int slots) { ViewId = viewId; Data = new Item(viewId, 1) { Size = slots }; }

    public List<Item> RemoveItemById(string id, int count, Func<Item, bool> filter, List<Item> into, bool withChildren)
    {
        var got = Data.RemoveItemFromInventory(id, count, withChildren);
        if (into != null) into.AddRange(got);
        return got;
    }

    public bool AddItemToInventory(Item item, Item from, bool silent) => Data.AddItemToInventory(item, from, silent);
}

// Several inventories seen as one, as the chest window's storage side shows them.
public class MultiInventory
{
    public List<Inventory> all = new List<Inventory>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool TryAddItem(Item item)
    {
        foreach (var inv in all)
            if (item.IsEmpty || inv.AddItemToInventory(item, null, false)) break;
        return item.IsEmpty;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AddItem(Item item) { TryAddItem(item); }
}

public class PlayerData
{
    public Inventory Inventory;
    public WorldZoneData CurrentWorldZoneData;
    public Vector3? position = Vector3.zero;

    // A picked-up drop goes into the backpack; what does not fit stays on the ground (its Count).
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CollectResDrop(Item drop)
    {
        if (drop != null && Inventory != null) Inventory.AddItemToInventory(drop, null, false);
    }
}

public enum QuestViewStatus { Unknown, Hidden, Active, Finished }

public class QuestData
{
    public string id;
    public QuestViewStatus ViewStatus = QuestViewStatus.Active;
    public QuestDef Definition => GameBalance.Me.questDefs.FirstOrDefault(q => q.id == id);

    // The quest is handed in: what its finish check asks for leaves the backpack.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Complete()
    {
        var def = Definition;
        if (def != null && MainGame.PlayerData != null)
            foreach (var r in def.finishCheck.phraseReqs)
                if (r.entity == QuestPhraseRequirement.Entity.item && r.itemCount != null)
                    MainGame.PlayerData.Inventory.RemoveItemById(r.itemCount.itemId, r.itemCount.count, null, null, false);
        ViewStatus = QuestViewStatus.Finished;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Cancel() { ViewStatus = QuestViewStatus.Finished; }
}

public enum VendorOrderState { Active, Finished }

public class VendorOrderData
{
    public VendorOrderDef Definition;
    public VendorOrderState State;
    public int Count;                                         // delivered so far
}

public class Vendor
{
    public string id;
    public int CurTier = 1;
    public VendorDef Definition => GameBalance.Me.GetDataOrNull<VendorDef>(id);
    internal readonly List<VendorOrderData> orders = new List<VendorOrderData>();
}

public class VendorSystem
{
    public List<Vendor> vendors = new List<Vendor>();

    public List<ValueTuple<VendorOrderData, Vendor>> GetCurrentOrders()
        => vendors.SelectMany(v => v.orders.Select(o => new ValueTuple<VendorOrderData, Vendor>(o, v))).ToList();
}

// What the world draws for an object.
public class WgoView : MonoBehaviour
{
    public WgoData data;
}

public static class GameScene
{
    internal static readonly Dictionary<SGuid, WgoView> Views = new Dictionary<SGuid, WgoView>();

    public static WgoView GetWgoViewGlobal(SGuid uid)
    {
        WgoView v;
        return Views.TryGetValue(uid, out v) && v != null ? v : null;
    }
}

// The game's camera looks down on the player: one world unit is 40 pixels, the player in the middle.
public static class CameraSystem
{
    public const float PixelsPerUnit = 40f;

    public static Vector3 WorldToScreenPoint(Vector3 p)
    {
        Vector3 me = MainGame.PlayerData != null && MainGame.PlayerData.position.HasValue ? MainGame.PlayerData.position.Value : Vector3.zero;
        return new Vector3(Screen.width * 0.5f + (p.x - me.x) * PixelsPerUnit,
                           Screen.height * 0.5f + (p.z - me.z + p.y) * PixelsPerUnit, 10f);
    }
}
