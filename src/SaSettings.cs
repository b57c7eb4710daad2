using System;
using System.Collections.Generic;
using BepInEx;
using LazyBearTechnology;
using UnityEngine;
using Object = UnityEngine.Object;

namespace GK2ShoppingList;

// Hooks this mod into the shared settings window: registers what this mod is, ticks, and while nobody
// hosts the window runs the election, and if this mod wins it publishes the endpoints. Every mod may
// host; the others only read what the host published.
internal static class SaSettings
{
    internal const string Key = "gk2.saintarchi.settings.v1";
    internal const int Level = 8;
    internal static SaMod _me;
    static Dictionary<string, object> _record;
    static Dictionary<string, object> _cand;
    static SaDriver _driver;
    static bool _active;
    static bool _quitting;
    static bool _hooked;
    static float _nextElect;

    // What this mod publishes while it hosts
    static Func<string, bool> _pOpen, _pFaq;
    static Func<bool> _pToggle, _pIsOpen, _pCapturing;
    static Func<bool> _capFn;

    // Registers this mod as a candidate and its record in the shared table, and adds the driver that ticks it.
    internal static void Join(BaseUnityPlugin plugin, SaMod mod)
    {
        try
        {
            if (!_hooked)
            {
                _hooked = true;
                Application.quitting += () => _quitting = true;
            }
            _me = mod;
            var root = Root(true);
            _record = RecordOf(mod);
            _cand = new Dictionary<string, object>
            {
                ["guid"] = mod.Guid, ["level"] = Level, ["failed"] = false,
                ["activate"] = (Action)DoActivate, ["deactivate"] = (Action)DoDeactivate,
            };
            lock (root)
            {
                if (root["candidates"] is List<Dictionary<string, object>> cand)
                {
                    // Drops any earlier candidate with this GUID, so joining again replaces it
                    // instead of leaving two.
                    cand.RemoveAll(c => c != null && Equals(c.ContainsKey("guid") ? c["guid"] : null, mod.Guid));
                    cand.Add(_cand);
                }
                if (root["mods"] is Dictionary<string, Dictionary<string, object>> mods)
                    lock (mods) mods[mod.Guid] = _record;
            }
            _driver = plugin.gameObject.AddComponent<SaDriver>();
            _driver.Owner = plugin;
            Plugin.Log.LogInfo("Settings window: joined " + Key + " (code level " + Level + ")");
        }
        catch (Exception e)
        {
            Plugin.Log.LogWarning("Settings window: could not join (" + e.Message + "); the mod works without it");
        }
    }

    // A mod's driver went away. Withdraws this mod's candidate and record, stepping down first if it hosts.
    internal static void Leave(SaDriver who)
    {
        // Only the driver this mod created may withdraw it; a stale or extra driver is ignored,
        // and nothing is done while the process quits.
        if (_me == null || _quitting || (_driver != null && !ReferenceEquals(who, _driver))) return;
        try
        {
            if (_active) DoDeactivate();
            var root = Root(false);
            if (root == null) return;
            lock (root)
            {
                if (root["candidates"] is List<Dictionary<string, object>> cand)
                    cand.RemoveAll(c => c == _cand);
                if (root["mods"] is Dictionary<string, Dictionary<string, object>> mods)
                    lock (mods)
                        if (mods.TryGetValue(_me.Guid, out var r) && r == _record) mods.Remove(_me.Guid);
            }
        }
        catch { }
        // Cleared even when withdrawing threw, so a later driver is not refused as a stranger.
        _driver = null;
    }

    // Everything lives in the AppDomain's data, so every mod's copy of this code reads the same table.
    internal static Dictionary<string, object> Root(bool create)
    {
        // Locking on the AppDomain type gives every mod's copy the same lock, so two copies cannot
        // both create the table.
        lock (typeof(AppDomain))
        {
            var root = AppDomain.CurrentDomain.GetData(Key) as Dictionary<string, object>;
            // With create false a missing table returns null, and callers treat that as nothing
            // published.
            if (root != null || !create)
                return root;
            root = new Dictionary<string, object>
            {
                ["v"] = 1,
                ["candidates"] = new List<Dictionary<string, object>>(),
                ["mods"] = new Dictionary<string, Dictionary<string, object>>(),
            };
            AppDomain.CurrentDomain.SetData(Key, root);
            return root;
        }
    }

    internal static Dictionary<string, object> RecordOf(SaMod m)
    {
        var d = new Dictionary<string, object>
        {
            ["name"] = m.Name, ["version"] = m.Version ?? "", ["order"] = m.Order,
            ["level"] = Level, ["description"] = m.Description,
            ["nexus"] = m.Nexus ?? "", ["faqPage"] = m.FaqPage ?? "",
            ["config"] = m.Config, ["keys"] = m.Keys, ["dir"] = m.Dir ?? "",
            ["label"] = m.Label, ["help"] = m.Help, ["long"] = m.Long,
            ["block"] = m.Block, ["option"] = m.Option,
        };
        // Optional fields are left out rather than stored as null, so readers see a miss.
        if (m.Icon != null) d["icon"] = m.Icon;
        if (m.Control != null) d["control"] = m.Control;
        if (!string.IsNullOrEmpty(m.Master)) d["master"] = m.Master;
        if (m.Applied != null) d["applied"] = m.Applied;
        if (m.OpenOwn != null) d["openOwn"] = m.OpenOwn;
        return d;
    }

    // A published field, or null on any miss (absent, wrong type). Locked, so a host mid-write is never read raw.
    internal static T Field<T>(Dictionary<string, object> d, string key) where T : class
    {
        try
        {
            if (d == null) return null;
            lock (d) return d.TryGetValue(key, out var o) ? o as T : null;
        }
        catch { return null; }   // any shape mismatch is just a miss
    }

    // Highest level alive, ties broken by the lexicographically smallest GUID (ordinal, every culture).
    static string Elected(Dictionary<string, object> root)
    {
        string best = null;
        int bestLevel = int.MinValue;
        if (root["candidates"] is not List<Dictionary<string, object>> cand) return null;
        lock (cand)
            foreach (var c in cand)
                try
                {
                    // A candidate that failed stays in the list but never wins.
                    if (c == null || (c["failed"] is bool f && f)) continue;
                    string guid = c["guid"] as string;
                    // A level that is absent or not an int counts as 0.
                    int lvl = c["level"] is int i ? i : 0;
                    if (guid == null) continue;
                    // CompareOrdinal puts null first, so the first valid GUID always beats the
                    // starting null. Level 8 against 8 with "a.mod" and "b.mod" elects "a.mod".
                    if (lvl > bestLevel || (lvl == bestLevel && string.CompareOrdinal(guid, best) < 0))
                    { best = guid; bestLevel = lvl; }
                }
                catch { }
        return best;
    }

    static string HostGuid(Dictionary<string, object> root) { lock (root) return root.TryGetValue("host", out var o) ? o as string : null; }

    // The per-frame brain, called by every mod's driver; hosts while the table proclaims this mod's GUID,
    // and while nobody holds it runs the election, skipping the candidates that gave up.
    internal static void Tick()
    {
        if (_me == null || _quitting) return;
        // Called every frame so the language keeps settling even when no window needs it.
        SaLang.Code();
        var root = Root(false);
        if (root == null) return;
        var host = HostGuid(root);
        if (_active)
        {
            // Another copy may have taken the table's host entry; this mod steps down on seeing
            // it.
            if (!string.Equals(host, _me.Guid)) { DoDeactivate(); return; }   // the proclamation moved on
            try { SaHost.Tick(); } catch (Exception e) { Fail("update", e); }
            return;
        }
        // An empty string, as left by a host stepping down, counts as free, the same as absent.
        if (!string.IsNullOrEmpty(host)) return;                               // somebody else holds it
        if (Time.unscaledTime < _nextElect) return;                            // elections at most twice a second
        // 0.5 seconds of unscaled time, so pausing the game does not stop elections.
        _nextElect = Time.unscaledTime + 0.5f;
        // Every mod runs the same election over the same list, so each one picks the same winner
        // and only it activates.
        if (string.Equals(Elected(root), _me.Guid, StringComparison.Ordinal)) DoActivate();
    }

    static void DoActivate()
    {
        var root = Root(false);
        // Guards against a double activation, since the candidate's activate delegate can be
        // called from outside.
        if (root == null || _active) return;
        try
        {
            SaHost.Activate(_me);
            _pOpen = SaHost.Open;
            _pToggle = SaHost.Toggle;
            _pIsOpen = SaHost.IsOpen;
            _pCapturing = SaHost.Capturing;
            _pFaq = SaHost.Faq;
            lock (root)
            {
                root["open"] = _pOpen; root["toggle"] = _pToggle; root["isOpen"] = _pIsOpen;
                // The host GUID is written last, inside the same lock, so a reader who sees it
                // also sees the endpoints.
                root["capturing"] = _pCapturing; root["faq"] = _pFaq; root["host"] = _me.Guid;
            }
            // Set only after publishing succeeded; a throw goes to Fail and leaves this mod
            // inactive.
            _active = true;
            Plugin.Log.LogInfo("Settings window: this mod hosts it (code level " + Level + ")");
        }
        catch (Exception e) { Fail("start", e); }
    }

    static void DoDeactivate()
    {
        var root = Root(false);
        // Cleared first, so a throw from SaHost cannot leave this mod marked as host.
        _active = false;
        try { SaHost.Deactivate(); }
        catch (Exception e) { Plugin.Log.LogWarning("Settings window: closing down: " + e.Message); }
        if (root == null) return;
        lock (root)
        {
            RemoveIfMine(root, "open", _pOpen);
            RemoveIfMine(root, "toggle", _pToggle);
            RemoveIfMine(root, "isOpen", _pIsOpen);
            RemoveIfMine(root, "capturing", _pCapturing);
            RemoveIfMine(root, "faq", _pFaq);
            // Clears the host entry only while it still names this mod, leaving a successor's
            // claim alone.
            if (_me != null && string.Equals(HostGuid(root), _me.Guid)) root["host"] = "";
        }
        // Cleared so a later RemoveIfMine cannot match endpoints that this mod has already
        // withdrawn.
        _pOpen = null; _pToggle = null; _pIsOpen = null; _pCapturing = null; _pFaq = null;
    }

    static void RemoveIfMine(Dictionary<string, object> root, string key, object mine)
    {
        // Compares by reference, so a successor's endpoints under the same key stay in place.
        if (mine != null && root.TryGetValue(key, out var o) && o == mine) root.Remove(key);
    }

    // A mod proved it can't host; it stops for good, the others never notice.
    internal static void Fail(string where, Exception e)
    {
        Plugin.Log.LogWarning("Settings window failed (" + where + "), this mod stops hosting it; the mods work as before: " + e);
        if (_cand != null)
            lock (_cand) _cand["failed"] = true;    // every election skips it, from here on
        DoDeactivate();
    }

    // What a host last published, or null (no table, nothing published). On any miss or throw
    // everything reads as the published state was not there, which is always safe.
    static T Published<T>(string key) where T : class
    {
        try
        {
            var root = Root(false);
            return root != null ? Field<T>(root, key) : null;
        }
        catch { return null; }
    }

    // "Is something being assigned right now" is asked every frame by every mod's driver, so the
    // published function is looked up once per frame and reused within it.
    internal static bool Capturing()
    {
        try
        {
            int fc = Time.frameCount;
            // The frame number is the cache key; the first call in a frame does the lookup and
            // later calls reuse it.
            if (fc != _capFrame) { _capFrame = fc; _capFn = Published<Func<bool>>("capturing"); }
            return _capFn != null && _capFn();
        }
        catch { return false; }
    }

    internal static bool IsOpen() { try { var f = Published<Func<bool>>("isOpen"); return f != null && f(); } catch { return false; } }

    internal static bool Open(string guid) { try { var f = Published<Func<string, bool>>("open"); return f != null && f(guid ?? ""); } catch { return false; } }

    // A page of the FAQ site. A host that publishes its own way to open it takes it; otherwise the
    // address is put together here and the system opens it, fragment and all.
    internal static void OpenFaq(string page)
    {
        // A host returning false or throwing falls through to the address built here.
        try { var f = Published<Func<string, bool>>("faq"); if (f != null && f(page ?? "")) return; }
        catch { }
        try { Application.OpenURL(FaqUrl(page)); }
        catch (Exception e) { Plugin.Log.LogWarning("FAQ: " + e.Message); }
    }

    // The site root, a page (no page leaves the site's front), the reader's language as a query,
    // and a fragment kept after the query.
    internal const string FaqRoot = "https://gk2-mods-faq.example/";   // the site's own address
    internal static string FaqUrl(string page)
    {
        page = (page ?? "").Trim();
        string frag = "";
        int hash = page.IndexOf('#');
        // The fragment is split off so that the language query lands before it.
        if (hash >= 0) { frag = page.Substring(hash); page = page.Substring(0, hash); }
        string code = "";
        try
        {
            var sa = SaLang.Code() ?? "";
            // Only Russian and Chinese have their own pages; every other language, and a failed
            // reading, gets "en".
            code = sa.StartsWith("ru") ? "ru" : sa.StartsWith("zh") ? "zh" : "en";
        }
        catch { }
        // "setup#keys" read in Russian gives FaqRoot + "setup/?lang=ru#keys".
        return FaqRoot + (page.Length > 0 ? page + "/" : "") + (code.Length > 0 ? "?lang=" + code : "") + frag;
    }

    /// <summary>
    /// Starts at -1, a frame number never seen, so the first call always looks up.
    /// </summary>
    static int _capFrame = -1;
}

// Ticks while its plugin runs, and gives the say back when its plugin goes away.
internal sealed class SaDriver : MonoBehaviour
{
    internal BaseUnityPlugin Owner;

    void Update()
    {
        // A destroyed plugin compares equal to null in Unity, so the driver withdraws and removes
        // itself.
        if (Owner == null) { SaSettings.Leave(this); Destroy(this); return; }
        SaSettings.Tick();
    }

    void OnDestroy() { SaSettings.Leave(this); }
}
