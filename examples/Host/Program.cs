// The host example: does what the game and BepInEx do around the plugin, in the stand-ins of
// stubs/. It loads the game's state, lays the plugins in BepInEx/plugins under a folder of its
// own, loads them with the stand-in Chainloader and runs frames, one command a line from
// standard input (the commands: ../../shared/PLAN.md, "The host example", and README.md).
// Usage: dotnet run --project examples/Host [-- --root DIR] [--no-framework]
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using UnityEngine;

/// <summary>
/// Plays the game and BepInEx around the plugin: Main points the game at a root folder, loads the
/// game's state, copies the plugin and, unless --no-framework is given, the framework into folders
/// of their own under the plugins path, loads them with Chainloader and runs two frames. It then
/// reads standard input one command a line, and Run turns each command into engine or game calls.
/// Most commands are then followed by at least one frame and a print of the errors the engine
/// gathered. The reflection and AppDomain commands reach the plugin only by its id, field and
/// method names and the shared record keys. _framework is set only in Main and is read by
/// SetFrameworkLanguage.
/// </summary>
static class Host
{
    /// <summary>
    /// Stays null under --no-framework, and then SetFrameworkLanguage does nothing.
    /// </summary>
    static Assembly _framework;

    static void Main(string[] args)
    {
        string root = Path.Combine(AppContext.BaseDirectory, "game");
        // --root takes the next argument as the folder, so it must not be the last argument.
        for (int i = 0; i < args.Length; i++) if (args[i] == "--root") root = args[++i];
        bool withFramework = !args.Contains("--no-framework");

        Paths.SetRoot(root);
        Engine.PersistentDataPath = Path.Combine(root, "persistent");
        Directory.CreateDirectory(Engine.PersistentDataPath);
        Say(GameSim.Load());
        // The mod comes first: only its dependency on GK2.Framework may load the framework before it.
        var plugins = new List<Assembly> { Lay("PluginDll", "GK2ShoppingList") };
        if (withFramework) plugins.Add(_framework = Lay("FrameworkDll", "GK2.Framework"));
        // Runs before the plugins load, so the framework starts in English.
        SetFrameworkLanguage("en");
        Chainloader.LoadPlugins(plugins.ToArray());
        Engine.Frames(2);

        string line;
        while ((line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            // Blank lines and lines starting with # are skipped without being echoed.
            if (line.Length == 0 || line.StartsWith("#")) continue;
            Console.WriteLine("> " + line);
            if (line == "quit") break;
            // A failing command prints "! message" and the loop reads the next line; that
            // command's frames and error print do not run.
            try { Run(line); }
            catch (Exception e) { Console.WriteLine("! " + e.Message); }
        }
        // As the game quits: Application.quitting, then every object is destroyed (OnDestroy).
        Engine.Quit();
        // Destroys the roots only after Engine.Quit, as in the game's order of quitting.
        foreach (var go in Engine.Roots) UnityEngine.Object.DestroyImmediate(go);
    }

    // Copies a built plugin (with the files beside it) into BepInEx/plugins/<folder> and loads it from there.
    static Assembly Lay(string which, string folder)
    {
        // The built file's path comes from the host assembly's metadata under the key `which`;
        // First throws when no such entry exists.
        string built = typeof(Host).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().First(a => a.Key == which).Value;
        string dir = Path.Combine(Paths.PluginPath, folder);
        Directory.CreateDirectory(dir);
        // Copies the assembly, its .pdb and a Settings.txt from the build folder when each one
        // exists, overwriting older copies.
        foreach (var f in new[] { built, Path.ChangeExtension(built, ".pdb"), Path.Combine(Path.GetDirectoryName(built), "Settings.txt") })
            if (File.Exists(f)) File.Copy(f, Path.Combine(dir, Path.GetFileName(f)), true);
        // Loads the copy, so the assembly's location is the folder under the plugins path.
        return Assembly.LoadFrom(Path.Combine(dir, Path.GetFileName(built)));
    }

    static void SetFrameworkLanguage(string code) =>
        _framework?.GetType("GK2.Framework.FrameworkLocalization").GetProperty("CurrentLanguage").SetValue(null, code);

    static void Say(string s) { if (!string.IsNullOrEmpty(s)) Console.WriteLine(s); }

    /// <summary>
    /// Case-insensitive, so "space" and "Space" give the same key.
    /// </summary>
    static KeyCode Key(string name) => Enum.Parse<KeyCode>(name, true);

    static GameObject Text(string text, int nth)
    {
        var hit = Engine.FindText(text, nth);
        if (hit != null) return hit;
        // A button without a text (an icon button) by its object's name.
        var named = UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Button>()
            .Where(b => b.gameObject.activeInHierarchy && b.name.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
        // nth counts from 1 among the active buttons whose object name contains the text.
        if (named.Count >= nth) return named[nth - 1].gameObject;
        throw new Exception("no text \"" + text + "\" on screen" + (nth > 1 ? " (" + nth + ")" : ""));
    }

    static void Run(string line)
    {
        string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // rest is everything after the command word, with its inner spaces kept, for texts of
        // several words.
        string rest = line.Substring(w[0].Length).Trim();
        // Word i as a number, or d when the line has fewer words.
        int N(int i, int d = 1) => w.Length > i ? int.Parse(w[i]) : d;
        int frames = 1;
        switch (w[0])
        {
            case "frames": frames = N(1); break;
            // Seconds become frames of 0.1 s each: "wait 1.25" gives ceil(12.5) = 13 frames. It
            // returns at once, so no further frame is run and no errors are printed.
            case "wait": frames = (int)Math.Ceiling(float.Parse(w[1], System.Globalization.CultureInfo.InvariantCulture) * 10); Engine.Frames(frames, 0.1f); return;
            case "key":
                // "key LeftControl+C": every key but the last is held, the last is tapped, one
                // frame runs, then the held keys are released before the usual frame.
                var keys = w[1].Split('+').Select(Key).ToArray();
                foreach (var k in keys.Take(keys.Length - 1)) Engine.Hold(k);
                Engine.Tap(keys[^1]);
                Engine.Frame();
                foreach (var k in keys.Take(keys.Length - 1)) Engine.Release(k);
                break;
            case "hold": Engine.Press(Key(w[1])); break;
            case "release": Engine.Release(Key(w[1])); break;
            case "mouse": Engine.Tap(w[1] == "right" ? KeyCode.Mouse1 : KeyCode.Mouse0); break;
            case "scroll":
                Engine.Scroll(N(1));
                // The scroll also goes to the first object the raycast finds at the mouse
                // position.
                var under = Engine.RaycastAll(Input.mousePosition).Select(r => r.gameObject).FirstOrDefault();
                if (under != null) Engine.ScrollOver(under, N(1));
                break;
            // Presses the pad button, keeps it down for two frames, then releases it.
            case "pad": Say(GameSim.Pad(w[1])); Engine.Frames(2); GameSim.PadRelease(); break;
            case "hover": Say(GameSim.Hover(w[1], w[2])); break;
            case "unhover": Say(GameSim.Unhover()); break;
            case "focus": Say(GameSim.Focus(w[1], w[2])); break;
            case "open":
                Say(w[1] == "chest" ? GameSim.OpenChest(w[2]) : w[1] == "quest" ? GameSim.OpenQuest(w[2]) : GameSim.OpenPause());
                break;
            case "close": Say(GameSim.Close()); break;
            case "click":
            case "rclick":
                int nth = 1;
                // A trailing number picks the nth match: "click Save 2" looks for "Save" the
                // second time. With only two words, as in "click 3", the number is the text. A
                // failed TryParse leaves nth at 0, so the else puts it back to 1.
                if (w.Length > 2 && int.TryParse(w[^1], out nth)) rest = rest.Substring(0, rest.LastIndexOf(' '));
                else nth = 1;
                Engine.Click(Text(rest, nth), w[0] == "rclick" ? 1 : 0);
                break;
            case "drag":
                // The last two words are the horizontal and vertical distances, and the words
                // between the command and them are the text to find.
                Engine.Drag(Text(string.Join(' ', w[1..^2]), 1), float.Parse(w[^2]), float.Parse(w[^1]), 4);
                break;
            case "type": Engine.TypeText(rest); break;
            case "craft": Say(GameSim.Craft(w[1], N(2))); break;
            case "craftend": Say(GameSim.CraftEnd(w[1])); break;
            case "build": Say(GameSim.Build(w[1])); break;
            case "townbuild": Say(w.Length > 2 && w[2] == "done" ? GameSim.TownBuildDone(w[1]) : GameSim.TownBuild(w[1])); break;
            case "quest": Say(GameSim.Quest(w[1], w[2] == "complete")); break;
            case "answer": Say(GameSim.Answer(w[1])); break;
            case "give": Say(GameSim.Give(w[1], N(2))); break;
            case "drop": Say(GameSim.Drop(w[1], N(2))); break;
            case "deliver": Say(GameSim.Deliver(w[1], N(2))); break;
            case "day": Say(GameSim.Day(N(1))); break;
            case "newgame": Say(GameSim.NewGame()); break;
            case "slot": Say(GameSim.Slot(w[1])); break;
            case "deleteslot": Say(GameSim.DeleteSlot(w[1])); break;
            case "lang": Say(GameSim.Lang(w[1])); SetFrameworkLanguage(w[1]); break;
            case "hud": Say(GameSim.Hud(w[1])); break;
            case "clipboard": GUIUtility.systemCopyBuffer = rest; break;
            case "pins": Pins(rest); break;
            case "hub": Hub(w[1] == "on"); break;
            // "wheel open a/b" turns rest "open a/b" into "a/b"; a bare "wheel" passes null, which
            // lists the entries.
            case "wheel": Wheel(w.Length > 2 ? rest.Substring(rest.IndexOf(w[2])) : null); break;
            case "mod": Mod(w); break;
            // The reporting commands from here on return before the frames and the error print.
            case "screen": Screen(); return;
            case "icons": Icons(); return;
            case "list": List(); return;
            case "state": foreach (var s in GameSim.State()) Console.WriteLine(s); return;
            case "hooks":
                foreach (var m in HarmonyLib.Harmony.GetAllPatchedMethods())
                    Console.WriteLine("hook " + m.DeclaringType.Name + "." + m.Name + " by " + string.Join(",", HarmonyLib.Harmony.GetPatchInfo(m).Owners));
                return;
            default: throw new Exception("unknown command " + w[0]);
        }
        // At least one frame runs, even after "frames 0".
        Engine.Frames(Math.Max(1, frames));
        // Prints the errors the engine gathered during these frames, then empties the list so that
        // each is shown once.
        foreach (var e in Engine.Errors) Console.WriteLine("! " + e.GetType().Name + ": " + e.Message);
        Engine.Errors.Clear();
    }

    static void Screen()
    {
        foreach (var t in Engine.VisibleTexts()) Console.WriteLine("  " + t);
        Console.WriteLine("windows: " + string.Join(", ", GameSim.OpenWindows()));
    }

    // The pictures drawn over the world (icons over chests): icon SPRITE over WGO.
    static void Icons()
    {
        foreach (var img in UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Image>())
        {
            if (!img.enabled || !img.gameObject.activeInHierarchy || img.sprite == null) continue;
            // Only images with something under their screen centre are printed.
            string over = GameSim.Below(Engine.ScreenCenter(img.gameObject));
            if (over != null) Console.WriteLine("icon " + img.sprite.name + " over " + over);
        }
    }

    // The tasks of the plugin's current list, read as another mod would: through its instance.
    static void List()
    {
        object plugin = Chainloader.PluginInfos["gk2.shoppinglist"].Instance;
        // The field is found whether it is public or not; a null value means the plugin has no
        // list.
        object list = plugin.GetType().GetField("List", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(plugin);
        if (list == null) { Console.WriteLine("list: none"); return; }
        // Tasks, and each task's Kind, Id, Count and Needs, are read as public fields by name.
        foreach (var t in (System.Collections.IEnumerable)list.GetType().GetField("Tasks").GetValue(list))
        {
            string F(string n) => Convert.ToString(t.GetType().GetField(n).GetValue(t));
            var needs = ((System.Collections.IEnumerable)t.GetType().GetField("Needs").GetValue(t)).Cast<object>()
                .Select(n => n.GetType().GetField("Id").GetValue(n) + " x" + n.GetType().GetField("Count").GetValue(n));
            Console.WriteLine("task " + F("Kind") + ":" + F("Id") + " x" + F("Count") + " (" + string.Join(", ", needs) + ")");
        }
    }

    // Another mod's calls into the plugin: mod AddLayout TEXT | mod LayoutPasted TEXT PASTED TOTAL |
    // mod AddTownOrder VENDOR ITEM | mod HasTownOrder VENDOR ITEM.
    static void Mod(string[] w)
    {
        object plugin = Chainloader.PluginInfos["gk2.shoppinglist"].Instance;
        var m = plugin.GetType().GetMethod(w[1]);
        var ps = m.GetParameters();
        // The words after the method name become its arguments in order, each converted to the
        // parameter's type. Extra words are ignored, too few throw, and a text argument can be
        // only one word.
        object[] a = ps.Select((p, i) => Convert.ChangeType(w[2 + i], p.ParameterType)).ToArray();
        Console.WriteLine(w[1] + ": " + m.Invoke(plugin, a));
    }

    // Almanac's pins record (gk2.almanac.v1), as that mod posts it: pins ITEM:N[,ITEM:N...]
    static void Pins(string spec)
    {
        // "pins wood:3,stone:2" gives two needs, { items: ["wood"], count: 3 } and { items:
        // ["stone"], count: 2 }.
        var needs = spec.Split(',', StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split(':'))
            .Select(p => new Dictionary<string, object> { { "items", new[] { p[0] } }, { "count", int.Parse(p[1]) } }).ToList();
        // Replaces any earlier record under the key; pinNeeds hands back the same list each call.
        AppDomain.CurrentDomain.SetData("gk2.almanac.v1", new Dictionary<string, object>
        {
            { "on", (Func<bool>)(() => true) },
            { "pinNeeds", (Func<List<Dictionary<string, object>>>)(() => needs) },
        });
    }

    // A wheel hub of another mod (gk2kit.hub.v1): hub on | hub off
    static void Hub(bool on) => AppDomain.CurrentDomain.SetData("gk2kit.hub.v1", on
        ? new System.Collections.Hashtable { { "host", "wheel.hub" }, { "wheelOn", (Func<bool>)(() => true) } } : null);

    // The wheel's entries (gk2kit.wheel.v1): wheel lists them, wheel open MOD/ID runs one.
    static void Wheel(string open)
    {
        // With no record, or one of another type, the list is empty. ToList iterates a copy, so an
        // open action may change the shared list.
        var entries = AppDomain.CurrentDomain.GetData("gk2kit.wheel.v1") as List<Dictionary<string, object>> ?? new();
        foreach (var e in entries.ToList())
        {
            string id = e["mod"] + "/" + e["id"];
            // The label delegate is called each time the entries are listed.
            if (open == null) Console.WriteLine("wheel: " + id + " \"" + ((Func<string>)e["label"])() + "\"");
            else if (open == id) ((Action)e["open"])();
        }
    }
}
