/*
 * Recognizes DR formula functions in text. Two regexes find DR.GET-family calls and capture their
 * arguments. A case-insensitive set identifies DR.METRIC and its period variants. A compiled regex
 * detects the "[Choose from Excel]" placeholder, either on its own or wrapped in DR.DATE,
 * DR.MONTH, DR.QUARTER or DR.YEAR.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Talvezo.DotNet.Infra.Constants
{
    public class FunctionConstants
    {

        /// <summary>
        /// The lookahead stops the lazy capture at the first comma or ')' without consuming it, so
        /// DR.GET(Revenue,2) captures only Revenue.
        /// </summary>
        public const string DrGetFunctionRecognizeRegEx =
            @"DR\.(?:GET|YTD|QTD|ROLLINGMONTHS|CUMULATIVE|QTG|YTG|MTD|MTG)\((.*?)(?=,|\))";

        /// <summary>
        /// Here the ')' is consumed, so the lazy capture can run across commas up to the first ')':
        /// DR.GET(Revenue,2) captures Revenue,2.
        /// </summary>
        public const string DrGetFunctionWithParamsRegEx =
            @"DR\.(?:GET|YTD|QTD|ROLLINGMONTHS|CUMULATIVE|QTG|YTG|MTD|MTG)\((.*?)(?=,|\))\)";

        // DR.METRIC and its period variants.
        private static readonly HashSet<string> _metricFunctionNames =
            new HashSet<string>(StringComparer.InvariantCultureIgnoreCase)
            {
                "dr.metric",
                "dr.metric.mtd",
                "dr.metric.qtd",
                "dr.metric.ytd",
                "dr.metric.rollingmonths",
                "dr.metric.mtg",
                "dr.metric.qtg",
                "dr.metric.ytg",
            };

        public static IReadOnlyCollection<string> MetricFunctionNames => _metricFunctionNames;

        /// <summary>
        /// A null name returns false before the set is consulted. Matching ignores case, so
        /// DR.Metric.YTD counts.
        /// </summary>
        public static bool IsMetricFunction(string functionName) =>
            functionName != null && _metricFunctionNames.Contains(functionName);

        /// <summary>
        /// The match must cover the whole value apart from surrounding whitespace. The placeholder
        /// may be quoted inside the wrapper, e.g. DR.MONTH("[Choose from Excel]").
        /// </summary>
        private static readonly Regex _chooseFromExcelPlaceholder = new Regex(
            @"^\s*(?:" + Regex.Escape("[Choose from Excel]") +
            @"|DR\.(?:DATE|MONTH|QUARTER|YEAR)\(\s*(?:""\s*)?" + Regex.Escape("[Choose from Excel]") +
            @"(?:\s*"")?\s*\))\s*$",
            RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

        public static bool IsChooseFromExcelPlaceholder(string value) =>
            value != null && _chooseFromExcelPlaceholder.IsMatch(value);
    }
}
