/*
 * Reports the current process's private memory as "Memory: " followed by the byte count formatted
 * by GetFormattedSize, and disposes the Process handle after reading.
 */
using System.Diagnostics;
using Talvezo.DotNet.Utils.Extensions;

namespace Talvezo.DotNet.Utils.Memory
{
    public static class MemoryUtils
    {
        public static string GetCurrentProcessMemory()
        {
            using (var p = Process.GetCurrentProcess())
            {
                return $"Memory: {p.PrivateMemorySize64.GetFormattedSize()}";
            }
        }
    }
}
