using System.Collections.Generic;
using Newtonsoft.Json;

namespace AddinInterfaces.AgentChannels
{
    /// <summary>
    /// Publish read-back checksum: cell counts from the published range's own `.Value2`
    /// read, answering both "did the values land" and "are they numeric". The counts are
    /// a smoke check, not a contract. Pure logic: the caller reads the value2 array and
    /// hands it here; keep it free of Excel so it is unit-testable.
    /// </summary>
    public sealed class PublishValueCheck
    {
        /// <summary>Per-check cell cap.</summary>
        public const long MaxCells = 100_000;

        public const string WarningAllNumericZero = "all_numeric_cells_zero";
        public const string WarningNoNumericCells = "no_numeric_cells";
        public const string WarningRangeHasErrors = "range_has_errors";
        public const string WarningCheckSkipped = "value_check_skipped";
        public const string WarningCheckFailed = "value_check_failed";

        [JsonProperty("cells")] public long Cells { get; private set; }
        [JsonProperty("numeric")] public long Numeric { get; private set; }
        [JsonProperty("zero")] public long Zero { get; private set; }
        [JsonProperty("nonZero")] public long NonZero { get; private set; }
        [JsonProperty("blank")] public long Blank { get; private set; }
        [JsonProperty("text")] public long Text { get; private set; }
        [JsonProperty("errors")] public long Errors { get; private set; }

        [JsonProperty("allNumericZero")]
        public bool AllNumericZero => Numeric > 0 && NonZero == 0;

        /// <summary>Check of a single value: one cell, or an `.Value2` array.</summary>
        public static PublishValueCheck FromValue2(object value2)
        {
            var check = new PublishValueCheck();
            check.Add(value2);
            return check;
        }

        public void Add(object value2)
        {
            // Value2 arrays from Excel are usually 1-based, so the loops use the array's own
            // bounds instead of assuming 0.
            if (value2 is object[,] cells)
            {
                int last0 = cells.GetUpperBound(0);
                int last1 = cells.GetUpperBound(1);
                for (int i = cells.GetLowerBound(0); i <= last0; i++)
                {
                    for (int j = cells.GetLowerBound(1); j <= last1; j++)
                    {
                        AddCell(cells[i, j]);
                    }
                }
            }
            else
            {
                AddCell(value2);
            }
        }

        private void AddCell(object cell)
        {
            // Every cell increments Cells, so Cells equals Blank + Errors + Numeric + Text.
            Cells++;
            switch (cell)
            {
                case null:
                    Blank++;
                    break;
                case int _:
                    // Excel error cells come back from Value2 as Int32 codes.
                    Errors++;
                    break;
                // A decimal is converted to double only to test for zero; its magnitude is not
                // kept.
                case double d:
                    AddNumber(d);
                    break;
                case decimal m:
                    AddNumber((double)m);
                    break;
                case float f:
                    AddNumber(f);
                    break;
                // An empty string counts as blank, while a string of spaces counts as text.
                case string s when s.Length == 0:
                    Blank++;
                    break;
                // Booleans and any other types land here and are counted as text.
                default:
                    Text++;
                    break;
            }
        }

        private void AddNumber(double value)
        {
            Numeric++;
            if (value == 0)
            {
                Zero++;
            }
            else
            {
                NonZero++;
            }
        }

        /// <summary>Warning tags for a publish verb's result data; empty when clean.</summary>
        public static List<string> WarningsFor(PublishValueCheck check, bool readFailed = false)
        {
            var warnings = new List<string>();
            if (check is null)
            {
                // A null check means no count was taken; readFailed chooses whether that is
                // reported as a failure or as a skip.
                warnings.Add(readFailed ? WarningCheckFailed : WarningCheckSkipped);
                return warnings;
            }

            if (check.AllNumericZero)
            {
                warnings.Add(WarningAllNumericZero);
            }

            // Cells > 0 keeps an empty check from being flagged as non-numeric.
            if (check.Cells > 0 && check.Numeric == 0)
            {
                warnings.Add(WarningNoNumericCells);
            }

            if (check.Errors > 0)
            {
                warnings.Add(WarningRangeHasErrors);
            }

            return warnings;
        }
    }
}
