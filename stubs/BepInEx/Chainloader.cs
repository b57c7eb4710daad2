// Stand-in for BepInEx.Bootstrap.Chainloader: the table of loaded plugins, and (stand-in only)
// LoadPlugins, with which the host loads the plugin classes of the assemblies it names.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx.Bootstrap;

public static class Chainloader
{
    private static readonly ManualLogSource Log = new ManualLogSource("BepInEx");

    /// <summary>The loaded plugins by GUID; a plugin is in it from before its Awake.</summary>
    public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();

    /// <summary>The object that carries every plugin component.</summary>
    public static GameObject ManagerObject { get; private set; }

    /// <summary>
    /// Stand-in only: loads every BaseUnityPlugin class with a BepInPlugin attribute in the given
    /// assemblies. A plugin's dependencies that are among them load first (in the given order
    /// otherwise); a plugin whose hard dependency is missing is skipped. Returns the loaded plugins.
    /// </summary>
    public static List<BaseUnityPlugin> LoadPlugins(params Assembly[] assemblies)
    {
        var todo = new List<(Type type, PluginInfo info)>();
        foreach (Assembly asm in assemblies.Where(a => a != null).Distinct())
        {
            Type[] types;
            try { types = asm.GetTypes(); }
            catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
            foreach (Type t in types)
            {
                BepInPlugin meta = t.IsAbstract || !typeof(BaseUnityPlugin).IsAssignableFrom(t) ? null : t.GetCustomAttribute<BepInPlugin>();
                if (meta != null)
                    todo.Add((t, new PluginInfo { Metadata = meta, Dependencies = t.GetCustomAttributes<BepInDependency>().ToList(), Location = asm.Location }));
            }
        }

        var loaded = new List<BaseUnityPlugin>();
        while (todo.Count > 0)
        {
            // The first plugin none of whose dependencies is still waiting; on a cycle, the first.
            var next = todo.FirstOrDefault(p => !p.info.Dependencies.Any(
                d => todo.Any(o => o.info.Metadata.GUID == d.DependencyGUID)));
            if (next.type == null) next = todo[0];
            todo.Remove(next);

            var missing = next.info.Dependencies.FirstOrDefault(d =>
                (d.Flags & BepInDependency.DependencyFlags.HardDependency) != 0 && !PluginInfos.ContainsKey(d.DependencyGUID));
            if (missing != null)
            {
                Log.LogError($"Could not load [{next.info}] because it has a missing dependency: {missing.DependencyGUID}");
                continue;
            }
            BaseUnityPlugin p = Load(next.type, next.info);
            if (p != null) loaded.Add(p);
        }
        Log.LogMessage("Chainloader startup complete");
        return loaded;
    }

    private static BaseUnityPlugin Load(Type type, PluginInfo info)
    {
        string guid = info.Metadata.GUID;
        if (PluginInfos.ContainsKey(guid))
        {
            Log.LogWarning($"Skipping [{info}] because a plugin with GUID {guid} is already loaded");
            return null;
        }
        Log.LogInfo($"Loading [{info}]");
        PluginInfos[guid] = info;
        try
        {
            if (ManagerObject == null)
            {
                ManagerObject = new GameObject("BepInEx_Manager");
                UnityEngine.Object.DontDestroyOnLoad(ManagerObject);
            }
            var plugin = (BaseUnityPlugin)ManagerObject.AddComponent(type);
            info.Instance = plugin;
            return plugin;
        }
        catch (Exception e)
        {
            PluginInfos.Remove(guid);
            Exception inner = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
            Log.LogError($"Error loading [{info}]: {inner}");
            return null;
        }
    }
}
