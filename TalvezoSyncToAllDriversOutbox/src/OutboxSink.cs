using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Talvezo.SyncToAll.Drivers.Outbox
{
    // The outbox of one run, over OutboxWriter: request.json at Begin, then the pages and files, and at the end
    // either the pointer and the manifest CSV (Complete) or error.json and the pointer (Fail). An outbox driver
    // hands it out as its IOutboxSinkFactory, from the run's connection config: `outbox_sas` and
    // `outbox_signing_key`.
    public sealed class OutboxSink : IOutboxFileSink
    {
        // Driver setting (DriverSettings.Get): the blob endpoint of the SAS's storage account, used instead of
        // https://<account>.blob.core.windows.net, e.g. an Azure Storage emulator's http://127.0.0.1:10000/devstoreaccount1.
        // Not set: the SAS's own endpoint.
        public const string BlobEndpointKey = "OutboxBlobEndpoint";

        public const string SigningKeyKey = "outbox_signing_key";

        private static readonly UTF8Encoding Utf8 = new UTF8Encoding(false);

        private readonly OutboxWriter _writer;
        private readonly Action<string> _uploadManifestCsv;
        // blob,bytes,mac for each page and file: HMAC( key, "{run}/{name}" LF content )
        private readonly StringBuilder _manifest = new StringBuilder("blob,bytes,mac\n");
        private OutboxRequest _request;
        private int _files;

        public OutboxSink(DriverRunContext context, Action<string> uploadManifestCsv)
        {
            if (context == null) throw new ArgumentNullException("context");
            string source = String.IsNullOrEmpty(context.DataQueryName) ? "outbox data source" : context.DataQueryName;
            JObject config;
            try
            {
                config = JsonConvert.DeserializeObject<JToken>(context.ConnectionConfigJson ?? "",
                    new JsonSerializerSettings { DateParseHandling = DateParseHandling.None }) as JObject;
            }
            catch (JsonException)
            {
                config = null;
            }
            if (config == null) throw new OutboxConfigException(source + ": the connection config is not a JSON object");

            OutboxSas sas = OutboxSas.Read(config, source);
            JToken key = config[SigningKeyKey];
            if (key == null || key.Type != JTokenType.String || !OutboxMac.IsSigningKey((string)key))
                throw new OutboxConfigException(source + ": " + SigningKeyKey + " must be at least 32 characters of A-Z a-z 0-9 _ -");

            string endpoint = DriverSettings.Get(BlobEndpointKey);
            IBlobFiles files = String.IsNullOrWhiteSpace(endpoint) ? null
                : new HttpBlobFiles(endpoint.Trim().TrimEnd('/') + new Uri(sas.ContainerUrl).AbsolutePath, sas.Query,
                    DriverProxySettings.Resolve(context.Proxy), Log);
            _writer = new OutboxWriter(sas, (string)key, files, null, context.Diagnostics, context.Proxy);
            _uploadManifestCsv = uploadManifestCsv;
        }

        public void Begin(OutboxRequest request)
        {
            if (request == null) throw new ArgumentNullException("request");
            _request = request;
            _writer.WriteRequest(request, request.Body == null ? "" : request.Body.ToString(Formatting.None));
        }

        public void WritePage(int chunk, int page, byte[] body)
        {
            string name = OutboxWriter.RunPath(Run(), String.Format(CultureInfo.InvariantCulture, "{0}_{1}.json", chunk, page));
            _writer.Put(name, body);
            Listed(name, body.Length, OutboxMac.Mac(_writer.SigningKey, name + "\n", body));
        }

        public void WriteFile(Stream content)
        {
            string name = OutboxWriter.RunPath(Run(), "file_" + (++_files).ToString(CultureInfo.InvariantCulture));
            // The MAC is taken while the content streams up, so a large file is read once.
            using (HMACSHA256 hmac = new HMACSHA256(Utf8.GetBytes(_writer.SigningKey)))
            {
                byte[] line = Utf8.GetBytes(name + "\n");
                hmac.TransformBlock(line, 0, line.Length, null, 0);
                long bytes = 0;
                using (CountingStream counted = new CountingStream(content, hmac))
                {
                    _writer.Put(name, counted, delegate { return counted.Count; });
                    bytes = counted.Count;
                }
                hmac.TransformFinalBlock(new byte[0], 0, 0);
                Listed(name, bytes, OutboxMac.Hex(hmac.Hash));
            }
        }

        public void Complete(int chunks, long rows)
        {
            _writer.WritePointer(Request());
            _writer.Log(DriverLogLevel.Diagnostic, String.Format(CultureInfo.InvariantCulture,
                "outbox run {0} complete: {1} chunk(s), {2} row(s)", _request.Run, chunks, rows));
            if (_uploadManifestCsv != null) _uploadManifestCsv(_manifest.ToString());
        }

        public void Fail(string message)
        {
            // Before Begin there is no run to file the error under; the host reports the message.
            if (_request == null) return;
            _writer.WriteError(_request, message);
        }

        private void Listed(string name, long bytes, string mac)
        {
            _manifest.Append(name).Append(',').Append(OutboxMac.N(bytes)).Append(',').Append(mac).Append('\n');
        }

        private OutboxRequest Request()
        {
            if (_request == null) throw new InvalidOperationException("the outbox run has not begun");
            return _request;
        }

        private string Run()
        {
            return Request().Run;
        }

        private void Log(DriverLogLevel level, string message)
        {
            if (_writer != null) _writer.Log(level, message);
        }

        // Reads the content through, counting its bytes and feeding them to the MAC.
        private sealed class CountingStream : Stream
        {
            private readonly Stream _inner;
            private readonly HashAlgorithm _hash;

            public CountingStream(Stream inner, HashAlgorithm hash)
            {
                _inner = inner;
                _hash = hash;
            }

            public long Count { get; private set; }

            public override int Read(byte[] buffer, int offset, int count)
            {
                int read = _inner.Read(buffer, offset, count);
                if (read > 0) _hash.TransformBlock(buffer, offset, read, null, 0);
                Count += read;
                return read;
            }

            public override bool CanRead { get { return true; } }
            public override bool CanSeek { get { return false; } }
            public override bool CanWrite { get { return false; } }
            public override long Length { get { throw new NotSupportedException(); } }
            public override long Position { get { return Count; } set { throw new NotSupportedException(); } }
            public override void Flush() { }
            public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
            public override void SetLength(long value) { throw new NotSupportedException(); }
            public override void Write(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
        }
    }
}
