/*
 * Returns the sheet-scoped names that clash with a workbook-scoped name, ignoring case and blank
 * entries; if either input is null, the result is an empty list.
 */
using System.Collections.Generic;
using System.Linq;

namespace ExcelExtensions.NameRanges
{
    public static class ClonedSheetNameCleaner
    {
        public static IReadOnlyList<string> GetDuplicateSheetScopedNames(
            IEnumerable<string> workbookScopedNames,
            IEnumerable<string> sheetScopedLocalNames)
        {
            if (workbookScopedNames == null || sheetScopedLocalNames == null)
            {
                return System.Array.Empty<string>();
            }

            HashSet<string> workbookScoped = new HashSet<string>(
                workbookScopedNames.Where(n => !string.IsNullOrWhiteSpace(n)),
                System.StringComparer.OrdinalIgnoreCase);

            // Example: workbook {"Rate"} and sheet {"RATE", "x", "rate"} give ["RATE", "rate"];
            // sheet order and repeats are kept.
            return sheetScopedLocalNames.Where(n => !string.IsNullOrWhiteSpace(n) && workbookScoped.Contains(n)).ToList();
        }
    }
}
