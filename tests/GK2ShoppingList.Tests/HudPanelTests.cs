namespace GK2ShoppingList.Tests;

// The panel on the game's screen: played from the host.
public class HudPanelTests
{
    [Fact]
    public void Panel_shows_the_needs_folds_moves_and_hides()
    {
        var run = HostRun.Start(new[]
        {
            "hold LeftControl",
            "hover build fence_p", "mouse right", "unhover",
            "hover craft craft_table", "mouse right", "unhover",
            "release LeftControl", "close",
            "screen",
            "key LeftShift+F2", "screen",
            "key LeftShift+F2", "screen",
            "drag Tasks -100 -50",
            "open pause", "screen", "close",
            "hud battle", "screen", "hud on",
        }, root => HostRun.Cfg(root, "[4 HUD panel]\nMaxRows = 4\n"));
        // By task: Fence (plank 0/2, nails 0/4), then Make a table: four rows, its two needs below.
        var shown = run.After("screen", 1);
        Assert.Contains("Tasks", shown);
        Assert.Contains("0/2", shown);
        Assert.Contains("0/4", shown);
        Assert.DoesNotContain("0/3", shown);
        Assert.Contains("…and 2", shown);
        Assert.Contains("Added: Make a table ×1", shown);
        // Shift+F2 folds it to its header, and again unfolds it.
        Assert.Contains("Tasks", run.After("screen", 2));
        Assert.DoesNotContain("0/2", run.After("screen", 2));
        Assert.Contains("0/2", run.After("screen", 3));
        // The pause menu and a fight hide it.
        Assert.DoesNotContain("0/2", run.After("screen", 4));
        Assert.DoesNotContain("0/2", run.After("screen", 5));
        // Dragged 100 left and 50 down from 6 and 36.
        Assert.Contains("OffsetRight = 106", run.ConfigText);
        Assert.Contains("OffsetTop = 86", run.ConfigText);
    }
}
