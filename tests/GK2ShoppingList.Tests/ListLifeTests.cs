/*
 * Plays a scripted host session against the plugin and checks its log, its list printouts and the
 * JSON list files left under persistent/ShoppingList. Each test hands HostRun.Start console
 * commands and may seed list files in the fresh root before the host starts, and run.After("list",
 * n) then reads what followed the nth list command.
 */
using System.Text;

namespace GK2ShoppingList.Tests;

// Crossing off by itself, one list per save slot, another mod's calls: played from the host.
public class ListLifeTests
{
    /// <summary>
    /// List files sit here under the run root, one JSON file per save slot, named after the slot.
    /// </summary>
    static string Lists(string root) => Path.Combine(root, "persistent", "ShoppingList");

    /// <summary>
    /// The folder is created first so a seed can be written before the host runs, and a file of the
    /// same name is overwritten.
    /// </summary>
    static void ListFile(string root, string name, string json)
    {
        Directory.CreateDirectory(Lists(root));
        File.WriteAllText(Path.Combine(Lists(root), name), json);
    }

    [Fact]
    public void Game_events_take_their_tasks_off_the_list()
    {
        // Craft_table needs 2, and one start press plus two craft ends cover it, with the second
        // end logged as having no start press seen. Build tasks carry the DefId that the build
        // command names.
        var run = HostRun.Start(new[]
        {
            "give plank 20", "give nails 20", "give stone 10",
            "craft craft_table", "craftend craft_table", "craftend craft_table",
            "build fence_p", "build shrine_p",
            "townbuild bakery", "townbuild repair_well done",
            "quest q_well complete",
            "give herb 2", "answer ans_pay",
            "give herb 3", "wait 2",
            "list",
        }, root => ListFile(root, "slot1.json", """
            { "Tasks": [
              { "Kind": "craft", "Id": "craft_table", "Count": 2 },
              { "Kind": "build", "Id": "fence", "DefId": "fence_p", "Count": 1 },
              { "Kind": "build", "Id": "shrine", "DefId": "shrine_p", "Count": 1 },
              { "Kind": "town", "Id": "bakery", "Count": 1 },
              { "Kind": "town", "Id": "repair_well", "Count": 1 },
              { "Kind": "quest", "Id": "q_well", "Count": 1 },
              { "Kind": "answer", "Id": "ans_pay", "Count": 1 },
              { "Kind": "item", "Id": "herb", "Needs": [ { "Id": "herb", "Count": 1 } ], "Count": 3 } ] }
            """));
        var o = run.Output;
        Assert.Contains("List for slot 'slot1': 8 tasks", o);
        Assert.Contains("Craft started: craft_table x1", o);
        Assert.Contains("Craft ended with no start press seen: craft_table", o);
        Assert.Contains("Built: fence (fence_p)", o);
        Assert.Contains("Built: shrine (shrine_p)", o);
        Assert.Contains("Town building started: bakery", o);
        Assert.Contains("Town building finished, taken off the list: town:repair_well", o);
        Assert.Contains("Quest closed: q_well", o);
        Assert.Contains("Answer given: ans_pay", o);
        Assert.Contains("Item task done: herb x3 is in the backpack", o);
        // With all eight tasks done, the last list prints nothing and the slot file is saved with
        // an empty task array.
        Assert.Equal("", run.After("list", 1).Trim());
        Assert.Contains("\"Tasks\": []", File.ReadAllText(Path.Combine(Lists(run.Root), "slot1.json")));
    }

    [Fact]
    public void Each_slot_keeps_its_own_list()
    {
        var run = HostRun.Start(new[]
        {
            "list", "slot slot2", "wait 1.5", "list", "newgame", "wait 1.5", "list", "deleteslot slot2",
        }, root =>
        {
            // The backup is dated five minutes back, so it is the older file, yet it is still
            // chosen because the main file breaks off mid-object.
            ListFile(root, "slot1.json.bak", """{ "Tasks": [ { "Kind": "craft", "Id": "craft_table", "Count": 2 } ] }""");
            File.SetLastWriteTimeUtc(Path.Combine(Lists(root), "slot1.json.bak"), DateTime.UtcNow.AddMinutes(-5));
            ListFile(root, "slot1.json", """{ "Tasks": [ { "Kind": """);
            ListFile(root, "slot2.json", """{ "Tasks": [ { "Kind": "build", "Id": "fence", "Count": 1 } ] }""");
        });
        var o = run.Output;
        // The damaged main file falls back to its .bak.
        Assert.Contains("the list came from " + Path.Combine(Lists(run.Root), "slot1.json.bak"), o);
        // Slot1 comes from its backup, and after the slot switch the second list shows slot2.
        Assert.Equal("task craft:craft_table x2 ()", run.After("list", 1).Trim());
        Assert.Equal("task build:fence x1 ()", run.After("list", 2).Trim());
        // A new game starts empty, in a file of its own slot.
        Assert.Equal("", run.After("list", 3).Trim());
        Assert.Contains("\"Tasks\": []", File.ReadAllText(Path.Combine(Lists(run.Root), "slot3.json")));
        // The deleted slot's list is gone.
        Assert.False(File.Exists(Path.Combine(Lists(run.Root), "slot2.json")));
    }

    [Fact]
    public void Another_mods_calls_the_wheel_and_almanac_pins()
    {
        // A layout text is the GK2BP1: prefix plus Base64 of UTF-8 JSON. This one holds three
        // conveyor_cell pieces, which the list shows as stone x3.
        string layout = "GK2BP1:" + Convert.ToBase64String(Encoding.UTF8.GetBytes(
            """{"v":1,"n":"Belt","p":[{"i":"conveyor_cell"},{"i":"conveyor_cell"},{"i":"conveyor_cell"}]}"""));
        var run = HostRun.Start(
            "mod AddLayout GK2BP1:bm90IGpzb24=", "mod AddLayout " + layout, "list",
            "mod LayoutPasted " + layout + " 2 3", "mod LayoutPasted " + layout + " 3 3",
            "mod AddTownOrder baker plank", "mod HasTownOrder baker plank", "list",
            "pins herb:3", "wait 1", "wheel", "wheel open Shopping List/list", "screen");
        var o = run.Output;
        // A text that is no layout is refused; a paste of part of the pieces leaves the task.
        Assert.Contains("AddLayout: False", o);
        Assert.Contains("AddLayout: True", o);
        Assert.Contains("LayoutPasted: False", o);
        // The regex accepts any eight word characters for the layout id, so the test does not pin
        // down how that id is made.
        Assert.Matches(@"task layout:\w{8} x1 \(stone x3\)", run.After("list", 1));
        Assert.Contains("LayoutPasted: True", o);
        // After the 3 3 paste the layout task is gone, so the second list shows only the town
        // order.
        Assert.Equal("task order:baker@plank x4 (plank x1)", run.After("list", 2).Trim());
        Assert.Contains("HasTownOrder: True", o);
        // The wheel entry opens the list window, which shows the Almanac pin.
        Assert.Contains("wheel: Shopping List/list \"Open the list\"", o);
        // Only text from the screen command on is searched, so the window and pin lines must come
        // from that dump.
        var screen = o.Substring(o.IndexOf("> screen"));
        Assert.Contains("windows: ListWindowHost", screen);
        Assert.Matches(@"Almanac pins\s+Herb\s+0/3", screen);
    }
}
