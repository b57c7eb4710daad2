using System.Text.RegularExpressions;

namespace GK2ShoppingList.Tests;

// J12 the shared settings window: played from the host as a player would.
public class SettingsWindowTests
{
    // The printout of the Nth screen command, up to the next command.
    static string Screen(string output, int nth)
    {
        int at = -1;
        for (int i = 0; i < nth; i++) at = output.IndexOf("> screen\n", at + 1, StringComparison.Ordinal);
        Assert.True(at >= 0, "no screen " + nth);
        int end = output.IndexOf("\n> ", at + 1, StringComparison.Ordinal);
        return end < 0 ? output.Substring(at) : output.Substring(at, end - at);
    }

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
        var first = Screen(run.Output, 1);
        Assert.Contains("Mod settings", first);
        Assert.Contains("Shopping List", first);
        Assert.Contains("Open the list", first);

        var cfg = run.ConfigText;
        Assert.Equal("true", Cfg(cfg, "2 List window", "ChestsCountAsHave"));
        Assert.Equal("1.2", Cfg(cfg, "2 List window", "Scale"));
        Assert.Equal("en", Cfg(cfg, "Language", "Language"));
        Assert.Equal("F8", Cfg(cfg, "2 List window", "ToggleWindow"));
        Assert.Equal("F7", Cfg(cfg, "3 Town orders", "AddAllOrders"));

        var marked = Screen(run.Output, 2);
        Assert.Contains("This key is also used by This window: Window key", marked);
        Assert.Matches(@"Rows on the panel\s+-\s+9\s", marked);
        Assert.Equal("8", Cfg(cfg, "4 HUD panel", "MaxRows"));

        Assert.DoesNotContain("Mod settings", Screen(run.Output, 3));
        Assert.Contains(" mods", Screen(run.Output, 4));
        var others = Screen(run.Output, 5);
        Assert.Contains("Mod settings", others);
        Assert.Contains("Get it on Nexus", others);
        Assert.Contains("installed", others);
        // Back from a window opened in the pause menu goes back to the menu.
        Assert.Contains("windows: UIGamePauseWindow", Screen(run.Output, 6));
    }
}
