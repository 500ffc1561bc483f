// Stand-in for the vendor's licence check, which is not part of this source. It always refuses:
// no key, setting or date lets it pass, so the main window closes the program once it has loaded.
using System.Threading.Tasks;

namespace WeBuyPriceScraper.Services;

public static class LicenseService
{
    public static Task<LicenseResult> ValidateAsync() =>
        Task.FromResult(new LicenseResult(false, "Licence check stand-in: the vendor's check is not part of this source, so every start is refused."));
}

public sealed record LicenseResult(bool IsValid, string? Message);
