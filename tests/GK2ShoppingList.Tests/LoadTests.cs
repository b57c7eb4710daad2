/*
 * Starts the host with a seeded config or localization file and checks what the plugin does at
 * load. That covers the section layout and migration of its settings file, the hooks it applies,
 * which text file feeds the wheel label, registration with GK2.Framework when present, and
 * diagnostic logging.
 */
namespace GK2ShoppingList.Tests;

// Load, language, GK2.Framework, diagnostics: the plugin as the host loads it.
public class LoadTests
{
    [Fact]
    public void Load_binds_settings_migrates_old_sections_and_applies_hooks()
    {
        // The old [Hotkeys] section carries both keys, while [4 HUD panel] already sets ToggleHud
        // to F6.
        var run = HostRun.Start(new[] { "hooks" }, root => HostRun.Cfg(root,
            "[Hotkeys]\nToggleWindow = F3\nToggleHud = F4\n[4 HUD panel]\nToggleHud = F6\n"));
        Assert.Contains("GK2 Shopping List 0.11.0 loaded", run.Output);
        var cfg = run.ConfigText;
        foreach (var section in new[] { "[1 Adding]", "[2 List window]", "[3 Town orders]", "[4 HUD panel]", "[5 Chest icons]", "[Gamepad]", "[Language]" })
            Assert.Contains(section, cfg);
        // ToggleWindow had no value under its new section, so F3 is moved from [Hotkeys] into [2
        // List window], and the old section is then dropped.
        Assert.Contains("ToggleWindow = F3", cfg.Substring(cfg.IndexOf("[2 List window]")));
        // A value already under the new section wins over the old one.
        Assert.Contains("ToggleHud = F6", cfg.Substring(cfg.IndexOf("[4 HUD panel]")));
        Assert.DoesNotContain("[Hotkeys]", cfg);
        Assert.Contains("hook UICraftWindow.OnCraftStartPressed by gk2.shoppinglist", run.Output);
        Assert.Contains("hook QuestData.Complete by gk2.shoppinglist", run.Output);
    }

    [Fact]
    public void Language_setting_and_players_own_file_choose_the_texts()
    {
        var ru = HostRun.Start(new[] { "wheel" }, root => HostRun.Cfg(root, "[Language]\nLanguage = ru\n"));
        Assert.Contains("wheel: Shopping List/list \"Открыть список\"", ru.Output);

        var own = HostRun.Start(new[] { "wheel" }, root =>
        {
            // A regional code falls back to the file of its language.
            HostRun.Cfg(root, "[Language]\nLanguage = xx-yy\n");
            // The player's own texts go in the plugin's Localization folder, and only WheelOpen is
            // given here.
            var loc = Path.Combine(root, "BepInEx", "plugins", "GK2ShoppingList", "Localization");
            Directory.CreateDirectory(loc);
            File.WriteAllText(Path.Combine(loc, "xx.json"), "{ \"WheelOpen\": \"My list\" }");
        });
        Assert.Contains("wheel: Shopping List/list \"My list\"", own.Output);
    }

    [Fact]
    public void Framework_registers_the_mod_and_gets_the_section_names()
    {
        var run = HostRun.Start();
        Assert.Contains("Registered GK2 Shopping List 0.11.0 (gk2.shoppinglist) with 34 settings", run.Output);
        // The framework writes the mod's section names into its own localization folder, keyed as
        // sections followed by the section name.
        var ru = Path.Combine(run.Root, "BepInEx", "plugins", "GK2.Framework", "Localization", "gk2.shoppinglist", "ru.json");
        Assert.Contains("\"sections.1 Adding\"", File.ReadAllText(ru));

        // With framework set to false the plugin still loads but registers nothing.
        var alone = HostRun.Start(Array.Empty<string>(), framework: false);
        Assert.Contains("GK2 Shopping List 0.11.0 loaded", alone.Output);
        Assert.DoesNotContain("Registered", alone.Output);
    }

    [Fact]
    public void Diagnostics_log_only_while_switched_on()
    {
        var on = HostRun.Start(new[] { "frames 2" }, root => HostRun.Cfg(root, "[Diagnostics]\nEnabled = true\n"));
        Assert.Contains("[diag Shopping List/list] shared record gk2.sydavik.settings.v1 is there", on.Output);
        // With no setting the diagnostics log stays silent, yet the [Diagnostics] section is still
        // written to the config.
        var off = HostRun.Start("frames 2");
        Assert.DoesNotContain("[diag", off.Output);
        Assert.Contains("[Diagnostics]", off.ConfigText);
    }
}
