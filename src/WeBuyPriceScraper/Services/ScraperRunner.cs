/*
 * Runs one price run on a worker thread. It loads the settings, reads the EPOS export, then
 * scrapes and prices each configured category and saves the updated category list. It then works
 * out the EPOS rows without stock and the price changes since last_prices.json, and writes the
 * import CSV. Progress goes out through LogMessage and PhaseChanged, and the outcome through
 * Completed or Failed. A runner owns one CancellationTokenSource, so after Cancel it stays
 * cancelled and any later run on it ends as cancelled; Cancel must come before Dispose.
 */
using System.Globalization;
using System.Text.Json;
using CsvHelper;
using CsvHelper.Configuration;
using WeBuyPriceScraper.Models;
using WeBuyPriceScraper.Options;

namespace WeBuyPriceScraper.Services;

/// <summary>
/// One price run: scrape the configured CEX categories, price the products with the rule of each
/// category's kind, compare with the EPOS export and the previous run, and write the EPOS import CSV.
/// </summary>
public sealed class ScraperRunner : IDisposable
{
    private const string LastPricesFile = "last_prices.json";

    private readonly string _root;
    private readonly CancellationTokenSource _cancellation = new();

    public ScraperRunner(string root) => _root = root;

    public event Action<string>? LogMessage;
    public event Action<string>? PhaseChanged;
    public event Action? Started;
    public event Action? Stopped;
    public event Action<RunResult>? Completed;
    public event Action<Exception>? Failed;

    /// <summary>
    /// Raises Started, then Completed or Failed (a cancelled run only logs), and Stopped last in
    /// every case. A failed run does not throw.
    /// </summary>
    public async Task RunAsync()
    {
        var ct = _cancellation.Token;
        Started?.Invoke();
        try
        {
            // Events raised inside RunCoreAsync arrive on a thread-pool thread, so a UI handler
            // must marshal them. Completed, Failed and Stopped follow the await and run on the
            // context RunAsync was called from.
            var result = await Task.Run(() => RunCoreAsync(ct), ct);
            Completed?.Invoke(result);
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            // Only cancellation of this runner's own token lands here; any other
            // OperationCanceledException, such as an HttpClient timeout, is reported as a failure.
            Log("Run cancelled.");
        }
        catch (Exception ex)
        {
            Log("Run failed: " + ex.Message);
            Failed?.Invoke(ex);
        }
        finally
        {
            Stopped?.Invoke();
        }
    }

    public void Cancel() => _cancellation.Cancel();

    public void Dispose() => _cancellation.Dispose();

    private async Task<RunResult> RunCoreAsync(CancellationToken ct)
    {
        // Settings are read at the start of each run, so edits saved between runs apply to the
        // next one.
        var options = AppOptions.Load(_root);
        var reports = new ReportBuilder(options.Paths, _root);

        PhaseChanged?.Invoke("Reading the EPOS CSV");
        var inventory = ReadEposCsv(options.Paths);

        var products = new List<PricedProduct>();
        var updatedCategories = new List<CategoryConfig>();
        await using (var client = new CexClient(options.Cex))
        {
            client.LogMessage += Log;
            foreach (var category in options.Categories)
            {
                // Cancellation is checked between categories and, through ct, during each page
                // request.
                ct.ThrowIfCancellationRequested();
                PhaseChanged?.Invoke($"Scraping category {category.Id} {category.Name}".TrimEnd());
                var scraped = (await client.FetchCategoryAsync(category.Id, ct)).Products;
                // A category counts as updated when it returned products and was either undetected
                // or empty at the last scrape; an empty scrape leaves Kind unchanged.
                if (scraped.Count > 0 && (category.Kind == CategoryKind.Unknown || category.ProductCount == 0))
                {
                    if (category.Kind == CategoryKind.Unknown)
                    {
                        var friendlyName = scraped[0].CategoryFriendlyName;
                        // The test is case-sensitive: a friendly name ending in "Games" gives
                        // Game, and any other name gives Hardware.
                        category.Kind = friendlyName.EndsWith("Games", StringComparison.Ordinal) ? CategoryKind.Game : CategoryKind.Hardware;
                        if (string.IsNullOrEmpty(category.Name))
                            category.Name = friendlyName;
                    }
                    updatedCategories.Add(category);
                }
                // Set only after the check above, so that check sees the previous run's count.
                category.ProductCount = scraped.Count;

                // Kind can still be Unknown only after an empty scrape, and then no product uses
                // the Hardware rule chosen here.
                var rule = category.Kind == CategoryKind.Game ? options.Pricing.Game : options.Pricing.Hardware;
                foreach (var product in scraped)
                {
                    // EPOS keys compare case-sensitively; a box id that is not found leaves
                    // existing null, which marks the product new.
                    inventory.TryGetValue(product.BoxId, out var existing);
                    // Math.Round defaults to banker's rounding, so 10.125 becomes 10.12 and 10.135
                    // becomes 10.14. A CEX price of 15 with factor 0.85 gives 12.75.
                    products.Add(new PricedProduct
                    {
                        Source = product,
                        OurSellPrice = Math.Round(product.SellPrice * rule.Sell, 2),
                        OurCashPrice = Math.Round(product.CashPrice * rule.Cash, 2),
                        OurVoucherPrice = Math.Round(product.ExchangePrice * rule.Voucher, 2),
                        Existing = existing,
                        IsNew = existing is null,
                    });
                }
            }
        }

        // Settings are reloaded before saving so that sections written elsewhere meanwhile are kept.
        var saved = AppOptions.Load(_root);
        saved.Categories = options.Categories;
        saved.Save(_root);

        PhaseChanged?.Invoke("Comparing prices");
        // An EPOS row counts as not found when no in-stock product has its code, whether CEX lists
        // it as out of stock or it was not scraped at all.
        var inStock = products.Where(p => p.Source.OutOfStock == 0).Select(p => p.Source.BoxId).ToHashSet();
        var notFound = inventory.Where(row => !inStock.Contains(row.Key))
            .Select(row => new NotFoundItem { WeBuyCode = row.Key, Item = row.Value })
            .ToList();
        // The previous prices live in the output folder, so pointing OutputDirectory elsewhere
        // starts the comparison afresh.
        var changes = CompareWithLastPrices(products, Path.Combine(reports.OutputDirectory, LastPricesFile), options.Pricing.ChangeThreshold);

        PhaseChanged?.Invoke("Writing the EPOS import CSV");
        var csvPath = reports.WriteEposCsv(products);
        var result = new RunResult
        {
            Products = products,
            Changes = changes,
            NewProducts = products.Where(p => p.IsNew).ToList(),
            NotFoundItems = notFound,
            UpdatedCategories = updatedCategories,
        };
        Log($"{result.Products.Count} products, {result.NewProducts.Count} new, {result.Changes.Count} price changes, " +
            $"{result.NotFoundItems.Count} EPOS rows not in stock, {result.UpdatedCategories.Count} categories updated.");
        Log("EPOS import written to " + Path.GetFileName(csvPath));
        return result;
    }

    /// <summary>The EPOS export keyed by CEX product code; rows without one ("NULLSTRING") are skipped.</summary>
    private Dictionary<string, InventoryItem> ReadEposCsv(PathsOptions paths)
    {
        var items = new Dictionary<string, InventoryItem>();
        // An empty setting and a missing file both give an empty inventory, not an error.
        var path = string.IsNullOrEmpty(paths.EposCsvFile) ? null : paths.GetAbsolute(_root, paths.EposCsvFile);
        if (path is null || !File.Exists(path))
        {
            Log("No EPOS CSV found; every product counts as new.");
            return items;
        }

        using var reader = new StreamReader(path);
        using var csv = new CsvReader(reader, new CsvConfiguration(CultureInfo.InvariantCulture) { HasHeaderRecord = false });
        foreach (var row in csv.GetRecords<EposCsvModel>())
        {
            if (row.WeBuyProdCode == "NULLSTRING")
                continue;
            // A repeated code keeps its last row. A Sell that is not an invariant-culture number
            // makes decimal.Parse throw, which fails the run.
            items[row.WeBuyProdCode] = new InventoryItem
            {
                Code = row.PartNumber,
                Name = row.ProductDesc,
                Platform = row.Platform,
                SellPrice = decimal.Parse(row.Sell, CultureInfo.InvariantCulture),
            };
        }
        Log($"Read {items.Count} EPOS rows from {Path.GetFileName(path)}.");
        return items;
    }

    /// <summary>
    /// Products whose CEX sell price moved by more than the threshold (a fraction of the previous
    /// price) since the last run; then records this run's prices for the next one.
    /// </summary>
    private static List<PriceChange> CompareWithLastPrices(List<PricedProduct> products, string path, decimal threshold)
    {
        // With no file yet, nothing counts as changed. The file is then rewritten with only this
        // run's boxes, dropping any that were not scraped.
        var previous = File.Exists(path)
            ? JsonSerializer.Deserialize<Dictionary<string, decimal>>(File.ReadAllText(path)) ?? new()
            : new Dictionary<string, decimal>();
        var changes = new List<PriceChange>();
        var current = new Dictionary<string, decimal>();
        foreach (var product in products.Select(p => p.Source))
        {
            // The move must exceed oldPrice times threshold. At 0.05 and an old price of 20, a new
            // price of 21 is no change (1 is not above 1), but 21.01 is. An old price of 0 makes
            // any move a change.
            if (previous.TryGetValue(product.BoxId, out var oldPrice) && Math.Abs(product.SellPrice - oldPrice) > oldPrice * threshold)
                changes.Add(new PriceChange { Product = product, OldPrice = oldPrice, NewPrice = product.SellPrice });
            // A box scraped in two categories keeps its last price here but can be reported as
            // changed twice.
            current[product.BoxId] = product.SellPrice;
        }
        File.WriteAllText(path, JsonSerializer.Serialize(current));
        return changes;
    }

    private void Log(string message) => LogMessage?.Invoke(message);
}
