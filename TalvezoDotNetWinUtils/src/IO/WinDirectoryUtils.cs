using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;
using Talvezo.DotNet.Utils;
using Talvezo.DotNet.Utils.IO;

namespace Talvezo.DotNet.WinUtils.IO
{
    public static class WinDirectoryUtils
    {
        /// <summary>A folder's identity: the volume (device) it lies on and its file index (inode).</summary>
        public class DirectoryExtraInfo
        {
            public ulong DeviceId { get; set; }

            public ulong INode { get; set; }

            public long DirCreateTimeUtcMs { get; set; }
        }

        private static bool IsWindows => Environment.OSVersion.Platform == PlatformID.Win32NT;

        public static bool GetDirectoryExtraInfo(string dir, out DirectoryExtraInfo info)
        {
            info = null;
            if (!GetDirectoryInode(dir, out var inode))
                return false;
            inode.DirCreateTimeUtcMs = (long)(Directory.GetCreationTimeUtc(dir) - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
            info = inode;
            return true;
        }

        public static bool GetDirectoryInode(string dir, out DirectoryExtraInfo info)
        {
            info = null;
            try
            {
                if (!Directory.Exists(dir))
                    return false;
                if (!IsWindows)
                {
                    if (Mono.Unix.Native.Syscall.stat(dir, out var stat) != 0)
                        return false;
                    info = new DirectoryExtraInfo { DeviceId = stat.st_dev, INode = stat.st_ino };
                    return true;
                }

                using var handle = CreateFile(dir, 0, FileShare.ReadWrite | FileShare.Delete, IntPtr.Zero, FileMode.Open, FILE_FLAG_BACKUP_SEMANTICS, IntPtr.Zero);
                if (handle.IsInvalid || !GetFileInformationByHandle(handle, out var fileInfo))
                    return false;
                info = new DirectoryExtraInfo
                {
                    DeviceId = fileInfo.VolumeSerialNumber,
                    INode = ((ulong)fileInfo.FileIndexHigh << 32) | fileInfo.FileIndexLow
                };
                return true;
            }
            catch (Exception e)
            {
                e.LogExceptionError("GetDirectoryInode failed for " + dir);
                return false;
            }
        }

        public static void SetDirectoryLastWriteUtc(string dir, DateTime lastWriteUtc)
        {
            try
            {
                Directory.SetLastWriteTimeUtc(dir, lastWriteUtc);
            }
            catch (Exception e)
            {
                e.LogExceptionWarn("SetDirectoryLastWriteUtc failed for " + dir);
            }
        }

        /// <summary>Writes and deletes a probe file in the folder; Data holds the error when that fails.</summary>
        public static MultiParamResult IsDirectoryWritable(string dir)
        {
            var probe = Path.Combine(dir, "~write_probe_" + Guid.NewGuid().ToString("N") + ".tmp");
            try
            {
                File.WriteAllText(probe, string.Empty);
                File.Delete(probe);
                return MultiParamResult.Create(true);
            }
            catch (Exception e)
            {
                return MultiParamResult.Create(false, e.Message);
            }
        }

        public static bool IsChildDirectory(string parent, string child)
        {
            var parentPath = Path.GetFullPath(parent).TrimEnd('\\', '/') + Path.DirectorySeparatorChar;
            var childPath = Path.GetFullPath(child).TrimEnd('\\', '/') + Path.DirectorySeparatorChar;
            return childPath.Length > parentPath.Length && childPath.StartsWith(parentPath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>The files of the list that lie in the folder or below it.</summary>
        public static IList<string> GetFilesUnderDirectory(string dir, List<string> files)
        {
            return files.Where(f => IsChildDirectory(dir, f)).ToList();
        }

        /// <summary>The folder's files, oldest write first.</summary>
        public static IEnumerable<FileInfo> GetFilesByLastModifiedFile(string dir, string pattern)
        {
            return new DirectoryInfo(dir).GetFiles(pattern).OrderBy(f => f.LastWriteTimeUtc);
        }

        /// <summary>Sets the folder's write time to that of its newest file, leaving out the file named.</summary>
        public static void SetLastModifiedDirByLastModifiedFileExcept(string dir, string pattern, string exceptFileName)
        {
            var newest = GetFilesByLastModifiedFile(dir, pattern).LastOrDefault(f => !f.Name.Equals(exceptFileName, StringComparison.OrdinalIgnoreCase));
            if (newest != null)
                SetDirectoryLastWriteUtc(dir, newest.LastWriteTimeUtc);
        }

        private const uint FILE_FLAG_BACKUP_SEMANTICS = 0x02000000;

        [StructLayout(LayoutKind.Sequential)]
        private struct BY_HANDLE_FILE_INFORMATION
        {
            public uint FileAttributes;
            public System.Runtime.InteropServices.ComTypes.FILETIME CreationTime;
            public System.Runtime.InteropServices.ComTypes.FILETIME LastAccessTime;
            public System.Runtime.InteropServices.ComTypes.FILETIME LastWriteTime;
            public uint VolumeSerialNumber;
            public uint FileSizeHigh;
            public uint FileSizeLow;
            public uint NumberOfLinks;
            public uint FileIndexHigh;
            public uint FileIndexLow;
        }

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern SafeFileHandle CreateFile(string name, uint access, FileShare share, IntPtr security, FileMode mode, uint flags, IntPtr template);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool GetFileInformationByHandle(SafeFileHandle handle, out BY_HANDLE_FILE_INFORMATION info);
    }
}
