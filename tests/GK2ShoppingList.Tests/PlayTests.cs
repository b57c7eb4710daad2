namespace GK2ShoppingList.Tests;

// Add under the cursor, gamepad, chest icons, take from a chest: played from the host.
public class PlayTests
{
    static readonly string[] AddTable =
        { "hold LeftControl", "hover craft craft_table", "mouse right", "release LeftControl", "unhover", "close" };

    [Fact]
    public void Ctrl_right_click_adds_what_is_under_the_cursor()
    {
        var run = HostRun.Start(
            "hold LeftControl", "hover craft craft_table", "mouse right", "screen",
            "hold LeftShift", "hover build fence_p", "mouse right", "release LeftShift",
            "hover town repair_well", "mouse right", "hover quest q_well", "mouse right", "hover answer ans_pay", "mouse right",
            "hover quest q_talk", "mouse right", "screen", "release LeftControl", "list");
        var o = run.Output;

        Assert.Contains("Added: Make a table ×1", run.After("screen"));
        Assert.Contains("Added build:fence -> x1 (top)", o);
        Assert.Contains("this quest asks for no items", run.After("screen", 2));
        var tasks = run.After("list").Split('\n').Where(l => l.StartsWith("task ")).ToArray();
        Assert.Equal(new[]
        {
            "task build:fence x1 (plank x2, nails x4)",
            "task craft:craft_table x1 (plank x3, nails x2)",
            "task town:repair_well x1 (stone x4, plank x2)",
            "task quest:q_well x1 (stone x4, plank x2)",
            "task answer:ans_pay x1 (herb x2)",
        }, tasks);
    }

    [Fact]
    public void Gamepad_chords_open_add_collapse_take_and_clear()
    {
        var run = HostRun.Start(new[]
        {
            "pad LeftTrigger+RightBumper", "screen", "pad LeftTrigger+RightBumper",
            "focus craft craft_table", "pad RightStick", "list", "close",
            "pad RightTrigger+LeftStick", "hub on", "pad RightTrigger+LeftStick",
            "open chest chest_home", "pad LeftTrigger+Select", "close",
            "pad LeftTrigger+RightStick", "wait 5", "pad LeftTrigger+RightStick", "list",
            "pad LeftTrigger+RightStick", "list",
        }, root => HostRun.Cfg(root, "[Gamepad]\nTakeKey = LeftTrigger+Select\n"));
        var o = run.Output;

        Assert.Contains("windows: ListWindowHost", run.After("screen"));
        Assert.Contains("task craft:craft_table x1", run.After("list"));
        // Collapsed once; with a wheel hub there the L3 chord does nothing.
        Assert.Contains("Collapsed = true", run.ConfigText);
        Assert.Contains("took 2 Plank, 2 Nails", o);
        // A second press after 4 s only asks again; one within 4 s clears.
        Assert.Contains("task craft:craft_table", run.After("list", 2));
        Assert.DoesNotContain("task ", run.After("list", 3));
        Assert.Single(o.Split('\n'), l => l.Contains("Clear all (pad): 1 task(s) removed"));
    }

    [Fact]
    public void Chest_icons_show_over_near_chests_holding_what_is_needed()
    {
        var run = HostRun.Start(AddTable.Concat(new[] { "icons", "open chest chest_home", "key X", "close", "icons" }),
            root => HostRun.Cfg(root, "[5 Chest icons]\nRange = 4\n"));

        // chest_home (3.6 away) holds planks; chest_shed holds nails but stands 4.1 away.
        var first = run.After("icons");
        Assert.Contains("icon i_plank over chest_home", first);
        Assert.DoesNotContain("over chest_shed", first);
        // Its planks taken, chest_home holds nothing the list needs.
        Assert.DoesNotContain("icon ", run.After("icons", 2));
    }

    [Fact]
    public void Take_moves_what_is_missing_into_the_backpack()
    {
        var run = HostRun.Start(AddTable.Concat(new[]
        {
            "open chest chest_home", "click SLTakeButton", "state",
            "give salve 20", "give essence 10", "give table 1", "pins stone:4,water:2", "wait 1", "key X", "screen",
        }), root => HostRun.Cfg(root, "[5 Chest icons]\nTakeForPins = true\n"));

        // The button: the 2 planks there (3 missing) and 2 of the 10 nails.
        var state = run.After("state");
        Assert.Contains("Plank 2, Nails 2", state);
        Assert.Contains("tooltip: Take what the list needs [X]", state);
        // The key, for the pins: 2 stone stack on the carried ones; the water finds no free slot.
        var screen = run.After("screen");
        Assert.Contains("Nails 8, Stone 1, Small bag 1 [Water 2]", screen);
        Assert.Contains("took 2 Stone (the backpack is full)", screen);
    }
}
