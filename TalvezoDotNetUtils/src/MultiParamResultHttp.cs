/*
 * Extends MultiParamResult with the details of one HTTP exchange and derives answers from the
 * stored status code. UserErrorMessage prefers ErrorMsgHttp and falls back to the status code. The
 * checks for access, authentication and connectivity read HttpCode, and the authentication check
 * also searches Content for a fixed phrase.
 */
using System.Net;
using System.Text;
using Talvezo.DotNet.Utils.Extensions;

namespace Talvezo.DotNet.Utils
{
    /// <summary>
    /// see https://stackoverflow.com/a/48088816 against more annotations
    /// </summary>
    public class MultiParamResultHttp : MultiParamResult
    {
        public string Url { get; set; }
        public string Payload { get; set; }
        public string Content { get; set; }
        public HttpStatusCode HttpCode { get; set; }

        public string ErrorMsgHttp { get; set; }

        public string UserErrorMessage
        {
            get
            {

                var errMsg = new StringBuilder();
                if (!ErrorMsgHttp.IsNullOrWhiteSpace())
                {
                    // The text has its surrounding quotes removed and is passed through
                    // CutStringIfNeeded with 255.
                    errMsg.Append(ErrorMsgHttp?.RemoveSurroundingQuotes().CutStringIfNeeded(255));
                }
                if (errMsg.Length == 0)
                {
                    // With no usable error text, the status enum is appended by name, e.g.
                    // "NotFound", or as "0" when no code was ever set.
                    errMsg.Append(HttpCode);
                }
                return errMsg.ToString();
            }
        }

        public int NumOfTries { get; set; }

        internal const string AuthenticationMessage = "Authentication credentials were not provided";

        public bool IsForbidden()
        {
            return HttpCode == HttpStatusCode.Forbidden;
        }

        /// <summary>
        /// A 403 counts as authenticated unless its body contains the credentials phrase, ignoring
        /// case; a 401 never does, and every other code does. For example, a 403 with an empty body
        /// gives true, a 403 whose body holds the phrase gives false, and a 500 gives true.
        /// </summary>
        internal static bool CheckIsAuthenticated(HttpStatusCode statusCode, string content)
        {
            return statusCode switch
            {
                HttpStatusCode.Forbidden => //see https://stackoverflow.com/a/40762200
                                             //as a side-note, on AWS Application Cluesters, Forbidden result for malicous requests 
                                            (string.IsNullOrEmpty(content) ||
                            content.IndexOf(AuthenticationMessage, System.StringComparison.OrdinalIgnoreCase) < 0),
                _ => statusCode != HttpStatusCode.Unauthorized
            };
        }

        public bool IsAuthenticated()
        {
            return CheckIsAuthenticated(HttpCode, Content);
        }

 

        /// <summary>
        /// A code of 0, which a result has when no response code was stored, and a 502 or 504 count
        /// as no connection; every other code counts as connected.
        /// </summary>
        public bool HasInternetConnection()
        {
            return HttpCode != 0 &&
                HttpCode != HttpStatusCode.BadGateway &&
                HttpCode != HttpStatusCode.GatewayTimeout &&
                   HttpCode != HttpStatusCode.GatewayTimeout;

        }

        public static MultiParamResultHttp CreateSuccess()
        {
            return new MultiParamResultHttp() { Success = true, HttpCode = HttpStatusCode.OK };
        }

        /// <summary>
        /// Every argument is optional, so Create() gives a failure with HttpCode 0 and all strings
        /// null.
        /// </summary>
        public static MultiParamResultHttp Create(bool s = false, string msg = null, HttpStatusCode code = default(HttpStatusCode), string msgHttp = null, string url = null, string payload = null, string content = null)
        {
            return new MultiParamResultHttp()
            {
                Url = url,
                Payload = payload,
                Content = content,
                Success = s,
                Data = msg,
                HttpCode = code,
                ErrorMsgHttp = msgHttp
            };
        }

    }
}
