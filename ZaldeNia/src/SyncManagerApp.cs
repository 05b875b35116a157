/*
 * Uses the base sync manager unchanged, except that the base delay for file retries is 25 seconds.
 */
using WELRAREX;
using Talvezo.DotNet.Utils;
using Talvezo.DotNet.Utils.IO;
using Talvezo.DotNet.WinUtils;
using RestSharp;
using SyncInterfaces.Models;
using SyncInterfaces.Urls;
using System.Collections.Concurrent;
using System.Net.Http;

namespace ZaldeNia
{
    public class SyncManagerApp : WELRAREX.SyncManagerBase
    {
        public override int FileRetryBaseDelaySeconds { get; protected set; } = 25;
    }
}
