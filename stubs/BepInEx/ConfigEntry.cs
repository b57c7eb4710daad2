// Stand-in for BepInEx.Configuration's entries: ConfigEntryBase, ConfigEntry<T>, ConfigDefinition,
// ConfigDescription and the acceptable-value ranges that clamp an entry's value.
using System;
using System.Linq;
using System.Text;

namespace BepInEx.Configuration;

public sealed class ConfigDefinition : IEquatable<ConfigDefinition>
{
    private static readonly char[] Invalid = { '=', '\n', '\t', '\\', '"', '\'', '[', ']' };

    public ConfigDefinition(string section, string key)
    {
        Check(section, nameof(section));
        Check(key, nameof(key));
        Section = section;
        Key = key;
    }

    private static void Check(string s, string name)
    {
        if (s == null) throw new ArgumentNullException(name);
        if (s.Trim() != s || s.IndexOfAny(Invalid) >= 0) throw new ArgumentException("Invalid " + name + ": " + s, name);
    }

    public string Section { get; }
    public string Key { get; }

    public bool Equals(ConfigDefinition other)
        => other != null && string.Equals(Section, other.Section) && string.Equals(Key, other.Key);
    public override bool Equals(object obj) => Equals(obj as ConfigDefinition);
    public override int GetHashCode() => HashCode.Combine(Section, Key);
    public override string ToString() => Section + "." + Key;
}

public class ConfigDescription
{
    public ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags)
    {
        Description = description ?? throw new ArgumentNullException(nameof(description));
        AcceptableValues = acceptableValues;
        Tags = tags ?? new object[0];
    }

    public string Description { get; }
    public AcceptableValueBase AcceptableValues { get; }
    public object[] Tags { get; }
}

public abstract class AcceptableValueBase
{
    protected AcceptableValueBase(Type valueType) { ValueType = valueType; }
    public Type ValueType { get; }
    public abstract object Clamp(object value);
    public abstract string ToDescriptionString();
}

public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
{
    public AcceptableValueRange(T minValue, T maxValue) : base(typeof(T))
    {
        if (maxValue.CompareTo(minValue) < 0) throw new ArgumentException("maxValue has to be bigger than minValue");
        MinValue = minValue;
        MaxValue = maxValue;
    }

    public T MinValue { get; }
    public T MaxValue { get; }

    public override object Clamp(object value)
    {
        if (MinValue.CompareTo(value) > 0) return MinValue;
        if (MaxValue.CompareTo(value) < 0) return MaxValue;
        return value;
    }

    public override string ToDescriptionString()
        => "# Acceptable value range: From " + TomlText.ToText(MinValue, typeof(T)) + " to " + TomlText.ToText(MaxValue, typeof(T));
}

public abstract class ConfigEntryBase
{
    private readonly ConfigFile _file;

    private protected ConfigEntryBase(ConfigFile file, ConfigDefinition definition, Type settingType, object defaultValue, ConfigDescription description)
    {
        // BepInEx's own entry throws on a null file and exposes it as a public ConfigFile
        // property; this stub accepts null, keeps the file private and, with null, skips the
        // file's change handling.
        _file = file;
        Definition = definition ?? throw new ArgumentNullException(nameof(definition));
        SettingType = settingType;
        Description = description ?? new ConfigDescription("");
        if (Description.AcceptableValues != null && !Description.AcceptableValues.ValueType.IsAssignableFrom(settingType))
            throw new ArgumentException("The acceptable values are of type " + Description.AcceptableValues.ValueType.Name + ", not " + settingType.Name);
        DefaultValue = defaultValue;
    }

    public ConfigDefinition Definition { get; }
    public ConfigDescription Description { get; }
    public Type SettingType { get; }
    public object DefaultValue { get; }
    public abstract object BoxedValue { get; set; }

    public string GetSerializedValue() => TomlText.ToText(BoxedValue, SettingType);

    /// <summary>A value that cannot be read is logged and leaves the entry as it was.</summary>
    public void SetSerializedValue(string value)
    {
        try { BoxedValue = TomlText.FromText(value, SettingType); }
        catch (Exception e)
        {
            ConfigFile.Log.LogWarning($"Config value of setting \"{Definition}\" could not be parsed and will be ignored. Reason: {e.Message}; Value: {value}");
        }
    }

    private protected T Clamp<T>(T value)
        => Description.AcceptableValues != null ? (T)Description.AcceptableValues.Clamp(value) : value;

    private protected void OnSettingChanged(object sender) => _file?.OnSettingChanged(sender, this);

    internal void WriteDescription(StringBuilder sb)
    {
        if (!string.IsNullOrEmpty(Description.Description))
            sb.AppendLine("## " + Description.Description.Replace("\r", "").Replace("\n", Environment.NewLine + "## "));
        sb.AppendLine("# Setting type: " + SettingType.Name);
        sb.AppendLine("# Default value: " + TomlText.ToText(DefaultValue, SettingType));
        // For an enum marked with FlagsAttribute, BepInEx also writes a line saying that several
        // values can be set at once, separated by commas; this stub writes only the list of names.
        if (Description.AcceptableValues != null)
            sb.AppendLine(Description.AcceptableValues.ToDescriptionString());
        else if (SettingType.IsEnum)
            sb.AppendLine("# Acceptable values: " + string.Join(", ", Enum.GetNames(SettingType)));
    }
}

public sealed class ConfigEntry<T> : ConfigEntryBase
{
    private T _value;

    internal ConfigEntry(ConfigFile file, ConfigDefinition definition, T defaultValue, ConfigDescription description)
        : base(file, definition, typeof(T), defaultValue, description)
    {
        _value = Clamp(defaultValue);
    }

    /// <summary>Raised after Value changes, once the file's own SettingChanged has run.</summary>
    public event EventHandler SettingChanged;

    public T Value
    {
        get => _value;
        set
        {
            value = Clamp(value);
            if (Equals(_value, value)) return;
            _value = value;
            OnSettingChanged(this);
            SettingChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public override object BoxedValue { get => Value; set => Value = (T)value; }
}
