namespace WeBuyPriceScraper.Models;

/// <summary>
/// One scraped product paired with the shop's own sell, cash and voucher prices worked out from it.
/// </summary>
public sealed class PricedProduct
{
    /// <summary>
    /// Defaults to an empty product rather than null, so reading Source never needs a null check.
    /// </summary>
    public CexProduct Source { get; init; } = new();

    public decimal OurSellPrice { get; init; }
    public decimal OurCashPrice { get; init; }
    public decimal OurVoucherPrice { get; init; }

    /// <summary>True if this product wasn't already in the loaded EPOS CSV — a candidate for
    /// addition to the export.</summary>
    public bool IsNew { get; init; }

    /// <summary>The matching EPOS row, when one exists (a price update rather than a new item).</summary>
    public InventoryItem? Existing { get; init; }
}
