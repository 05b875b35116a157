using System;
using System.Globalization;
using System.Linq;
using Talvezo.DotNet.ServerModels;
using ExcelDna.Integration;

namespace AddinInterfaces.Models.Functions
{
    /// <summary>
    /// The shared rules over what may sit in an add-in function's parameter cells:
    ///
    ///   - a "[Choose from Excel]" placeholder (<see cref="PlaceholderLiteral"/>) that
    ///     was never replaced;
    ///   - a "[DATE]" argument that is not exactly one date — it is blank where one
    ///     is required, carries two at once, carries a range where the aggregation
    ///     does not support one, or carries what is not a date at all
    ///     (<see cref="FunctionCallError"/>).
    /// </summary>
    public static class FunctionParamRules
    {
        /// <summary>The placeholder a never-picked chooser leaves in its cell.</summary>
        public const string PlaceholderLiteral = "[Choose from Excel]";

        /// <summary>The name of the date argument.</summary>
        public const string DateParamName = "[DATE]";

        /// <summary>The latest date a "[DATE]" argument may carry: the serial of
        /// 9999-12-31, the last day Excel's date system holds.</summary>
        public const double MaxDateSerial = 2958465;

        /// <summary>The most months a "[DATE]" range may span.</summary>
        public const int MaxRangeMonths = 120;

        /// <summary>The bare form of the date argument's name, without its brackets.</summary>
        private const string BareDateParamName = "DATE";

        /// <summary>The bare form of the scenario argument's name.</summary>
        private const string BareScenarioParamName = "Scenario";

        /// <summary>True when the value is the "[Choose from Excel]" placeholder, when either
        /// end of a range it carries is, or when any element of an array value is.
        /// Whitespace and letter case are ignored.</summary>
        public static bool IsPlaceholder(object value)
        {
            // Text is split on the range separator, so a lone value yields one part and is
            // compared whole.
            if (value is string s)
            {
                // A range argument is split on the range separator, so either of its ends
                // can be the placeholder even though the cell as a whole is not.
                return s.Split(RangeSeparators, StringSplitOptions.None)
                    .Any(part => string.Equals(part.Trim(), PlaceholderLiteral,
                                               StringComparison.OrdinalIgnoreCase));
            }
            // Arrays are searched element by element and nested arrays recursively; any hit makes
            // the whole value a placeholder.
            if (value is System.Array arr)
            {
                foreach (var item in arr)
                {
                    if (IsPlaceholder(item)) return true;
                }
            }
            return false;
        }

        /// <summary>Reads a function's arguments against the rules. A placeholder in any
        /// argument is an error for an input metric call, and for other calls when
        /// <paramref name="placeholderRuleAppliesToFunctions"/> returns true. For an input
        /// metric call the "[DATE]" argument must be exactly one date; it is required unless
        /// <paramref name="aggType"/> is the default (point in time) aggregation, which also
        /// accepts a date range where other aggregations refuse one.
        /// Returns None when the call is valid.</summary>
        public static FunctionCallError Evaluate(WidgetKind kind, string aggType,
                                                 string[] names, object[] values,
                                                 Func<bool> placeholderRuleAppliesToFunctions)
        {
            // The flags gather over every argument first, so the verdict below does not depend on
            // the order the arguments arrive in.
            bool hasPlaceholder = false, hasDate = false, multipleDates = false;
            bool blank = false, range = false, nonDate = false;
            // The date rules apply only to input metric calls; other kinds are checked for
            // placeholders alone.
            bool calculatorRule = kind == WidgetKind.INPUT_METRIC_DATA;
            // The default aggregation is the point-in-time one: it accepts a date range and may
            // leave the date out.
            bool pointInTime =
                string.Equals(aggType, DataProcessingExtensions.DefaultAgg, StringComparison.OrdinalIgnoreCase);
            for (int i = 0; i < names.Length; i++)
            {
                string name = names[i];
                // A blank name marks an unused slot, and its value is ignored even when it holds a
                // placeholder.
                if (string.IsNullOrWhiteSpace(name)) continue;

                var value = values[i];
                if (!hasPlaceholder && IsPlaceholder(value))
                    hasPlaceholder = true;

                // Both "[DATE]" and "DATE" name the date argument, so a call carrying one of each
                // counts as two dates.
                if (calculatorRule && IsDateParamNameWithOrWithoutBrackets(name))
                {
                    // A blank date sets only the blank flag; it does not count as a date, so a
                    // later date argument is not a second one.
                    if (IsBlank(value))
                        blank = true;
                    else
                    {
                        // A second date argument, or one argument carrying several values.
                        if (hasDate || (value is System.Array arr && arr.Length > 1))
                            multipleDates = true;
                        // Only a point-in-time aggregation takes a range for its date.
                        else if (!pointInTime && IsRangeShaped(value))
                            range = true;
                        else if (!IsDateValue(value, pointInTime)) nonDate = true;
                        // Set after the checks so the first date never counts as a repeat, and set
                        // even for an invalid one so a second argument still counts as multiple.
                        hasDate = true;
                    }
                }
            }

            // Placeholders outrank every date error. For other calls the callback decides, and a
            // null callback means the rule is off.
            if (hasPlaceholder && (calculatorRule ||
                                   (placeholderRuleAppliesToFunctions != null && placeholderRuleAppliesToFunctions())))
                return FunctionCallError.PlaceholderNotReplaced;
            if (!calculatorRule)
                return FunctionCallError.None;
            // Checked in priority order: missing date, several dates, unsupported range, then bad
            // date. For example, outside point in time, a blank date beside a second date reports
            // DateRequired, not MultipleDates.
            return !pointInTime && (blank || !hasDate)
                ? FunctionCallError.DateRequired
                : multipleDates
                    ? FunctionCallError.MultipleDates
                    : range
                        ? FunctionCallError.RangeNotSupportedInWindow
                        : nonDate
                            ? FunctionCallError.InvalidDate
                            : FunctionCallError.None;
        }

        /// <summary>The stable code a detected issue is reported under. Null for the
        /// None verdict and for any other value.</summary>
        public static string MetricErrorCode(FunctionCallError callError)
        {
            // These code strings are reported outward, so changing one changes what callers match
            // on. DateRequired is reported as INVALID_DIMENSION.
            return callError == FunctionCallError.PlaceholderNotReplaced ? "PLACEHOLDER_NOT_REPLACED"
                : callError == FunctionCallError.DateRequired ? "INVALID_DIMENSION"
                : callError == FunctionCallError.InvalidDate ? "INVALID_DATE"
                : callError == FunctionCallError.MultipleDates ? "MULTIPLE_DATES"
                : callError == FunctionCallError.RangeNotSupportedInWindow
                    ? "RANGE_NOT_SUPPORTED_IN_WINDOW"
                    : (string)null;
        }

        /// <summary>True when an argument value carries a date: a number inside
        /// Excel's date-serial range, text of such a number, or either inside a
        /// one-element array. <paramref name="rangeAllowed"/> additionally accepts a
        /// "from:to" date range of such serials.</summary>
        public static bool IsDateValue(object value, bool rangeAllowed = false)
        {
            switch (value)
            {
                case double d:
                    return IsDateSerial(d);
                case int i:
                    return IsDateSerial(i);
                case string s:
                    // Text counts only when it parses with the invariant culture, so "45000.5"
                    // counts but "45000,5" does not.
                    return IsSerialText(s, out _) || (rangeAllowed && IsDateRange(s));
                // A one-element array is unwrapped; a longer array is never a single date.
                case System.Array arr when arr.Length == 1:
                    return IsDateValue(arr.Cast<object>().Single(), rangeAllowed);
                default:
                    return false;
            }
        }

        /// <summary>True when the text is an Excel date serial — the form every
        /// date parameter is carried in.</summary>
        private static bool IsSerialText(string s, out double serial) =>
            double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out serial)
            && IsDateSerial(serial);

        /// <summary>
        /// Gets the "from:to" serial range a date argument carries, directly or as the
        /// single element of an array. False when the argument is not the date argument
        /// or carries no valid range.
        /// </summary>
        public static bool TryGetDateRange(string name, object value, out string range)
        {
            range = null;
            if (!IsDateParamNameWithOrWithoutBrackets(name)) return false;

            // Same single-element unwrap as the date check, so an argument passed through an array
            // is read the same way.
            if (value is System.Array arr && arr.Length == 1)
                value = arr.Cast<object>().Single();
            if (!(value is string s) || !IsDateRange(s)) return false;

            range = s;
            return true;
        }

        /// <summary>True when the argument name is the "[Scenario]" dimension —
        /// bracketed or bare, in any letter case.</summary>
        public static bool IsScenarioParam(string name)
        {
            return IsParamNamed(name, BareScenarioParamName);
        }

        /// <summary>True when the argument name is the date dimension — "[DATE]" bracketed
        /// or the bare "DATE".</summary>
        private static bool IsDateParamNameWithOrWithoutBrackets(string name)
        {
            return IsParamNamed(name, BareDateParamName);
        }

        /// <summary>True when the argument name is the date dimension, bracketed or bare.
        /// </summary>
        public static bool IsDateParam(string name)
        {
            return IsDateParamNameWithOrWithoutBrackets(name);
        }

        /// <summary>
        /// True when <paramref name="name"/> spells <paramref name="bareName"/>, bracketed or
        /// not, in any letter case: surrounding whitespace and one pair of brackets strip, then
        /// an exact (case-insensitive) match decides — so "[DATE]_LABEL" stays out.
        /// </summary>
        private static bool IsParamNamed(string name, string bareName)
        {
            if (name == null) return false;
            int start = 0, end = name.Length - 1;
            while (start <= end && char.IsWhiteSpace(name[start])) start++;
            while (end >= start && char.IsWhiteSpace(name[end])) end--;
            // Needs at least two characters left, so a lone "[" is not treated as a bracket pair.
            // Only one pair is stripped, so "[[DATE]]" does not match.
            if (end - start >= 1 && name[start] == '[' && name[end] == ']')
            {
                start++;
                end--;
            }
            int len = end - start + 1;
            // Compares in place on the original string, so no trimmed copy is made.
            return len == bareName.Length
                   && string.Compare(name, start, bareName, 0, len, StringComparison.OrdinalIgnoreCase) == 0;
        }

        private static bool IsDateRange(string s)
        {
            string[] parts = s.Split(RangeSeparators, StringSplitOptions.None);
            // A valid range needs exactly two serials, in order, spanning no more than the month
            // limit; "a:b:c" and a reversed range are refused.
            return parts.Length == 2 && IsSerialText(parts[0], out double from)
                                     && IsSerialText(parts[1], out double to)
                                     && from <= to && !IsOverMaxMonths(from, to);
        }
        /// <summary>True when the range spans more than <see cref="MaxRangeMonths"/> months —
        /// last month minus first, plus one (December 2024 through July 2025 is 8 months).</summary>
        private static bool IsOverMaxMonths(double from, double to)
        {
            var f = DateTime.FromOADate(from);
            var t = DateTime.FromOADate(to);
            // Whole months are counted and days ignored. For example, Jan 2015 through Dec 2024 is
            // 120 months and passes, while through Jan 2025 is 121 and fails.
            return (t.Year * 12 + t.Month) - (f.Year * 12 + f.Month) + 1 > MaxRangeMonths;
        }

        /// <summary>True when a serial falls inside Excel's supported date range.</summary>
        private static bool IsDateSerial(double serial) => serial > 0 && serial <= MaxDateSerial;

        /// <summary>True when the argument, directly or as the single element of an array,
        /// is text that splits into two date serials, whatever their order or span.</summary>
        private static bool IsRangeShaped(object value)
        {
            if (value is System.Array arr && arr.Length == 1)
                value = arr.Cast<object>().Single();
            if (!(value is string s)) return false;
            string[] parts = s.Split(RangeSeparators, StringSplitOptions.None);
            // Order and span are not checked, so a reversed or too-long range is still flagged as
            // a range rather than an invalid date.
            return parts.Length == 2 && IsSerialText(parts[0], out _) && IsSerialText(parts[1], out _);
        }

        /// <summary>
        /// True when the value carries nothing: null, missing, empty, blank text, "null"
        /// text, or an array of only such values.
        /// </summary>
        private static bool IsBlank(object value)
        {
            // Excel-DNA passes ExcelMissing for an omitted argument and ExcelEmpty for an empty
            // cell; both count as no date.
            if (value == null || value is ExcelMissing || value is ExcelEmpty) return true;
            if (value is string s)
                return string.IsNullOrWhiteSpace(s) ||
                       string.Equals(s.Trim(), DataProcessingExtensions.Null, StringComparison.OrdinalIgnoreCase);
            if (value is System.Array a)
            {
                foreach (var item in a) if (!IsBlank(item)) return false;
                // An empty array has nothing that is not blank, so it counts as blank.
                return true;
            }
            return false;
        }

        /// <summary>
        /// The separators a date range is split on.
        /// </summary>
        private static readonly string[] RangeSeparators = {NewFunctionHelpers.RangeSeparator};
    }
}
