using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace Talvezo.DotNet.Utils.Compression
{
    public static class CompressUtils
    {
        public static void Extract(string zipFile, string outDir)
        {
            Directory.CreateDirectory(outDir);
            using var archive = ZipFile.OpenRead(zipFile);
            foreach (var entry in archive.Entries)
            {
                var target = Path.Combine(outDir, entry.FullName);
                if (entry.FullName.EndsWith("/"))
                {
                    Directory.CreateDirectory(target);
                    continue;
                }
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                entry.ExtractToFile(target, true);
            }
        }

        public static IReadOnlyList<string> ReadEntryOrder(string zipFile)
        {
            using var archive = ZipFile.OpenRead(zipFile);
            return archive.Entries.Select(e => e.FullName).ToList();
        }

        /// <summary>
        /// Zips a directory as an OOXML package: entries named in <paramref name="order"/> come
        /// first in that order, then any other file.
        /// </summary>
        public static bool ZipOpcDirectory(string dir, string outFile, IReadOnlyList<string> order = null)
        {
            if (!Directory.Exists(dir))
                return false;

            var files = Directory.GetFiles(dir, "*", SearchOption.AllDirectories)
                .Select(f => f.Substring(dir.Length).TrimStart('/', '\\').Replace('\\', '/'))
                .ToList();
            var ordered = (order ?? new List<string>()).Where(files.Contains).ToList();
            ordered.AddRange(files.Where(f => !ordered.Contains(f)));

            if (File.Exists(outFile))
                File.Delete(outFile);
            using var archive = ZipFile.Open(outFile, ZipArchiveMode.Create);
            foreach (var name in ordered)
                archive.CreateEntryFromFile(Path.Combine(dir, name), name);
            return true;
        }

        public static void ZipFiles(string[] files, string zipFile)
        {
            if (File.Exists(zipFile))
                File.Delete(zipFile);
            using var archive = ZipFile.Open(zipFile, ZipArchiveMode.Create);
            foreach (var file in files)
                archive.CreateEntryFromFile(file, Path.GetFileName(file));
        }
    }
}
