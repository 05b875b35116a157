namespace Talvezo.SyncToAll.Drivers
{
    using System;
    using System.Linq;
    using System.Net;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    /// <summary>Raised when the platform issues no outbox SAS.</summary>
    public sealed class PlatformOutboxException : Exception
    {
        public PlatformOutboxException(string message) : base(message) { }
    }


    public static class PlatformOutbox
    {
        public const string Key = "outbox_sas";

        /// Set only when the SAS comes from the platform.
        public const string PerRunKey = "outbox_sas_per_run";

        /// Outbox drivers.
        private static readonly string[] OutboxTypes = { "SAPOnPrem", "FilesOnPrem" };

        /// <summary>
        /// Case-sensitive: only these exact type names get a platform SAS.
        /// </summary>
        public static bool IsOutboxType(string type)
        {
            return OutboxTypes.Contains(type, StringComparer.Ordinal);
        }


        /// <summary>Completes a configuration: an outbox driver, no "outbox_sas" of its own -> its platform outbox, fetched per run through <paramref name="mint"/>: one call to the platform's outbox-SAS endpoint. Everything else comes back unchanged. <paramref name="dataQueryId"/> is the data query the run is about.</summary>
        /// <exception cref="PlatformOutboxException">The function returned no SAS.</exception>
        public static string WithOutboxSas(this string configJson, string type, int dataQueryId, Func<int, string> mint)
        {
            if (mint == null) { throw new ArgumentNullException(nameof(mint)); }
            if (!IsOutboxType(type)) { return configJson; }

            JObject config;
            try
            {
                // DateParseHandling.None keeps date-like strings as written, so reserializing does
                // not reformat them.
                config = JsonConvert.DeserializeObject<JToken>(configJson ?? "", new JsonSerializerSettings { DateParseHandling = DateParseHandling.None }) as JObject;
            }
            catch (JsonException)
            {
                return configJson;   // malformed configuration: the driver reports it
            }
            // A non-object document, or a configuration that already carries a non-blank SAS, is
            // returned exactly as given and the platform is never called.
            if (config == null || HasOwnSas(config)) { return configJson; }

            string sas = mint(dataQueryId);
            if (string.IsNullOrWhiteSpace(sas)) { throw new PlatformOutboxException("the platform returned no outbox SAS"); }

            config[Key] = sas;
            // Marks the SAS as platform-issued for this run; a configuration's own SAS never gets
            // this flag.
            config[PerRunKey] = true;
            // Reserialized compactly, so whitespace and formatting of the original are not kept
            // even for untouched keys.
            return config.ToString(Formatting.None);
        }

        private static bool HasOwnSas(JObject config)
        {
            var value = config[Key];
            // A blank string counts as no SAS; any non-string value such as a number or object
            // counts as the configuration's own.
            return value != null && value.Type != JTokenType.Null && (value.Type != JTokenType.String || ((string)value).Trim().Length > 0);
        }

        /// <summary>Reads the outbox-SAS endpoint's reply: every answer that carries no SAS becomes a PlatformOutboxException.</summary>
        public static string ReadReply(int statusCode, string content)
        {
            // 404 and 503 are checked first so they get their specific messages; every other
            // non-2xx code gets the generic one.
            if (statusCode == 404)
                throw new PlatformOutboxException("the platform answered HTTP 404 for this data query's outbox SAS: the server does not offer the endpoint yet, or it does not serve this data query to this host (the driver's feature flag is off for the organization, the filebox is another organization's, or the account is not the source's sync-service user)");
            if (statusCode == 503) throw new PlatformOutboxException("the platform outbox is unavailable in this environment (HTTP 503)");
            if (statusCode < 200 || statusCode > 299) throw new PlatformOutboxException("the platform did not issue an outbox SAS (HTTP " + statusCode + ")");

            try
            {
                if (!(JsonConvert.DeserializeObject<JToken>(content ?? "") is JObject json)) throw new PlatformOutboxException(TheReplyHoldsNoSas());
                var token = json[Key];
                if (token != null && token.Type == JTokenType.String && ((string)token).Trim().Length > 0)
                {
                    // HTML-decoded, back to a clean URL
                    return WebUtility.HtmlDecode((string)token);
                }
                // Fall through to the single exception below: catching it here would label a valid-JSON reply that holds no SAS as invalid JSON.
            }
            catch (JsonException)
            {
            }
            // Reached for a non-object reply, a missing or blank SAS, and malformed JSON alike,
            // all with one message.
            throw new PlatformOutboxException(TheReplyHoldsNoSas());
            string TheReplyHoldsNoSas() { return "the platform's outbox reply holds no SAS"; }

        }

    }

}
