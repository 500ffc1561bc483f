namespace WeBuyPriceScraper.Models;

/// <summary>A product whose CEX sell price moved since the previous run.</summary>
public sealed class PriceChange
{
    public CexProduct Product { get; init; } = new();
    public decimal OldPrice { get; init; }
    public decimal NewPrice { get; init; }
}
