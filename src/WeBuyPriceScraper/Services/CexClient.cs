/*
 * Fetches one category's boxes from the CEX listing, PageSize records at a time, each request
 * starting just after the records already read. It stops when a page comes back empty or the count
 * reaches the totalRecords of the latest page. Each page's progress is reported through
 * LogMessage. One HttpClient serves every request and is freed by DisposeAsync.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using WeBuyPriceScraper.Models;
using WeBuyPriceScraper.Options;

namespace WeBuyPriceScraper.Services;

/// <summary>Reads the CEX boxes listing, a page at a time.</summary>
public sealed class CexClient : ICexClient
{
    private static readonly JsonSerializerOptions JsonOptions = new() { PropertyNameCaseInsensitive = true };

    private readonly HttpClient _http = new();
    private readonly CexOptions _options;

    public CexClient(CexOptions options) => _options = options;

    public event Action<string>? LogMessage;

    public async Task<CexListingResult> FetchCategoryAsync(int categoryId, CancellationToken ct = default)
    {
        var products = new List<CexProduct>();
        var total = 0;
        do
        {
            // firstRecord counts from 1: with PageSize 50, the first request starts at 1 and the
            // second at 51.
            var url = $"{_options.BaseUrl.TrimEnd('/')}/boxes?categoryIds=[{categoryId}]&firstRecord={products.Count + 1}&count={_options.PageSize}";
            // A non-success status makes GetStringAsync throw HttpRequestException, which ends the
            // whole fetch.
            var page = JsonNode.Parse(await _http.GetStringAsync(url, ct));
            // An empty category comes back with "data": null.
            var data = page?["response"]?["data"];
            var boxes = data?["boxes"]?.Deserialize<List<CexProduct>>(JsonOptions);
            if (boxes is not { Count: > 0 })
                break;
            products.AddRange(boxes);
            total = data!["totalRecords"]!.GetValue<int>();
            LogMessage?.Invoke($"Category {categoryId}: {products.Count} of {total} products read.");
        }
        while (products.Count < total);
        return new CexListingResult { Products = products };
    }

    public ValueTask DisposeAsync()
    {
        _http.Dispose();
        return ValueTask.CompletedTask;
    }
}
