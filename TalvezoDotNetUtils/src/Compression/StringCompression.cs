using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace Talvezo.DotNet.Utils.Compression
{
    /// <summary>GZip of UTF-8 text, carried as base64.</summary>
    public static class StringCompression
    {
        public static string Compress(string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            using var output = new MemoryStream();
            using (var gzip = new GZipStream(output, CompressionMode.Compress))
                gzip.Write(bytes, 0, bytes.Length);
            return Convert.ToBase64String(output.ToArray());
        }

        public static string Decompress(string compressed)
        {
            using var input = new MemoryStream(Convert.FromBase64String(compressed));
            using var gzip = new GZipStream(input, CompressionMode.Decompress);
            using var reader = new StreamReader(gzip, Encoding.UTF8);
            return reader.ReadToEnd();
        }
    }
}
