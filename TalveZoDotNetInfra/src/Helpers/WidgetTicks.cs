/*
 * Builds control range names by filling the widget templates with a key and the current UTC time
 * in Unix milliseconds. Names differ by time, so the same key in the same millisecond gives the
 * same name.
 */
using System;
using Talvezo.DotNet.Infra.Constants;
using Talvezo.DotNet.Utils.Date;

namespace Talvezo.DotNet.Infra.Helpers
{
    public static class WidgetTicks
    {
        public static string NewFormulaTick(string key)
        {
            return $"{string.Format(WidgetBaseConstants.NEW_CONTROL_NAMED_RANGE_TEMPLATE, key, DateUtils.UnixTimestampMilliseconds(DateTime.UtcNow))}";
        }
        
        public static string NewMetricTick(string key)
        {
            return $"{string.Format(WidgetBaseConstants.NEW_CONTROL_METRIC_NAMED_RANGE_TEMPLATE, key, DateUtils.UnixTimestampMilliseconds(DateTime.UtcNow))}";
        }
    }
}
