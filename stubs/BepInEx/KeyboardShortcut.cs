// Stand-in for BepInEx.Configuration.KeyboardShortcut: a main key with modifier keys, written
// as "F2 + LeftShift" (main key first, modifiers in KeyCode order), read from UnityEngine.Input.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace BepInEx.Configuration;

public struct KeyboardShortcut
{
    public static readonly KeyboardShortcut Empty = new KeyboardShortcut();

    private static readonly KeyCode[] ModifierKeys =
    {
        KeyCode.LeftShift, KeyCode.RightShift, KeyCode.LeftControl, KeyCode.RightControl,
        KeyCode.LeftAlt, KeyCode.RightAlt, KeyCode.LeftCommand, KeyCode.RightCommand,
    };

    // Main key first, then the modifiers without repeats, sorted by KeyCode; null when unset.
    private readonly KeyCode[] _keys;

    public KeyboardShortcut(KeyCode mainKey, params KeyCode[] modifiers)
    {
        if (mainKey == KeyCode.None) { _keys = null; return; }
        IEnumerable<KeyCode> mods = (modifiers ?? new KeyCode[0])
            .Where(k => k != KeyCode.None && k != mainKey).Distinct().OrderBy(k => (int)k);
        _keys = new[] { mainKey }.Concat(mods).ToArray();
    }

    public KeyCode MainKey => _keys == null ? KeyCode.None : _keys[0];

    public IEnumerable<KeyCode> Modifiers => _keys == null ? Enumerable.Empty<KeyCode>() : _keys.Skip(1);

    /// <summary>The .cfg text: "None" when unset, otherwise the keys joined with " + ".</summary>
    public override string ToString() => _keys == null ? "None" : string.Join(" + ", _keys.Select(k => k.ToString()));

    /// <summary>Reads the text ToString writes (also separated by , ; |); unreadable text gives Empty.</summary>
    public static KeyboardShortcut Deserialize(string str)
    {
        try
        {
            KeyCode[] parts = (str ?? "").Split(new[] { ' ', '+', ',', ';', '|' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(p => (KeyCode)Enum.Parse(typeof(KeyCode), p, true)).ToArray();
            return parts.Length == 0 ? Empty : new KeyboardShortcut(parts[0], parts.Skip(1).ToArray());
        }
        catch (Exception e)
        {
            ConfigFile.Log.LogError("Failed to read keybind from settings: " + e.Message);
            return Empty;
        }
    }

    // The main key down this frame / held / up this frame, with exactly its modifiers held.
    public bool IsDown() => MainKey != KeyCode.None && Input.GetKeyDown(MainKey) && ModifiersHeld();

    public bool IsPressed() => MainKey != KeyCode.None && Input.GetKey(MainKey) && ModifiersHeld();

    public bool IsUp() => MainKey != KeyCode.None && Input.GetKeyUp(MainKey) && ModifiersHeld();

    // Every listed modifier held, and no other modifier key (the main key aside).
    private bool ModifiersHeld()
    {
        KeyCode main = MainKey;
        var mine = new HashSet<KeyCode>(Modifiers);
        foreach (KeyCode k in mine)
            if (!Input.GetKey(k)) return false;
        foreach (KeyCode k in ModifierKeys)
            if (k != main && !mine.Contains(k) && Input.GetKey(k)) return false;
        return true;
    }

    public override bool Equals(object obj)
        => obj is KeyboardShortcut other && MainKey == other.MainKey && Modifiers.SequenceEqual(other.Modifiers);

    public override int GetHashCode()
    {
        int h = (int)MainKey;
        foreach (KeyCode k in Modifiers) h = h * 31 + (int)k;
        return h;
    }
}
