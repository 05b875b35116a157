/*
 * Describes one metric worksheet call and builds it from loose inputs. Build resolves the time
 * frame through the TimeFrames table by name, function name, aggregation code or alias, and turns
 * dates into serials through DateValue. It adds each argument twice in step, once as a name/value
 * pair and once as quoted formula text. The private constructor copies the frame's name, function
 * and aggregation, then assembles the formula from the quoted token followed by those formula
 * arguments. Instances cannot change once built.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace AddinInterfaces.Models.Functions
{
    /// <summary>
    /// One metric function call: its time frame, the name/value pairs of its arguments and
    /// the worksheet formula that makes the same call.
    /// </summary>
    public sealed class MetricCallRequest
    {
        /// <summary>
        /// Name of the first time frame, the one a blank time frame falls back to; "pit" and "point
        /// in time" also resolve to it.
        /// </summary>
        public const string PointInTime = "point_in_time";

        private MetricCallRequest(TimeFrame timeFrame, string token,
                                  List<KeyValuePair<string, object>> pairs, List<string> formulaArgs)
        {
            TimeFrameName = timeFrame.Name;
            Verb = timeFrame.Verb;
            AggType = timeFrame.AggType;
            Token = token;
            Pairs = pairs;
            // The token always comes first, then each argument name and value in call order; with
            // token abc, frame MTD and scenario Plan this gives
            // =DR.METRIC.MTD("abc","[Scenario]","Plan").
            Formula = "=" + Verb + "(" + string.Join(",", new[] { Quote(token) }.Concat(formulaArgs)) + ")";
        }

        public string TimeFrameName { get; }

        /// <summary>The worksheet function the call is made through.</summary>
        public string Verb { get; }

        /// <summary>
        /// The frame's aggregation code; for point_in_time it is
        /// DataProcessingExtensions.DefaultAgg, the one code FunctionParamRules.Evaluate lets take
        /// a date range.
        /// </summary>
        public string AggType { get; }

        public string Token { get; }

        /// <summary>The argument names and their values, in call order.</summary>
        public IReadOnlyList<KeyValuePair<string, object>> Pairs { get; }

        /// <summary>The worksheet formula making this call.</summary>
        public string Formula { get; }

        /// <summary>Resolves a time frame by its name, function name, aggregation type or alias.</summary>
        public static bool TryParseTimeFrame(string value, out string name)
        {
            name = Find(value)?.Name;
            return name != null;
        }

        private static TimeFrame Find(string value)
        {
            // A blank value is not a miss: it resolves to point_in_time, so TryParseTimeFrame
            // returns true for it.
            if (string.IsNullOrWhiteSpace(value)) return TimeFrames[0];
            var text = value.Trim();
            // The first frame in table order that matches wins; null when none does, which Build
            // turns into an ArgumentException.
            return TimeFrames.FirstOrDefault(t =>
                string.Equals(t.Name, text, StringComparison.OrdinalIgnoreCase) ||
                string.Equals(t.Verb, text, StringComparison.OrdinalIgnoreCase) ||
                string.Equals(t.AggType, text, StringComparison.OrdinalIgnoreCase) ||
                (t.Name == PointInTime &&
                 (string.Equals(text, "pit", StringComparison.OrdinalIgnoreCase) ||
                  string.Equals(text, "point in time", StringComparison.OrdinalIgnoreCase))) ||
                (t.AggType == "RM" && string.Equals(text, "rolling_months", StringComparison.OrdinalIgnoreCase)));
        }

        /// <summary>Builds a call from the chosen time frame, date or date range, scenario and
        /// filter conditions. A bare condition name is bracketed ("Category" -> "[Category]").</summary>
        public static MetricCallRequest Build(string token, string timeFrame,
                                              string date, string dateFrom, string dateTo,
                                              string scenario,
                                              IEnumerable<KeyValuePair<string, string>> conditions)
        {
            var frame = Find(timeFrame) ?? throw new ArgumentException("timeFrame must be one of " +
                string.Join(", ", TimeFrameNames) + "; got '" + timeFrame + "'", nameof(timeFrame));
            // Exactly one end of a range given is an error; both blank simply means no range.
            if (string.IsNullOrWhiteSpace(dateFrom) != string.IsNullOrWhiteSpace(dateTo))
                throw new ArgumentException("a date range needs both dateFrom and dateTo", nameof(dateFrom));

            var pairs = new List<KeyValuePair<string, object>>();
            var args = new List<string>();

            void AddArgument(string name, object value, string formulaValue)
            {
                pairs.Add(new KeyValuePair<string, object>(name, value));
                args.Add(Quote(name));
                args.Add(formulaValue);
            }

            // The single date and the range are checked independently, so giving both adds two
            // [DATE] arguments.
            if (!string.IsNullOrWhiteSpace(date))
            {
                object value = DateValue(date);
                AddArgument("[DATE]", value, FormulaValue(value));
            }
            if (!string.IsNullOrWhiteSpace(dateFrom))
            {
                object from = DateValue(dateFrom);
                object to = DateValue(dateTo);
                // The pair value is text, for example 45292 and 45322 (2024-01-01 to 2024-01-31)
                // joined by NewFunctionHelpers.RangeSeparator, while the formula passes the two
                // ends to DR.RANGE.
                var range = string.Join(NewFunctionHelpers.RangeSeparator, new[] { Text(from), Text(to) });
                AddArgument("[DATE]", range, "DR.RANGE(" + FormulaValue(from) + "," + FormulaValue(to) + ")");
            }

            if (!string.IsNullOrWhiteSpace(scenario))
                AddArgument("[Scenario]", scenario.Trim(), Quote(scenario.Trim()));

            foreach (var condition in conditions ?? Enumerable.Empty<KeyValuePair<string, string>>())
            {
                if (string.IsNullOrWhiteSpace(condition.Key)) continue;
                var name = condition.Key.Trim();
                // A name bracketed on only one side is wrapped again, so "[Region" becomes
                // "[[Region]".
                if (!name.StartsWith("[", StringComparison.Ordinal)
                    || !name.EndsWith("]", StringComparison.Ordinal))
                    name = "[" + name + "]";
                // A null condition value becomes empty text, both in the pair and as "" in the
                // formula.
                AddArgument(name, condition.Value ?? string.Empty, Quote(condition.Value ?? string.Empty));
            }

            return new MetricCallRequest(frame, token, pairs, args);
        }

        /// <summary>Reads a date argument: a finite number is taken as a date serial, a
        /// yyyy-MM-dd text (optionally with a time) becomes the serial of its day, and
        /// anything else is returned as its trimmed text.</summary>
        public static object DateValue(string text)
        {
            var s = text?.Trim() ?? string.Empty;
            // Invariant parsing accepts "NaN" and "Infinity", so those are filtered out here and
            // fall through to the text cases.
            if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture,
                                out double serial) && !double.IsNaN(serial) && !double.IsInfinity(serial))
                return serial;
            // "2024-01-31" fails the number parse, matches yyyy-MM-dd and gives serial 45322;
            // .Date drops any time, so "2024-01-31T18:00" gives the same serial.
            if (DateTime.TryParseExact(s,
                    new[] { "yyyy-MM-dd", "yyyy-MM-ddTHH:mm", "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-dd HH:mm", "yyyy-MM-dd HH:mm:ss" },
                    CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime parsed))
                return parsed.Date.ToOADate();
            // Anything else, such as "next week", stays as trimmed text and FormulaValue quotes it
            // in the formula.
            return s;
        }

        private static string Text(object value)
        {
            if (value is double d)
                return d.ToString("R", CultureInfo.InvariantCulture);
            return value?.ToString() ?? string.Empty;
        }

        private static string FormulaValue(object value) =>
            value is double ? Text(value) : Quote(Text(value));

        /// <summary>
        /// Builds an Excel string literal by doubling inner quotes: a"b becomes "a""b"; null
        /// becomes "".
        /// </summary>
        private static string Quote(string s) =>
            "\"" + (s ?? string.Empty).Replace("\"", "\"\"") + "\"";

        /// <summary>
        /// Order matters: index 0 is the default for a blank frame, FirstOrDefault takes the
        /// earliest match, and TimeFrameNames lists names in this order.
        /// </summary>
        private static readonly TimeFrame[] TimeFrames = new[]
        {
            new TimeFrame(PointInTime, "DR.METRIC", DataProcessingExtensions.DefaultAgg),
            new TimeFrame("MTD", "DR.METRIC.MTD", "MTD"),
            new TimeFrame("QTD", "DR.METRIC.QTD", "QTD"),
            new TimeFrame("YTD", "DR.METRIC.YTD", "YTD"),
            new TimeFrame("ROLLINGMONTHS", "DR.METRIC.ROLLINGMONTHS", "RM"),
            new TimeFrame("MTG", "DR.METRIC.MTG", "MTG"),
            new TimeFrame("QTG", "DR.METRIC.QTG", "QTG"),
            new TimeFrame("YTG", "DR.METRIC.YTG", "YTG")
        };

        /// <summary>
        /// Must stay declared after TimeFrames, since static initializers run in textual order and
        /// would otherwise read a null array.
        /// </summary>
        public static IReadOnlyList<string> TimeFrameNames { get; } =
            TimeFrames.Select(t => t.Name).ToArray();

        private sealed class TimeFrame
        {
            public TimeFrame(string name, string verb, string aggType)
            {
                Name = name;
                Verb = verb;
                AggType = aggType;
            }

            public string Name { get; }
            public string Verb { get; }
            public string AggType { get; }
        }
    }
}
