namespace WeBuyPriceScraper.Services;

/// <summary>
/// Implementations are async-disposable, so callers should dispose them with await using.
/// </summary>
public interface ICexClient : IAsyncDisposable
{
    /// <summary>Raised when the client has a message to report to the UI.</summary>
    event Action<string>? LogMessage;

    /// <summary>Fetch all products in a category.</summary>
    Task<CexListingResult> FetchCategoryAsync(int categoryId, CancellationToken ct = default);
}
