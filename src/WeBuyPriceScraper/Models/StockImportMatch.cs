namespace WeBuyPriceScraper.Models;

/// <summary>A scanned barcode found in the Gamebase stock, with the quantity scanned.</summary>
public sealed class StockImportMatch
{
    public string PartNo { get; set; } = string.Empty;
    public string Barcode { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public string Platform { get; set; } = string.Empty;
    public int Quantity { get; set; }
    public decimal SellPrice { get; set; }

    /// <summary>1 for New, 2 for Pre-Owned, as ConditionLabel reads it.</summary>
    public int Status { get; set; }
}
