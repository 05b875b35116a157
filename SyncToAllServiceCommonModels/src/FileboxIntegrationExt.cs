/*
 * Returns the integration's query text passed through HtmlDecode; throws if DataQuery or its
 * content is null.
 */
using Talvezo.DotNet.Utils.Extensions;

namespace SyncToAllServiceCommon.Models
{
    public static class FileboxIntegrationExt
    {
        public static string DecodedQuery(this FileboxIntegration integration)
        {
            return integration.DataQuery.DataQueryContent.Query.HtmlDecode();
        }
    }
}
