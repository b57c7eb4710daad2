using System.Text.RegularExpressions;

namespace GK2ShoppingList.Tests;

// The shared settings window: played from the host as a player would.
public class SettingsWindowTests
{
    // A value of the .cfg under its section.
    static string Cfg(string cfg, string section, string key)
    {
        var block = cfg.Substring(cfg.IndexOf("[" + section + "]", StringComparison.Ordinal));
        return Regex.Match(block, "^" + key + " = (.*)$", RegexOptions.Multiline).Groups[1].Value.Trim();
    }

    [Fact]
    public void Settings_window_changes_the_settings()
    {
        var run = HostRun.Start(
            "wait 5", "key F7", "screen",
            // The first "off" is in the mod's description, the second is "Chests of every place count as have";
            // the list window's size is typed, then taken when the field is left.
            "click Off 2", "click 0.85", "type 1.2", "click Window size", "click Follow the game",
            "click F2", "key F8",
            // The window's own key on "Add all town orders": both get marked.
            "click not set", "key F7",
            // The HUD block's rows, then its Defaults (the fourth block).
            "click + 4", "screen", "click Defaults 4",
            "key F7", "screen",
            "open pause", "screen", "click mods", "click Other mods", "screen", "key Escape", "screen");

        Assert.DoesNotContain("\n! ", run.Output);
        var first = run.After("screen", 1);
        Assert.Contains("Mod settings", first);
        Assert.Contains("Shopping List", first);
        Assert.Contains("Open the list", first);

        var cfg = run.ConfigText;
        Assert.Equal("true", Cfg(cfg, "2 List window", "ChestsCountAsHave"));
        Assert.Equal("1.2", Cfg(cfg, "2 List window", "Scale"));
        Assert.Equal("en", Cfg(cfg, "Language", "Language"));
        Assert.Equal("F8", Cfg(cfg, "2 List window", "ToggleWindow"));
        Assert.Equal("F7", Cfg(cfg, "3 Town orders", "AddAllOrders"));

        var marked = run.After("screen", 2);
        Assert.Contains("This key is also used by This window: Window key", marked);
        Assert.Matches(@"Rows on the panel\s+-\s+9\s", marked);
        Assert.Equal("8", Cfg(cfg, "4 HUD panel", "MaxRows"));

        Assert.DoesNotContain("Mod settings", run.After("screen", 3));
        Assert.Contains(" mods", run.After("screen", 4));
        var others = run.After("screen", 5);
        Assert.Contains("Mod settings", others);
        Assert.Contains("Get it on Nexus", others);
        Assert.Contains("installed", others);
        // Back from a window opened in the pause menu goes back to the menu.
        Assert.Contains("windows: UIGamePauseWindow", run.After("screen", 6));
    }
}
