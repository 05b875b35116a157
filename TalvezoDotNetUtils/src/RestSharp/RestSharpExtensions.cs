/*
 * Extension methods that judge RestSharp responses as successful, describe their errors and read
 * headers.
 */
using System.Linq;
using System.Net;
using Talvezo.DotNet.Utils.Extensions;
using RestSharp;

namespace Talvezo.DotNet.Utils.RestSharp
{
    public static class RestSharpExtensions
    {
        public static bool IsSuccessStatusCode(this HttpStatusCode responseCode)
        {
            int iStatusCode = (int) responseCode;
            // Codes 200 through 399 count as success, so a redirect such as 302 passes while 404
            // fails.
            return ((iStatusCode >= 200) && (iStatusCode < 400));
        }

        public static bool IsSuccessful(this IRestResponse response)
        {
            // The transport must also have completed; a timeout or network error leaves
            // ResponseStatus other than Completed.
            return response.StatusCode.IsSuccessStatusCode() && response.ResponseStatus == ResponseStatus.Completed;
        }

        public static bool HttpIsNonEmptySuccess(this IRestResponse response)
        {
            return response.IsSuccessful() && !string.IsNullOrEmpty(response.Content);
        }

        public static string GetFullError(this IRestResponse response)
        {
            if (response == null)
            {
                return "";
            }
            
            // The status prints by enum name, e.g. "(code=NotFound error=...)", with the error
            // message passed through CutStringAndTrimIfNeeded with 255.
            return $"(code={response.StatusCode} error={response.ErrorMessage.CutStringAndTrimIfNeeded(255)})";
        }
        
        public static object GetHeaderValue(this IRestResponse response, string headerName)
        {
            if (response == null)
            {
                return null;
            }
            
            // Header names are compared case-sensitively; the first match wins, and null comes
            // back when none matches.
            return response.Headers.Where(x => x.Name == headerName).Select(x => x.Value).FirstOrDefault();
        }
    }
}
