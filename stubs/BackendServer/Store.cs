// Stand-in for the product's backend server: the state folder it keeps (seed/ and received/,
// see Program.cs) and a small multipart/form-data reader for the uploads.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace BackendServer
{
    public class Store
    {
        private int _seq;

        public Store(string root)
        {
            Root = Path.GetFullPath(root);
            Directory.CreateDirectory(Seed());
            Directory.CreateDirectory(Received());
        }

        public string Root { get; }

        public string Seed(params string[] parts) => Path.Combine(new[] { Root, "seed" }.Concat(parts.Select(Safe)).ToArray());

        public string Received(params string[] parts) => Path.Combine(new[] { Root, "received" }.Concat(parts.Select(Safe)).ToArray());

        /// <summary>A UTC time stamp plus a sequence number, unique within this run.</summary>
        public string Stamp() => $"{DateTime.UtcNow:yyyyMMdd-HHmmss-fff}_{Interlocked.Increment(ref _seq):D4}";

        public string ReadOrNull(string path) => File.Exists(path) ? File.ReadAllText(path) : null;

        public void Write(string path, string text) => Write(path, Encoding.UTF8.GetBytes(text ?? ""));

        public void Write(string path, byte[] bytes)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, bytes);
        }

        /// <summary>Keeps a name from the wire to one file name (no folders, no "..").</summary>
        public static string Safe(string name)
        {
            name = (name ?? "").Split('/', '\\').Last();
            foreach (var c in Path.GetInvalidFileNameChars())
            {
                name = name.Replace(c, '_');
            }
            return name == "" || name == "." || name == ".." ? "_" : name;
        }
    }

    /// <summary>One part of a multipart/form-data body.</summary>
    public class FormPart
    {
        public string Name;
        public string FileName;
        public byte[] Data;
        public string Text => Encoding.UTF8.GetString(Data);
    }

    public static class Multipart
    {
        /// <summary>
        /// Splits a multipart/form-data body on its boundary. Bytes go through Latin-1, which maps
        /// every byte to one char and back, so file contents stay exact.
        /// </summary>
        public static List<FormPart> Parse(string contentType, byte[] body)
        {
            var parts = new List<FormPart>();
            var boundary = Param(contentType, "boundary");
            if (boundary == null)
            {
                return parts;
            }

            var latin1 = Encoding.GetEncoding(28591);
            var text = latin1.GetString(body);
            var delimiter = "--" + boundary;
            var pos = text.IndexOf(delimiter, StringComparison.Ordinal);
            while (pos >= 0)
            {
                var start = pos + delimiter.Length;
                if (text.Length >= start + 2 && text.Substring(start, 2) == "--")
                {
                    break; // closing delimiter
                }
                var next = text.IndexOf("\r\n" + delimiter, start, StringComparison.Ordinal);
                if (next < 0)
                {
                    break;
                }
                var part = text.Substring(start, next - start);
                var headerEnd = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                if (headerEnd >= 0)
                {
                    var headers = Encoding.UTF8.GetString(latin1.GetBytes(part.Substring(0, headerEnd)));
                    var disposition = headers.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries)
                        .FirstOrDefault(h => h.StartsWith("Content-Disposition:", StringComparison.OrdinalIgnoreCase)) ?? "";
                    var fileNameStar = Param(disposition, "filename*");
                    parts.Add(new FormPart
                    {
                        Name = Param(disposition, "name"),
                        FileName = fileNameStar != null
                            ? Uri.UnescapeDataString(fileNameStar.Substring(fileNameStar.IndexOf("''", StringComparison.Ordinal) + 2))
                            : Param(disposition, "filename"),
                        Data = latin1.GetBytes(part.Substring(headerEnd + 4))
                    });
                }
                pos = next + 2;
            }
            return parts;
        }

        /// <summary>Reads name=value or name="value" out of a header value such as "form-data; name=x".</summary>
        private static string Param(string header, string name)
        {
            foreach (var piece in (header ?? "").Split(';'))
            {
                var kv = piece.Trim();
                var eq = kv.IndexOf('=');
                if (eq > 0 && string.Equals(kv.Substring(0, eq).Trim(), name, StringComparison.OrdinalIgnoreCase))
                {
                    return kv.Substring(eq + 1).Trim().Trim('"');
                }
            }
            return null;
        }
    }
}
