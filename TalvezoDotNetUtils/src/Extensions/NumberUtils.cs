using System;
using System.Globalization;

namespace Talvezo.DotNet.Utils.Extensions
{
    /// <summary>Number conversions that give zero, null or a default instead of throwing.</summary>
    public static class NumberUtils
    {
        public static int ToIntOrZero(this string s)
        {
            return int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out var v) ? v : 0;
        }

        public static int ToIntOrZero(this object o)
        {
            return o is int i ? i : o?.ToString().ToIntOrZero() ?? 0;
        }

        public static int ToIntOrZero(this int? i)
        {
            return i ?? 0;
        }

        public static long ToLongOrZero(this string s)
        {
            return s.ToLong() ?? 0;
        }

        public static long ToLongOrZero(this object o)
        {
            return o is long l ? l : o?.ToString().ToLongOrZero() ?? 0;
        }

        /// <summary>The number, or null when the text is not an integer (0 instead when <paramref name="nullOnFail"/> is false).</summary>
        public static int? ToInt(this string s, bool nullOnFail = false)
        {
            if (int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out var v))
                return v;
            return nullOnFail ? null : 0;
        }

        public static long? ToLong(this string s)
        {
            return long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out var v) ? v : null;
        }

        public static long? ToLong(this object o)
        {
            return o?.ToString().ToLong();
        }

        public static decimal? ToDecimal(this string s)
        {
            return decimal.TryParse(s, NumberStyles.Number | NumberStyles.AllowExponent, CultureInfo.InvariantCulture, out var v) ? v : null;
        }

        public static decimal ToDecimalOrZero(this string s)
        {
            return s.ToDecimal() ?? 0;
        }

        public static decimal ToDecimalOrZero(this string s, CultureInfo cultureInfo)
        {
            return decimal.TryParse(s, NumberStyles.Number | NumberStyles.AllowExponent, cultureInfo, out var v) ? v : 0;
        }

        public static decimal ToDecimalOrZero(this object o)
        {
            return o?.ToString().ToDecimalOrZero() ?? 0;
        }

        public static decimal ToDecimalOrDefault(this float? f, decimal def)
        {
            return f.HasValue ? (decimal)f.Value : def;
        }

        public static double ToDoubleOrZero(this object o)
        {
            return o switch
            {
                null => 0,
                double d => d,
                _ => double.TryParse(o.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : 0
            };
        }

        public static double ToDoubleOrZero(this double? d)
        {
            return d ?? 0;
        }

        public static double Round(this double d, int digits)
        {
            return Math.Round(d, digits);
        }

        public static bool ToBoolOrDefault(this bool? b, bool def)
        {
            return b ?? def;
        }

        public static string ToLowerString(this bool b)
        {
            return b ? "true" : "false";
        }

        public static string GetFormattedSize(this long bytes)
        {
            string[] units = { "B", "KB", "MB", "GB", "TB" };
            double size = bytes;
            var unit = 0;
            while (size >= 1024 && unit < units.Length - 1)
            {
                size /= 1024;
                unit++;
            }
            return $"{size.ToString("0.##", CultureInfo.InvariantCulture)} {units[unit]}";
        }

        public static string ToStringOrEmpty(this object o)
        {
            return o?.ToString() ?? string.Empty;
        }

        public static string ToStringOrNull(this object o)
        {
            return o?.ToString();
        }

        public static string ToStringOrDefault(this object o, string def)
        {
            return o?.ToString() ?? def;
        }
    }
}
