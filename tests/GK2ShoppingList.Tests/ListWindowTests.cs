namespace GK2ShoppingList.Tests;

// J4 the list window, J8 town orders: played from the host as a player would.
public class ListWindowTests
{
    // What the Nth command's printout holds, up to the next command.
    static string After(string output, string command, int nth = 1)
    {
        int at = -1;
        for (int i = 0; i < nth; i++) at = output.IndexOf("> " + command + "\n", at + 1, StringComparison.Ordinal);
        Assert.True(at >= 0, "no \"" + command + "\" " + nth);
        int end = output.IndexOf("\n> ", at + 1, StringComparison.Ordinal);
        return end < 0 ? output.Substring(at) : output.Substring(at, end - at);
    }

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
            "click + 1", "list", "click - 1", "click + 4", "list",
            "click Where", "screen", "rclick Where",
            "clipboard GK2BP1:eyJ2IjoxLCJuIjoiQmVsdCIsInAiOlt7ImkiOiJjb252ZXlvcl9jZWxsIn0seyJpIjoiY29udmV5b3JfY2VsbCJ9XX0=",
            "click Layout from clipboard", "click × 1", "list",
            "click Clear all", "click Clear", "list", "screen",
            "key F2", "screen", "key F2", "key Tab", "screen",
        }, root =>
        {
            Directory.CreateDirectory(Path.Combine(root, "BepInEx", "config"));
            File.WriteAllText(Path.Combine(root, "BepInEx", "config", "gk2.shoppinglist.cfg"), "[Window]\nTab = 0\n");
        });
        var o = run.Output;

        // Opened on the stored tab (Total): the tasks, then the sum with have/need and "+N" in the chests.
        var total = Window(After(o, "screen"));
        Assert.Contains("Tasks", total);
        Assert.Contains("Bring", total);
        Assert.Contains("0/5", total);                  // plank: 3 for the table + 2 for the well, none carried
        Assert.Contains("+2 here, +6 Village", total);
        Assert.Contains("2/4", total);                  // stone: 2 in the backpack

        Assert.Contains("task craft:craft_table x2", After(o, "list"));
        // The "+" of the plank (craftable) puts its craft before the table, - took the table back to 1.
        var sub = After(o, "list", 2);
        Assert.Contains("task craft:craft_plank x5", sub);
        Assert.Contains("task craft:craft_table x1", sub);
        Assert.True(sub.IndexOf("craft_plank") < sub.IndexOf("craft_table"));

        // Where: Village shows only the well's needs.
        var village = Window(After(o, "screen", 2));
        Assert.Contains("Where: Village", village);
        Assert.Contains("0/2", village);
        Assert.DoesNotContain("Nails", village);

        // The layout from the clipboard is on the list, × took the first task off.
        var edited = After(o, "list", 3);
        Assert.Contains("task layout:", edited);
        Assert.DoesNotContain("craft_plank", edited);

        // Clear all asks, then clears; the file follows.
        Assert.DoesNotContain("task ", After(o, "list", 4));
        Assert.Contains("The list is empty.", Window(After(o, "screen", 3)));
        var file = File.ReadAllText(Path.Combine(run.Root, "persistent", "ShoppingList", "slot1.json"));
        Assert.Contains("\"Tasks\": []", file);

        // F2 closes it, and Tab (the inventory) too.
        Assert.Contains("windows: ListWindowHost", After(o, "screen", 3));
        Assert.DoesNotContain("ListWindowHost", After(o, "screen", 4));
        Assert.Contains("windows: CharacterWindow", After(o, "screen", 5));
        Assert.DoesNotContain("ListWindowHost", After(o, "screen", 5));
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

        var orders = Window(After(o, "screen"));
        Assert.Contains("Plank · Baker", orders);
        Assert.Contains("1/5", orders);
        Assert.Contains("1 counted in", orders);

        // Added at what the order still lacks, then down with what is delivered.
        Assert.Contains("task order:baker@plank x4", After(o, "list"));
        Assert.Contains("task order:baker@plank x2", After(o, "list", 2));
        var followed = Window(After(o, "screen", 2));
        Assert.Contains("3/5", followed);
        Assert.Contains("✓", followed);

        // Add all: every open order once.
        Assert.Contains("Add all orders: 1 added, 0 already on the list", o);
        Assert.Contains("Add all orders: 0 added, 1 already on the list", o);
        var all = After(o, "list", 3);
        Assert.Single(all.Split('\n'), l => l.StartsWith("task order:"));
        Assert.Contains("task order:baker@plank x2", all);
    }
}
