using Talvezo.DotNet.Utils.Extensions;
using System;

namespace AddinInterfaces.Models
{
    // DR-format -> .NET-format conversion. Upper-case Y and D are lowered to their
    // .NET equivalents, e.g. "D/M/Y". Returns null when the string is not usable so the
    // caller falls back to the default client date format.
    public static class DateFormatTokens
    {
        // Date/time specifier set; any other letter is rejected.
        private const string SupportedSpecifiers = "dfFghHKmMstyz";

        /// <summary>
        /// Example: "DD/MM/YYYY" becomes "dd/MM/yyyy"; "Q" or "a'b" gives null, and so does a
        /// string with no letters such as "//".
        /// </summary>
        public static string ToDotNet(string drFormat)
        {
            if (StringUtils.IsNullOrWhiteSpace(drFormat))
            {
                return null;
            }

            // The value from the payload may be HTML-encoded
            string decoded = StringUtils.HtmlDecode(drFormat);

            // Quotes and backslashes are not accepted in a DR format
            if (decoded.IndexOfAny(new[] { '\'', '"', '\\' }) >= 0)
            {
                return null;
            }

            // Only Y and D are lowered; M keeps its case, so "MM" stays month and "mm" stays
            // minutes.
            string s = decoded.Replace("Y", "y").Replace("D", "d");
            bool hasDateSpecifier = false;
            foreach (char ch in s)
            {
                if (char.IsControl(ch))
                {
                    return null;
                }
                if (char.IsLetter(ch))
                {
                    if (SupportedSpecifiers.IndexOf(ch) < 0)
                    {
                        return null;
                    }
                    hasDateSpecifier = true;
                }
            }
            return hasDateSpecifier ? s : null;
        }
    }
}
