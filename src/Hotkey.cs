using System;
using System.Linq;
using BepInEx.Configuration;
using UnityEngine;

namespace GK2ShoppingList;

/// <summary>
/// One keystroke, fired by exactly one feature: when a rival binding uses
/// the same key with more modifiers held, the rival claims the press.
/// </summary>
internal static class Hotkey
{
    /// <summary>
    /// Returns true only on the frame the main key goes down with all its own modifiers held, and
    /// only if no rival on the same key with more modifiers is also held.
    /// </summary>
    internal static bool Down(ConfigEntry<KeyboardShortcut> entry,
                              params ConfigEntry<KeyboardShortcut>[] rivals)
    {
        // Any failure while reading config or input counts as not pressed rather than throwing
        // into the caller's frame.
        try
        {
            if (entry == null) return false;
            // While settings are capturing a new binding, no hotkey fires, so the key being
            // assigned can't trigger its old action.
            if (SaSettings.Capturing()) return false;
            KeyboardShortcut s = entry.Value;
            // KeyCode.None means unbound; such an entry never fires even if nothing else is
            // pressed.
            if (s.MainKey == KeyCode.None
                || !Input.GetKeyDown(s.MainKey) || !Held(s))
                return false;

            // a more specific binding of the same key claims it: F7 alone
            // yields to Ctrl+F7
            int mine = s.Modifiers.Count();
            if (rivals != null)
                foreach (ConfigEntry<KeyboardShortcut> o in rivals)
                {
                    // The entry may be passed among its own rivals; skipping it keeps it from
                    // blocking itself.
                    if (o == null || o == entry) continue;
                    KeyboardShortcut os = o.Value;
                    if (os.MainKey != s.MainKey) continue;
                    // Equal modifier counts don't block, so two bindings with the same key and the
                    // same number of modifiers can both fire on one press.
                    if (os.Modifiers.Count() > mine && Held(os))
                        return false;
                }
            return true;
        }
        catch { return false; }
    }

    /// <summary>
    /// Extra keys held beyond the listed modifiers are not checked: Ctrl+Shift+F7 still satisfies a
    /// Ctrl+F7 binding.
    /// </summary>
    private static bool Held(KeyboardShortcut s)
    {
        foreach (KeyCode m in s.Modifiers)
            if (!Input.GetKey(m)) return false;
        return true;
    }
}
