// Stand-in for BepInEx's plugin side: BaseUnityPlugin, the BepInPlugin and BepInDependency
// attributes, PluginInfo and Paths (the BepInEx folders, set by the host).
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx;

[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
public class BepInPlugin : Attribute
{
    public BepInPlugin(string GUID, string Name, string Version)
    {
        this.GUID = GUID;
        this.Name = Name;
        this.Version = System.Version.TryParse(Version, out var v) ? v : null;
    }

    public string GUID { get; }
    public string Name { get; }
    public Version Version { get; }
}

[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public class BepInDependency : Attribute
{
    public enum DependencyFlags
    {
        HardDependency = 1, // the plugin is not loaded without it
        SoftDependency = 2, // loaded first when present
    }

    public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency)
    {
        this.DependencyGUID = DependencyGUID;
        this.Flags = Flags;
    }

    public string DependencyGUID { get; }
    public DependencyFlags Flags { get; }
}

public class PluginInfo
{
    public BepInPlugin Metadata { get; internal set; }
    public IEnumerable<BepInDependency> Dependencies { get; internal set; }
    public BaseUnityPlugin Instance { get; internal set; }
    /// <summary>The file of the assembly that holds the plugin.</summary>
    public string Location { get; internal set; }
    public override string ToString() => $"{Metadata?.Name} {Metadata?.Version}";
}

/// <summary>The BepInEx folders. SetRoot points them under a game folder of the host's choosing.</summary>
public static class Paths
{
    static Paths() { Set(Directory.GetCurrentDirectory()); }

    /// <summary>Folder of the .cfg files: &lt;game&gt;/BepInEx/config.</summary>
    public static string ConfigPath { get; set; }

    /// <summary>Folder of the plugins: &lt;game&gt;/BepInEx/plugins.</summary>
    public static string PluginPath { get; set; }

    /// <summary>Stand-in only: sets ConfigPath and PluginPath under gameRoot/BepInEx and creates them.</summary>
    public static void SetRoot(string gameRoot)
    {
        Set(gameRoot);
        Directory.CreateDirectory(ConfigPath);
        Directory.CreateDirectory(PluginPath);
    }

    private static void Set(string gameRoot)
    {
        string root = Path.Combine(Path.GetFullPath(gameRoot), "BepInEx");
        ConfigPath = Path.Combine(root, "config");
        PluginPath = Path.Combine(root, "plugins");
    }
}

/// <summary>
/// Base of every plugin. Made by the Chainloader as a component of its manager object; the
/// constructor finds the plugin's PluginInfo and opens its config file, so both are ready in Awake.
/// </summary>
public abstract class BaseUnityPlugin : MonoBehaviour
{
    protected BaseUnityPlugin()
    {
        BepInPlugin meta = GetType().GetCustomAttribute<BepInPlugin>()
            ?? throw new InvalidOperationException(GetType().FullName + " has no BepInPlugin attribute");
        if (!Chainloader.PluginInfos.TryGetValue(meta.GUID, out PluginInfo info) || info.Instance != null)
            info = new PluginInfo
            {
                Metadata = meta,
                Dependencies = GetType().GetCustomAttributes<BepInDependency>(),
                Location = GetType().Assembly.Location,
            };
        info.Instance = this;
        Info = info;
        Logger = new ManualLogSource(meta.Name);
        Config = new ConfigFile(Path.Combine(Paths.ConfigPath, meta.GUID + ".cfg"), false, meta);
    }

    public PluginInfo Info { get; }
    protected ManualLogSource Logger { get; }
    public ConfigFile Config { get; }
}
