/*
 * Registers a "Shopping List" entry in a list of dictionaries that is shared across the AppDomain
 * under a fixed key, and removes it again. The entry carries label, open and icon delegates. The
 * icon delegate looks up a game sprite only when it is first called and caches it. A modal window
 * host makes the game's menu treat the list as an open window and handles the Back key. A static
 * table reads every user-facing string from the localization lookups each time it is accessed.
 */
namespace GK2ShoppingList;

using System;
using System.Collections.Generic;
using LazyBearTechnology;
using UnityEngine;

internal static class Wheel
{
    private const string Key = "gk2kit.wheel.v1";   // kit contract
    private const string ModName = "Shopping List";  // kit contract
    private const string EntryId = "list";            // kit contract

    /// <summary>
    /// The exact dictionary this class last added. Remove deletes by reference, so only this
    /// instance is taken out. Null means nothing is registered.
    /// </summary>
    private static Dictionary<string, object> _entry;

    /// <summary>
    /// Returns the list stored in AppDomain data under Key, creating and storing an empty one on
    /// the first call. The check-and-create runs under a lock on the AppDomain type object, so two
    /// callers in the domain cannot each store a separate list.
    /// </summary>
    private static List<Dictionary<string, object>> Entries()
    {
        AppDomain d = AppDomain.CurrentDomain;
        lock (typeof(AppDomain))
        {
            List<Dictionary<string, object>> list = d.GetData(Key) as List<Dictionary<string, object>>;
            if (list != null)
            {
                return list;
            }
            list = new List<Dictionary<string, object>>();
            d.SetData(Key, list);
            return list;
        }
    }

    /// <summary>
    /// Matches an entry by its "mod" and "id" values. A null entry, a missing key or a value that
    /// is not a string gives false, because "as string" yields null.
    /// </summary>
    private static bool Same(Dictionary<string, object> e)
    {
        object mod;
        object id;
        return e != null
            && e.TryGetValue("mod", out mod) && ModName.Equals(mod as string)
            && e.TryGetValue("id", out id) && EntryId.Equals(id as string);
    }

    /// <summary>
    /// The icon is stored as a Func&lt;Sprite&gt; rather than a Sprite, so the atlas lookup is
    /// deferred until a consumer calls it. Any exception is logged as a warning and not rethrown.
    /// </summary>
    internal static void Add(Func<string> label, Action open)
    {
        try
        {
            Dictionary<string, object> e = new Dictionary<string, object>
            {
                { "mod", ModName },
                { "id", EntryId },
                { "label", label },
                { "open", open },
                { "icon", (Func<Sprite>)Icon }
            };
            List<Dictionary<string, object>> entries = Entries();
            // List<T> is not synchronized, so each change to the shared list is made while holding
            // its own lock.
            lock (entries)
            {
                // Removing every matching mod/id entry first means repeated Add calls leave one
                // entry, and the newest delegates replace the old ones.
                entries.RemoveAll(Same);
                entries.Add(e);
            }
            _entry = e;
            Diag.Log("wheel: entry Shopping List/list added to gk2kit.wheel.v1 ("
                + entries.Count + " entries now); its icon is looked up when the wheel first asks");
        }
        catch (Exception ex)
        {
            Plugin.Log.LogWarning("Wheel entry not added: " + ex.Message);
        }
    }

    /// <summary>
    /// Does nothing when no entry was added. An entry that matches by mod and id but is a different
    /// dictionary is left in place, and exceptions are swallowed.
    /// </summary>
    internal static void Remove()
    {
        try
        {
            if (_entry == null)
            {
                return;
            }
            List<Dictionary<string, object>> entries = Entries();
            lock (entries)
            {
                entries.Remove(_entry);
            }
            _entry = null;
        }
        catch
        {
        }
    }

    /// <summary>
    /// Checked in order, and the first name present in the collection with a non-null sprite wins.
    /// </summary>
    private static readonly String[] IconNames = { "i_scroll_2", "i_scroll_1", "i_scroll_story", "i_notebook" };

    /// <summary>
    /// The cached sprite, plus flags that keep each Info log message to one write per process.
    /// </summary>
    private static Sprite _icon;
    private static bool _iconLogged;
    private static bool _missLogged;

    /// <summary>
    /// A hit is cached and returned on later calls. A miss returns null and leaves the cache empty,
    /// so every later call searches again, while the flags stop the miss message from repeating.
    /// </summary>
    private static Sprite Icon()
    {
        if (_icon != null)
        {
            return _icon;
        }
        try
        {
            EasySpritesCollection col = LazySingletonSO<EasySpritesCollection>.Instance;
            foreach (String name in IconNames)
            {
                // A null collection skips every name, so the method falls through to the miss
                // path.
                if (col == null || !col.HasSprite(name))
                {
                    continue;
                }
                _icon = col.GetSprite(name, null);
                if (_icon != null)
                {
                    if (!_iconLogged)
                    {
                        _iconLogged = true;
                        Plugin.Log.LogInfo("Wheel icon: game sprite " + name + " ("
                            + _icon.rect.width + "x" + _icon.rect.height + ")");
                    }
                    Diag.Once("wheel-icon", "wheel: Shopping List/list icon is the game sprite " + name
                        + " (" + _icon.rect.width + "x" + _icon.rect.height + ")");
                    return _icon;
                }
            }
            if (!_missLogged)
            {
                _missLogged = true;
                Plugin.Log.LogInfo("Wheel icon: none of " + String.Join(", ", IconNames)
                    + " is in the game's atlases; the wheel shows a letter");
            }
            Diag.Once("wheel-icon-miss", "wheel: Shopping List/list icon: none of "
                + String.Join(", ", IconNames) + " is in the game's atlases, a letter is shown");
        }
        catch
        {
        }
        // Reached on a miss or after any exception inside the lookup.
        return null;
    }
}

// minimal window so IngameMenu.IsSomeWindowOpened() is true while open: a plain
// Unity widget has no window in IngameMenu's lists, which left the lists live and
// a click off the dialog on the list behind
internal sealed class ListWindowData : LazyWidgetDataBase
{
    /// <summary>
    /// One shared data object; Show passes it to Open each time.
    /// </summary>
    public static readonly ListWindowData Instance = new ListWindowData();
}

internal sealed class ListWindowHost : LazyWindow<ListWindowData>
{
    private Action _onBack;

    /// <summary>
    /// A GraphicRaycaster is added only if the root lacks one, so UI clicks reach the window. The
    /// modal flag is set before Init runs.
    /// </summary>
    public static ListWindowHost Make(GameObject root, Action onBack)
    {
        if (root.GetComponent<UnityEngine.UI.GraphicRaycaster>() == null)
        {
            root.AddComponent<UnityEngine.UI.GraphicRaycaster>();
        }
        ListWindowHost host = root.AddComponent<ListWindowHost>();
        host._onBack = onBack;
        host.isModalWindow = true;
        host.Init();
        return host;
    }

    /// <summary>
    /// Guarded by IsShown, so calling Show while open does not open the window again.
    /// </summary>
    public void Show()
    {
        if (!IsShown)
        {
            Open(ListWindowData.Instance);
        }
    }

    /// <summary>
    /// Closes through CloseWithoutCallback and only while shown, so a repeated Dismiss is a no-op.
    /// </summary>
    public void Dismiss()
    {
        if (IsShown)
        {
            CloseWithoutCallback();
        }
    }

    /// <summary>
    /// These are static events, so the handlers are removed in OnDestroy. Each handler reacts only
    /// to this window while it is shown.
    /// </summary>
    protected override void SubscribePermanentEvents()
    {
        LazyWindowsStackController.OnWindowBecameVisibleInStack += StackVisible;
        LazyWindowsStackController.OnWindowBecameHiddenInStack += StackHidden;
    }

    private void StackVisible(LazyWidgetBase window)
    {
        if (window == this && IsShown)
        {
            OnBecameVisibleInStack();
        }
    }

    private void StackHidden(LazyWidgetBase window)
    {
        if (window == this && IsShown)
        {
            OnBecameHiddenInStack();
        }
    }

    private void OnDestroy()
    {
        LazyWindowsStackController.OnWindowBecameVisibleInStack -= StackVisible;
        LazyWindowsStackController.OnWindowBecameHiddenInStack -= StackHidden;
        // scene reload while open: the window is gone but IngameMenu still counts, and
        // FocusSwitcher narrows to the dead window's canvas, so nothing would be click-able
        try
        {
            if (IsShown)
            {
                CloseWithoutCallback();
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Runs the caller's Back action before clearing the held menu key, then returns true.
    /// </summary>
    protected override bool OnPressedBack()
    {
        if (_onBack != null)
        {
            _onBack();
        }
        // IngameMenu still holds a held Back; consume it so reopening the game menu
        // next frame does not see a key-down and close it again
        try
        {
            LazyInput.ClearKeyDown(GameKey.InGameMenu);
        }
        catch
        {
        }
        return true;
    }

    /// <summary>
    /// Back is the only key given real behaviour. Select and every direction key map to a delegate
    /// that returns false.
    /// </summary>
    protected override Dictionary<GameKey, Func<bool>> GetGameKeyDelegates()
    {
        Func<bool> none = () => false;
        return new Dictionary<GameKey, Func<bool>>
        {
            { GameKey.Back, OnPressedBack },
            { GameKey.Select, none },
            { GameKey.Left, none },
            { GameKey.Right, none },
            { GameKey.Up, none },
            { GameKey.Down, none },
            { GameKey.DpadLeft, none },
            { GameKey.DpadRight, none },
            { GameKey.DpadUp, none },
            { GameKey.DpadDown, none }
        };
    }

    /// <summary>
    /// Overridden with empty bodies, so this host prints no tips and draws no test output.
    /// </summary>
    protected override void PrintTips()
    {
    }

    protected override void TestDraw()
    {
    }
}

/// <summary>
/// Each member performs a fresh lookup on every access, so nothing is cached here. Members that
/// take arguments pass them to L10n.F.
/// </summary>
internal static class Str
{
    public static string Tasks { get { return L10n.T("Tasks"); } }
    public static string Bring { get { return L10n.T("Bring"); } }
    public static string Empty { get { return L10n.T("Empty"); } }
    public static string AllDone { get { return L10n.T("AllDone"); } }
    public static string More(int n) { return L10n.F("More", n); }
    public static string Added { get { return L10n.T("Added"); } }
    public static string AddedTop { get { return L10n.T("AddedTop"); } }
    public static string MoreAbove(int n) { return L10n.F("MoreAbove", n); }
    public static string NothingHere(String place) { return L10n.F("NothingHere", place); }
    public static string ClearAll { get { return L10n.T("ClearAll"); } }
    public static string ClearConfirm(int n) { return L10n.F("ClearConfirm", n); }
    public static string ListCleared { get { return L10n.T("ListCleared"); } }
    public static string OrdersAdded(int n) { return L10n.F("OrdersAdded", n); }
    public static string OrdersAlready { get { return L10n.T("OrdersAlready"); } }
    public static string OrdersNone { get { return L10n.T("OrdersNone"); } }
    public static string Title { get { return L10n.T("Title"); } }
    public static string Total { get { return L10n.T("Total"); } }
    public static string ByTask { get { return L10n.T("ByTask"); } }
    public static string NothingToBring { get { return L10n.T("NothingToBring"); } }
    public static string QuestNoItems { get { return L10n.T("QuestNoItems"); } }
    public static string AnswerNoItems { get { return L10n.T("AnswerNoItems"); } }
    public static string TakeButton { get { return L10n.T("TakeButton"); } }
    public static string TakeNothing { get { return L10n.T("TakeNothing"); } }
    public static string TakeFull { get { return L10n.T("TakeFull"); } }
    public static string TakeFullShort { get { return L10n.T("TakeFullShort"); } }
    public static string TakeDone(String what) { return L10n.F("TakeDone", what); }
    public static string PadSelect { get { return L10n.T("PadSelect"); } }
    public static string PadClose { get { return L10n.T("PadClose"); } }
    public static string PadTabs { get { return L10n.T("PadTabs"); } }
    public static string PadAddHint { get { return L10n.T("PadAddHint"); } }
    /// <summary>
    /// Prefers the game's own "ui_orders" text and falls back to the mod's table only when
    /// GameApi.L returns null.
    /// </summary>
    public static string Orders { get { return GameApi.L("ui_orders") ?? L10n.T("Orders"); } }
    public static string NoOrders { get { return L10n.T("NoOrders"); } }
    public static string TownRepairs(int n) { return L10n.F("TownRepairs", n); }
    public static string TownShops(int n) { return L10n.F("TownShops", n); }
    public static string OrdersHint { get { return L10n.T("OrdersHint"); } }

    public static string AddAllOrders { get { return L10n.T("AddAllOrders"); } }

    public static string StorageHint { get { return L10n.T("StorageHint"); } }

    /// <summary>
    /// Formats the looked-up template directly with string.Format, with the icon as {0}.
    /// </summary>
    public static string OrdersToday(string icon)
    {
        return string.Format(L10n.T("OrdersToday"), icon);
    }

    public static string OrdersInDays(int n, string icon)
    {
        // The day count fills {0} and the icon fills {1}. For example, a template of "in {0} days
        // {1}" with n = 3 produces "in 3 days " followed by the icon string.
        return string.Format(L10n.T("OrdersInDays"), n, icon);
    }
    public static string OrderUrgent { get { return L10n.T("OrderUrgent"); } }
    public static string OrderReady { get { return L10n.T("OrderReady"); } }
    public static string OrderCounted(int n) { return L10n.F("OrderCounted", n); }
    public static string OrderOnPallets { get { return L10n.T("OrderOnPallets"); } }
    public static string PinsTitle { get { return L10n.T("PinsTitle"); } }
}
