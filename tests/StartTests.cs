/*
 * Checks the mod's start-up through ModFixture's single load: the console log line, skip read as
 * false from Settings.xml, one Harmony prefix on GetItemNumber, refusal to be turned off, and the
 * saving of settings.
 */
using System.IO;
using makeMore;
using UnityModManagerNet;
using Xunit;

public class StartTests : WorldTest
{
    public StartTests(ModFixture mod) : base(mod)
    {
    }

    [Fact]
    public void LoadLogsReadsSettingsAndPatchesTheGame()
    {
        Assert.Contains("[makeMore] make more mod start", mod.Log);
        Assert.False(mod.SkipAtLoad);
        var patches = HarmonyLib.Harmony.GetPatchInfo(typeof(DateFile).GetMethod("GetItemNumber"));
        Assert.Single(patches.Prefixes);
        Assert.Equal(3, DateFile.instance.GetItemNumber(World.MainActor, World.PublicItem));
    }

    [Fact]
    public void TurningTheModOffIsRefused()
    {
        Assert.False(mod.Entry.OnToggle(mod.Entry, false));
        Assert.True(Main.enabled);
    }

    [Fact]
    public void SaveWritesSettingsThatTheNextStartReads()
    {
        // Deleting the file first means Load reads what OnSaveGUI wrote.
        File.Delete(Path.Combine(mod.Entry.Path, "Settings.xml"));
        Main.settings.skip = false;
        mod.Entry.OnSaveGUI(mod.Entry);
        Assert.False(UnityModManager.ModSettings.Load<Main.Settings>(mod.Entry).skip);
    }
}
