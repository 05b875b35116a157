using System;
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using Talvezo.DotNet.Utils.Date;
using Talvezo.DotNet.Utils.Extensions;
using Talvezo.DotNet.Utils.Logging;

namespace Talvezo.DotNet.Utils.IO
{
    public static class FilesUtils
    {
        public static Stream OpenReadOnlyStream(string path)
        {
            return new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
        }

        public static Stream CreateStream(string path)
        {
            return new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.Read);
        }

        /// <summary>The lower-case extension with its dot, e.g. ".csv".</summary>
        public static string GetExtension(string path)
        {
            return Path.GetExtension(path)?.ToLowerInvariant() ?? string.Empty;
        }

        /// <summary>Office's lock and temp files: "~$name" or "~name.tmp".</summary>
        public static bool IsTempFile(string path)
        {
            var name = Path.GetFileName(path) ?? string.Empty;
            return name.StartsWith("~") || GetExtension(path) == ".tmp";
        }

        public static string GetFileNameOnly(this string path)
        {
            return Path.GetFileName(path);
        }

        public static bool IsLocalFile(this string path)
        {
            return !string.IsNullOrEmpty(path) && Uri.TryCreate(path, UriKind.Absolute, out var uri) && uri.IsFile && !uri.IsUnc;
        }

        /// <summary>The last write time, or <see cref="DateUtils.WinMinTimeUtc"/> when it can't be read.</summary>
        public static DateTime GetFileLastWriteUtc(string path)
        {
            try
            {
                return File.Exists(path) ? File.GetLastWriteTimeUtc(path) : DateUtils.WinMinTimeUtc;
            }
            catch (Exception)
            {
                return DateUtils.WinMinTimeUtc;
            }
        }

        public static long GetFileSize(string path)
        {
            return new FileInfo(path).Length;
        }

        public static string GetFormattedFileSize(string path)
        {
            return File.Exists(path) ? GetFileSize(path).GetFormattedSize() : "n/a";
        }

        public static string CalculateMD5(string path)
        {
            using var md5 = MD5.Create();
            using var stream = OpenReadOnlyStream(path);
            return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", string.Empty).ToLowerInvariant();
        }

        /// <summary>Deletes the file, trying again a second later up to <paramref name="attempts"/> times; true when it is gone.</summary>
        public static bool SafeDeleteFile(this string path, int attempts = 1)
        {
            for (var i = 0; i < attempts; i++)
            {
                try
                {
                    if (File.Exists(path))
                        File.Delete(path);
                    return true;
                }
                catch (Exception e)
                {
                    LogHelper.Warn($"SafeDeleteFile {path} failed: {e.Message}");
                    if (i + 1 < attempts)
                        Thread.Sleep(1000);
                }
            }
            return false;
        }

        public static void SafeRemoveFileAttributes(string path, FileAttributes attributes)
        {
            try
            {
                if (File.Exists(path))
                    File.SetAttributes(path, File.GetAttributes(path) & ~attributes);
            }
            catch (Exception e)
            {
                LogHelper.Warn($"SafeRemoveFileAttributes {path} failed: {e.Message}");
            }
        }

        public static void SafeSetFileAttributes(string path, FileAttributes attributes)
        {
            try
            {
                if (File.Exists(path))
                    File.SetAttributes(path, File.GetAttributes(path) | attributes);
            }
            catch (Exception e)
            {
                LogHelper.Warn($"SafeSetFileAttributes {path} failed: {e.Message}");
            }
        }

        /// <summary>Writes (or appends) the text; false when the write failed.</summary>
        public static bool SaveAllTextToFile(string path, string text, bool append = false)
        {
            try
            {
                if (append)
                    File.AppendAllText(path, text);
                else
                    File.WriteAllText(path, text);
                return true;
            }
            catch (Exception e)
            {
                LogHelper.Error($"SaveAllTextToFile {path} failed: {e.Message}");
                return false;
            }
        }

        public static string GetAllFileText(string path)
        {
            return File.ReadAllText(path);
        }
    }
}
