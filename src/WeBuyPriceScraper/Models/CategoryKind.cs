namespace WeBuyPriceScraper.Models;

/// <summary>
/// Unknown is the last member, so a default-initialised CategoryKind is Game, not Unknown.
/// </summary>
public enum CategoryKind
{
    /// <summary>Video game categories.</summary>
    Game,

    /// <summary>Hardware categories.</summary>
    Hardware,

    /// <summary>Not yet detected from a scrape.</summary>
    Unknown,
}
