using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace Talvezo.SyncToAll.Drivers.Outbox
{
    // The integrity HMAC of every file under the metadata-outbox container, computed from the
    // data source's shared `outbox_signing_key`.
    public static class OutboxMac
    {
        // Minimum 32 characters of A-Z a-z 0-9 _ -.
        private static readonly Regex SigningKey = new Regex(@"\A[A-Za-z0-9_-]{32,}\z",
            RegexOptions.CultureInvariant);

        // The run identifier reaches the blob storage names: [0-9A-Za-z-]{8,64}, no dot anywhere.
        private static readonly Regex Run = new Regex(@"\A[0-9A-Za-z-]{8,64}\z", RegexOptions.CultureInvariant);

        private static readonly Regex Date = new Regex(@"\A[0-9]{8}\z", RegexOptions.CultureInvariant);

        // Strict UTF-8: the canonical bytes are the contract, so a malformed key or line must fail rather
        // than encode to something the verifier cannot reproduce.
        private static readonly UTF8Encoding Utf8 = new UTF8Encoding(false, true);

        // error.json: HMAC( key, "{run}/error" LF message ), a space, then the message
        public static string Error(string key, string run, string message)
        {
            CheckKeyAndRun(key, run);
            if (message == null) throw new ArgumentNullException("message");
            // The message appears both inside the MAC input and in clear after the space, so a
            // verifier can recompute the MAC from the file alone.
            return Mac(key, run + "/error\n" + message) + " " + message;
        }

        // {data_query_id}_{from}_{to}.json:
        //   HMAC( key, "{run}/request.json" LF {data_query_id} LF {from} LF {to} LF {request} )
        public static string RequestMac(string key, string run, int dataQueryId, string from, string to, string request)
        {
            CheckKeyAndRun(key, run);
            CheckDates(from, to);
            if (request == null) throw new ArgumentNullException("request");
            // The run prefix binds the MAC to one run, so a request file copied under another run
            // fails verification.
            return Mac(key, run + "/request.json\n" + N(dataQueryId) + "\n" + from + "\n" + to + "\n" + request);
        }

        // latest/{data_query_id}_{from}_{to}.json:
        //   HMAC( key, "latest/" {data_query_id} "_" {from} "_" {to} LF {run} )
        public static string PointerMac(string key, int dataQueryId, string from, string to, string run)
        {
            CheckKeyAndRun(key, run);
            CheckDates(from, to);
            // The pointer's own blob name is part of the MAC, so a pointer cannot be moved to
            // another query or date range.
            return Mac(key, "latest/" + N(dataQueryId) + "_" + from + "_" + to + "\n" + run);
        }

        public static void CheckKeyAndRun(string key, string run)
        {
            if (key == null || !SigningKey.IsMatch(key))
                throw new ArgumentException("the signing key must be at least 32 characters of A-Z a-z 0-9 _ -", "key");
            if (run == null || !Run.IsMatch(run))
                throw new ArgumentException("the run must match [0-9A-Za-z-]{8,64}", "run");
        }

        public static bool IsSigningKey(string key)
        {
            return key != null && SigningKey.IsMatch(key);
        }

        public static void CheckDates(string from, string to)
        {
            // Only the shape is checked: eight digits, with no calendar check and no check that
            // from comes before to.
            if (from == null || !Date.IsMatch(from)) throw new ArgumentException("from must be YYYYMMDD", "from");
            if (to == null || !Date.IsMatch(to)) throw new ArgumentException("to must be YYYYMMDD", "to");
        }

        // The HMAC-SHA256 over the UTF-8 line and, when given, the tail bytes, as lowercase hex.
        public static string Mac(string key, string message, byte[] tail = null)
        {
            // The key is UTF-8 text used as-is, not base64-decoded; the verifier must take the
            // same bytes.
            using (HMACSHA256 hmac = new HMACSHA256(Utf8.GetBytes(key)))
            {
                byte[] line = Utf8.GetBytes(message);
                hmac.TransformBlock(line, 0, line.Length, null, 0);
                // TransformFinalBlock must run even with no tail, or the hash would never be
                // finalised.
                hmac.TransformFinalBlock(tail ?? new byte[0], 0, tail != null ? tail.Length : 0);
                return Hex(hmac.Hash);
            }
        }

        public static string Hex(byte[] bytes)
        {
            StringBuilder text = new StringBuilder(bytes.Length * 2);
            foreach (byte value in bytes) text.Append(value.ToString("x2", CultureInfo.InvariantCulture));
            return text.ToString();
        }

        // Decimal, ASCII, the same bytes on both sides.
        public static string N(long value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }
    }
}
