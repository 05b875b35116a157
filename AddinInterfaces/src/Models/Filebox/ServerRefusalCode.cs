using Talvezo.DotNet.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Text.RegularExpressions;

namespace AddinInterfaces.Models.Filebox
{
    public static class ServerRefusalCode
    {
        /// <summary>
        /// A code is 1 to 64 characters: a lowercase letter, then lowercase letters, digits or
        /// underscores. \A and \z also reject a trailing newline.
        /// </summary>
        private static readonly Regex Token =
            new Regex("\\A[a-z][a-z0-9_]{0,63}\\z", RegexOptions.CultureInvariant);

        public static string From(Talvezo.DotNet.Utils.MultiParamResultHttp result)
        {
            // Null results and statuses below 400 give no code.
            return result != null && (int)result.HttpCode >= 400 ? FromBody(result.ErrorMsgHttp) : null;
        }

        public static string FromBody(string body)
        {
            string trimmed = body?.Trim();
            // Bodies that are not JSON objects are turned away before parsing, so plain-text
            // errors give null without an exception.
            if (string.IsNullOrEmpty(trimmed) || trimmed[0] != '{')
            {
                return null;
            }

            try
            {
                JToken token = JObject.Parse(trimmed)["code"];
                // A missing "code", or a non-string one such as a number, gives null.
                return token is { Type: JTokenType.String } && Token.IsMatch((string)token)
                    ? (string)token
                    : null;
            }
            catch (JsonException)
            {
                return null;
            }
        }
    }
}
