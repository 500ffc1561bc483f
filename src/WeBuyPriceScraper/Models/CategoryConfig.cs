namespace WeBuyPriceScraper.Models;

/// <summary>A CEX category to scrape, as kept in settings.json.</summary>
public sealed class CategoryConfig
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// Starts as Unknown, so a category added by hand is detected at its first scrape.
    /// </summary>
    public CategoryKind Kind { get; set; } = CategoryKind.Unknown;

    /// <summary>Products seen at the last scrape.</summary>
    public int ProductCount { get; set; }
}
