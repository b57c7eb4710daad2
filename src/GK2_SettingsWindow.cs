/*
 * Coordinates one settings window shared by several mods through a dictionary stored in the
 * AppDomain under Key. Each copy that joins adds a candidate entry and a record for its mod, and
 * adds an SaDriver component whose Update ticks it every frame. While no host is set, Tick runs an
 * election every half second; the winner activates SaHost and publishes its open, toggle, isOpen,
 * capturing and faq delegates into the root. Copies call those delegates through wrappers that
 * return false instead of throwing. A host steps down when another guid becomes host, when SaHost
 * throws (its candidate is then marked failed), or when it leaves.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using LazyBearTechnology;
using UnityEngine;

namespace GK2ShoppingList
{
    // The shared settings window: joining and electing a host, the host, and the flipping
    // over when the host goes. Everything in it is optional, and wrapped.
    internal static class SaSettings
    {
        // The host is elected, never chosen; every published entry is checked before it is
        // called; a missing or broken window leaves everything working on its own.
        internal const string Key = "gk2.sydavik.settings.v1";
        /// <summary>
        /// Goes into both this copy's candidate and its record, and the election prefers the
        /// highest level.
        /// </summary>
        internal const int Level = 9;

        static SaMod _me; // the mod this copy came from
        /// <summary>
        /// _record is the record this copy stored under its guid in "mods", and _cand is its
        /// candidate entry. Leave removes each only while it is still this exact object, so a newer
        /// copy that replaced them under the same guid is left alone.
        /// </summary>
        static Dictionary<string, object> _record, _cand;
        static SaDriver _driver;
        /// <summary>
        /// Frame at which _capFn was last looked up, so Capturing fetches it at most once per
        /// frame.
        /// </summary>
        static int _capFrame = -1;
        /// <summary>
        /// _active is true while this copy hosts. _quitting is set by Application.quitting and
        /// makes Tick and Leave do nothing during shutdown. _hooked keeps the quitting handler from
        /// being added twice.
        /// </summary>
        static bool _active, _quitting, _hooked;
        /// <summary>
        /// Unscaled time before which Tick runs no new election.
        /// </summary>
        static float _nextElect;

        /// <summary>
        /// Any candidate with the same guid is removed before the fresh one is added, so joining
        /// again leaves no duplicate. The record overwrites whatever is under the guid. Any
        /// exception is logged, and the mod goes on without the window.
        /// </summary>
        internal static void Join(BepInEx.BaseUnityPlugin plugin, SaMod mod)
        {
            try
            {
                if (!_hooked) { _hooked = true; UnityEngine.Application.quitting += () => _quitting = true; }
                _me = mod;
                var root = Root(true);
                _record = RecordOf(mod);
                _cand = new Dictionary<string, object> { { "guid", mod.Guid }, { "level", Level }, { "failed", false }, { "activate", (Action)DoActivate }, { "deactivate", (Action)DoDeactivate } };
                lock (root)
                {
                    var cands = root["candidates"] as List<Dictionary<string, object>>;
                    var mods = root["mods"] as Dictionary<string, Dictionary<string, object>>;
                    if (cands != null) { cands.RemoveAll(c => c != null && Equals(c.ContainsKey("guid") ? c["guid"] : null, mod.Guid)); cands.Add(_cand); }
                    if (mods != null) lock (mods) mods[mod.Guid] = _record;
                }
                _driver = plugin.gameObject.AddComponent<SaDriver>();
                _driver.Owner = plugin;
                Plugin.Log.LogInfo("Settings window: joined " + Key + " (code level " + Level + ")");
            }
            catch (Exception e) { Plugin.Log.LogWarning("Settings window: could not join (" + e.Message + "); the mod works without it"); }
        }

        /// <summary>
        /// Returns early for any driver other than the one from the latest Join, so a stale
        /// driver's OnDestroy cannot unregister this copy. If this copy is hosting, it steps down
        /// first; entries are then removed by reference. Errors are swallowed, but _driver is still
        /// cleared.
        /// </summary>
        internal static void Leave(SaDriver who)
        {
            if (_me == null || _quitting || (_driver != null && who != _driver)) return;
            try
            {
                if (_active) DoDeactivate();
                var root = Root(false); if (root == null) return;
                lock (root)
                {
                    var cands = root["candidates"] as List<Dictionary<string, object>>;
                    if (cands != null) cands.RemoveAll(c => c == _cand);
                    var mods = root["mods"] as Dictionary<string, Dictionary<string, object>>;
                    if (mods != null) lock (mods) { Dictionary<string, object> r; if (mods.TryGetValue(_me.Guid, out r) && r == _record) mods.Remove(_me.Guid); }
                }
            }
            catch { }
            _driver = null;
        }

        /// <summary>
        /// Locks on typeof(AppDomain), an object every copy in the domain can reach, so two copies
        /// cannot both create the root. With create false, a missing root gives null.
        /// </summary>
        internal static Dictionary<string, object> Root(bool create)
        {
            lock (typeof(AppDomain))
            {
                var r = AppDomain.CurrentDomain.GetData(Key) as Dictionary<string, object>;
                if (r != null || !create) return r;
                r = new Dictionary<string, object> { { "v", 1 }, { "candidates", new List<Dictionary<string, object>>() }, { "mods", new Dictionary<string, Dictionary<string, object>>() } };
                AppDomain.CurrentDomain.SetData(Key, r);
                return r;
            }
        }

        /// <summary>
        /// Nullable strings are stored as "". Optional fields are added only when set, so readers
        /// can test for them with TryGetValue.
        /// </summary>
        internal static Dictionary<string, object> RecordOf(SaMod m)
        {
            var r = new Dictionary<string, object>
            {
                { "name", m.Name }, { "version", m.Version ?? "" }, { "order", m.Order }, { "level", Level },
                { "description", m.Description }, { "nexus", m.Nexus ?? "" }, { "faqPage", m.FaqPage ?? "" }, { "config", m.Config },
                { "keys", m.Keys }, { "dir", m.Dir ?? "" }, { "label", m.Label }, { "help", m.Help },
                { "long", m.Long }, { "block", m.Block }, { "option", m.Option },
            };
            if (m.Icon != null) r["icon"] = m.Icon;
            if (m.Control != null) r["control"] = m.Control;
            if (!String.IsNullOrEmpty(m.Master)) r["master"] = m.Master;
            if (m.Applied != null) r["applied"] = m.Applied;
            if (m.OpenOwn != null) r["openOwn"] = m.OpenOwn;
            return r;
        }

        /// <summary>
        /// Reads under the dictionary's own lock. A null dictionary, a missing key, a value of
        /// another type, or any exception gives null.
        /// </summary>
        internal static T Field<T>(Dictionary<string, object> d, string key) where T : class
        {
            try { if (d == null) return null; lock (d) { object v; return d.TryGetValue(key, out v) ? v as T : null; } } catch { return null; }
        }

        /// <summary>
        /// Failed, null or malformed candidates are skipped, and a missing level counts as 0. For
        /// example, with (b, 9), (a, 9) and (c, 10), c wins on level; if c has failed, a beats b
        /// because CompareOrdinal("a", "b") &lt; 0.
        /// </summary>
        static string Elected(Dictionary<string, object> root)
        {
            string guid = null; int bestLevel = int.MinValue;
            var cands = root["candidates"] as List<Dictionary<string, object>>; if (cands == null) return null;
            lock (cands)
            {
                foreach (var c in cands)
                {
                    try
                    {
                        if (c == null || (c["failed"] is bool && (bool)c["failed"])) continue;
                        string g = c["guid"] as string; int lvl = c["level"] is int ? (int)c["level"] : 0;
                        if (g == null) continue;
                        if (lvl > bestLevel || (lvl == bestLevel && string.CompareOrdinal(g, guid) < 0)) { guid = g; bestLevel = lvl; }
                    }
                    catch { }
                }
            }
            return guid;
        }

        static string HostGuid(Dictionary<string, object> root)
        {
            lock (root) { object v; return root.TryGetValue("host", out v) ? v as string : null; }
        }

        /// <summary>
        /// SaLang.Code is called on every tick so its settle timer keeps running even when no
        /// window is being built. A URL that the background thread failed to open is retried here
        /// on the game's thread.
        /// </summary>
        internal static void Tick()
        {
            if (_me == null || _quitting) return;
            if (_urlRetry != null) RetryUrl();
            SaLang.Code();
            var root = Root(false); if (root == null) return;
            string host = HostGuid(root);
            if (_active)
            {
                if (!String.Equals(host, _me.Guid)) { DoDeactivate(); return; } // someone else took over
                try { SaHost.Tick(); } catch (Exception e) { Fail("update", e); }
                return;
            }
            // DoDeactivate writes "" to host, so an empty or missing host means the post is
            // vacant.
            if (!String.IsNullOrEmpty(host)) return;
            // The next election is allowed half a second of unscaled time later.
            if (Time.unscaledTime < _nextElect) return; _nextElect = Time.unscaledTime + 0.5f;
            var elected = Elected(root);
            if (String.Equals(elected, _me.Guid, StringComparison.Ordinal)) DoActivate();
        }

        /// <summary>
        /// Does nothing if no root exists or this copy already hosts. It keeps its own references
        /// to the delegates it publishes, so DoDeactivate can later remove only entries that still
        /// hold them. If SaHost.Activate throws, Fail marks this candidate so it is skipped in
        /// later elections.
        /// </summary>
        static void DoActivate()
        {
            var root = Root(false); if (root == null || _active) return;
            try
            {
                SaHost.Activate(_me);
                _pOpen = SaHost.Open; _pToggle = SaHost.Toggle; _pIsOpen = SaHost.IsOpen; _pCapturing = SaHost.Capturing; _pFaq = SaHost.Faq;
                lock (root)
                {
                    root["open"] = _pOpen; root["toggle"] = _pToggle; root["isOpen"] = _pIsOpen; root["capturing"] = _pCapturing; root["faq"] = _pFaq;
                    root["host"] = _me.Guid;
                }
                _active = true;
                Plugin.Log.LogInfo("Settings window: this mod hosts it (code level " + Level + ")");
            }
            catch (Exception e) { Fail("start", e); }
        }

        /// <summary>
        /// _active is cleared first, so this copy stops counting as host even if SaHost.Deactivate
        /// throws. Published keys and the host entry are cleared only while they still hold this
        /// copy's values, so a host that took over is untouched.
        /// </summary>
        static void DoDeactivate()
        {
            var root = Root(false); _active = false;
            try { SaHost.Deactivate(); } catch (Exception e) { Plugin.Log.LogWarning("Settings window: closing down: " + e.Message); }
            if (root == null) return;
            lock (root)
            {
                RemoveIfMine(root, "open", _pOpen); RemoveIfMine(root, "toggle", _pToggle);
                RemoveIfMine(root, "isOpen", _pIsOpen); RemoveIfMine(root, "capturing", _pCapturing);
                RemoveIfMine(root, "faq", _pFaq);
                if (_me != null && String.Equals(HostGuid(root), _me.Guid)) root["host"] = "";
            }
            _pOpen = null; _pToggle = null; _pIsOpen = null; _pCapturing = null; _pFaq = null;
        }

        static void RemoveIfMine(Dictionary<string, object> root, string key, object mine)
        {
            // Compares by reference: an equal delegate published by another copy is not this
            // copy's.
            object v; if (mine != null && root.TryGetValue(key, out v) && v == mine) root.Remove(key);
        }

        /// <summary>
        /// The failed flag keeps Elected from picking this copy again until a new Join builds a
        /// fresh candidate.
        /// </summary>
        internal static void Fail(string where, Exception e)
        {
            Plugin.Log.LogWarning("Settings window failed (" + where + "), this mod stops hosting it; the mods work as before: " + e);
            if (_cand != null) lock (_cand) _cand["failed"] = true;
            DoDeactivate();
        }

        // What the host published, asked by every mod that uses this contract.
        // None of it may throw: it is called every frame.
        static Func<bool> _capFn;
        /// <summary>
        /// What this copy published while hosting; null when it is not hosting.
        /// </summary>
        static Func<string, bool> _pOpen, _pFaq;
        static Func<bool> _pToggle, _pIsOpen, _pCapturing;

        static T Published<T>(string key) where T : class
        {
            try { var root = Root(false); return root == null ? null : Field<T>(root, key); } catch { return null; }
        }

        /// <summary>
        /// Fetched once per frame, since this may be asked many times per frame. It gives false
        /// when nothing is published.
        /// </summary>
        internal static bool Capturing()
        {
            try
            {
                int f = Time.frameCount;
                if (f != _capFrame) { _capFrame = f; _capFn = Published<Func<bool>>("capturing"); }
                return _capFn != null && _capFn();
            }
            catch { return false; }
        }

        internal static bool IsOpen()
        {
            try { var f = Published<Func<bool>>("isOpen"); return f != null && f(); } catch { return false; }
        }

        /// <summary>
        /// A null guid is passed to the host as "".
        /// </summary>
        internal static bool Open(string guid)
        {
            try { var f = Published<Func<string, bool>>("open"); return f != null && f(guid ?? ""); } catch { return false; }
        }

        /// <summary>
        /// The host's faq delegate is tried first. If it is missing, returns false or throws, the
        /// page opens in the browser instead.
        /// </summary>
        internal static void OpenFaq(string page)
        {
            try { var f = Published<Func<string, bool>>("faq"); if (f != null && f(page ?? "")) return; } catch { }
            OpenUrl(FaqUrl(page), "FAQ");
        }

        // On Windows the address is opened off the game's thread; elsewhere, or if that
        // cannot start, through the game itself.
        internal static void OpenUrl(string url, string what)
        {
            if (string.IsNullOrEmpty(url)) return;
            if (Application.platform == RuntimePlatform.WindowsPlayer)
            {
                try
                {
                    // If the process cannot start, the address is stored under UrlGate, and the
                    // next Tick reopens it through Application.OpenURL on the game's thread.
                    var t = new System.Threading.Thread(() =>
                    {
                        try { var p = new System.Diagnostics.ProcessStartInfo(url); p.UseShellExecute = true; using (System.Diagnostics.Process.Start(p)) { } }
                        catch { lock (UrlGate) { _urlRetry = url; _urlWhat = what; } }
                    });
                    // Setting the apartment may throw; that is ignored, and the thread starts
                    // anyway.
                    t.IsBackground = true; try { t.SetApartmentState(System.Threading.ApartmentState.STA); } catch { }
                    t.Start(); return;
                }
                catch { } // could not start a thread
            }
            OpenUrlHere(url, what);
        }

        static void OpenUrlHere(string url, string what)
        {
            try { Application.OpenURL(url); } catch (Exception e) { Plugin.Log.LogWarning(what + ": " + e.Message); }
        }

        static readonly object UrlGate = new object();
        static string _urlRetry, _urlWhat;
        static void RetryUrl()
        {
            // The address is taken and cleared under the lock, so a pending address is opened only
            // once.
            string u, w; lock (UrlGate) { u = _urlRetry; w = _urlWhat; _urlRetry = null; _urlWhat = null; }
            if (u != null) OpenUrlHere(u, w);
        }

        internal const string FaqRoot = "https://obtevik.github.io/gk2-mods-faq/";

        // A mod's own FAQ page on the site: the address, the language, and the anchor to land on.
        internal static string FaqUrl(string page)
        {
            // Example: page " shop#keys " with code "ru-RU" gives page "shop", link "#keys" and
            // lang "ru", so the result is FaqRoot + "shop/?lang=ru#keys". An empty page gives
            // FaqRoot + "?lang=en". Codes other than ru and zh map to en; l stays empty only if
            // SaLang.Code throws.
            page = (page ?? "").Trim(); string link = "";
            int hash = page.IndexOf('#'); if (hash >= 0) { link = page.Substring(hash); page = page.Substring(0, hash); }
            string l = ""; try
            {
                string code = SaLang.Code() ?? "";
                l = code.StartsWith("ru") ? "ru" : code.StartsWith("zh") ? "zh" : "en";
            }
            catch { }
            return FaqRoot + (page.Length > 0 ? page + "/" : "") + (l.Length > 0 ? "?lang=" + l : "") + link;
        }

    }

    // Ticks the shared settings window, and leaves it when its plugin goes.
    internal sealed class SaDriver : MonoBehaviour
    {
        internal BepInEx.BaseUnityPlugin Owner;
        void Update()
        {
            // A destroyed plugin compares equal to null in Unity, so this leaves and removes the
            // component.
            if (Owner == null) { SaSettings.Leave(this); Destroy(this); return; }
            SaSettings.Tick();
        }
        /// <summary>
        /// Also leaves here; Leave ignores any driver that is not the current one.
        /// </summary>
        void OnDestroy() { SaSettings.Leave(this); }
    }

    // The game's language, taken only once a change has held for a moment: the game's
    // value changes while the game is still starting up.
    internal static class SaLang
    {
        static string _stable, _seen; static float _seenAt;
        const float Settle = 0.6f;

        /// <summary>
        /// The first non-empty value is taken at once. When the stable value is "en" and the game
        /// reports "de" at t=10, "en" is still returned until "de" has been seen continuously until
        /// t=10.6, when it becomes stable. Returning to the stable value before then resets the
        /// wait. A language that is not loaded or is empty gives the last stable code, or "en".
        /// </summary>
        public static string Code() // used when a window is being built
        {
            string now = null;
            try { if (LLBase.IsCurrentLangLoaded) now = LLBase.CurrentLang; } catch { }
            if (string.IsNullOrEmpty(now)) return _stable ?? "en";
            if (_stable == null) { _stable = _seen = now; return now; }
            if (now == _stable) { _seen = now; return now; }
            float t = Time.unscaledTime;
            if (now != _seen) { _seen = now; _seenAt = t; }
            else if (t - _seenAt >= Settle) _stable = now;
            return _stable;
        }

        // The index of a language code in Codes; 0 for English or an unknown code.
        public static int Index(string lang)
        {
            // Example: "PT-br" becomes "pt-br", which starts with Codes[5], so the result is 5.
            // The loop starts at 1, so "en" and unknown codes fall through to 0.
            lang = (lang ?? "en").Trim().ToLowerInvariant();
            for (int i = 1; i < Codes.Length; i++)
                if (lang.StartsWith(Codes[i], StringComparison.Ordinal)) return i;
            return 0;
        }

        /// <summary>
        /// The order fixes the indices returned by Index.
        /// </summary>
        static readonly string[] Codes = { "en", "ru", "de", "fr", "es", "pt", "pl", "tr", "ja", "zh", "ko" };
    }
}
