using AddinInterfaces.Models;
using Talvezo.DotNet.Utils;
using Talvezo.DotNet.Utils.Extensions;
using Talvezo.DotNet.Utils.Json;
using Talvezo.DotNet.Utils.Logging;
using System;
using System.Net;
using System.Net.Http;

namespace WELRAREX.Syncers
{
    /// <summary>
    /// Repeats the upload every PollingIntervalInSeconds, up to TryCount times, while the server
    /// answers 409 with a cache key. Any other error stops the retries.
    /// </summary>
    public class DrDocumentSyncerWithRetry : DRDocumentSyncer
    {
        private readonly AddinLocalConfiguration _config;

        /// <summary>
        /// The last cache_key the server returned with a 409 response.
        /// It is sent with the next POST so the server can use it. Empty means none was received.
        /// </summary>
        public CacheKey LastCacheKey { get; private set; } = new CacheKey();

        public DrDocumentSyncerWithRetry(AddinLocalConfiguration config)
        {
            _config = config;
        }

        /// <summary>
        /// Defaults are 20 seconds and 60 tries, so a persistent 409 can keep retrying for about 20
        /// minutes.
        /// </summary>
        public int PollingIntervalInSeconds => _config?.ExportAsValuesApi?.PollingIntervalInSeconds ?? 20;
        public int TryCount => _config?.ExportAsValuesApi?.TryCount ?? 60;

        /// <summary>
        /// Overridden so the server-provided cache_key is always included in subsequent POST URLs.
        /// </summary>
        public override string UrlForUpload => this.AddCacheKeyIfNeeded(Url, this.LastCacheKey);

        protected override bool UploadFile()
        {
            LogHelper.Info("Uploading " + this.ExcelPhysicalSupply.OrigFileFullPath);
            LogHelper.Info($"{this.UrlForUpload} - {this.Method} with retry mechanism");

            var ended = false;
            var lastSuccess = false;
            LogHelper.Info($"{GetType().Name}.{nameof(UploadFile)} - Starting with {TryCount} retries, and {PollingIntervalInSeconds} seconds intervals");

            Retry.DoWithRetry(
                callMethod: () =>
                {
                    try
                    {
                        // Cancellation sets ended, so the retry callback stops the loop instead of
                        // waiting out the delay.
                        if (this.Cts.IsCancellationRequested)
                        {
                            ended = true;
                            lastSuccess = false;
                            return lastSuccess;
                        }

                        // UrlForUpload already incorporates the last server cache_key from any
                        // prior 409 response (computed via the AddCacheKeyIfNeeded helper).
                        using (var multiContent = PrepareDataContent())
                        {
                            lastSuccess = PostMultiParamGeneric(this.UrlForUpload, multiContent, ResultParser, Method, BytesResultParser, GetContentAsString);
                        }

                        // on a 409 the response holds the cache key, e.g.
                        // "{\"cache_key\": \"...\", \"timeout_seconds\": 60}",
                        // we must read cache key and redo request with cache_key

                        if (LastHttpStatusCode == HttpStatusCode.Conflict)
                        {
                            // cache was busy  - must call with cache_key and do it all over again.
                            this.UpdateCacheKey();
                        }

                    }
                    catch (Exception ex)
                    {
                        ex.LogExceptionError(GetType().Name + ".UploadFile");
                        ended = true;
                        lastSuccess = false;
                    }

                    return lastSuccess;
                },
                sleepPeriod: TimeSpan.FromSeconds(PollingIntervalInSeconds),
                tryCount: TryCount,
                retryCallback: idx =>
                {
                    // Status 0 (no HTTP response) and 409 keep retrying; any other failed status
                    // ends the loop right away.
                    if (ended)
                    {
                        return false;
                    }
                    else if (!lastSuccess
                        && this.LastHttpStatusCode != HttpStatusCode.Conflict
                        && this.LastHttpStatusCode != 0
                        )
                    {
                        LogHelper.Error($"{GetType().Name}.{nameof(UploadFile)} - Got Error = {this.LastHttpStatusCode} after {idx} tries");
                        return false;
                    }

                    return true;
                },
                onFinishedCallback: (tries) =>
                {
                    LogHelper.Info($"{GetType().Name}.{nameof(UploadFile)} - result = {this.LastHttpStatusCode}, num of tries = {tries}");
                }
            );
            // Returns the outcome of the last attempt only.
            return lastSuccess;
        }

        protected void UpdateCacheKey()
        {
            try
            {
                // last error is the message returned to syncer...
                var resMsg = this.LastError;

                if (this.LastCacheKey != null
                    && !resMsg.IsNullOrWhiteSpace()
                    && resMsg[0] == '{'
                    && resMsg.Contains("cache_key")
                    )
                {
                    var msgAsCacheKey = resMsg.Deserialize<CacheKey>();
                    if (msgAsCacheKey != null)
                    {
                        // Get the latest cache_key from server.
                        this.LastCacheKey.cache_key = msgAsCacheKey.cache_key;
                    }
                }
            }
            catch (Exception ex)
            {
                // A parse failure is logged and swallowed, so the next attempt reuses the previous
                // key.
                ex.LogExceptionError($"{GetType().Name}.{nameof(UpdateCacheKey)}");
            }
        }

        // Add or update the "cache_key" query parameter on the url when the server
        // provided a cache_key; otherwise the url is returned unchanged.
        protected string AddCacheKeyIfNeeded(string url, CacheKey serverCacheKey)
        {
            // A null or empty key, or an empty URL, leaves the URL untouched.
            if (string.IsNullOrEmpty(url) || string.IsNullOrEmpty(serverCacheKey?.cache_key))
            {
                return url;
            }

            return url.AddOrUpdateQueryString("cache_key", serverCacheKey.cache_key);
        }

    }
}
