// Stand-in for BepInEx.Configuration.ConfigFile: a settings file in BepInEx's .cfg text format
// ([Section], "## description", "# Setting type:", "# Default value:", "Key = Value"), with
// values read from the file but not bound yet kept as orphans.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using BepInEx.Logging;

namespace BepInEx.Configuration;

/// <summary>
/// BepInEx's ConfigFile is a full dictionary of its entries, with Count, Remove, Clear and
/// enumeration, and also binds through a ConfigDefinition publicly; this stub offers only Keys,
/// ContainsKey, the indexer and Bind by section and key.
/// </summary>
public class ConfigFile
{
    private readonly object _lock = new object();
    private readonly Dictionary<ConfigDefinition, ConfigEntryBase> _entries = new Dictionary<ConfigDefinition, ConfigEntryBase>();
    private readonly BepInPlugin _owner;
    internal static readonly ManualLogSource Log = new ManualLogSource("BepInEx");

    /// <summary>Values read from the file whose definition no Bind has claimed yet.</summary>
    protected Dictionary<ConfigDefinition, string> OrphanedEntries { get; } = new Dictionary<ConfigDefinition, string>();

    public string ConfigFilePath { get; }

    /// <summary>When true, every Bind and every changed value writes the file at once.</summary>
    public bool SaveOnConfigSet { get; set; } = true;

    public event EventHandler<SettingChangedEventArgs> SettingChanged;

    public ConfigFile(string configPath, bool saveOnInit) : this(configPath, saveOnInit, null) { }

    internal ConfigFile(string configPath, bool saveOnInit, BepInPlugin ownerMetadata)
    {
        if (configPath == null) throw new ArgumentNullException(nameof(configPath));
        ConfigFilePath = Path.GetFullPath(configPath);
        _owner = ownerMetadata;
        if (File.Exists(ConfigFilePath)) Reload();
        else if (saveOnInit) Save();
    }

    public ICollection<ConfigDefinition> Keys { get { lock (_lock) return _entries.Keys.ToList(); } }

    public bool ContainsKey(ConfigDefinition key) { lock (_lock) return _entries.ContainsKey(key); }

    public ConfigEntryBase this[ConfigDefinition key] { get { lock (_lock) return _entries[key]; } }

    public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
        => Bind(new ConfigDefinition(section, key), defaultValue, configDescription);

    public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        => Bind(new ConfigDefinition(section, key), defaultValue, new ConfigDescription(description));

    private ConfigEntry<T> Bind<T>(ConfigDefinition definition, T defaultValue, ConfigDescription description)
    {
        if (!TomlText.Supports(typeof(T)))
            throw new ArgumentException($"Type {typeof(T)} is not supported by the config system");
        lock (_lock)
        {
            if (_entries.TryGetValue(definition, out ConfigEntryBase existing))
            {
                if (existing is ConfigEntry<T> same) return same;
                throw new ArgumentException($"Setting {definition} is already bound with type {existing.SettingType.Name}");
            }
            var entry = new ConfigEntry<T>(this, definition, defaultValue, description);
            _entries[definition] = entry;
            if (OrphanedEntries.TryGetValue(definition, out string stored))
            {
                OrphanedEntries.Remove(definition);
                entry.SetSerializedValue(stored);
            }
            if (SaveOnConfigSet) Save();
            return entry;
        }
    }

    /// <summary>Reads the file again: bound entries take its values, the rest become orphans.</summary>
    internal void Reload()
    {
        // BepInEx raises a ConfigReloaded event once the file has been read again; this stub has
        // no such event.
        lock (_lock)
        {
            OrphanedEntries.Clear();
            string section = "";
            foreach (string raw in File.ReadAllLines(ConfigFilePath, Encoding.UTF8))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2);
                    continue;
                }
                int eq = line.IndexOf('=');
                if (eq < 0) continue;
                ConfigDefinition def;
                try { def = new ConfigDefinition(section, line.Substring(0, eq).Trim()); }
                catch (ArgumentException) { continue; }
                string value = line.Substring(eq + 1).Trim();
                if (_entries.TryGetValue(def, out ConfigEntryBase entry)) entry.SetSerializedValue(value);
                else OrphanedEntries[def] = value;
            }
        }
    }

    /// <summary>Writes every bound entry, with its description, and every orphan, by section.</summary>
    public void Save()
    {
        lock (_lock)
        {
            var sb = new StringBuilder();
            if (_owner != null)
            {
                sb.AppendLine($"## Settings file was created by plugin {_owner.Name} v{_owner.Version}");
                sb.AppendLine($"## Plugin GUID: {_owner.GUID}");
                sb.AppendLine();
            }
            var rows = _entries.Select(kv => (def: kv.Key, entry: kv.Value, value: (string)null))
                .Concat(OrphanedEntries.Select(kv => (def: kv.Key, entry: (ConfigEntryBase)null, value: kv.Value)));
            foreach (var section in rows.GroupBy(r => r.def.Section).OrderBy(g => g.Key, StringComparer.Ordinal))
            {
                sb.AppendLine($"[{section.Key}]");
                sb.AppendLine();
                foreach (var r in section)
                {
                    if (r.entry != null) r.entry.WriteDescription(sb);
                    sb.AppendLine($"{r.def.Key} = {(r.entry != null ? r.entry.GetSerializedValue() : r.value)}");
                    sb.AppendLine();
                }
            }
            string dir = Path.GetDirectoryName(ConfigFilePath);
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            File.WriteAllText(ConfigFilePath, sb.ToString(), new UTF8Encoding(false));
        }
    }

    internal void OnSettingChanged(object sender, ConfigEntryBase changed)
    {
        SettingChanged?.Invoke(sender, new SettingChangedEventArgs(changed));
        if (SaveOnConfigSet) Save();
    }
}

public sealed class SettingChangedEventArgs : EventArgs
{
    public SettingChangedEventArgs(ConfigEntryBase changedSetting) { ChangedSetting = changedSetting; }
    public ConfigEntryBase ChangedSetting { get; }
}
