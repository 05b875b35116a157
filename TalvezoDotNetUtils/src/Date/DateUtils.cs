using System;
using System.Globalization;

namespace Talvezo.DotNet.Utils.Date
{
    public static class DateUtils
    {
        public static readonly TimeSpan Seconds1 = TimeSpan.FromSeconds(1);
        public static readonly TimeSpan Seconds2 = TimeSpan.FromSeconds(2);
        public static readonly TimeSpan Seconds5 = TimeSpan.FromSeconds(5);
        public static readonly TimeSpan Seconds10 = TimeSpan.FromSeconds(10);
        public static readonly TimeSpan Seconds30 = TimeSpan.FromSeconds(30);

        public const int SecondsInHour = 3600;
        public const int MillisecondsInMinute = 60 * 1000;
        public const int MillisecondsIn3Minutes = 3 * MillisecondsInMinute;
        public const int MillisecondsIn5Minutes = 5 * MillisecondsInMinute;
        public const int MillisecondsIn30Minutes = 30 * MillisecondsInMinute;

        /// <summary>The time Windows reports for a missing file (1601-01-01 UTC).</summary>
        public static readonly DateTime WinMinTimeUtc = DateTime.FromFileTimeUtc(0);

        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>Whole seconds since the Unix epoch.</summary>
        public static long UnixTimestampLong(this DateTime dateTime)
        {
            return (long)(dateTime.ToUniversalTime() - Epoch).TotalSeconds;
        }

        /// <summary>Seconds since the Unix epoch, with the milliseconds as the fraction.</summary>
        public static double UnixTimestampMilliseconds(DateTime dateTime)
        {
            return Math.Round((dateTime.ToUniversalTime() - Epoch).TotalMilliseconds) / 1000d;
        }

        public static DateTime UnixTimestampToUtcDateTime(this long timestamp)
        {
            return Epoch.AddSeconds(timestamp);
        }

        public static DateTime? UnixTimestampToDateTime(long? timestamp)
        {
            return timestamp?.UnixTimestampToUtcDateTime().ToLocalTime();
        }

        /// <summary>The Excel serial day of the timestamp's UTC date.</summary>
        public static long UnixTimestampToUtcExcelDate(long timestamp)
        {
            return (long)timestamp.UnixTimestampToUtcDateTime().Date.ToOADate();
        }

        public static TimeSpan GetTotalTimeUtc(DateTime startUtc)
        {
            return DateTime.UtcNow - startUtc;
        }

        /// <summary>True when both times fall on the same whole second.</summary>
        public static bool AreEqualTimestamps(this DateTime one, DateTime two)
        {
            return one.UnixTimestampLong() == two.UnixTimestampLong();
        }

        public static DateTime UtcToday()
        {
            return DateTime.UtcNow.Date;
        }

        public static string ToFileNameFriendlyNoMilliseconds(DateTime dateTime)
        {
            return dateTime.ToString("yyyy-MM-dd_HH-mm-ss", CultureInfo.InvariantCulture);
        }

        public static string ToStandardDateTime(this DateTime dateTime)
        {
            return dateTime.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }

        public static DateTime? ToDate(this string text)
        {
            return DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date) ? date : null;
        }
    }
}
