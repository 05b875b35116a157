/*
 * Small HTTP helpers: one builds a UTF-8 multipart form field, the other classifies status codes
 * as worth retrying.
 */
using System.Net;
using System.Net.Http;
using System.Text;

namespace Talvezo.DotNet.Utils.RestSharp
{
    public static class RestUtils
    {
        public static StringContent AddContentDispositionParam(string value, string name)
        {
            return new StringContent(value, Encoding.UTF8)
            {
                Headers = {{"Content-Disposition", $"form-data; name=\"{name}\""}}
            };
        }

        /// <summary>
        /// Only 408, 429, 500 and 503 count as transient; any other code, 502 and 504 included,
        /// returns false.
        /// </summary>
        public static bool IsTransientError(int statusCode)
        {
            switch ((HttpStatusCode)statusCode)
            {
                case HttpStatusCode.ServiceUnavailable: // 503
                case HttpStatusCode.InternalServerError: // 500
                case (HttpStatusCode)429:	// 429 Too Many Requests
                case HttpStatusCode.RequestTimeout:	// 408
                    return true;
                default:
                    return false;
            }
        }
    }
}
