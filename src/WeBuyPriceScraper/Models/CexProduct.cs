namespace WeBuyPriceScraper.Models;

/// <summary>
/// One CEX "box" as the listing API sends it; the property names match its JSON fields.
/// </summary>
public sealed class CexProduct
{
    public string BoxId { get; set; } = string.Empty;
    public string BoxName { get; set; } = string.Empty;
    public int CategoryId { get; set; }
    public string CategoryFriendlyName { get; set; } = string.Empty;
    public decimal SellPrice { get; set; }
    public decimal CashPrice { get; set; }
    public decimal ExchangePrice { get; set; }

    /// <summary>0 when in stock, 1 when out of stock.</summary>
    public int OutOfStock { get; set; }
}
