/*
 * Pulls integers out of text with regular expressions, each helper offered both for a pattern
 * string and as an extension on a Regex. The single-group helpers read group 1 of the first match.
 * The two- and three-group helpers require exactly one match in the whole input and return null
 * when there is none, when there are several, or when any group fails to convert. Group text is
 * converted by the ToInt extension, called with false only for the third integer group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Talvezo.DotNet.Utils.Extensions;

namespace Talvezo.DotNet.Utils
{
    public static class RegexUtils
    {
        /// <summary>
        /// Parses the first run of digits, e.g. "abc42de7" gives 42; a minus sign is not part of
        /// the match, so "-5" gives 5. No digits leaves an empty value and int.Parse throws
        /// FormatException; a run too long for int throws OverflowException.
        /// </summary>
        public static int GetNumbersOnly(string subjectString)
        {
            return int.Parse(Regex.Match(subjectString, @"\d+").Value);
        }

        public static int? FirstGroupMatchInt(string input, string pattern)
        {
            var matches = Regex.Matches(input, pattern);

            // Null only when nothing matches; a pattern without a capture group leaves group 1
            // empty, and the result then depends on ToInt.
            return matches.Count == 0 ? (int?)null : matches[0].Groups[1].Value.ToInt(true);
        }

        /// <summary>
        /// Same rule as the pattern-string form, using an already built Regex.
        /// </summary>
        public static int? FirstGroupMatchInt(this Regex regex, string input)
        {
            var matches = regex.Matches(input);

            return matches.Count == 0 ? (int?)null : matches[0].Groups[1].Value.ToInt(true);
        }

        public static Tuple<int, int>? TwoGroupMatchInt(this Regex regex, string input)
        {
            var matches = regex.Matches(input);

            // Exactly one match is required: with pattern (\d+)-(\d+), input "1-2 3-4" matches
            // twice and yields null rather than the first pair.
            if (matches.Count != 1)
            {
                return null;
            }

            var v1 = matches[0].Groups[1].Value.ToInt(true);
            var v2 = matches[0].Groups[2].Value.ToInt(true);

            if (v1 == null || v2 == null)
            {
                return null;
            }

            return new Tuple<int, int>(v1.Value, v2.Value);
        }

        public static Tuple<int, int, string>? ThreeGroupMatchString(this Regex regex, string input)
        {
            var matches = regex.Matches(input);

            if (matches.Count != 1)
            {
                return null;
            }

            var v1 = matches[0].Groups[1].Value.ToInt(true);
            var v2 = matches[0].Groups[2].Value.ToInt(true);
            var v3 = matches[0].Groups[3].Value;

            // The third group is kept as text and must contain something other than whitespace.
            if (v1 == null || v2 == null || string.IsNullOrWhiteSpace(v3))
            {
                return null;
            }

            return new Tuple<int, int, string>(v1.Value, v2.Value, v3);
        }

        public static Tuple<int, int, int>? ThreeGroupMatchInt(this Regex regex, string input)
        {
            var matches = regex.Matches(input);

            if (matches.Count != 1)
            {
                return null;
            }

            var v1 = matches[0].Groups[1].Value.ToInt(true);
            var v2 = matches[0].Groups[2].Value.ToInt(true);
            // The third group is converted with the flag set to false, unlike the first two.
            var v3 = matches[0].Groups[3].Value.ToInt(false);

            if (v1 == null || v2 == null || v3 == null)
            {
                return null;
            }

            return new Tuple<int, int, int>(v1.Value, v2.Value, v3.Value);
        }

        /// <summary>
        /// Pattern-string counterpart of the Regex extension with the same name, following the same
        /// rules.
        /// </summary>
        public static Tuple<int, int, string>? ThreeGroupMatchString(string input, string pattern)
        {
            var matches = Regex.Matches(input, pattern);

            if (matches.Count != 1)
            {
                return null;
            }

            var v1 = matches[0].Groups[1].Value.ToInt(true);
            var v2 = matches[0].Groups[2].Value.ToInt(true);
            var v3 = matches[0].Groups[3].Value;

            if (v1 == null || v2 == null || string.IsNullOrWhiteSpace(v3))
            {
                return null;
            }

            return new Tuple<int, int, string>(v1.Value, v2.Value, v3);
        }

        /// <summary>
        /// Pattern-string counterpart of the three-integer Regex extension.
        /// </summary>
        public static Tuple<int, int, int>? ThreeGroupMatchInt(string input, string pattern)
        {
            var matches = Regex.Matches(input, pattern);

            if (matches.Count != 1)
            {
                return null;
            }

            var v1 = matches[0].Groups[1].Value.ToInt(true);
            var v2 = matches[0].Groups[2].Value.ToInt(true);
            var v3 = matches[0].Groups[3].Value.ToInt(false);

            if (v1 == null || v2 == null || v3 == null)
            {
                return null;
            }

            return new Tuple<int, int, int>(v1.Value, v2.Value, v3.Value);
        }

        /// <summary>
        /// Pattern-string counterpart of the two-integer Regex extension.
        /// </summary>
        public static Tuple<int, int>? TwoGroupMatchInt(string input, string pattern)
        {
            var matches = Regex.Matches(input, pattern);

            if (matches.Count != 1)
            {
                return null;
            }

            var v1 = matches[0].Groups[1].Value.ToInt(true);
            var v2 = matches[0].Groups[2].Value.ToInt(true);

            if (v1 == null || v2 == null)
            {
                return null;
            }

            return new Tuple<int, int>(v1.Value, v2.Value);
        }

        public static List<int> GetAllMatchingNumbers(string input)
        {
            // Every digit run is parsed in order of appearance, e.g. "a1b22c" gives [1, 22]; input
            // without digits gives an empty list, and a run beyond int range throws.
            var res = Regex.Matches(input, "\\d+").OfType<Match>().Select(m => int.Parse(m.Value)).ToList();
            return res;
        }
    }
}
