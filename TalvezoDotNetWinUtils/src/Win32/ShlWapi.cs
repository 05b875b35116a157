using System;

namespace Talvezo.DotNet.WinUtils.Win32
{
    /// <summary>
    /// The shell's natural string order (shlwapi StrCmpLogicalW: digit runs compare as numbers,
    /// letters ignore case, so "Item 2" comes before "Item 10"). Written in managed code so it
    /// gives the same order off Windows, where shlwapi.dll does not exist.
    /// </summary>
    public static class ShlWapi
    {
        public static int StrCmpLogicalW(string x, string y)
        {
            if (x == null || y == null)
                return x == null ? (y == null ? 0 : -1) : 1;

            int i = 0, j = 0;
            while (i < x.Length && j < y.Length)
            {
                if (char.IsDigit(x[i]) && char.IsDigit(y[j]))
                {
                    int si = i, sj = j;
                    while (i < x.Length && char.IsDigit(x[i])) i++;
                    while (j < y.Length && char.IsDigit(y[j])) j++;
                    var a = x.Substring(si, i - si).TrimStart('0');
                    var b = y.Substring(sj, j - sj).TrimStart('0');
                    int c = a.Length != b.Length ? a.Length - b.Length : string.CompareOrdinal(a, b);
                    if (c != 0) return Math.Sign(c);
                }
                else
                {
                    int c = string.Compare(x, i, y, j, 1, StringComparison.CurrentCultureIgnoreCase);
                    if (c != 0) return Math.Sign(c);
                    i++;
                    j++;
                }
            }

            return Math.Sign((x.Length - i) - (y.Length - j));
        }
    }
}
