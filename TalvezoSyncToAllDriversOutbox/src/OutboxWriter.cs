/*
 * Writes a run's outbox files to the container through IBlobFiles. It writes either request.json
 * with its MAC, or error.json followed by the latest/ pointer that names the run. Each MAC comes
 * from OutboxMac, keyed with SigningKey. Every upload goes through Put, which logs a Diagnostic
 * line on success, or an Error line with the masked cause before rethrowing. Masking covers every
 * stored spelling of the SAS and the signing key, and log lines go to an optional diagnostics sink
 * whose failures are ignored.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Talvezo.SyncToAll.Drivers.Outbox
{
    internal interface IBlobFiles
    {
        void Put(string name, Stream content);
    }

    internal sealed class OutboxWriter
    {
        // error.json's message is cut to this many characters.
        internal const int MaxErrorMessage = 4000;

        private readonly OutboxSas _sas;
        private readonly IBlobFiles _files;
        private readonly Func<DateTime> _utcNow;
        private readonly IDriverDiagnostics _diagnostics;
        /// <summary>
        /// Sorted longest first so that a whole query is replaced before a shorter secret found
        /// inside it.
        /// </summary>
        private readonly string[] _secrets;

        public OutboxWriter(OutboxSas sas, string signingKey, IBlobFiles files, Func<DateTime> utcNow,
            IDriverDiagnostics diagnostics, DriverProxySettings proxy)
        {
            if (sas == null) throw new ArgumentNullException("sas");
            if (signingKey == null) throw new ArgumentNullException("signingKey");
            _sas = sas;
            SigningKey = signingKey;
            // Tests can inject a clock. The expiry checks in LogEndpoint use it.
            _utcNow = utcNow ?? delegate { return DateTime.UtcNow; };
            _diagnostics = diagnostics;
            // The default uploader receives Log, so its retry warnings reach the same diagnostics
            // sink.
            _files = files ?? new HttpBlobFiles(sas.ContainerUrl, sas.Query, DriverProxySettings.Resolve(proxy), Log);
            // every spelling of the secrets, longest first
            _secrets = sas.Secrets.Concat(new string[] { signingKey }).Where(delegate(string s) { return !String.IsNullOrEmpty(s); })
                .OrderByDescending(delegate(string s) { return s.Length; }).ToArray();
        }

        public string SigningKey { get; private set; }

        public DateTime UtcNow() { return _utcNow(); }

        // request.json: the request with its MAC over the canonical text.
        public void WriteRequest(OutboxRequest request, string canonical)
        {
            // The MAC is computed over canonical, not over Body, so the two must describe the same
            // request.
            JObject file = new JObject
            {
                { "run", request.Run }, { "data_query_id", request.DataQueryId }, { "from", request.From },
                { "to", request.To }, { "body", request.Body },
                { "mac", OutboxMac.RequestMac(SigningKey, request.Run, request.DataQueryId, request.From, request.To, canonical) }
            };
            // The endpoint and expiry are logged before the request upload only.
            LogEndpoint();
            // A run "abc12345" gives the blob name "abc12345/request.json".
            Put(RunPath(request.Run, "request.json"), Utf8.GetBytes(file.ToString(Formatting.None)));
        }

        public void WriteError(OutboxRequest request, string message)
        {
            // Masking happens before truncation, so a secret is never cut in half and left partly
            // visible. A 5000-character message keeps its first 4000.
            message = Mask(message ?? "");
            if (message.Length > MaxErrorMessage) message = message.Substring(0, MaxErrorMessage);
            // The body is plain text: the hex MAC, a space, then the message.
            Put(RunPath(request.Run, "error.json"), Utf8.GetBytes(OutboxMac.Error(SigningKey, request.Run, message)));
            // The pointer is written after error.json, so it names a run whose error file is
            // already uploaded.
            WritePointer(request);
        }

        // latest/{data_query_id}_{from}_{to}.json: {"run": ..., "mac": ...}
        public void WritePointer(OutboxRequest request)
        {
            // Data query 7 gives "latest/7_{from}_{to}.json". Each request range has one fixed
            // name that later runs overwrite.
            string name = String.Format(CultureInfo.InvariantCulture, "latest/{0}_{1}_{2}.json",
                request.DataQueryId, request.From, request.To);
            JObject pointer = new JObject
            {
                { "run", request.Run },
                { "mac", OutboxMac.PointerMac(SigningKey, request.DataQueryId, request.From, request.To, request.Run) }
            };
            Put(name, Utf8.GetBytes(pointer.ToString(Formatting.None)));
        }

        public void Put(string name, byte[] content)
        {
            // A read-only seekable stream over the array lets HttpBlobFiles know the length up
            // front.
            using (MemoryStream stream = new MemoryStream(content, false))
                Put(name, stream, delegate { return content.Length; });
        }

        /// <summary>
        /// sent is a callback so that a caller passing a stream can report the bytes consumed. It
        /// is evaluated after the upload, on both paths.
        /// </summary>
        public void Put(string name, Stream content, Func<long> sent)
        {
            try
            {
                _files.Put(name, content);
            }
            catch (Exception ex)
            {
                // log the masked cause, then let the failure through
                Log(DriverLogLevel.Error, String.Format(CultureInfo.InvariantCulture,
                    "outbox upload of {0} ({1} bytes) failed: {2}", name, sent(), Describe(ex)));
                // A bare throw keeps the original exception and its stack.
                throw;
            }
            Log(DriverLogLevel.Diagnostic, String.Format(CultureInfo.InvariantCulture,
                "wrote {0} ({1} bytes)", name, sent()));
        }

        // Best effort: a failing diagnostics sink is ignored.
        public void Log(DriverLogLevel level, string message)
        {
            // Swallowing here keeps a failing sink from aborting an upload, or from replacing the
            // exception being rethrown in Put.
            try { if (_diagnostics != null) _diagnostics.Log(level, message); }
            catch (Exception) { }
        }

        public static string RunPath(string run, string name)
        {
            return run + "/" + name;
        }

        // The container URL and the expiry. An expired SAS is reported as an error: uploads will fail.
        // Near expiry is warned about unless the platform issues a fresh SAS for each run
        // (`outbox_sas_per_run`).
        private void LogEndpoint()
        {
            DateTime? expiry = _sas.Expiry;
            DateTime now = _utcNow();
            Log(DriverLogLevel.Diagnostic, "outbox " + _sas.ContainerUrl + " (write-only SAS, expires " + _sas.ExpiryText + ")");
            // For example, with the default 14-day window a SAS expiring in 10 days gets a
            // warning. A per-run SAS gets none, and one already past expiry gets an error.
            if (expiry.HasValue && expiry.Value <= now)
                Log(DriverLogLevel.Error, _sas.IsPerRun
                    ? "the outbox SAS the platform issued for this run expired on " + _sas.ExpiryText
                        + ": Azure will refuse its uploads; the next run gets a new one"
                    : "the outbox SAS expired on " + _sas.ExpiryText
                        + ": Azure will refuse every upload until the data source's outbox_sas is replaced");
            else if (expiry.HasValue && expiry.Value - now <= ExpiryWarning && !_sas.IsPerRun)
                Log(DriverLogLevel.Warning, "the outbox SAS expires on " + _sas.ExpiryText
                    + ": renew outbox_sas before then");
        }

        private string Describe(Exception ex)
        {
            // masked: a transport exception's message can hold the signed URL
            return Mask(ex is BlobPutException ? ex.Message : ex.GetType().Name + ": " + ex.Message);
        }

        public string Mask(string text)
        {
            // null becomes "", and each secret in turn is replaced by "***".
            return _secrets.Aggregate(text ?? "", delegate(string current, string secret) { return current.Replace(secret, "***"); });
        }

        /// <summary>
        /// The warning window is measured from UtcNow up to the SAS expiry.
        /// </summary>
        private static readonly TimeSpan ExpiryWarning = TimeSpan.FromDays(14);
        private static readonly UTF8Encoding Utf8 = new UTF8Encoding(false);
    }
}
