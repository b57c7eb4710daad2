// Stand-in for the game (which can't be had here): GameSim loads the game's state from game.json,
// builds the game's objects, HUD and windows, and plays the player's part for a host. Each action
// goes through the game method the game itself would call, so hooks on those methods run.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LazyBearTechnology;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ScenarioProject { public sealed class ScenarioInfo { public string id; } }
namespace EasyBuildSystem.Features.Runtime.Buildings.Part { public sealed class PartInfo { public string id; } }

public static class GameSim
{
    // ------------------------------------------------------------------ game.json
#pragma warning disable CS0649 // filled by the JSON reader
    sealed class Stack { public string id; public int n = 1; public List<Stack> items; }
    sealed class ItemJ { public string id, icon; public int stack = 20, bag, star; }
    sealed class CraftJ { public string id, replace; public List<string> @in; public Dictionary<string, int> needs, @out; public bool hidden; }
    sealed class BuildJ { public string id, wgo, mode; public List<string> @in; public Dictionary<string, int> needs; }
    sealed class TownJ { public string id, type, result, vendor, icon, next; public List<string> @in; public Dictionary<string, int> needs; }
    sealed class WgoJ { public string uid, id, zone, town; public float[] pos; public int slots; public List<Stack> items; }
    sealed class PlayerJ { public string zone; public float[] pos; public int slots = 8; public List<Stack> items; }
    sealed class QuestJ { public string id, icon, status; public Dictionary<string, int> needs; public List<string> brothers; }
    sealed class AnswerJ { public string id; public Dictionary<string, int> cost, @lock; }
    sealed class MixJ { public string formula, mix; public List<string> ingredients; }
    sealed class OrderJ { public string id, item; public int count, delivered, reward; public bool urgent; }
    sealed class VendorJ { public string id; public int tier = 1; public List<OrderJ> orders; }
    sealed class GameFile
    {
        public string language = "en", slot;
        public List<string> slots = new List<string>(), days = new List<string>(), storages = new List<string>();
        public List<string> zones = new List<string>(), knownMixes = new List<string>();
        public int day = 1;
        public Dictionary<string, Dictionary<string, string>> strings = new Dictionary<string, Dictionary<string, string>>();
        public Dictionary<string, List<string>> groups = new Dictionary<string, List<string>>();
        public List<ItemJ> items = new List<ItemJ>();
        public List<CraftJ> crafts = new List<CraftJ>();
        public List<BuildJ> builds = new List<BuildJ>();
        public List<TownJ> town = new List<TownJ>();
        public List<WgoJ> world = new List<WgoJ>();
        public PlayerJ player = new PlayerJ();
        public List<QuestJ> quests = new List<QuestJ>();
        public List<AnswerJ> answers = new List<AnswerJ>();
        public List<MixJ> alchemy = new List<MixJ>();
        public List<VendorJ> vendors = new List<VendorJ>();
    }

#pragma warning restore CS0649

    static GameFile _file;
    static GameObject _root, _canvas;
    static HUD _hud;
    static readonly Dictionary<Type, LazyWidgetBase> _windows = new Dictionary<Type, LazyWidgetBase>();
    static readonly Dictionary<WgoData, List<CraftElementBase>> _running = new Dictionary<WgoData, List<CraftElementBase>>();
    static readonly HashSet<string> _townStarted = new HashSet<string>();
    static Component _hovered;
    static int _placed;

    static readonly string[] UiSprites =
    {
        "comm-frame_1-border", "comm-frame_bg_2", "craft_window-header_1", "craft_window-craft_plate",
        "comm-craft_item_cell", "craft_window-header_1-value_cell", "comm-btn-close_bg", "comm-btn_close-active",
        "comm-header_frame_splitter_2", "comm-content_fade_1", "selection",
        "i_scroll_2", "i_scroll_1", "i_notebook", "default_quest_icon", "comm-value_cell",
    };

    /// <summary>The text lines the stand-in writes about what the player did.</summary>
    public static Action<string> Log = s => Console.WriteLine("[Game] " + s);

    // ------------------------------------------------------------------ loading

    /// <summary>Loads game.json (default: beside this assembly) and starts the game in its slot.</summary>
    public static string Load(string path = null)
    {
        path = path ?? Path.Combine(Path.GetDirectoryName(typeof(GameSim).Assembly.Location) ?? ".", "game.json");
        _file = JsonConvert.DeserializeObject<GameFile>(File.ReadAllText(path));
        LoadDefs();
        LLBase.Tables.Clear();
        foreach (var kv in _file.strings) LLBase.Tables[kv.Key] = kv.Value;
        LLBase.CurrentLang = _file.language ?? "en";
        SaveSystem.SaveSlotDataList.Clear();
        foreach (var s in _file.slots) SaveSystem.SaveSlotDataList.Add(new SaveSlotData { slotName = s });
        MainGame.Instance = new MainGame();
        LazyInput.ReleaseAll();
        BuildPointer.Instance.PointerObject = null;
        BuildWorld();
        BuildUi();
        Slot(_file.slot ?? "slot1");
        MainGame.Instance.gameState = MainGame.GameState.inGame;
        return "Loaded " + path + ": " + GameBalance.Me.itemDefs.Count + " items, " + GameBalance.Me.craftDefs.Count + " crafts, "
               + MainGame.WorldData.AllWgos.Count() + " world objects, slot " + MainGame.Instance.SaveSlotData.slotName;
    }

    static List<NeedItemData> Needs(Dictionary<string, int> d)
        => d == null ? new List<NeedItemData>() : d.Select(kv => new NeedItemData(kv.Key, kv.Value)).ToList();

    static List<ItemCount> Counts(Dictionary<string, int> d)
        => d == null ? new List<ItemCount>() : d.Select(kv => new ItemCount { itemId = kv.Key, count = kv.Value }).ToList();

    static T Def<T>(GameBalance b, List<T> list, T d) where T : BalanceDef { if (list != null) list.Add(d); b.Add(d); return d; }

    static void LoadDefs()
    {
        var b = new GameBalance();
        GameBalance.Me = b;
        var names = EasySpritesCollection.Names;
        names.Clear();
        foreach (var s in UiSprites) names.Add(s);
        foreach (var g in _file.groups) b.groups[g.Key] = g.Value;
        foreach (var i in _file.items)
        {
            var d = Def(b, b.itemDefs, new ItemDef { id = i.id, iconId = i.icon ?? "i_" + i.id, stackSize = i.stack, bagSlots = i.bag, quality = i.star,
                                                     qualityType = i.star > 0 ? ItemDef.QualityType.Star : ItemDef.QualityType.None });
            names.Add(d.iconId);
            if (i.star > 0) names.Add("item_star_" + i.star);
        }
        foreach (var c in _file.crafts)
        {
            var d = Def(b, b.craftDefs, new CraftDef { id = c.id, needItems = Needs(c.needs), craftsIn = c.@in ?? new List<string>(),
                                                       replaceWgoId = c.replace, isHidden = c.hidden });
            if (c.@out != null)
                foreach (var o in c.@out) d.outputItems.chanceOutputItems.Add(new ChanceOutputItem { id = o.Key, count = new SmartExpression(o.Value) });
        }
        foreach (var x in _file.builds)
        {
            var d = Def(b, b.buildingDefs, new BuildingDef { id = x.id, wgoId = x.wgo, needItems = Needs(x.needs), buildsIn = x.@in ?? new List<string>(),
                                                             buildingMode = x.mode == "Script" ? BuildingDef.BuildingMode.Script : BuildingDef.BuildingMode.Pointer });
            b.buildableWgos[d.wgoId] = d;
            names.Add(d.BuildResultIcon);
        }
        foreach (var t in _file.town)
        {
            var d = Def(b, b.townBuildingDefs, new TownBuildingDef { id = t.id, needItems = Needs(t.needs), craftsIn = t.@in ?? new List<string>(),
                vendorId = t.vendor, iconId = t.icon ?? "i_" + t.id, resultWgoId = t.result ?? t.id, lvlUpId = t.next,
                townBuildingType = t.type == "Repair" ? TownBuildingDef.TownBuildingType.Repair : TownBuildingDef.TownBuildingType.Shop });
            names.Add(d.iconId);
        }
        foreach (var q in _file.quests)
        {
            var d = Def(b, b.questDefs, new QuestDef { id = q.id, iconId = q.icon, brotherIds = q.brothers ?? new List<string>() });
            foreach (var ic in Counts(q.needs))
                d.finishCheck.phraseReqs.Add(new QuestPhraseRequirement { entity = QuestPhraseRequirement.Entity.item, itemCount = ic });
            if (q.icon != null) names.Add(q.icon);
        }
        foreach (var m in _file.alchemy)
        {
            if (b.GetDataOrNull<AlchemyFormulaDef>(m.formula) == null) Def(b, b.alchemyFormulaDefs, new AlchemyFormulaDef { id = m.formula });
            var ing = m.ingredients ?? new List<string>();
            Def(b, b.alchemyMixSourceDefs, new AlchemyMixSourceDef { id = m.mix + "_src", formulaId = m.formula, mixId = m.mix,
                ingredient1 = ing.ElementAtOrDefault(0), ingredient2 = ing.ElementAtOrDefault(1), ingredient3 = ing.ElementAtOrDefault(2) });
        }
        foreach (var v in _file.vendors)
        {
            Def(b, null, new VendorDef { id = v.id });
            names.Add("portrait_" + v.id);
        }
        for (int i = 0; i < _file.days.Count; i++) { Def(b, null, new ConstDef { id = _file.days[i], IntValue = i + 1 }); names.Add(_file.days[i]); }
        LazyConsts.ConstDefs.AllDays = _file.days.ToArray();
        foreach (var z in _file.zones) Def(b, null, new WorldZoneDef { id = z });
        // Every world object id named anywhere gets its definition; the storages open in the chest window.
        var wgoIds = new HashSet<string>(_file.world.Select(w => w.id));
        foreach (var c in b.craftDefs) wgoIds.UnionWith(c.craftsIn);
        foreach (var t in b.townBuildingDefs) { wgoIds.UnionWith(t.craftsIn); wgoIds.Add(t.resultWgoId); }
        foreach (var x in b.buildingDefs) { wgoIds.UnionWith(x.buildsIn); wgoIds.Add(x.wgoId); }
        foreach (var id in wgoIds)
            Def(b, null, new WGODef { id = id, OpenInMultiInventory = _file.storages.Contains(id),
                                      interactionType = _file.storages.Contains(id) ? WGODef.InteractionType.open : WGODef.InteractionType.none });
        foreach (var s in UiSprites) EasySpritesCollection.Make(s);
        MakeFonts();
    }

    // The game's fonts, with a Cyrillic variant for "ru", as its text styles hold them.
    static void MakeFonts()
    {
        foreach (var f in new[] { "small_font", "small_font_bold", "tiny_font" })
        {
            var style = ScriptableObject.CreateInstance<TextStyle>();
            style.name = f + "_style";
            style.Font = new LazyFontData();
            style.Font.Fonts["en"] = new TMP_FontAsset { name = f };
            style.Font.Fonts["ru"] = new TMP_FontAsset { name = f + "_cyr" };
        }
    }

    static Item Fill(Item container, List<Stack> stacks)
    {
        if (stacks == null) return container;
        foreach (var s in stacks)
        {
            var def = GameBalance.Me.GetDataOrNull<ItemDef>(s.id);
            var it = new Item(s.id, s.n) { Size = def != null ? def.bagSlots : 0 };
            Fill(it, s.items);
            container.Inventory.Add(it);
        }
        return container;
    }

    static Vector3 Pos(float[] p) => p == null || p.Length < 2 ? Vector3.zero : new Vector3(p[0], 0f, p[1]);

    // The world, the player and the save's systems as game.json has them (also for a new game).
    internal static void BuildWorld()
    {
        foreach (var v in GameScene.Views.Values) if (v != null) UnityEngine.Object.Destroy(v.gameObject);
        GameScene.Views.Clear();
        _running.Clear();
        _townStarted.Clear();
        var save = new GameSave();
        foreach (var z in _file.zones)
        {
            var scene = new GameSceneData { id = z };
            scene.worldZones.Add(new WorldZoneData { id = z });
            save.worldData.gameSceneDataList.Add(scene);
        }
        MainGame.Instance.GameSave = save;
        foreach (var w in _file.world)
        {
            var wgo = AddWgo(w.id, w.uid, w.zone, Pos(w.pos));
            if (w.items != null || w.slots > 0)
            {
                wgo.Inventory = new Inventory(w.uid ?? w.id, w.slots > 0 ? w.slots : 12);
                Fill(wgo.Inventory.Data, w.items);
                wgo.WorldZoneData.MultiInventoryWgoDatas.Add(wgo);
            }
            if (w.town != null) wgo.TownBuildingWgoComponent = new TownBuildingWgoComponent { TownBuildingId = w.town };
        }
        var p = _file.player;
        var bag = new Inventory("backpack", p.slots);
        Fill(bag.Data, p.items);
        MainGame.PlayerData = new PlayerData { Inventory = bag, position = Pos(p.pos), CurrentWorldZoneData = save.worldData.GetWorldZoneDataById(p.zone) };
        save.environmentData.day = _file.day;
        save.knowledgeSystem.KnownMixes.AddRange(_file.knownMixes);
        foreach (var v in _file.vendors)
        {
            var vendor = new Vendor { id = v.id, CurTier = v.tier };
            save.knowledgeSystem.unlockedVendorsForOrders.Add(v.id);
            foreach (var o in v.orders ?? new List<OrderJ>())
                vendor.orders.Add(new VendorOrderData { Count = o.delivered,
                    Definition = new VendorOrderDef { id = o.id ?? v.id + "_" + o.item, itemId = o.item, count = o.count, isUrgent = o.urgent,
                                                      happinessReward = new SmartExpression(o.reward) } });
            save.vendorSystem.vendors.Add(vendor);
        }
        foreach (var q in _file.quests)
        {
            QuestViewStatus st;
            save.quests.Add(new QuestData { id = q.id, ViewStatus = Enum.TryParse(q.status ?? "Active", out st) ? st : QuestViewStatus.Active });
        }
        foreach (var w in _windows.Values) if (w != null && w.IsShown) w.CloseWithoutCallback();
    }

    static WgoData AddWgo(string id, string uid, string zone, Vector3 pos)
    {
        var scene = MainGame.WorldData.gameSceneDataList.FirstOrDefault(s => s.id == zone) ?? MainGame.WorldData.gameSceneDataList[0];
        var wgo = new WgoData { id = id, UniqueId = new SGuid(uid ?? id + "_" + (++_placed)), Position = pos, WorldZoneData = scene.worldZones[0] };
        scene.wgoDataList.Add(wgo);
        var go = new GameObject("wgo " + wgo.UniqueId);
        UnityEngine.Object.DontDestroyOnLoad(go);
        go.transform.position = pos;
        go.AddComponent<WgoView>().data = wgo;
        GameScene.Views[wgo.UniqueId] = go.GetComponent<WgoView>();
        return wgo;
    }

    // ------------------------------------------------------------------ the game's UI

    static RectTransform Rect(string name, Transform parent)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        return (RectTransform)go.transform;
    }

    static TMP_Text Label(Transform parent, string text)
    {
        var t = Rect("Text", parent).gameObject.AddComponent<TextMeshProUGUI>();
        t.text = text;
        return t;
    }

    static void BuildUi()
    {
        if (_root != null) UnityEngine.Object.Destroy(_root);
        _windows.Clear();
        LazyWindowsStackController.Clear();
        _root = new GameObject("Game");
        UnityEngine.Object.DontDestroyOnLoad(_root);
        _root.AddComponent<GameLoop>();
        _root.AddComponent<UnityEngine.EventSystems.EventSystem>();
        _canvas = new GameObject("GameCanvas", typeof(RectTransform));
        UnityEngine.Object.DontDestroyOnLoad(_canvas);
        var c = _canvas.AddComponent<Canvas>();
        c.renderMode = RenderMode.ScreenSpaceOverlay;
        ((RectTransform)_canvas.transform).sizeDelta = new Vector2(Screen.width, Screen.height);
        _canvas.AddComponent<GraphicRaycaster>();

        var hud = Rect("HUD", _canvas.transform).gameObject;
        _hud = hud.AddComponent<HUD>();
        _hud.canvas = hud.AddComponent<Canvas>();
        _hud.rightUpGroup = Rect("RightUpGroup", hud.transform).gameObject;
        Rect("AlmanacQuestOverview", _hud.rightUpGroup.transform);
        _hud.leftUpGroup = Rect("LeftUpGroup", hud.transform).gameObject;
        Rect("AlmanacPinList", _hud.leftUpGroup.transform);
        var links = Rect("Links", hud.transform);
        var b = GameBalance.Me;
        foreach (var d in b.craftDefs) Widget<LinkedEntityWidget, LinkedEntityWidgetData>(links, d.id, new LinkedEntityWidgetData { CraftDef = d });
        foreach (var d in b.buildingDefs) Widget<LinkedEntityWidget, LinkedEntityWidgetData>(links, d.id, new LinkedEntityWidgetData { BuildingDef = d });
        foreach (var d in b.townBuildingDefs) Widget<LinkedEntityWidget, LinkedEntityWidgetData>(links, d.id, new LinkedEntityWidgetData { TownBuildingDef = d });
        // The tracker shows a link once its quest is tracked: here, once the pointer goes to it.
        for (int i = 0; i < links.childCount; i++) links.GetChild(i).gameObject.SetActive(false);

        var craft = Window<UICraftWindow>();
        foreach (var d in b.craftDefs) Widget<UICraftWidget, UIBaseCraftWidgetData>(craft.transform, d.id, new UIBaseCraftWidgetData { CraftDefinition = d });
        var build = Window<UIBuildingWindow>();
        build.fightButtonsContainer = Rect("FightButtons", build.transform).gameObject;
        build.fightButtonsContainer.SetActive(false);
        foreach (var d in b.buildingDefs)
            Widget<UIBuildingWidget, UIBuildingWidgetData>(build.transform, d.id, new UIBuildingWidgetData { BuildData = new BuildData { Definition = d, WgoId = d.wgoId } });
        var town = Window<UITownBuildingWindow>();
        foreach (var d in b.townBuildingDefs)
            Widget<UITownBuildingWidget, UITownBuildingWidgetData>(town.transform, d.id, new UITownBuildingWidgetData { TownBuildingDef = d,
                CraftItemCellsData = d.needItems.Select(n => new CraftItemCellData { currentItem = n }).ToList() });
        var tree = Window<UIQuestTreeWindow>();
        foreach (var q in MainGame.Instance.GameSave.quests)
            Widget<QuestTreeElementWidget, QuestTreeElementWidgetData>(tree.transform, q.id, new QuestTreeElementWidgetData { questData = q });
        var dialog = Window<UIDialogWindow>();
        var multi = Rect("Answers", dialog.transform).gameObject.AddComponent<UIMultiAnswer>();
        foreach (var a in _file.answers)
        {
            var opt = Rect(a.id, multi.transform);
            opt.gameObject.AddComponent<GamepadNavigationItem>();
            opt.gameObject.AddComponent<UIMultiAnswerOption>().visualData = new AnswerVisualData { id = a.id,
                answerData = new AnswerData { costRes = new SmartRes { items = Counts(a.cost) }, lockRes = new SmartRes { items = Counts(a.@lock) } } };
            Label(opt, LLBase.L(a.id));
        }
        var pause = Window<UIGamePauseWindow>();
        pause.gameObject.AddComponent<GamepadNavigationController>();
        var buttons = Rect("Buttons", pause.transform);
        foreach (var key in new[] { "ui_continue", "ui_settings", "ui_quit" })
        {
            var go = Rect(key, buttons).gameObject;
            go.AddComponent<Image>();
            go.AddComponent<GamepadNavigationItem>();
            var btn = go.AddComponent<LazyButton>();
            btn.LazyUIElementId = "pause_" + key;
            LazyUIElementManager.TryRegisterElement(btn);
            btn.SetCallbacksIntoGamepadNavigationItem();
            var text = Label(go.transform, LLBase.L(key));
            text.gameObject.AddComponent<LocalizedLabel>().key = key;
            if (key == "ui_settings") { pause.settingsBtn = btn; btn.onClick.AddListener(() => Log("The game's settings window is not part of the stand-in")); }
            if (key == "ui_continue") btn.onClick.AddListener(() => pause.Close());
        }
        Window<UIChestWindow>();
        Window<UIQuestInfoWindow>();
        Window<CharacterWindow>();
    }

    static TW Widget<TW, TD>(Transform parent, string id, TD data) where TW : LazyWidget<TD> where TD : class
    {
        var rt = Rect(id, parent);
        rt.gameObject.AddComponent<GamepadNavigationItem>();
        var w = rt.gameObject.AddComponent<TW>();
        w.Bind(data);
        Label(rt, LLBase.L(id));
        return w;
    }

    /// <summary>The game's window of that type, made once under the game canvas (hidden until opened).</summary>
    public static T Window<T>() where T : LazyWidgetBase
    {
        LazyWidgetBase w;
        if (_windows.TryGetValue(typeof(T), out w) && w != null) return (T)w;
        var go = new GameObject(typeof(T).Name, typeof(RectTransform));
        go.transform.SetParent(_canvas.transform, false);
        var rt = (RectTransform)go.transform;
        rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.one; rt.sizeDelta = Vector2.zero;
        go.AddComponent<Canvas>();
        go.AddComponent<GraphicRaycaster>();
        var win = go.AddComponent<T>();
        win.Init();
        go.SetActive(false);
        _windows[typeof(T)] = win;
        return win;
    }

    static TW Find<TW>(Transform root, Func<TW, bool> match) where TW : Component
        => root.GetComponentsInChildren<TW>(true).FirstOrDefault(match);

    // Opens a game window for the player; another game window on top is closed first, as the
    // player would do.
    static void Show<TW, TD>(TW w, TD data) where TW : LazyWindow<TD> where TD : LazyWidgetDataBase
    {
        CloseOtherWindow(w);
        if (!w.IsShown) w.Open(data);
    }

    internal static void CloseOtherWindow(LazyWidgetBase w)
    {
        var top = LazyWindowsStackController.ActiveWindow;
        if (top != null && top != w && _windows.ContainsValue(top)) top.CloseWithoutCallback();
    }

    // ------------------------------------------------------------------ pointer and pad focus

    internal static void PointerEnter(Component w)
    {
        if (_hovered != null && _hovered != w) PointerExit(_hovered);
        _hovered = w;
        if (w is UIBaseCraftWidget c) c.OnOver();
        else if (w is UIBuildingWidget b) b.OnOver();
        else if (w is UITownBuildingWidget t) t.OnOver();
        else if (w is LinkedEntityWidget l) l.OnOver();
        else if (w is QuestTreeElementWidget q) q.OnSelect();
        else if (w is UIMultiAnswerOption a) a.OnItemOver();
    }

    internal static void PointerExit(Component w)
    {
        if (w == null) { _hovered = null; return; }
        if (w is UIBaseCraftWidget c) c.OnOut();
        else if (w is UIBuildingWidget b) b.OnOut();
        else if (w is UITownBuildingWidget t) t.OnOut();
        else if (w is LinkedEntityWidget l) l.OnOut();
        else if (w is QuestTreeElementWidget q) q.OnDeselect();
        else if (w is UIMultiAnswerOption a) a.OnItemOut();
        if (_hovered == w) _hovered = null;
    }

    // The widget of a thing of that kind, in its window (opened when needed).
    static Component Target(string kind, string id)
    {
        var b = GameBalance.Me;
        switch (kind)
        {
            case "craft":
                {
                    var d = b.GetDataOrNull<CraftDef>(id);
                    if (d == null) return null;
                    var win = Window<UICraftWindow>();
                    Show(win, new UICraftWindowData { WgoData = Workplace(d) });
                    var w = Find<UICraftWidget>(win.transform, x => x.WidgetData.CraftDefinition == d);
                    w.WidgetData.WgoData = Workplace(d);
                    return w;
                }
            case "build":
                {
                    var win = BuildManager.Instance.OpenBuildingWindow();
                    return Find<UIBuildingWidget>(win.transform, x => x.WidgetData.BuildData.Definition.id == id || x.WidgetData.BuildData.WgoId == id);
                }
            case "town":
                {
                    var win = Window<UITownBuildingWindow>();
                    Show(win, new UITownBuildingWindowData());
                    return Find<UITownBuildingWidget>(win.transform, x => x.WidgetData.TownBuildingDef.id == id);
                }
            case "quest":
                {
                    var win = Window<UIQuestTreeWindow>();
                    Show(win, new UIQuestTreeWindowData());
                    return Find<QuestTreeElementWidget>(win.transform, x => x.WidgetData.questData.id == id);
                }
            case "answer":
                {
                    var win = Window<UIDialogWindow>();
                    Show(win, new UIDialogWindowData());
                    return Find<UIMultiAnswerOption>(win.transform, x => x.visualData.id == id);
                }
            case "linked":
                {
                    var link = Find<LinkedEntityWidget>(_hud.transform, x => x.name == id);
                    if (link != null) link.gameObject.SetActive(true);
                    return link;
                }
        }
        return null;
    }

    /// <summary>hover craft|build|town|quest|answer|linked ID: the pointer goes over that widget (its window opens).</summary>
    public static string Hover(string kind, string id)
    {
        var w = Target(kind, id);
        if (w == null) return "! no " + kind + " '" + id + "'";
        LazyInput.UseMouse();
        PointerEnter(w);
        return "Pointer over " + w.GetType().Name + " " + id;
    }

    /// <summary>unhover: the pointer leaves the widget it is over.</summary>
    public static string Unhover()
    {
        var w = _hovered;
        PointerExit(w);
        return w != null ? "Pointer left " + w.GetType().Name + " " + w.name : "The pointer was over nothing";
    }

    /// <summary>focus craft|build|town|quest ID: the gamepad's focus goes to that widget (its window opens).</summary>
    public static string Focus(string kind, string id)
    {
        var w = Target(kind, id);
        if (w == null) return "! no " + kind + " '" + id + "'";
        foreach (var n in Resources.FindObjectsOfTypeAll<GamepadNavigationItem>()) n.IsFocused = false;
        var nav = w.GetComponent<GamepadNavigationItem>() ?? w.gameObject.AddComponent<GamepadNavigationItem>();
        nav.IsFocused = true;
        LazyInput.UsePad();
        return "Pad focus on " + w.GetType().Name + " " + id;
    }

    // ------------------------------------------------------------------ windows

    static WgoData FindWgo(string key)
        => MainGame.WorldData.AllWgos.FirstOrDefault(w => w.UniqueId.ToString() == key) ?? MainGame.WorldData.AllWgos.FirstOrDefault(w => w.id == key);

    static WgoData Workplace(CraftDef d)
        => MainGame.WorldData.AllWgos.FirstOrDefault(w => d.craftsIn.Contains(w.id));

    /// <summary>open chest WGO (unique id or id): the chest window, backpack left, storage side right.</summary>
    public static string OpenChest(string key)
    {
        var chest = FindWgo(key);
        if (chest == null || chest.Inventory == null) return "! no chest '" + key + "'";
        var win = Window<UIChestWindow>();
        if (win.IsShown) win.CloseWithoutCallback();
        CloseOtherWindow(win);
        var data = new UIBaseChestWindowData { Chest = chest };
        var bag = MainGame.PlayerData.Inventory;
        data.FirstMultiInventoryData.inventoriesData.Add(new InventoryWidgetDataBase { Inventory = bag });
        foreach (var it in bag.Data.Inventory.Where(i => i.IsBag))
            data.FirstMultiInventoryData.inventoriesData.Add(new BagInventoryWidgetData { Inventory = new Inventory(it.id, it.Size) { Data = it } });
        // The storage side shows the chest, then the zone's other storages nearby.
        data.SecondMultiInventoryData.inventoriesData.Add(new InventoryWidgetDataBase { Inventory = chest.Inventory });
        foreach (var w in chest.WorldZoneData.MultiInventoryWgoDatas)
            if (w != chest && w.Inventory != null && (w.Position - chest.Position).magnitude <= 10f)
                data.SecondMultiInventoryData.inventoriesData.Add(new InventoryWidgetDataBase { Inventory = w.Inventory });
        if (win.leftMultiInventoryWidget == null)
        {
            win.leftMultiInventoryWidget = Rect("Left", win.transform).gameObject.AddComponent<MultiInventoryWidget>();
            win.rightMultiInventoryWidget = Rect("Right", win.transform).gameObject.AddComponent<MultiInventoryWidget>();
        }
        Draw(win.leftMultiInventoryWidget, data.FirstMultiInventoryData);
        Draw(win.rightMultiInventoryWidget, data.SecondMultiInventoryData);
        win.Open(data);
        return "Chest window: " + chest.UniqueId + " (" + chest.id + ")";
    }

    static void Draw(MultiInventoryWidget m, MultiInventoryWidgetData data)
    {
        foreach (var old in m.DrawnInventories) if (old != null) UnityEngine.Object.DestroyImmediate(old.gameObject);
        m.DrawnInventories.Clear();
        foreach (var d in data.inventoriesData)
        {
            var iw = Rect(d.Inventory.ViewId, m.transform).gameObject.AddComponent<InventoryWidget>();
            iw.data = d;
            var header = Rect("Header", iw.transform).gameObject.AddComponent<InventoryHeaderWidget>();
            Label(header.transform, LLBase.L(d.Inventory.ViewId));
            var row = Rect("Buttons", header.transform);
            var btn = Rect("MoveAllSimilar", row).gameObject;
            btn.AddComponent<Image>();
            Rect("Icon", btn.transform).gameObject.AddComponent<Image>().sprite = LazySingletonSO<EasySpritesCollection>.Instance.GetSprite("comm-value_cell");
            var lb = btn.AddComponent<LazyButton>();
            var inv = d.Inventory;
            lb.onClick.AddListener(() => Log("Put similar items into " + inv.ViewId));
            header.MoveAllSimilarItemsToBagBtn = lb;
            iw.InventoryHeaderWidget = header;
            Label(iw.transform, Contents(inv.Data)).name = "Items";
            m.DrawnInventories.Add(iw);
        }
    }

    static string Contents(Item container)
        => string.Join(", ", container.Inventory.Where(i => !i.IsEmpty).Select(i => LLBase.L(i.id) + " " + i.Count
               + (i.IsBag ? " [" + Contents(i) + "]" : "")));

    // Keeps the open chest window's item texts up to date.
    internal static void RefreshChest()
    {
        var win = Window<UIChestWindow>();
        if (!win.IsShown) return;
        foreach (var m in new[] { win.leftMultiInventoryWidget, win.rightMultiInventoryWidget })
            foreach (var iw in m.DrawnInventories)
            {
                var t = iw != null ? iw.transform.Find("Items") : null;
                var text = t != null ? t.GetComponent<TMP_Text>() : null;
                if (text != null) text.text = Contents(iw.data.Inventory.Data);
            }
    }

    /// <summary>open quest ID: the quest's window, with its row.</summary>
    public static string OpenQuest(string id)
    {
        var q = MainGame.Instance.GameSave.quests.FirstOrDefault(x => x.id == id);
        if (q == null) return "! no quest '" + id + "'";
        var win = Window<UIQuestInfoWindow>();
        if (win.IsShown) win.CloseWithoutCallback();
        CloseOtherWindow(win);
        foreach (var e in win.GetComponentsInChildren<QuestInfoElement>(true)) UnityEngine.Object.DestroyImmediate(e.gameObject);
        var row = Rect(id, win.transform);
        row.gameObject.AddComponent<QuestInfoElement>().QuestData = q;
        Label(row, LLBase.L(id));
        win.Open(new UIQuestInfoWindowData { QuestData = q });
        return "Quest window: " + id;
    }

    /// <summary>open pause: the pause menu.</summary>
    public static string OpenPause()
    {
        Window<UIGamePauseWindow>().Open(new UIGamePauseWindowData());
        return "Pause menu";
    }

    /// <summary>close: Back on the top window, through the window stack.</summary>
    public static string Close()
    {
        var top = LazyWindowsStackController.ActiveWindow;
        if (top == null) return "! no window is open";
        LazyWindowsStackController.Back();
        return "Back on " + top.GetType().Name;
    }

    /// <summary>The open windows of the window stack, the top one last.</summary>
    public static List<string> OpenWindows()
        => LazyWindowsStackController.Windows.Select(w => w.GetType().Name).ToList();

    /// <summary>The world object that something drawn at that screen point stands over (just above its place on screen), or null.</summary>
    public static string Below(Vector2 screen)
    {
        foreach (var w in MainGame.WorldData.AllWgos)
        {
            var p = CameraSystem.WorldToScreenPoint(w.Position);
            if (Math.Abs(screen.x - p.x) <= 20f && screen.y >= p.y && screen.y - p.y <= 60f) return w.UniqueId.ToString();
        }
        return null;
    }

    // ------------------------------------------------------------------ gamepad

    /// <summary>pad B[+B...]: all held, the last pressed in the next frame (GameKey names).</summary>
    public static string Pad(string spec)
    {
        var keys = new List<GameKey>();
        foreach (var n in (spec ?? "").Split('+'))
        {
            var k = GameKey.Parse(n.Trim());
            if ((object)k == null) return "! no GameKey '" + n + "'";
            keys.Add(k);
        }
        if (keys.Count == 0) return "! no keys";
        LazyInput.Queue(keys, keys[keys.Count - 1]);
        return "Pad: " + spec;
    }

    /// <summary>Lets go of every pad button.</summary>
    public static void PadRelease() { LazyInput.ReleaseAll(); }

    // ------------------------------------------------------------------ game events

    static string Missing(IEnumerable<KeyValuePair<string, int>> needs)
    {
        var bag = MainGame.PlayerData.Inventory.Data;
        var miss = needs.Where(n => bag.GetTotalCountInInventory(n.Key, null, false) < n.Value)
                        .Select(n => n.Key + " " + bag.GetTotalCountInInventory(n.Key, null, false) + "/" + n.Value).ToList();
        return miss.Count == 0 ? null : "! not enough in the backpack: " + string.Join(", ", miss);
    }

    static IEnumerable<KeyValuePair<string, int>> Of(IEnumerable<NeedItemData> needs, int times = 1)
        => needs.Select(n => new KeyValuePair<string, int>(n.id, n.GetCount(null) * times));

    static void Take(IEnumerable<KeyValuePair<string, int>> needs)
    {
        foreach (var n in needs) MainGame.PlayerData.Inventory.RemoveItemById(n.Key, n.Value, null, null, false);
    }

    /// <summary>craft ID [N]: the craft window's start button (the ingredients leave the backpack).</summary>
    public static string Craft(string id, int count = 1)
    {
        var d = GameBalance.GetCraftDef(id);
        if (d == null) return "! no craft '" + id + "'";
        var miss = Missing(Of(d.needItems, count));
        if (miss != null) return miss;
        var win = Window<UICraftWindow>();
        Show(win, new UICraftWindowData { WgoData = Workplace(d) });
        win.OnCraftStartPressed(d, count);
        win.Close();
        return "Craft started: " + id + " x" + count;
    }

    internal static void StartCraft(WgoData wgo, CraftDef d, int count)
    {
        if (d == null) return;
        Take(Of(d.needItems, Math.Max(1, count)));
        if (wgo == null) return;
        List<CraftElementBase> l;
        if (!_running.TryGetValue(wgo, out l)) _running[wgo] = l = new List<CraftElementBase>();
        for (int i = 0; i < Math.Max(1, count); i++) l.Add(new CraftElementBase { CraftId = d.id });
    }

    /// <summary>craftend ID: one run of the craft ends in its workplace; the result goes into the backpack.</summary>
    public static string CraftEnd(string id)
    {
        var d = GameBalance.GetCraftDef(id);
        if (d == null) return "! no craft '" + id + "'";
        var run = _running.FirstOrDefault(kv => kv.Value.Any(c => c.CraftId == id));
        var wgo = run.Key ?? Workplace(d) ?? MainGame.WorldData.AllWgos.First();
        var craft = run.Key != null ? run.Value.First(c => c.CraftId == id) : new CraftElementBase { CraftId = id };
        if (run.Key != null) run.Value.Remove(craft);
        wgo.OnCraftEnd(craft);
        return "Craft ended: " + id + " in " + wgo.UniqueId;
    }

    /// <summary>build ID (def id or wgo id): picked in the building window, then placed (script buildings at the press).</summary>
    public static string Build(string id)
    {
        var d = GameBalance.Me.buildingDefs.FirstOrDefault(x => x.id == id || x.wgoId == id);
        if (d == null) return "! no building '" + id + "'";
        var miss = Missing(Of(d.needItems));
        if (miss != null) return miss;
        var win = BuildManager.Instance.OpenBuildingWindow();
        win.Press(new BuildData { Definition = d, WgoId = d.wgoId });
        if (d.buildingMode != BuildingDef.BuildingMode.Script && !BuildPointer.Instance.TryBuildActionInput()) return "! not placed";
        return "Built " + d.wgoId + " (" + d.buildingMode + ")";
    }

    internal static bool Place(BuildData b)
    {
        if (b == null || b.Definition == null || Missing(Of(b.Definition.needItems)) != null) return false;
        Take(Of(b.Definition.needItems));
        var pd = MainGame.PlayerData;
        AddWgo(b.WgoId ?? b.Definition.wgoId, null, pd.CurrentWorldZoneData != null ? pd.CurrentWorldZoneData.id : null,
               (pd.position ?? Vector3.zero) + new Vector3(1f, 0f, 1f));
        return true;
    }

    /// <summary>townbuild ID: the town building window's build button (the building starts).</summary>
    public static string TownBuild(string id)
    {
        var d = GameBalance.Me.GetDataOrNull<TownBuildingDef>(id);
        if (d == null) return "! no town building '" + id + "'";
        var miss = Missing(Of(d.needItems));
        if (miss != null) return miss;
        var win = Window<UITownBuildingWindow>();
        Show(win, new UITownBuildingWindowData());
        win.OnBuildPressed(d);
        win.Close();
        return "Town building started: " + id;
    }

    internal static void StartTown(TownBuildingDef d)
    {
        if (d == null) return;
        Take(Of(d.needItems));
        _townStarted.Add(d.id);
    }

    /// <summary>townbuild ID done: the building is finished; a repair replaces the ruined object.</summary>
    public static string TownBuildDone(string id)
    {
        var d = GameBalance.Me.GetDataOrNull<TownBuildingDef>(id);
        if (d == null) return "! no town building '" + id + "'";
        _townStarted.Remove(id);
        var site = MainGame.WorldData.AllWgos.FirstOrDefault(w => d.craftsIn.Contains(w.id));
        var zone = site != null ? site.WorldZoneData.id : MainGame.PlayerData.CurrentWorldZoneData.id;
        var pos = site != null ? site.Position : Vector3.zero;
        // The building's construction craft ends on its site.
        if (site != null) site.OnCraftEnd(new CraftElementBase { CraftId = "town_building_craft:" + id });
        if (site != null && d.townBuildingType == TownBuildingDef.TownBuildingType.Repair)
        {
            MainGame.WorldData.gameSceneDataList.ForEach(s => s.wgoDataList.Remove(site));
            site.WorldZoneData.MultiInventoryWgoDatas.Remove(site);
            var v = GameScene.GetWgoViewGlobal(site.UniqueId);
            if (v != null) UnityEngine.Object.Destroy(v.gameObject);
            GameScene.Views.Remove(site.UniqueId);
        }
        AddWgo(d.resultWgoId, null, zone, pos).TownBuildingWgoComponent = new TownBuildingWgoComponent { TownBuildingId = d.id };
        return "Town building finished: " + id + " (" + d.resultWgoId + ")";
    }

    /// <summary>quest ID complete|cancel.</summary>
    public static string Quest(string id, bool complete)
    {
        var q = MainGame.Instance.GameSave.quests.FirstOrDefault(x => x.id == id);
        if (q == null) return "! no quest '" + id + "'";
        if (complete)
        {
            var miss = Missing(q.Definition.finishCheck.phraseReqs.Where(r => r.itemCount != null)
                .Select(r => new KeyValuePair<string, int>(r.itemCount.itemId, r.itemCount.count)));
            if (miss != null) return miss;
            q.Complete();
        }
        else q.Cancel();
        return "Quest " + id + (complete ? " completed" : " cancelled");
    }

    /// <summary>answer ID: the answer is chosen in the dialogue (its cost leaves the backpack).</summary>
    public static string Answer(string id)
    {
        var win = Window<UIDialogWindow>();
        Show(win, new UIDialogWindowData());
        var opt = Find<UIMultiAnswerOption>(win.transform, x => x.visualData.id == id);
        if (opt == null) return "! no answer '" + id + "'";
        var a = opt.visualData.answerData;
        var miss = Missing(a.lockRes.items.Concat(a.costRes.items).GroupBy(i => i.itemId)
            .Select(g => new KeyValuePair<string, int>(g.Key, g.Max(i => i.count))));
        if (miss != null) return miss;
        opt.GetComponentInParent<UIMultiAnswer>().OnAnswerSelect(id);
        win.Close();
        return "Answer chosen: " + id;
    }

    internal static void PayAnswer(string id)
    {
        var opt = Find<UIMultiAnswerOption>(Window<UIDialogWindow>().transform, x => x.visualData.id == id);
        if (opt != null) Take(opt.visualData.answerData.costRes.items.Select(i => new KeyValuePair<string, int>(i.itemId, i.count)));
    }

    /// <summary>give ITEM N: a picked-up drop; what does not fit in the backpack is refused.</summary>
    public static string Give(string item, int n)
    {
        var d = GameBalance.Me.GetDataOrNull<ItemDef>(item);
        if (d == null) return "! no item '" + item + "'";
        var drop = new Item(item, n) { Size = d.bagSlots };
        MainGame.PlayerData.CollectResDrop(drop);
        return "Backpack got " + (n - drop.Count) + " " + item + (drop.Count > 0 ? "; " + drop.Count + " did not fit (backpack full)" : "");
    }

    /// <summary>drop ITEM N: out of the backpack.</summary>
    public static string Drop(string item, int n)
    {
        int got = MainGame.PlayerData.Inventory.RemoveItemById(item, n, null, null, false).Sum(i => i.Count);
        return "Dropped " + got + " " + item;
    }

    /// <summary>deliver VENDOR N: hands N of the vendor's open order item from the backpack to the order.</summary>
    public static string Deliver(string vendorId, int n)
    {
        var o = MainGame.Instance.GameSave.vendorSystem.GetCurrentOrders().FirstOrDefault(x => x.Item2.id == vendorId && x.Item1.State != VendorOrderState.Finished);
        if (o.Item1 == null) return "! no open order of '" + vendorId + "'";
        var def = o.Item1.Definition;
        int got = MainGame.PlayerData.Inventory.RemoveItemById(def.itemId, Math.Min(n, def.count - o.Item1.Count), null, null, false).Sum(i => i.Count);
        o.Item1.Count += got;
        if (o.Item1.Count >= def.count) o.Item1.State = VendorOrderState.Finished;
        return "Delivered " + got + " " + def.itemId + " to " + vendorId + " (" + o.Item1.Count + "/" + def.count + ")";
    }

    /// <summary>day N: the day since the start (the week day is ((N-1) mod 6) + 1).</summary>
    public static string Day(int n)
    {
        var env = MainGame.Instance.GameSave.environmentData;
        env.day = Math.Max(1, n);
        return "Day " + env.day + ", week day " + env.CurrentDayNumber + " (" + LazyConsts.ConstDefs.AllDays.ElementAtOrDefault(env.CurrentDayNumber - 1) + ")";
    }

    /// <summary>newgame: a new game in a new save slot.</summary>
    public static string NewGame()
    {
        MainGame.Instance.StartNewGame();
        return "New game in " + MainGame.Instance.SaveSlotData.slotName;
    }

    /// <summary>slot NAME: the save slot played now (made when missing).</summary>
    public static string Slot(string name)
    {
        var s = SaveSystem.SaveSlotDataList.FirstOrDefault(x => x.slotName == name);
        if (s == null) SaveSystem.SaveSlotDataList.Add(s = new SaveSlotData { slotName = name });
        MainGame.Instance.SaveSlotData = s;
        return "Save slot " + name;
    }

    /// <summary>deleteslot NAME: the save slots window deletes it.</summary>
    public static string DeleteSlot(string name)
    {
        var s = SaveSystem.SaveSlotDataList.FirstOrDefault(x => x.slotName == name);
        if (s == null) return "! no save slot '" + name + "'";
        SaveSystem.Remove(s);
        return "Save slot deleted: " + name;
    }

    /// <summary>lang CODE: the game's language.</summary>
    public static string Lang(string code)
    {
        LLBase.CurrentLang = code;
        return "Language " + code + (LLBase.IsCurrentLangLoaded ? "" : " (no texts: English is used)");
    }

    /// <summary>hud off|on|battle: the game's HUD hidden, shown, or in a fight.</summary>
    public static string Hud(string mode)
    {
        _hud.gameObject.SetActive(true);
        _hud.canvas.enabled = mode != "off";
        _hud.Mode = mode == "battle" ? HUDMode.Battle : HUDMode.Normal;
        return "HUD " + mode;
    }

    /// <summary>A few lines on the game's state: slot, day, language, zone, backpack, open windows.</summary>
    public static List<string> State()
    {
        var mg = MainGame.Instance;
        var pd = MainGame.PlayerData;
        return new List<string>
        {
            "Game: slot " + (mg.SaveSlotData != null ? mg.SaveSlotData.slotName : "-") + ", day " + mg.GameSave.environmentData.day
                + ", language " + LLBase.CurrentLang + ", zone " + (pd.CurrentWorldZoneData != null ? pd.CurrentWorldZoneData.id : "-")
                + ", HUD " + (_hud.canvas.enabled ? _hud.Mode.ToString() : "off"),
            "Backpack (" + pd.Inventory.Data.Inventory.Count + "/" + pd.Inventory.Data.Size + " slots): " + Contents(pd.Inventory.Data),
            "Game windows: " + (OpenWindows().Count == 0 ? "none" : string.Join(" > ", OpenWindows()))
                + (_hovered != null ? "; pointer over " + _hovered.name : "") + (UITooltip.Text != null ? "; tooltip: " + UITooltip.Text : ""),
        };
    }
}

// The game's frame: its input, then the pause state and the open chest window's texts.
public class GameLoop : MonoBehaviour
{
    void Update()
    {
        LazyInput.Frame();
        MainGame.IsGamePaused = GameSim.Window<UIGamePauseWindow>().IsShown;
        GameSim.RefreshChest();
    }
}
