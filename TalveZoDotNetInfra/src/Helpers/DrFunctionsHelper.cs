/*
 * Supports DR functions in formulas and the values they return. It detects DR.GET-family calls and
 * yields their regex groups. It parses date text against fixed formats or as an OLE Automation
 * number. It also recognizes the two sentinel strings Missing and Function error.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Talvezo.DotNet.Infra.Constants;

namespace Talvezo.DotNet.Infra.Helpers
{
    public static class DrFunctionsHelper
    {
        public static readonly string[] DATE_FORMATS = new[] { "M/d/yyyy", "MM/dd/yyyy" };
        public static readonly string[] MONTH_YEAR_FORMATS = new[] { "MMMM yyyy", "MMM yyyy", "MMMM yy", "MMM yy", "MMM-yy" };
        /// <summary>
        /// Used only when GetDateValues gets no format. A value parses if it fits any entry, full
        /// dates or month-year forms such as MMM-yy.
        /// </summary>
        public static readonly string[] ALL_DATE_FORMATS = DATE_FORMATS.Concat(MONTH_YEAR_FORMATS).ToArray();
        public const string Missing = "Missing";
        public const string ServerError = "Function error";
        public const long ZeroValue = 0;

        public static bool IsDrFunction(string formula)
        {
            if (string.IsNullOrEmpty(formula))
            {
                return false;
            }

            // Excluding GETSLIDE
            return Regex.Matches(formula, FunctionConstants.DrGetFunctionRecognizeRegEx).Count > 0;
        }

        public static IEnumerable<string> GetDrFunctionsWithParams(string formula)
        {
            if (string.IsNullOrEmpty(formula))
            {
                yield break;
            }

            // Excluding GETSLIDE
            var matches = Regex.Matches(formula, FunctionConstants.DrGetFunctionWithParamsRegEx);
            // Every group of each match is yielded. Group 0 is the whole call and group 1 its
            // captured text, so DR.GET(A) yields DR.GET(A) and then A.
            foreach (Match match in matches)
            {
                foreach (var group in match.Groups)
                {
                    yield return group.ToString();
                }
            }
        }

        public static DateTime? GetDateValues(string value, string format)
        {
            DateTime? parsedDate = null;

            // Null or empty input returns null. A failed parse also leaves parsedDate null.
            if (value == null || string.IsNullOrEmpty(value))
            {
                return null;
            }
            // With an explicit format only that format is tried, and there is no numeric fallback.
            if (!string.IsNullOrEmpty(format))
            {
                if (DateTime.TryParseExact(value.Trim(), format, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out var val))
                {
                    parsedDate = val;
                }
            }
            else
            {
                if (DateTime.TryParseExact(value.Trim(), ALL_DATE_FORMATS, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out var val))
                {
                    parsedDate = val;
                }
                else if (double.TryParse(value, out var val2))
                {
                    parsedDate = DateTime.FromOADate(val2);
                }
            }

            return parsedDate;
        }

        public static bool IsMissing(object s)
        {
            // Only an exact, case-sensitive string equal to Missing counts; any non-string returns
            // false.
            return (s is string && (string) s == Missing);
        }

        public static bool IsServerError(object s)
        {
            // Same rule as IsMissing, checked against ServerError.
            return (s is string && (string) s == ServerError);
        }
    }
}
