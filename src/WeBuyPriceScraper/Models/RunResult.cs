namespace WeBuyPriceScraper.Models;

public sealed class RunResult
{
    /// <summary>
    /// Every collection here defaults to an empty array, so a result built without a given list
    /// reads as empty, never null.
    /// </summary>
    public IReadOnlyCollection<PricedProduct> Products { get; init; } = Array.Empty<PricedProduct>();

    /// <summary>Products whose price relative to the previous scrape differs beyond the threshold.</summary>
    public IReadOnlyCollection<PriceChange> Changes { get; init; } = Array.Empty<PriceChange>();

    /// <summary>Scraped products not already in the loaded EPOS CSV — candidates for addition.</summary>
    public IReadOnlyCollection<PricedProduct> NewProducts { get; init; } = Array.Empty<PricedProduct>();

    /// <summary>Variants in the loaded EPOS CSV with no CEX stock right now.</summary>
    public IReadOnlyCollection<NotFoundItem> NotFoundItems { get; init; } = Array.Empty<NotFoundItem>();

    /// <summary>Category tree changes detected during this run (new categories, or existing ones that were empty until now).</summary>
    public IReadOnlyCollection<CategoryConfig> UpdatedCategories { get; init; } = Array.Empty<CategoryConfig>();
}
