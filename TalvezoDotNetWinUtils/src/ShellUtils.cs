/*
 * Copies files through the Windows shell's SHFileOperation, called by P/Invoke with a sequentially
 * laid out SHFILEOPSTRUCT. Each copy runs inside Retry.DoWithRetry with DateUtils.Seconds5 and the
 * caller's attempt count, and a return of 0 counts as success.
 */
using System;
using System.Runtime.InteropServices;
using Talvezo.DotNet.Utils;
using Talvezo.DotNet.Utils.Date;

namespace Talvezo.DotNet.WinUtils
{
    public class ShellUtils
    {
        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        static extern int SHFileOperation(ref SHFILEOPSTRUCT lpFileOp);

        /// <summary>
        /// Holds both wFunc operation codes (1 to 4) and fFlags bits; flags are cast to ushort when
        /// stored in fFlags.
        /// </summary>
        private enum FO_Func : uint
        {
            FO_MOVE = 0x0001,
            FO_COPY = 0x0002,
            FO_DELETE = 0x0003,
            FO_RENAME = 0x0004,

            FOF_ALLOWUNDO = 0x40,
            FOF_NOERRORUI = 0x0400,
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        struct SHFILEOPSTRUCT
        {
            public IntPtr hwnd;
            public FO_Func wFunc;

            [MarshalAs(UnmanagedType.LPWStr)]
            public string pFrom;

            [MarshalAs(UnmanagedType.LPWStr)]
            public string pTo;

            public ushort fFlags;
            public bool fAnyOperationsAborted;
            public IntPtr hNameMappings;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string lpszProgressTitle;
        }

        public static bool CopyFile(string from, string to, int attempts = 1)
        {
            return Retry.DoWithRetry(() =>
            {
                // SHFileOperation reads pFrom and pTo as lists ending in a double null, which the
                // added '\0' plus the marshaller's terminator supplies. FOF_NOERRORUI keeps error
                // dialogs from appearing.
                var fileop = new SHFILEOPSTRUCT
                {
                    wFunc = FO_Func.FO_COPY,
                    fFlags = (ushort) FO_Func.FOF_NOERRORUI,
                    pFrom = from + '\0',
                    pTo = to + '\0'
                };

                return SHFileOperation(ref fileop) == 0;
            }, DateUtils.Seconds5, attempts);

        }
    }
}
