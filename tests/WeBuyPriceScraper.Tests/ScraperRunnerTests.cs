/*
 * Runs the whole price job end to end against a local CEX API server on a free loopback port. The
 * server is fed from a boxes JSON file that the tests rewrite between runs. The constructor saves
 * options that point at that server, with two categories and game and hardware price rules, and
 * writes a three-row EPOS export. Run then drives a fresh runner, records its events in order and
 * keeps the result handed to Completed.
 */
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using CexApi;
using CsvHelper;
using CsvHelper.Configuration;
using WeBuyPriceScraper.Models;
using WeBuyPriceScraper.Options;
using WeBuyPriceScraper.Services;

namespace WeBuyPriceScraper.Tests;

/// <summary>
/// The price run as the main window starts it, against the CEX stand-in on 127.0.0.1.
/// </summary>
public sealed class ScraperRunnerTests : IDisposable
{
    private readonly string _root = Directory.CreateTempSubdirectory().FullName;
    private readonly string _boxesFile;
    private readonly int _port = FreePort();
    private readonly CexApiServer _server;

    public ScraperRunnerTests()
    {
        _boxesFile = Path.Combine(_root, "boxes.json");
        WriteBoxes(a1Sell: 10m, a2Sell: 20m);
        // The server serves the boxes file written just before it. Dispose stops it before the
        // folder is deleted.
        _server = new CexApiServer(_boxesFile, _port);

        var options = new AppOptions();
        options.Paths.EposCsvFile = "epos_export.csv";
        options.Cex.BaseUrl = $"http://127.0.0.1:{_port}/v3";
        // With a page size of 2, the three boxes of category 10 cannot all come back on one page.
        options.Cex.PageSize = 2;
        options.Pricing.Game = new PriceRule { Sell = 0.95m, Cash = 1.1m, Voucher = 1.2m };
        options.Pricing.Hardware = new PriceRule { Sell = 1.5m, Cash = 0.5m, Voucher = 0.75m };
        // Category 10 starts with only an Id, for the run to fill in. Category 20 has a preset
        // name and a product count of 0.
        options.Categories.Add(new CategoryConfig { Id = 10 });
        options.Categories.Add(new CategoryConfig { Id = 20, Name = "Consoles", Kind = CategoryKind.Hardware, ProductCount = 0 });
        options.Save(_root);

        // The writers are disposed when the constructor ends, which flushes the file. No header
        // row is written, so the file holds just the three records.
        using var writer = new StreamWriter(Path.Combine(_root, "epos_export.csv"));
        using var csv = new CsvWriter(writer, new CsvConfiguration(CultureInfo.InvariantCulture) { HasHeaderRecord = false });
        csv.WriteRecords(new[]
        {
            new EposCsvModel { PartNumber = "EPOS-1", WeBuyProdCode = "A1", ProductDesc = "Zelda", Sell = "9.50" },
            new EposCsvModel { PartNumber = "EPOS-3", WeBuyProdCode = "A3", ProductDesc = "Sold out", Sell = "4.00" },
            new EposCsvModel { PartNumber = "EPOS-9", ProductDesc = "Not a CEX product" },
        });
    }

    public void Dispose()
    {
        _server.Dispose();
        Directory.Delete(_root, true);
    }

    [Fact]
    public async Task RunPricesTheCategoriesAndWritesTheEposImport()
    {
        var (events, result) = await Run();

        Assert.Equal(["Started", "Completed", "Stopped"], events);
        Assert.NotNull(result);
        Assert.Equal(["A1", "A2", "A3", "H1"], result.Products.Select(p => p.Source.BoxId));
        // A2 and H1 are on CEX but have no EPOS row, so they count as new. A3 has an EPOS row but
        // is out of stock on CEX, so it is reported as not found. EPOS-9 has no CEX code and is
        // not listed at all.
        Assert.Equal(["A2", "H1"], result.NewProducts.Select(p => p.Source.BoxId));
        var notFound = Assert.Single(result.NotFoundItems);
        Assert.Equal(("A3", "EPOS-3"), (notFound.WeBuyCode, notFound.Item.Code));
        // Both categories move from a product count of 0, so both count as updated. This first run
        // has no earlier prices to compare against, so it reports no changes.
        Assert.Equal([10, 20], result.UpdatedCategories.Select(c => c.Id));
        Assert.Empty(result.Changes);

        var rows = File.ReadAllLines(Assert.Single(Directory.GetFiles(Path.Combine(_root, "Output"), "epos_import_*.csv")))
            .Select(line => line.Split(','))
            .ToList();
        // There is one output row per product, four in all, and each has 76 comma-separated
        // fields.
        Assert.Equal(4, rows.Count);
        Assert.All(rows, row => Assert.Equal(76, row.Length));
        // Prices are the CEX prices times the category's rule. Game A1 gives cash 6 × 1.1 = 6.60
        // and voucher 8 × 1.2 = 9.60. Hardware H1 has no EPOS row, so its part number is blank,
        // and it gives sell 200 × 1.5 = 300.00, cash 120 × 0.5 = 60.00 and voucher 150 × 0.75 =
        // 112.50. The description is the CEX name and the platform is the CEX category name.
        Assert.Equal(["EPOS-1", "A1", "Zelda BotW", "Switch Games", "9.50", "6.60", "9.60"], EposFields(rows[0]));
        Assert.Equal(["blank", "H1", "Switch Console", "Switch Consoles", "300.00", "60.00", "112.50"], EposFields(rows[3]));

        var categories = AppOptions.Load(_root).Categories;
        // The run saved the categories back. Category 10 takes its kind and name from CEX with 3
        // products. Category 20 keeps its preset name Consoles and goes from 0 to 1 product.
        Assert.Equal((CategoryKind.Game, "Switch Games", 3), (categories[0].Kind, categories[0].Name, categories[0].ProductCount));
        Assert.Equal((CategoryKind.Hardware, "Consoles", 1), (categories[1].Kind, categories[1].Name, categories[1].ProductCount));

        // A1 moves by 20%, A2 by 2.5%: only A1 is beyond the 5% threshold.
        WriteBoxes(a1Sell: 12m, a2Sell: 20.5m);
        var (_, second) = await Run();

        var change = Assert.Single(second!.Changes);
        Assert.Equal(("A1", 10m, 12m), (change.Product.BoxId, change.OldPrice, change.NewPrice));
        // The product counts are the same on the second run, so no category is updated.
        Assert.Empty(second.UpdatedCategories);
    }

    [Fact]
    public async Task FailedOrCancelledRunStopsWithoutCompleted()
    {
        var options = AppOptions.Load(_root);
        // A second free port with nothing listening on it makes the run's requests fail.
        options.Cex.BaseUrl = $"http://127.0.0.1:{FreePort()}/v3";
        options.Save(_root);

        var (failed, _) = await Run();

        Assert.Equal(["Started", "Failed", "Stopped"], failed);

        // Cancelling at the first phase change stops the run with neither Failed nor Completed.
        var (cancelled, _) = await Run(runner => runner.PhaseChanged += _ => runner.Cancel());

        Assert.Equal(["Started", "Stopped"], cancelled);
    }

    /// <summary>
    /// setUp runs after the handlers are attached and before RunAsync, so it can add its own. The
    /// result stays null unless Completed fires, and the runner is disposed when the method
    /// returns.
    /// </summary>
    private async Task<(List<string> Events, RunResult? Result)> Run(Action<ScraperRunner>? setUp = null)
    {
        var events = new List<string>();
        RunResult? result = null;
        using var runner = new ScraperRunner(_root);
        runner.Started += () => events.Add("Started");
        runner.Completed += r => { events.Add("Completed"); result = r; };
        runner.Failed += _ => events.Add("Failed");
        runner.Stopped += () => events.Add("Stopped");
        setUp?.Invoke(runner);
        await runner.RunAsync();
        return (events, result);
    }

    /// <summary>Part number, CEX code, description, platform, sell, cash and voucher of an EPOS row.</summary>
    private static string[] EposFields(string[] row) => [row[0], row[2], row[3], row[6], row[11], row[12], row[13]];

    private void WriteBoxes(decimal a1Sell, decimal a2Sell)
    {
        // Builds an anonymous object whose property names are serialized as written, which gives
        // camel-case JSON fields. outOfStock defaults to 0.
        object Box(string id, string name, int category, string friendlyName, decimal sell, decimal cash, decimal exchange, int outOfStock = 0) => new
        {
            boxId = id, boxName = name, categoryId = category, categoryFriendlyName = friendlyName,
            sellPrice = sell, cashPrice = cash, exchangePrice = exchange, outOfStock,
        };
        File.WriteAllText(_boxesFile, JsonSerializer.Serialize(new[]
        {
            Box("A1", "Zelda BotW", 10, "Switch Games", a1Sell, 6m, 8m),
            Box("A2", "Mario Kart 8", 10, "Switch Games", a2Sell, 12m, 14m),
            Box("A3", "Sold out game", 10, "Switch Games", 5m, 2m, 3m, outOfStock: 1),
            Box("H1", "Switch Console", 20, "Switch Consoles", 200m, 120m, 150m),
        }));
    }

    /// <summary>
    /// Binding port 0 lets the system pick a free port, which is read back and then released for
    /// the server to use.
    /// </summary>
    private static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }
}
