// Stand-in for GK2.Framework's BepInEx plugin (another mod): what the Chainloader loads. Until its
// Awake has run, FrameworkApi and FrameworkLocalization act as if the framework were absent.
using BepInEx;
using BepInEx.Logging;

namespace GK2.Framework;

[BepInPlugin(Guid, "GK2 Mod Framework", "0.1.0")]
public sealed class FrameworkPlugin : BaseUnityPlugin
{
    /// <summary>The GUID the mod's Framework.FrameworkGuid names.</summary>
    public const string Guid = "ru.garsatro.gk2.framework";

    public static FrameworkPlugin Instance { get; private set; }
    internal static ManualLogSource Log { get; private set; } = new ManualLogSource("GK2 Mod Framework");

    private void Awake()
    {
        Log = Logger;
        Instance = this;
        Log.LogInfo("GK2 Mod Framework 0.1.0 loaded");
    }

    private void OnDestroy()
    {
        if (Instance == this) Instance = null;
    }
}
