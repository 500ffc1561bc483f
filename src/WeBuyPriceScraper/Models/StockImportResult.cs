namespace WeBuyPriceScraper.Models;

/// <summary>An entry from a sales/stock-intake barcode list: the barcode and how many were scanned from that list.</summary>
public sealed class StockImportRecord
{
    public string Barcode { get; set; } = string.Empty;
    /// <summary>
    /// Defaults to 1, so an entry created without an explicit quantity counts as one scan.
    /// </summary>
    public int Quantity { get; set; } = 1;
}

/// <summary>
/// One unmatched barcode from an import file, kept alongside the quantity scanned from its source list so a
/// manually resolved match can still add that quantity to the Init Stock report.
/// </summary>
public sealed class StockImportUnmatched
{
    public string Barcode { get; set; } = string.Empty;
    /// <summary>
    /// No default here, unlike StockImportRecord, so an entry created without setting Quantity
    /// carries zero.
    /// </summary>
    public int Quantity { get; set; }
}

/// <summary>Result of cross-referencing a barcode list against what scrapes have recorded as IN STOCK.</summary>
public sealed class StockImportResult
{
    /// <summary>Number of barcodes read from the file.</summary>
    public int TotalScanned { get; init; }

    /// <summary>
    /// Derived from the collections on each read, so these counts always agree with Matched and
    /// Unmatched.
    /// </summary>
    public int MatchedCount => Matched.Count;
    public int UnmatchedCount => Unmatched.Count;

    /// <summary>Imported barcodes found in the loaded results.</summary>
    public IReadOnlyCollection<StockImportMatch> Matched { get; init; } = Array.Empty<StockImportMatch>();

    /// <summary>Imported barcodes not found in the loaded results, each with the quantity scanned from its source
    /// list — so a manually resolved match can still add that quantity to the Init Stock report.</summary>
    public IReadOnlyCollection<StockImportUnmatched> Unmatched { get; init; } = Array.Empty<StockImportUnmatched>();
}
