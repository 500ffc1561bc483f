/*
 * Turns status 1 into "New", 2 into "Pre-Owned", anything else "Unknown".
 */
namespace WeBuyPriceScraper.Models;

public static class ConditionLabel
{
    public static string FromStatus(int status) => status switch
    {
        1 => "New",
        2 => "Pre-Owned",
        _ => "Unknown",
    };
}
