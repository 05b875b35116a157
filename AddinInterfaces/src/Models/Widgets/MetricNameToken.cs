using System;
using System.Text;
using System.Text.RegularExpressions;

namespace AddinInterfaces.Models.Widgets
{
    /// <summary>
    /// Derives the Excel-valid token a metric's display name inserts as: spaces (and any other
    /// formula-illegal characters) become underscores.
    /// </summary>
    public static class MetricNameToken
    {
        /// <summary>
        /// Excel limits defined names to 255 characters.
        /// </summary>
        private const int MaxLength = 255;

        // Cell-reference shapes (A1 and R1C1) that Excel would read as an address rather than a name.
        private static readonly Regex A1Reference = new Regex("^[A-Za-z]{1,3}[0-9]+$", RegexOptions.Compiled);
        private static readonly Regex R1C1Reference = new Regex("^([Rr][0-9]*([Cc][0-9]*)?|[Cc][0-9]*)$", RegexOptions.Compiled);

        /// <summary>The token a display name would insert as, or null when the display name is empty.</summary>
        public static string FromDisplayName(string displayName)
        {
            if (string.IsNullOrWhiteSpace(displayName))
                return null;

            var trimmed = displayName.Trim();
            // One extra character leaves room for the "_" that may be prefixed.
            var sb = new StringBuilder(trimmed.Length + 1);
            foreach (var ch in trimmed)
            {
                // Letter and digit checks are Unicode-aware, so accented letters are kept.
                if (char.IsLetterOrDigit(ch) || ch == '_' || ch == '.')
                    sb.Append(ch);
                else
                    sb.Append('_');
            }
            var token = sb.ToString();
            // Names that start with a digit or look like A1/R1C1 references or booleans get a
            // leading underscore, e.g. "Q1 2024" becomes "Q1_2024", which matches A1, so it
            // becomes "_Q1_2024"; "2024" becomes "_2024"; "R" becomes "_R".
            if ((!char.IsLetter(token[0]) && token[0] != '_') || A1Reference.IsMatch(token) || R1C1Reference.IsMatch(token) || IsBooleanLiteral(token))
                token = "_" + token;
            // Truncation happens after the prefix is added, so the final token never exceeds 255
            // characters.
            if (token.Length > MaxLength)
                token = token.Substring(0, MaxLength);
            return token;
        }

        // TRUE/FALSE collide with the boolean literals (=TRUE -> True), so a metric would never resolve.
        private static bool IsBooleanLiteral(string name)
        {
            return string.Equals(name, "TRUE", StringComparison.OrdinalIgnoreCase)
                || string.Equals(name, "FALSE", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Case-insensitive comparison of two metric name tokens.
        /// </summary>
        public static bool SameName(string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }
    }
}
