namespace WeBuyPriceScraper.Models;

/// <summary>An EPOS row whose CEX product has no stock right now.</summary>
public sealed class NotFoundItem
{
    public string WeBuyCode { get; init; } = string.Empty;
    public InventoryItem Item { get; init; } = new();
}
