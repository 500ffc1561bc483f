using System.Text.Json;
using System.Text.Json.Serialization;
using WeBuyPriceScraper.Models;

namespace WeBuyPriceScraper.Options;

/// <summary>
/// The settings kept in settings.json in the application folder. Callers load, change one section
/// and save, so a save keeps what other windows wrote.
/// </summary>
public sealed class AppOptions
{
    private const string FileName = "settings.json";

    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = true,
        PropertyNameCaseInsensitive = true,
        Converters = { new JsonStringEnumConverter() },
    };

    public PathsOptions Paths { get; set; } = new();
    public AutoRunOptions AutoRun { get; set; } = new();
    public CexOptions Cex { get; set; } = new();
    public PricingOptions Pricing { get; set; } = new();
    public List<CategoryConfig> Categories { get; set; } = new();

    /// <summary>A folder without settings.json gives the defaults.</summary>
    public static AppOptions Load(string root)
    {
        var path = Path.Combine(root, FileName);
        if (!File.Exists(path))
            return new AppOptions();
        return JsonSerializer.Deserialize<AppOptions>(File.ReadAllText(path), JsonOptions) ?? new AppOptions();
    }

    public void Save(string root) =>
        File.WriteAllText(Path.Combine(root, FileName), JsonSerializer.Serialize(this, JsonOptions));
}

public sealed class PathsOptions
{
    /// <summary>The Gamebase EPOS database (.mdb).</summary>
    public string MdbFile { get; set; } = "";

    /// <summary>The EPOS stock export that a price run compares against.</summary>
    public string EposCsvFile { get; set; } = "";

    public string OutputDirectory { get; set; } = "Output";

    /// <summary>A rooted path is kept as it is; a relative one is taken from root.</summary>
    public string GetAbsolute(string root, string path) =>
        Path.IsPathRooted(path) ? path : Path.Combine(root, path);
}

public sealed class AutoRunOptions
{
    public bool Enabled { get; set; }
    public int IntervalMinutes { get; set; } = 60;
}

public sealed class CexOptions
{
    public string BaseUrl { get; set; } = "https://wss2.cex.uk.webuy.io/v3";
    public int PageSize { get; set; } = 50;
}

public sealed class PricingOptions
{
    public PriceRule Game { get; set; } = new();
    public PriceRule Hardware { get; set; } = new();

    /// <summary>A fraction of the previous sell price; a larger move counts as a change.</summary>
    public decimal ChangeThreshold { get; set; } = 0.05m;
}

/// <summary>Factors applied to the CEX prices to give the shop's own.</summary>
public sealed class PriceRule
{
    public decimal Sell { get; set; } = 1.0m;
    public decimal Cash { get; set; } = 1.0m;
    public decimal Voucher { get; set; } = 1.0m;
}
