// Stand-in for BepInEx.Configuration.TomlTypeConverter: turns a setting's value into the text
// of the .cfg file and back (invariant culture), for strings, bools, numbers, enums and
// KeyboardShortcut.
using System;
using System.Globalization;
using System.Text;

namespace BepInEx.Configuration;

internal static class TomlText
{
    /// <summary>
    /// BepInEx's TomlTypeConverter also converts Unity's Color, Vector and Quaternion types and any
    /// type given its own converter; this stub accepts only the types listed here, so binding any
    /// other type throws.
    /// </summary>
    public static bool Supports(Type t)
        => t == typeof(string) || t.IsEnum || t == typeof(KeyboardShortcut) || t == typeof(decimal)
           || (t.IsPrimitive && t != typeof(char) && t != typeof(IntPtr) && t != typeof(UIntPtr));

    public static string ToText(object value, Type t)
    {
        if (t == typeof(string)) return Escape((string)value);
        if (t == typeof(bool)) return (bool)value ? "true" : "false";
        if (t == typeof(KeyboardShortcut)) return ((KeyboardShortcut)value).ToString();
        if (t.IsEnum) return value.ToString();
        return Convert.ToString(value, CultureInfo.InvariantCulture);
    }

    public static object FromText(string text, Type t)
    {
        text = text ?? "";
        if (t == typeof(string)) return Unescape(text);
        if (t == typeof(bool)) return bool.Parse(text.Trim());
        if (t == typeof(KeyboardShortcut)) return KeyboardShortcut.Deserialize(text);
        if (t.IsEnum) return Enum.Parse(t, text.Trim(), true);
        return Convert.ChangeType(text.Trim(), t, CultureInfo.InvariantCulture);
    }

    private static string Escape(string s)
    {
        if (string.IsNullOrEmpty(s)) return "";
        return s.Replace("\\", "\\\\").Replace("\n", "\\n").Replace("\r", "\\r").Replace("\t", "\\t");
    }

    private static string Unescape(string s)
    {
        if (s.IndexOf('\\') < 0) return s;
        var sb = new StringBuilder(s.Length);
        for (int i = 0; i < s.Length; i++)
        {
            char c = s[i];
            if (c != '\\' || i + 1 == s.Length) { sb.Append(c); continue; }
            char n = s[++i];
            sb.Append(n == 'n' ? '\n' : n == 'r' ? '\r' : n == 't' ? '\t' : n == '0' ? '\0' : n);
        }
        return sb.ToString();
    }
}
