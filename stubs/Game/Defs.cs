// Stand-in for the game's definitions (items, crafts, buildings, town buildings, quests, answers,
// alchemy, vendors, days, world objects), used because the game can't be had here. GameSim fills
// them from game.json.
using System;
using System.Collections.Generic;
using System.Linq;
using LazyBearTechnology;
using UnityEngine;

/// <summary>
/// Definitions are found through GameBalance.Me, which indexes each one by its exact runtime type,
/// then by its id. Add keeps the last definition given for an id, and GetDataOrNull&lt;T&gt; looks
/// only in the table of typeof(T), so a definition of a derived class is not found when asked for
/// by its base type. GetData logs an error for a missing id but still returns null. NeedItemData
/// treats an id as a group when it is a key of GameBalance.Me.groups, and drops the listed ids that
/// have no ItemDef. A CraftDef's result is the ItemDef of its first chance output that has an id.
/// </summary>
public abstract class BalanceDef
{
    public string id;
    public virtual string GetHeader() => LLBase.L(id);
}

// A number that may be a formula in the game; here always a plain value.
public class SmartExpression
{
    public float value;
    public string expression;
    public SmartExpression(float v) { value = v; }
    public bool HasExpression => !string.IsNullOrEmpty(expression);
    public int EvaluateInt() => (int)Math.Round(value);
}

public class ItemDef : BalanceDef
{
    public enum QualityType { None, Star }
    public string iconId;
    public QualityType qualityType;
    public int quality;
    public int stackSize = 20;
    public int bagSlots;                     // above 0: the item is a bag with that many slots
}

public class NeedItemData
{
    public string id;
    public SmartExpression count;

    public NeedItemData(string id, int count) { this.id = id; this.count = new SmartExpression(count); }

    public bool IsEmpty => string.IsNullOrEmpty(id) || count == null || count.EvaluateInt() <= 0;
    public bool IsGroup => GameBalance.Me != null && GameBalance.Me.groups.ContainsKey(id ?? "");
    public int GetCount(WgoData wgo) => count != null ? count.EvaluateInt() : 0;

    public bool TryGetGroupItemDefs(out List<ItemDef> defs)
    {
        defs = null;
        List<string> ids;
        if (GameBalance.Me == null || !GameBalance.Me.groups.TryGetValue(id ?? "", out ids)) return false;
        defs = ids.Select(i => GameBalance.Me.GetDataOrNull<ItemDef>(i)).Where(d => d != null).ToList();
        return true;
    }
}

public class ChanceOutputItem
{
    public string id;
    public SmartExpression count = new SmartExpression(1);
    public SmartExpression chance = new SmartExpression(1);
    public bool HasMinValueExpression;
}

public class GroupChanceOutputItem
{
    public List<ChanceOutputItem> chanceItems = new List<ChanceOutputItem>();
}

public class OutputItems
{
    public List<ChanceOutputItem> chanceOutputItems = new List<ChanceOutputItem>();
    public List<GroupChanceOutputItem> groupChanceOutputItems = new List<GroupChanceOutputItem>();
}

public class CraftDef : BalanceDef
{
    public List<NeedItemData> needItems = new List<NeedItemData>();
    public OutputItems outputItems = new OutputItems();
    public List<string> craftsIn = new List<string>();
    public string replaceWgoId;
    public bool isFuelCraft, isHidden, isNeedsUnlock;
    public float time = 1f;

    public ItemDef TryGetResultingItemDef(bool anyChance)
    {
        var o = outputItems != null ? outputItems.chanceOutputItems.FirstOrDefault(c => c != null && !string.IsNullOrEmpty(c.id)) : null;
        return o != null ? GameBalance.Me.GetDataOrNull<ItemDef>(o.id) : null;
    }

    public string GetCraftResultIcon(WgoData wgo)
    {
        var r = TryGetResultingItemDef(true);
        return r != null ? r.iconId : null;
    }
}

public class BuildingDef : BalanceDef
{
    public enum BuildingMode { Pointer, Script }
    public string wgoId;
    public List<NeedItemData> needItems = new List<NeedItemData>();
    public List<string> buildsIn = new List<string>();
    public bool isNeedsUnlock;
    public BuildingMode buildingMode;
    public string BuildResultIcon => "i_" + wgoId;
}

public class TownBuildingDef : BalanceDef
{
    public enum TownBuildingType { Shop = 0, Repair = 1 }
    public List<NeedItemData> needItems = new List<NeedItemData>();
    public List<string> craftsIn = new List<string>();
    public string lvlUpId;
    public bool isNeedsUnlock;
    public TownBuildingType townBuildingType;
    public string vendorId;
    public string iconId;
    public string resultWgoId;               // what stands in the world once it is built
    public string BuildResultIcon => iconId;
}

public class ItemCount
{
    public string itemId;
    public int count;
}

public class QuestPhraseRequirement
{
    public enum Entity { none, item, quest }
    public Entity entity;
    public ItemCount itemCount;
}

public class QuestCheck
{
    public List<QuestPhraseRequirement> phraseReqs = new List<QuestPhraseRequirement>();
}

public class QuestDef : BalanceDef
{
    public QuestCheck finishCheck = new QuestCheck();
    public string iconId;
    public List<string> brotherIds = new List<string>();
}

public class SmartRes
{
    public List<ItemCount> items = new List<ItemCount>();
}

public class AnswerData
{
    public SmartRes lockRes = new SmartRes();
    public SmartRes costRes = new SmartRes();
}

public class AnswerVisualData
{
    public string id;
    public AnswerData answerData;
}

public class AlchemyFormulaDef : BalanceDef { }

public class AlchemyMixSourceDef : BalanceDef
{
    public string formulaId, mixId, ingredient1, ingredient2, ingredient3;
}

public class VendorDef : BalanceDef
{
    public Sprite Icon => LazySingletonSO<EasySpritesCollection>.Instance.GetSprite("portrait_" + id);
}

public class VendorOrderDef : BalanceDef
{
    public string itemId;
    public int count;
    public bool isUrgent;
    public SmartExpression happinessReward = new SmartExpression(0);
}

public class ConstDef : BalanceDef
{
    public int IntValue;
    public static ConstDef Get(string id) => GameBalance.Me != null ? GameBalance.Me.GetDataOrNull<ConstDef>(id) : null;
}

public static class LazyConsts
{
    public static class ConstDefs
    {
        public static string[] AllDays = new string[0];
    }
}

public enum ConveyorElementType { None, Item_Input, Item_Output_Storage }

public class WGODef : BalanceDef
{
    public enum InteractionType { none, open, drying, craft }
    public bool OpenInMultiInventory;
    public bool hasRefToOtherWgoInventory;
    public ConveyorElementType conveyorType;
    public InteractionType interactionType;
}

public class WorldZoneDef : BalanceDef { }

// Every definition of the game, found by id.
public class GameBalance
{
    public static GameBalance Me { get; internal set; }

    public List<ItemDef> itemDefs = new List<ItemDef>();
    public List<CraftDef> craftDefs = new List<CraftDef>();
    public List<BuildingDef> buildingDefs = new List<BuildingDef>();
    public List<TownBuildingDef> townBuildingDefs = new List<TownBuildingDef>();
    public List<QuestDef> questDefs = new List<QuestDef>();
    public List<AlchemyFormulaDef> alchemyFormulaDefs = new List<AlchemyFormulaDef>();
    public List<AlchemyMixSourceDef> alchemyMixSourceDefs = new List<AlchemyMixSourceDef>();
    public Dictionary<string, BuildingDef> buildableWgos = new Dictionary<string, BuildingDef>();
    internal readonly Dictionary<string, List<string>> groups = new Dictionary<string, List<string>>();
    readonly Dictionary<Type, Dictionary<string, BalanceDef>> _byId = new Dictionary<Type, Dictionary<string, BalanceDef>>();

    internal void Add(BalanceDef d)
    {
        Dictionary<string, BalanceDef> m;
        if (!_byId.TryGetValue(d.GetType(), out m)) _byId[d.GetType()] = m = new Dictionary<string, BalanceDef>();
        m[d.id] = d;
    }

    public T GetDataOrNull<T>(string id) where T : BalanceDef
    {
        Dictionary<string, BalanceDef> m;
        BalanceDef d;
        return id != null && _byId.TryGetValue(typeof(T), out m) && m.TryGetValue(id, out d) ? (T)d : null;
    }

    public T GetData<T>(string id) where T : BalanceDef
    {
        var d = GetDataOrNull<T>(id);
        if (d == null) Debug.LogError("GameBalance: no " + typeof(T).Name + " '" + id + "'");
        return d;
    }

    public static CraftDef GetCraftDef(string id) => Me != null ? Me.GetDataOrNull<CraftDef>(id) : null;
}
