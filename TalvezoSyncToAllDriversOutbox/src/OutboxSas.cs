using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace Talvezo.SyncToAll.Drivers.Outbox
{
    // The metadata-outbox SAS: a container SAS handed over as the data source's `outbox_sas`.
    // Validated on read and masked in everything we emit.
    internal sealed class OutboxSas
    {
        private const string Invalid = "outbox_sas must be a container SAS URL "
            + "(https://<account>.blob.core.windows.net/<container>?...) "
            + "with an expiry and create + write permissions only (sp=cw)";

        /// <summary>
        /// Storage account names are 3 to 24 lowercase letters or digits, so any other host,
        /// including a custom domain, is refused.
        /// </summary>
        private static readonly Regex BlobHost = new Regex(@"\A[a-z0-9]{3,24}\.blob\.core\.windows\.net\z",
            RegexOptions.CultureInvariant);
        /// <summary>
        /// A container name is 3 to 63 lowercase letters, digits or hyphens, starting and ending
        /// with a letter or digit; a single trailing slash is allowed, while a blob path beyond it
        /// is refused.
        /// </summary>
        private static readonly Regex ContainerPath = new Regex(@"\A/[a-z0-9](?:[a-z0-9-]{1,61}[a-z0-9])?/?\z",
            RegexOptions.CultureInvariant);
        /// <summary>
        /// Expiry spellings accepted in `se`, from a bare date up to seven fractional digits; each
        /// is read as UTC.
        /// </summary>
        private static readonly string[] ExpiryFormats = new string[]
        {
            "yyyy-MM-dd", "yyyy-MM-dd'T'HH:mm'Z'", "yyyy-MM-dd'T'HH:mm:ss'Z'", "yyyy-MM-dd'T'HH:mm:ss.FFFFFFF'Z'"
        };

        private OutboxSas(string containerUrl, string query, string expiryText,
            DateTime? expiry, IReadOnlyList<string> secrets)
        {
            ContainerUrl = containerUrl;
            Query = query;
            ExpiryText = expiryText;
            Expiry = expiry;
            Secrets = secrets;
        }

        // scheme://account.blob.core.windows.net/container (no trailing slash) and the SAS query string.
        public string ContainerUrl { get; private set; }
        public string Query { get; private set; }
        public string ExpiryText { get; private set; }
        public DateTime? Expiry { get; private set; }
        public bool IsPerRun { get; private set; }
        public IReadOnlyList<string> Secrets { get; private set; }

        // Reads and validates `outbox_sas` from the data source config; throws OutboxConfigException on
        // anything that is not a container SAS with an expiry and exactly create + write permissions.
        // `outbox_sas_per_run` (a boolean) says whether the platform issues a fresh SAS for each run:
        // the near-expiry warning is skipped for such a SAS.
        public static OutboxSas Read(JObject config, string source = "SAP data source")
        {
            if (config == null) throw new ArgumentNullException("config");
            JToken value = config["outbox_sas"];
            if (value == null || value.Type == JTokenType.Null
                    || (value.Type == JTokenType.String && String.IsNullOrWhiteSpace((string)value)))
                throw new OutboxConfigException(source + ": outbox_sas is missing");
            if (value.Type != JTokenType.String)
                throw new OutboxConfigException(source + ": outbox_sas must be a string");
            OutboxSas sas = Parse(((string)value).Trim());
            if (sas == null) throw new OutboxConfigException(source + ": " + Invalid);
            JToken perRun = config[PerRunKey];
            // Only a JSON boolean true counts; a string "true" or a number leaves the SAS treated
            // as long-lived, so the near-expiry warning still fires.
            sas.IsPerRun = perRun != null && perRun.Type == JTokenType.Boolean && (bool)config[PerRunKey];
            return sas;
        }

        public const string PerRunKey = "outbox_sas_per_run";

        private static OutboxSas Parse(string value)
        {
            Uri uri;
            if (!Uri.TryCreate(value, UriKind.Absolute, out uri)) return null;
            // An explicit port other than 443, or embedded credentials, would send the SAS
            // somewhere other than the plain blob endpoint.
            if (uri.Scheme != Uri.UriSchemeHttps || uri.UserInfo.Length > 0 || uri.Port != 443) return null;
            if (!BlobHost.IsMatch(uri.Host) || !ContainerPath.IsMatch(uri.AbsolutePath)) return null;
            // the raw query, without the fragment: it is the signature and must survive round tripping
            string query = value.Substring(value.IndexOf('?') + 1);
            int hash = query.IndexOf('#');
            if (hash >= 0) query = query.Substring(0, hash);
            // A URL with no query has no SAS at all; the check comes after the slicing because
            // IndexOf returning -1 would otherwise leave the whole URL as the "query".
            if (uri.Query.Length == 0) return null;
            Dictionary<string, string> fields = new Dictionary<string, string>(StringComparer.Ordinal);
            string Field(string key)
            {
                string found;
                return fields.TryGetValue(key, out found) ? found : "";
            }
            string encodedSig = "";
            foreach (string pair in query.Split(new char[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                string key = Decode(eq < 0 ? pair : pair.Substring(0, eq));
                string encodedValue = eq < 0 ? "" : pair.Substring(eq + 1);
                // A repeated field makes the meaning ambiguous, so the whole SAS is refused rather
                // than letting the first or last value win.
                if (fields.ContainsKey(key)) return null;
                fields[key] = Decode(encodedValue);
                if (key == "sig") encodedSig = encodedValue;
            }
            // Only a service SAS scoped to one container is accepted; `ss` or `srt` would mark an
            // account SAS.
            if (Field("sr") != "c" || fields.ContainsKey("ss") || fields.ContainsKey("srt")) return null;
            // Exactly "cw": no read, list or delete, and no other order of the same letters.
            if (Field("sig").Length == 0 || Field("sp") != "cw") return null;
            DateTime expiry;
            if (!DateTime.TryParseExact(Field("se"), ExpiryFormats, CultureInfo.InvariantCulture,
                    DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out expiry)) return null;

            string container = uri.GetLeftPart(UriPartial.Path).TrimEnd('/');
            string parsedExpiry = expiry.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);
            // every spelling under which the signature could reach an exception or a log
            List<string> secrets = new List<string> { query, encodedSig, Field("sig") };
            return new OutboxSas(container, query, parsedExpiry, expiry, secrets);
        }

        // percent-decode and treat '+' as a space
        private static string Decode(string text)
        {
            return Uri.UnescapeDataString(text.Replace('+', ' '));
        }
    }
}
