/*
 * Checks that the settings round-trip through a folder, that a folder without settings gives the
 * defaults, and that paths resolve against a root folder. Each test gets its own temporary
 * directory, which Dispose deletes recursively.
 */
using WeBuyPriceScraper.Models;
using WeBuyPriceScraper.Options;

namespace WeBuyPriceScraper.Tests;

public sealed class AppOptionsTests : IDisposable
{
    private readonly string _root = Directory.CreateTempSubdirectory().FullName;

    public void Dispose() => Directory.Delete(_root, true);

    [Fact]
    public void SaveThenLoadKeepsTheMainWindowChoices()
    {
        // Loading from the still-empty folder gives the defaults. These are changed, saved back to
        // the same folder, then read by a fresh Load.
        var options = AppOptions.Load(_root);
        options.Paths.MdbFile = @"C:\Shop\Gamebase.mdb";
        options.AutoRun.Enabled = true;
        options.AutoRun.IntervalMinutes = 240;
        options.Categories.Add(new CategoryConfig { Id = 7, Name = "Switch Games", Kind = CategoryKind.Game, ProductCount = 3 });
        options.Save(_root);

        var loaded = AppOptions.Load(_root);

        Assert.Equal(@"C:\Shop\Gamebase.mdb", loaded.Paths.MdbFile);
        Assert.True(loaded.AutoRun.Enabled);
        Assert.Equal(240, loaded.AutoRun.IntervalMinutes);
        var category = Assert.Single(loaded.Categories);
        Assert.Equal((7, "Switch Games", CategoryKind.Game, 3), (category.Id, category.Name, category.Kind, category.ProductCount));
    }

    [Fact]
    public void FolderWithoutSettingsGivesTheDefaults()
    {
        var options = AppOptions.Load(_root);

        Assert.Equal("", options.Paths.MdbFile);
        Assert.Equal("Output", options.Paths.OutputDirectory);
        Assert.False(options.AutoRun.Enabled);
        Assert.Equal(60, options.AutoRun.IntervalMinutes);
        Assert.Empty(options.Categories);
    }

    [Fact]
    public void GetAbsoluteKeepsRootedPathsAndPutsRelativeOnesUnderRoot()
    {
        var paths = new PathsOptions();
        var rooted = Path.Combine(_root, "elsewhere", "Gamebase.mdb");

        // The rooted path comes back unchanged even though a different root is passed. It is built
        // from the temporary folder so that it counts as rooted on the platform running the test.
        Assert.Equal(rooted, paths.GetAbsolute("/app", rooted));
        Assert.Equal(Path.Combine("/app", "Output"), paths.GetAbsolute("/app", "Output"));
    }
}
