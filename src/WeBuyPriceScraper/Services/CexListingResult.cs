/*
 * Wraps one category's products; an unset list is empty, not null.
 */
using WeBuyPriceScraper.Models;

namespace WeBuyPriceScraper.Services;

public sealed class CexListingResult
{
    public IReadOnlyList<CexProduct> Products { get; init; } = Array.Empty<CexProduct>();
}
