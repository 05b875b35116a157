/*
 * Parses a server error body into a message and a numeric code. It returns null instead of
 * throwing when the text is blank, is not JSON, or fails to deserialize.
 */
using System.Net;
using System.Runtime.Serialization;
using Talvezo.DotNet.Utils.Extensions;
using Talvezo.DotNet.Utils.Json;

namespace SyncInterfaces.Models
{
    [DataContract]
    public class ServerError
    {
        [DataMember(Name = "message")]
        public string Message { get; set; }

        [DataMember(Name = "code")]
        public int Code { get; set; }

        public static ServerError TryLoadFromJson(string json)
        {
            if (StringUtils.IsNullOrWhiteSpace(json) || !json.IsValidJson()) return null;

            try
            {
                // HTML entities are decoded only here, after the JSON check has already run on the
                // raw text.
                return JsonUtils.Deserialize<ServerError>(WebUtility.HtmlDecode(json));
            }
            catch
            {

            }

            return null;
        }
    }
}
