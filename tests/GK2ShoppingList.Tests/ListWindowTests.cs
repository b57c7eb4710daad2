namespace GK2ShoppingList.Tests;

// The list window, town orders: played from the host as a player would.
public class ListWindowTests
{
    // The window's part of a screen printout: from its title on.
    static string Window(string screen)
    {
        int at = screen.IndexOf("Shopping list", StringComparison.Ordinal);
        return at < 0 ? "" : screen.Substring(at);
    }

    [Fact]
    public void List_window_shows_and_edits_the_list()
    {
        var run = HostRun.Start(new[]
        {
            "hold LeftControl", "hover craft craft_table", "mouse right", "hover town repair_well", "mouse right",
            "release LeftControl", "close",
            "key F2", "screen",
            "click + 1", "list", "click + 1", "click + 1", "click - 1", "click + 4", "list",
            "click Where", "screen", "rclick Where",
            "clipboard GK2BP1:eyJ2IjoxLCJuIjoiQmVsdCIsInAiOlt7ImkiOiJjb252ZXlvcl9jZWxsIn0seyJpIjoiY29udmV5b3JfY2VsbCJ9XX0=",
            "click Layout from clipboard", "click × 1", "list",
            "click Clear all", "click Clear", "list", "screen",
            "key F2", "screen", "key F2", "key Tab", "screen",
        }, root => HostRun.Cfg(root, "[Window]\nTab = 0\n"));

        // Opened on the stored tab (Total): the tasks, then the sum with have/need and "+N" in the chests.
        var total = Window(run.After("screen"));
        Assert.Contains("Tasks", total);
        Assert.Contains("Bring", total);
        Assert.Contains("0/5", total);                  // plank: 3 for the table + 2 for the well, none carried
        Assert.Contains("+2 here, +6 Village", total);
        Assert.Contains("2/4", total);                  // stone: 2 in the backpack
        Assert.DoesNotMatch(@"0/5\n *\+\n", total);     // the chests' 8 planks cover the 5: no craft offered

        Assert.Contains("task craft:craft_table x2", run.After("list"));
        // At 3 tables the chests fall 3 planks short: the plank's "+" puts 3 crafts before the table.
        var sub = run.After("list", 2);
        Assert.Contains("task craft:craft_plank x3", sub);
        Assert.Contains("task craft:craft_table x3", sub);
        Assert.True(sub.IndexOf("craft_plank") < sub.IndexOf("craft_table"));

        // Where: Village shows only the well's needs.
        var village = Window(run.After("screen", 2));
        Assert.Contains("Where: Village", village);
        Assert.Contains("0/2", village);
        Assert.DoesNotContain("Nails", village);

        // The layout from the clipboard is on the list, × took the first task off.
        var edited = run.After("list", 3);
        Assert.Contains("task layout:", edited);
        Assert.DoesNotContain("craft_plank", edited);

        // Clear all asks, then clears; the file follows.
        Assert.DoesNotContain("task ", run.After("list", 4));
        Assert.Contains("The list is empty.", Window(run.After("screen", 3)));
        var file = File.ReadAllText(Path.Combine(run.Root, "persistent", "ShoppingList", "slot1.json"));
        Assert.Contains("\"Tasks\": []", file);

        // F2 closes it, and Tab (the inventory) too.
        Assert.Contains("windows: ListWindowHost", run.After("screen", 3));
        Assert.DoesNotContain("ListWindowHost", run.After("screen", 4));
        Assert.Contains("windows: CharacterWindow", run.After("screen", 5));
        Assert.DoesNotContain("ListWindowHost", run.After("screen", 5));
    }

    [Fact]
    public void Orders_tab_adds_orders_that_follow_the_deliveries()
    {
        var run = HostRun.Start(
            "key F2", "click Orders", "screen",
            "click + 1", "list",
            "give plank 2", "deliver baker 2", "wait 1.5", "list", "screen",
            "click By task", "click × 1", "click Orders",
            "click Add all town orders", "click Add all town orders", "list");
        var o = run.Output;

        var orders = Window(run.After("screen"));
        Assert.Contains("Plank · Baker", orders);
        Assert.Contains("1/5", orders);
        Assert.Contains("1 counted in", orders);

        // Added at what the order still lacks, then down with what is delivered.
        Assert.Contains("task order:baker@plank x4", run.After("list"));
        Assert.Contains("task order:baker@plank x2", run.After("list", 2));
        var followed = Window(run.After("screen", 2));
        Assert.Contains("3/5", followed);
        Assert.Contains("✓", followed);

        // Add all: every open order once.
        Assert.Contains("Add all orders: 1 added, 0 already on the list", o);
        Assert.Contains("Add all orders: 0 added, 1 already on the list", o);
        var all = run.After("list", 3);
        Assert.Single(all.Split('\n'), l => l.StartsWith("task order:"));
        Assert.Contains("task order:baker@plank x2", all);
    }
}
