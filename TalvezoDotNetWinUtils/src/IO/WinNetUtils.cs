using System;
using System.Runtime.InteropServices;

namespace Talvezo.DotNet.WinUtils.IO
{
    public static class WinNetUtils
    {
        private const int UNIVERSAL_NAME_INFO_LEVEL = 1;

        /// <summary>The UNC path of a path on a mapped network drive; any other path comes back as it is.</summary>
        public static string GetUniversalName(string path)
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT || string.IsNullOrEmpty(path) || path.StartsWith(@"\\"))
                return path;

            var size = 1024;
            var buffer = Marshal.AllocHGlobal(size);
            try
            {
                if (WNetGetUniversalName(path, UNIVERSAL_NAME_INFO_LEVEL, buffer, ref size) != 0)
                    return path;
                // The buffer starts with a pointer to the name it holds.
                return Marshal.PtrToStringUni(Marshal.ReadIntPtr(buffer)) ?? path;
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
        private static extern int WNetGetUniversalName(string localPath, int infoLevel, IntPtr buffer, ref int bufferSize);
    }
}
