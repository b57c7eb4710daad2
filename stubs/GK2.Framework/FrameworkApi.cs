// Stand-in for GK2.Framework's mod registry (another mod): FrameworkApi with the registered mods,
// the mod base class, its metadata and dependencies, and the context whose Settings bind real
// entries of the mod's own BepInEx ConfigFile.
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;

namespace GK2.Framework;

public static class FrameworkApi
{
    private static readonly List<Gk2ModContext> _contexts = new List<Gk2ModContext>();

    /// <summary>The registered mods, in the order they registered.</summary>
    public static IReadOnlyList<Gk2ModBase> Mods => _contexts.Select(c => c.Mod).ToList();

    /// <summary>Stand-in only: the context a mod got when it registered, by id (any case), or null.</summary>
    public static Gk2ModContext ContextOf(string modId)
        => _contexts.FirstOrDefault(c => string.Equals(c.Mod.Metadata.Id, modId, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Adds the mod and calls its OnRegister with a context over the given config file. Throws
    /// while the framework plugin is not loaded, and for an id that is already registered.
    /// </summary>
    public static Gk2ModContext RegisterMod(Gk2ModBase mod, ConfigFile config)
    {
        if (mod == null) throw new ArgumentNullException(nameof(mod));
        if (config == null) throw new ArgumentNullException(nameof(config));
        if (FrameworkPlugin.Instance == null) throw new InvalidOperationException("GK2 Mod Framework is not loaded");
        Gk2ModMetadata meta = mod.Metadata ?? throw new ArgumentException("The mod has no metadata");
        if (ContextOf(meta.Id) != null) throw new InvalidOperationException("A mod with id " + meta.Id + " is already registered");

        var context = new Gk2ModContext(mod, config);
        _contexts.Add(context);
        try { mod.OnRegister(context); }
        catch { _contexts.Remove(context); throw; }
        FrameworkPlugin.Log.LogInfo($"Registered {meta.Name} {meta.Version} ({meta.Id}) with {context.Settings.All.Count} settings");
        return context;
    }
}

public abstract class Gk2ModBase
{
    public abstract Gk2ModMetadata Metadata { get; }
    public virtual IReadOnlyList<Gk2ModDependency> Dependencies => new Gk2ModDependency[0];
    /// <summary>Called once by RegisterMod; the mod adds its settings here.</summary>
    public virtual void OnRegister(Gk2ModContext context) { }
}

public sealed record Gk2ModMetadata(string Id, string Name, string Author, string Version, string Description,
    bool RequiresRestart, bool Hidden);

/// <summary>A framework mod this mod needs, with the version bounds it accepts.</summary>
public sealed record Gk2ModDependency(string Id, string MinVersion, string MaxVersion, bool Optional);

public sealed class Gk2ModContext
{
    internal Gk2ModContext(Gk2ModBase mod, ConfigFile config)
    { Mod = mod; Config = config; Settings = new Gk2ModSettings(config); }

    public Gk2ModBase Mod { get; }
    public ConfigFile Config { get; }
    public Gk2ModSettings Settings { get; }
}

/// <summary>One setting a mod added: where it is bound, how it is shown (Step: 0 unless a slider), its entry.</summary>
public sealed record Gk2Setting(string Section, string Key, string Kind, string Label, string Description,
    int Order, float Step, ConfigEntryBase Entry);

/// <summary>
/// A mod's settings: each Add binds section/key in the mod's config file (or takes the entry
/// already bound there) and records it.
/// </summary>
public sealed class Gk2ModSettings
{
    private readonly ConfigFile _config;
    private readonly List<Gk2Setting> _all = new List<Gk2Setting>();

    internal Gk2ModSettings(ConfigFile config) { _config = config; }

    /// <summary>Stand-in only: the settings added so far, ordered by section, then order.</summary>
    public IReadOnlyList<Gk2Setting> All
        => _all.OrderBy(s => s.Section, StringComparer.Ordinal).ThenBy(s => s.Order).ToList();

    public ConfigEntry<KeyboardShortcut> AddKeybind(string section, string key, KeyboardShortcut defaultValue,
        string label, string description, int order)
        => Add("keybind", section, key, defaultValue, label, description, null, 0f, order);

    public ConfigEntry<bool> AddToggle(string section, string key, bool defaultValue,
        string label, string description, int order)
        => Add("toggle", section, key, defaultValue, label, description, null, 0f, order);

    public ConfigEntry<float> AddFloatSlider(string section, string key, float defaultValue, float min, float max,
        string label, string description, float step, int order)
        => Add("float", section, key, defaultValue, label, description, new AcceptableValueRange<float>(min, max), step, order);

    public ConfigEntry<int> AddIntSlider(string section, string key, int defaultValue, int min, int max,
        string label, string description, int step, int order)
        => Add("int", section, key, defaultValue, label, description, new AcceptableValueRange<int>(min, max), step, order);

    public ConfigEntry<string> AddText(string section, string key, string defaultValue,
        string label, string description, int order)
        => Add("text", section, key, defaultValue ?? "", label, description, null, 0f, order);

    private ConfigEntry<T> Add<T>(string kind, string section, string key, T defaultValue, string label,
        string description, AcceptableValueBase range, float step, int order)
    {
        ConfigEntry<T> entry = _config.Bind(section, key, defaultValue, new ConfigDescription(description ?? "", range));
        _all.RemoveAll(s => s.Section == section && s.Key == key);
        _all.Add(new Gk2Setting(section, key, kind, label, description, order, step, entry));
        return entry;
    }
}
