using System;
using LazyBearTechnology;

namespace GK2ShoppingList;

// The one settled language reading of the process. While the game swaps languages a frame may still
// read the old one; a reading is not taken until it has been the same for Settle seconds, so a
// transition frame never reaches a window.
internal static class SaLang
{
    static string _stable, _seen;   // _stable: the settled reading; _seen: the latest one
    static float  _seenAt;
    const float Settle = 0.6f;
    static readonly string[] Codes = { "en", "ru", "de", "fr", "es", "pt", "pl", "tr", "ja", "zh", "ko" };

    public static string Code()
    {
        string now = null;
        try { if (LLBase.IsCurrentLangLoaded) now = LLBase.CurrentLang; }
        catch { }
        // A missing reading keeps the last settled one, falling back to "en" before the first.
        if (string.IsNullOrEmpty(now)) return _stable ?? "en";
        if (_stable == null) return _stable = _seen = now;   // the process's first reading, nothing to wait out
        if (now == _stable) { _seen = now; return now; }
        float t = UnityEngine.Time.unscaledTime;
        // Each new reading restarts the wait, so a language that flickers never settles.
        if (now != _seen) { _seen = now; _seenAt = t; }
        else if (t - _seenAt >= Settle) _stable = now;
        return _stable;
    }

    public static int Index(string lang)
    {
        // A null reading counts as English.
        lang = (lang ?? "en").Trim().ToLowerInvariant();
        // The loop starts at 1 because English is the default anyway; "zh-cn" gives 9, and
        // anything unknown gives 0.
        for (int i = 1; i < Codes.Length; i++) if (lang.StartsWith(Codes[i], StringComparison.Ordinal)) return i;
        return 0;
    }
}
