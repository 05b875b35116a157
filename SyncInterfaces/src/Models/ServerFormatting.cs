/*
 * Turns a nullable Unix timestamp into display text with the current culture, or an empty string
 * when the conversion yields null.
 */
using Talvezo.DotNet.Utils.Date;

namespace SyncInterfaces.Models
{
    public static class ServerFormatting
    {
        public static string ToDisplayDate(long? time)
        {
            return (DateUtils.UnixTimestampToDateTime(time))?.ToString() ?? "";
        }
    }
}
