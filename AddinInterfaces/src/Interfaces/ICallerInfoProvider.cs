namespace AddinInterfaces.Interfaces;

/// <summary>
/// Identifies the workbook, sheet and cell that called a function. Results may come from a cache.
/// </summary>
public interface ICallerInfoProvider
{
    /// <summary>
    /// Safe checks that the necesarry conditions are met - only then  <see cref="CallerFileName"/> exists
    /// This call to excel interop is slow. The cache helps bypass when data already was recieved
    /// </summary>
    string TryGetCallingFileName();
    /// <summary>
    /// Returns the calling cell, read from Excel interop.
    /// </summary>
    string TryGetCallingCell();
    string TryGetCallingSheetName();
    /// <summary>
    /// The queryId overloads look up entries stored through AddFileToCache.
    /// </summary>
    string TryGetCallingFileName(string queryId);
    /// <summary>
    /// defaultValue is passed in so the caller supplies the fallback.
    /// </summary>
    object TryGetCachedValue(object defaultValue);
    /// <summary>
    /// Links a query id to a file path for later lookups by queryId.
    /// </summary>
    void AddFileToCache(string queryId, string filepath);
    string TryGetCallingCell(string queryId);
    /// <summary>
    /// Drops cached caller data. Call it when cached entries may no longer match the workbook.
    /// </summary>
    void ClearCache();
}
