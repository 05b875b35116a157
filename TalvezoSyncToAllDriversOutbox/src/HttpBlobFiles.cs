/*
 * Uploads a named blob from a stream into the container the SAS points at, and throws
 * BlobPutException once it gives up. Put picks the upload shape: a single PUT for a small blob, or
 * staged blocks committed by a block list for a large one. Every request goes through Send, which
 * retries transient failures on the backoff schedule. Send calls SendOnce for each attempt, and
 * SendOnce turns the HTTP outcome into an error string plus an optional status. Before an error is
 * logged or thrown, Mask removes the SAS query and its signature from it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace Talvezo.SyncToAll.Drivers.Outbox
{
    /// <summary>
    /// Status holds the HTTP status of the refused request. It is null when no response arrived, or
    /// when the blob exceeds the block limit.
    /// </summary>
    public sealed class BlobPutException : IOException
    {
        public BlobPutException(string message, int? status) : base(message) { Status = status; }
        public int? Status { get; private set; }
    }

    // Uploads against the container SAS: a single PUT for a small blob, staged blocks and a block list for a
    // large one, with the given proxy and bounded retry. 403 is never retried and names the cause.
    internal sealed class HttpBlobFiles : IBlobFiles
    {
        /// <summary>
        /// Sent as the x-ms-version header on every request.
        /// </summary>
        private const string ApiVersion = "2021-12-02";
        internal const int DefaultBlockSize = 4 * 1024 * 1024;
        /// <summary>
        /// With the default block size, the largest upload is 4 MiB × 50000 = 209,715,200,000
        /// bytes. The constructor refuses any maxBlocks above this.
        /// </summary>
        internal const int AzureMaxBlocks = 50000;
        private const string ContentType = "application/json";
        private static readonly UTF8Encoding Utf8 = new UTF8Encoding(false);

        private readonly string _containerUrl;
        private readonly string _query;
        private readonly IWebProxy _proxy;
        private readonly Action<DriverLogLevel, string> _log;
        private readonly TimeSpan _timeout;
        /// <summary>
        /// Holds one entry per retry. The default allows up to four attempts, sleeping 2, 10 and 30
        /// s between them. An empty array allows a single attempt.
        /// </summary>
        private readonly TimeSpan[] _backoff;
        private readonly int _blockSize;
        private readonly int _maxBlocks;

        // Transient only: timeouts, throttling (429) and the server side.
        private static bool Retryable(int status)
        {
            // Any other answered status, such as 403 or 404, ends the upload on the first failure.
            return status == 408 || status == 429 || (status >= 500 && status <= 599);
        }

        static HttpBlobFiles()
        {
            SecurityProtocolType wanted = ServicePointManager.SecurityProtocol;
            // Adds TLS 1.2 to the process-wide setting when it is missing. A value of 0 (system
            // default) is left alone, so the operating system keeps choosing.
            if (wanted != 0 && (wanted & SecurityProtocolType.Tls12) == 0)
                ServicePointManager.SecurityProtocol = wanted | SecurityProtocolType.Tls12;
        }

        public HttpBlobFiles(string containerUrl, string query, IWebProxy proxy, Action<DriverLogLevel, string> log,
            TimeSpan? timeout = null, TimeSpan[] backoff = null, int blockSize = DefaultBlockSize, int maxBlocks = AzureMaxBlocks)
        {
            if (containerUrl == null) throw new ArgumentNullException("containerUrl");
            if (query == null) throw new ArgumentNullException("query");
            if (blockSize <= 0) throw new ArgumentOutOfRangeException("blockSize");
            if (maxBlocks <= 0 || maxBlocks > AzureMaxBlocks) throw new ArgumentOutOfRangeException("maxBlocks");
            _containerUrl = containerUrl;
            _query = query;
            _proxy = proxy;
            _log = log;
            // One value bounds both the wait for a response and each stream read or write in
            // SendOnce.
            _timeout = timeout ?? TimeSpan.FromMinutes(5);
            _backoff = backoff ?? new TimeSpan[] { TimeSpan.FromSeconds(2), TimeSpan.FromSeconds(10), TimeSpan.FromSeconds(30) };
            _blockSize = blockSize;
            _maxBlocks = maxBlocks;
        }

        public void Put(string name, Stream content)
        {
            if (content == null) throw new ArgumentNullException("content");
            // Each segment is escaped on its own so that '/' stays a path separator. For example,
            // "latest/a b.json" becomes ".../latest/a%20b.json".
            string blob = _containerUrl + "/" + String.Join("/", name.Split(new char[] { '/' })
                .Select(delegate(string segment) { return Uri.EscapeDataString(segment); }).ToArray());
            // An unseekable stream has no known length, so long.MaxValue forces the block path.
            // Math.Max keeps a position past the end from giving a negative size.
            long remaining = content.CanSeek ? Math.Max(0, content.Length - content.Position) : long.MaxValue;

            // With 4 MiB blocks, a seekable 1000-byte stream is sent as one PUT of 1000 bytes. A
            // stream of exactly 4 MiB takes the block path and becomes one block plus a block
            // list.
            if (remaining < _blockSize)
            {
                byte[] whole = new byte[remaining];
                int read = Fill(content, whole);
                Send(name, blob + "?" + _query, whole, read, Typed(), ContentType);
                return;
            }

            byte[] first = new byte[_blockSize];
            int firstRead = Fill(content, first);
            // Only an unseekable stream that ends inside the first block gets here, including an
            // empty one, which is sent as a PUT of firstRead bytes.
            if (firstRead < first.Length)
            {
                Send(name, blob + "?" + _query, first, firstRead, Typed(), ContentType);
                return;
            }

            // The one buffer is refilled for each block. This works because Send has written it
            // out before returning.
            List<string> blocks = new List<string>();
            int count = firstRead;
            while (count > 0)
            {
                // The check runs before staging, so exactly _maxBlocks full blocks still fit. On
                // the throw no block list is sent, so nothing is committed.
                if (blocks.Count == _maxBlocks)
                    throw new BlobPutException(String.Format(CultureInfo.InvariantCulture,
                        "{0} is larger than {1} blocks of {2} bytes", name, _maxBlocks, _blockSize), null);
                // Each id is the Base64 of a six-digit index ("000000", "000001", ...). Every id
                // in the blob therefore has the same length, and 50000 blocks never need more
                // digits.
                string id = Convert.ToBase64String(Encoding.ASCII.GetBytes(
                    blocks.Count.ToString("D6", CultureInfo.InvariantCulture)));
                Send(name + " block " + blocks.Count, blob + "?comp=block&blockid=" + Uri.EscapeDataString(id) + "&" + _query,
                    first, count, null, null);
                blocks.Add(id);
                // A stream that is an exact multiple of the block size ends when this Fill returns
                // 0, so no empty block is staged. For example, 8 MiB with 4 MiB blocks stages two
                // blocks.
                count = Fill(content, first);
            }
            // Latest commits the staged blocks in list order. The blob's content type goes in
            // x-ms-blob-content-type because the body of this request is the XML list.
            byte[] list = Utf8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?><BlockList>"
                + String.Concat(blocks.Select(delegate(string id) { return "<Latest>" + id + "</Latest>"; })) + "</BlockList>");
            Send(name + " block list", blob + "?comp=blocklist&" + _query, list, list.Length,
                new Dictionary<string, string> { { "x-ms-blob-content-type", ContentType } }, "application/xml");
        }

        // One Read may return fewer bytes than asked; the HTTP body is written from a full buffer so Azure
        // sees the length declared in Content-Length.
        private static int Fill(Stream content, byte[] buffer)
        {
            int total = 0;
            while (total < buffer.Length)
            {
                int read = content.Read(buffer, total, buffer.Length - total);
                if (read == 0) break;
                total += read;
            }
            // Returns less than the buffer's length only when the stream has ended.
            return total;
        }

        private static Dictionary<string, string> Typed()
        {
            // A new dictionary is built on each call, so callers never share one.
            return new Dictionary<string, string> { { "x-ms-blob-type", "BlockBlob" } };
        }

        // `what` names the upload in logs; `url` carries the container SAS and `body[0..count)` is the content.
        private void Send(string what, string url, byte[] body, int count,
            IDictionary<string, string> headers, string contentType)
        {
            int attempt = 0;
            for (;;)
            {
                int? status;
                string error = SendOnce(url, body, count, headers, contentType, out status);
                if (error == null) return;
                // The error is masked before both the log line and the exception, since a
                // transport message can contain the signed URL.
                error = Mask(error);
                // attempt counts the retries already made, so with three backoff entries the
                // fourth failure throws. A failure with no status, such as a timeout or a dropped
                // connection, is retried like a transient one.
                if (attempt >= _backoff.Length || (status.HasValue && !Retryable(status.Value)))
                    throw new BlobPutException(error, status);
                if (_log != null)
                    _log(DriverLogLevel.Warning, String.Format(CultureInfo.InvariantCulture,
                        "outbox upload of {0}: {1}; retry {2} of {3} in {4:0} s",
                        what, error, attempt + 1, _backoff.Length, _backoff[attempt].TotalSeconds));
                // Blocks the calling thread for the whole backoff.
                Thread.Sleep(_backoff[attempt]);
                attempt++;
            }
        }

        private string Mask(string text)
        {
            // Collects the whole query, plus the sig value both as written in the URL and decoded.
            // They are applied longest first, so the full query is replaced before the signature
            // inside it.
            List<string> secrets = new List<string> { _query };
            foreach (string pair in _query.Split(new char[] { '&' }))
                if (pair.StartsWith("sig=", StringComparison.Ordinal))
                {
                    string encoded = pair.Substring(4);
                    secrets.Add(encoded);
                    secrets.Add(Uri.UnescapeDataString(encoded.Replace('+', ' ')));
                }
            // Empty strings are dropped because String.Replace throws on an empty old value.
            return secrets.Where(delegate(string s) { return s.Length > 0; })
                .OrderByDescending(delegate(string s) { return s.Length; })
                .Aggregate(text, delegate(string current, string secret) { return current.Replace(secret, "***"); });
        }

        // null = success; otherwise the reason, with `status` set when the service answered.
        private string SendOnce(string url, byte[] body, int count,
            IDictionary<string, string> headers, string contentType, out int? status)
        {
            status = null;
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "PUT";
            request.Proxy = _proxy;
            request.Timeout = request.ReadWriteTimeout = (int)_timeout.TotalMilliseconds;
            if (contentType != null) request.ContentType = contentType;
            // Streaming without buffering needs ContentLength before the body. It declares count,
            // not body.Length, because the buffer may be only partly filled.
            request.ContentLength = count;
            request.AllowWriteStreamBuffering = false;
            // This is set on the ServicePoint, which every request to the same host shares.
            request.ServicePoint.Expect100Continue = false;
            request.Headers["x-ms-version"] = ApiVersion;
            if (headers != null)
                foreach (KeyValuePair<string, string> header in headers) request.Headers[header.Key] = header.Value;
            try
            {
                using (Stream stream = request.GetRequestStream()) stream.Write(body, 0, count);
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    // GetResponse throws on error statuses, so reaching here means success.
                    status = (int)response.StatusCode;
                    return null;
                }
            }
            catch (WebException ex)
            {
                // A protocol error carries a response. Timeouts and connection failures do not,
                // which leaves status null.
                HttpWebResponse response = ex.Response as HttpWebResponse;
                if (response != null)
                    using (response)
                    {
                        int code = (int)response.StatusCode;
                        status = code;
                        // The service's own error code is appended, as in "HTTP 403
                        // AuthenticationFailed".
                        string code2 = response.Headers["x-ms-error-code"];
                        string reason = String.Format(CultureInfo.InvariantCulture, "HTTP {0}", code)
                            + (String.IsNullOrEmpty(code2) ? "" : " " + code2);
                        if (code == 403)
                            reason += " (the outbox SAS was refused: it expired or was revoked, "
                                + "or it does not grant create + write on its container)";
                        return reason;
                    }
                return String.Format(CultureInfo.InvariantCulture, "{0}: {1}", ex.Status, ex.Message);
            }
            catch (IOException ex)
            {
                // A failed write to the request stream can surface here. Exception types not
                // caught here escape Send without any retry.
                return ex.GetType().Name + ": " + ex.Message;
            }
        }
    }
}
