using System.Linq;
using System.Net;

namespace Talvezo.DotNet.Utils.Extensions
{
    public static class WebExceptionExtensions
    {
        /// <summary>
        /// True when the exception carries an HTTP response with one of the given status codes.
        /// </summary>
        public static bool IsResponseCode(this WebException ex, params HttpStatusCode[] codes)
        {
            return ex.Response is HttpWebResponse response && codes.Contains(response.StatusCode);
        }
    }
}
