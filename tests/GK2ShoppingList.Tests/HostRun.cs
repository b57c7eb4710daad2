using System.Diagnostics;
using System.Reflection;

namespace GK2ShoppingList.Tests;

// Starts the host example as the game would start the plugin, feeds it commands on standard
// input, and gives back what it printed and the folder it played in.
public sealed class HostRun
{
    public string Output { get; private set; } = "";
    public string Root { get; private set; } = "";

    public string ConfigText => File.ReadAllText(Path.Combine(Root, "BepInEx", "config", "gk2.shoppinglist.cfg"));

    static string HostDll => typeof(HostRun).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
        .First(a => a.Key == "HostDll").Value!;

    // setup runs on the fresh folder before the host starts (to lay files the player would have).
    public static HostRun Start(IEnumerable<string> commands, Action<string> setup = null, bool framework = true)
    {
        var run = new HostRun { Root = Path.Combine(Path.GetTempPath(), "gk2host-" + Guid.NewGuid().ToString("N")) };
        Directory.CreateDirectory(run.Root);
        setup?.Invoke(run.Root);
        var psi = new ProcessStartInfo("dotnet")
        {
            RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true,
            UseShellExecute = false,
        };
        psi.ArgumentList.Add(HostDll);
        psi.ArgumentList.Add("--root");
        psi.ArgumentList.Add(run.Root);
        if (!framework) psi.ArgumentList.Add("--no-framework");
        using var p = Process.Start(psi)!;
        var err = p.StandardError.ReadToEndAsync();
        var output = p.StandardOutput.ReadToEndAsync();
        foreach (var c in commands) p.StandardInput.WriteLine(c);
        p.StandardInput.WriteLine("quit");
        p.StandardInput.Close();
        if (!p.WaitForExit(60000)) { p.Kill(true); throw new TimeoutException("host did not quit"); }
        run.Output = output.Result + err.Result;
        return run;
    }

    public static HostRun Start(params string[] commands) => Start(commands, null);

    // What the Nth run of a command printed, up to the next command.
    public string After(string command, int nth = 1)
    {
        string head = "> " + command + "\n";
        int at = -1;
        for (int i = 0; i < nth; i++) at = Output.IndexOf(head, at + 1, StringComparison.Ordinal);
        Assert.True(at >= 0, "no \"" + command + "\" " + nth);
        int start = at + head.Length, end = Output.IndexOf("\n> ", start - 1, StringComparison.Ordinal);
        return end < 0 ? Output.Substring(start) : Output.Substring(start, Math.Max(0, end - start));
    }

    // Lays the mod's .cfg as the player left it, before the host starts.
    public static void Cfg(string root, string text)
    {
        var dir = Path.Combine(root, "BepInEx", "config");
        Directory.CreateDirectory(dir);
        File.WriteAllText(Path.Combine(dir, "gk2.shoppinglist.cfg"), text);
    }
}
