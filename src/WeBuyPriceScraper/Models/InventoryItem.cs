namespace WeBuyPriceScraper.Models;

/// <summary>One stock row of the shop's EPOS system.</summary>
public sealed class InventoryItem
{
    /// <summary>The EPOS part number.</summary>
    public string Code { get; init; } = string.Empty;
    public string Name { get; init; } = string.Empty;
    public string Platform { get; init; } = string.Empty;
    public decimal SellPrice { get; init; }
}
