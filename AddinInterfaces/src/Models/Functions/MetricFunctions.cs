/*
 * Recognizes, inspects and rewrites Excel formulas that call the DR. metric functions. Names, the
 * escaped alternation and the regexes are static initializers that run in textual order, and each
 * reads one declared before it. IsSingleMetricCall and TryWithToken let a formula made of one
 * metric call have its first argument replaced; the other checks find metric calls anywhere, some
 * gated by the Excel functions feature flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Talvezo.DotNet.Infra.Constants;
using Talvezo.DotNet.Infra.Helpers;
using ExcelExtensions.FeatureFlags;
namespace AddinInterfaces.Models.Functions
{
    public static class MetricFunctions
    {
        const string FunctionPrefix = "DR.";
        public static IReadOnlyList<string> Names { get; } = FunctionConstants.MetricFunctionNames.Select(n => n.ToUpperInvariant()).OrderBy(n => n, System.StringComparer.Ordinal).ToArray();
        /// <summary>
        /// The first three characters of each name, the DR. prefix, are dropped before escaping.
        /// </summary>
        static readonly string RecognizerAlternationText = string.Join("|", Names.Select(n => Regex.Escape(n.Substring(FunctionPrefix.Length))));
        /// <summary>
        /// Group 1 runs up to the first argument, group 2 is that argument without commas,
        /// parentheses or double quotes, group 3 is the separator after it.
        /// </summary>
        static readonly Regex LeadingMetricArgument = new Regex(@"^(\s*=\s*@?\s*DR\.(?:" + RecognizerAlternationText + @")\s*\(\s*)([^,()""]*?)(\s*[,)])", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        static readonly Regex SingleCallHead = new Regex(@"^\s*=\s*@?\s*DR\.(?:" + RecognizerAlternationText + @")\s*\(", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        public const string PointInTime = "DR.METRIC";
        public const string EditCombinedFormulaMessage = "This cell combines a metric with other formulas, so it can't be edited in the formula builder. Edit it in the formula bar instead.";

        public const string BuilderFormulaNotWrittenMessage = "The metric formula couldn't be added to the cell. Select the cell and try again.";

        public const string DrillDownNotAvailableMessage = "This metric isn't loaded in the workbook, so it can't be drilled. Refresh the workbook and try again.";

        public static bool IsMetricFunction(string functionName) => FunctionConstants.IsMetricFunction(functionName);

        public static string InsertFormula(string token) => $"=DR.METRIC({token})";

        public static bool IsSingleMetricCall(string formula) => SingleCallHeadLength(formula) > 0;

        /// <summary>
        /// For example, "=DR.METRIC( old , 2)" gives group 1 "=DR.METRIC( ", group 3 " ," and tail
        /// " 2)", so token new yields "=DR.METRIC( new , 2)". A first argument with quotes or a
        /// nested call doesn't match, and false is returned.
        /// </summary>
        public static bool TryWithToken(string formula, string token, out string result)
        {
            result = null;
            if (string.IsNullOrEmpty(token) || !IsSingleMetricCall(formula))
                return false;
            var match = LeadingMetricArgument.Match(formula);
            if (!match.Success)
                return false;
            result = match.Groups[1].Value + token + match.Groups[3].Value + formula.Substring(match.Length);
            return true;
        }
        /// <summary>
        /// Returns the head's length only when the call's closing parenthesis ends the formula
        /// apart from whitespace; "=DR.METRIC(A1)+1" or unbalanced parentheses give 0.
        /// </summary>
        static int SingleCallHeadLength(string formula)
        {
            if (string.IsNullOrEmpty(formula))
                return 0;
            var head = SingleCallHead.Match(formula);
            if (!head.Success)
                return 0;
            var depth = 1;
            var brackets = 0;
            char? text = null;
            for (var i = head.Length; i < formula.Length; i++)
            {
                var c = formula[i];
                // Quoted text is skipped until the same quote character returns; a doubled quote
                // closes and reopens the run, which has the same effect.
                if (text is { } opener)
                {
                    if (c == opener)
                        text = null;
                    continue;
                }
                // Inside square brackets an apostrophe escapes the next character and nested
                // brackets are counted, so parentheses there don't change depth.
                if (brackets > 0)
                {
                    if (c == '\'')
                        i++;
                    else if (c == '[')
                        brackets++;
                    else if (c == ']')
                        brackets--;
                    continue;
                }
                if (c == '[')
                    brackets++;
                else if (c == '"' || c == '\'')
                    text = c;
                else if (c == '(')
                    depth++;
                else if (c == ')' && --depth == 0)
                    return formula.Substring(i + 1).Trim().Length == 0 ? head.Length : 0;
            }
            return 0;
        }
        public static bool IsMetricCall(string callText)
        {
            if (string.IsNullOrWhiteSpace(callText))
                return false;
            var trimmed = callText.TrimStart();
            // No space is allowed between name and parenthesis; the length check runs first so the
            // index stays in range.
            foreach (var name in Names)
                if (trimmed.Length > name.Length && trimmed[name.Length] == '(' && trimmed.StartsWith(name, StringComparison.OrdinalIgnoreCase))
                    return true;
            return false;
        }

        public static System.Collections.Generic.IEnumerable<Match> FunctionLookupMatches(string formula, string recognizerRegex)
            => Regex.Matches(formula ?? string.Empty, recognizerRegex).Cast<Match>().Where(m => !IsMetricCall(m.Value));

        public static bool IsDrFormula(string formula) => !string.IsNullOrEmpty(formula) && (DrFunctionsHelper.IsDrFunction(formula) || (HasMetricCall(formula) && MetricFeatureFlags.IsExcelFunctionsEnabled));
        public static string RecognizerAlternation => RecognizerAlternationText;
        public static bool CallsMetric(string formula) => MetricFeatureFlags.IsExcelFunctionsEnabled && HasMetricCall(formula);
        public static bool HasMetricCall(string formula) => !string.IsNullOrEmpty(formula) && MetricCallRegex.IsMatch(formula);
        /// <summary>
        /// Double-quoted literals, doubled quotes included, are blanked to "" first, so a metric
        /// name inside a string doesn't count.
        /// </summary>
        public static bool HasMetricCallOutsideText(string formula) => !string.IsNullOrEmpty(formula) && MetricCallRegex.IsMatch(TextLiteralRegex.Replace(formula, "\"\""));
        static readonly Regex MetricCallRegex = new Regex("DR\\.(?:" + RecognizerAlternationText + @")\(", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        static readonly Regex TextLiteralRegex = new Regex(@"""(?:[^""]|"""")*""", RegexOptions.Compiled);
    }
    public static class MetricNumberFormat
    {
        static readonly Regex ExcelNumberCode = new Regex(@"[0#?]", RegexOptions.Compiled | RegexOptions.CultureInvariant);
        /// <summary>
        /// Keeps the format only if it has a 0, # or ? placeholder: "0.00%" is returned, "General"
        /// gives null.
        /// </summary>
        public static string ExcelCodeOrNull(string format) => string.IsNullOrWhiteSpace(format) || !ExcelNumberCode.IsMatch(format) ? null : format;
    }
}
